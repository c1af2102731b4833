/*
 * Reads a semicolon-delimited eConnect export into one bank statement. Every data line carries all
 * 40 columns of FieldOrderEnum and repeats the account and balance data on each operation row.
 * ReadStatementDocument parses the current line and fills the statement header from it. It then
 * hands off to ReadStatementOperations, which consumes that same row and each following one
 * through the base reader's shared line and fields state. The closing balance is first set to the
 * running sum, then compared with the value read from the last row's columns.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO
{
    public class Import_eConnect_PKO : Import_Delimited_Base, IBankStatementFileFormat
    {
        public override string[] FileNameExtensions { get { return new string[] { ".txt", ".rtf", ".doc" }; } }
        private Guid formatGuid = new Guid("{6C968E85-C807-428C-864E-3F227237A515}");

        public Import_eConnect_PKO()
        {
            // Amounts use a comma as decimal separator, e.g. "-1234,56"; text is decoded with
            // Windows code page 1250.
            NumberFormatInfo.NumberDecimalSeparator = ",";
            SourceEncoding = Encoding.GetEncoding(1250);

            FieldDelimiters = ";";
            QuotationMarkChar = '"';

            IgnoreWhitesapceLine = true;
            // No rows are skipped: the first line is already a data row and supplies the statement
            // header values.
            HeaderLineCount = 0;
            // Date formats tried for the date columns, covering year-first and day-first orders
            // with several separators.
            DateTimeFormats = new[] { "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "dd-MM-yyyy", "MM/dd/yyyy" };
        }

        /// <summary>
        /// Column positions in each line; a member's integer value is its zero-based field index,
        /// e.g. ClientAccount is 22 and CloseBalance is 39.
        /// </summary>
        enum FieldOrderEnum : int
        {
            CurrencyDate,
            Amount,
            Currency,
            Title, Title1, Title2, Title3, Title4,
            ContractorAccount,
            ContractorName1, ContractorName2, ContractorName3, ContractorName4,
            ContractorAddress1, ContractorAddress2, ContractorAddress3, ContractorAddress4,
            UNKNOWN_01, UNKNOWN_02,
            OperationID,
            IncreasedID,
            ContractorNRB,
            ClientAccount,
            AccountingDate,
            ContractorNameAndAddress,
            ContractorName,
            ContractorAddress,
            Code,
            OperationType,
            OpenBalance,
            TransferCurrency,
            CloseBalanceDate,
            ClientName,
            ClientName1, ClientName2,
            ClientAddress,
            ClientAddress1, ClientAddress2,
            UNKNOWN_03,
            CloseBalance,
            /// <summary>
            /// Not a column: its value 40 is the exact field count every line must have.
            /// </summary>
            Length
        }

        private string GetField(FieldOrderEnum fieldOrderEnum) { return base.GetField((int)fieldOrderEnum); }
        private string GetFieldBefore(FieldOrderEnum fieldOrderEnum) { return base.GetFieldBefore((int)fieldOrderEnum); }

        /// <summary>
        /// Joins the four address part columns, with no separator, after stripping quotation; it is
        /// called only when the single ContractorAddress column is empty.
        /// </summary>
        private string GetContractorAddressConcatenated() { var a1 = RemoveQuotation(GetField(FieldOrderEnum.ContractorAddress1)); var a2 = RemoveQuotation(GetField(FieldOrderEnum.ContractorAddress2)); var a3 = RemoveQuotation(GetField(FieldOrderEnum.ContractorAddress3)); var a4 = RemoveQuotation(GetField(FieldOrderEnum.ContractorAddress4)); return a1 + a2 + a3 + a4; }
        /// <summary>
        /// Same scheme for the four contractor name part columns.
        /// </summary>
        private string GetContractorNameConcatenated() { var n1 = RemoveQuotation(GetField(FieldOrderEnum.ContractorName1)); var n2 = RemoveQuotation(GetField(FieldOrderEnum.ContractorName2)); var n3 = RemoveQuotation(GetField(FieldOrderEnum.ContractorName3)); var n4 = RemoveQuotation(GetField(FieldOrderEnum.ContractorName4)); return n1 + n2 + n3 + n4; }
        private string GetClientAddressConcatenated() { var a1 = RemoveQuotation(GetField(FieldOrderEnum.ClientAddress1)); var a2 = RemoveQuotation(GetField(FieldOrderEnum.ClientAddress2)); return a1 + a2; }
        /// <summary>
        /// Same scheme for Title1 to Title4; the separate Title column is read first.
        /// </summary>
        private string GetTitleConcatenated() { var t1 = RemoveQuotation(GetField(FieldOrderEnum.Title1)); var t2 = RemoveQuotation(GetField(FieldOrderEnum.Title2)); var t3 = RemoveQuotation(GetField(FieldOrderEnum.Title3)); var t4 = RemoveQuotation(GetField(FieldOrderEnum.Title4)); return t1 + t2 + t3 + t4; }

        public virtual string FormatName { get { return "PKO - eConnect (Beta)"; } }

        public string BankName { get { return "Powszechna Kasa Oszczędności Bank Polski SA"; } }
        public override string[] BankSystemComplements { get { return new[] { " - eConnect (Beta)" }; } }

        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set { }
        }

        /// <summary>
        /// Turns the current row and each following row into operations, keeping a running balance
        /// that starts at the opening balance. For example, opening 100,00 with amounts 50,00 and
        /// -30,00 ends at 120,00, which is stored as the closing balance for the caller to check.
        /// </summary>
        private void ReadStatementOperations(BankStatementDocument document, ref CResult res)
        {
            int statementOrder = 0;
            int dayOrder = 0;
            // Depends on ReadStatementDocument having filled the opening balance before this call.
            decimal operationsSum = document.Header.OpenBalance.Balance;
            DateTime accountingDate = DateTime.MinValue;
            // A do-while loop, because the caller has already parsed the first row into fields;
            // that row is both the header source and the first operation.
            do
            {
                var operation = new BankOperationDocument();

                operation.CurrencyDate = ParseFieldWithErrors(ParseDate, GetField(FieldOrderEnum.CurrencyDate), "'Data waluty'");
                operation.AccountingDate = ParseFieldWithErrors(ParseDate, GetField(FieldOrderEnum.AccountingDate), "'Data operacji'");
                operation.Amount = ParseFieldWithErrors(ParseDecimal, GetField(FieldOrderEnum.Amount), "'Kwota'");
                operationsSum += operation.Amount;
                // Zero amounts count as credits.
                operation.OperationSign = (operation.Amount >= 0m) ? BankOperationType.C : BankOperationType.D;
                var clientAccount = RemoveQuotationSimple(GetField(FieldOrderEnum.ClientAccount));
                if (ContainsIllegalChars(clientAccount, IllegalAccountCharsPattern))
                    res.Add(new BankTransferWarning("Pole 'Numer rachunku' : '{0}' w wierszu {1} zawierało nieprawidłowe znaki.", clientAccount, DocumentReadedRowCount));
                operation.ClientAccount = ParseFieldWithErrors(ParseAccountNumber, clientAccount, "'Numeru rachunku'");
                // Each row must name the header account; a mismatch throws and ends the whole read
                // through the caller's catch.
                if (operation.ClientAccount != document.Header.AccountNumber.RemoveWhitespace())
                    throw new BankTransferException("Pole 'Numer rachunku' '{0}' w wierszu {1} niezgodny z oczekiwanym '{2}'", operation.ClientAccount, DocumentReadedRowCount, document.Header.AccountNumber);
                var contractorAccount = RemoveQuotationSimple(GetField(FieldOrderEnum.ContractorAccount));
                if (ContainsIllegalChars(contractorAccount, IllegalAccountCharsPattern))
                    res.Add(new BankTransferWarning("Pole 'Numer rachunku kontrahenta' '{0}' w wierszu {1} zawierało nieprawidłowe znaki.", contractorAccount, DocumentReadedRowCount));
                operation.ContractorAccount = ParseFieldWithErrors(ParseAccountNumber, contractorAccount, "'Numeru rachunku kontrahenta'");
                operation.ContractorAddress = RemoveQuotation(GetField(FieldOrderEnum.ContractorAddress));
                // The single address column takes precedence; only an empty one falls back to the
                // concatenated parts.
                if (operation.ContractorAddress == String.Empty)
                    operation.ContractorAddress = GetContractorAddressConcatenated();
                operation.ContractorName = RemoveQuotation(GetField(FieldOrderEnum.ContractorName));
                if (operation.ContractorName == String.Empty)
                    operation.ContractorName = GetContractorNameConcatenated();
                operation.Title = RemoveQuotation(GetField(FieldOrderEnum.Title));
                if (operation.Title == String.Empty)
                    operation.Title = GetTitleConcatenated();
                operation.OperationCodeName = RemoveQuotationSimple(GetField(FieldOrderEnum.OperationType));
                operation.TransactionReference = RemoveQuotationSimple(GetField(FieldOrderEnum.OperationID));
                operation.BankReference = GetField(FieldOrderEnum.IncreasedID);
                // Day order restarts whenever the accounting date differs from the previous row's.
                // Dates A, A, B give day orders 1, 2, 1, while statement order runs 1, 2, 3.
                if (accountingDate != operation.AccountingDate)
                {
                    dayOrder = 0;
                    accountingDate = operation.AccountingDate;
                }
                operation.DayOrder = ++dayOrder;
                operation.StatementOrder = ++statementOrder;

                document.AddOperation(operation);
            } while (CanReadStatement() && (fields = ParseLine(line)).Length == (int)FieldOrderEnum.Length);

            // A bad count is only seen here when a wrong-sized line ended the loop; running out of
            // input leaves the last good row's fields, so no error is raised.
            if (fields.Length != (int)FieldOrderEnum.Length)
                throw new BankTransferException("Wczytana ilość pól ({0}) w wierszu {1} różna od oczekiwanej ({2})", fields.Length, DocumentReadedRowCount, (int)FieldOrderEnum.Length);

            // A temporary value: ReadStatementDocument reads it back as the calculated balance
            // before overwriting it with the file's own closing balance.
            document.Footer.CloseBalance.Balance = operationsSum;
        }

        /// <summary>
        /// Fills the header from the first row: the account, the opening balance date (taken from
        /// that row's accounting date), the opening balance and the currency. It then reads all
        /// operations and finally the closing values from the last row's columns.
        /// </summary>
        public override IResult ReadStatementDocument(out BankStatementDocument document)
        {
            CResult res = new CResult("Odczyt dokumentu wyciągu z pliku eConnect");
            document = null;

            fields = ParseLine(line);
            // A wrong field count on the first row returns the error with document still null.
            if (fields.Length != (int)FieldOrderEnum.Length)
            {
                res.Add(new BankTransferException("Wczytana ilość pól ({0}) w wierszu {1} różna od oczekiwanej ({2})", fields.Length, DocumentReadedRowCount, (int)FieldOrderEnum.Length));
                return res;
            }

            // Any exception after this point is added to the result rather than thrown, and
            // document keeps whatever was filled in before the failure.
            try
            {
                document = new BankStatementDocument();

                var clientAccount = RemoveQuotationSimple(GetField(FieldOrderEnum.ClientAccount));
                if (ContainsIllegalChars(clientAccount, IllegalAccountCharsPattern))
                    res.Add(new BankTransferWarning("Pole 'Numer rachunku' : '{0}' w wierszu {1} zawierało nieprawidłowe znaki.", clientAccount, DocumentReadedRowCount));
                document.Header.AccountNumber = ParseFieldWithErrors(ParseAccountNumber, clientAccount, "'Numeru rachunku'");
                document.Header.OpenBalance.Date = ParseFieldWithErrors(ParseDate, GetField(FieldOrderEnum.AccountingDate), "'Data operacji'");
                document.Header.OpenBalance.Balance = ParseFieldWithErrors(ParseDecimal, GetField(FieldOrderEnum.OpenBalance), "'Saldo początkowe'");
                // The sign follows the balance: zero or more is C, below zero is D.
                document.Header.OpenBalance.BalanceSignType = document.Header.OpenBalance.Balance >= 0m ? "C" : "D";
                document.Header.OpenBalance.CurrencyType = RemoveQuotationSimple(GetField(FieldOrderEnum.Currency).RemoveWhitespace());

                ReadStatementOperations(document, ref res);

                // fields still holds the last row read, so the closing date and balance come from
                // that row.
                document.Footer.CloseBalance.Date = ParseFieldWithErrors(ParseDate, GetField(FieldOrderEnum.CloseBalanceDate), "'Data salda końcowego'");
                var calculatedBalance = document.Footer.CloseBalance.Balance;
                document.Footer.CloseBalance.Balance = ParseFieldWithErrors(ParseDecimal, GetField(FieldOrderEnum.CloseBalance), "'Saldo końcowe'");
                // A mismatch between the file's closing balance and the opening balance plus
                // amounts is only a warning; the file's value is kept.
                if (document.Footer.CloseBalance.Balance != calculatedBalance)
                    res.Add(new BankTransferWarning("Podana wartość w polu 'Saldo końcowe' {0} różne od wartości obliczonej {1}", document.Footer.CloseBalance.Balance, calculatedBalance));
                document.Footer.CloseBalance.CurrencyType = document.Header.OpenBalance.CurrencyType;
                document.Footer.CloseBalance.BalanceSignType = document.Footer.CloseBalance.Balance >= 0m ? "C" : "D";
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }

            return res;
        }

        /// <summary>
        /// Always returns a NotImplementedException in the result and a null document;
        /// CanReadIntraDay reports false to match.
        /// </summary>
        public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
        {
            CResult res = new CResult("Odczyt dokuemntu IntraDay z pliku eConnect");
            res.Add(new NotImplementedException("Nie zaimplementowane"));
            document = null;
            return res;
        }

        public override bool CanReadIntraDay()
        {
            return false;
        }
    }
}
