/*
 * Writes PKO eConnect payment files: a header line followed by one pipe-delimited record for each
 * ordinary transfer, in code page 1250 with a dot as decimal separator.
 * ExportDocumentsToBankFileHeader runs first and writes the header only for a non-empty batch.
 * ExportBankTransferPlainDocument then writes the fields in a fixed order through the Write*
 * helpers, all of which share the inherited TextWriter. Invalid account numbers produce warnings
 * in the result. An amount that is too large, or a principal account that is too long, throws an
 * exception, which the export method catches and stores in its result. US and ZUS documents are
 * answered with an error result only.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Subjects.BankingInfos;
using System.IO;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO
{
    public class Export_eConnect_PKO : Export_Delimited_Base
    {
        #region Base
        public override string[] FileNameExtensions { get { return new string[] { ".txt", ".rtf", ".doc" }; } }
        /// <summary>
        /// Characters removed from account numbers before validation: punctuation, spaces and many
        /// accented letters. Both account writers apply this pattern case-insensitively.
        /// </summary>
        protected string invalidAccountNumberCharsPattern = @"[!@#$%^&\*\(\)_\+=~\\\|\[\]{}'"";:/\?\.,><`¦€§ÄäËëÖöÜüß ‚„…†‡‰Š‹ŤŽ‘’“”•–—™š›ťžˇ˘¤¨©Ş«¬®°±˛´µ¶·¸ş»Ľ˝ľŔÁÂĂĹÇČÉĚÍÎĎĐŇÔŐ×ŘŮÚŰÝŢŕáâăĺçčéěíîďđňôő÷řůúűýţ˙]";
        #endregion

        private Guid formatGuid = new Guid("{02F2E47D-0A96-4FB1-BC8A-F1CCFF58BCE3}");
        /// <summary>
        /// The pipe serves as both field and title-line separator. This lets the title pieces
        /// produced by PrepareTitle be split again on the same character when the record is
        /// written.
        /// </summary>
        public Export_eConnect_PKO()
        {
            TargetEncoding = Encoding.GetEncoding(1250);
            IllegalCharsPattern = @"[!@#$%^&\*_=~\\\|\[\]{}"";\?><`¦§ÄäËëÖöÜüß]";
            IllegalDigitsPattern = @"[^0-9\.]"; // liczby
            FieldSeparator = "|";
            LineSeparator = "|";
            LineSeparatorOnEnd = true;
            NumberFormatInfo.NumberDecimalSeparator = ".";
            TitleRequired = true;
        }

        #region IBankTransferFileFormat
        public override IEnumerable<Type> SupportedBankTransferTypes { get { return new Type[] { typeof(BankTransferPlainDocument) }; } }
        #endregion
        #region IBankFormat

        public override string FormatName { get { return "PKO - eConnect (Beta)"; } }
        public override string BankName { get { return "Powszechna Kasa Oszczędności Bank Polski SA"; } }
        public override string[] BankSystemComplements { get { return new string[] { " - eConnect (Beta)" }; } }

        public Symfonia.Common.Defs.IIdentifier Id
        {
            get
            {
                return new Symfonia.Common.Defs.CIdentifier(formatGuid);
            }
            set { }
        }
        #endregion IBankFormat

        /// <summary>
        /// Asks SplitAndSeparateTextLines to cut the validated title into linesCount lines of up to
        /// maxLineLen characters, joined with LineSeparator. The export calls it with 4 and 35.
        /// </summary>
        public virtual string PrepareTitle(BankTransferPlainDocument bankTransferPlainDocument, int linesCount, int maxLineLen)
        {
            string title = GetValidTitle(bankTransferPlainDocument);
            return SplitAndSeparateTextLines(title, linesCount, maxLineLen, LineSeparator, LineSeparatorOnEnd, "");
        }
        public void WriteRealizationDate(BankTransferDocument bankTransferDocument)
        {
            // The escaped slashes force a literal '/' whatever the culture's date separator is,
            // giving a two-digit month, day and year in that order.
            TextWriter.Write(bankTransferDocument.RealizationDate.ToString(@"MM\/dd\/yy"));
        }
        public void WriteAmount(BankTransferDocument bankTransferDocument)
        {
            // Formats with two decimals and the dot separator. Ten characters allow at most seven
            // integer digits: 1234567.89 passes, while 12345678.90 (11 characters) throws. A minus
            // sign also counts toward the limit.
            string fieldString = bankTransferDocument.Amount.ToString("0.00", NumberFormatInfo);
            if (fieldString.Length > 10)
                throw new ObjectValidationException("Za duża kwota. Maksymalnie 9 cyfr i kropka.", "Amount");

            WriteDigits(fieldString);
        }
        public override IResult WritePrincipalAccount(BankTransferDocument bankTransferDocument)
        {
            CResult res = CResult.New("WritePrincipalAccount");

            // Strips the IBAN country prefix and then every character matched by
            // invalidAccountNumberCharsPattern, so the account is written without spaces or
            // punctuation.
            string fieldString = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(bankTransferDocument.Principal.Account);
            fieldString = Regex.Replace(fieldString, invalidAccountNumberCharsPattern, string.Empty, RegexOptions.IgnoreCase);

            // More than 40 characters is fatal. The exception stops the record and is recorded by
            // ExportBankTransferPlainDocument.
            if (fieldString.Length > 40)
                throw new ObjectValidationException("Zła długość numeru rachunku zleceniodawcy.", "AccountNumber");

            // A failed NRB check only adds a warning carrying the first error message; the cleaned
            // number is still written.
            IResult accountNumberCheck = FBankingInfos.ValidateAccountIsNRB(fieldString);
            if (accountNumberCheck.Error)
                res.Add(new ObjectValidationWarning("Numer rachunku zleceniodawcy na przelewie: \"" + bankTransferDocument + "\" jest niepoprawny.\n " + accountNumberCheck.GetErrors(true)[0].Message, "PrincipalAccount"));

            TextWriter.Write(fieldString);
            return res;
        }
        public override IResult WriteRecipientAccount(BankTransferDocument bankTransferDocument)
        {
            CResult res = CResult.New("WriteRecipientAccount");

            // Applies the same cleaning and NRB warning as the principal account, but this method
            // has no length limit.
            string fieldString = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(bankTransferDocument.Recipient.Account);
            fieldString = Regex.Replace(fieldString, invalidAccountNumberCharsPattern, string.Empty, RegexOptions.IgnoreCase);

            IResult accountNumberCheck = FBankingInfos.ValidateAccountIsNRB(fieldString);
            if (accountNumberCheck.Error)
                res.Add(new ObjectValidationWarning("Numer rachunku zleceniobiorcy na przelewie: \"" + bankTransferDocument + "\" jest niepoprawny.\n " + accountNumberCheck.GetErrors(true)[0].Message, "RecipientAccount"));

            TextWriter.Write(fieldString);
            return res;
        }
        public virtual void WriteTransferType(BankTransferPlainDocument bankTransferPlainDocument)
        {
            // Every record gets the fixed transfer type KRA.
            TextWriter.Write(@"KRA");
        }

        public override IResult ExportDocumentsToBankFileHeader(ICollection<BankTransferDocument> documents)
        {
            CResult res = new CResult("Nagłówek");
            try
            {
                // The "Zlecenia" line is written only when at least one document exists, so an
                // empty batch produces no header. Exceptions are collected in the result rather
                // than thrown.
                if (documents.Count > 0)
                {
                    TextWriter.Write(@"Zlecenia");
                    TextWriter.Write(EndOfRecord);
                    TextWriter.Flush();
                }
            }
            catch (Exception e)
            {
                res.Add(e);
            }

            return res;
        }
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            // Record layout: date | amount | principal account | recipient account | title 1 |
            // title 2 | KRA | PLN | E | title 3 | title 4, then EndOfRecord. Check merges the
            // account warnings into the result. Any exception stops the record where it occurred
            // and is added to the result.
            CResult res = new CResult("Eksport przelewów zwykłych do pliku eConnect");
            try
            {
                WriteRealizationDate(document);
                WriteSeperator();
                WriteAmount(document);
                WriteSeperator();
                res.Check(WritePrincipalAccount(document));
                WriteSeperator();
                res.Check(WriteRecipientAccount(document));
                WriteSeperator();
                // Splits the title back into its four pipe-separated parts. The first two follow
                // the accounts, and the last two close the record.
                string[] title4lines35chars = PrepareTitle(document, 4, 35).Split(LineSeparator.ToCharArray());
                WriteFieldNotEmpty(title4lines35chars[0], " ");
                WriteSeperator();
                WriteFieldNotEmpty(title4lines35chars[1], " ");
                WriteSeperator();
                WriteTransferType(document);
                WriteSeperator();
                TextWriter.Write(@"PLN");
                WriteSeperator();
                TextWriter.Write(@"E"); // Rodzaj
                WriteSeperator();
                WriteFieldNotEmpty(title4lines35chars[2], " ");
                WriteSeperator();
                WriteFieldNotEmpty(title4lines35chars[3], " ");
                TextWriter.Write(EndOfRecord);

                // Flushes after each record so that every completed record reaches the output.
                TextWriter.Flush();
            }
            catch (Exception e)
            {
                res.Add(e);
            }

            return res;
        }

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            CResult res = new CResult("Eksport przelewów US do pliku eConnect");

            // Nothing is written for this document type; the result carries an error instead.
            res.Add(new Exception("Nie zaimplementowany."));

            return res;
        }

        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            CResult res = new CResult("Eksport przelewów ZUS do pliku eConnect");

            res.Add(new Exception("Nie zaimplementowany."));

            return res;
        }
    }
}
