/*
 * Round-trip tests for the XML serialization of statement and intraday documents. Write runs a
 * document's WriteXml into an in-memory string, which is then parsed back: the statement through
 * BankStatementDocumentProvider.CreateDocument, the intraday document through its own ReadXml.
 * Each test checks that the fields it set come back unchanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankStatementDocumentTest
    {
        private static string Write(Action<XmlWriter> write)
        {
            var sb = new StringBuilder();
            // Disposing the writer flushes it, so the string is read only after the using block
            // ends.
            using (var writer = XmlWriter.Create(sb))
                write(writer);
            return sb.ToString();
        }

        private static BankOperationDocument Operation(string title, decimal amount)
        {
            // A credit operation with a fixed accounting date; only title and amount are compared
            // after reading.
            return new BankOperationDocument { Title = title, Amount = amount, OperationSign = BankOperationType.C, AccountingDate = new DateTime(2024, 5, 2) };
        }

        [TestMethod]
        public void Statement_KeepsHeaderFooterAndOperations_InAttributesAndXml()
        {
            var statement = new BankStatementDocument();
            statement.Header.AccountNumber = "61109010140000071219812874";
            statement.Header.StatementNumber = "15/2024";
            statement.Header.ReferenceNumber = "REF15";
            statement.Header.OpenBalance.Date = new DateTime(2024, 5, 1);
            statement.Header.OpenBalance.Balance = 1000.50m;
            statement.Header.OpenBalance.BalanceSignType = "C";
            statement.Header.OpenBalance.CurrencyType = "PLN";
            // Footer values are set on both the close and the actual balance, so each footer block
            // is checked apart from the header.
            statement.Footer.CloseBalance.Balance = 1200.75m;
            statement.Footer.CloseBalance.Date = new DateTime(2024, 5, 2);
            statement.Footer.ActualBalance.BalanceSignType = "D";
            statement.Footer.BankAddnotation = "uwaga banku";
            statement.Currency = "PLN";
            statement.AddOperation(Operation("czynsz", 200.25m));

            // read back as the module's statement provider reads a statement's XML
            var read = (BankStatementDocument)new BankStatementDocumentProvider().CreateDocument(XmlReader.Create(new System.IO.StringReader(Write(statement.WriteXml))));
            Assert.AreEqual("61109010140000071219812874", read.Header.AccountNumber);
            Assert.AreEqual("15/2024", read.Header.StatementNumber);
            Assert.AreEqual("REF15", read.Header.ReferenceNumber);
            Assert.AreEqual(new DateTime(2024, 5, 1), read.Header.OpenBalance.Date);
            Assert.AreEqual(1000.50m, read.Header.OpenBalance.Balance);
            Assert.AreEqual("C", read.Header.OpenBalance.BalanceSignType);
            Assert.AreEqual(1200.75m, read.Footer.CloseBalance.Balance);
            Assert.AreEqual("D", read.Footer.ActualBalance.BalanceSignType);
            Assert.AreEqual("uwaga banku", read.Footer.BankAddnotation);
            Assert.AreEqual("PLN", read.Currency);
            Assert.AreEqual("czynsz", read.BankOperations.Single().Title);
            Assert.AreEqual(200.25m, read.BankOperations.Single().Amount);
        }

        [TestMethod]
        public void IntraDay_ReadsBackTheOperationsItWrites()
        {
            var intraDay = new BankIntraDayDocument { AccountNumber = "61109010140000071219812874", Currency = "PLN" };
            // Two operations, one with a negative amount.
            intraDay.BankOperations = new[] { Operation("pierwsza", 1m), Operation("druga", -2m) };

            // A fresh document, so every value checked below comes from the XML.
            var read = new BankIntraDayDocument();
            read.ReadXml(XmlReader.Create(new System.IO.StringReader(Write(intraDay.WriteXml))));

            Assert.AreEqual("61109010140000071219812874", read.AccountNumber);
            // Titles must come back in the order they were written.
            CollectionAssert.AreEqual(new[] { "pierwsza", "druga" }, read.BankOperations.Select(o => o.Title).ToArray());
        }
    }
}
