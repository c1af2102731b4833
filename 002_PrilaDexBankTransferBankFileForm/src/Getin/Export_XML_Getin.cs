/*
 * Writes a batch of bank transfers as one XML document in ISO-8859-2, with one przelew element for
 * each plain, tax (US) or social-insurance (ZUS) transfer. ExportDocumentsToBankFile assigns the
 * output stream and writes the opening declaration and root tag. It then sends each document, by
 * its runtime type, to the matching export method, and finally closes the root tag. Each export
 * method validates the amount, the principal's NRB account and the reference number, builds the
 * whole element from a template, and only then writes and flushes it. The tresc content of US and
 * ZUS transfers comes from WriteUsInfoXML and WriteZusInfoXML.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Globalization;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Getin
{
    /// <summary>
    /// Klasa obsługi formatu eksportu pliku wyjściowego przelewów
    /// </summary>
    public class Export_XML_Getin : Export_PLI_Base, IBankTransferFileFormat
    {
        /// <summary>
        /// Fixed identity of this export format; Id wraps it in a new CIdentifier on every read, so
        /// every instance reports the same id.
        /// </summary>
        private Guid formatGuid = new Guid("592d9df6-742c-4f96-858d-47e77a832ff0");

        #region XML_Tags

        /// <summary>
        /// Header written once per batch; its declared encoding must agree with the TargetEncoding
        /// set in the constructor. Lines end with CRLF, as in every template here.
        /// </summary>
        private string xmlStart = "<?xml version='1.0' encoding='ISO-8859-2' ?>\r\n<przelewy>\r\n";

        /// <summary>
        /// Closing root tag, written only when no exception escapes the document loop.
        /// </summary>
        private string xmlEnd = "</przelewy>";

        /// <summary>
        /// Plain-transfer element with six placeholders: {0} debited account, {1} recipient bank
        /// code, {2} recipient account, {3} name, {4} amount, {5} title.
        /// </summary>
        private string xmlTransfer = "  <przelew>\r\n    <rach_obc>{0}</rach_obc>\r\n    <bank>{1}</bank>\r\n    " +
                                     "<rachunek>{2}</rachunek>\r\n    <nazwa>{3}</nazwa>\r\n    <kwota>{4}</kwota>\r\n    " +
                                     "<tresc>{5}</tresc>\r\n  </przelew>\r\n";

        /// <summary>
        /// ZUS element: the six plain fields plus platnik1 to platnik4 in {6} to {9}, which
        /// ExportBankTransferZusDocument fills with the principal's four name and address lines.
        /// </summary>
        private string xmlTransferZUS = "  <przelew>\r\n    <rach_obc>{0}</rach_obc>\r\n    <bank>{1}</bank>\r\n    " +
                                        "<rachunek>{2}</rachunek>\r\n    <nazwa>{3}</nazwa>\r\n    <kwota>{4}</kwota>\r\n    " +
                                        "<tresc>{5}</tresc>\r\n    <platnik1>{6}</platnik1>\r\n    <platnik2>{7}</platnik2>\r\n    " +
                                        "<platnik3>{8}</platnik3>\r\n    <platnik4>{9}</platnik4>\r\n  </przelew>\r\n";

        /// <summary>
        /// Same text and placeholders as the ZUS template; ExportBankTransferUsDocument puts the
        /// tax content from WriteUsInfoXML in {5} and the principal's name and address lines in {6}
        /// to {9}.
        /// </summary>
        private string xmlTransferUS = "  <przelew>\r\n    <rach_obc>{0}</rach_obc>\r\n    <bank>{1}</bank>\r\n    " +
                                       "<rachunek>{2}</rachunek>\r\n    <nazwa>{3}</nazwa>\r\n    <kwota>{4}</kwota>\r\n    " +
                                       "<tresc>{5}</tresc>\r\n    <platnik1>{6}</platnik1>\r\n    <platnik2>{7}</platnik2>\r\n    " +
                                       "<platnik3>{8}</platnik3>\r\n    <platnik4>{9}</platnik4>\r\n  </przelew>\r\n";

        #endregion XML_Tags

        /// <summary>
        /// Configures the inherited export options that the methods below read.
        /// </summary>
        public Export_XML_Getin()
        {
            TargetEncoding = System.Text.Encoding.GetEncoding("iso-8859-2");
            TitleRequired = true;
            // With this false, WriteUsInfoXML adds no "//" before the second line of a long
            // obligation identification.
            AddDoubleSlashUS = false;
            // With this true, WriteUsInfoXML writes /TXT/ even when the obligation identification
            // is empty.
            ForceObligationIdentificationPrefix = true;
            ZUSPayerIdentifierRequired = true;
            // Changes the inherited NumberFormatInfo so that GetAmount writes a dot, e.g. 1234.50
            // rather than 1234,50.
            NumberFormatInfo.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Metoda umożliwia formatowanie kwoty przelewu zgodnie z wymaganiami bakni.
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        /// <returns></returns>
        public override string GetAmount(BankTransferDocument bankTransferDocument)
        {
            // Fixed two decimals with no group separators: 1234.5 becomes "1234.50" and 0 becomes
            // "0.00".
            String tmp = bankTransferDocument.Amount.ToString("0.00", NumberFormatInfo);
            // The limit counts every character, including the dot and any minus sign, so a
            // positive amount may have at most twelve integer digits.
            if (tmp.Length > 15)
            {
                throw new ObjectValidationException("Zła długość kwoty", "Amount");
            }
            return tmp;
        }

        /// <summary>
        /// Nazwy rozszerzeń
        /// </summary>
        public override string[] FileNameExtensions
        {
            get
            {
                // A new array is returned on each read, so a caller that changes it does not
                // change the format's extension list.
                return new string[] { ".xml" };
            }
        }

        /// <summary>
        /// Eksport przelewu zwykłego
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            // Errors from any step below are caught and added to this result instead of
            // propagating, so the batch loop goes on with the next document.
            CResult result = new CResult("Eksport przelewów zwykłych Getin do pliku XML");
            try
            {
                // Computed first, so an amount that is too long is reported before the account
                // checks run.
                string amount = GetAmount(document);
                IResult accountValidationResult = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.ValidateAccountIsNRB(Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Principal.Account));
                if (accountValidationResult.Error)
                {
                    // Only the first error of the account validation goes into the message;
                    // PrincipalAccount names the field at fault.
                    throw new ObjectValidationException("Numer rachunku zleceniobiorcy jest niepoprawny.\n" + accountValidationResult.GetErrors(true)[0].Message, "PrincipalAccount");
                }

                // Accepts 0 to 50 word characters (letters, digits, underscore). An empty string
                // passes, while null fails, as does any space, dash or slash: "FV_12" passes and
                // "FV/12" does not.
                if (document.ReferenceNumber == null || !new System.Text.RegularExpressions.Regex("(^[\\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }

                // The name and address are split on the first character of LineSeparator, and
                // parts 0 to 3 are read below. Fewer than four parts throws
                // IndexOutOfRangeException, which the catch records as this document's error.
                String[] subjectNameAddress = (GetSubjectNameAddress(document.Recipient)).Split(new char[] { LineSeparator[0] });
                // LineSeparator is removed so that the title lines go into tresc as one run of
                // text.
                String title = PrepareTitle(document, 4, 35, true).Replace(LineSeparator, string.Empty);
                string[] additionalInfo = AdditionalInfo(document, 35, 4);
                // The whole element is built before anything is written, so a failing argument
                // leaves the output untouched. The recipient's name parts are joined with spaces
                // and trimmed, so empty trailing parts leave no blanks at the end.
                string transferXml = FormatXml(xmlTransfer,
                                             Symfonia.Common.Subjects.BankingInfos.FBankingInfos.DecorateAccountNo(document.Principal.Account),
                                             WritePrincipalNRBNumberXML(document.Recipient),
                                             Symfonia.Common.Subjects.BankingInfos.FBankingInfos.DecorateAccountNo(document.Recipient.Account),
                                             (subjectNameAddress[0] + " " + subjectNameAddress[1] + " " + subjectNameAddress[2] + " " + subjectNameAddress[3]).Trim(),
                                             amount, //4
                                             title
                                             );
                // Flushed per transfer, so elements already written stay in the output even if a
                // later document fails.
                TextWriter.Write(transferXml);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                // Becomes this document's error entry; writing only starts once the element is
                // complete, so a validation failure leaves no partial przelew.
                result.Add(ex);
            }
            return result;
        }

        /// <summary>
        /// Zwraca tablicę opisów dodatkowych, przycinając informację dodatkową do kolejnych linii opisu
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        /// <param name="referenceNumberLength"></param>
        /// <param name="additionalInfoRowsCount"></param>
        /// <returns></returns>
        private String[] AdditionalInfo(BankTransferDocument bankTransferDocument, Int32 referenceNumberLength, Int32 additionalInfoRowsCount)
        {
            // Builds additionalInfoRowsCount rows of at most 35 characters, with LineSeparator
            // before each row.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // A null result from GetValidChars is treated as no additional info.
            String additionalInfo = GetValidChars(bankTransferDocument.AdditionalInfo);
            if (additionalInfo == null) { additionalInfo = String.Empty; }
            // Example with 80 characters and 4 rows: rows of 35, 35 and 10 characters, then a
            // separator alone for the fourth row. Text beyond rows times 35 characters is dropped.
            for (Int32 i = 0; i < additionalInfoRowsCount; i++)
            {
                // The separator is appended even for rows left empty, so there is one separator
                // per row.
                sb.Append(LineSeparator);
                if (additionalInfo.Length > 0 && additionalInfo.Length >= 35)
                {
                    sb.Append(additionalInfo.Substring(0, 35));
                    // The 35 consumed characters are removed, so the next row starts where this
                    // one ended.
                    additionalInfo = additionalInfo.Substring(35);
                }
                else if (additionalInfo.Length > 0 && additionalInfo.Length < 35)
                {
                    sb.Append(additionalInfo.Substring(0, additionalInfo.Length));
                    // Emptying the text makes the remaining iterations add only separators.
                    additionalInfo = String.Empty;
                }
            }
            // The split uses the '|' character, not LineSeparator.
            return sb.ToString().Split('|');
        }

        /// <summary>
        /// Eksport przelewu ZUS
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            // Same validation order as the plain export; only the element's content differs.
            CResult result = new CResult("Eksport przelewów ZUS - Getin do pliku XML");
            try
            {
                string amount = GetAmount(document);
                IResult accountValidationResult = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.ValidateAccountIsNRB(Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Principal.Account));
                if (accountValidationResult.Error)
                {
                    throw new ObjectValidationException("Numer rachunku zleceniobiorcy jest niepoprawny.\n" + accountValidationResult.GetErrors(true)[0].Message, "PrincipalAccount");
                }

                if (document.ReferenceNumber == null || !new System.Text.RegularExpressions.Regex("(^[\\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }

                // Here the principal's name and address, not the recipient's, fill platnik1 to
                // platnik4. As in the plain export, fewer than four parts throws and is recorded
                // as this document's error.
                String[] subjectNameAddress = (GetSubjectNameAddress(document.Principal)).Split(new char[] { LineSeparator[0] });
                // nazwa is the fixed text ZUS; WriteZusInfoXML may throw from its own validation,
                // which the catch below records.
                string transferXml = FormatXml(xmlTransferZUS,
                                             Symfonia.Common.Subjects.BankingInfos.FBankingInfos.DecorateAccountNo(document.Principal.Account),
                                             WritePrincipalNRBNumberXML(document.Recipient),
                                             Symfonia.Common.Subjects.BankingInfos.FBankingInfos.DecorateAccountNo(document.Recipient.Account),
                                             "ZUS",
                                             amount, //4
                                             WriteZusInfoXML(document),
                                             subjectNameAddress[0], //7
                                             subjectNameAddress[1],
                                             subjectNameAddress[2],
                                             subjectNameAddress[3]
                                             );
                TextWriter.Write(transferXml);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        /// <summary>
        /// Eksport przelewu US
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            // Same validation order as the plain and ZUS exports.
            CResult result = new CResult("Eksport przelewów US - Getin do pliku XML");
            try
            {
                string amount = GetAmount(document);
                IResult accountValidationResult = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.ValidateAccountIsNRB(Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(document.Principal.Account));
                if (accountValidationResult.Error)
                {
                    throw new ObjectValidationException("Numer rachunku zleceniobiorcy jest niepoprawny.\n" + accountValidationResult.GetErrors(true)[0].Message, "PrincipalAccount");
                }

                if (document.ReferenceNumber == null || !new System.Text.RegularExpressions.Regex("(^[\\w]{0," + 50 + "}$)").Match(document.ReferenceNumber).Success)
                {
                    throw new ObjectValidationException("Zły format numeru referencyjnego", "ReferenceNumber");
                }

                String[] subjectNameAddress = (GetSubjectNameAddress(document.Principal)).Split(new char[] { LineSeparator[0] });
                string[] additionalInfo = AdditionalInfo(document, 35, 4);

                // A null recipient name throws NullReferenceException on the length check, which
                // the catch records as this document's error.
                String recipientName = document.Recipient.Name;
                // Names over 70 characters are cut to their first 70 before the address is
                // appended; the address itself is not shortened.
                if (recipientName.Length > 70)
                {
                    recipientName = recipientName.Substring(0,70);
                }
                // nazwa joins the shortened name and the address with one space.
                string transferXml = FormatXml(xmlTransferUS,
                                             Symfonia.Common.Subjects.BankingInfos.FBankingInfos.DecorateAccountNo(document.Principal.Account),
                                             WritePrincipalNRBNumberXML(document.Recipient),
                                             Symfonia.Common.Subjects.BankingInfos.FBankingInfos.DecorateAccountNo(document.Recipient.Account),
                                             recipientName +" "+ document.Recipient.Address,
                                             amount, //4
                                             WriteUsInfoXML(document),
                                             subjectNameAddress[0], //7
                                             subjectNameAddress[1],
                                             subjectNameAddress[2],
                                             subjectNameAddress[3]
                                             );
                TextWriter.Write(transferXml);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        /// <summary>
        /// Metoda zwracająca sparsowany do rozliczeń NRB przelewu
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public string WritePrincipalNRBNumberXML(BankTransferDocument.Subject subject)
        {
            // The bank code is read from the account after RemoveIBANCountryCode.
            string account = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.RemoveIBANCountryCode(subject.Account);
            Symfonia.Common.Subjects.BankingInfos.FBankingInfos.ValidateAccountIsNRB(account);
            // Skips two characters and returns the next eight. For a 26-digit NRB these are the
            // two check digits and the eight-digit bank sort number, so "XX12345678" followed by
            // 16 digits gives "12345678".
            return account.SubstringSafe(2, 8);
        }

        /// <summary>
        /// Metoda tworzy tag tresc dla formatu US
        /// </summary>
        /// <param name="bankTransferUsDocument"></param>
        /// <returns></returns>
        private string WriteUsInfoXML(BankTransferUsDocument bankTransferUsDocument)
        {
            // Assembles /TI/ with identifier type and value, /OKR/ with the period, /SFP/ with the
            // form symbol, and then /TXT/ with the obligation identification, with LineSeparator
            // between groups.
            System.Text.StringBuilder fieldValue = new System.Text.StringBuilder();
            fieldValue.Append("/TI/");
            fieldValue.Append(bankTransferUsDocument.PrincipalIdentifierType.ToString());
            fieldValue.Append(bankTransferUsDocument.PrincipalIdentifier);
            fieldValue.Append(LineSeparator);
            fieldValue.Append("/OKR/");
            // The comparison is exact and case-sensitive and comes before ToUpper, so only a form
            // symbol written exactly as POZOST. gets period 0.
            if (string.Equals(bankTransferUsDocument.FormSymbol, "POZOST."))
            {
                fieldValue.Append("0");
            }
            else
            {
                fieldValue.Append(bankTransferUsDocument.PeriodType.PeriodValue);
            }
            fieldValue.Append("/SFP/");
            // A null form symbol leaves /SFP/ empty instead of throwing.
            if (bankTransferUsDocument.FormSymbol != null)
            {
                string formSymbol = bankTransferUsDocument.FormSymbol.ToUpper();
                if (FormSymbolRemoveDash)
                {
                    // Removes every character other than ASCII letters, digits and dots, so
                    // "vat-7" becomes "VAT7" after ToUpper.
                    fieldValue.Append(System.Text.RegularExpressions.Regex.Replace(formSymbol, "[^0-9a-zA-Z.]", ""));
                }
                else
                {
                    fieldValue.Append(formSymbol);
                }
            }
            fieldValue.Append(LineSeparator);
            // With the constructor setting this to true, /TXT/ is written here even without an
            // obligation identification, and the check inside the branch below never adds it a
            // second time.
            if (ForceObligationIdentificationPrefix)
            {
                fieldValue.Append("/TXT/");
            }

            if (!string.IsNullOrEmpty(bankTransferUsDocument.ObligationIdentification))
            {
                if (!this.ForceObligationIdentificationPrefix)
                {
                    fieldValue.Append("/TXT/");
                }
                string formObligationIdentification = bankTransferUsDocument.ObligationIdentification;
                // The identification is first cut to MaxObligationIdentificationLength; anything
                // past 30 characters then moves to a second line.
                if (formObligationIdentification.Length > this.MaxObligationIdentificationLength)
                {
                    formObligationIdentification = formObligationIdentification.Substring(0, this.MaxObligationIdentificationLength);
                }
                // Example: a 40-character identification gives its first 30 characters, a
                // separator and the last 10, with no "//" before the second part while
                // AddDoubleSlashUS is false.
                if (formObligationIdentification.Length > 30)
                {
                    fieldValue.Append(formObligationIdentification.Substring(0, 30));
                    fieldValue.Append(LineSeparator);
                    if (this.AddDoubleSlashUS)
                    {
                        fieldValue.Append("//");
                    }
                    fieldValue.Append(formObligationIdentification.Substring(30));
                }
                else
                {
                    fieldValue.Append(formObligationIdentification);
                    fieldValue.Append(LineSeparator);
                }
            }
            else
            {
                // Short and missing identifications both end the content with a separator, while a
                // split one ends with its second part.
                fieldValue.Append(LineSeparator);
            }

            // Every '|' character, whatever added it, is removed before the text goes into tresc.
            return fieldValue.ToString().Replace("|", "");
        }

        /// <summary>
        /// Metoda tworzy tag tresc dla formatu ZUS
        /// </summary>
        /// <param name="bankTransferZusDocument"></param>
        /// <returns></returns>
        public string WriteZusInfoXML(BankTransferZusDocument bankTransferZusDocument)
        {
            // Validates the payer identifier before building anything, so an invalid one throws
            // and the caller records it with no output.
            ValidateZUSPayerIdentifier(bankTransferZusDocument);
            System.Text.StringBuilder fieldValue = new System.Text.StringBuilder();
            // The tags follow one another with no separators: /NIP/, /TI/ with type and
            // identifier, /TWP/, /DKL/, /NRD/ and /DUT/.
            fieldValue.Append("/NIP/" + bankTransferZusDocument.PayerNIPIdentifier);
            fieldValue.Append("/TI/" + bankTransferZusDocument.PayerIdentifierType.ToString());
            fieldValue.Append(bankTransferZusDocument.PayerIdentifier);
            fieldValue.Append("/TWP/" + bankTransferZusDocument.PaymentType.ToString());
            fieldValue.Append("/DKL/" + bankTransferZusDocument.Period);
            fieldValue.Append("/NRD/" + bankTransferZusDocument.DeclarationNumber + "/DUT/");
            // The decision number is validated after the other tags are built but before it is
            // appended; if validation fails, no content is returned.
            Export_Delimited_Base.ValidateZUSDecisionNumber(bankTransferZusDocument);
            fieldValue.Append(bankTransferZusDocument.DecisionNumber);
            return fieldValue.ToString();
        }

        /// <summary>
        /// Eksport dokumentów przelewów do strumienia
        /// </summary>
        /// <param name="documents">Dokumenty przelewów</param>
        /// <param name="stream">Strumień wyjściowy</param>
        /// <returns>
        /// Struktura zawiera wynik walidacji oraz dodatkowe informację.
        /// </returns>
        public override IResult ExportDocumentsToBankFile(System.Collections.Generic.ICollection<BankTransferDocument> documents, IBankAccount principalBankAccount, System.IO.Stream stream)
        {
            // Each document's result is passed to result.Check; a failing document does not stop
            // the batch, because each export method catches its own exceptions.
            CResult result = new CResult("Eksport dokumentów przelewów do strumienia");
            try
            {
                // The stream is assigned before the header is written and set back to null in
                // finally, so the instance does not keep the caller's stream after the call,
                // whether it succeeds or fails.
                Stream = stream;
                TextWriter.Write(xmlStart);
                TextWriter.Flush();
                // Output follows the collection's enumeration order; documents of any other type
                // are skipped and get no entry in the result.
                foreach (var document in documents)
                {
                    if (document is BankTransferPlainDocument)
                    {
                        result.Check(ExportBankTransferPlainDocument(document as BankTransferPlainDocument));
                    }
                    else if (document is BankTransferUsDocument)
                    {
                        result.Check(ExportBankTransferUsDocument(document as BankTransferUsDocument));
                    }
                    else if (document is BankTransferZusDocument)
                    {
                        result.Check(ExportBankTransferZusDocument(document as BankTransferZusDocument));
                    }
                }
                TextWriter.Write(xmlEnd);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                // Reached only by exceptions outside the per-document methods, such as a failed
                // header write; in that case the closing tag is not written.
                result.Add(ex);
            }
            finally
            {
                Stream = null;
            }
            return result;
        }

        /// <summary>
        /// Nazwa formatu eksportu
        /// </summary>
        public override string FormatName
        {
            get { return "Getin - XML"; }
        }

        /// <summary>
        /// Nazwa banku
        /// </summary>
        public override string BankName
        {
            get { return "Getin Noble Bank SA"; }
        }

        /// <summary>
        /// Uzupełnienie nazwy systemu bankowego wpisywane po nazwie systemu będącej
        /// nazwą banku i oddzielonej myślnikiem. Domyślnie uzupełnienie jest puste.
        /// </summary>
        public override string[] BankSystemComplements
        {
            // A single empty complement, so the bank system name is the bank name alone.
            get { return new string[] { String.Empty }; }
        }
        /// <summary>
        /// Unikalny identyfikator
        /// </summary>
        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(this.formatGuid);
            }
            // Assignments are ignored, so the id cannot be changed.
            set { }
        }
    }
}
