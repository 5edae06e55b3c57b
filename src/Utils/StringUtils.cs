/*
 * String helpers for trimming, null-safe case-insensitive comparison, cutting text between markers
 * and stripping control characters.
 */
using System;
using System.Linq;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Utils
{
    public static class StringUtils
    {
        public static string TrimLineBreak(this string text)
        {
            if (text == null)
                return text;

            // Null comes back as null. Otherwise leading and trailing whitespace, CR and LF
            // included, is removed.
            return text.Trim().TrimEnd('\r', '\n').TrimStart('\r', '\n');
        }

        public static bool Equals(string text1, string text2)
        {
            // Null on either side, even on both, gives false; otherwise the comparison ignores
            // case under the invariant culture.
            if (text1 == null || text2 == null)
                return false;

            return text1.Equals(text2, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string Substring(string source, string initValue)
        {
            return Substring(source, initValue, string.Empty);
        }

        public static string Substring(string source, string initValue, string endValue)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }

            // The result starts at initValue itself and stops before endValue, which is searched
            // from that start: source key=abc;x with key= and ; gives key=abc. A null or empty
            // source, or a missing initValue, gives null. A missing or empty endValue gives the
            // rest of the string.
            int indexIni = source.IndexOf(initValue);

            if (indexIni < 0)
            {
                return null;
            }

            int indexEnd = -1;

            if (!string.IsNullOrEmpty(endValue))
            {
                indexEnd = source.IndexOf(endValue, indexIni);
            }

            string substring;

            if (indexEnd < 0)
            {
                substring = source.Substring(indexIni);
            }
            else
            {
                substring = source.Substring(indexIni, indexEnd - indexIni);
            }

            return substring;
        }

        public static string RemoveControlCharacters(string str, char[] exceptions)
        {
            // Removes each char.IsControl character not in exceptions: a, tab, b, U+0001 with
            // exceptions holding tab leaves a, tab, b. Both log lines run only when something is
            // removed.
            if (str.Any(c => char.IsControl(c) && !exceptions.Contains(c)))
            {
                Logger.Log(Logger.LogSeverity.Debug, "String with non printable character: " + str);
                str = new string(str.Where(c => !char.IsControl(c) || exceptions.Contains(c)).ToArray());
                Logger.Log(Logger.LogSeverity.Debug, "Removed non printable character: " + str);
            }
            return str;
        }
    }
}
