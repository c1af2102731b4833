/*
 * Writes bank transfers as pipe-separated records in a code page 1250 text file, one record per
 * call, for plain, US and ZUS transfers. Each export method checks whether the underlying stream
 * is still at position 0 and, if so, first writes a one-line header. It then writes the record's
 * fields in a fixed order. Free text is cleaned through WriteValidChars with one of three regexes,
 * amounts go through AmountStr and postcodes through PostcodeWithDash. Errors are caught and added
 * to the returned result, so callers must inspect the result rather than expect an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;
using System.Linq;

using PrilaDex.DocumentsSystem.Definitions;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class Export_TXT_BZWBK : Export_PLI_Base, IBankTransferFileFormat
    {
        // Szerszy zakres akceptowany przez bank
        protected Regex validWideRangeRegex = new Regex(@"[^ 0-9A-Za-zĄĆĘŁŃÓŚŹŻąćęłńóśźż`!@#\$%\^&\*\(\)_\+\-;:\.,\?\/}{\[\]=]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // [^ 0-9A-Za-zĄĆĘŁŃÓŚŹŻąćęłńóśźż\-\.,:;\/]
        // [^ 0-9A-Za-zĄĆĘŁŃÓŚŹŻąćęłńóśźż\-\.,:;\/]
        protected Regex validNarrowRangeRegex = new Regex(@"[^ 0-9A-Za-zĄĆĘŁŃÓŚŹŻąćęłńóśźż\-\.,:;\/]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // [^ 0-9A-Za-zĄĆĘŁŃÓŚŹŻąćęłńóśźż\-\.,:;]
        // [^ 0-9A-Za-zĄĆĘŁŃÓŚŹŻąćęłńóśźż\-\.,:;]
        protected Regex validIdentificationRangeRegex = new Regex(@"[^ 0-9A-Za-zĄĆĘŁŃÓŚŹŻąćęłńóśźż\-\.,:;]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // ustawienie do odpowiedniego utworzenia dokumentu (pole wersja standardu formatu)
        protected string bankFormatStandardVersion = string.Empty;

        private Guid formatGuid = new Guid("{3D4213EA-A513-46bb-8A19-BB574B7A2B25}");

        public Export_TXT_BZWBK()
        {
            // All three regexes are negated character classes: they match every character outside
            // the allowed set. The wide set's pattern text is also handed to the base class as
            // IllegalCharsPattern.
            IllegalCharsPattern = validWideRangeRegex.ToString();

            // ustawienie do odpowiedniego utworzenia dokumentu (pole wersja standardu formatu)
            bankFormatStandardVersion = @"1230708";

            FieldSeparator = @"|";
            TargetEncoding = Encoding.GetEncoding(1250); // "windows-1250";
            TitleRequired = true;
            // Apostrophe, low double quote and straight double quote are all mapped to a backtick,
            // which the wide allowed set keeps.
            ReplacedStrings = new Dictionary<string, string>();

            ReplacedStrings.Add(@"'", @"`");
            ReplacedStrings.Add(@"„", @"`");
            ReplacedStrings.Add("\"", @"`");
        }

        public override string[] FileNameExtensions
        {
            get { return new string[] { ".txt" }; }
        }

        public override string FormatName
        {
            get { return "BZ WBK" + " - TXT"; }
        }

        public override string BankName
        {
            get { return "Bank Zachodni WBK SA"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { String.Empty, " iBiznes24 " }; }
        }

        #region Implementacja IIdentifiable

        /// <summary>
        /// Virtual so Export_TXT_BZWBK_REF can report its own GUID.
        /// </summary>
        virtual public IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        #endregion Implementacja IIdentifiable

        /// <summary>
        /// Formats with N2, keeps only the digits and puts a comma back before the last two. For
        /// 1234.5 the digits are 1,2,3,4,5,0 whatever separators the current culture uses, giving
        /// "1234,50"; 0.05 gives "0,05". A minus sign is dropped because only digits survive.
        /// </summary>
        protected string AmountStr(decimal amount)
        {
            string result = amount.ToString("N2").Normalize(NormalizationForm.FormD);

            Regex reg = new Regex(@"[0-9]");
            MatchCollection matches = reg.Matches(result);

            result = String.Empty;

            foreach (Match m in matches)
            {
                result += m.Value;
                // N2 always yields exactly two fraction digits, so matches.Count - 2 is the count
                // of integer digits; for six matches the comma goes in once four digits are
                // written.
                if (result.Length == matches.Count - 2)
                    result += @",";
            }

            return result;
        }

        /// <summary>
        /// Null or empty gives an empty string, and a code already containing a dash is kept as is.
        /// Otherwise a dash is inserted after the second character, so "00950" becomes "00-950". A
        /// one-character code makes Insert throw.
        /// </summary>
        protected string PostcodeWithDash(string postCode)
        {
            if (String.IsNullOrEmpty(postCode))
                return String.Empty;
            if (postCode.Contains(@"-"))
                return postCode;

            return postCode.Insert(2, @"-");
        }

        /// <summary>
        /// Deletes every character the given regex matches (the disallowed ones), then cuts the
        /// rest to maxLength, so removed characters do not count toward the limit. With the narrow
        /// set, "Shop #1 / North" becomes "Shop 1 / North". Null or empty input writes nothing,
        /// leaving the field empty between separators.
        /// </summary>
        public void WriteValidChars(string s, Regex validCharsRegex, int maxLength)
        {
            if (string.IsNullOrEmpty(s))
            {
                TextWriter.Write(string.Empty);
                return;
            }

            s = validCharsRegex.Replace(s, string.Empty);

            if (s.Length > maxLength)
                TextWriter.Write(s.Substring(0, maxLength));
            else
                TextWriter.Write(s);
        }

        /// <summary>
        /// Writes the text exactly as given, with no filtering or truncation in this override.
        /// </summary>
        public override void WriteString(string s)
        {
            TextWriter.Write(s);
        }
       
        #region Implementacja IBankTransferFileFormat

        /// <summary>
        /// Writes a type 1 record: accounts, recipient name, place, street, postcode, amount,
        /// currency code, title and realization date, each followed by the separator. Anything
        /// written before an exception stays in the writer, because the catch only adds the error
        /// to the result.
        /// </summary>
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            CResult result = new CResult(@"Eksport przelewów zwykłych do pliku w formacie TXT zgodnym z MF+");

            try
            {
                // wypisanie naglowka jeżeli plik jest pusty
                if (TextWriter.BaseStream.Position == 0)
                {
                    // Position is zero only before anything has reached the base stream, so the
                    // header goes out once per file. The Flush at the end of each export is what
                    // lets later calls see a non-zero position.
                    TextWriter.Write(bankFormatStandardVersion); // wersja standardu formatu
                    TextWriter.Write(FieldSeparator);

                    TextWriter.Write(@"1"); // tryb operacji - przykładowy 1
                    TextWriter.Write(TextWriter.NewLine);
                }

                TextWriter.Write(@"1"); // typ rekordu - przelew zwykły
                TextWriter.Write(FieldSeparator);

                result.Check(WritePrincipalAccount(document));
                TextWriter.Write(FieldSeparator);

                result.Check(WriteRecipientAccount(document));
                TextWriter.Write(FieldSeparator);

                // The name uses the wide set and 40 characters; place and street below use the
                // narrow set and 32.
                WriteValidChars(document.Recipient.Name, validWideRangeRegex, 40);
                // Empty place and street are replaced with a placeholder on the caller's document
                // object itself, so these two fields are never empty in a plain record.
                if (string.IsNullOrEmpty(document.Recipient.Place))
                    document.Recipient.Place = "brak danych";
                if (string.IsNullOrEmpty(document.Recipient.Street))
                    document.Recipient.Street = "brak danych";

                TextWriter.Write(FieldSeparator);

                WriteValidChars(document.Recipient.Place, validNarrowRangeRegex, 32);
                TextWriter.Write(FieldSeparator);

                WriteValidChars(document.Recipient.Street, validNarrowRangeRegex, 32);
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(PostcodeWithDash(document.Recipient.PostCode ?? string.Empty));
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(AmountStr(document.Amount));
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(@"1"); // kod waluty

                TextWriter.Write(FieldSeparator);

                // The title comes from PrepareTitle with arguments 1, 140 and false, and is then
                // filtered with the wide set and cut again to 140 characters.
                WriteValidChars(PrepareTitle(document, 1, 140, false), validWideRangeRegex, 140);
                TextWriter.Write(FieldSeparator);

                WriteDigits(document.RealizationDate.ToString(@"dd-MM-yyyy"));
                TextWriter.Write(FieldSeparator);

                // Every record, including the last field, ends with a separator followed by
                // EndOfRecord.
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
        /// Writes a type 3 record: accounts, recipient data, amount and date, then the principal's
        /// name and identifier, the period fields, the form symbol and the obligation
        /// identification.
        /// </summary>
        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            CResult result = new CResult("Eksport przelewów US do pliku PLI");

            try
            {
                if (TextWriter.BaseStream.Position == 0)
                {
                    // Writes the version literal rather than bankFormatStandardVersion, so
                    // changing that field does not change US file headers.
                    TextWriter.Write(@"1230708");
                    TextWriter.Write(FieldSeparator);
                    TextWriter.Write(@"1");

                    TextWriter.Write(TextWriter.NewLine);
                }

                WriteDigits(@"3"); // typ rekordu - przelew US
                TextWriter.Write(FieldSeparator);

                result.Check(WritePrincipalAccount(document));
                TextWriter.Write(FieldSeparator);

                result.Check(WriteRecipientAccount(document));
                TextWriter.Write(FieldSeparator);

                // Unlike the plain export, the recipient name uses the narrow set, and place and
                // street get no placeholder, so empty values leave empty fields.
                WriteValidChars(document.Recipient.Name, validNarrowRangeRegex, 40);
                TextWriter.Write(FieldSeparator);

                WriteValidChars(document.Recipient.Place, validNarrowRangeRegex, 32);
                TextWriter.Write(FieldSeparator);

                WriteValidChars(document.Recipient.Street, validNarrowRangeRegex, 32);
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(PostcodeWithDash(document.Recipient.PostCode));
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(AmountStr(document.Amount));
                TextWriter.Write(FieldSeparator);

                WriteDigits(document.RealizationDate.ToString(@"dd-MM-yyyy"));
                TextWriter.Write(FieldSeparator);

                WriteValidChars(document.Principal.Name, validNarrowRangeRegex, 50);
                TextWriter.Write(FieldSeparator);

                // The identifier type and identifier are written as stored, without filtering or
                // length limits.
                TextWriter.Write(document.PrincipalIdentifierType);
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(document.PrincipalIdentifier);
                TextWriter.Write(FieldSeparator);

                // The first two characters are written only when PeriodValue starts with two
                // digits and two word characters; otherwise the field stays empty. "24M03" and
                // "24J0102" both write "24".
                if (Regex.Match(document.PeriodType.PeriodValue, @"^\d\d\w\w").Success)
                {
                    string month = document.PeriodType.PeriodValue.Substring(0, 2);
                    TextWriter.Write(month);
                }

                TextWriter.Write(FieldSeparator);

                TextWriter.Write(document.PeriodType.PeriodType.ToString());
                TextWriter.Write(FieldSeparator);

                // After the letter at index 2, two characters are taken for P, K, M or D ("24M03"
                // gives "03"), or four for J when the value is exactly seven long ("24J0102" gives
                // "0102"). Any other shape leaves the field empty.
                if (Regex.Match(document.PeriodType.PeriodValue, @"^\d\d[PKMD]\d\d").Success)
                {
                    string dayOfMonth = document.PeriodType.PeriodValue.Substring(3, 2);
                    TextWriter.Write(dayOfMonth);
                }
                else if (Regex.Match(document.PeriodType.PeriodValue, @"^\d\d[J]\d{4}$").Success)
                {
                    string week = document.PeriodType.PeriodValue.Substring(3, 4);
                    TextWriter.Write(week);
                }

                TextWriter.Write(FieldSeparator);

                TextWriter.Write(document.FormSymbol.ToUpper());
                TextWriter.Write(FieldSeparator);

                // The identification uses the set without the slash and is capped at 20
                // characters.
                WriteValidChars(document.ObligationIdentification, validIdentificationRangeRegex, 20);
                TextWriter.Write(FieldSeparator);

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
        /// Writes a type 2 record: accounts, amount, date, principal name, payer NIP, the second
        /// payer identifier with its type, payment type, period, declaration number and decision
        /// number. No recipient name or address is written.
        /// </summary>
        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            CResult result = new CResult("Eksport przelewów ZUS do pliku PLI");

            try
            {
                // wypisanie naglowka jeżeli plik jest pusty
                if (TextWriter.BaseStream.Position == 0)
                {
                    TextWriter.Write(bankFormatStandardVersion); // wersja standardu formatu
                    TextWriter.Write(FieldSeparator);

                    TextWriter.Write(@"1"); // tryb operacji - przykładowy 1
                    TextWriter.Write(TextWriter.NewLine);
                }

                WriteDigits(@"2"); // typ rekordu - przelew ZUS
                TextWriter.Write(FieldSeparator);

                result.Check(WritePrincipalAccount(document));
                TextWriter.Write(FieldSeparator);

                result.Check(WriteRecipientAccount(document));
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(AmountStr(document.Amount));
                TextWriter.Write(FieldSeparator);

                WriteDigits(document.RealizationDate.ToString(@"dd-MM-yyyy"));
                TextWriter.Write(FieldSeparator);

                WriteValidChars(document.Principal.Name, validNarrowRangeRegex, 50);
                TextWriter.Write(FieldSeparator);

                // The NIP goes through WriteDigits; the second identifier and its type after it
                // are mandatory.
                WriteDigits(document.PayerNIPIdentifier);
                TextWriter.Write(FieldSeparator);

                // rodzaj identyfikatora oraz identyfikator

                if (string.IsNullOrEmpty(document.PayerIdentifierType) || string.IsNullOrEmpty(document.PayerIdentifier))
                    throw new ObjectValidationException("Drugi identyfikator oraz typ identyfikatora płatnika nie może być pusty", "PayerIdentifier");
                else
                {
                    // Reached only when both type and identifier are non-empty. Otherwise the
                    // validation exception is caught below and added to the result, and the record
                    // stops after the NIP field.
                    TextWriter.Write(document.PayerIdentifierType);
                    TextWriter.Write(FieldSeparator);

                    TextWriter.Write(document.PayerIdentifier);
                    TextWriter.Write(FieldSeparator);
                }

                // The ToString form of PaymentType is both written here and compared in the
                // decision-number check.
                TextWriter.Write(document.PaymentType.ToString());
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(document.Period);
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(document.DeclarationNumber);
                TextWriter.Write(FieldSeparator);

                if ((document.PaymentType.ToString().Equals("A") || document.PaymentType.ToString().Equals("B") ||
                    document.PaymentType.ToString().Equals("D") || document.PaymentType.ToString().Equals("E") ||
                    document.PaymentType.ToString().Equals("T") || document.PaymentType.ToString().Equals("U")) &&
                    string.IsNullOrEmpty(document.DecisionNumber))
                    throw new ObjectValidationException("Dla typów wpłaty A, B, D, E ,T, U; Numer decyzji/umowy/ tytułu wykonawczego nie może być pusty", "DecisionNumber");
                else
                {
                    // For payment types A, B, D, E, T and U, an empty decision number aborts the
                    // record with a validation exception. For other types an empty number is
                    // written as an empty field.
                    TextWriter.Write(document.DecisionNumber);
                    TextWriter.Write(FieldSeparator);
                }

                TextWriter.Write(EndOfRecord);

                TextWriter.Flush();
            }
            catch (Exception e)
            {
                result.Add(e);
            }

            return result;
        }

        #endregion Implementacja IBankTransferFileFormat
    }
}
