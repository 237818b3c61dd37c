using System;

namespace JALTETOR.Utils.UnitNS
{
    /// <summary>
    /// The single value of a result that carries no data (the return of Task&lt;Unit&gt; methods).
    /// </summary>
    public readonly struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = default;

        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }
}
