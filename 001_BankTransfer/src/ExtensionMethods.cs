/*
 * Provides string helpers that tolerate null input and out-of-range positions by clamping indexes
 * and lengths, falling back to an empty string or -1. Split builds on SubstringSafe to cut text
 * into fixed-width pieces. The remaining helpers join, clean or strip text, and
 * RemoveInvalidXmlChars keeps only characters that XML 1.0 allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Metody pomocnicze dla ciągów znaków, używane przez serwis i pluginy formatów
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Example: ("ABCDEF", 4, 10) clamps the length to 2 and returns "EF". A negative start
        /// becomes 0, and a start at or past the end gives an empty string.
        /// </summary>
        public static string SubstringSafe(this string str, int startIndex, int length)
        {
            if (str == null)
                return String.Empty;
            if (startIndex < 0)
                startIndex = 0;
            if (startIndex >= str.Length || length <= 0)
                return String.Empty;
            return str.Substring(startIndex, Math.Min(length, str.Length - startIndex));
        }

        public static int IndexOfAnySafe(this string str, char[] anyOf, int startIndex, int count)
        {
            if (str == null || startIndex < 0 || startIndex >= str.Length || count <= 0)
                return -1;
            // The count is clamped to the characters left, so ("abc", 1, 99) searches only "bc".
            return str.IndexOfAny(anyOf, startIndex, Math.Min(count, str.Length - startIndex));
        }

        /// <summary>
        /// Dzieli tekst na wiersze (znak '\n') i każdy wiersz na kawałki o długości co najwyżej maxLength; zwraca najwyżej maxLines kawałków
        /// </summary>
        public static string[] Split(this string str, int maxLength, int maxLines = int.MaxValue)
        {
            var result = new List<string>();
            // Carriage returns are dropped, so CRLF and LF text split the same way.
            foreach (var line in (str ?? String.Empty).Replace("\r", String.Empty).Split('\n'))
            {
                int index = 0;
                // The do-while adds at least one piece per line, so an empty line stays as an
                // empty string. Example: "ABCDE" with maxLength 2 gives "AB", "CD", "E".
                do
                {
                    result.Add(line.SubstringSafe(index, maxLength));
                    index += maxLength;
                }
                while (index < line.Length);
            }
            // All lines are cut before the limit is applied, so text past maxLines pieces is
            // dropped, not merged.
            return result.Take(maxLines).ToArray();
        }

        public static string AppendIfNotEmpty(this string str, string separator, string value)
        {
            if (String.IsNullOrEmpty(value))
                return str ?? String.Empty;
            if (String.IsNullOrEmpty(str))
                return value;
            return str + separator + value;
        }

        public static string AppendSpaceIfNotEmpty(this string str)
        {
            return String.IsNullOrEmpty(str) ? String.Empty : str + " ";
        }

        /// <summary>
        /// Usuwa znaki niedozwolone w XML 1.0
        /// </summary>
        public static string RemoveInvalidXmlChars(this string str)
        {
            if (String.IsNullOrEmpty(str))
                return String.Empty;
            var sb = new StringBuilder(str.Length);
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                // A valid surrogate pair is kept whole. A lone surrogate matches neither branch
                // and is dropped, as are other control characters and U+FFFE and U+FFFF.
                if (Char.IsHighSurrogate(c) && i + 1 < str.Length && Char.IsLowSurrogate(str[i + 1]))
                {
                    sb.Append(c).Append(str[++i]);
                }
                else if (c == '\t' || c == '\n' || c == '\r' || (c >= ' ' && c <= '\uD7FF') || (c >= '\uE000' && c <= '\uFFFD'))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string RemoveWhitespace(this string str)
        {
            return String.IsNullOrEmpty(str) ? String.Empty : new string(str.Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }
    }
}
