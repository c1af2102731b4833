/*
 * Alior Bank's MT103 variant changes only the base class settings and the charges field. It allows
 * the characters *{}$%& and the backslash in text, but not '?'. It turns on the field 124 wrapper,
 * with "$" placed before every wrapper after the first, and writes field 50 as name and address
 * lines. Its format name shows as "ALIOR - MT103 (Beta)", and its identifier is a fixed GUID that
 * the setter ignores.
 */
using PrilaDex.BankTransfer.Service;
using System;
using System.Text;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class Export_MT103_Alior : Export_MT103_Base, IBankTransferFileFormat
    {
        protected const string formatName = "ALIOR - MT103";
        private Guid formatGuid = new Guid("{56E66EF6-2754-4415-8A84-B4C626BCE025}");

        public override string FormatName => string.Join(" ", formatName, "(Beta)");
        public override string BankName => "Alior Bank SA";

        public virtual IIdentifier Id
        {
            get => new CIdentifier(formatGuid);
            set { }
        }

        public Export_MT103_Alior()
        {
            TargetEncoding = Encoding.GetEncoding(1250);
            IllegalCharsPattern = @"[^ \/\\:\(\)\*{}\$%&\.,'\-\+0-9a-zA-Z]";
            IllegalDigitsPattern = @"[^0-9\,]";
            FieldSeparator = "\r\n";
            LineSeparator = "\r\n";
            RemoveDiacritics = true;
            ConvertToUppercase = false;
            NumberFormatInfo.NumberDecimalSeparator = ",";
            TitleRequired = true;
            Field50_Letter = String.Empty;
            Field52_Letter = "D";
            WithFilenameInField07 = true;
            Field124Incorporate = true;
            Field124SuffixPreffix = "$";
            Field_71ACodingStandard = "BN2OURBN1";
        }

        /// <summary>
        /// Always writes OUR, whatever the transfer's Charges value, so Field_71ACodingStandard has
        /// no effect on this format.
        /// </summary>
        public override string GetField_71A(BankTransferCurrencyDocument document)
            => $":71A:OUR{EndOfRecord}";
    }
}
