using System;
using System.Text.RegularExpressions;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.CreditAgricole
{
    /// <summary>
    /// Klasa dekodera dla formatu plików MT940 - Multicash - Credit Agricole wersji 4.5.2.1
    /// </summary>
    public class Field86Parser_CreditAgricole : BankFileFormatPlugin.Beta.FieldParsers.Field86Parser
    {
        public Field86Parser_CreditAgricole() : base()
        {
            this.MultiLineSeparator = "\n";
        }

        /// <summary>
        /// Parsowanie pola :86: 
        /// </summary>
        public override void Parse(Interfaces.IBufferedTextReader input, BankOperationDocument doc)
        {
            string inputBuffer = this.Parse(input);

            // weryfikacja czy nie "zwykły" format który wykrył już bazowy parser
            if (GuessedFormat == FormatType.Unknown && ApprovedFormat == FormatType.Unknown && regexAgricoleSubfieldsFormat.IsMatch(inputBuffer)) 
            {
                // This applies only when the base parser recognised neither format. The regex
                // needs a code line, then a NA RACH./DLA or Z RACH./OD part, then a TYT. part.
                GuessedFormat = FormatType.SpecificSubfieldFormat;
            }
            this.Parse(inputBuffer, doc);

            // This must run after Parse, because it reads the OperationTitle that Parse fills.
            this.Parse_Title(this.OperationTitle, doc);
        }

        /// <summary>
        /// Parsowanie formatu :86: względem formatu specyficznego
        /// </summary>
        /// <param name="str"></param>
        /// <param name="doc"></param>
        protected override void Parse_SpecificSubfieldFormat(string str, BankOperationDocument doc)
        {
            this.OperationCodeGVC = int.Parse(str.Substring(0, 3));
            if (doc.OperationCodeGVC <= 0)
            {
                doc.OperationCodeGVC = this.OperationCodeGVC;
            }

            // znajdź znak nowej linii, reszta wiersza zostanie dodana na końcu spreparowanej "podpolnej"
            int lineEnd = str.IndexOf(MultiLineSeparator);
            // Skips the three-digit code and the '>00' marker, six characters in all. It then
            // joins the rest of line one to the text after the first newline with '; ', keeping at
            // most 4096 further characters. Example: "020>00ABC\nTYT.:X;" becomes "ABC; TYT.:X;".
            str = str.SubstringSafe(6, lineEnd - 6)
                // dodaj reszte wiersza 1 i kolejny wiersz jeśli jest
                 + "; " + str.SubstringSafe(lineEnd + 1, 4096);
            // usuń znaki końca wiersza pozostałe
            str = str.Replace(MultiLineSeparator, string.Empty);
            this.Parse_NamedSubfieldsFormat(str, doc);
        }

        private static Regex regexAgricoleSubfieldsFormat = new Regex(
            string.Format(
                    @"\d\d\d>00.*\n" // kod i nagłówek
                    + @"(" // alternatywa kontrahent/ew.płatność
                    + @"([ ]?NA RACH\.:[ ]?({0});([ ]?DLA:.*;))" // wewnętrzny
                    + @"|([ ]?Z RACH\.:[ ]?({0});([ ]?OD:.*;))" // zewnętrzny
                    + @")"
                    + @"[\n]?([ ]?TYT\.:.*;)" // tytuł
                    , @"(([\dA-Z][ -]?){8,40})?")
            , RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
