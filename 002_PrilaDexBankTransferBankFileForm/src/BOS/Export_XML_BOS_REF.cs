/*
 * Variant of the BOŚ XML export that differs only in where the reference number is placed in the
 * title, its display name and complement, and its identifier.
 */
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.BOS
{
    public class Export_XML_BOS_REF : Export_XML_BOS
    {
        public Export_XML_BOS_REF()
        {
            // The reference number goes at the end of the title, not at its start.
            InsertReferenceNumberAtTitleEnd = true;
            InsertReferenceNumberAtTitleStart = false;
        }

        public override string FormatName
        {
            get { return $"{base.FormatName} - REF"; }
        }

        public override string BankName
        {
            get { return base.BankName; }
        }

        public override string[] BankSystemComplements
        {
            get { return new[] { " - REF" }; }
        }

        public override IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        /// <summary>
        /// Separate from the base class's private GUID, so this format reports its own Id.
        /// </summary>
        private System.Guid formatGuid = new System.Guid("{3762fd6f-f0f7-4aec-bb53-d22aadd26f2a}");
    }

}
