using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Null-safe string helpers used all over the site. A null string is treated as empty.
    /// </summary>
    public static class StringExtensions
    {
        private const string NameSeparator = "<div class='nameSeperator'></div>";

        public static string NullSafeTrim(this string value)
        {
            return value == null ? string.Empty : value.Trim();
        }

        public static string NullSafeTrimToUpper(this string value)
        {
            return NullSafeTrim(value).ToUpper();
        }

        public static string NullSafeTrimToLower(this string value)
        {
            return NullSafeTrim(value).ToLower();
        }

        /// <summary>
        /// True for null, empty or white space only.
        /// </summary>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Compares the trimmed values ignoring case; null equals empty.
        /// </summary>
        public static bool IsEqualNoCase(this string value, string other)
        {
            return string.Equals(NullSafeTrim(value), NullSafeTrim(other), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// False when the value carries text that could end or extend an SQL statement
        /// (quote, comment, statement separator, extended procedure prefix).
        /// </summary>
        public static bool IsSqlSafe(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return true;
            string lower = value.ToLower();
            string[] unsafeParts = { "'", "--", ";", "/*", "*/", "xp_" };
            return !unsafeParts.Any(p => lower.Contains(p));
        }

        public static string Upper(this string value)
        {
            return value == null ? null : value.ToUpper();
        }

        /// <summary>
        /// True when the trimmed value is not empty and holds only digits.
        /// </summary>
        public static bool IsNumeric(this string value)
        {
            string v = NullSafeTrim(value);
            return v.Length > 0 && v.All(char.IsDigit);
        }

        /// <summary>
        /// Keeps the digits only and reads them as a number, so "12A" gives 12; 0 when there are none.
        /// </summary>
        public static int StringToIntSurpressLetters(this string value)
        {
            string digits = new string(NullSafeTrim(value).Where(char.IsDigit).ToArray());
            int result;
            if (digits.Length == 0 || !int.TryParse(digits, out result))
                return 0;
            return result;
        }

        /// <summary>
        /// Keeps the first maxLines lines (split on Environment.NewLine) and adds the marker as a
        /// last line when lines were dropped.
        /// </summary>
        public static string TruncateToMaxNumberOfNewLines(this string value, int maxLines, string more)
        {
            if (value == null)
                return string.Empty;
            string[] lines = value.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            if (maxLines < 1 || lines.Length <= maxLines)
                return value;
            return string.Join(Environment.NewLine, lines.Take(maxLines)) + Environment.NewLine + more;
        }

        /// <summary>
        /// The value is a list of entries joined by the search grid's name separator. Keeps the first
        /// maxLinks entries (HTML-encoded when htmlEncode), joined again by the separator, and adds the
        /// marker when entries were dropped: as an entry of its own when moreAsEntry, else right after
        /// the last entry kept.
        /// </summary>
        public static string SplitTruncateLinks(this string value, int maxLinks, string more = "...", bool htmlEncode = true, bool moreAsEntry = true)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            List<string> entries = value.Split(new[] { NameSeparator }, StringSplitOptions.None).ToList();
            bool truncated = maxLinks > 0 && entries.Count > maxLinks;
            if (truncated)
                entries = entries.Take(maxLinks).ToList();
            if (htmlEncode)
                entries = entries.Select(e => HttpUtility.HtmlEncode(e)).ToList();
            string result = string.Join(NameSeparator, entries);
            if (truncated)
                result += moreAsEntry ? NameSeparator + more : more;
            return result;
        }

        public static Stream GenerateStreamFromString(string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }
    }
}
