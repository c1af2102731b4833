/*
 * Configures the shared MT103 export for this bank. The constructor only sets base-class options:
 * output in code page 852, uppercase text with diacritics removed, a comma decimal separator, CRLF
 * between fields and lines, and a required title. The base class does the writing.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Linq;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PEKAO
{
    public class Export_MT103_PEKAO : Export_MT103_Base
    {
        protected const string formatName = "PEKAO - MT103";

        private Guid formatGuid = new Guid("{97850E94-9820-47F3-AB92-39047602F844}");
        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set { }
        }

        /// <summary>
        /// Joins with a space, giving "PEKAO - MT103 (Beta)".
        /// </summary>
        public override string FormatName { get { return String.Join(" ", formatName, "(Beta)"); } }
        public override string BankName { get { return "Bank Polska Kasa Opieki SA"; } }

        public Export_MT103_PEKAO()
            : base()
        {
            TargetEncoding = Encoding.GetEncoding(852);
            // Matches any character other than space, letters, digits, the apostrophe and / ? : (
            // ) - + . ,
            IllegalCharsPattern = "[^ \\/\\?:\\(\\)\\-\\+\\.,'0-9a-zA-Z]";
            IllegalDigitsPattern = "[^0-9\\,]";
            FieldSeparator = "\r\n";
            LineSeparator = "\r\n";
            RemoveDiacritics = true;
            ConvertToUppercase = true;
            NumberFormatInfo.NumberDecimalSeparator = ",";
            TitleRequired = true;
            Field50_Letter = string.Empty;
            Field52_Letter = "D";
            WithFilenameInField07 = true;
            Field124Incorporate = true;
            Field124SuffixPreffix = "$";
            Field_71ACodingStandard = "BN2OURBN1";
        }
    }
}
