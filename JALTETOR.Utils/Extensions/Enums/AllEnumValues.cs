using System;
using System.Collections;
using System.Collections.Generic;

namespace JALTETOR.Utils.Extensions.Enums
{
    /// <summary>
    /// The names of all members of the enum T.
    /// </summary>
    public class AllEnumValues<T> : IEnumerable<string> where T : struct, Enum
    {
        public IEnumerator<string> GetEnumerator() => ((IEnumerable<string>) Enum.GetNames(typeof(T))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
