/*
 * Extension methods that turn any object, null included, into text, and test whether a string
 * begins with a vowel.
 */
using System;
using System.Globalization;

namespace Rebar.Util
{
    public static class StringUtil
    {
        public static string SafeToString(this object obj)
        {
            // A null reference yields the literal text "null" rather than throwing.
            if (obj == null) { return "null"; }
            return obj.ToString();
        }

        public static string ToStringInvariant(this object self)
        {
            if (self == null) { return "null"; }
            if (self is IFormattable)
            {
                // Numbers and other IFormattable values use the general format with invariant
                // culture, so 1.5 prints "1.5" under any locale.
                return ((IFormattable)self).ToString("G", CultureInfo.InvariantCulture);
            }
            return self.ToString();
        }



        public static bool StartsWithVowel(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // Only the first character counts, case-insensitively; 'y' is no vowel, so "Apple"
            // gives true and "yes" false.
            switch (char.ToLowerInvariant(value[0]))
            {
                case 'a':
                case 'e':
                case 'i':
                case 'o':
                case 'u':
                    return true;
            }

            return false;
        }
    }
}
