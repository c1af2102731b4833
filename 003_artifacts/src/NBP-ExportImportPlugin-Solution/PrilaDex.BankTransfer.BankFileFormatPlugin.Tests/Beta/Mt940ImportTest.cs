using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PEKAO;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO;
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

        private static BufferedTextLineReader Reader(string text)
            => new BufferedTextLineReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), Encoding.UTF8);

        [TestMethod]
        public void FieldParsers_ReadStatementFieldsAndOperations()
        {
            var reader = Reader(Statement);
            var doc = new BankStatementDocument();
            Assert.IsTrue(new Field20Parser().ConditionalParse(reader, doc));
            Assert.IsTrue(new Field25Parser().ConditionalParse(reader, doc));
            Assert.IsTrue(new Field28Parser().ConditionalParse(reader, doc));
            Assert.IsTrue(new Field60Parser().ConditionalParse(reader, doc));

            var parser61 = new Field61Parser();
            var parser86 = new Field86Parser();
            var operations = new List<BankOperationDocument>();
            while (parser61.CanParse(reader))
            {
                var op = new BankOperationDocument();
                parser61.ConditionalParse(reader, op);
                parser86.ConditionalParse(reader, op);
                operations.Add(op);
            }
            new Field62Parser().ConditionalParse(reader, doc);
            new FieldParserEndBlock().ConditionalParse(reader, doc);

            Assert.AreEqual("REF1", doc.Header.ReferenceNumber);
            Assert.AreEqual("PL61109010140000071219812874", doc.Header.AccountNumber);
            Assert.AreEqual("00001", doc.Header.StatementNumber);
            Assert.AreEqual(1000.00m, doc.Header.OpenBalance.Balance);
            Assert.AreEqual(149.50m, doc.Footer.CloseBalance.Balance);
            Assert.AreEqual("PLN", doc.Currency);
            Assert.IsFalse(reader.CanRead);

            Assert.AreEqual(2, operations.Count);
            Assert.AreEqual(150.00m, operations[0].Amount);
            Assert.AreEqual(new DateTime(2020, 1, 2), operations[0].CurrencyDate);
            Assert.AreEqual("TRF", operations[0].OperationCodeSWIFT);
            Assert.AreEqual("BANKREF1", operations[0].BankReference);
            Assert.AreEqual("JAN KOWALSKI", operations[0].ContractorName);
            Assert.AreEqual("PL27114020040000300201355387", operations[0].ContractorAccount);
            Assert.AreEqual(-1000.50m, operations[1].Amount);
            Assert.AreEqual(new DateTime(2019, 12, 31), operations[1].AccountingDate);
            Assert.AreEqual(9, parser61.LineNr);
        }

        [TestMethod]
        public void ParsableField_ParsesSignsDatesAndAccounts()
        {
            Assert.AreEqual(BankOperationType.RC, ParsableField.ParseSign("RC"));
            Assert.AreEqual(BankOperationType.C, ParsableField.ParseSign("CN"));
            Assert.AreEqual(new DateTime(2021, 1, 3), ParsableField.ParseDate("210103"));
            Assert.AreEqual("PL61109010140000071219812874", ParsableField.ParseAccountNumber("PL 61 1090 1014 0000 0712 1981 2874", 15, 31, "Rachunek"));
            Assert.ThrowsException<BankTransferException>(() => ParsableField.ParseAccountNumber("Przelew za fakture 12", 15, 31, "Rachunek"));
        }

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
            Assert.AreEqual("PL61109010140000071219812874", statement.Header.AccountNumber);
            Assert.AreEqual(2, statement.BankOperations.Count);
            Assert.AreEqual(-850.50m, statement.BankOperations.Sum(o => o.Amount));
        }

        [TestMethod]
        public void ImportEConnectPko_ChecksClosingBalanceFromOpeningBalance()
        {
            var fields = Enumerable.Repeat("\"\"", 40).ToArray();
            fields[0] = fields[23] = fields[31] = "2024-01-02";
            fields[1] = "200,00";
            fields[2] = "\"PLN\"";
            fields[3] = "\"Faktura 9\"";
            fields[22] = "\"PL61109010140000071219812874\"";
            fields[29] = "1000,00";
            fields[39] = "1200,00";
            ICollection<BankStatementDocument> statements;
            ICollection<BankIntraDayDocument> intraDays;
            var result = new Import_eConnect_PKO().ImportDocumentsFromBankFile(out statements, out intraDays,
                new MemoryStream(Encoding.GetEncoding(1250).GetBytes(string.Join(";", fields) + "\r\n")));

            Assert.IsTrue(result.Success && !result.GetWarnings(true).Any(), string.Join("\n", result.GetErrors(true).Concat(result.GetWarnings(true)).Select(e => e.Message)));
            Assert.AreEqual(1200.00m, statements.Single().Footer.CloseBalance.Balance);
            Assert.AreEqual(200.00m, statements.Single().BankOperations.Single().Amount);
        }

        [TestMethod]
        public void Imports_AreFoundByThePluginScanner()
        {
            var imports = new[] { typeof(CitiHandlowy.CitiDirectEB.Import_MT940_942_Citi_Handlowy_CitiDirect_EB), typeof(CreditAgricole.Import_MT940_CreditAgricole),
                typeof(Import_MT940_PEKAO), typeof(Import_MT940_PKO_Nordea), typeof(Raiffeisen.Import_MT940_Raiffeisen), typeof(VWBank.Import_MT940_VWBank),
                typeof(global::BankTransfer.BankFileFormatPlugin.Beta.NBP.Import_TXT_NBP), typeof(Import_XML_PKO) };
            foreach (var type in imports)
            {
                Assert.IsNotNull(type.GetInterface("IBankFormat"), type.Name);
                Assert.IsTrue(typeof(IBankStatementFileFormat).IsAssignableFrom(type), type.Name);
            }
        }

        [TestMethod]
        public void ImportMt940mBankBre_HasItsOwnGuid()
        {
            Assert.AreNotEqual(((IBankFormat)new Import_MT940_mBank()).Id, ((IBankFormat)new Import_MT940_mBank_BRE()).Id);
        }
    }
}
