using System;
using System.Collections.Generic;
using System.Linq;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Operacje na wierszach jako ciągach wieloliniowych
    /// </summary>
    public static class StringLines
    {
        /// <summary>
        /// Zwraca linię wielowierszowego ciągu o zadanym numerze z obciętymi brzegu (spacje)
        /// </summary>
        /// <param name="fullString">Wielolinijkowy ciąg</param>
        /// <param name="lineNumber">Numer linii (pierwsza kolumna to linia 0</param>
        /// <returns>Wiersz o zadanym numerze w ciągu lub pusty ciąg ("")</returns>
        public static string GetLine(string fullString, int lineNumber)
        {
            if (fullString != null)
            {
                // Splitting only on '\n' leaves any '\r' in place; Trim removes it along with
                // spaces.
                var lines = fullString.Split('\n');
                // A line number past the end gives an empty string, the same as null input.
                if (lines.Length > lineNumber)
                    return lines[lineNumber].Trim();
            }

            return String.Empty;
        }

        /// <summary>
        /// Ustawia wiersz we wskazanym miejscu wielowierszowego ciągu (zastępuje ewentualnilinię pozostałymi)
        /// </summary>
        /// <param name="fullString">Ciąg źródłowy</param>
        /// <param name="line">Wstawiana linia</param>
        /// <param name="lineNumber">Numer linii ( 0 = pierwsza)</param>
        /// <returns>Oryginalny ciąg ze zmodyfikowaną linią</returns>
        /// <remarks>Kończące znaki nowego wiersza ('\n') zostają utracone</remarks>
        public static string SetLine(string fullString, string line, int lineNumber)
        {
            var lines = fullString != null ? new List<string>(fullString.Split('\n')) : new List<string>();

            // Pads with empty lines so the target index exists. For example, "a" with lineNumber 2
            // becomes "a \n \nX".
            while (lines.Count <= lineNumber)
                lines.Add(String.Empty);

            lines[lineNumber] = line;

            for (int i = 0; i < lines.Count; i++)
                lines[i] = lines[i].Trim();

            // The separator puts a space before each newline. GetLine trims that space off, so
            // text written here reads back unchanged.
            return String.Join(" \n", lines.ToArray());
        }
    }
}
