/*
 * Configures the shared PLI export for Alior Bank. The constructor sets the output encoding, the
 * allowed characters and the required-field flags that Export_PLI_Base uses while writing.
 * WriteAdditionalInfo appends one extra field to each plain transfer line. GetUsInfo forces the
 * period value for one tax form and then hands off to the base formatter.
 */
using System;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
	public class Export_PLI_ALIOR : Export_PLI_Base, IBankTransferFileFormat, IBankTransfersSendFormat
	{
	    private Guid formatGuid = new Guid("{0AC26C50-B5B7-4ED7-A99A-E8DF59E61427}");

        public Export_PLI_ALIOR()
		{
			this.TargetEncoding = System.Text.Encoding.GetEncoding(1250);
			// A negated character class: any character outside the listed punctuation, digits,
			// ASCII letters and Unicode letters counts as illegal.
			this.IllegalCharsPattern = "[^ \\$%&\\*\\(\\)\\-\\+{}'\\/,\\.0-9a-zA-Z\\p{L}]";
			this.TitleRequired = true;
			this.ZUSPayerIdentifierRequired = true;
			this.InsertSpaceInEmptyStreet = true;
            this.AdditionalTransferTypeSplitPayment = "51";
        }

        public override string FormatName
        {
            get
            {
                return "ALIOR - PLI";
            }
        }

        public override string BankName
        {
            get
            {
                return "Alior Bank SA";
            }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { string.Empty }; }
        }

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

		/// <summary>
		/// Wlasna reimplementacja. W ALIORZE dodano dodatkowe pole.
		/// </summary>
		public override void WriteAdditionalInfo(BankTransferDocument bankTransferDocument)
		{
			// Only plain transfers get the extra field; for any other document type nothing is
			// written, so that line has one field fewer.
			BankTransferPlainDocument plainDocument = bankTransferDocument as BankTransferPlainDocument;
			if (plainDocument != null)
			{
			    this.TextWriter.Write(FieldSeparator);
                this.WriteString(plainDocument.VatTransfer ? "1" : "0");
		    }
		}

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            return base.ExportBankTransferUsDocument(document);
        }

        public override string GetUsInfo(BankTransferUsDocument bankTransferUsDocument)
        {
            if (string.Equals(bankTransferUsDocument.FormSymbol, "POZOST."))
            {
                // This writes into the caller's document, so the changed period value stays on it
                // after the export.
                bankTransferUsDocument.PeriodType.PeriodValue = "0";
            }

            return base.GetUsInfo(bankTransferUsDocument);
        }
	}
}
