/*
 * Writes a batch of ordinary, US and ZUS transfer documents into one XML file: a header, one
 * PRZELEW element per document, then the closing tag. ExportDocumentsToBankFile points the
 * inherited writer at the caller's stream and sends each document, by its runtime type, to one of
 * three export methods, merging their results. Each export method validates its document and
 * builds four-row text blocks for the recipient, the title or payment details, and the additional
 * information. It then fills the shared xmlTransfer template through FormatXml and writes the
 * element. The row blocks are built by joining parts with LineSeparator and then splitting them,
 * and each template slot takes its value by array index 0 to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;
using Symfonia.Common.Subjects.BankingInfos;
using System.IO;

using PrilaDex.BankTransfer.Service;
using PrilaDex.DocumentsRepository.BO;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.DeutscheBank
{
    //    <PRZELEWY>
    //  <PRZELEW>
    //    <DATA>20070716</DATA>
    //    <rach_obc>xxxxxxxxxxxxxxxxxxxxxxxxxx</rach_obc>
    //    <RACHUNEK>xxxxxxxxxxxxxxxxxxxxxxxxxx</RACHUNEK>
    //    <NAZWA1>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</NAZWA1>
    //    <NAZWA2>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</NAZWA2>
    //    <NAZWA3>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</NAZWA3>
    //    <NAZWA4>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</NAZWA4>
    //    <KWOTA>xxxx.xx</KWOTA>
    //    <TRESC1>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</TRESC1>
    //    <TRESC2>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</TRESC2>
    //    <TRESC3>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</TRESC3>
    //    <TRESC4>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</TRESC4>
    //    <REFERENCJE>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</REFERENCJE>
    //    <NAZWA_NAD1>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</NAZWA_NAD1>
    //    <NAZWA_NAD2>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</NAZWA_NAD2>
    //    <NAZWA_NAD3>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</NAZWA_NAD3>
    //    <NAZWA_NAD4>xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx</NAZWA_NAD4>
    //  </PRZELEW>
    //</PRZELEWY>
    public class Export_XML_DB : Export_PLI_Base, IBankTransferFileFormat
    {
        #region "Constructos"

        /// <summary>
        /// Sets options that the base class and this class read. The ISO-8859-2 encoding matches
        /// the declaration in xmlStart. AddDoubleSlashUS set to false keeps "//" off the second
        /// part of a long US obligation identifier. ForceObligationIdentificationPrefix writes
        /// /TXT/ even when that identifier is empty. The comma separator makes GetAmount write
        /// 1234.5 as "1234,50".
        /// </summary>
        public Export_XML_DB()
        {
            TargetEncoding = System.Text.Encoding.GetEncoding("iso-8859-2");
            this.TitleRequired = true;
            this.AddDoubleSlashUS = false;
            ForceObligationIdentificationPrefix = true;
            NumberFormatInfo.NumberDecimalSeparator = ",";
        }

        #endregion

        /// <summary>
        /// Base name only; FormatName appends "(Beta)" to it.
        /// </summary>
        protected const string formatName = "Deutsche Bank - XML";

        public override string FormatName
        {
            get
            {
                // Joins with a single space, giving "Deutsche Bank - XML (Beta)".
                return String.Join(" ", new String[] { formatName, "(Beta)" });
            }
        }

        public override string BankName
        {
            get { return "Deutsche Bank Polska SA"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { " (Beta)" }; }
        }

        public override string[] FileNameExtensions
        {
            get { return new string[] { ".xml" }; }
        }

        /// <summary>
        /// Fixed identifier exposed through Id; every get wraps it in a new CIdentifier.
        /// </summary>
        private Guid formatGuid = new Guid("06C13573-1E73-4DA3-8428-B9AF651D2FAF");

        /// <summary>
        /// Written once per batch by ExportDocumentsToBankFile before any transfer element; the
        /// encoding declared here must stay in line with TargetEncoding set in the constructor.
        /// </summary>
        string xmlStart = "<?xml version='1.0' encoding='ISO-8859-2' ?>\r\n<PRZELEWY>\r\n";

        /// <summary>
        /// Written after the document loop, with no trailing line break.
        /// </summary>
        string xmlEnd = @"</PRZELEWY>";

        /// <summary>
        /// Seventeen placeholders, {0} to {16}. Every export method passes exactly seventeen values
        /// after this template, in slot order, and rach_obc receives the principal account number.
        /// </summary>
        string xmlTransfer = "  <PRZELEW>\r\n" +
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
        /// Formats with exactly two decimals and no group separator, using the comma set in the
        /// constructor. A minus sign, if present, counts toward the length.
        /// </summary>
        public override string GetAmount(BankTransferDocument bankTransferDocument)
        {
            string ammount = bankTransferDocument.Amount.ToString("0.00", NumberFormatInfo);
            // The limit covers the whole text. "123456789012,34" has 15 characters and passes;
            // "1234567890123,45" has 16 and throws, which the calling export records as an error
            // for that document.
            if (ammount.Length > 15)
                throw new ObjectValidationException("Zła długość kwoty", "Amount");
            return ammount;
        }

        /// <summary>
        /// Validates and writes one ordinary transfer. Any failure is caught and returned in the
        /// result, so nothing is written for a failed document and the batch goes on with the next
        /// one.
        /// </summary>
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            CResult result = new CResult("Eksport przelewów zwykłych BOŚ do pliku XML");
            try
            {
                string amount = GetAmount(document);
                string principalAccountNo = FBankingInfos.RemoveIBANCountryCode(document.Principal.Account);
                string recipientAccountNo = FBankingInfos.RemoveIBANCountryCode(document.Recipient.Account);

                // Accepts 0 to 50 word characters, so an empty string passes but null does not.
                // "FV_12" is accepted; "FV/12" is rejected because of the slash.
                if (document.ReferenceNumber == null || !new Regex("(^[\\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }

                // Splits on the first character of LineSeparator, and the four name slots read
                // indexes 0 to 3. A text with fewer parts throws IndexOutOfRangeException when the
                // template is filled, and the catch records it for this document.
                string[] address = this.GetSubjectNameAddress(document.Recipient).Split(LineSeparator[0]);

                //tytuł przelewu jest ograniczony do 35 znaków, w przypadku umieszczenia jako przelew zwykły do 140
                string[] title = PrepareTitle(document, 4, 35, true).Split(LineSeparator[0]);

                string[] additionalInfo = AdditionalInfo(document, 35, 4);

                //{0} DATA -	Data realizacji przelewu w formacie RRRRMMDD
                //{1} rach_obc -	Niepotrzebne, pole zostanie zignorowane – konieczne jest pozostawienie zanaczników '<' i '>' w celu zachowania formatu pliku
                //{2} RACHUNEK -	Numer rachunku bankowego kontrahenta
                //{3} NAZWA1 -	Nazwa kontrahenta 1 (v. 4.1 patrz pkt 4.4)
                //{4} NAZWA2 -	Nazwa kontrahenta 2
                //{5} NAZWA3 -	Nazwa kontrahenta 3
                //{6} NAZWA4 -	Nazwa kontrahenta 4
                //{7} KWOTA -	Kwota przelewu
                //{8} TRESC1 -	Wiersz 1 tytułu przelewu (v. 4.1 patrz pkt 4.4)
                //{9} TRESC2 -	Wiersz 2 tytułu przelewu
                //{10} TRESC3 -	Wiersz 3 tytułu przelewu
                //{11} TRESC4 -	Wiersz 4 tytułu przelewu
                //{12} REFERENCJE -	Referencje (v. 4.1 patrz pkt 4.8)
                //{13} NAZWA_NAD1 -	Nazwa nadawcy 1 (sposób wypełnienia - jak w NAZWA1)
                //{14} NAZWA_NAD2 -	Nazwa nadawcy 2
                //{15} NAZWA_NAD3 -	Nazwa nadawcy 3
                //{16} NAZWA_NAD4 -	Nazwa nadawcy 4
                string state = FormatXml(
                    xmlTransfer, document.RealizationDate.ToString("yyyyMMdd"),
                    principalAccountNo,
                    recipientAccountNo,
                    address[0],
                    address[1],
                    address[2],
                    address[3],
                    amount,
                    title[0],
                    title[1],
                    title[2],
                    title[3],
                    document.ReferenceNumber,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty
                    );

                // Reached only after every value is built, so a validation error never leaves a
                // half-written PRZELEW element. Flushing after each element pushes it to the
                // stream at once.
                TextWriter.Write(state);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                // The exception becomes an entry in the result instead of propagating, which lets
                // ExportDocumentsToBankFile continue with the remaining documents.
                result.Add(ex);
            }
            return result;
        }

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            CResult result = new CResult("Eksport przelewów US - BOŚ do pliku XML");
            // The comparison is case-insensitive through ToUpper, so "pozost." also sets the
            // period to "0". This change, and the stripping below, are made on the caller's
            // document and stay even if the export then fails.
            if (document.FormSymbol != null && document.FormSymbol.ToUpper().Equals("POZOST."))
            {
                document.PeriodType.PeriodValue = "0";
            }
            // Removes each listed punctuation character, so "PIT(5)/a" becomes "PIT5a".
            if (document.ObligationIdentification != null)
                document.ObligationIdentification = Regex.Replace(document.ObligationIdentification, @"[`@#$%^&*()_+={}\[\]""'<>~/!\\?]", "");

            try
            {
                string amount = GetAmount(document);
                string principalAccountNo = FBankingInfos.RemoveIBANCountryCode(document.Principal.Account);
                string recipientAccountNo = FBankingInfos.RemoveIBANCountryCode(document.Recipient.Account);
                // The recipient number is checked after RemoveIBANCountryCode. On failure only the
                // first reported error message is added to the thrown text.
                IResult accountValidationResult=FBankingInfos.ValidateAccountIsNRB(recipientAccountNo);
                if(accountValidationResult.Error)
                {
                    throw new ObjectValidationException(String.Format("Numer rachunku zleceniobiorcy jest niepoprawny.\n{0}", accountValidationResult.GetErrors(true)[0].Message), "PrincipalAccount");
                }

                if (document.ReferenceNumber == null || !new Regex("(^[\\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }

                string[] address = this.GetSubjectNameAddress(document.Recipient).Split(LineSeparator[0]);

                // Four rows: identifier, period and form symbol, and the obligation identifier
                // split across the last two rows; they fill TRESC1 to TRESC4.
                string[] usInfo = this.WriteUsInfoXML(document);

                // In US and ZUS transfers these rows fill NAZWA_NAD1 to NAZWA_NAD4, while the
                // ordinary export passes empty strings there.
                string[] additionalInfo = AdditionalInfo(document, 35, 4);

                //{0} DATA -	Data realizacji przelewu w formacie RRRRMMDD
                //{1} rach_obc -	Niepotrzebne, pole zostanie zignorowane – konieczne jest pozostawienie zanaczników '<' i '>' w celu zachowania formatu pliku
                //{2} RACHUNEK -	Numer rachunku bankowego kontrahenta
                //{3} NAZWA1 -	Nazwa kontrahenta 1 (v. 4.1 patrz pkt 4.4)
                //{4} NAZWA2 -	Nazwa kontrahenta 2
                //{5} NAZWA3 -	Nazwa kontrahenta 3
                //{6} NAZWA4 -	Nazwa kontrahenta 4
                //{7} KWOTA -	Kwota przelewu
                //{8} TRESC1 -	Wiersz 1 tytułu przelewu (v. 4.1 patrz pkt 4.4)
                //{9} TRESC2 -	Wiersz 2 tytułu przelewu
                //{10} TRESC3 -	Wiersz 3 tytułu przelewu
                //{11} TRESC4 -	Wiersz 4 tytułu przelewu
                //{12} REFERENCJE -	Referencje (v. 4.1 patrz pkt 4.8)
                //{13} NAZWA_NAD1 -	Nazwa nadawcy 1 (sposób wypełnienia - jak w NAZWA1)
                //{14} NAZWA_NAD2 -	Nazwa nadawcy 2
                //{15} NAZWA_NAD3 -	Nazwa nadawcy 3
                //{16} NAZWA_NAD4 -	Nazwa nadawcy 4
                string state = FormatXml(
                    xmlTransfer, document.RealizationDate.ToString("yyyyMMdd"),
                    principalAccountNo,
                    recipientAccountNo,
                    address[0],
                    address[1],
                    address[2],
                    address[3],
                    amount,
                    usInfo[0],
                    usInfo[1],
                    usInfo[2],
                    usInfo[3],
                    document.ReferenceNumber,
                    additionalInfo[0],
                    additionalInfo[1],
                    additionalInfo[2],
                    additionalInfo[3]
                    );


                TextWriter.Write(state);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            CResult result = new CResult("Eksport przelewów ZUS - BOŚ do pliku XML");
            try
            {
                string amount = GetAmount(document);
                // Checked before any account work. A null or empty second identifier rejects the
                // document even when the other fields are valid.
                if (String.IsNullOrEmpty(document.PayerIdentifier))
                {
                    throw new ObjectValidationException("Drugi identyfikator musi być wypełniony", "PayerIdentifier");
                }

                string principalAccountNo = FBankingInfos.RemoveIBANCountryCode(document.Principal.Account);
                string recipientAccountNo = FBankingInfos.RemoveIBANCountryCode(document.Recipient.Account);
                IResult accountValidationResult=FBankingInfos.ValidateAccountIsNRB(recipientAccountNo);
                if(accountValidationResult.Error)
                {
                    throw new ObjectValidationException(String.Format("Numer rachunku zleceniobiorcy jest niepoprawny.\n{0}", accountValidationResult.GetErrors(true)[0].Message), "PrincipalAccount");
                }

                if (document.ReferenceNumber == null || !new Regex("(^[\\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }

                string[] address = this.GetSubjectNameAddress(document.Recipient).Split(LineSeparator[0]);

                // Rows from WriteZusInfoXML fill TRESC1 to TRESC4, so its own validation errors
                // also end up in this method's catch.
                string[] zusInfo = this.WriteZusInfoXML(document);

                string[] additionalInfo = AdditionalInfo(document, 35, 4);

                //{0} DATA -	Data realizacji przelewu w formacie RRRRMMDD
                //{1} rach_obc -	Niepotrzebne, pole zostanie zignorowane – konieczne jest pozostawienie zanaczników '<' i '>' w celu zachowania formatu pliku
                //{2} RACHUNEK -	Numer rachunku bankowego kontrahenta
                //{3} NAZWA1 -	Nazwa kontrahenta 1 (v. 4.1 patrz pkt 4.4)
                //{4} NAZWA2 -	Nazwa kontrahenta 2
                //{5} NAZWA3 -	Nazwa kontrahenta 3
                //{6} NAZWA4 -	Nazwa kontrahenta 4
                //{7} KWOTA -	Kwota przelewu
                //{8} TRESC1 -	Wiersz 1 tytułu przelewu (v. 4.1 patrz pkt 4.4)
                //{9} TRESC2 -	Wiersz 2 tytułu przelewu
                //{10} TRESC3 -	Wiersz 3 tytułu przelewu
                //{11} TRESC4 -	Wiersz 4 tytułu przelewu
                //{12} REFERENCJE -	Referencje (v. 4.1 patrz pkt 4.8)
                //{13} NAZWA_NAD1 -	Nazwa nadawcy 1 (sposób wypełnienia - jak w NAZWA1)
                //{14} NAZWA_NAD2 -	Nazwa nadawcy 2
                //{15} NAZWA_NAD3 -	Nazwa nadawcy 3
                //{16} NAZWA_NAD4 -	Nazwa nadawcy 4
                string state = FormatXml(
                    xmlTransfer,
                    document.RealizationDate.ToString("yyyyMMdd"),
                    principalAccountNo,
                    recipientAccountNo,
                    address[0],
                    address[1],
                    address[2],
                    address[3],
                    amount,
                    zusInfo[0],
                    zusInfo[1],
                    zusInfo[2],
                    zusInfo[3],
                    document.ReferenceNumber,
                    additionalInfo[0],
                    additionalInfo[1],
                    additionalInfo[2],
                    additionalInfo[3]
                    );


                TextWriter.Write(state);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        public override IResult ExportDocumentsToBankFile(ICollection<BankTransferDocument> documents,
            IBankAccount principalBankAccount, Stream stream)
        {
            CResult result = new CResult("Eksport dokumentów przelewów do strumienia");
            try
            {
                // Must be set before the header is written. It is cleared in finally, so the
                // instance keeps no reference to the caller's stream after the call.
                Stream = stream;
                TextWriter.Write(xmlStart);
                TextWriter.Flush();

                // Documents of any other type match no branch and are skipped without an entry in
                // the result.
                foreach (BankTransferDocument document in documents)
                {
                    if (document is BankTransferPlainDocument)
                        result.Check(ExportBankTransferPlainDocument(document as BankTransferPlainDocument));
                    else if (document is BankTransferUsDocument)
                        result.Check(ExportBankTransferUsDocument(document as BankTransferUsDocument));
                    else if (document is BankTransferZusDocument)
                        result.Check(ExportBankTransferZusDocument(document as BankTransferZusDocument));
                }
                // Reached even when documents failed, because each export method catches its own
                // exceptions; the file is closed unless a write itself throws.
                TextWriter.Write(xmlEnd);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                // Only exceptions from header, footer or loop code outside the per-document
                // exports arrive here.
                result.Add(ex);
            }
            finally
            {
                Stream = null;
            }

            return result;
        }

        /// <summary>
        /// Builds four rows for a ZUS transfer. Row 1 holds /NIP/ and the NIP. Row 2 holds /TI/,
        /// the identifier type and the identifier, with nothing between them. Row 3 joins /TWP/,
        /// /DKL/, /NRD/ and /DUT/. Row 4 holds the decision number.
        /// </summary>
        public string[] WriteZusInfoXML(BankTransferZusDocument bankTransferZusDocument)
        {
            ValidateZUSPayerIdentifier(bankTransferZusDocument);
            StringBuilder result = new StringBuilder();

            result.Append("/NIP/" + bankTransferZusDocument.PayerNIPIdentifier); result.Append(this.LineSeparator);
            result.Append("/TI/" + bankTransferZusDocument.PayerIdentifierType.ToString()); result.Append(bankTransferZusDocument.PayerIdentifier);
            result.Append(this.LineSeparator);
            result.Append("/TWP/" + bankTransferZusDocument.PaymentType.ToString());
            result.Append("/DKL/" + bankTransferZusDocument.Period);
            result.Append("/NRD/" + bankTransferZusDocument.DeclarationNumber + "/DUT/"); result.Append(this.LineSeparator);
            // Runs only after the first three rows are built; an exception from it leaves this
            // method and is recorded by ExportBankTransferZusDocument.
            Export_Delimited_Base.ValidateZUSDecisionNumber(bankTransferZusDocument);
            result.Append(bankTransferZusDocument.DecisionNumber);

            // Splitting on '|' gives separate rows only where LineSeparator contains that
            // character.
            return result.ToString().Split('|');
        }

        /// <summary>
        /// Cuts the cleaned additional information into additionalInfoRowsCount rows of 35
        /// characters; any text past rows times 35, which is 140 for the four rows used here, is
        /// dropped.
        /// </summary>
        private string[] AdditionalInfo(BankTransferDocument bankTransferDocument, int referenceNumberLength, int additionalInfoRowsCount)
        {
            StringBuilder result = new StringBuilder();

            string additionalInfo = GetValidChars(bankTransferDocument.AdditionalInfo);
            // Treats null after GetValidChars as empty, which yields rows that are all empty.
            if (additionalInfo == null)
                additionalInfo = String.Empty;

            for (int index = 0; index < additionalInfoRowsCount; index++)
            {
                // A separator goes before every row after the first, even an empty one, so the
                // text always has additionalInfoRowsCount minus one separators and the callers'
                // indexes 0 to 3 exist.
                if (index > 0)
                    result.Append(this.LineSeparator);
                // For 50 characters: row 1 takes 35, row 2 takes the last 15 and empties the text,
                // and rows 3 and 4 stay empty. The Length > 0 test in the first branch changes
                // nothing, because length 35 or more is already positive.
                if (additionalInfo.Length > 0 && additionalInfo.Length >= 35)
                {
                    result.Append(additionalInfo.Substring(0, 35));
                    additionalInfo = additionalInfo.Substring(35);
                }
                else if (additionalInfo.Length > 0 && additionalInfo.Length < 35)
                {
                    result.Append(additionalInfo.Substring(0, additionalInfo.Length));
                    additionalInfo = String.Empty;
                }
            }

            return result.ToString().Split('|');
        }

        /// <summary>
        /// Builds four rows for a US transfer. Row 1 holds /TI/, the identifier type and the
        /// identifier. Row 2 holds /OKR/ with the period and /SFP/ with the form symbol. Rows 3 and
        /// 4 hold /TXT/ with the obligation identifier.
        /// </summary>
        private string[] WriteUsInfoXML(BankTransferUsDocument bankTransferUsDocument)
        {
            StringBuilder result = new StringBuilder();

            result.Append("/TI/");
            result.Append(bankTransferUsDocument.PrincipalIdentifierType.ToString());
            result.Append(bankTransferUsDocument.PrincipalIdentifier);
            result.Append(this.LineSeparator);
            result.Append("/OKR/");
            result.Append(bankTransferUsDocument.PeriodType.PeriodValue);
            result.Append("/SFP/");
            if (bankTransferUsDocument.FormSymbol != null)
            {
                string strForm = bankTransferUsDocument.FormSymbol.ToUpper();
                // Keeps only letters, digits and dots after upper-casing, so "vat-7" becomes
                // "VAT7".
                if (this.FormSymbolRemoveDash)
                    result.Append(Regex.Replace(strForm, @"[^0-9a-zA-Z.]", ""));
                else
                    result.Append(strForm);
            }
            result.Append(this.LineSeparator);

            // With the prefix forced, /TXT/ is written even for an empty identifier, and the inner
            // check below then skips adding it a second time.
            if (ForceObligationIdentificationPrefix)
            {
                result.Append("/TXT/");
            }
            if (!String.IsNullOrEmpty(bankTransferUsDocument.ObligationIdentification))
            {
                if (!ForceObligationIdentificationPrefix)
                {
                    result.Append("/TXT/");
                }
                string obligationIdentification = bankTransferUsDocument.ObligationIdentification;
                // Truncates to MaxObligationIdentificationLength before the 30-character split, so
                // that limit caps the total across rows 3 and 4.
                if (obligationIdentification.Length > this.MaxObligationIdentificationLength)
                {
                    obligationIdentification = obligationIdentification.Substring(0, this.MaxObligationIdentificationLength);
                }

                // A 40-character identifier puts 30 characters on row 3 and 10 on row 4, with "//"
                // in front of them only when AddDoubleSlashUS is true. One of 30 or fewer stays on
                // row 3, and the separator that follows leaves row 4 empty.
                if (obligationIdentification.Length > 30)
                {
                    result.Append(obligationIdentification.Substring(0, 30));
                    result.Append(this.LineSeparator);
                    if (AddDoubleSlashUS)
                        result.Append("//");
                    result.Append(obligationIdentification.Substring(30));
                }
                else
                {
                    result.Append(obligationIdentification);
                    result.Append(this.LineSeparator);
                }
            }
            else
            {
                // A lone separator keeps the row count at four when there is no identifier, so row
                // 3 holds only the forced /TXT/ and row 4 is empty.
                result.Append(this.LineSeparator);
            }

            return result.ToString().Split('|');
        }

        /// <summary>
        /// Each get returns a new CIdentifier built on formatGuid; assigned values are ignored.
        /// </summary>
        public virtual IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

    }
}
