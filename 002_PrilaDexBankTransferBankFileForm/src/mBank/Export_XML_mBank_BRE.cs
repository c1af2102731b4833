/*
 * Writes PLI records for mBank. Each exporter writes fields straight to the base TextWriter,
 * separated by FieldSeparator, and ends the record with EndOfRecord. US and ZUS transfers get
 * their own layouts here, starting with 190 and 120 respectively. Other transfers use the base
 * export with the WriteTitle and PrepareReferenceNumber overrides. Several overrides clean the
 * document in place before the base formatting runs, so the export changes the caller's objects.
 * Failures are caught per document and returned in the result.
 */
using PrilaDex.BankTransfer.Service;
using PrilaDex.Defs;
using Symfonia.Common.Defs;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.mBank
{
    public class Export_PLI_mBank_BRE : Export_PLI_Base
    {
        private System.Guid formatGuid = new System.Guid("0C259DB3-CA03-4755-A977-1BD0186946C8");

        public Export_PLI_mBank_BRE()
        {
            TitleRequired = true;
            AddDoubleSlashUS = false;
            // Records are encoded in Windows code page 1250.
            TargetEncoding = System.Text.Encoding.GetEncoding(1250);
            LineSeparatorOnEnd = false;
            // Negated class: everything except space, underscore, $ % & ( ) - { } ' / , . digits
            // and letters counts as illegal; \p{L} keeps Polish letters.
            IllegalCharsPattern = @"[^ _\$%&\(\)\-{}'\/,\.0-9a-zA-Z\p{L}]";
            // Characters removed from or rejected in the tax obligation identification.
            IllegalObligationIdentificationPattern = "[:\\*;'\"+!\\?\\/#\\[\\]{}_<>&=@\\^]";
        }

        public override string FormatName
        {
            get { return "mBank (BRE) - PLI"; }
        }

        public override string BankName
        {
            get { return "mBank SA (BRE)"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new[] { " (Beta)" }; }
        }

        public virtual IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        /// <summary>
        /// Removes ( ) % $ { } _ &amp;, which IllegalCharsPattern lets through; here it is applied
        /// only to the name and address fields of a US transfer.
        /// </summary>
        private Regex regexUsAddressClear = new Regex("[)(%$}{_&]", RegexOptions.Compiled);
        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            // The name and address fields of both parties are cleaned in place before the try
            // block, so the changes stay on the caller's document even if the export fails.
            var res = new CResult("Eksport przelewów US do pliku PLI");

            if (!String.IsNullOrEmpty(document.Principal.Street))
            {
                document.Principal.Street = regexUsAddressClear.Replace(document.Principal.Street, string.Empty);
            }
            if (!String.IsNullOrEmpty(document.Principal.Place))
            {
                document.Principal.Place = regexUsAddressClear.Replace(document.Principal.Place, string.Empty);
            }
            if (!String.IsNullOrEmpty(document.Principal.PostCode))
            {
                document.Principal.PostCode = regexUsAddressClear.Replace(document.Principal.PostCode, string.Empty);
            }
            if (!String.IsNullOrEmpty(document.Principal.Name))
            {
                document.Principal.Name = regexUsAddressClear.Replace(document.Principal.Name, string.Empty);
            }

            if (!String.IsNullOrEmpty(document.Recipient.Street))
            {
                document.Recipient.Street = regexUsAddressClear.Replace(document.Recipient.Street, string.Empty);
            }
            if (!String.IsNullOrEmpty(document.Recipient.Place))
            {
                document.Recipient.Place = regexUsAddressClear.Replace(document.Recipient.Place, string.Empty);
            }
            if (!String.IsNullOrEmpty(document.Recipient.PostCode))
            {
                document.Recipient.PostCode = regexUsAddressClear.Replace(document.Recipient.PostCode, string.Empty);
            }
            if (!String.IsNullOrEmpty(document.Recipient.Name))
            {
                document.Recipient.Name = regexUsAddressClear.Replace(document.Recipient.Name, string.Empty);
            }

            // Fields are written as they are produced. An exception part-way through leaves the
            // fields already written in the writer, and the exception itself goes into the result.
            try
            {
                WriteDigits("190");
                TextWriter.Write(FieldSeparator);
                WriteRealizationDate(document);
                TextWriter.Write(FieldSeparator);
                WriteAmount(document);
                TextWriter.Write(FieldSeparator);
                WriteDigits(GetBankNumber(document.Principal.Account));
                TextWriter.Write(FieldSeparator);
                TextWriter.Write("0");
                TextWriter.Write(FieldSeparator);
                // The account writers return results that are merged here rather than caught as
                // exceptions.
                res.Check(WritePrincipalAccount(document));
                TextWriter.Write(FieldSeparator);
                res.Check(WriteRecipientAccount(document));
                TextWriter.Write(FieldSeparator);
                WriteSubjectUSNameAddress(document.Principal, true);
                TextWriter.Write(FieldSeparator);
                WriteSubjectUSNameAddress(document.Recipient, false);
                TextWriter.Write(FieldSeparator);
                TextWriter.Write("0");
                TextWriter.Write(FieldSeparator);
                WriteDigits(GetBankNumber(document.Recipient.Account));
                TextWriter.Write(FieldSeparator);
                // UseUS2InfoFormat picks one of the two tax-info layouts provided by the base
                // class.
                if (UseUS2InfoFormat)
                {
                    WriteUS2Info(document);
                }
                else
                {
                    WriteUsInfo(document);
                }
                TextWriter.Write(FieldSeparator);
                WriteString(string.Empty);
                TextWriter.Write(FieldSeparator);
                WriteString(string.Empty);
                TextWriter.Write(FieldSeparator);
                // A fixed 71 comes before the additional info in the US record; the ZUS record
                // writes 51 at this point.
                WriteString("71");
                WriteAdditionalInfo(document);
                TextWriter.Write(EndOfRecord);
                TextWriter.Flush();
            }
            catch (System.Exception ex)
            {
                res.Add(ex);
            }

            return res;
        }
        protected override string GetUSInfoIdentifierNumberType(BankTransferUsDocument bankTransferUsDocument)
        {
            return GetUSInfoIdentifierNumberType(bankTransferUsDocument, false);
        }
        /// <summary>
        /// For POZOST. the period is left empty. FormSymbol must not be null here, because ToUpper
        /// is called on it directly.
        /// </summary>
        protected override string GetUSPeriodValue(BankTransferUsDocument bankTransferUsDocument)
        {
            if (bankTransferUsDocument.FormSymbol.ToUpper().Equals("POZOST."))
                return string.Empty;
            return base.GetUSPeriodValue(bankTransferUsDocument);
        }

        /// <summary>
        /// Trim removes spaces and separators only at the ends, so " |a|b| " becomes "a|b" and
        /// inner line breaks stay.
        /// </summary>
        public override string GetUsInfo(BankTransferUsDocument bankTransferUsDocument)
        {
            var res = base.GetUsInfo(bankTransferUsDocument);
            // Usunięcie znaków startu i końca linii
            return res.Trim(new[] { ' ', LineSeparator[0] });
        }

        /// <summary>
        /// Same field order as the US record, but the principal comes from
        /// WritePrincipalNameAddress. The recipient is the fixed ZUS name, split by '|' into the
        /// name and a '-' line.
        /// </summary>
        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            var res = new CResult("Eksport przelewów ZUS do pliku PLI - BRE");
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
                res.Check(WritePrincipalAccount(document));
                TextWriter.Write(FieldSeparator);
                res.Check(WriteRecipientAccount(document));
                TextWriter.Write(FieldSeparator);
                WritePrincipalNameAddress(document);
                TextWriter.Write(FieldSeparator);
                WriteString("Zakład Ubezpieczeń Społecznych|-");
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
                WriteString("51");
                WriteAdditionalInfo(document);
                TextWriter.Write(EndOfRecord);
                TextWriter.Flush();
            }
            catch (System.Exception ex)
            {
                res.Add(ex);
            }

            return res;
        }

        /// <summary>
        /// The title is cleaned in place on the document with RemoveInvalidXmlChars, and then * + /
        /// ' are removed, even though / and ' pass IllegalCharsPattern.
        /// </summary>
        public override void WriteTitle(BankTransferPlainDocument bankTransferPlainDocument)
        {
            if (!string.IsNullOrEmpty(bankTransferPlainDocument.Title))
            {
                // Usunięcie znaków: * + / '
                bankTransferPlainDocument.Title = Regex.Replace(ExtensionMethods.RemoveInvalidXmlChars(bankTransferPlainDocument.Title), @"[\*\+\/']", "");
            }
            base.WriteTitle(bankTransferPlainDocument);
        }
        /// <summary>
        /// Builds the three-line name and address field of a tax transfer. An empty name after
        /// cleaning throws a validation error keyed to PrincipalName or RecipientName.
        /// </summary>
        public void WriteSubjectUSNameAddress(BankTransferDocument.Subject subject, bool principal)
        {
            System.Text.StringBuilder res = new System.Text.StringBuilder();

            var name = GetValidChars(subject.Name);
            if (string.IsNullOrEmpty(name) && principal)
            {
                throw new ObjectValidationException("Nazwa zleceniodawcy nie może być pusta.", "PrincipalName");
            }
            if (string.IsNullOrEmpty(name) && !principal)
            {
                throw new ObjectValidationException("Nazwa zleceniobiorcy nie może być pusta.", "RecipientName");
            }
            var street = GetValidChars(subject.Street) ?? string.Empty;
            var place = GetValidChars(subject.Place) ?? string.Empty;
            var postcode = GetValidChars(subject.PostCode) ?? string.Empty;
            
            // The principal name is cut to 35 characters, followed by the street and then a line
            // with postcode and place. Without a street, the postcode line comes second and a
            // trailing separator follows it. With no address at all, the second line is a single
            // dot.
            if (principal)
            {
                res.Append(ExtensionMethods.SubstringSafe(name, 0, 35));
                res.Append(LineSeparator);
                string tmp = "";

                if (string.IsNullOrEmpty(street) && string.IsNullOrEmpty(place) && string.IsNullOrEmpty(postcode))
                {
                    res.Append(".");
                    res.Append(LineSeparator);
                }
                else
                {
                    if (!string.IsNullOrEmpty(street))
                    {
                        tmp += ExtensionMethods.SubstringSafe(street, 0, 35);
                        tmp += LineSeparator;
                    }
                    // Postcode and place share one 35-character line: a 6-character postcode
                    // leaves 34 - 6 = 28 characters for the place after the space. An empty
                    // postcode still gives a leading space, and a postcode of 35 or more
                    // characters leaves the place out.
                    postcode = ExtensionMethods.SubstringSafe(postcode, 0, 35);
                    tmp += postcode;
                    if (postcode.Length < 35)
                    {
                        tmp = tmp + " " + ExtensionMethods.SubstringSafe(place, 0, 34 - postcode.Length);
                    }
                    if (string.IsNullOrEmpty(street))
                    {
                        tmp += LineSeparator;
                    }
                }
                res.Append(tmp);

            }
            else
            {
                // The recipient lines carry only name and place. A name over 35 characters fills
                // lines one and two, and anything past 70 is dropped. A shorter name leaves line
                // two empty. The place, or "-" when it is empty, is always the third line.
                if (name.Length > 35)
                {
                    res.Append(name.Substring(0, 35));
                    res.Append(LineSeparator);
                    res.Append(ExtensionMethods.SubstringSafe(name, 35, 35));
                }
                else
                {
                    res.Append(name);
                    res.Append(LineSeparator);
                }
                res.Append(LineSeparator);
                if (!string.IsNullOrEmpty(place))
                {
                    res.Append(ExtensionMethods.SubstringSafe(place, 0, 35));
                }
                else
                    res.Append("-");
            }
            WriteString(res.ToString());
        }

        /// <summary>
        /// Removes / and ; from the decision number in place before the base builds the ZUS info.
        /// </summary>
        public override string GetZusInfo(BankTransferZusDocument bankTransferZusDocument)
        {
            if (!string.IsNullOrEmpty(bankTransferZusDocument.DecisionNumber))
            {
                // Usunięcie znaków /;
                bankTransferZusDocument.DecisionNumber = bankTransferZusDocument.DecisionNumber = Regex.Replace(bankTransferZusDocument.DecisionNumber, @"[/;]", "");
            }
            return base.GetZusInfo(bankTransferZusDocument);
        }

        /// <summary>
        /// The raw number is validated against referenceNumberLength before the REF: prefix is
        /// added, so ABC1 is written as REF:ABC1. The length check covers the number without the
        /// four prefix characters.
        /// </summary>
        public override string PrepareReferenceNumber(BankTransferDocument bankTransferDocument, int referenceNumberLength)
        {
            ValidateReferenceNumber(bankTransferDocument, referenceNumberLength);

            return string.Format("REF:{0}", bankTransferDocument.ReferenceNumber);
        }
    }

}
