using System;
using System.Collections.Generic;

namespace ZenraTra.General
{
    /// <summary>
    /// Equality comparer for string keys that ignores case
    /// </summary>
    public class StringInsensitiveComparer : IEqualityComparer<string>
    {
        /// <summary>
        /// True if the two strings differ at most in case
        /// </summary>
        public bool Equals(string sLeft, string sRight)
        {
            return string.Equals(sLeft, sRight, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Hash code that is the same for strings that differ only in case
        /// </summary>
        public int GetHashCode(string sText)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(sText);
        }
    }//END: StringInsensitiveComparer
}
