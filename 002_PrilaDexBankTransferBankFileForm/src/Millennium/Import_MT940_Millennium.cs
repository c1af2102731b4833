/*
 * Reads Bank Millennium MT940 statements on top of a shared MT940/MT942 reader.
 * ReadStatementHeader calls the base field readers in the order the header fields occur.
 * ReadStatementOperationEnd decodes each operation's :86: text into numbered subfields and maps
 * them onto the operation document. ReadOperationClientReference prefers a "SAGE" token followed
 * by digits and otherwise defers to the base reader. FindCoupleSplitPaymentOperations pairs the
 * legs of a split payment. Title, Description, ContractorName and ContractorAddress are appended
 * with +=, so any values already on the operation are extended, not replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrilaDex.BankTransfer.Service;
using PrilaDex.DocumentsSystem.Definitions;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Millennium
{
    /// <summary>
    /// Importer of MT940 format for Bank Millennium (bank statement operations).
    /// </summary>
    public class Import_MT940_Millennium : Import_MT940_MT942_Base, IBankStatementFileFormat
    {
        private Guid formatGuid = new Guid("3B411527-530D-43BA-96EA-81E668559240");

        public string FormatName
        {
            get { return "Millennium - MT940"; }
        }

        public virtual string BankName
        {
            get { return "Bank Millennium SA"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { string.Empty }; }
        }

        public virtual IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }
        #region Read Statement

        /// <summary>
        /// Odczytuje informacje o wyciągu z Banku Millennium
        /// </summary>
        /// <param name="document">Dokument wyciągu</param>
        public override void ReadStatementHeader(BankStatementDocument document)
        {
            // The reads are sequential, so this call order must follow the field order in the
            // file; the NS field is read twice in a row.
            string _value = string.Empty;
            // read MT940 reference
            ReadReferenceField(true, out _value);
            // read account number
            ReadStatementAccountNumber(true, document, out _value);
            // read statement number
            ReadStatementNumber(false, document, out _value);

            // read special equivalence currency
            ReadField(false, "NS", ":", out _value);
            // read another special equivalence currency
            ReadField(false, "NS", ":", out _value);

            // read statement open balance amount
            ReadStatementOpenBalance(true, document, out _value);
        }

        /// <summary>
        /// Odczytuje końcowe informacje dotyczące wyciągu o Banku Millennium
        /// </summary>
        /// <param name="bankOperation">Dokument operacji</param>
        public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            // Skips the first four characters of the read value, the length of a tag such as
            // ":86:".
            const int fieldStart = 4;
            var contractorAccountNo = String.Empty;
            var contractorBankNo = String.Empty;
            var contractorCountryCode = String.Empty;
            
            ReadOperationField86(required, bankOperation, out readValue);
            // With no :86: value the operation is left unchanged.
            if (string.IsNullOrEmpty(readValue)) return;

            // The separator is chosen from the raw value before the value is split.
            SelectSubFieldsSeparator(readValue);
            var _fieldValue = RemoveNewLineAndEOFChars(readValue.Substring(fieldStart)).Trim();

            SortedList<int, string> _subFields;
            SplitField86ValueToSubFields(_fieldValue, out _subFields);
	            
		    // get transaction type code
            int _typeGVC = -1;
            // The leading three characters are taken as the GVC code only if no positive code is
            // set yet; "020~00PRZELEW" gives 20.
            if (bankOperation.OperationCodeGVC <= 0 && _fieldValue.Length >= 3 && int.TryParse(_fieldValue.Substring(0, 3), out _typeGVC))
            {
              bankOperation.OperationCodeGVC = _typeGVC;
            }

            // SortedList iterates in ascending key order, so parts 20–21 and 22–26 are joined in
            // number order. Title parts are trimmed one by one ("ABC " + "DEF" gives "ABCDEF"),
            // while Description parts are not trimmed.
            foreach (var item in _subFields)
            {
                switch (item.Key)
                {
                    case 0:
                        bankOperation.OperationCodeName = item.Value.Trim();
                        break;
                    case 20:
                    case 21:
                        bankOperation.Description += item.Value;
                        break;
                    case 22:
                    case 23:
                    case 24:
                    case 25:
                    case 26:
                        bankOperation.Title += item.Value.Trim();
                        break;
                    case 27:
                        bankOperation.ContractorName += item.Value.Trim();
                        break;
                    case 28:
                    case 29:
                        bankOperation.ContractorAddress += item.Value.Trim();
                        break;
                    case 30:
                        contractorBankNo = item.Value;
                        break;
                    case 31:
                        contractorAccountNo = item.Value;
                        break;
                    case 38:
                        contractorCountryCode = item.Value;
                        break;
                    case 61:
                    case 62:
                    case 64:
                        // Each of keys 61, 62 and 64 overwrites AdditionalInfo, so the highest of
                        // them that is present wins.
                        bankOperation.AdditionalInfo = string.Join("", item.Value);
                        break;
                    case 63:
                        bankOperation.BankReference = item.Value; // nr oryginału
                        break;
                }
            }

            // remove invalid xml sequences
            if(!string.IsNullOrEmpty(bankOperation.Title))
            {
                // The cleanup runs only on non-empty values, so a null Title stays null.
                bankOperation.Title = bankOperation.Title.RemoveInvalidXmlChars();
            }
			if(!string.IsNullOrEmpty(bankOperation.ContractorName))
            {
                bankOperation.ContractorName = bankOperation.ContractorName.RemoveInvalidXmlChars();
            }
			if(!string.IsNullOrEmpty(bankOperation.ContractorAddress))
            {
                bankOperation.ContractorAddress = bankOperation.ContractorAddress.RemoveInvalidXmlChars();
            }
            // contractor payment(sender) account no(bank and 'real' account) and country code fields thus conversion
            // there are three cases, foreign account by country code, NRB and complete account(no separation into bank/acc no)
            if (!string.IsNullOrEmpty(contractorCountryCode))
            {
                // foreign account (no PL)
                if (contractorCountryCode.Equals(@"PL"))
                {
                    // With country code PL the account is cleared; any other code keeps subfield
                    // 31 as it stands, without the bank number from subfield 30.
                    bankOperation.ContractorAccount = string.Empty;
                }
                else
                {
                    bankOperation.ContractorAccount = contractorAccountNo;
                }
            }
            // NRB account
            else if (!string.IsNullOrEmpty(contractorAccountNo) && !string.IsNullOrEmpty(contractorBankNo))
            {
                string _convertedAccount;
                // An NRB is built only when there is no country code and both parts are present;
                // if building fails, ContractorAccount keeps its earlier value.
                if (FBankingInfos.CreateNRBAccount(contractorAccountNo, contractorBankNo, out _convertedAccount).Success)
                {
                    bankOperation.ContractorAccount = _convertedAccount;
                }
            }
            // no processing needed
            else if (string.IsNullOrEmpty(bankOperation.ContractorAccount) && !contractorAccountNo.Equals(@"0"))
            {
                // This is reached when subfield 30 or 31 is missing. It fills the account only
                // when none is set yet and subfield 31 is not "0"; for example, only 31 = "123"
                // gives "123".
                bankOperation.ContractorAccount = contractorAccountNo + contractorBankNo;
            }
            
            //wyczyszczenie pola ClientReference w opisie operacji bankowej w przypadku operacji GVC = 5; CASH-WITHDRAWAL-BANK ATM MILLENIUM
            if (bankOperation.OperationCodeGVC == 5 && !string.IsNullOrEmpty(bankOperation.ClientReference))
            {
                // This runs after the GVC may have been taken from the :86: prefix above, so a
                // code parsed there also clears the reference.
                bankOperation.ClientReference = string.Empty;
            }
        }

        protected override string ReadOperationClientReference(string fieldValue, int fieldIndex, out int nextFieldIndex)
        {
            // The whole field is searched whatever fieldIndex is. For "PRZELEW SAGE123 X" the
            // result is "SAGE123", and nextFieldIndex becomes 8 + 7 = 15.
            Match match = Regex.Match(fieldValue, "SAGE\\d+");
            if(match.Success && !string.IsNullOrEmpty(match.Value))
            {
                nextFieldIndex = fieldValue.IndexOf(match.Value) + match.Value.Length;
                return match.Value.Trim();
            }

            return base.ReadOperationClientReference(fieldValue, fieldIndex, out nextFieldIndex);
        }
        #endregion

        protected override List<Tuple<BankOperationDocument, BankOperationDocument>> FindCoupleSplitPaymentOperations(ICollection<BankOperationDocument> bankOperations)
        {
            // GVC 72 marks the secondary leg of a pair.
            var splitPaymentSecondaryGVC = new int[] {72};

            // Every matching primary/secondary combination becomes one tuple, so a primary that
            // matches two secondaries appears twice. Because the primary must not be 72 and the
            // secondary must be, an operation never pairs with itself.
            return (from primary in bankOperations
                    join secondary in bankOperations
                    on primary.VatTransferInvoiceNumber equals secondary.VatTransferInvoiceNumber
                    where primary.VatTransferNIP == secondary.VatTransferNIP &&
                    !string.IsNullOrEmpty(primary.VatTransferInvoiceNumber) &&
                    !string.IsNullOrEmpty(primary.VatTransferNIP) &&
                    primary.AccountingDate == secondary.AccountingDate && // Ponieważ operacje wystepują w tym samym pliku
                    primary.ClientAccount == secondary.ClientAccount &&
                    primary.BankReference == secondary.BankReference &&
                    !splitPaymentSecondaryGVC.Contains(primary.OperationCodeGVC) &&
                    splitPaymentSecondaryGVC.Contains(secondary.OperationCodeGVC)
                    select new Tuple<BankOperationDocument, BankOperationDocument>(primary, secondary)).ToList();
        }
    }
}
