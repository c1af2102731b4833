// Base of the delimited text exports: the writer, separators, character cleaning and the checks.
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Derived formats set the public properties below as their settings, write each record through
    /// TextWriter with the Write helpers, and turn document fields into text with the Get helpers.
    /// The Validate methods throw ObjectValidationException when a field breaks a format rule.
    /// </summary>
    public abstract class Export_Delimited_Base : SendBankTransfersFileFormatBase, IBankTransferFileFormat
    {
        #region Settings

        /// <summary>
        /// The encoding is read only when a Stream is assigned. Changing it afterwards does not
        /// affect a writer that is already open.
        /// </summary>
        public Encoding TargetEncoding { get; set; }
        public string FieldSeparator { get; set; }
        public string LineSeparator { get; set; }
        public bool LineSeparatorOnEnd { get; set; }
        public string EndOfRecord { get; set; }
        /// <summary>
        /// WriteString puts this mark on both sides of every value. With an empty mark the value is
        /// written bare.
        /// </summary>
        public string TextMark { get; set; }

        /// <summary>
        /// Of these patterns, only IllegalCharsPattern is applied by GetValidChars, which deletes
        /// every match.
        /// </summary>
        public string IllegalCharsPattern { get; set; }
        public string IllegalDigitsPattern { get; set; }
        public string IllegalLettersPattern { get; set; }
        public string IllegalDigitsOrLettersPattern { get; set; }
        public string IllegalObligationIdentificationPattern { get; set; }

        /// <summary>
        /// A new Regex is built on each read. It is null when the pattern is null or empty, so
        /// callers must check for null before matching.
        /// </summary>
        public Regex IllegalObligationIdentificationRegex
        {
            get
            {
                return string.IsNullOrEmpty(IllegalObligationIdentificationPattern)
                    ? null
                    : new Regex(IllegalObligationIdentificationPattern);
            }
        }

        public bool ConvertToUppercase { get; set; }
        public bool RemoveDiacritics { get; set; }
        public bool TitleRequired { get; set; }
        public bool ZUSPayerIdentifierRequired { get; set; }
        /// <summary>
        /// GetValidChars applies these pairs in enumeration order, before any other cleaning. A
        /// replacement's result can therefore still be changed by later pairs, by diacritic removal
        /// and by the illegal-character pattern.
        /// </summary>
        public Dictionary<string, string> ReplacedStrings { get; set; }
        /// <summary>
        /// A new NumberFormatInfo starts with "." as its decimal separator, so GetAmount turns
        /// 1234.56m into "1234.56". The property cannot be replaced outside this class, but the
        /// instance itself stays writable.
        /// </summary>
        public NumberFormatInfo NumberFormatInfo { get; private set; }

        #endregion Settings

        /// <summary>
        /// By default values are written in code page 852, with ";" between fields and "|" between
        /// text lines. A record ends with CRLF and text is wrapped in double quotes.
        /// </summary>
        protected Export_Delimited_Base()
        {
            TargetEncoding = Encoding.GetEncoding(852);
            FieldSeparator = ";";
            LineSeparator = "|";
            LineSeparatorOnEnd = true;
            EndOfRecord = "\r\n";
            TextMark = "\"";
            NumberFormatInfo = new NumberFormatInfo();
        }

        #region IBankFormat

        /// <summary>
        /// The property is looked up by its name and its IIdentifier return type on the runtime
        /// type. If no public property matches, GetProperty returns null and the getter throws
        /// NullReferenceException.
        /// </summary>
        IIdentifier IIdentifiable.Id
        {
            // Each format declares its own Id; the interface reads the most derived one.
            get { return (IIdentifier)GetType().GetProperty("Id", typeof(IIdentifier)).GetValue(this, null); }
        }

        #endregion IBankFormat

        #region Output

        /// <summary>
        /// The writer is null until a non-null Stream is set. Every Write method uses it without
        /// checking, so a stream must be assigned before anything is written.
        /// </summary>
        public StreamWriter TextWriter { get; private set; }

        public override Stream Stream
        {
            set
            {
                // The previous writer is flushed before it is disposed, so its buffered text
                // reaches the old stream. Because the writer was opened with leaveOpen true,
                // disposing it does not close that stream; the stream stays owned by the caller.
                if (TextWriter != null)
                {
                    TextWriter.Flush();
                    TextWriter.Dispose();
                    TextWriter = null;
                }

                base.Stream = value;
                // Setting null only flushes the old output and leaves no writer behind. Any later
                // Write call then fails.
                if (value != null)
                {
                    TextWriter = new StreamWriter(value, TargetEncoding, 1024, true);
                    // The CRLF newline applies to WriteLine calls only; the record end written by
                    // derived formats comes from their own code.
                    TextWriter.NewLine = "\r\n";
                }
            }
        }

        public virtual void WriteString(string value)
        {
            // A null value concatenates as empty, so it writes just the two marks. With TextMark "
            // and value ABC the output is "ABC".
            TextWriter.Write(TextMark + value + TextMark);
        }

        public void WriteDigits(string value)
        {
            // No text mark is added, so numbers and codes reach the file exactly as given.
            TextWriter.Write(value);
        }

        public void WriteSeperator()
        {
            TextWriter.Write(FieldSeparator);
        }

        public void WriteFieldNotEmpty(string value, string emptyValue)
        {
            // A null or empty value is replaced by emptyValue, which is then still wrapped in text
            // marks.
            WriteString(string.IsNullOrEmpty(value) ? emptyValue : value);
        }

        public virtual IResult WritePrincipalAccount(BankTransferDocument bankTransferDocument)
        {
            return WriteAccount(bankTransferDocument, bankTransferDocument.Principal.Account, "zleceniodawcy", "PrincipalAccount");
        }

        public virtual IResult WriteRecipientAccount(BankTransferDocument bankTransferDocument)
        {
            return WriteAccount(bankTransferDocument, bankTransferDocument.Recipient.Account, "zleceniobiorcy", "RecipientAccount");
        }

        private IResult WriteAccount(BankTransferDocument bankTransferDocument, string account, string subjectName, string propertyName)
        {
            CResult result = new CResult("Zapis numeru rachunku " + subjectName);
            // The country code is stripped before validation and before writing. A PL-prefixed
            // IBAN and a bare NRB therefore produce the same output.
            account = FBankingInfos.RemoveIBANCountryCode(account);

            IResult validation = FBankingInfos.ValidateAccountIsNRB(account);
            // An invalid number never stops the write. It only adds a warning to the result,
            // carrying the first error message and the property name, and the number is written
            // anyway.
            if (validation.Error)
                result.Add(new ObjectValidationWarning("Numer rachunku " + subjectName + " na przelewie: \"" + bankTransferDocument + "\" jest niepoprawny.\n " + validation.GetErrors(true)[0].Message, propertyName));

            WriteString(account);
            return result;
        }

        public virtual void WriteAdditionalInfo(BankTransferDocument bankTransferDocument)
        {
            // With one line, anything after the first 35 cleaned characters is dropped.
            WriteAdditionalInfo(bankTransferDocument, 1);
        }

        public void WriteAdditionalInfo(BankTransferDocument bankTransferDocument, int linesCount)
        {
            WriteString(GetAdditionalInfo(bankTransferDocument, linesCount));
        }

        #endregion Output

        #region Field values

        public virtual string GetAmount(BankTransferDocument bankTransferDocument)
        {
            // The "0.00" format always gives two decimals and rounds any further ones. For
            // example, 1500m becomes "1500.00" with the default separator.
            return bankTransferDocument.Amount.ToString("0.00", NumberFormatInfo);
        }

        public string GetBankNumber(string account)
        {
            // After the country code is removed, characters 2 to 9 are taken, skipping the two
            // check digits. For 27114020040000300201355387 the result is 11402004.
            return FBankingInfos.RemoveIBANCountryCode(account).SubstringSafe(2, 8);
        }

        public string GetAdditionalInfo(BankTransferDocument bankTransferDocument, int linesCount)
        {
            // The text is cleaned first and then cut into 35-character lines. With 108 characters
            // and 4 lines you get 35, 35, 35 and 3 characters, joined by LineSeparator.
            return SplitAndSeparateTextLines(GetValidChars(bankTransferDocument.AdditionalInfo), linesCount, 35, LineSeparator, LineSeparatorOnEnd);
        }

        /// <summary>The plain transfer's title; null for a transfer that is not a plain one (US, ZUS: no title).</summary>
        public string GetValidTitle(BankTransferPlainDocument bankTransferPlainDocument)
        {
            // Null is returned before the TitleRequired check, so a non-plain transfer never
            // throws here.
            return bankTransferPlainDocument == null ? null : GetValidTitle(bankTransferPlainDocument.Title);
        }

        public string GetValidTitle(string title)
        {
            // A whitespace-only title counts as empty. When a title is not required, a null title
            // passes through and comes back as null.
            if (TitleRequired && string.IsNullOrWhiteSpace(title))
                throw new ObjectValidationException("Tytuł przelewu nie może być pusty", "Title");

            return GetValidChars(title);
        }

        public string GetSplitPaymentString(BankTransferPlainDocument bankTransferPlainDocument)
        {
            // This returns an empty string, not null, so callers can concatenate the result
            // directly.
            if (bankTransferPlainDocument == null || !bankTransferPlainDocument.VatTransfer)
                return string.Empty;

            return GetSplitPaymentCanonicalString(bankTransferPlainDocument.VatTransferAmount,
                                                  bankTransferPlainDocument.VatTransferNIP,
                                                  bankTransferPlainDocument.VatTransferInvoiceNumber);
        }

        /// <summary>
        /// Replaces the configured strings, removes diacritics and illegal characters, converts to upper case if set.
        /// </summary>
        public string GetValidChars(string value)
        {
            // The steps run in a fixed order: replacements, diacritic removal, illegal-character
            // deletion, then upper case. Because upper case comes last, the illegal-character
            // pattern sees the mixed-case text.
            if (value == null)
                return null;

            if (ReplacedStrings != null)
            {
                foreach (KeyValuePair<string, string> replaced in ReplacedStrings)
                    value = value.Replace(replaced.Key, replaced.Value);
            }

            if (RemoveDiacritics)
            {
                StringBuilder withoutDiacritics = new StringBuilder();
                // FormD splits accented letters into a base letter plus combining marks, and the
                // marks are skipped. For example, "Łódź" becomes "Łodz", and the Ł replacement
                // then gives "Lodz". Ł and ł have no decomposition, so they are replaced
                // explicitly.
                foreach (char c in value.Normalize(NormalizationForm.FormD))
                {
                    if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                        withoutDiacritics.Append(c);
                }
                value = withoutDiacritics.ToString().Normalize(NormalizationForm.FormC).Replace('ł', 'l').Replace('Ł', 'L');
            }

            if (!string.IsNullOrEmpty(IllegalCharsPattern))
                value = Regex.Replace(value, IllegalCharsPattern, string.Empty);

            if (ConvertToUppercase)
                value = value.ToUpper();

            return value;
        }

        /// <summary>
        /// Fills an XML record's format with the values, each escaped as XML text.
        /// </summary>
        public static string FormatXml(string format, params string[] values)
        {
            // "&" is replaced first so that the entities added for "<" and ">" are not escaped
            // twice. Quotes are left as they are and null becomes empty. For example, "Faktura 1 &
            // 2" is filled in as "Faktura 1 &amp; 2".
            return string.Format(format, values.Select(value => (value ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")).ToArray());
        }

        #endregion Field values

        #region Text lines

        /// <summary>
        /// Cuts the text into at most maxLinesCount lines of maxLineLen characters joined by the separator;
        /// with separatorOnEnd all maxLinesCount lines are kept, empty ones included.
        /// </summary>
        public virtual string SplitAndSeparateTextLines(string text, int maxLinesCount, int maxLineLen, string separator, bool separatorOnEnd, string emptyLineErzac = "")
        {
            List<string> lines = new List<string>();
            // Line i starts at i times maxLineLen. Text beyond maxLinesCount times maxLineLen is
            // dropped. For 80 characters, 4 lines of 35 gives lines of 35, 35, 10 and 0
            // characters.
            for (int i = 0; i < maxLinesCount; i++)
                lines.Add((text ?? string.Empty).SubstringSafe(i * maxLineLen, maxLineLen));

            // With separatorOnEnd every line is kept, so the example joins to "a|b|c|" with an
            // empty last line. Without it, trailing empty lines are removed down to one line,
            // giving "a|b|c".
            if (!separatorOnEnd)
            {
                while (lines.Count > 1 && string.IsNullOrEmpty(lines[lines.Count - 1]))
                    lines.RemoveAt(lines.Count - 1);
            }

            return JoinTextLines(lines.ToArray(), maxLinesCount, separator, emptyLineErzac);
        }

        public static string JoinTextLines(string[] lines, int maxLinesCount, string separator, string emptyLineErzac)
        {
            // Empty lines are written as emptyLineErzac, and lines past maxLinesCount are ignored.
            return string.Join(separator, lines.Take(maxLinesCount).Select(line => string.IsNullOrEmpty(line) ? emptyLineErzac : line));
        }

        public static string JoinIfNotEmpty(string separator, params string[] values)
        {
            // Null and empty values are skipped, so no separator is ever doubled. Whitespace-only
            // values are kept.
            return string.Join(separator, values.Where(value => !string.IsNullOrEmpty(value)));
        }

        /// <summary>
        /// Splits the text in two lines of at most maxLineLen characters, after the last split char that fits in the first line if any.
        /// </summary>
        public static string[] SplitIn2Lines(string text, int maxLineLen, char[] splitChars)
        {
            text = text ?? string.Empty;
            if (text.Length <= maxLineLen)
                return new[] { text, string.Empty };

            // The search runs backwards from index maxLineLen - 1, so only a split char inside the
            // first line is found. For "ABC DEFGH" with length 5 and ' ', the space at index 3
            // gives a cut at 4, producing "ABC" and "DEFGH".
            int splitIndex = text.LastIndexOfAny(splitChars, maxLineLen - 1);
            // A split char at index 0 is ignored, and the text is cut hard at maxLineLen. Anything
            // that does not fit in the second line is dropped.
            int cut = splitIndex > 0 ? splitIndex + 1 : maxLineLen;
            return new[] { text.Substring(0, cut).Trim(), text.Substring(cut).Trim().SubstringSafe(0, maxLineLen) };
        }

        #endregion Text lines

        #region Reference number

        public virtual IResult PrepareBankTransferReferenceNumber(BankTransferDocument doc)
        {
            return FBankFormatPlugin.PrepareBankTransferReferenceNumber(doc);
        }

        public virtual string PrepareReferenceNumber(BankTransferDocument bankTransferDocument, int referenceNumberLength)
        {
            // The number is only checked, never trimmed or shortened. A number that is too long
            // stops the export with an exception.
            ValidateReferenceNumber(bankTransferDocument, referenceNumberLength);
            return bankTransferDocument.ReferenceNumber;
        }

        #endregion Reference number

        #region Checks

        public void ValidateReferenceNumber(BankTransferDocument bankTransferDocument, int referenceNumberLength)
        {
            // With a limit of 16, a 16-character number passes while 17 characters or an empty
            // number throw.
            if (string.IsNullOrEmpty(bankTransferDocument.ReferenceNumber) || bankTransferDocument.ReferenceNumber.Length > referenceNumberLength)
                throw new ObjectValidationException(string.Format("Numer referencyjny przelewu musi mieć od 1 do {0} znaków", referenceNumberLength), "ReferenceNumber");
        }

        public void ValidateZUSPayerIdentifier(BankTransferZusDocument bankTransferZusDocument)
        {
            // When the identifier is required, both the type and the identifier must be non-blank;
            // either one missing throws.
            if (ZUSPayerIdentifierRequired && (string.IsNullOrWhiteSpace(bankTransferZusDocument.PayerIdentifierType) || string.IsNullOrWhiteSpace(bankTransferZusDocument.PayerIdentifier)))
                throw new ObjectValidationException("Drugi identyfikator oraz typ identyfikatora płatnika nie może być pusty", "PayerIdentifier");
        }

        public static void ValidateZUSDecisionNumber(BankTransferZusDocument bankTransferZusDocument)
        {
            // The payment type is compared through its string form. Types A, B, D, E, T and U need
            // a decision number, S and M forbid one, and any other type accepts either. A
            // whitespace-only number counts as absent.
            string paymentType = bankTransferZusDocument.PaymentType.ToString();
            bool hasDecisionNumber = !string.IsNullOrWhiteSpace(bankTransferZusDocument.DecisionNumber);

            if (!hasDecisionNumber && new[] { "A", "B", "D", "E", "T", "U" }.Contains(paymentType))
                throw new ObjectValidationException("Dla typów wpłaty A, B, D, E, T, U numer decyzji/umowy/tytułu wykonawczego nie może być pusty", "DecisionNumber");

            if (hasDecisionNumber && (paymentType == "S" || paymentType == "M"))
                throw new ObjectValidationException("Nr decyzji/umowy/tytułu wykonawczego dla typu wpłaty S i M nie może być wypełniony.", "DecisionNumber");
        }

        #endregion Checks
    }
}
