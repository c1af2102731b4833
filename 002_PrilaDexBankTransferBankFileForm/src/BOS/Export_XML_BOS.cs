/*
 * Writes bank transfer orders as an XML file in ISO-8859-2, with one PRZELEW element per document
 * inside a PRZELEWY root. ExportDocumentsToBankFile sets Stream, writes the header and hands each
 * document to the plain, ZUS or US exporter according to its runtime type. It then writes the
 * closing tag and clears Stream again. Each exporter first validates the amount, the reference
 * number and, for ZUS and US, the recipient account. It then builds four title lines and, for ZUS
 * and US, four extra lines, and fills the shared 17-slot template. A transfer is written only when
 * every value is ready, and errors go into the returned result rather than being thrown.
 */
using PrilaDex.BankTransfer.Service;
using PrilaDex.Defs;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.BOS
{
    /// <summary>
    /// The constructor's settings steer helpers and members inherited from Export_PLI_Base, such as
    /// TextWriter, LineSeparator, NumberFormatInfo and PrepareTitle.
    /// </summary>
    public class Export_XML_BOS : Export_PLI_Base
    {
        /// <summary>
        /// Fixed value that Id wraps in a new CIdentifier on every read.
        /// </summary>
        private System.Guid formatGuid = new System.Guid("b18bc63e-3073-4b9a-a707-2b400579b403");

        public Export_XML_BOS()
        {
            // Matches the encoding declared in the xmlStart header.
            TargetEncoding = System.Text.Encoding.GetEncoding("iso-8859-2");
            TitleRequired = true;
            // With this false, WriteUsInfoXML puts no "//" before the continued obligation text on
            // the fourth title line.
            AddDoubleSlashUS = false;
            // With this true, WriteUsInfoXML writes "/TXT/" on the third title line even when the
            // obligation identification is empty.
            ForceObligationIdentificationPrefix = true;
            // Amounts get a comma, so 1234.5 becomes "1234,50" in GetAmount.
            NumberFormatInfo.NumberDecimalSeparator = ",";
        }

        /// <summary>
        /// Gives exactly two decimals and rejects results over 15 characters, counting the comma
        /// and any minus sign; 1234.5 gives "1234,50" (7 characters), while 1000000000000 gives
        /// "1000000000000,00" (16 characters) and throws.
        /// </summary>
        public override string GetAmount(BankTransferDocument bankTransferDocument)
        {
            string amount = bankTransferDocument.Amount.ToString("0.00", NumberFormatInfo);
            if (amount.Length > 15)
            {
                throw new ObjectValidationException("Zła długość kwoty", "Amount");
            }
            return amount;
        }
        /// <summary>
        /// Written once per file before any transfer; it opens the root element that xmlEnd closes.
        /// </summary>
        private string xmlStart = "<?xml version='1.0' encoding='ISO-8859-2' ?>\r\n" +
                                    "<PRZELEWY>\n";

        /// <summary>
        /// Slots 0 to 16 are the date, payer account, recipient account, four name and address
        /// lines, amount, four title lines, reference number and four extra lines, which only ZUS
        /// and US transfers fill.
        /// </summary>
        private string xmlTransfer = "  <PRZELEW>\r\n" +
                                     "    <DATA>{0}</DATA>\r\n" +
                                     "    <rach_obc>{1}</rach_obc>\r\n" +
                                     "    <RACHUNEK>{2}</RACHUNEK>\r\n" +
                                     "    <NAZWA1>{3}</NAZWA1>\r\n" +
                                     "    <NAZWA2>{4}</NAZWA2>\r\n" +
                                     "    <NAZWA3>{5}</NAZWA3>\r\n" +
                                     "    <NAZWA4>{6}</NAZWA4>\r\n" +
                                     "    <KWOTA>{7}</KWOTA>\r\n" +
                                     "    <TRESC1>{8}</TRESC1>\r\n" +
                                     "    <TRESC2>{9}</TRESC2>\r\n" +
                                     "    <TRESC3>{10}</TRESC3>\r\n" +
                                     "    <TRESC4>{11}</TRESC4>\r\n" +
                                     "    <REFERENCJE>{12}</REFERENCJE>\r\n" +
                                     "    <NAZWA_NAD1>{13}</NAZWA_NAD1>\r\n" +
                                     "    <NAZWA_NAD2>{14}</NAZWA_NAD2>\r\n" +
                                     "    <NAZWA_NAD3>{15}</NAZWA_NAD3>\r\n" +
                                     "    <NAZWA_NAD4>{16}</NAZWA_NAD4>\r\n" +
                                     "  </PRZELEW>\r\n";
        /// <summary>
        /// Written after the loop over documents, so it still appears when single transfers failed
        /// inside their own exporter.
        /// </summary>
        private string xmlEnd = "</PRZELEWY>";

        public override string[] FileNameExtensions
        {
            get
            {
                // A new array on each read, so a caller's changes to it do not carry over to the
                // next read.
                return new[] { ".xml" };
            }
        }

        /// <summary>
        /// Nothing is written until every field is built, so a document that fails validation
        /// leaves no partial PRZELEW in the stream; the exception is stored in res instead.
        /// </summary>
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            var res = new CResult("Eksport przelewów zwykłych BOŚ do pliku XML");
            try
            {
                var amount = GetAmount(document);
                var principalBankAccount = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Principal.Account);
                var recipientBankAccount = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Recipient.Account);
                // The reference number must be non-null and made of 0 to 50 word characters; an
                // empty string passes, while "FV-1" fails because of the hyphen.
                if (document.ReferenceNumber == null || !new Regex(@"(^[\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }

                // Splits on the first character of LineSeparator, then reads elements 0 to 3; with
                // fewer than four lines the indexing throws and the error lands in res.
                var recipientNameAddress = GetSubjectNameAddress(document.Recipient).Split(new[] { LineSeparator[0] });
                // Asks for a title of 4 lines of 35 characters, split the same way into TRESC1 to
                // TRESC4.
                var title = PrepareTitle(document, 4, 35, true).Split(new[] { LineSeparator[0] });
                var additionalInfo = AdditionalInfo(document, 35, 4);

                // The date is written as eight digits: year, month, day. A plain transfer leaves
                // the four NAZWA_NAD slots empty.
                var transfer = FormatXml(xmlTransfer, document.RealizationDate.ToString("yyyyMMdd"), principalBankAccount, recipientBankAccount,
                              recipientNameAddress[0], recipientNameAddress[1], recipientNameAddress[2], recipientNameAddress[3],
                              amount, title[0], title[1], title[2], title[3],document.ReferenceNumber, string.Empty, string.Empty, string.Empty, string.Empty);

                // Flushing after each transfer pushes its text out before the next document is
                // handled.
                TextWriter.Write(transfer);
                TextWriter.Flush();
            }
            catch (System.Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        /// <summary>
        /// Cuts the additional info, after GetValidChars, into additionalInfoRowsCount rows of up
        /// to 35 characters joined by LineSeparator, then splits on '|'. A separator goes before
        /// every row after the first even when the text has run out. So 80 characters in 4 rows
        /// give 35, 35, 10 and an empty row, and anything past 140 characters is dropped.
        /// </summary>
        private string[] AdditionalInfo(BankTransferDocument bankTransferDocument, int referenceNumberLength, int additionalInfoRowsCount)
        {
            var res = new System.Text.StringBuilder();
            var info = GetValidChars(bankTransferDocument.AdditionalInfo);
            // A null from GetValidChars counts as no text, so every row stays empty.
            if (info == null)
                info = string.Empty;
            for (int i = 0; i < additionalInfoRowsCount; i++)
            {
                if (i > 0) res.Append(LineSeparator);
                if (info.Length > 0 && info.Length >= 35)
                {
                    res.Append(info.Substring(0, 35));
                    info = info.Substring(35);
                }
                else if (info.Length > 0 && info.Length < 35)
                {
                    res.Append(info.Substring(0, info.Length));
                    info = string.Empty;
                }
            }
            // Callers read elements 0 to 3 of this array for the NAZWA_NAD slots.
            return res.ToString().Split('|');
        }

        /// <summary>
        /// Follows the plain export flow, adds a required second payer identifier and a check that
        /// the recipient account is a domestic NRB number, and fills NAZWA_NAD1 to NAZWA_NAD4 from
        /// the additional info.
        /// </summary>
        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            var res = new CResult("Eksport przelewów ZUS - BOŚ do pliku XML");
            try
            {
                var amount = GetAmount(document);
                // Null and empty are both rejected, before any account handling.
                if (string.IsNullOrEmpty(document.PayerIdentifier))
                {
                    throw new ObjectValidationException("Drugi identyfikator musi być wypełniony", "PayerIdentifier");
                }
                var principalBankAccount = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Principal.Account);
                var recipientBankAccount = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Recipient.Account);
                // Sprawdzenie czy wygląda jak numer rachunku dla Przelewów Krajowych.
                var validateAccountIsNRBResult = FBankingInfos.ValidateAccountIsNRB(recipientBankAccount);
                if (validateAccountIsNRBResult.Error)
                {
                    // Only the first error message from the account check goes into the exception
                    // text.
                    throw new ObjectValidationException($"Numer rachunku zleceniobiorcy jest niepoprawny.\n{validateAccountIsNRBResult.GetErrors()[0].Message}", "PrincipalAccount");
                }
                if (document.ReferenceNumber == null || !new Regex(@"(^[\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }
                var recipientNameAddress = GetSubjectNameAddress(document.Recipient).Split(new[] { LineSeparator[0] });
                // WriteZusInfoXML runs its own payer and decision-number checks; anything they
                // throw is caught below into res.
                var title = WriteZusInfoXML(document);
                var additionalInfo = AdditionalInfo(document, 35, 4);
                
                var transfer = FormatXml(xmlTransfer, document.RealizationDate.ToString("yyyyMMdd"), principalBankAccount, recipientBankAccount,
                               recipientNameAddress[0], recipientNameAddress[1], recipientNameAddress[2], recipientNameAddress[3],
                               amount, title[0], title[1], title[2], title[3], document.ReferenceNumber, additionalInfo[0], additionalInfo[1], additionalInfo[2], additionalInfo[3]);

                TextWriter.Write(transfer);
                TextWriter.Flush();
            }
            catch (System.Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        /// <summary>
        /// Before the try, a form symbol equal to "POZOST." in any letter case forces the period
        /// value "0", and listed punctuation is stripped from the obligation identification. Both
        /// changes are written back into the document itself, and an exception here is not caught
        /// into this method's res.
        /// </summary>
        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            var res = new CResult("Eksport przelewów US - BOŚ do pliku XML");
            if (document.FormSymbol != null && document.FormSymbol.ToUpper().Equals("POZOST."))
                document.PeriodType.PeriodValue = "0";

            if (!string.IsNullOrEmpty(document.ObligationIdentification))
                document.ObligationIdentification = Regex.Replace(document.ObligationIdentification, @"[`@#$%^&*()_+={}\[\]""'<>~/!\\?]", "");
            try
            {
                var amount = GetAmount(document);
                var principalBankAccount = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Principal.Account);
                var recipientBankAccount = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Recipient.Account);
                // Sprawdzenie czy wygląda jak numer rachunku dla Przelewów Krajowych.
                var validateAccountIsNRBresult = FBankingInfos.ValidateAccountIsNRB(recipientBankAccount);
                if (validateAccountIsNRBresult.Error)
                {
                    throw new ObjectValidationException($"Numer rachunku zleceniobiorcy jest niepoprawny.\n{validateAccountIsNRBresult.GetErrors()[0].Message}", "PrincipalAccount");
                }
                if (document.ReferenceNumber == null || !new Regex(@"(^[\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }
                var recipientNameAddress = GetSubjectNameAddress(document.Recipient).Split(new[] { LineSeparator[0] });
                // The four title lines come from WriteUsInfoXML, not PrepareTitle, and the extra
                // lines fill NAZWA_NAD1 to NAZWA_NAD4.
                var title = WriteUsInfoXML(document);
                var additionalInfo = AdditionalInfo(document, 35, 4);

                var transfer = FormatXml(xmlTransfer, document.RealizationDate.ToString("yyyyMMdd"), principalBankAccount, recipientBankAccount,
                               recipientNameAddress[0], recipientNameAddress[1], recipientNameAddress[2], recipientNameAddress[3],
                               amount, title[0], title[1], title[2], title[3], document.ReferenceNumber, additionalInfo[0], additionalInfo[1], additionalInfo[2], additionalInfo[3]);

                TextWriter.Write(transfer);
                TextWriter.Flush();
            }
            catch (System.Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        /// <summary>
        /// Builds four title lines: "/TI/" with identifier type and value; "/OKR/" with the period
        /// plus "/SFP/" with the form symbol; "/TXT/" with up to 30 characters of obligation
        /// identification; and its remainder. Every path appends exactly three separators, matching
        /// the four TRESC slots the caller reads.
        /// </summary>
        private string[] WriteUsInfoXML(BankTransferUsDocument bankTransferUsDocument)
        {
            var res = new System.Text.StringBuilder();
            res.Append("/TI/");
            res.Append(bankTransferUsDocument.PrincipalIdentifierType.ToString());
            res.Append(bankTransferUsDocument.PrincipalIdentifier);
            res.Append(LineSeparator);
            res.Append("/OKR/");
            res.Append(bankTransferUsDocument.PeriodType.PeriodValue);
            res.Append("/SFP/");
            if (bankTransferUsDocument.FormSymbol != null)
            {
                // The symbol is upper-cased first; with FormSymbolRemoveDash set, "pit-4r" becomes
                // "PIT4R".
                var vFormSymbol = bankTransferUsDocument.FormSymbol.ToUpper();
                if (FormSymbolRemoveDash)
                {
                    //Wywalenie wszystkich znaków oprócz alfanumerycznych i kropki.
                    res.Append(Regex.Replace(vFormSymbol, "[^0-9a-zA-Z.]", ""));
                }
                else
                {
                    res.Append(vFormSymbol);
                }
            }
            res.Append(LineSeparator);

            // Wymuszenie /TXT/ - bez tego pierwsza linia pliku do BOŚa będzie niespójna z wzorcowym plikiem dostarczonym przez Bank.
            if (ForceObligationIdentificationPrefix)
                res.Append("/TXT/");

            if (!string.IsNullOrEmpty(bankTransferUsDocument.ObligationIdentification))
            {
                // When the prefix was already forced, this check keeps "/TXT/" from appearing
                // twice.
                if (!ForceObligationIdentificationPrefix)
                    res.Append("/TXT/");

                var tytul = bankTransferUsDocument.ObligationIdentification;

                // Truncation to MaxObligationIdentificationLength happens before the 30-character
                // split, so that limit covers both lines together.
                if (tytul.Length > MaxObligationIdentificationLength)
                    tytul = tytul.Substring(0, MaxObligationIdentificationLength);

                // A 45-character identification, if the limit allows it, gives "/TXT/" plus 30
                // characters on the third line and 15 on the fourth; 20 characters give "/TXT/"
                // plus all 20 and an empty fourth line.
                if (tytul.Length > 30)
                {
                    res.Append(tytul.Substring(0, 30));
                    res.Append(LineSeparator);
                    if (AddDoubleSlashUS)
                        res.Append("//");
                    res.Append(tytul.Substring(30, tytul.Length - 30));
                }
                else
                {
                    res.Append(tytul);
                    res.Append(LineSeparator);
                }
            }
            else
            {
                // An empty identification still gets the third separator, so the fourth line is
                // empty; with the prefix forced, the third line holds only "/TXT/".
                res.Append(LineSeparator);
            }
            return res.ToString().Split('|');
        }

        /// <summary>
        /// Wygeneruj informacje dla przelewu ZUS
        /// </summary>
        /// <param name="bankTransferZusDocument">Dokument</param>
        /// <returns>Informacje dla przelewu</returns>
        public string[] WriteZusInfoXML(BankTransferZusDocument bankTransferZusDocument)
        {
            // Sprawdzenie Indentyfikatora podmiotu zlecającego przelew
            ValidateZUSPayerIdentifier(bankTransferZusDocument);

            // Builds four lines: "/NIP/" with the NIP identifier; "/TI/" with identifier type and
            // value; "/TWP/", "/DKL/", "/NRD/" and "/DUT/" together; and the decision number
            // alone.
            var res = new System.Text.StringBuilder();

            res.Append("/NIP/" + bankTransferZusDocument.PayerNIPIdentifier);
            res.Append(LineSeparator);
            res.Append("/TI/" + bankTransferZusDocument.PayerIdentifierType.ToString());
            res.Append(bankTransferZusDocument.PayerIdentifier);
            res.Append(LineSeparator);
            res.Append("/TWP/" + bankTransferZusDocument.PaymentType.ToString());
            res.Append("/DKL/" + bankTransferZusDocument.Period);
            res.Append("/NRD/" + bankTransferZusDocument.DeclarationNumber + "/DUT/");
            res.Append(LineSeparator);

            // Weryfikacja numeru decyzji
            Export_Delimited_Base.ValidateZUSDecisionNumber(bankTransferZusDocument);
            // Appended only after ValidateZUSDecisionNumber returns; if it throws, none of the
            // built lines is returned.
            res.Append(bankTransferZusDocument.DecisionNumber);

            return res.ToString().Split('|');
        }

        /// <summary>
        /// Handles a whole file: sets Stream, writes header, transfers and footer through
        /// TextWriter, and clears Stream in finally even after a failure. Each exporter's result is
        /// merged through res.Check.
        /// </summary>
        public override IResult ExportDocumentsToBankFile(ICollection<BankTransferDocument> documents, IBankAccount principalBankAccount, System.IO.Stream stream)
        {
            var res = new CResult("Eksport dokumentów przelewów do strumienia");
            try
            {
                // Set before anything is written and cleared in finally, so the stream is held
                // only during this call.
                this.Stream = stream;

                TextWriter.Write(xmlStart);
                TextWriter.Flush();
                // Types are tested in the order plain, US, ZUS; a document matching none is
                // skipped without any message.
                foreach (var document in documents)
                {
                    if (document is BankTransferPlainDocument)
                    {
                        res.Check(this.ExportBankTransferPlainDocument(document as BankTransferPlainDocument));
                    }
                    else if (document is BankTransferUsDocument)
                    {
                        res.Check(this.ExportBankTransferUsDocument(document as BankTransferUsDocument));
                    }
                    else if (document is BankTransferZusDocument)
                    {
                        res.Check(this.ExportBankTransferZusDocument(document as BankTransferZusDocument));
                    }
                }

                TextWriter.Write(this.xmlEnd);
                TextWriter.Flush();
            }
            catch (System.Exception ex)
            {
                // Catches errors from the header, the footer, the stream or the US pre-processing
                // that runs outside that exporter's own try. Such an error ends the loop, and the
                // closing tag is then not written.
                res.Add(ex);
            }
            finally
            {
                this.Stream = null;
            }

            return res;
        }

        public override string FormatName
        {
            get { return "BOŚ - XML"; }
        }

        public override string BankName
        {
            get { return "Bank Ochrony Środowiska SA"; }
        }

        public override string[] BankSystemComplements
        {
            // Holds one empty entry, not an empty array.
            get { return new[] { string.Empty }; }
        }

        /// <summary>
        /// Each read wraps formatGuid in a new CIdentifier; assigned values are ignored.
        /// </summary>
        public virtual IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }
    }

}
