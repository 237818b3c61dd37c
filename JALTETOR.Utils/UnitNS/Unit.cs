namespace JALTETOR.Utils.UnitNS
{
    /// <summary>
    /// The single value of a result that carries no data (the return of Task&lt;Unit&gt; methods).
    /// </summary>
    public readonly struct Unit
    {
        public static readonly Unit Default = default;
    }
}
