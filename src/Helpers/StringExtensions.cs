/*
 * Substring test with a chosen comparison mode, so case and culture can be set.
 */
using System;

namespace ElsaRen.Helpers
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // A null source makes the lifted comparison false instead of throwing. An empty
            // toCheck returns index 0, so the result is true.
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
