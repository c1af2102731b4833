using System;
using PrilaDex.BankTransfer.BankFileFormatPlugin.BZ_WBK_2014_06;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.BZ_WBK_2014_06_REF
{
    /// <summary>
    /// Export variant that differs from its base only in name, identifier, bank system complement
    /// and in placing the reference number at the end of the title.
    /// </summary>
    public class Export_TXT_BZWBK_2014_06_REF : Export_TXT_BZWBK_2014_06
    {
        private Guid formatGuid = new Guid("{27BAF23F-1DD5-4AD2-8694-2824830BBF32}");

        public Export_TXT_BZWBK_2014_06_REF()
        {
            // The base constructor has already run, so this overrides whatever reference number
            // placement it chose.
            InsertReferenceNumberAtTitleEnd = true;
        }

        /// <summary>
        /// Nazwa formatu eksportu
        /// </summary>
        public override string FormatName
        {
            get { return base.FormatName + " - REF"; }
        }

        /// <summary>
        /// Nazwa banku
        /// </summary>
        public override string BankName
        {
            get { return base.BankName; }
        }

        /// <summary>
        /// Uzupełnienie nazwy systemu bankowego wpisywane po nazwie systemu będącej
        /// nazwą banku i oddzielonej myślnikiem. Domyślnie uzupełnienie jest puste.
        /// </summary>
        public override string[] BankSystemComplements
        {
            get
            {
                return new string[] { " - wer.14.06 - REF" };
            }
        }

        /// <summary>
        /// Unikalny identyfikator
        /// </summary>
        public override IIdentifier Id
        {
            get
            {
                // A new identifier is built on every call from the fixed guid; anything passed to
                // the setter is discarded.
                return new CIdentifier(this.formatGuid);
            }
            set { }
        }
    }
}
