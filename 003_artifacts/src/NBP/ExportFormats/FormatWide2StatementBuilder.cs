/*
 * Builds one BankStatementDocument from a text export with one operation per line. Fields in each
 * line are separated by quote-space-quote. ParseOperation maps fixed field positions to a
 * BankOperationDocument, and ClearTextField removes the quotes left at the edges. Build adds every
 * operation. The first line also supplies the opening balance, currency, client account and
 * opening date. The last line supplies the closing balance and closing date. Amounts use a dot
 * decimal point, and dates use day/month/year.
 */
using BankTransfer.BankFileFormatPlugin.Beta.NBP.Formatters;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BankTransfer.BankFileFormatPlugin.Beta.NBP.ExportFormats
{
    public class FormatWide2StatementBuilder
    {
        public FormatWide2StatementBuilder() : this(new BankStatementDocument()) { }
        public FormatWide2StatementBuilder(BankStatementDocument document) => Document = document;

        /// <summary>
        /// The same field backs Document, so Build's writes through document and Document reach one
        /// object.
        /// </summary>
        private BankStatementDocument document;
        public BankStatementDocument Document
        {
            get => document;
            set => document = value;
        }

        public BankStatementDocument Build(IBufferedTextReader textReader)
        {
            BankOperationDocument operation = null;
            bool firstRow = true;
            string[] cs = null;

            while (textReader.CanRead)
            {
                string line = textReader.Read();
                // Splitting on quote-space-quote leaves a stray quote only on the first and last
                // pieces. For example, "a" "b" gives a" and b", which ClearTextField then strips.
                cs = line.Split(new[] { "\" \"" }, StringSplitOptions.None);

                operation = ParseOperation(line);

                if (firstRow)
                {
                    // Field 2 of the first line is the opening balance, and field 4 is its
                    // currency. The opening date and the statement's account come from the first
                    // parsed operation.
                    document.Header.OpenBalance.Balance = ParseAmount(cs[2]);
                    document.Header.OpenBalance.BalanceSignType = GetSignTypeString(document.Header.OpenBalance.Balance);
                    document.Header.OpenBalance.CurrencyType = ClearTextField(cs[4]);
                    document.Header.OpenBalance.Date = operation.AccountingDate;
                    document.Header.AccountNumber = operation.ClientAccount;

                    firstRow = false;
                }

                Document.AddOperation(operation);
            }

            document.Footer.CloseBalance.CurrencyType = document.Header.OpenBalance.CurrencyType;
            // cs and operation still hold the last line read, so field 3 of that line becomes the
            // closing balance. Its accounting date becomes the closing date, and the currency is
            // copied from the opening balance.
            document.Footer.CloseBalance.Balance = ParseAmount(cs[3]);
            document.Footer.CloseBalance.BalanceSignType = GetSignTypeString(document.Footer.CloseBalance.Balance);
            document.Footer.CloseBalance.Date = operation.AccountingDate;

            return Document;
        }

        public BankOperationDocument ParseOperation(string input)
        {
            BankOperationDocument document = new BankOperationDocument();

            // Reads positions 0 to 15 by index, so every line needs at least 16 fields. Position
            // 13 carries a time as well as a date.
            string[] cs = input.Split(new[] { "\" \"" }, StringSplitOptions.None);

            document.CurrencyDate = ParseDateTime(cs[0], "dd/MM/yyyy");
            document.ClientAccount = ClearTextField(cs[1]);
            document.Amount = ParseAmount(cs[5]);
            document.OperationSign = GetOperationType(document.Amount);
            document.Title = ClearTextField(cs[6]);

            // Name and address share one field separated by ???. The first part is the name, and
            // the remaining parts are joined with spaces as the address.
            var address = cs[7].Split(new[] { "???" }, StringSplitOptions.None).ToList();
            if (address != null)
            {
                document.ContractorName = address.Count > 0 ? address[0] : "";
                address.RemoveAt(0);
                document.ContractorAddress = string.Join(" ", address);
            }

            document.ContractorAccount = ClearTextField(cs[10]);
            document.AdditionalInfo = ClearTextField(cs[12]);
            document.AccountingDate = ParseDateTime(cs[13], "dd/MM/yyyy HH:mm");
            document.ClientInfo = ClearTextField(cs[14]);
            document.ClientReference = ClearTextField(cs[15]);

            return document;
        }

        public DateTime ParseDateTime(string input, string format)
            => DateTime.ParseExact(ClearTextField(input), format, CultureInfo.InvariantCulture);

        /// <summary>
        /// NumberStyles.Any with a default NumberFormatInfo accepts ',' as the group separator and
        /// '.' as the decimal point, so "1,234.50" gives 1234.50. Parse errors are rethrown as
        /// BankTransferException with the raw text included.
        /// </summary>
        public decimal ParseAmount(string amount)
        {
            decimal value = 0.0M;
            try
            {
                NumberFormatInfo formatInfo = new NumberFormatInfo() { NumberDecimalSeparator = "." };
                value = decimal.Parse(ClearTextField(amount), NumberStyles.Any, formatInfo);
            }
            catch (Exception ex)
            {
                throw new BankTransferException("Błąd parsowania kwoty: '{0}': {1}", amount, ex.Message);
            }

            return value;
        }

        /// <summary>
        /// Removes one quote at each end, turns doubled quotes into single ones, and deletes every
        /// ??? marker.
        /// </summary>
        public string ClearTextField(string input)
        {
            var text = input.Trim();
            if (text.StartsWith("\""))
                text = text.Remove(0, 1);
            if (text.EndsWith("\""))
                text = text.Remove(text.Length - 1, 1);
            text = text.Replace("\"\"", "\"");
            text = text.Replace("???", "");

            return text;
        }

        /// <summary>
        /// Negative amounts are D; zero and positive amounts are C.
        /// </summary>
        public string GetSignTypeString(decimal input)
            => input < 0 ? "D" : "C";

        public BankOperationType GetOperationType(decimal input)
        {
            string signType = GetSignTypeString(input);

            // Turns that letter into the BankOperationType member of the same name.
            return (BankOperationType)Enum.Parse(typeof(BankOperationType), signType);
        }
    }
}
