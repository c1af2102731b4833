/*
 * Configures the shared PLI exporter for one bank and replaces its ZUS record. The constructor
 * keeps letter case, requires the ZUS payer identifier and a title, and turns off the "//"
 * continuation in US details. The ZUS export writes its record field by field instead of using
 * ExportBankTransferPattern. In it, the recipient name slot carries the principal's short name,
 * the additional type is a literal 51, and WriteOther is not called. US details also drop the line
 * break after the /TI/ value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// This COM Guid attribute is separate from formatGuidId, which the Id property returns.
    /// </summary>
    [Guid("9E83DCB4-04E7-4427-B0B4-05966405F121")]
    public class Export_PLI_ING : Export_PLI_Base, IBankTransfersSendFormat
    {
        #region Constructors

        public Export_PLI_ING()
            : base()
        {
            ConvertToUppercase = false;
            ZUSPayerIdentifierRequired = true;
            TitleRequired = true;
            AddDoubleSlashUS = false;
        }

        private Guid formatGuidId = new Guid("{F991193E-8D93-434e-B2BB-16E32D2CAECD}");

        #endregion Constructors

        #region IBankFileFormat Members

        public override string FormatName
        {
            get
            {
                return @"ING - PLI";
            }
        }

        public override string BankName
        {
            get
            {
                return @"ING Bank Śląski SA";
            }
        }

        public override string[] BankSystemComplements => new string[] { string.Empty };
        /// <summary>
        /// The getter builds a new CIdentifier from the fixed GUID on every call, and assignments
        /// are ignored.
        /// </summary>
        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuidId);
            }
            set
            {
            }
        }

        #endregion IBankFileFormat Members

        /// <summary>
        /// Cuts the principal's name to its first 35 characters before GetValidChars filters them,
        /// then adds three line separators; a null or empty name yields only the separators.
        /// </summary>
        public void WritePayerShortName(BankTransferDocument document)
        {
            StringBuilder header = new StringBuilder();

            if (!string.IsNullOrEmpty(document.Principal.Name) && document.Principal.Name.Length >= 35)
                header.Append(GetValidChars(document.Principal.Name.Substring(0, 35)));
            else if (!String.IsNullOrEmpty(document.Principal.Name))
                header.Append(GetValidChars(document.Principal.Name));

            header.Append(LineSeparator);
            header.Append(LineSeparator);
            header.Append(LineSeparator);
            WriteString(header.ToString());
        }

        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            IResult result = new CResult(@"Eksport przelewów ZUS do pliku PLI");
            try
            {
                WriteDigits("120");
                TextWriter.Write(FieldSeparator);
                WriteRealizationDate(document);
                TextWriter.Write(FieldSeparator);
                WriteAmount(document);
                TextWriter.Write(FieldSeparator);
                WriteDigits(GetBankNumber(document.Principal.Account));
                TextWriter.Write(FieldSeparator);
                TextWriter.Write("0");
                TextWriter.Write(FieldSeparator);
                // Unlike the base pattern, the accounts go through WritePrincipalAccount and
                // WriteRecipientAccount, whose returned results are passed to result.Check.
                result.Check(WritePrincipalAccount(document));
                TextWriter.Write(FieldSeparator);
                result.Check(WriteRecipientAccount(document));
                TextWriter.Write(FieldSeparator);
                WriteString(GetPrincipalNameAddress(document));
                TextWriter.Write(FieldSeparator);
                // The recipient name/address slot holds the payer's short name instead of the
                // recipient's address.
                WritePayerShortName(document);
                TextWriter.Write(FieldSeparator);
                TextWriter.Write("0");
                TextWriter.Write(FieldSeparator);
                WriteDigits(GetBankNumber(document.Recipient.Account));
                TextWriter.Write(FieldSeparator);
                WriteZusInfo(document);
                TextWriter.Write(FieldSeparator);
                WriteString(string.Empty);
                TextWriter.Write(FieldSeparator);
                WriteString(string.Empty);
                TextWriter.Write(FieldSeparator);
                // A literal 51, so AdditionalTransferTypeZUS has no effect on this record.
                WriteString(@"51");

                //Additional Info Fields
                WriteAdditionalInfo(document);

                TextWriter.Write(EndOfRecord);
                TextWriter.Flush();
            }
            catch (Exception e)
            {
                result.Add(e);
            }
            return result;
        }

        /// <summary>
        /// Without the separator, the /TI/ value runs straight into "/OKR/" on the same line.
        /// </summary>
        protected override string GetUSInfoIdentifierNumberType(BankTransferUsDocument bankTransferUsDocument)
        {
            return GetUSInfoIdentifierNumberType(bankTransferUsDocument, addLineSeparator: false);
        }
    }
}
