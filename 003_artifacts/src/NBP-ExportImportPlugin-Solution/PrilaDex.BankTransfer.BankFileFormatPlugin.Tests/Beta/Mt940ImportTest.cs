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
            var result = new Import_MT940_PEKAO().ImportDocumentsFromBankFile(out statements, out intraDays,
                new MemoryStream(Encoding.GetEncoding(852).GetBytes(Statement)));

            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            Assert.AreEqual(0, intraDays.Count);
            var statement = statements.Single();
            Assert.AreEqual("REF1", statement.Header.ReferenceNumber);
            Assert.AreEqual("PL61109010140000071219812874", statement.Header.AccountNumber);
            Assert.AreEqual("00001", statement.Header.StatementNumber);
            Assert.AreEqual(1000.00m, statement.Header.OpenBalance.Balance);
            Assert.AreEqual(149.50m, statement.Footer.CloseBalance.Balance);
            Assert.AreEqual("PLN", statement.Currency);

            var operations = statement.BankOperations.ToList();
            Assert.AreEqual(2, operations.Count);
            Assert.AreEqual(150.00m, operations[0].Amount);
            Assert.AreEqual(new DateTime(2020, 1, 2), operations[0].CurrencyDate);
            Assert.AreEqual("TRF", operations[0].OperationCodeSWIFT);
            Assert.AreEqual("BANKREF1", operations[0].BankReference);
            Assert.AreEqual("JAN KOWALSKI", operations[0].ContractorName);
            Assert.AreEqual("PL27114020040000300201355387", operations[0].ContractorAccount);
            Assert.AreEqual(-1000.50m, operations[1].Amount);
            Assert.AreEqual(new DateTime(2019, 12, 31), operations[1].AccountingDate);
        }
    }
}
