/*
 * Builds the comma-separated PLI record for plain, US and ZUS bank transfers and is the shared
 * base for bank-specific PLI exporters. Each public Export method picks a record type code and an
 * additional type code. It then passes ExportBankTransferPattern a formatter for the details
 * field: PrepareTitle for plain transfers, GetUsInfo or GetUS2Info for US, and GetZusInfo for ZUS.
 * The pattern writes every field to TextWriter in a fixed order, then the additional info,
 * WriteOther and the record end, and flushes. The public flags and codes are read while an export
 * runs, so they must be set before it starts.
 */
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using PrilaDex.BankTransfer.Service;
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Subclasses supply the bank identity and may override any virtual Get or Write step. The
    /// Write helpers write one field body without a separator, for subclasses that lay out a record
    /// themselves instead of using ExportBankTransferPattern.
    /// </summary>
    public abstract class Export_PLI_Base : Export_Delimited_Base
    {
        #region Default values

        /// <summary>
        /// When true, a null or empty street (checked after GetValidChars) becomes a single space,
        /// so the third address line is not empty; it is protected, so only subclasses can switch
        /// it.
        /// </summary>
        protected bool InsertSpaceInEmptyStreet = false;
        /// <summary>
        /// Both reference-number flags are read by PrepareTitle; if both are true, the start
        /// position wins because InsertReferenceNumberAtTitleStart is tested first.
        /// </summary>
        public bool InsertReferenceNumberAtTitleEnd = false;
        public bool InsertReferenceNumberAtTitleStart = false;
        /// <summary>
        /// When true, GetUsInfo writes the /TXT/ label even if the obligation identification is
        /// empty; when false, the label appears only before non-empty text.
        /// </summary>
        public bool ForceObligationIdentificationPrefix = false;
        /// <summary>
        /// When true, form symbols keep only digits, ASCII letters and dots in both US layouts;
        /// GetUsInfo also strips them whenever the symbol is longer than 6 characters.
        /// </summary>
        public bool FormSymbolRemoveDash = false;

        #endregion Default values

        public override string[] FileNameExtensions { get { return new string[] { ".pli" }; } }

        #region Additional xml transfer type

        /// <summary>
        /// These codes go into the 15th field of the record. For a plain transfer whose VatTransfer
        /// is set, the split-payment code replaces the plain code. Subclasses can change the codes
        /// through the protected setters.
        /// </summary>
        public string AdditionalTransferTypePlain { get; protected set; } = "51";
        public string AdditionalTransferTypeSplitPayment { get; protected set; } = "53";
        public string AdditionalTransferTypeZUS { get; protected set; } = "51";
        public string AdditionalTransferTypeUS { get; protected set; } = "71";

        #endregion Additional xml transfer type

        private bool addDoubleSlashUS = true;
        /// <summary>
        /// Upper bound applied by GetUSObligationIdentification after sanitizing. GetUsInfo moves
        /// text past 30 characters to a second line, so with the default of 40 that line carries at
        /// most 10 characters. Being a byte, the bound cannot exceed 255.
        /// </summary>
        public byte MaxObligationIdentificationLength = 40;

        public Export_PLI_Base()
            : base()
        {
            FieldSeparator = ","; // pole oddzielone jest przecinkiem jak w CSV
            // CR LF (bytes 13 and 10) ends each record.
            EndOfRecord = Encoding.ASCII.GetString(new byte[] { 13, 10 });
            // Any character outside this set counts as illegal: space, underscore, $ % & * ( ) - +
            // { } ' / comma and dot, ASCII digits and letters, and any Unicode letter.
            IllegalCharsPattern = @"[^ _\$%&\*\(\)\-\+{}'\/,\.0-9a-zA-Z\p{L}]";
            // By default, US details use the labelled /TI/ /OKR/ /SFP/ layout of GetUsInfo.
            UseUS2InfoFormat = false;
        }

        /// <summary>
        /// The field helpers write the separator before the value, so only the first field of a
        /// record, written directly with WriteDigits, has none.
        /// </summary>
        private void Write_NumericField(string fieldValue)
        {
            TextWriter.Write(FieldSeparator);
            WriteDigits(fieldValue);
        }

        private void Write_StringField(string fieldValue)
        {
            TextWriter.Write(FieldSeparator);
            WriteString(fieldValue);
        }

        /// <summary>
        /// Fields are written in this order: transfer type, realization date as yyyyMMdd, amount in
        /// hundredths, principal bank number, a literal 0, principal and recipient accounts,
        /// principal and recipient name/address blocks, a literal 0, recipient bank number, the
        /// details from detailsFormatter, two empty fields, then additionalTransferType.
        /// </summary>
        protected void ExportBankTransferPattern(BankTransferDocument document, string transferType, string additionalTransferType, Func<BankTransferDocument, string> detailsFormatter)
        {
            WriteDigits(transferType);

            Write_NumericField(document.RealizationDate.ToString("yyyyMMdd"));
            Write_NumericField(GetAmount(document));
            Write_NumericField(GetBankNumber(document.Principal.Account));
            Write_NumericField("0");

            Write_StringField(GetPrincipalAccount(document));
            Write_StringField(GetRecipientAccount(document));

            Write_StringField(GetPrincipalNameAddress(document));
            Write_StringField(GetRecipientNameAddress(document));

            Write_NumericField("0");
            Write_NumericField(GetBankNumber(document.Recipient.Account));
            // The formatter runs only here, after eleven fields have been written; a validation
            // exception it throws goes up to the calling Export method, which adds it to its
            // result.
            Write_StringField(detailsFormatter(document));
            Write_StringField(string.Empty);
            Write_StringField(string.Empty);
            Write_StringField(additionalTransferType);

            //Additional Info Fields
            WriteAdditionalInfo(document);
            // Empty in this class; an override can append trailing fields and must write their
            // separators itself.
            WriteOther(document);

            TextWriter.Write(EndOfRecord);
            TextWriter.Flush();
        }

        /// <summary>
        /// Plain details are the title split into at most 4 lines of 35 characters, with the
        /// split-payment prefix allowed.
        /// </summary>
        protected virtual string GetTransferDetailsForPlain(BankTransferDocument document)
        {
            // The as cast yields null for a document that is not a plain transfer;
            // ExportBankTransferPlainDocument passes this formatter together with a plain
            // document.
            BankTransferPlainDocument bankTransferPlainDocument = document as BankTransferPlainDocument;
            return PrepareTitle(bankTransferPlainDocument, 4, 35, true);
        }

        protected virtual string GetTransferDetailsForUS(BankTransferDocument document)
        {
            // The layout is chosen by UseUS2InfoFormat at the moment of each call.
            return UseUS2InfoFormat
                ? GetUS2Info(document as BankTransferUsDocument)
                : GetUsInfo(document as BankTransferUsDocument);
        }

        protected virtual string GetTransferDetailsForZUS(BankTransferDocument document)
        {
            return GetZusInfo(document as BankTransferZusDocument);
        }

        #region IBankTransferFileFormat Members

        /// <summary>
        /// Exceptions from building or writing the record are caught and added to the returned
        /// result rather than thrown, so the caller must inspect the result.
        /// </summary>
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            IResult result = new CResult(@"Eksport przelewów zwykłych do pliku PLI");

            try
            {
                // With the default codes, split-payment (VatTransfer) transfers get 53 and all
                // other plain transfers get 51.
                string bankTransferType = document.VatTransfer ? AdditionalTransferTypeSplitPayment : AdditionalTransferTypePlain;
                // Record type 110 is shared by plain and US transfers, while ZUS records use 120.
                ExportBankTransferPattern(document, "110", bankTransferType, GetTransferDetailsForPlain);
            }
            catch (Exception e)
            {
                result.Add(e);
            }

            return result;
        }

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            IResult result = new CResult(@"Eksport przelewów US do pliku PLI");

            try
            {
                ExportBankTransferPattern(document, "110", AdditionalTransferTypeUS, GetTransferDetailsForUS);
            }
            catch (Exception e)
            {
                result.Add(e);
            }

            return result;
        }

        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            IResult result = new CResult(@"Eksport przelewów ZUS do pliku PLI");

            try
            {
                ExportBankTransferPattern(document, "120", AdditionalTransferTypeZUS, GetTransferDetailsForZUS);
            }
            catch (Exception e)
            {
                result.Add(e);
            }

            return result;
        }

        #endregion IBankTransferFileFormat Members

        /// <summary>
        /// Get account number without polish country and control numbers.
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        /// <returns></returns>
        public virtual string GetPrincipalAccount(BankTransferDocument bankTransferDocument)
        {
            // Numer konta zleceniodawcy przelewu.
            return FBankingInfos.RemoveIBANCountryCode(bankTransferDocument.Principal.Account);
        }

        /// <summary>
        /// Works like GetPrincipalAccount, but for the recipient's account.
        /// </summary>
        public virtual string GetRecipientAccount(BankTransferDocument bankTransferDocument)
        {
            // Numer konta odbiorcy przelewu.
            return FBankingInfos.RemoveIBANCountryCode(bankTransferDocument.Recipient.Account);
        }

        /// <summary>
        /// Write to output all subject name and address.
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        public virtual void WriteRecipientNameAddress(BankTransferDocument bankTransferDocument)
        {
            WriteString(GetRecipientNameAddress(bankTransferDocument));
        }

        public virtual void WritePrincipalNameAddress(BankTransferDocument bankTransferDocument)
        {
            WriteString(GetPrincipalNameAddress(bankTransferDocument));
        }

        /// <summary>
        /// Get all subject name and address.
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        /// <returns></returns>
        public virtual string GetRecipientNameAddress(BankTransferDocument bankTransferDocument)
        {
            return GetSubjectNameAddress(bankTransferDocument.Recipient);
        }

        public virtual string GetPrincipalNameAddress(BankTransferDocument bankTransferDocument)
        {
            return GetSubjectNameAddress(bankTransferDocument.Principal);
        }

        /// <summary>
        /// A name-only variant: up to 35 valid characters followed by three literal '|' characters,
        /// whatever LineSeparator is set to.
        /// </summary>
        public string GetPrincipalNameAddressShort(BankTransferDocument bankTransferDocument)
        {
            return GetValidChars(bankTransferDocument.Principal.Name).SubstringSafe(0, 35) + "|||";
        }

        /// <summary>
        /// Builds four lines joined by LineSeparator, each capped at 35 characters: name characters
        /// 0-34, name characters 35-69, street, then post code and place. A 50-character name gives
        /// a 35-character first line and a 15-character second line, and anything past the 70th
        /// character is not written.
        /// </summary>
        public virtual string GetSubjectNameAddress(BankTransferDocument.Subject subject)
        {
            StringBuilder result = new StringBuilder();
            // The ?? keeps null out of the SubstringSafe calls when GetValidChars returns null.
            string name = GetValidChars(subject.Name) ?? string.Empty;

            result.Append(name.SubstringSafe(0, 35));
            result.Append(LineSeparator);

            result.Append(name.SubstringSafe(35, 35));
            result.Append(LineSeparator);

            string street = GetValidChars(subject.Street) ?? string.Empty;
            if (string.IsNullOrEmpty(street) && InsertSpaceInEmptyStreet)
                street = " ";

            result.Append(street.SubstringSafe(0, 35));
            result.Append(LineSeparator);

            // Unlike the name, street and place, the post code is not passed through
            // GetValidChars.
            string postCode = subject.PostCode ?? string.Empty;
            string place = GetValidChars(subject.Place) ?? string.Empty;
            string postCodePlace = postCode.AppendSpaceIfNotEmpty() + place;
            // The 35-character cap applies to post code and place together, not to each part.
            result.Append(postCodePlace.SubstringSafe(0, 35));

            return result.ToString();
        }

        public virtual void WriteSubjectNameAddress(BankTransferDocument.Subject subject)
        {
            WriteString(GetSubjectNameAddress(subject));
        }

        /// <summary>
        /// Write data of transfer realization in YYYYMMDD format.
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        public virtual void WriteRealizationDate(BankTransferDocument bankTransferDocument)
        {
            // Writes the bare date with no separator; callers place separators around it.
            TextWriter.Write(bankTransferDocument.RealizationDate.ToString(@"yyyyMMdd")); // 8 pozycji
        }

        /// <summary>
        /// Amount without decimal separator.
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        public virtual void WriteAmount(BankTransferDocument bankTransferDocument)
        {
            string fieldValue = GetAmount(bankTransferDocument);
            WriteDigits(fieldValue);
        }

        /// <summary>
        /// Converts the amount to hundredths as an integer string, so 123.45 becomes "12345". The
        /// cast to long drops any fraction below a hundredth, so 10.999 becomes "1099". A result
        /// longer than 15 characters, counting a minus sign, raises ObjectValidationException.
        /// </summary>
        public override string GetAmount(BankTransferDocument bankTransferDocument)
        {
            string result = ((long)(bankTransferDocument.Amount * 100)).ToString(CultureInfo.InvariantCulture);

            if (result.Length > 15)
                throw new ObjectValidationException(@"Zła długość kwoty", @"Amount");

            return result;
        }

        #region We write operation code to additional info

        /// <summary>
        /// Writes the separator first, then calls the two-argument overload with 1;
        /// ExportBankTransferPattern writes no separator before this call and relies on this one.
        /// </summary>
        public override void WriteAdditionalInfo(BankTransferDocument bankTransferDocument)
        {
            TextWriter.Write(FieldSeparator);
            WriteAdditionalInfo(bankTransferDocument, 1);
        }

        #endregion We write operation code to additional info

        /// <summary>
        /// Write additional fields without separator.
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        public virtual void WriteOther(BankTransferDocument bankTransferDocument)
        {
            // Empty.
        }

        /// <summary>
        /// Controls whether GetUsInfo starts the continuation line of a long obligation
        /// identification with "//"; it defaults to true.
        /// </summary>
        public bool AddDoubleSlashUS
        {
            get { return addDoubleSlashUS; }
            set { addDoubleSlashUS = value; }
        }

        /// <summary>
        /// Write title of bank transfer.
        /// </summary>
        /// <param name="bankTransferPlainDocument"></param>
        public virtual void WriteTitle(BankTransferPlainDocument bankTransferPlainDocument)
        {
            string title = PrepareTitle(bankTransferPlainDocument, 4, 35, true);
            WriteString(title);
        }

        /// <summary>
        /// Prepare title of bank transfer.
        /// </summary>
        /// <param name="bankTransferPlainDocument"></param>
        /// <param name="linesCount">Number of title lines of document.</param>
        /// <param name="maxLineLen">Maximum length of title line.</param>
        /// <returns></returns>
        public virtual string PrepareTitle(BankTransferPlainDocument bankTransferPlainDocument, int linesCount, int maxLineLen, bool splitPaymentInTitle = true)
        {
            string validTitle = GetValidTitle(bankTransferPlainDocument) ?? string.Empty;
            // GetSplitPaymentString is called only when splitPaymentInTitle is true, and an empty
            // prefix means the full line budget applies.
            var splitPaymentPerfix = splitPaymentInTitle ? GetSplitPaymentString(bankTransferPlainDocument) : string.Empty;
            // Without a split-payment prefix, the budget is linesCount * maxLineLen, which is 140
            // for the plain 4 x 35 call. With a prefix, the budget is a fixed 33 characters of
            // title text, whatever the line settings.
            var maxSumLen = (string.IsNullOrEmpty(splitPaymentPerfix)) ? linesCount * maxLineLen : 33;

            // Jeżeli ma być na dole tytułu lub w pierwszym wierszu tytułu to odejmuje miejsce na dodanie tego numeru.
            if ((InsertReferenceNumberAtTitleEnd || InsertReferenceNumberAtTitleStart) && !string.IsNullOrEmpty(bankTransferPlainDocument.ReferenceNumber))
            {
                // The reference number and its joining space are taken from the budget before
                // truncating. For example, 140 - (4 + 1) = 135 for a 4-character reference, so
                // title plus reference fits in 140 characters. The split-payment prefix is added
                // outside this budget.
                maxSumLen = maxSumLen - (bankTransferPlainDocument.ReferenceNumber.Length + 1);
                if (validTitle != null && validTitle.Length > maxSumLen)
                    validTitle = validTitle.Substring(0, (maxSumLen));

                // Placement at the start is checked first, so it wins when both flags are set.
                if (InsertReferenceNumberAtTitleStart)
                { validTitle = splitPaymentPerfix + bankTransferPlainDocument.ReferenceNumber + " " + validTitle; }
                else
                { validTitle = splitPaymentPerfix + validTitle + " " + bankTransferPlainDocument.ReferenceNumber; }
            }
            else
            {
                if (validTitle != null && validTitle.Length > maxSumLen)
                    validTitle = validTitle.Substring(0, (maxSumLen));
                validTitle = splitPaymentPerfix + validTitle;
            }

            // The assembled text goes to SplitAndSeparateTextLines with the line count, the line
            // length, LineSeparator and LineSeparatorOnEnd.
            return SplitAndSeparateTextLines(validTitle, linesCount, maxLineLen, LineSeparator, LineSeparatorOnEnd);
        }

        /// <summary>
        /// Writes the type code immediately followed by the identifier with no space, optionally
        /// ending with LineSeparator.
        /// </summary>
        protected string GetUSInfoIdentifierNumberType(BankTransferUsDocument bankTransferUsDocument, bool addLineSeparator)
        {
            StringBuilder result = new StringBuilder();
            result.Append(bankTransferUsDocument.PrincipalIdentifierType);
            result.Append(bankTransferUsDocument.PrincipalIdentifier);
            if (addLineSeparator)
                result.Append(LineSeparator);

            return result.ToString();
        }

        /// <summary>
        /// GetUsInfo uses this virtual overload, which ends the /TI/ value with a separator.
        /// GetUS2Info calls the two-argument form directly, so overriding this one changes only
        /// GetUsInfo.
        /// </summary>
        protected virtual string GetUSInfoIdentifierNumberType(BankTransferUsDocument bankTransferUsDocument)
        {
            return GetUSInfoIdentifierNumberType(bankTransferUsDocument, addLineSeparator: true);
        }

        protected virtual string GetUSPeriodValue(BankTransferUsDocument bankTransferUsDocument)
        {
            return bankTransferUsDocument.PeriodType.PeriodValue;
        }

        protected virtual string GetUSObligationIdentification(BankTransferUsDocument bankTransferUsDocument)
        {
            // Null becomes empty so that the regex, trim and length steps below always work on a
            // string.
            string value = bankTransferUsDocument.ObligationIdentification ?? string.Empty;

            // Sanityzacja dodatkowego opisu identyfikacji zobowiązania
            if (IllegalObligationIdentificationRegex != null)
            {
                // Illegal characters become spaces rather than being dropped, and the next step
                // collapses whitespace runs, so "A##  B " (with # illegal) ends as "A B".
                value = IllegalObligationIdentificationRegex.Replace(value, " "); // Usuwamy wszystkie zabronione znaki
                value = Regex.Replace(value, @"\s{2,}", " ").Trim(); // Usuwamy wszystkie wielokrotne spacje
            }

            // Obcinamy tak, aby 'smieścić' się dokładnie w 40 znakach.
            if (value.Length > MaxObligationIdentificationLength)
                value = value.SubstringSafe(0, MaxObligationIdentificationLength);

            // The length cap applies even when no regex is configured.
            return value;
        }

        /// <summary>
        /// When true, GetTransferDetailsForUS uses GetUS2Info instead of GetUsInfo.
        /// </summary>
        public bool UseUS2InfoFormat { get; set; }

        /// <summary>
        /// Throws ObjectValidationException for a null, empty or whitespace identifier type,
        /// identifier or period value. These are checked in that order, so only the first missing
        /// one is reported.
        /// </summary>
        public void CheckParametersForUS(BankTransferUsDocument bankTransferUsDocument)
        {
            if (string.IsNullOrWhiteSpace(bankTransferUsDocument.PrincipalIdentifierType))
                throw new ObjectValidationException(@"Brak typu identyfikatora płatnika", @"PrincipalIdentifierType");

            if (string.IsNullOrWhiteSpace(bankTransferUsDocument.PrincipalIdentifier))
                throw new ObjectValidationException(@"Brak identyfikatora płatnika", @"PrincipalIdentifier");

            if (string.IsNullOrWhiteSpace(bankTransferUsDocument.PeriodType.PeriodValue))
                throw new ObjectValidationException(@"Brak zdefiniowanego okresu rozliczenia", @"PeriodValue");
        }

        /// <summary>
        /// Builds the labelled layout: "/TI/" with the type and identifier, "/OKR/" with the
        /// period, "/SFP/" with the upper-cased form symbol, a line break, then the optional
        /// "/TXT/" text. With default settings, 36 characters of obligation text give /TXT/, the
        /// first 30 characters, a separator, "//" and the last 6 characters.
        /// </summary>
        public virtual string GetUsInfo(BankTransferUsDocument bankTransferUsDocument)
        {
            CheckParametersForUS(bankTransferUsDocument);
            StringBuilder result = new StringBuilder();

            result.Append(@"/TI/");
            result.Append(GetUSInfoIdentifierNumberType(bankTransferUsDocument));

            result.Append(@"/OKR/");
            result.Append(GetUSPeriodValue(bankTransferUsDocument));

            result.Append(@"/SFP/");
            // A null form symbol leaves /SFP/ with no value.
            if (bankTransferUsDocument.FormSymbol != null)
            {
                string formSymbol = bankTransferUsDocument.FormSymbol.ToUpper();
                // A symbol longer than 6 characters is always stripped, so "VAT-UE-K" becomes
                // "VATUEK"; shorter symbols keep their dashes unless FormSymbolRemoveDash is set.
                if (FormSymbolRemoveDash || formSymbol.Length > 6)
                    result.Append(Regex.Replace(formSymbol, "[^0-9a-zA-Z.]", ""));
                else
                    result.Append(formSymbol);
            }

            result.Append(LineSeparator);
            // With the forced prefix, /TXT/ opens this line even when no text follows; the check
            // on ForceObligationIdentificationPrefix below keeps the label from being written
            // twice.
            if (ForceObligationIdentificationPrefix)
                result.AppendFormat(@"/TXT/");

            string obligationIdentification = GetUSObligationIdentification(bankTransferUsDocument);
            // Text of 30 characters or fewer, or none at all, is followed by a separator; longer
            // text ends with its remainder and no separator.
            if (!string.IsNullOrEmpty(obligationIdentification))
            {
                if (!ForceObligationIdentificationPrefix)
                    result.Append(@"/TXT/");

                // Zapisujemy
                if (obligationIdentification.Length > 30)
                {
                    // Jeżeli jest ponad 30 znaków to musimy je podzielić na 2 wiersze
                    result.Append(obligationIdentification.Substring(0, 30));
                    result.Append(LineSeparator);

                    // Export_PLI_ING turns this continuation marker off.
                    if (AddDoubleSlashUS)
                        result.Append(@"//");

                    result.Append(obligationIdentification.Substring(30));
                }
                else // Jeżeli jest krócej to zapisujemy w jednym wierszu
                {
                    result.Append(obligationIdentification);
                    result.Append(LineSeparator);
                }
            }
            else
            {
                result.Append(LineSeparator);
            }

            return result.ToString();
        }

        /// <summary>
        /// The unlabelled layout has a type and identifier line, a period line, a form symbol line,
        /// then the obligation text with no trailing separator. It reads ObligationIdentification
        /// directly, so GetUSObligationIdentification's sanitizing and 40-character cap do not
        /// apply; the text is cut to 35 characters instead. Form symbols are stripped only when
        /// FormSymbolRemoveDash is set, with no length rule.
        /// </summary>
        public virtual string GetUS2Info(BankTransferUsDocument bankTransferUsDocument)
        {
            CheckParametersForUS(bankTransferUsDocument);
            StringBuilder result = new StringBuilder();

            result.Append(GetUSInfoIdentifierNumberType(bankTransferUsDocument, addLineSeparator: true));
            result.Append(GetUSPeriodValue(bankTransferUsDocument));
            result.Append(LineSeparator);

            if (bankTransferUsDocument.FormSymbol != null)
            {
                string formSymbol = bankTransferUsDocument.FormSymbol.ToUpper();
                if (FormSymbolRemoveDash)
                    result.Append(Regex.Replace(formSymbol, @"[^0-9a-zA-Z.]", ""));
                else
                    result.Append(formSymbol);
            }
            // The separator is written even without a form symbol, which keeps the obligation text
            // on the fourth line.
            result.Append(LineSeparator);

            if (!String.IsNullOrEmpty(bankTransferUsDocument.ObligationIdentification))
            {
                String obligationIdentification = bankTransferUsDocument.ObligationIdentification;

                if (obligationIdentification.Length > 35)
                {
                    obligationIdentification = obligationIdentification.Substring(0, 35);
                }

                result.Append(obligationIdentification);
            }

            return result.ToString();
        }

        /// <summary>
        /// The four lines are: PayerNIPIdentifier; payer identifier type joined to the identifier;
        /// payment type, period and declaration number joined; decision number. Each validator runs
        /// just before the values it covers are appended.
        /// </summary>
        public virtual string GetZusInfo(BankTransferZusDocument bankTransferZusDocument)
        {
            ValidateZUSPayerIdentifier(bankTransferZusDocument);
            StringBuilder result = new StringBuilder();

            result.Append(bankTransferZusDocument.PayerNIPIdentifier);
            result.Append(LineSeparator);
            // The enum-like values go through ToString with nothing between them and the value
            // that follows.
            result.Append(bankTransferZusDocument.PayerIdentifierType.ToString());
            result.Append(bankTransferZusDocument.PayerIdentifier);
            result.Append(LineSeparator);
            result.Append(bankTransferZusDocument.PaymentType.ToString());
            result.Append(bankTransferZusDocument.Period);
            result.Append(bankTransferZusDocument.DeclarationNumber);
            result.Append(LineSeparator);

            ValidateZUSDecisionNumber(bankTransferZusDocument);
            result.Append(bankTransferZusDocument.DecisionNumber);

            return result.ToString();
        }

        /// <summary>
        /// These wrappers write a details block without a separator, for records assembled outside
        /// ExportBankTransferPattern, such as the ZUS record of Export_PLI_ING.
        /// </summary>
        public virtual void WriteUsInfo(BankTransferUsDocument bankTransferUsDocument)
        {
            WriteString(GetUsInfo(bankTransferUsDocument));
        }

        public virtual void WriteUS2Info(BankTransferUsDocument bankTransferUsDocument)
        {
            WriteString(GetUS2Info(bankTransferUsDocument));
        }

        public virtual void WriteZusInfo(BankTransferZusDocument bankTransferZusDocument)
        {
            WriteString(GetZusInfo(bankTransferZusDocument));
        }
    }
}
