/*
 * Reads MT940/MT942 bank statements for one bank on top of the shared MT940/MT942 reader. The
 * header is read as a fixed sequence of fields ending with the opening balance. Each operation's
 * field 86 is split into numbered subfields. These fill the operation's GVC code, code name,
 * title, contractor name, address and account, and transaction reference. Intraday documents get
 * their operation list from the shared operation reader.
 */
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;
using System;
using System.Collections.Generic;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class Import_MT940_MT942_BPH : Import_MT940_MT942_Base, IBankStatementFileFormat
    {
        private Guid formatGuid = new Guid("{8C027807-23B7-4a0e-AA2E-E113DED6B6D9}");

        #region IBankFileFormat Members

        public IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set
            {
            }
        }

        public virtual string FormatName
        {
            get
            {
                return "BPH - MT940";
            }
        }

        public string BankName
        {
            get
            {
                return "Bank BPH SA";
            }
        }

        public override string[] BankSystemComplements
            => new[] { string.Empty };

        /// <summary>
        /// Fields are read in this fixed order, and those read with required false may be absent.
        /// Values from the ReadField calls land only in value and are not kept here.
        /// </summary>
        public override void ReadStatementHeader(BankStatementDocument document)
        {
            string value = string.Empty;
            ReadReferenceField(true, out value); // field 20
            ReadStatementAccountNumber(true, document, out value); // field 25
            ReadField(false, "NS", ":", out value); // field 28/1 - Numer wyciągu
            ReadStatementNumber(false, document, out value); // field 28/2 - Pozycja (opcjonalnie)
            ReadField(false, "NS", ":", out value); // 60/F
            ReadField(false, "NS", ":", out value); // 62/F
            ReadStatementOpenBalance(true, document, out value); // field 60/M
        }

        public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            // The first 4 characters of the raw field are skipped before parsing.
            int nextFieldBlockStartIndex = 4; // 86

            ReadOperationField86(required, bankOperation, out readValue);

            if (string.IsNullOrEmpty(readValue)) return;


            // The subfield separator is chosen from the raw value before any splitting.
            SelectSubFieldsSeparator(readValue);

            string value = RemoveNewLineAndEOFChars(readValue.Substring(nextFieldBlockStartIndex)).Trim();

            {   //  <GVC: operation type code field - numeric, max. 3 chars>

                // Up to the first 3 characters are parsed as the GVC code, so "020..." gives 20.
                // The code is set only when none is already positive and those characters parse as
                // an integer.
                int operGVC;
                int charsCount = value.Length;
                int charsToTakeAsMax = 3;
                if (charsCount > charsToTakeAsMax) charsCount = charsToTakeAsMax;
                String field86opcode = value.Substring(0, charsCount);


                if (bankOperation.OperationCodeGVC <= 0 && int.TryParse(field86opcode, out operGVC))
                {
                    bankOperation.OperationCodeGVC = operGVC;
                }

            }

            // Subfields come back keyed by number in a SortedList, so pieces are concatenated in
            // ascending key order, with 20 before 26 and 29 before 60.
            SortedList<int, string> subField;
            SplitField86ValueToSubFields(value, out subField);

            string subField27_28 = string.Empty, subField29 = string.Empty, subField20_26 = string.Empty;
            foreach (var item in subField)
            {
                switch (item.Key)
                {
                    case 0:
                        bankOperation.OperationCodeName = item.Value;
                        break;

                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                    case 25:
                    case 26:
                        subField20_26 = subField20_26 + item.Value;
                        break;

                    case 27:
                    case 28:
                        subField27_28 = subField27_28 + item.Value;
                        break;

                    case 29:
                        subField29 = subField29 + item.Value;
                        break;

                    case 30:
                        break;

                    case 38:
                        // An account value shorter than 10 characters is stored as empty.
                        bankOperation.ContractorAccount = item.Value.Length < 10 ? String.Empty : item.Value;
                        break;

                    case 60:
                        subField29 = subField29 + item.Value;
                        break;

                    case 63:
                        bankOperation.TransactionReference = item.Value;
                        break;
                    default:
                        break;
                }
            }

            // Address, name and title are assigned on every pass that reaches here, so earlier
            // values are overwritten with empty text when no matching subfield exists.
            bankOperation.ContractorAddress = subField29.RemoveInvalidXmlChars().Trim();
            bankOperation.ContractorName = subField27_28.RemoveInvalidXmlChars().Trim();
            bankOperation.Title = subField20_26.RemoveInvalidXmlChars().Trim();
        }



        public override void ReadIntraDayOperations(BankIntraDayDocument document)
        {
            if (document.BankOperations == null)
                document.BankOperations = new List<BankOperationDocument>();

            ICollection<BankOperationDocument> newOperations;
            ReadStatementOperations(document.AccountNumber, out newOperations);

            // This assignment replaces the list with a new one holding only the operations just
            // read, so earlier items in document.BankOperations are not kept.
            document.BankOperations = new List<BankOperationDocument>(newOperations);
        }

        #endregion IBankFileFormat Members
    }
}
