/*
 * Reads MT940/MT942 bank statements from UTF-8 files (code page 65001) into BankStatementDocument
 * objects. ReadStatementDocument drives the base class's header, operation and footer readers in a
 * loop. It uses PeekReference to look at the next ':20' field, so consecutive statement parts with
 * the same reference are merged into one document. The operation readers parse the ':61' line into
 * date, sign, amount, SWIFT code and references, and take the title and contractor data from ':86'
 * subfields. The balance readers blank any balance field holding only the tag, the mark and PLN.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;
using System.Linq;

using PrilaDex.DocumentsSystem.Definitions;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class Import_MT940_942_BZ_WBK : Import_MT940_MT942_Base, IBankStatementFileFormat
    {
        #region Overrides of ReceiveStatementsFileFormatBase

        public virtual string FormatName
        {
            get { return "BZ WBK" + " - MT940"; }
        }

        public virtual string BankName
        {
            get { return "Bank Zachodni WBK SA"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { String.Empty }; }
        }

        public virtual IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        public override string[] FileNameExtensions
        {
            get { return new string[] { ".mt940x" }; }
        }

        public override Encoding SourceEncoding
        {
            get { return Encoding.GetEncoding(65001); }
        }

        /// <summary>
        /// After the base read the value is trimmed. A ':60M:' or ':60F:' field holding only the C
        /// or D mark and PLN, with nothing after it, becomes an empty string.
        /// </summary>
        public override void ReadStatementOpenBalanceField(bool required, out string readValue)
        {
            base.ReadStatementOpenBalanceField(required, out readValue);

            if (!string.IsNullOrWhiteSpace(readValue))
                readValue = readValue.Trim();

            if (readValue == ":60M:CPLN" || readValue == ":60M:DPLN" || readValue == ":60F:CPLN" || readValue == ":60F:DPLN")
                readValue = string.Empty;
        }

        /// <summary>
        /// The same rule applies to closing balances: ':62M:' or ':62F:' with only the mark and PLN
        /// becomes empty.
        /// </summary>
        public override void ReadCloseBalanceField(bool required, out string readValue)
        {
            base.ReadCloseBalanceField(required, out readValue);

            if (!string.IsNullOrWhiteSpace(readValue))
                readValue = readValue.Trim();

            if (readValue == ":62M:CPLN" || readValue == ":62M:DPLN" || readValue == ":62F:CPLN" || readValue == ":62F:DPLN")
                readValue = string.Empty;
        }

        /// <summary>
        /// Searches up to 150 characters ahead for ':20' and reads past the text before it. If the
        /// reader then starts with ':20', it returns that field's text through Peek, leaving the
        /// field itself for the header reader. Otherwise the result is empty.
        /// </summary>
        public override void PeekReference(out string readValue)
        {
            readValue = string.Empty;

            int peekSize = 150;
            int inStreamIndex = 0;

            string str = TextReader.Peek(peekSize);
            string openTag = @":";
            string docEndTag = @"20";
            inStreamIndex = str.IndexOf(openTag + docEndTag);
            TextReader.Read(inStreamIndex);

            if (TextReader.Peek(10).StartsWith(openTag + docEndTag))
            {
                inStreamIndex = FindFieldEndIndex(openTag, docEndTag);
                readValue = TextReader.Peek(inStreamIndex);
            }
        }

        /// <summary>
        /// This is the same ':20' tag that PeekReference searches for.
        /// </summary>
        public override string DocumentEndTag
        {
            get { return ":" + "20"; }
        }

        /// <summary>
        /// Parses the ':61' content after its four-character tag: six date characters YYMMDD, the
        /// sign read from index 6, the amount up to two digits past its comma, then a
        /// three-character SWIFT code after one more character. References and additional info
        /// follow. Example: "240315D123,45N073NONREF//REF1  INFO" with ptr left at 7 gives amount
        /// "123,45" and SWIFT "073". Then ptr moves to 17, the client reference is "NONREF", ptr
        /// skips "//" to 25, the bank reference is "REF1" and the additional info is "INFO".
        /// </summary>
        public override void ReadStatementOperationStart(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            // MT940: TAG 61
            string openTag = ":";                                 // MT940
            string fieldId = "61";                                // MT940
            int readValueStart = 4;                               // filed 61 content start position.

            readValue = String.Empty;

            ReadField(required, fieldId, openTag, out readValue);

            if (String.IsNullOrEmpty(readValue))
                return;

            string fieldValue = RemoveNewLineAndEOFChars(readValue.Substring(readValueStart)).Trim();

            int ptr = 0;
            string accountingDate = fieldValue.Substring(0, 6);
            string amount = String.Empty;
            string additionalInfo = String.Empty;
            string operationCodeSWIFT = String.Empty;
            string bankReference = String.Empty;
            string clientReference = String.Empty;  //W tym systemie wpisujemy tu numer tytułu płatności.

            // sign D/DR/C/CR
            bankOperation.OperationSign = ReadOperationSign(fieldValue, 6, out ptr);

            // amount
            int len = fieldValue.IndexOf(',', ptr) - ptr + 3;

            amount = fieldValue.Substring(ptr, len);

            // SWIFT
            operationCodeSWIFT = fieldValue.Substring(ptr + len + 1, 3);

            // fixed text 'NONREF' or 'NONREF//'
            ptr = fieldValue.IndexOf(@"N", ptr) + 4;

            // find first occurence of '/' character
            int backSlashPosition = fieldValue.IndexOf(@"/", ptr);

            // Without a '/' after ptr, the client reference stays empty and ptr is not moved.
            if (backSlashPosition > 0)
            {
                clientReference = fieldValue.Substring(ptr, backSlashPosition - ptr);
                ptr = backSlashPosition + 2;
            }

            // The bank reference ends at the first double space, or at the first single space when
            // there is no double space.
            backSlashPosition = fieldValue.IndexOf(@"  ", ptr);   // start of additional data

            if (backSlashPosition < 0)
                backSlashPosition = fieldValue.IndexOf(@" ", ptr);

            if (backSlashPosition > 0)
                bankReference = fieldValue.Substring(ptr, backSlashPosition - ptr);

            // When no space is found the position is -1, so ptr becomes -1, the bank reference
            // stays empty and the ptr > 0 test skips additional info.
            len = backSlashPosition - ptr;
            ptr += len;

            if (ptr > 0)
                additionalInfo = fieldValue.Substring(ptr).Trim();

            // The two-digit year is prefixed with "20", so "240315" gives 15 March 2024. The same
            // date is used as both the currency date and the accounting date.
            bankOperation.CurrencyDate = new DateTime(Int32.Parse(@"20" + accountingDate.Substring(0, 2)), Int32.Parse(accountingDate.Substring(2, 2)), Int32.Parse(accountingDate.Substring(4, 2)));
            bankOperation.AccountingDate = bankOperation.CurrencyDate;
            bankOperation.AdditionalInfo = additionalInfo;
            bankOperation.Amount = ParseAmount(bankOperation.OperationSign, amount);
            bankOperation.BankReference = bankReference;
            bankOperation.ClientReference = clientReference;
            bankOperation.OperationCodeSWIFT = operationCodeSWIFT;
        }

        /// <summary>
        /// Reads ':86' through the base, skips its four-character tag and splits the rest into
        /// numbered subfields. Subfield 20 becomes the title, 31 the contractor account and 32 the
        /// contractor name; all other subfields are ignored. Title and name are stripped of invalid
        /// XML characters and trimmed, while the account is copied unchanged.
        /// </summary>
        public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            int readValueStart = 4; //filed 86 content start position

            ReadOperationField86(required, bankOperation, out readValue);

            if (String.IsNullOrEmpty(readValue))
                return;

            // The separator is chosen from the raw value before the tag is cut off and the text is
            // split.
            SelectSubFieldsSeparator(readValue);
            string fieldValue = RemoveNewLineAndEOFChars(readValue.Substring(readValueStart)).Trim();

            SortedList<int, string> groupSortedList;
            SplitField86ValueToSubFields(fieldValue, out groupSortedList);

            foreach (KeyValuePair<int, string> kvp in groupSortedList)
            {
                switch (kvp.Key)
                {
                    case 20:    //tytuł operacji
                        bankOperation.Title = kvp.Value.RemoveInvalidXmlChars().Trim();
                        break;
                    case 31:    //rachunek odbiorcy
                        bankOperation.ContractorAccount = kvp.Value;
                        break;
                    case 32:    //nazwa odbiorcy
                        bankOperation.ContractorName = kvp.Value.RemoveInvalidXmlChars().Trim();
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the first statement into document, then keeps reading parts while the next ':20'
        /// reference equals the previous one, appending their operations. A different reference, or
        /// an empty one after the first pass, assigns the collected operations and ends the loop.
        /// On an exception the error goes into the result and BankOperations is not assigned.
        /// </summary>
        public override IResult ReadStatementDocument(out BankStatementDocument document)
        {
            CResult result = new CResult(@"ReadStatementDocument");
            
            document = new BankStatementDocument();

            try
            {
                string bankReference = string.Empty;
                string oldBankReference = string.Empty;
                ICollection<BankOperationDocument> operations;

                int operationDayOrder = 0;
                DateTime currentAccountingDate = DateTime.MinValue;

                List<BankOperationDocument> allOperations = new List<BankOperationDocument>();
                List<BankOperationDocument> readedOperations = new List<BankOperationDocument>();

                while (true)
                {
                    readedOperations.Clear();
                    
                    PeekReference(out bankReference);
                    if (bankReference.Equals(oldBankReference))
                    {
                        // A continuation part's header goes into a throwaway document so the first
                        // header stays. Its operations are read with the first header's account
                        // number and renumbered, and its footer is read into the main document.
                        BankStatementDocument additionalHeaderDocument = new BankStatementDocument();

                        ReadStatementHeader(additionalHeaderDocument);
                        ReadStatementOperations(document.Header.AccountNumber, out operations);
                        readedOperations.AddRange(operations);

                        // Day order continues from the last operation read: the same or an earlier
                        // accounting date increments it, and a later date restarts it at 1.
                        foreach (BankOperationDocument bankOperation in readedOperations)
                        {
                            bankOperation.DayOrder = GetDayOrderNumber(currentAccountingDate, bankOperation.AccountingDate, operationDayOrder);
                            currentAccountingDate = bankOperation.AccountingDate;
                            operationDayOrder = bankOperation.DayOrder;
                        }

                        allOperations.AddRange(readedOperations);
                        ReadStatementFooter(document);
                        continue;
                    }
                    else if (string.IsNullOrEmpty(oldBankReference))
                    {
                        ReadStatementHeader(document);
                        ReadStatementOperations(document.Header.AccountNumber, out operations);
                        allOperations.AddRange(operations);
                        ReadStatementFooter(document);

                        // The first part's operations keep the DayOrder the base reader gave them.
                        // Only the last one's order and date are kept as the starting point for
                        // continuation parts.
                        if (allOperations.Count > 0)
                        {
                            operationDayOrder = allOperations[allOperations.Count - 1].DayOrder; //order number from last statement operation
                            currentAccountingDate = allOperations[allOperations.Count - 1].AccountingDate;  //date of last read statement operation
                        }
                    }
                    else
                    {
                        document.BankOperations = allOperations;
                        break;
                    }

                    // Continuation parts skip this with continue, which changes nothing because
                    // their reference already equals oldBankReference.
                    oldBankReference = bankReference;
                }
            }
            catch (Exception e)
            {
                result.Add(e);
            }

            return result;
        }

        #endregion Overrides of ReceiveStatementsFileFormatBase

        /// <summary>
        /// With current day 15 March and order 3, another operation on 15 March gets 4, one on 16
        /// March gets 1, and one on 14 March also gets 4, since only a later date resets the
        /// counter.
        /// </summary>
        int GetDayOrderNumber(DateTime currentDay, DateTime operationAccountingDate, int dayOrder)
        {
            if (operationAccountingDate > currentDay)
            {
                return 1;
            }

            return ++dayOrder;
        }

        private Guid formatGuid = new Guid("{796C820B-BEEE-45b7-854F-FD3E4E7A7785}");
    }
}
