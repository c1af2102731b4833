/*
 * Configures the generic PLI exporter from Export_PLI_Base for Credit Agricole through constructor
 * settings alone. These are comma fields, quoted text, pipe-separated lines inside a field, code
 * page 1250 with diacritics kept, quote-to-backtick replacements and patterns for illegal
 * characters. ZUS and tax flags tune how the base class writes ZUS and tax transfers. The other
 * members report the format name, bank name, system variant and identifier.
 */
using PrilaDex.BankTransfer.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.BankFileFormatPlugin;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.CreditAgricole
{
    /// <summary>
    /// Klasa implementująca format pliku 'PLI' (Credit Agricole)
    /// </summary>
    public class Export_PLI_CreditAgricole : Export_PLI_Base
    {
        #region Properties
        /// <summary>
        /// FormatName joins this with "(Beta)".
        /// </summary>
        protected const string formatName = "Credit Agricole - PLI";

        /// <summary>
        /// Identyfikator formatu wymiany
        /// </summary>
        private System.Guid formatGuid = new System.Guid("{B8FC1AFB-0ADD-413A-96C2-0C79916AB08E}");
        #endregion
        #region Constructor
        /// <summary>
        /// Konstruktor klasy 'Export_PLI_CreditAgricole'
        /// </summary>
        public Export_PLI_CreditAgricole()
            : base()
        {
            // Lines within one field, such as title lines, are joined with "|", and fields are
            // separated by commas.
            FieldSeparator = ",";
            LineSeparator = "|";
            // Text is wrapped in double quotes. ReplacedStrings maps the double quote and other
            // quote-like characters to a backtick, so text does not contain the mark character
            // itself.
            TextMark = "\"";

            ConvertToUppercase = false;
            RemoveDiacritics = false;

            TargetEncoding = System.Text.Encoding.GetEncoding(1250);

            TitleRequired = false;

            // pozbądźmy się pułapek w tekstowych znakach - ile się da
            this.ReplacedStrings = new System.Collections.Generic.Dictionary<string, string>() 
            {
                //'
                { "'", "`" },
                //„
                { "„", "`" },
                //"
                { "\"", "`" },
                //‘ 
                { "‘", "`" },
                 //’ 
                { "’", "`" },
            };

            //Znaki różniące się od: '!":;<>?{|}~¦€§ÄäËëÖöÜüß„…†‡‰Š‹ŤŽ‘’“”•–—™š›ťžˇ˘¤¨©Ş«¬®°±˛´µ¶·¸ş»Ľ˝ľŔÁÂĂĹÇČÉĚÍÎĎĐŇÔŐ×ŘŮÚŰÝŢŕáâăĺçčéěíîďđňôő÷řůúűýţ˙]
            this.IllegalCharsPattern = @"[!"":;<>\?\{|\}~¦€§ÄäËëÖöÜüß„…†‡‰Š‹ŤŽ‘’“”•–—™š›ťžˇ˘¤¨©Ş«¬®°±˛´µ¶·¸ş»Ľ˝ľŔÁÂĂĹÇČÉĚÍÎĎĐŇÔŐ×ŘŮÚŰÝŢŕáâăĺçčéěíîďđňôő÷řůúűýţ˙]";


            // Digit fields keep only 0 to 9.
            this.IllegalDigitsPattern = @"[^0-9]";

            //Spacja dozwolona
            this.IllegalLettersPattern = @"[^ \p{L}]";

            //Spacja dozwolona
            this.IllegalDigitsOrLettersPattern = @"[^ 0-9a-zA-ZąęćłóśżźĄĘĆŁÓŚŻŹ]";

            // Requires the ZUS payer identifier and keeps the US2 info format off. The base class
            // reads these when it writes ZUS and tax-office transfers.
            ZUSPayerIdentifierRequired = true;
            UseUS2InfoFormat = false;

            // Setting this to false keeps the reference number from being appended to the end of
            // the title.
            InsertReferenceNumberAtTitleEnd = false;
        }
        #endregion
        #region Properties
        public override string FormatName
        {
            get
            {
                return string.Join(" ", new string[] { formatName, "(Beta)" });
            }
        }

        public override string BankName
        {
            get
            {
                return "Credit Agricole Bank Polska SA";
            }
        }

        public override string[] BankSystemComplements
        {
            get
            {
                return new string[] { " (Beta)" };
            }
        }
        /// <summary>
        /// Each get builds a new CIdentifier from formatGuid, and the setter discards any value it
        /// is given.
        /// </summary>
        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set
            {
            }
        }
        #endregion
    }
}
