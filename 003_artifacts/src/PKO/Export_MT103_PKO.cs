/*
 * Configures a PKO variant of the shared MT103 transfer export. The class adds no writing logic of
 * its own. It supplies identity data (format name, bank name, the .pla extension and a fixed GUID)
 * and sets output options in its constructor, which the inherited Export_MT103_Base code then uses
 * when it writes the file.
 */
using System;
using System.Text;

using PrilaDex.BankTransfer.Service;          //for BankTransferDocument & BankOperationDocument
using Symfonia.Common.Defs;                   //for IResult

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO
{
    /// <summary>
    /// Eksport przelewu do formatu MT103
    /// </summary>
    public class Export_MT103_PKO : Export_MT103_Base
    {
        protected const string formatName = "PKO - MT103";
        #region Base
        public override string[] FileNameExtensions { get { return new string[] { ".pla" }; } }
        #endregion
        #region FormatBase
        private Guid formatGuid = new Guid("{95A8AD71-B3CC-4490-97D6-2A7896653C84}");
        #endregion
        #region IBankFormat
        /// <summary>
        /// Builds a new identifier from the fixed GUID on every read. The setter discards any
        /// value, so the format's identity cannot be changed from outside.
        /// </summary>
        public virtual Symfonia.Common.Defs.IIdentifier Id
        {
            get
            {
                return new Symfonia.Common.Defs.CIdentifier(formatGuid);
            }
            set { }
        }
        /// <summary>
        /// Appends the Beta marker to the protected constant, giving "PKO - MT103 (Beta)".
        /// </summary>
        public override string FormatName { get { return $"{formatName} (Beta)"; } }
        public override string BankName { get { return "Powszechna Kasa Oszczędności Bank Polski SA"; } }
        #endregion

        /// <summary>
        /// Options are set here, before any export runs: code page 852 output, CRLF between both
        /// fields and lines, diacritics and letter case kept, a comma as decimal separator, a
        /// required title, Field50_Letter "A", Field52_Letter "D", and field 124 included with no
        /// prefix.
        /// </summary>
        public Export_MT103_PKO()
        {
            TargetEncoding = System.Text.Encoding.GetEncoding(852);

            IllegalCharsPattern = @"[^ \/\?:\(\){}\+\-\$\.,'0-9a-zA-ZąćęłńóśżźĄĘŁŃÓŚŻŹ]";
            IllegalDigitsPattern = @"[^0-9\,]"; // liczby
            FieldSeparator = "\r\n";
            LineSeparator = "\r\n";
            RemoveDiacritics = false;
            ConvertToUppercase = false;
            NumberFormatInfo.NumberDecimalSeparator = ",";
            TitleRequired = true;
            Field50_Letter = "A";
            Field52_Letter = "D";
            WithFilenameInField07 = true;
            Field124Incorporate = true;         //czy podawać Field124?
            Field124SuffixPreffix = string.Empty;
            Field_71ACodingStandard = "BN2OURBN1";
        }
    }
}
