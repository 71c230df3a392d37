using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace VelriRen.Common.Extensions
{
    /// <summary>
    /// Trimming and case helpers built on precomputed per-char tables. Trimming treats only CR, LF,
    /// tab and space as whitespace. Methods that read members of str throw on null unless guarded
    /// by IsNullOrEmpty.
    /// </summary>
    public static class StringEx
    {
        /// <summary>
        /// Each table has one entry per UTF-16 code unit, 65536 in all, so any char indexes it
        /// directly.
        /// </summary>
        private static readonly char[] LowerLookup;
        private static readonly char[] UpperLookup;
        private static readonly bool[] WhitespaceLookup;

        /// <summary>
        /// Filled once with Char.ToLower and Char.ToUpper under the current culture of the thread
        /// that first touches this type. Later culture changes do not affect the tables.
        /// </summary>
        static StringEx()
        {
            LowerLookup = new char[char.MaxValue + 1];
            // The counter is an int so x <= char.MaxValue can end. A char counter would wrap from
            // 65535 to 0 and loop forever.
            for (int x = char.MinValue; x <= char.MaxValue; x++)
                LowerLookup[x] = Char.ToLower((char)x);

            UpperLookup = new char[char.MaxValue + 1];
            for (int x = char.MinValue; x <= char.MaxValue; x++)
                UpperLookup[x] = Char.ToUpper((char)x);

            // Only CR, LF, tab and space count. A non-breaking space or vertical tab is kept,
            // unlike string.Trim.
            WhitespaceLookup = new bool[char.MaxValue + 1];
            // Here the counter is a char, so the test must be <. The skipped entry U+FFFF keeps
            // the array default, false.
            for (var x = char.MinValue; x < char.MaxValue; x++)
            {
                switch (x)
                {
                    case '\r':
                    case '\n':
                    case '\t':
                    case ' ':
                        WhitespaceLookup[x] = true;
                        break;

                    default:
                        WhitespaceLookup[x] = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Gives the half-open range [start, end) of str without surrounding whitespace. "  ab "
        /// gives 2 and 4, "" gives 0 and 0, and "   " gives start 3 equal to Length, which callers
        /// read as all whitespace. A null str throws.
        /// </summary>
        private static void getTrimStartEnd(string str, out int start, out int end)
        {
            start = 0;
            // The end scan stops at start + 1, so the non-whitespace char found at start is always
            // kept.
            end = str.Length;

            if (end == 0) return;

            //get the actual portion that will be pulled out
            while (start < end && WhitespaceLookup[str[start]]) start++;

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return;

            while ((end - 1) > start && WhitespaceLookup[str[end - 1]]) end--;
        }

        /// <summary>
        /// Cuts the string from the first occurance of the given search string up to the end of the string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutBefore(this string str, char search)
        {
            // Keeps the text before the first search char and drops that char and the rest:
            // "a.b.c" gives "a". With no match the whole string comes back.
            int endPortion = str.IndexOf(search);

            return endPortion < 0 ? str : str.Substring(0, endPortion);
        }
        /// <summary>
        /// Cuts the string from the first occurance of the given search string up to the end of the string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutBefore(this string str, char search, int startIndex)
        {
            // The search begins at startIndex, but the result still starts at 0: "a.b.c" with
            // startIndex 2 gives "a.b".
            int endPortion = str.IndexOf(search, startIndex);

            return endPortion < 0 ? str : str.Substring(0, endPortion);
        }
        /// <summary>
        /// Cuts the string from the first occurance of the given search string up to the end of the string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutBefore(this string str, char search, int startIndex, int count)
        {
            // Only count chars from startIndex are searched. A match outside that range is
            // ignored, and str comes back whole.
            int endPortion = str.IndexOf(search, startIndex, count);

            return endPortion < 0 ? str : str.Substring(0, endPortion);
        }

        /// <summary>
        /// Cuts the string from the first occurance of the given search string up to the end of the string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutBefore(this string str, string search)
        {
            // IndexOf throws on null, so null or empty search returns str unchanged.
            if (string.IsNullOrEmpty(search)) return str;

            // Ordinal comparison matches exact code units, with no culture rules.
            int endPortion = str.IndexOf(search, StringComparison.Ordinal);

            return endPortion < 0 ? str : str.Substring(0, endPortion);
        }
        /// <summary>
        /// Cuts the string from the first occurance of the given search string up to the end of the string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutBefore(this string str, string search, int startIndex)
        {
            if (string.IsNullOrEmpty(search)) return str;

            int endPortion = str.IndexOf(search, startIndex, StringComparison.Ordinal);

            return endPortion < 0 ? str : str.Substring(0, endPortion);
        }
        /// <summary>
        /// Cuts the string from the first occurance of the given search string up to the end of the string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutBefore(this string str, string search, int startIndex, int count)
        {
            if (string.IsNullOrEmpty(search)) return str;

            int endPortion = str.IndexOf(search, startIndex, count, StringComparison.Ordinal);

            return endPortion < 0 ? str : str.Substring(0, endPortion);
        }

        /// <summary>
        /// Cuts the string from the beginning of the string up to and including the first occurance of the given search string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutAfter(this string str, char search)
        {
            // Keeps the text after the first search char: "a.b.c" gives "b.c". A search char at
            // the very end gives "", and no match gives str.
            int startPortion = str.IndexOf(search);

            return startPortion < 0 ? str : str.Substring(startPortion + 1);
        }
        /// <summary>
        /// Cuts the string from the beginning of the string up to and including the first occurance of the given search string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutAfter(this string str, char search, int startIndex)
        {
            // startIndex only moves where the search starts: "a.b.c" with startIndex 2 gives "c".
            int startPortion = str.IndexOf(search, startIndex);

            return startPortion < 0 ? str : str.Substring(startPortion + 1);
        }
        /// <summary>
        /// Cuts the string from the beginning of the string up to and including the first occurance of the given search string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutAfter(this string str, char search, int startIndex, int count)
        {
            // A match outside count chars from startIndex is ignored, and str comes back whole.
            int startPortion = str.IndexOf(search, startIndex, count);

            return startPortion < 0 ? str : str.Substring(startPortion + 1);
        }

        /// <summary>
        /// Cuts the string from the beginning of the string up to and including the first occurance of the given search string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutAfter(this string str, string search)
        {
            // Null or empty search returns str unchanged; IndexOf would throw on null.
            if (string.IsNullOrEmpty(search)) return str;

            int startPortion = str.IndexOf(search, StringComparison.Ordinal);

            // The whole match is skipped: "key=>value" with "=>" gives "value".
            return startPortion < 0 ? str : str.Substring(startPortion + search.Length);
        }
        /// <summary>
        /// Cuts the string from the beginning of the string up to and including the first occurance of the given search string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutAfter(this string str, string search, int startIndex)
        {
            if (string.IsNullOrEmpty(search)) return str;

            int startPortion = str.IndexOf(search, startIndex, StringComparison.Ordinal);

            return startPortion < 0 ? str : str.Substring(startPortion + search.Length);
        }
        /// <summary>
        /// Cuts the string from the beginning of the string up to and including the first occurance of the given search string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string CutAfter(this string str, string search, int startIndex, int count)
        {
            if (string.IsNullOrEmpty(search)) return str;

            int startPortion = str.IndexOf(search, startIndex, count, StringComparison.Ordinal);

            return startPortion < 0 ? str : str.Substring(startPortion + search.Length);
        }

        /// <summary>
        /// If the given string is null or empty, the default value will be substituted
        /// </summary>
        /// <param name="str"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string DefaultIfEmpty(this string str, string defaultValue)
        {
            // Only null and "" are replaced. A whitespace-only string is returned as is.
            return string.IsNullOrEmpty(str) ? defaultValue : str;
        }

        /// <summary>
        /// If the given string is null or empty, the default value will be substituted
        /// </summary>
        /// <param name="str"></param>
        /// <param name="defaultValueProvider"></param>
        /// <returns></returns>
        public static string DefaultIfEmpty(this string str, Func<string> defaultValueProvider)
        {
            // The provider is called only for null or "", so a costly default is built only when
            // needed.
            return string.IsNullOrEmpty(str) ? defaultValueProvider() : str;
        }

        /// <summary>
        /// Indicates whether the specified string is null or an Empty string.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this string str)
        {
            // As an extension method this can be called on a null reference and returns true.
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Removes the string occuring before the first given character
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string RemoveBefore(this string str, char search)
        {
            // Unlike CutAfter, the search char itself is kept: "a.b.c" gives ".b.c". No match
            // gives str.
            int endPortion = str.IndexOf(search);

            return endPortion < 0 ? str : str.Substring(endPortion);
        }
        /// <summary>
        /// Removes the string occuring before the first given character
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string RemoveBefore(this string str, char search, int startIndex)
        {
            // startIndex only sets where the search begins: "a.b.c" with startIndex 2 gives ".c".
            int endPortion = str.IndexOf(search, startIndex);

            return endPortion < 0 ? str : str.Substring(endPortion);
        }
        /// <summary>
        /// Removes the string occuring before the first given character
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string RemoveBefore(this string str, char search, int startIndex, int count)
        {
            int endPortion = str.IndexOf(search, startIndex, count);

            return endPortion < 0 ? str : str.Substring(endPortion);
        }

        /// <summary>
        /// Removes the string occuring before the first given character
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string RemoveBefore(this string str, string search)
        {
            // Null or empty search returns str unchanged.
            if (string.IsNullOrEmpty(search)) return str;

            int endPortion = str.IndexOf(search, StringComparison.Ordinal);

            // The match is kept at the front: "ab=>cd" with "=>" gives "=>cd".
            return endPortion < 0 ? str : str.Substring(endPortion);
        }
        /// <summary>
        /// Removes the string occuring before the first given character
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string RemoveBefore(this string str, string search, int startIndex)
        {
            if (string.IsNullOrEmpty(search)) return str;

            int endPortion = str.IndexOf(search, startIndex, StringComparison.Ordinal);

            return endPortion < 0 ? str : str.Substring(endPortion);
        }
        /// <summary>
        /// Removes the string occuring before the first given character
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static string RemoveBefore(this string str, string search, int startIndex, int count)
        {
            if (string.IsNullOrEmpty(search)) return str;

            int endPortion = str.IndexOf(search, startIndex, count, StringComparison.Ordinal);

            return endPortion < 0 ? str : str.Substring(endPortion);
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string Surround(this string str, char prefix, char postfix)
        {
            // prefix is a char and str a string, so + joins them as strings. A null str counts as
            // "", giving just prefix and postfix.
            return prefix + str + postfix;
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string Surround(this string str, string prefix, string postfix)
        {
            // Null str, prefix or postfix each count as "".
            return prefix + str + postfix;
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix if the string is not empty. If the string
        /// is empty it will return an emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundIfNotEmpty(this string str, char prefix, char postfix)
        {
            // Only null and "" give "". Whitespace-only input is still surrounded.
            return string.IsNullOrEmpty(str) ? "" : Surround(str, prefix, postfix);
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix if the string is not empty. If the string
        /// is empty it will return an emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundIfNotEmpty(this string str, string prefix, string postfix)
        {
            return string.IsNullOrEmpty(str) ? "" : Surround(str, prefix, postfix);
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix while making every letter
        /// in the string lower case.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundToLower(this string str, char prefix, char postfix)
        {
            // The capacity is the exact output length: str plus two chars. A null str throws here.
            var builder = new StringBuilder(str.Length + 2);

            builder.Append(prefix);

            // Mapped one code unit at a time, so surrogate halves are looked up separately and the
            // length never changes.
            for (var x = 0; x < str.Length; x++) builder.Append(LowerLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix while making every letter
        /// in the string lower case.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundToLower(this string str, string prefix, string postfix)
        {
            // Null prefix or postfix throws on Length here, while Surround accepts them.
            var builder = new StringBuilder(str.Length + prefix.Length + postfix.Length);

            builder.Append(prefix);

            for (var x = 0; x < str.Length; x++) builder.Append(LowerLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix while making every letter
        /// in the string upper case.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundToUpper(this string str, char prefix, char postfix)
        {
            // Same sizing as SurroundToLower; upper case follows the culture captured when the
            // tables were built.
            var builder = new StringBuilder(str.Length + 2);

            builder.Append(prefix);

            for (var x = 0; x < str.Length; x++) builder.Append(UpperLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix while making every letter
        /// in the string upper case.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundToUpper(this string str, string prefix, string postfix)
        {
            // Null prefix or postfix throws on Length.
            var builder = new StringBuilder(str.Length + prefix.Length + postfix.Length);

            builder.Append(prefix);

            for (var x = 0; x < str.Length; x++) builder.Append(UpperLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix while making every letter
        /// in the string lower case if the string is not empty. If the string
        /// is empty it will return an emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundToLowerIfNotEmpty(this string str, char prefix, char postfix)
        {
            // Null or "" gives "" before SurroundToLower, which would throw on a null str.
            return string.IsNullOrEmpty(str) ? "" : SurroundToLower(str, prefix, postfix);
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix while making every letter
        /// in the string lower case if the string is not empty. If the string
        /// is empty it will return an emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundToLowerIfNotEmpty(this string str, string prefix, string postfix)
        {
            return string.IsNullOrEmpty(str) ? "" : SurroundToLower(str, prefix, postfix);
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix if the string is not empty. If the string
        /// is empty it will return an emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundToUpperIfNotEmpty(this string str, char prefix, char postfix)
        {
            // Null or "" gives "" before SurroundToUpper, which would throw on a null str.
            return string.IsNullOrEmpty(str) ? "" : SurroundToUpper(str, prefix, postfix);
        }

        /// <summary>
        /// Surrounds the string with the given prefix and postfix if the string is not empty. If the string
        /// is empty it will return an emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundToUpperIfNotEmpty(this string str, string prefix, string postfix)
        {
            return string.IsNullOrEmpty(str) ? "" : SurroundToUpper(str, prefix, postfix);
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrim(this string str, char prefix, char postfix)
        {
            int start, end;
            // end == 0 means "" and start == Length means all whitespace; both return just prefix
            // and postfix. ToString is needed there because char + char adds the two codes as an
            // int instead of joining them.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back only the prefix and postfix
            if (end == 0 || start == str.Length) return prefix.ToString(CultureInfo.CurrentCulture)+postfix;

            //build it
            StringBuilder builder = new StringBuilder(end - start + 2);

            builder.Append(prefix);
            // Copies the trimmed range straight from str with no substring: " ab " gives prefix,
            // "ab", postfix.
            builder.Append(str, start, end - start);
            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrim(this string str, string prefix, string postfix)
        {
            int start, end;
            // Empty or whitespace-only str gives prefix + postfix, not "". A null str throws
            // inside getTrimStartEnd.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back only the prefix and postfix
            if (end == 0 || start == str.Length) return prefix + postfix;

            //build it
            StringBuilder builder = new StringBuilder(prefix.Length + (end - start) + postfix.Length);

            builder.Append(prefix);
            builder.Append(str, start, end - start);
            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix if the string is not empty. If the string
        /// is empty it will return an emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimIfNotEmpty(this string str, char prefix, char postfix)
        {
            // Null is handled first because getTrimStartEnd reads str.Length.
            if (string.IsNullOrEmpty(str)) return "";

            int start, end;
            // Whitespace-only str gives "" here, while SurroundTrim gives the affixes. "" has
            // already returned, so end == 0 needs no test.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return "";

            //build it
            StringBuilder builder = new StringBuilder(end - start + 2);

            builder.Append(prefix);
            builder.Append(str, start, end - start);
            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix if the string is not empty. If the string
        /// is empty it will return an emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimIfNotEmpty(this string str, string prefix, string postfix)
        {
            // Null is handled first because getTrimStartEnd reads str.Length.
            if (string.IsNullOrEmpty(str)) return "";

            int start, end;
            // Whitespace-only gives "", not prefix + postfix.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return "";

            //build it
            StringBuilder builder = new StringBuilder(prefix.Length + (end - start) + postfix.Length);

            builder.Append(prefix);
            builder.Append(str, start, end - start);
            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix while making every letter
        /// in the string lower case.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimToLower(this string str, char prefix, char postfix)
        {
            int start, end;
            // Empty or whitespace-only gives prefix and postfix; ToString avoids char + char
            // becoming an int.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back only the prefix and postfix
            if (end == 0 || start == str.Length) return prefix.ToString(CultureInfo.CurrentCulture) + postfix;

            //build it
            StringBuilder builder = new StringBuilder(end - start + 2);

            builder.Append(prefix);

            // Lowering and copying happen in one pass over [start, end): " Ab " gives prefix,
            // "ab", postfix.
            for (int x = start; x < end; x++) builder.Append(LowerLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix while making every letter
        /// in the string lower case.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimToLower(this string str, string prefix, string postfix)
        {
            int start, end;
            // Empty or whitespace-only gives prefix + postfix. A null str throws.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back only the prefix and postfix
            if (end == 0 || start == str.Length) return prefix + postfix;

            //build it
            StringBuilder builder = new StringBuilder(prefix.Length + (end - start) + postfix.Length);

            builder.Append(prefix);

            for (int x = start; x < end; x++) builder.Append(LowerLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix while making every letter
        /// in the string lower case if the string is not empty. If the string is empty it will return an 
        /// emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimToLowerIfNotEmpty(this string str, char prefix, char postfix)
        {
            // Null is handled first because getTrimStartEnd reads str.Length.
            if (string.IsNullOrEmpty(str)) return "";

            int start, end;
            // Whitespace-only gives "" rather than the affixes.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return "";

            //build it
            StringBuilder builder = new StringBuilder(end - start + 2);

            builder.Append(prefix);

            for (int x = start; x < end; x++) builder.Append(LowerLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix while making every letter
        /// in the string lower case if the string is not empty. If the string is empty it will return an 
        /// emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimToLowerIfNotEmpty(this string str, string prefix, string postfix)
        {
            // Null is handled first because getTrimStartEnd reads str.Length.
            if (string.IsNullOrEmpty(str)) return "";

            int start, end;
            // Whitespace-only gives "" rather than the affixes.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return "";

            //build it
            StringBuilder builder = new StringBuilder(prefix.Length + (end - start) + postfix.Length);

            builder.Append(prefix);

            for (int x = start; x < end; x++) builder.Append(LowerLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix while making every letter
        /// in the string upper case.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimToUpper(this string str, char prefix, char postfix)
        {
            int start, end;
            // Empty or whitespace-only gives prefix and postfix; ToString avoids char + char
            // becoming an int.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back only the prefix and postfix
            if (end == 0 || start == str.Length) return prefix.ToString(CultureInfo.CurrentCulture) + postfix;

            //build it
            StringBuilder builder = new StringBuilder(end - start + 2);

            builder.Append(prefix);

            // One pass over [start, end): " aB " gives prefix, "AB", postfix.
            for (int x = start; x < end; x++) builder.Append(UpperLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix while making every letter
        /// in the string upper case.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimToUpper(this string str, string prefix, string postfix)
        {
            int start, end;
            // Empty or whitespace-only gives prefix + postfix. A null str throws.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back only the prefix and postfix
            if (end == 0 || start == str.Length) return prefix + postfix;

            //build it
            StringBuilder builder = new StringBuilder(prefix.Length + (end - start) + postfix.Length);

            builder.Append(prefix);

            for (int x = start; x < end; x++) builder.Append(UpperLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix while making every letter
        /// in the string upper case if the string is not empty. If the string is empty it will return an 
        /// emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimToUpperIfNotEmpty(this string str, char prefix, char postfix)
        {
            // Null is handled first because getTrimStartEnd reads str.Length.
            if (string.IsNullOrEmpty(str)) return "";

            int start, end;
            // Whitespace-only gives "" rather than the affixes.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return "";

            //build it
            StringBuilder builder = new StringBuilder(end - start + 2);

            builder.Append(prefix);

            for (int x = start; x < end; x++) builder.Append(UpperLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Trims the string before wrapping it with the prefix and postfix while making every letter
        /// in the string upper case if the string is not empty. If the string is empty it will return an 
        /// emty string without the prefix or postfix.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="prefix"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        public static string SurroundTrimToUpperIfNotEmpty(this string str, string prefix, string postfix)
        {
            // Null is handled first because getTrimStartEnd reads str.Length.
            if (string.IsNullOrEmpty(str)) return "";

            int start, end;
            // Whitespace-only gives "" rather than the affixes.
            getTrimStartEnd(str, out start, out end);

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return "";

            //build it
            StringBuilder builder = new StringBuilder(prefix.Length + (end - start) + postfix.Length);

            builder.Append(prefix);

            for (int x = start; x < end; x++) builder.Append(UpperLookup[str[x]]);

            builder.Append(postfix);

            return builder.ToString();
        }

        /// <summary>
        /// Returns a copy of the string with all characters converted to lower case.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToLowerFast(this string str)
        {
            // ToCharArray works on a copy, so str is untouched and the result always has its
            // length: "AbC" gives "abc". A null str throws.
            var bits = str.ToCharArray();

            for (var x = 0; x < bits.Length; x++)
                bits[x] = LowerLookup[bits[x]];

            return new string(bits);
        }

        /// <summary>
        /// Returns a copy of the string with all characters converted to lower case if the string is not empty. 
        /// Otherwise an empty string is returned.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToLowerIfNotEmpty(this string str)
        {
            // Null gives "" instead of throwing in ToLowerFast.
            return string.IsNullOrEmpty(str) ? "" : str.ToLowerFast();
        }

        /// <summary>
        /// Returns a copy of the string with all characters converted to upper case.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToUpperFast(this string str)
        {
            // Case follows the culture captured when the tables were built; under a Turkish
            // culture 'i' becomes 'İ'.
            var bits = str.ToCharArray();

            for (var x = 0; x < bits.Length; x++)
                bits[x] = UpperLookup[bits[x]];

            return new string(bits);
        }

        /// <summary>
        /// Returns a copy of the string with all characters converted to upper case if the string is not empty. 
        /// Otherwise an empty string is returned.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToUpperIfNotEmpty(this string str)
        {
            // Null gives "" instead of throwing in ToUpperFast.
            return string.IsNullOrEmpty(str) ? "" : str.ToUpperFast();
        }

        /// <summary>
        /// Makes one pass through the string, whitespace
        /// is trimmed and all characters are made lower case.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string TrimToLower(this string str)
        {
            int start, end;
            // A null str throws here; TrimToLowerIfNotEmpty guards against that.
            getTrimStartEnd(str, out start, out end);

            // Covers "", returning before the range is used.
            if (end == 0) return "";

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return "";

            //build it
            StringBuilder builder = new StringBuilder(end - start);

            // "  Ab\t" gives "ab".
            for (int x = start; x < end; x++) builder.Append(LowerLookup[str[x]]);

            return builder.ToString();
        }

        /// <summary>
        /// Makes one pass through the string, whitespace
        /// is trimmed and all characters are made lower case. If the string
        /// is empty it will return an emty string.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string TrimToLowerIfNotEmpty(this string str)
        {
            // Guards null, which TrimToLower would throw on; "" gives "" either way.
            return string.IsNullOrEmpty(str) ? "" : str.TrimToLower();
        }

        /// <summary>
        /// Makes one pass through the string, whitespace
        /// is trimmed and all characters are made upper case.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string TrimToUpper(this string str)
        {
            int start, end;
            // A null str throws here; TrimToUpperIfNotEmpty guards against that.
            getTrimStartEnd(str, out start, out end);

            if (end == 0) return "";

            //there's nothing to output but whitespace, so give back an empty string
            if (start == str.Length) return "";

            //build it
            StringBuilder builder = new StringBuilder(end - start);

            // " aB\n" gives "AB".
            for (int x = start; x < end; x++) builder.Append(UpperLookup[str[x]]);

            return builder.ToString();
        }

        /// <summary>
        /// Makes one pass through the string, whitespace
        /// is trimmed and all characters are made uppper case. If the string
        /// is empty it will return an emty string.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string TrimToUpperIfNotEmpty(this string str)
        {
            // Guards null, which TrimToUpper would throw on.
            return string.IsNullOrEmpty(str) ? "" : str.TrimToUpper();
        }
    }
}
