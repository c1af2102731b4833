/*
 * Writes transfer orders as separator-delimited text records, one line per plain or tax-office
 * (US) transfer. It reuses the field writers, separators and character sets of the
 * Export_TXT_BZWBK base class. When the stream is still empty, the first record is preceded by a
 * header line holding the format standard version and a file type of 1. Each record writes its
 * fields in a fixed order and flushes at the end. Any exception is caught and added to the
 * returned result rather than thrown to the caller.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.BZ_WBK_2014_06;
using PrilaDex.BankTransfer.Service;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.BZ_WBK_2014_06
{
    /// <summary>
    /// Klasa obsługi formatu eksportu pliku wyjściowego przelewów
    /// </summary>
    public class Export_TXT_BZWBK_2014_06 : Export_TXT_BZWBK, IBankTransferFileFormat
    {
        private Guid formatGuid = new Guid("{81CBA657-CB06-4196-AFA2-1498E6DC9D2A}");


        public Export_TXT_BZWBK_2014_06()
        {
            bankFormatStandardVersion = "4120414";
        }

        /// <summary>
        /// Nazwa formatu eksportu
        /// </summary>
        public override string FormatName
        {
            get
            { return base.FormatName + " - wer.14.06"; }
        }

        /// <summary>
        /// Nazwa banku
        /// </summary>
        public override string BankName
        {
            get { return base.BankName; }
        }

        /// <summary>
        /// Uzupełnienie nazwy systemu bankowego wpisywane po nazwie systemu będącej
        /// nazwą banku i oddzielonej myślnikiem. Domyślnie uzupełnienie jest puste.
        /// </summary>
        public override string[] BankSystemComplements
        {
            get
            {
                return new string[] { " - wer.14.06" };
            }
        }

        /// <summary>
        /// Unikalny identyfikator
        /// </summary>
        public override IIdentifier Id
        {
            get
            {
                // Builds a new CIdentifier from formatGuid on every read; the empty setter
                // discards any assigned value, so the identifier cannot be changed from outside.
                return new CIdentifier(this.formatGuid);
            }
            set { }
        }

        /// <summary>
        /// Eksport przelewu zwykłego
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            CResult result = new CResult("Eksport przelewów zwykłych do pliku w formacie TXT zgodnym z MF+");
            try
            {
                //+++Nagłowek pliku
                if (TextWriter.BaseStream.Position == 0)
                {
                    // The header is written only while the underlying stream is still at position
                    // zero, which is true only before the first record has been flushed.
                    TextWriter.Write(bankFormatStandardVersion); //Standard wersji
                    TextWriter.Write(FieldSeparator);
                    TextWriter.Write("1"); //Typ pliku
                    TextWriter.Write(TextWriter.NewLine);
                }
                //---Nagłowek pliku

                TextWriter.Write(document.VatTransfer ? "6" : "1"); //Typ operacji biznesowej
                TextWriter.Write(FieldSeparator);

                result.Check(WritePrincipalAccount(document));

                TextWriter.Write(FieldSeparator);

                result.Check(WriteRecipientAccount(document));

                TextWriter.Write(FieldSeparator);

                // Plain transfers use the wide character set with 80 as the name length argument,
                // whereas the US record below uses the narrow set with 40.
                WriteValidChars(document.Recipient.Name, validWideRangeRegex, 80);

                TextWriter.Write(FieldSeparator);

                FormatAddress(document);

                TextWriter.Write(FieldSeparator);
                TextWriter.Write(AmountStr(document.Amount));


                TextWriter.Write(FieldSeparator);
                TextWriter.Write("1"); //Kod waluty - PLN


                TextWriter.Write(FieldSeparator);
                TextWriter.Write(PrepareTitle(document, 1, 140, true));
                TextWriter.Write(FieldSeparator);
                // Example: a realization date of 5 June 2014 is formatted as 05-06-2014 and then
                // handed to WriteDigits.
                WriteDigits(document.RealizationDate.ToString("dd-MM-yyyy"));

                TextWriter.Write(FieldSeparator);
                TextWriter.Write(EndOfRecord);
                // Flushing each record pushes its text into the base stream, which moves
                // BaseStream.Position off zero so the next call skips the header.
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        /// <summary>
        /// Joins place, street and dashed postcode in that order, dropping parts that are null,
        /// empty or whitespace. For example, place Poznań with a blank street gives Poznań, the
        /// separator and the postcode. If all three parts are blank it returns an empty string.
        /// </summary>
        private string PrepareAddress(BankTransferDocument.Subject subject, string separator = " ")
        {
            var parts = new[] { subject.Place, subject.Street, PostcodeWithDash(subject.PostCode) };
            return String.Join(separator, parts.Where(s => !String.IsNullOrWhiteSpace(s)));
        }

        private void FormatAddress(BankTransferDocument document)
        {
            var address = PrepareAddress(document.Recipient);
            if (string.IsNullOrWhiteSpace(address))
            {
                // A blank address is replaced by this fixed text, so a record without address data
                // still carries text in the address field.
                address = "brak danych";
            }
            WriteValidChars(address, validNarrowRangeRegex, 60);
        }

        /// <summary>
        /// Tax-office record: after the same leading fields as a plain transfer it adds the date,
        /// the principal's name and identifier, the tax period spread over three fields, the form
        /// symbol and the obligation identification. Unlike the plain record it has no currency or
        /// title field.
        /// </summary>
        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            CResult result = new CResult("Eksport przelewów US do pliku w formacie TXT zgodnym z MF+");
            try
            {
                //+++Nagłowek pliku
                if (TextWriter.BaseStream.Position == 0)
                {
                    TextWriter.Write(this.bankFormatStandardVersion); //Standard wersji
                    TextWriter.Write(FieldSeparator);
                    TextWriter.Write("1"); //Typ pliku
                    TextWriter.Write(TextWriter.NewLine);
                }
                //---Nagłowek pliku

                WriteDigits("3"); //Typ operacji biznesowej
                TextWriter.Write(FieldSeparator);
                result.Check(WritePrincipalAccount(document));
                TextWriter.Write(FieldSeparator);
                result.Check(WriteRecipientAccount(document));
                TextWriter.Write(FieldSeparator);
                WriteValidChars(document.Recipient.Name, validNarrowRangeRegex, 40);
                TextWriter.Write(FieldSeparator);
                FormatAddress(document);
                TextWriter.Write(FieldSeparator);
                TextWriter.Write(AmountStr(document.Amount));
                TextWriter.Write(FieldSeparator);

                WriteDigits(document.RealizationDate.ToString("dd-MM-yyyy"));
                TextWriter.Write(FieldSeparator);
                WriteValidChars(document.Principal.Name, validNarrowRangeRegex, 50);
                TextWriter.Write(FieldSeparator);
                TextWriter.Write(document.PrincipalIdentifierType); //Typ identyfikuja

                TextWriter.Write(FieldSeparator);
                TextWriter.Write(document.PrincipalIdentifier);
                TextWriter.Write(FieldSeparator);
                // First period field: the two leading digits of PeriodValue when it starts with
                // two digits followed by two word characters, so both 14M05 and 14J0105 yield 14.
                // Any other shape writes nothing and leaves the field empty. A null PeriodValue
                // makes Regex.Match throw, and that exception ends up in result.
                if (Regex.Match(document.PeriodType.PeriodValue, @"^\d\d\w\w").Success)
                {
                    String tmp = document.PeriodType.PeriodValue.Substring(0, 2);
                    TextWriter.Write(tmp);
                }
                TextWriter.Write(FieldSeparator);
                TextWriter.Write(document.PeriodType.PeriodType.ToString()); //Typ okresu
                TextWriter.Write(FieldSeparator);
                // Third period field depends on the letter after the year. For P, K, M or D it
                // takes the two digits after the letter, so 14M05 gives 05. For J it takes exactly
                // four digits running to the end, so 14J0105 gives 0105. Any other shape leaves
                // the field empty, and the patterns keep both Substring calls inside the string.
                if (Regex.Match(document.PeriodType.PeriodValue, @"^\d\d[PKMD]\d\d").Success)
                {
                    String tmp = document.PeriodType.PeriodValue.Substring(3, 2);
                    TextWriter.Write(tmp);
                }
                else if (Regex.Match(document.PeriodType.PeriodValue, @"^\d\d[J]\d{4}$").Success)
                {
                    String tmp = document.PeriodType.PeriodValue.Substring(3, 4);
                    TextWriter.Write(tmp);
                }

                TextWriter.Write(FieldSeparator);
                TextWriter.Write(document.FormSymbol.ToUpper());
                TextWriter.Write(FieldSeparator);

                WriteValidChars(document.ObligationIdentification, validIdentificationRangeRegex, 20);
                TextWriter.Write(FieldSeparator);

                TextWriter.Write(EndOfRecord);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }
    }
}
