/*
 * Writes batches of currency transfers as MT103-style text. ExportDocumentsToBankFileHeader checks
 * the batch and writes header fields :01: to :07:. ExportBankTransferCurrencyDocument writes one
 * transfer as a fixed sequence of GetField_* results through the shared TextWriter. Each field
 * builder returns its tagged text ending in EndOfRecord, or an empty string when the field is
 * switched off, so subclasses can override single fields or change the Field*_Letter and Field124
 * settings. Free text goes through GetValidChars and is cut into lines by RegulateLine and
 * RegulateLines. Builders report bad data by throwing; the export methods catch the exception and
 * add it to the returned CResult.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public abstract class Export_MT103_Base : Export_Delimited_Base
    {
        public override string[] FileNameExtensions => new[] { ".pla" };

        public bool WithFilenameInField07 { get; set; }
        public string Field50_Letter { get; set; }
        public string Field52_Letter { get; set; }
        public string Field59_Letter { get; set; }
        public bool Field124Incorporate { get; set; }
        public string Field124SuffixPreffix { get; set; }
        public string Field_71ACodingStandard { get; set; }
        public string EndOfTransfer { get; set; }

        public override IEnumerable<Type> SupportedBankTransferTypes => new[] { typeof(BankTransferCurrencyDocument) };

        /// <summary>
        /// Finds the first run of three uppercase letters or digits anywhere in the code. Callers
        /// compare the match with the whole code, so only a code of exactly three such characters
        /// is accepted.
        /// </summary>
        private Regex currencyRegex = new Regex("[A-Z0-9]{3}");

        /// <summary>
        /// Base defaults: CRLF between fields, a comma decimal separator, field 50 omitted, field
        /// 52 in its D form, no field 124 wrapper and the BEN/OUR/SHA charge codes. A derived
        /// constructor runs after this one and can overwrite any of these values.
        /// </summary>
        public Export_MT103_Base()
        {
            TargetEncoding = Encoding.GetEncoding(1250);
            IllegalCharsPattern = @"[^ \/\?:\(\)\-\+\.,'0-9a-zA-Z]";
            IllegalDigitsPattern = @"[^0-9\,]";
            FieldSeparator = "\r\n";
            LineSeparator = "\r\n";
            LineSeparatorOnEnd = false;
            RemoveDiacritics = true;
            ConvertToUppercase = false;
            NumberFormatInfo.NumberDecimalSeparator = ",";
            TitleRequired = true;
            Field50_Letter = null;
            Field52_Letter = "D";
            Field59_Letter = string.Empty;
            WithFilenameInField07 = false;
            Field124Incorporate = false;
            Field124SuffixPreffix = string.Empty;
            Field_71ACodingStandard = "BENOURSHA";
            EndOfTransfer = string.Empty;
        }

        /// <summary>
        /// Cuts a line to maxLength and returns the cut-off rest through tail. A line starting with
        /// '-' or ':' first gets a leading space, so it cannot look like a :tag: or the -} block
        /// end. That space counts toward the length: ":abc" with maxLength 3 gives " :a" and tail
        /// "bc". On null or empty input, tail is left unchanged.
        /// </summary>
        public static string RegulateLine(string line, int maxLength, ref string tail)
        {
            if (string.IsNullOrEmpty(line))
                return string.Empty;

            if (line[0] == '-' || line[0] == ':')
                line = " " + line;

            if (line.Length > maxLength)
            {
                tail = line.Substring(maxLength, line.Length - maxLength);
                line = line.Substring(0, maxLength);
            }
            else
            {
                tail = string.Empty;
            }

            return line;
        }

        /// <summary>
        /// Discards the tail, so anything beyond maxLength is simply dropped.
        /// </summary>
        public static string RegulateLine(string line, int maxLength)
        {
            string tail = null;
            return RegulateLine(line, maxLength, ref tail);
        }

        /// <summary>
        /// Reflows lines so that text overflowing one line is prepended to the next. Example with
        /// maxLength 4 and maxLineCount 3: ["abcdef","gh"] gives "abcd" with tail "ef", then "efgh"
        /// with no tail, so the result is ["abcd","efgh"]. The input array's entries are
        /// overwritten along the way.
        /// </summary>
        public static string[] RegulateLines(string[] lines, int maxLength, int maxLineCount)
        {
            int count = 0;
            for (int index = 0; index < lines.Length; index++)
            {
                // Moves the trimmed non-empty lines to the front in place. Null and blank lines
                // are dropped, and count ends as the number kept.
                lines[count] = (lines[index] ?? "").Trim();
                if (lines[count] != string.Empty)
                    count++;
            }

            string tail = string.Empty;
            for (int index = 0; index < count; index++)
                lines[index] = RegulateLine(tail + lines[index], maxLength, ref tail);

            // With room to spare, a leftover tail becomes one extra line as-is, without being cut
            // again. When the limit is reached, the array is cut to maxLineCount and any tail is
            // lost.
            if (count < maxLineCount)
            {
                if (tail != string.Empty)
                {
                    Array.Resize(ref lines, count + 1);
                    lines[count] = tail;
                }
                else
                {
                    Array.Resize(ref lines, count);
                }
            }
            else
            {
                Array.Resize(ref lines, maxLineCount);
            }

            return lines;
        }

        /// <summary>
        /// Uses RegulateLines between splitting and joining, so lines that would start with '-' or
        /// ':' are shifted and overflow is carried forward before JoinTextLines runs.
        /// </summary>
        public override string SplitAndSeparateTextLines(string text, int maxLinesCount, int maxLineLen, string separator, bool separatorOnEnd, string emptyLineErzac = "")
        {
            string[] lines = ExtensionMethods.Split(text, maxLineLen, maxLinesCount);
            lines = RegulateLines(lines, maxLineLen, maxLinesCount);
            return JoinTextLines(lines, maxLinesCount, separator, emptyLineErzac);
        }

        /// <summary>
        /// The name takes the first lines (ExtensionMethods.Split is given 35 and 4). The array is
        /// then resized to maxLinesCount, which is at least 3; new slots are null. The address goes
        /// into the last one or two slots. For example, with 4 lines and a one-line name, slot 1
        /// stays null, slot 2 gets street characters 0-35, and slot 3 gets street characters 35-70
        /// followed by postcode and place, cut to 35.
        /// </summary>
        public string[] GetSubjectNameAddressLines(BankTransferDocument.Subject subject, int maxLinesCount)
        {
            if (maxLinesCount < 3)
                maxLinesCount = 3;

            string[] lines = ExtensionMethods.Split(GetValidChars(subject.Name ?? "").Trim(), 35, 4);
            int nameLineCount = lines.Length;
            lines = RegulateLines(lines, 35, nameLineCount);
            Array.Resize(ref lines, maxLinesCount);

            string street = RegulateLine(GetValidChars(subject.Street ?? "").Trim(), 70);
            string postCode = GetValidChars(subject.PostCode ?? "").Trim();
            string place = GetValidChars(subject.Place ?? "").Trim();

            if (maxLinesCount - nameLineCount >= 2)
            {
                lines[maxLinesCount - 2] = ExtensionMethods.SubstringSafe(street, 0, 35);
                lines[maxLinesCount - 1] = RegulateLine(JoinIfNotEmpty(" ", ExtensionMethods.SubstringSafe(street, 35, 35), postCode, place), 35);
            }
            else
            {
                // With fewer than two free slots, street, postcode and place share the last slot,
                // cut to 35 characters. This replaces whatever name line was there.
                lines[maxLinesCount - 1] = ExtensionMethods.SubstringSafe(JoinIfNotEmpty(" ", street, postCode, place), 0, 35);
            }

            return lines;
        }

        public string GetSubjectNameAddress(BankTransferDocument.Subject subject, int maxLinesCount = 4)
            => JoinIfNotEmpty(FieldSeparator, GetSubjectNameAddressLines(subject, maxLinesCount));

        /// <summary>
        /// Opens a SWIFT-style wrapper made of {1:F0...}, {2:I100...} and {4:, which
        /// GetField_Field124EndBlock later closes with -}. Once ExportedDocumentCount is above
        /// zero, Field124SuffixPreffix is put in front.
        /// </summary>
        public virtual string GetField_Field124(BankTransferCurrencyDocument document)
        {
            if (!Field124Incorporate)
                return string.Empty;

            string prefix = ExportedDocumentCount > 0 ? Field124SuffixPreffix : string.Empty;
            // Pads the BIC with X to exactly 12 characters; an 8-character BIC gets XXXX appended.
            // A null BIC concatenates as empty, giving twelve X characters.
            string senderBic = (document.Principal.SwiftBicCode + "XXXXXXXXXXXX").Substring(0, 12);
            string sessionNumber = "0001";
            // Gives six zero-padded digits, so a count of 7 becomes 000007.
            string sequenceNumber = string.Format("{0,6:000000}", ExportedDocumentCount);
            string receiverBic = (document.Recipient.SwiftBicCode + "XXXXXXXXXXXX").Substring(0, 12);
            string priority = "N";

            return string.Format("{1}{{1:F0{2}{3}{4}}}{{2:I100{5}{6}1}}{{4:{0}",
                EndOfRecord, prefix, senderBic, sessionNumber, sequenceNumber, receiverBic, priority);
        }

        public virtual string GetField_Field124EndBlock(BankTransferCurrencyDocument document)
            => Field124Incorporate ? "-}" : string.Empty;

        /// <summary>
        /// A reference that is still longer than 16 characters after GetValidChars causes a
        /// validation exception instead of being shortened.
        /// </summary>
        public virtual string GetField_20(BankTransferCurrencyDocument document)
        {
            string reference = GetValidChars(document.ReferenceNumber);
            if (reference.Length > 16)
                throw new ObjectValidationException(string.Format("Numer referencyjny przelewu '{0}' jest za długi.", reference), "ReferenceNumber");

            return string.Format(":20:{1}{0}", EndOfRecord, reference);
        }

        public virtual string GetField_32A(BankTransferCurrencyDocument document)
        {
            string currency = currencyRegex.Match(document.Currency).Value;
            // Rejects codes such as "EURO" (the match "EUR" differs from the whole code), "usd"
            // and "" with a validation exception.
            if (currency == string.Empty || currency != document.Currency)
                throw new ObjectValidationException(string.Format("Kod waluty '{0}' zawiera niedozwolone znaki lub ma złą długość.", document.Currency), "Currency");

            string amount = document.Amount.ToString("0.00", NumberFormatInfo);
            if (amount.Length > 15)
                throw new ObjectValidationException(string.Format("Kwota przelewu '{0}' zawiera wiecej niż 15 znaków.", amount), "Amount");

            // Date as yyMMdd, then currency, then the amount with a comma decimal point. For
            // example, 5 March 2020, EUR and 1234.5 give :32A:200305EUR1234,50.
            return string.Format(":32A:{1}{2}{3}{0}", EndOfRecord, document.RealizationDate.ToString("yyMMdd"), currency, amount);
        }

        public virtual string GetField_50(BankTransferCurrencyDocument document)
            => string.Format(":50:{1}{0}", EndOfRecord, GetSubjectNameAddress(document.Principal, 4).Trim());

        public virtual string GetField_50A(BankTransferCurrencyDocument document)
            => string.Format(":50A:{1}{0}", EndOfRecord, document.Principal.Account.Trim());

        /// <summary>
        /// Field50_Letter null omits field 50. "A" writes 50A with the principal's account. Any
        /// other value writes 50 with up to four name and address lines.
        /// </summary>
        public virtual string GetField_50X(BankTransferCurrencyDocument document)
        {
            if (Field50_Letter == null)
                return string.Empty;

            switch (Field50_Letter)
            {
                case "A":
                    return GetField_50A(document);
                case "":
                default:
                    return GetField_50(document);
            }
        }

        public virtual string GetField_52A(BankTransferCurrencyDocument document)
        {
            // An amount of zero or below gives C, and a positive amount gives D. The bank number
            // from GetBankNumber goes on the next line after the account.
            string sign = document.Amount <= 0 ? "C" : "D";
            string bankNumber = GetBankNumber(document.Principal.Account);
            return string.Format(":52A:/{1}/{2}{3}{4}{0}", EndOfRecord, sign, document.Principal.Account, FieldSeparator, bankNumber);
        }

        public virtual string GetField_52D(BankTransferCurrencyDocument document)
        {
            string currency = currencyRegex.Match(document.Currency).Value;
            if (currency == string.Empty || currency != document.Currency)
                throw new ObjectValidationException(string.Format("Kod waluty '{0}' zawiera niedozwolone znaki lub ma złą długość.", document.Currency), "Currency");

            string amount = document.Amount.ToString("0.00", NumberFormatInfo);
            string countryCode = FBankingInfos.GetCountryCodeFromSwiftBicCode(document.Recipient.SwiftBicCode);
            // Fifteen spaces placed between currency-and-amount and the country code taken from
            // the recipient's BIC. The currency is checked the same way as in field 32A.
            string emptyField = "               ";

            return string.Format(":52D:{1}{2}{3}{4}{5}{6}{7} {8} {9}{0}",
                EndOfRecord, document.Principal.Account, FieldSeparator, document.Principal.Account, FieldSeparator,
                currency, amount, FieldSeparator, emptyField, countryCode);
        }

        /// <summary>
        /// Field52_Letter null omits field 52, "A" selects 52A, and any other value, including "D",
        /// selects 52D.
        /// </summary>
        public virtual string GetField_52X(BankTransferCurrencyDocument document)
        {
            if (Field52_Letter == null)
                return string.Empty;

            switch (Field52_Letter)
            {
                case "A":
                    return GetField_52A(document);
                case "D":
                default:
                    return GetField_52D(document);
            }
        }

        public virtual string GetField_53A(BankTransferCurrencyDocument document) => string.Empty;

        public virtual string GetField_57A(BankTransferCurrencyDocument document)
            => string.Format(":57A:{1}{0}", EndOfRecord, document.Recipient.SwiftBicCode);

        public virtual string GetField_57D(BankTransferCurrencyDocument document)
            => throw new Exception("Nieznana nazwa i adres banku odbiorcy. Przypuszczalnie nie podano kodu BIC/SWIFT banku kontrahenta.");

        /// <summary>
        /// Without a recipient BIC this goes to GetField_57D, which always throws. The transfer
        /// therefore fails with a message asking for the contractor bank's BIC.
        /// </summary>
        public virtual string GetField_57X(BankTransferCurrencyDocument document)
        {
            if (!string.IsNullOrWhiteSpace(document.Recipient.SwiftBicCode))
                return GetField_57A(document);

            return GetField_57D(document);
        }

        public virtual string GetField_59A(BankTransferCurrencyDocument document)
            => string.Format(":59A:/{1}{2}{3}{0}", EndOfRecord, document.Recipient.Account, FieldSeparator, document.Recipient.SwiftBicCode);

        public virtual string GetField_59F(BankTransferCurrencyDocument document)
            => throw new NotImplementedException("Eksport pola :59F: nie jest zaimplementowany");

        public virtual string GetField_59(BankTransferCurrencyDocument document)
        {
            string countryCode = FBankingInfos.GetCountryCodeFromSwiftBicCode(document.Recipient.SwiftBicCode);
            // The country code comes from the recipient's BIC. When that gives none, the first two
            // characters of an account that carries an IBAN country code are used instead.
            if (string.IsNullOrEmpty(countryCode) && FBankingInfos.HasIBANCountryCode(document.Recipient.Account))
                countryCode = document.Recipient.Account.Substring(0, 2);

            // Without a country code, the name and address may use four lines. With a code, they
            // are limited to three, and the code takes a line of its own.
            if (string.IsNullOrWhiteSpace(countryCode))
                return string.Format(":59:/{1}{2}{3}{0}", EndOfRecord, document.Recipient.Account, FieldSeparator,
                    GetSubjectNameAddress(document.Recipient, 4).Trim());

            return string.Format(":59:/{1}{2}{3}{4}{5}{0}", EndOfRecord, document.Recipient.Account, FieldSeparator,
                GetSubjectNameAddress(document.Recipient, 3).Trim(), FieldSeparator, countryCode);
        }

        /// <summary>
        /// A null Field59_Letter falls to default in the switch and produces plain field 59. "F"
        /// always throws NotImplementedException.
        /// </summary>
        public virtual string GetField_59X(BankTransferCurrencyDocument document)
        {
            switch (Field59_Letter)
            {
                case "A":
                    return GetField_59A(document);
                case "F":
                    return GetField_59F(document);
                case "":
                default:
                    return GetField_59(document);
            }
        }

        public virtual string GetField_70(BankTransferCurrencyDocument document)
        {
            string title = SplitAndSeparateTextLines(GetValidTitle(document.Title ?? ""), 4, 35, FieldSeparator, LineSeparatorOnEnd, string.Empty);
            // The title is split into at most four 35-character lines. A blank title is written as
            // a single space so the :70: tag still has content.
            return string.Format(":70:{1}{0}", EndOfRecord, string.IsNullOrWhiteSpace(title) ? " " : title);
        }

        /// <summary>
        /// Field_71ACodingStandard holds three 3-character codes in BEN, OUR, SHA order, read at
        /// offsets 0, 3 and 6. The default "BENOURSHA" therefore writes the charge name itself. Any
        /// other Charges value writes an empty :71A:.
        /// </summary>
        public virtual string GetField_71A(BankTransferCurrencyDocument document)
        {
            string charges = string.Empty;
            switch (document.Charges)
            {
                case TransferCharge.SHA:
                    charges = ExtensionMethods.SubstringSafe(Field_71ACodingStandard, 6, 3).Trim();
                    break;
                case TransferCharge.BEN:
                    charges = ExtensionMethods.SubstringSafe(Field_71ACodingStandard, 0, 3).Trim();
                    break;
                case TransferCharge.OUR:
                    charges = ExtensionMethods.SubstringSafe(Field_71ACodingStandard, 3, 3).Trim();
                    break;
            }

            return string.Format(":71A:{1}{0}", EndOfRecord, charges);
        }

        public virtual string GetField_72(BankTransferCurrencyDocument document) => string.Empty;

        public virtual string GetField_72A(BankTransferCurrencyDocument document) => string.Empty;

        public override IResult ExportDocumentsToBankFileHeader(ICollection<BankTransferDocument> documents)
        {
            CResult result = new CResult("Nagłówek pliku w formacie 'MT 103'");
            // A null or empty batch returns the fresh result and writes nothing.
            if (documents == null || documents.Count == 0)
                return result;

            try
            {
                decimal totalAmount = 0;
                BankTransferDocument firstDocument = null;

                // All checks run before any header text is written. A non-currency transfer, or a
                // principal account different from the first document's, stops the batch with an
                // error and no output.
                foreach (BankTransferDocument document in documents)
                {
                    if (!(document is BankTransferCurrencyDocument))
                        return result.Add(new Exception("Eksport przelewów innych niż walutowe do pliku 'MT 103' nie jest wspierany"));

                    // The checksum adds absolute values, so 100 and -25.5 give 125,50.
                    totalAmount += Math.Abs(document.Amount);

                    if (firstDocument is null)
                        firstDocument = document;

                    if (document.Principal.Account != firstDocument.Principal.Account)
                        return result.Add(new Exception(string.Format("Numer rachunku bankowego '{0}' w przelewie '{1}' różny od oczekiwanego '{2}'. Wszystkie przelewy w paczce muszą być z jednego konta.",
                            document.Principal.Account, firstDocument, firstDocument.Principal.Account)));
                }

                // An account that fails the NRB check adds only a warning, and the header is still
                // written.
                IResult accountValidation = FBankingInfos.ValidateAccountIsNRB(firstDocument.Principal.Account);
                if (accountValidation.Error)
                    result.Add(new ObjectValidationWarning("Numer rachunku zleceniodawcy na przelewie: \"" + firstDocument + "\" jest niepoprawny.\n " + accountValidation.GetErrors(true)[0].Message, "Principal.Account"));

                string checksum = totalAmount.ToString("0.00", NumberFormatInfo);
                if (checksum.Length > 17)
                    return result.Add(new Exception("Suma kontrolna kwot wszystkich przelewów nie może mieć więcej niż 17 znaków"));

                // Header fields: :01: is the first document's ExportId, :02: the checksum, :03:
                // the transfer count, :04: the bank number, :05: the principal's name and address,
                // :06: is empty, and :07: is the file name taken from Filename.
                TextWriter.Write(string.Format(":01:{1}{0}", EndOfRecord, firstDocument.ExportId));
                TextWriter.Write(string.Format(":02:{1}{0}", EndOfRecord, checksum));
                TextWriter.Write(string.Format(":03:{1}{0}", EndOfRecord, documents.Count));
                TextWriter.Write(string.Format(":04:{1}{0}", EndOfRecord, GetBankNumber(firstDocument.Principal.Account)));
                TextWriter.Write(string.Format(":05:{1}{0}", EndOfRecord, GetSubjectNameAddress(firstDocument.Principal, 4).Trim()));
                TextWriter.Write(string.Format(":06:{0}", EndOfRecord));
                TextWriter.Write(string.Format(":07:{1}{0}", EndOfRecord, GetValidChars(Path.GetFileName(Filename))));
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        public override IResult ExportBankTransferCurrencyDocument(BankTransferCurrencyDocument document)
        {
            CResult result = new CResult("Eksport przelewów walutowych do pliku 'MT 103'");
            try
            {
                // Fields are written in this fixed order, and switched-off fields add nothing. If
                // a builder throws, the fields written before it stay in TextWriter, and the
                // exception is added to the result.
                TextWriter.Write(GetField_Field124(document));
                TextWriter.Write(GetField_20(document));
                TextWriter.Write(GetField_32A(document));
                TextWriter.Write(GetField_50X(document));
                TextWriter.Write(GetField_52X(document));
                TextWriter.Write(GetField_53A(document));
                TextWriter.Write(GetField_57X(document));
                TextWriter.Write(GetField_59X(document));
                TextWriter.Write(GetField_70(document));
                TextWriter.Write(GetField_71A(document));
                TextWriter.Write(GetField_72(document));
                TextWriter.Write(GetField_72A(document));
                TextWriter.Write(GetField_Field124EndBlock(document));
                // EndOfTransfer is written after the optional -} so a format can put its own
                // separator between transfers.
                TextWriter.Write(EndOfTransfer);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Plain, US and ZUS transfers write nothing and return a new CResult with a message saying
        /// the type is not supported.
        /// </summary>
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
            => new CResult("Eksport przelewów zwykłych do pliku w formacie 'MT 103' nie jest wspierany");

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
            => new CResult("Eksport przelewów US do pliku w formacie 'MT 103' nie jest wspierany");

        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
            => new CResult("Eksport przelewów ZUS do pliku w formacie 'MT 103' nie jest wspierany");
    }
}
