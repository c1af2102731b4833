/*
 * Configures the PLI export for BGŻ BNP Paribas and supplies its own tax-transfer text. The
 * constructor sets the flags that Export_PLI_Base reads while writing, and only .pli is offered as
 * a file extension. GetUsInfo builds the tagged string /TI/ /OKR/ /SFP/ /TXT/ from a
 * BankTransferUsDocument entirely by itself, without calling the base implementation.
 */
using System;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System.Text.RegularExpressions;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
	public class Export_PLI_BGZ : Export_PLI_Base, IBankTransferFileFormat, IBankTransfersSendFormat
	{
	    private Guid formatGuid = new Guid("{3e201d00-d65a-424a-bbd5-5eb79a2fc3f2}");

        public Export_PLI_BGZ()
		{
			this.IllegalCharsPattern = "[^0-9a-zA-Z\\p{L}\\/?\\-'\\(\\)\\+,\\. ]";
			this.ConvertToUppercase = true;
			this.TargetEncoding = System.Text.Encoding.GetEncoding(1250);
			this.TitleRequired = true;
			this.InsertReferenceNumberAtTitleEnd = true;
			this.ZUSPayerIdentifierRequired = true;
			// This second assignment overrides the one above, so this format leaves reference
			// insertion off; Export_PLI_BGZ_REF switches it back on.
			this.InsertReferenceNumberAtTitleEnd = false;
			this.InsertReferenceNumberAtTitleStart = false;
            // Caps the cleaned obligation identification in GetUsInfo at 20 characters.
            this.MaxObligationIdentificationLength = 20;
		}

        public override string[] FileNameExtensions 
        { 
            get { return new string[] { ".pli" }; }
        }

        public override string FormatName
        {
            get
            {
                return "BGŻ - PLI";
            }
        }

        public override string BankName
        {
            get
            {
                return "Bank BGŻ BNP Paribas SA";
            }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { }; }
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

        public override string GetUsInfo(BankTransferUsDocument bankTransferUsDocument)
        {
            StringBuilder usInfo = new StringBuilder();
            usInfo.Append("/TI/");
            usInfo.Append(bankTransferUsDocument.PrincipalIdentifierType);
            usInfo.Append(bankTransferUsDocument.PrincipalIdentifier);
            usInfo.Append("/OKR/");
            // Removes every character other than letters, digits, space, apostrophe, comma, dot
            // and hyphen; a null identification becomes empty here.
            var obligationIdentification = Regex.Replace(bankTransferUsDocument.ObligationIdentification ?? string.Empty, "[^0-9a-zA-Z\\p{L} ',.-]", "");
            if (bankTransferUsDocument.FormSymbol != null && bankTransferUsDocument.FormSymbol.Equals("POZOST."))
            {
                // For form symbol POZOST. a fixed value of three spaces and a zero replaces the
                // document's period value.
                usInfo.Append("   0");
            }
            else
            {
                usInfo.Append(bankTransferUsDocument.PeriodType.PeriodValue);
            }
            usInfo.Append("/SFP/");
            if (bankTransferUsDocument.FormSymbol != null)
            {
                var formSymbol = bankTransferUsDocument.FormSymbol.ToUpper();
                // With FormSymbolRemoveDash set, only letters, digits and dots are kept, so an
                // upper-cased symbol such as AB-1 becomes AB1.
                if (this.FormSymbolRemoveDash)
                {
                    usInfo.Append(Regex.Replace(formSymbol, "[^0-9a-zA-Z.]", ""));
                }
                else
                {
                    usInfo.Append(formSymbol);
                }
            }

            // The test uses the raw value, so an identification that cleans down to nothing still
            // produces the /TXT/ tag followed by empty text.
            if (!string.IsNullOrEmpty(bankTransferUsDocument.ObligationIdentification))
            {
                // When ForceObligationIdentificationPrefix is set, the /TXT/ tag is left out and
                // the text follows the form symbol directly.
                if (!ForceObligationIdentificationPrefix) usInfo.Append("/TXT/");

                if (obligationIdentification.Length > this.MaxObligationIdentificationLength)
                {
                    obligationIdentification = obligationIdentification.Substring(0, this.MaxObligationIdentificationLength);
                }

                // With the limit of 20 set in the constructor, this branch is reached only when a
                // subclass raises MaxObligationIdentificationLength. The text is then split after
                // 20 characters, with // inserted between the parts if AddDoubleSlashUS is set.
                if (obligationIdentification.Length > 20)
                {
                    usInfo.Append(obligationIdentification.Substring(0, 20));
					if(this.AddDoubleSlashUS)
                    	usInfo.Append("//");
                    usInfo.Append(obligationIdentification.Substring(20));
                }
                else
                    usInfo.Append(obligationIdentification);
            }
            else
            {
                // A missing identification still yields a /TXT/ section, holding a single hyphen.
                usInfo.Append("/TXT/");
                usInfo.Append("-");
            }

            return usInfo.ToString();
        }
	}
}
