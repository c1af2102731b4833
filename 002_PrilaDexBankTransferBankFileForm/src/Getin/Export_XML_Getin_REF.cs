using System;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Getin
{
    public class Export_XML_Getin_REF : Export_XML_Getin
    {
        private Guid formatGuid = new Guid("{47af9167-8275-4360-801a-6c87e80eb137}");

        public Export_XML_Getin_REF()
        {
            // Both flags are set after the base constructor, so the reference number goes at the
            // end of the title and not at the start, whatever the base set.
            InsertReferenceNumberAtTitleEnd = true;
            InsertReferenceNumberAtTitleStart = false;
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
            get { return new string[] { " - REF" }; }
        }

        /// <summary>
        /// Unikalny identyfikator
        /// </summary>
        public override IIdentifier Id
        {
            get
            {
                // A fresh identifier per call from a fixed guid; the setter ignores assigned
                // values.
                return new CIdentifier(this.formatGuid);
            }
            set { }
        }
    }
}
