/*
 * Configures the shared PLI exporter for another bank, with upper-case output, a required ZUS
 * payer identifier and a wider set of allowed characters. The US export adjusts the period before
 * delegating to the base, and WriteTitle supplies a default title.
 */
using System;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class Export_PLI_RAIFFEISEN : Export_PLI_Base, IBankTransfersSendFormat
    {
        #region Constructors

        public Export_PLI_RAIFFEISEN()
            : base()
        {
            ConvertToUppercase = true;
            ZUSPayerIdentifierRequired = true;
            // Besides letters and digits, this set allows most ASCII punctuation, including
            // brackets, colon, semicolon, angle brackets, question mark and equals sign.
            IllegalCharsPattern = @"[^ !@#\$%\^&\*\(\)\-\+[\]{}:;<>\.\?~`'\/,_=0-9a-zA-Z\p{L}]";
        }

        private Guid formatGuid = new Guid("{FBA6DEBA-1101-4ED7-B554-48DD60C65464}");

        #endregion Constructors

        #region IBankFileFormat Members

        public override string FormatName
        {
            get
            {
                return "Raiffeisen - PLI";
            }
        }

        public override string BankName
        {
            get
            {
                return "Raiffeisen Bank Polska SA";
            }
        }

        public override string[] BankSystemComplements => new string[] { string.Empty };

        public IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        #endregion IBankFileFormat Members

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            #region Corrections of period type for special cases

            // For the form symbols POZOST., VAT-9 and VAT9, compared after upper-casing, the
            // period value is set to "0" on the caller's document itself. This happens before the
            // base export, so CheckParametersForUS accepts the document even if the period was
            // blank.
            switch ((document.FormSymbol ?? string.Empty).ToUpper())
            {
                case "POZOST.":
                    document.PeriodType.PeriodValue = "0";
                    break;

                case "VAT-9":
                    document.PeriodType.PeriodValue = "0";
                    break;

                case "VAT9":
                    document.PeriodType.PeriodValue = "0";
                    break;
            }

            #endregion Corrections of period type for special cases

            return base.ExportBankTransferUsDocument(document);
        }

        public override void WriteTitle(BankTransferPlainDocument bankTransferPlainDocument)
        {
            // A null or empty title is replaced on the document object, so the change stays after
            // the call.
            if (string.IsNullOrEmpty(bankTransferPlainDocument.Title))
                bankTransferPlainDocument.Title = @"Zlecenie przelewu";

            base.WriteTitle(bankTransferPlainDocument);
        }
    }
}
