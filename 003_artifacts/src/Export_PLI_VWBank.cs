/*
 * Sets up a PLI-format transfer export for one bank. The constructor sets the inherited formatting
 * options, the properties return fixed display names, and Id is built from a constant GUID.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class Export_PLI_VWBank : Export_PLI_Base, IBankTransferFileFormat, IBankFileFormat, IBankTransfersSendFormat
    {
        private Guid formatGuid = new Guid("{D4BAEFEF-83AE-48E7-9A2D-7F200C67DBB1}");
        public Export_PLI_VWBank()
        {
            // Output uses comma-separated fields and "|" between records, encoded as ISO-8859-2,
            // with text kept in its original case and diacritics. A title and a ZUS payer
            // identifier are required, and obligation identifiers get a prefix and are limited to
            // 40 characters.
            FieldSeparator = ",";
            LineSeparator = "|";
            TargetEncoding = Encoding.GetEncoding("iso-8859-2");
            ConvertToUppercase = false;
            RemoveDiacritics = false;
            TitleRequired = true;
            base.AddDoubleSlashUS = false;
            base.ZUSPayerIdentifierRequired = true;
            ForceObligationIdentificationPrefix = true;
            MaxObligationIdentificationLength = 40;
        }

        public override string FormatName
        {
            get { return "VWBank - PLI (Beta)"; }
        }

        public override string BankName
        {
            get { return "Volkswagen Bank Polska SA"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { " (Beta)" }; }
        }

        public IIdentifier Id
        {
            get
            {
                // A new identifier is built from the same GUID on each read, and the empty setter
                // ignores assigned values, so the id never changes.
                return new CIdentifier(formatGuid);
            }
            set { }
        }
    }
}
