/*
 * Small helpers that turn values into field text: quoted strings, dot-decimal amounts,
 * day/month/year dates, NRB numbers without the IBAN country code, and the environment newline.
 */
using Symfonia.Common.Subjects.BankingInfos;
using System;

namespace BankTransfer.BankFileFormatPlugin.Beta.NBP.Formatters
{
    public class ExportFieldFormatterVideoTEL
    {
        public string FormatEmptyField() => FormatAsText(string.Empty);

        /// <summary>
        /// "f" follows the current culture, so under a comma-decimal culture 12.5 becomes "12,50"
        /// and then "12.50".
        /// </summary>
        public string FormatAmount(decimal amount) => $"{amount:f}".Replace(',', '.');

        public string FormatNRBNumber(string input) => FBankingInfos.RemoveIBANCountryCode(input);

        public string FormatNewLine() => Environment.NewLine;

        public string FormatDate(DateTime date) => date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).Replace('-', '/');

        public string FormatAsText(string input) => $"\"{input}\"";
    }
}
