/*
 * Runs MT940 statement text through the import entry point and checks the header, the balances and
 * the operation fields it produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PEKAO;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class Mt940ImportTest
    {
        /// <summary>
        /// The first :61: line reads as value date 200102, entry date 0102, credit C, amount
        /// 150,00, code NTRF and bank reference BANKREF1, followed by a continuation line. That
        /// operation has two :86: lines, and the second one adds the ^38 account. The closing
        /// balance works out as 1000,00 + 150,00 − 1.000,50 = 149,50.
        /// </summary>
        private const string Statement =
            ":20:REF1\n" +
            ":25:/PL61109010140000071219812874\n" +
            ":28C:00001/001\n" +
            ":60F:C200101PLN1000,00\n" +
            ":61:2001020102C150,00NTRFNONREF//BANKREF1\n" +
            "020Przelew\n" +
            ":86:020^00PRZELEW^20Faktura 1^21/12^32JAN KOWALSKI\n" +
            ":86:^38PL27114020040000300201355387\n" +
            ":61:2001031231D1.000,50N020NONREF//BANKREF2\n" +
            ":86:020^00OPLATA^20Czynsz\n" +
            ":62F:C200103PLN149,50\n" +
            "-\n";

        [TestMethod]
        public void ImportMt940_ReadsStatementThroughImportBase()
        {
            ICollection<BankStatementDocument> statements;
            ICollection<BankIntraDayDocument> intraDays;
            // The text is encoded in code page 852 before it is handed to the importer as a
            // stream.
            var result = new Import_MT940_PEKAO().ImportDocumentsFromBankFile(out statements, out intraDays,
                new MemoryStream(Encoding.GetEncoding(852).GetBytes(Statement)));

            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            Assert.AreEqual(0, intraDays.Count);
            var statement = statements.Single();
            Assert.AreEqual("REF1", statement.Header.ReferenceNumber);
            Assert.AreEqual("PL61109010140000071219812874", statement.Header.AccountNumber);
            // :28C: "00001/001" yields only the part before the slash.
            Assert.AreEqual("00001", statement.Header.StatementNumber);
            Assert.AreEqual(1000.00m, statement.Header.OpenBalance.Balance);
            Assert.AreEqual(149.50m, statement.Footer.CloseBalance.Balance);
            Assert.AreEqual("PLN", statement.Currency);

            var operations = statement.BankOperations.ToList();
            Assert.AreEqual(2, operations.Count);
            Assert.AreEqual(150.00m, operations[0].Amount);
            Assert.AreEqual(new DateTime(2020, 1, 2), operations[0].CurrencyDate);
            // The leading N is stripped from "NTRF", so "TRF" is expected here.
            Assert.AreEqual("TRF", operations[0].OperationCodeSWIFT);
            Assert.AreEqual("BANKREF1", operations[0].BankReference);
            // The name comes from ^32 in the first :86:, and the account comes from ^38 in the
            // following :86: line, so both lines must be merged into one operation.
            Assert.AreEqual("JAN KOWALSKI", operations[0].ContractorName);
            Assert.AreEqual("PL27114020040000300201355387", operations[0].ContractorAccount);
            // Debit D gives a negative amount. "1.000,50" gives 1000.50 only if the thousands dot
            // is dropped.
            Assert.AreEqual(-1000.50m, operations[1].Amount);
            // The entry month 12 falls after the value month 01, so the accounting date is placed
            // in the previous year, 2019.
            Assert.AreEqual(new DateTime(2019, 12, 31), operations[1].AccountingDate);
        }

        [TestMethod]
        public void VwBank_EachField86_ReadOnItsOwn()
        {
            const string text =
                "{1:F01VWBANK}\n:20:REF1\n:25:/PL61109010140000071219812874\n:28C:00001/001\n:60F:C200101PLN1000,00\n" +
                ":61:2001020102C123,00NTRFNONREF//BANKREF1\n:86:27114020040000300201355387\nJAN KOWALSKI\n/VAT/23,00/IDC/1234563218/INV/FV 1/TXT/Faktura 1\n" +
                ":61:2001020102C110,00NTRFNONREF//BANKREF2\n:86:27114020040000300201355387\nJAN KOWALSKI\n/VAT/10,00/IDC/5260001246/INV/FV 2/TXT/Faktura 2\n" +
                ":61:2001020102C5,00NTRFNONREF//BANKREF3\n:86:27114020040000300201355387\n" +
                ":62F:C200102PLN1238,00\n-\n";
            ICollection<BankStatementDocument> statements;
            ICollection<BankIntraDayDocument> intraDays;
            var result = new VWBank.Import_MT940_VWBank().ImportDocumentsFromBankFile(out statements, out intraDays, new MemoryStream(Encoding.GetEncoding("iso-8859-2").GetBytes(text)));

            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            var operations = statements.Single().BankOperations.ToList();
            // The title is built as INV, then TXT, then /IDC/ and /VAT/, with the VAT decimal
            // comma turned into a dot (10,00 → 10.00).
            Assert.AreEqual("FV 2; Faktura 2; /IDC/5260001246/VAT/10.00", operations[1].Title);
            Assert.AreEqual("5260001246", operations[1].VatTransferNIP);
            Assert.AreEqual("FV 2", operations[1].VatTransferInvoiceNumber);
            // The third operation's :86: has only the account line, so its title must come out
            // empty rather than borrowing from a neighbour.
            Assert.AreEqual("", operations[2].Title, "only the account line: no title of its own");
        }
    }
}
