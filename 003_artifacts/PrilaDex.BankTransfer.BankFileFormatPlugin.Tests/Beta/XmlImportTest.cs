/*
 * Reads XML bank statements from two formats: the Deutsche Bank WYCIAGI layout and the PKO
 * account-history layout. Both go through ImportSingle, which encodes the test string into bytes,
 * runs the format's import and requires exactly one statement and no intraday documents. The
 * asserts then pin how each format turns its fields into balances, dates, signed amounts, titles
 * and contractor data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.DeutscheBank;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class XmlImportTest
    {
        /// <summary>
        /// The result's error messages become the assert message, so a failing import shows why.
        /// Single() throws unless exactly one statement came back.
        /// </summary>
        private static BankStatementDocument ImportSingle(IBankStatementFileFormat format, Encoding encoding, string file)
        {
            ICollection<BankStatementDocument> statements;
            ICollection<BankIntraDayDocument> intraDays;
            // The string is encoded with the same encoding its XML declaration names. The declared
            // and actual bytes then agree for letters such as Ł and Ó.
            var result = format.ImportDocumentsFromBankFile(out statements, out intraDays, new MemoryStream(encoding.GetBytes(file)));

            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            Assert.AreEqual(0, intraDays.Count);
            return statements.Single();
        }

        [TestMethod]
        public void ImportDeutscheBank_ReadsStatementWithSignedOperations()
        {
            // The numbers balance: opening 1000.00 credit, plus 150.00 credit, minus 50.50 debit,
            // gives the closing 1099.50.
            string file = "<?xml version=\"1.0\" encoding=\"ISO-8859-2\"?>\n<WYCIAGI>\n" +
                "<WYCIAG data=\"2020-01-01 - 2020-01-31\" rachunek=\"61109010140000071219812874\" waluta=\"PLN\" nazwa=\"FIRMA\" opis=\"Wyciąg\">\n" +
                "<SALDO_OTWARCIA><KWOTA>1000,00</KWOTA><STRONA>C</STRONA></SALDO_OTWARCIA>\n" +
                "<OPERACJA><KWOTA>150,00</KWOTA><BANK>11402004</BANK><KOD_OPERACJI>020</KOD_OPERACJI><RACHUNEK>27114020040000300201355387</RACHUNEK>" +
                "<NAZWA1>FIRMA ŁÓDŹ</NAZWA1><NAZWA2/><NAZWA3>ul. Długa 1</NAZWA3><NAZWA4/><WALUTA>PLN</WALUTA><DATA_WALUTY>2020-01-02</DATA_WALUTY><OPIS>PRZELEW</OPIS><STRONA>C</STRONA>" +
                "<TRESC1>Przelew przychodzący; Nadawca 27114020040000300201355387 FIRMA ŁÓDŹ Treść Faktura 1</TRESC1><TRESC2/><TRESC3/><TRESC4/></OPERACJA>\n" +
                "<OPERACJA><KWOTA>50,50</KWOTA><BANK>10901014</BANK><KOD_OPERACJI>073</KOD_OPERACJI><RACHUNEK>34109010140000071219812875</RACHUNEK>" +
                "<NAZWA1>DOSTAWCA</NAZWA1><NAZWA2/><NAZWA3/><NAZWA4/><WALUTA>PLN</WALUTA><DATA_WALUTY>2020-01-03</DATA_WALUTY><OPIS>PRZELEW</OPIS><STRONA>D</STRONA>" +
                "<TRESC1>Przelew wychodzący; Adresat 34109010140000071219812875 DOSTAWCA Treść Czynsz</TRESC1><TRESC2/><TRESC3/><TRESC4/></OPERACJA>\n" +
                "<SALDO_ZAMKNIECIA><KWOTA>1099,50</KWOTA><STRONA>C</STRONA></SALDO_ZAMKNIECIA>\n</WYCIAG>\n</WYCIAGI>\n";

            var statement = ImportSingle(new Import_Xml(), Encoding.GetEncoding("iso-8859-2"), file);

            Assert.AreEqual("61109010140000071219812874", statement.Header.AccountNumber);
            // The data attribute holds a range "2020-01-01 - 2020-01-31". Its start is expected as
            // the opening balance date and its end as the closing balance date.
            Assert.AreEqual(new DateTime(2020, 1, 1), statement.Header.OpenBalance.Date);
            Assert.AreEqual(new DateTime(2020, 1, 31), statement.Footer.CloseBalance.Date);
            Assert.AreEqual(1000.00m, statement.Header.OpenBalance.Balance);
            Assert.AreEqual(1099.50m, statement.Footer.CloseBalance.Balance);
            var operations = statement.BankOperations.ToList();
            Assert.AreEqual(2, operations.Count);
            Assert.AreEqual(150.00m, operations[0].Amount);
            Assert.AreEqual(new DateTime(2020, 1, 2), operations[0].CurrencyDate);
            // The expected title is only the text after "Treść" in TRESC1, not the whole line.
            Assert.AreEqual("Faktura 1", operations[0].Title);
            Assert.AreEqual("FIRMA ŁÓDŹ", operations[0].ContractorName);
            Assert.AreEqual("27114020040000300201355387", operations[0].ContractorAccount);
            // STRONA D makes the amount negative: 50,50 in the file becomes -50.50m.
            Assert.AreEqual(-50.50m, operations[1].Amount);
            Assert.AreEqual("Czynsz", operations[1].Title);
            Assert.AreEqual("DOSTAWCA", operations[1].ContractorName);
        }

        [TestMethod]
        public void ImportPkoXml_ReadsOperationsOldestFirstWithClientReference()
        {
            // Operations are listed newest first (2020-01-03, then 2020-01-02). No opening balance
            // appears in the file, only an ending balance per operation.
            string file = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<account-history>\n" +
                "<search><account>PL61109010140000071219812874</account><date since=\"2020-01-01\" to=\"2020-01-31\"/><filtering>all</filtering></search>\n<operations>\n" +
                "<operation><exec-date>2020-01-03</exec-date><order-date>2020-01-03</order-date><type>Przelew z rachunku</type><description>Rachunek odbiorcy: 34109010140000071219812875\n" +
                "Nazwa odbiorcy: DOSTAWCA SA\nTytuł: Czynsz\nReferencje własne zleceniodawcy: SAGE0000066666</description><amount curr=\"PLN\">-50.50</amount><ending-balance curr=\"PLN\">1099.50</ending-balance></operation>\n" +
                "<operation><exec-date>2020-01-02</exec-date><order-date>2020-01-02</order-date><type>Przelew na rachunek</type><description>Rachunek nadawcy: 27114020040000300201355387\n" +
                "Nazwa nadawcy: FIRMA ŁÓDŹ\nAdres nadawcy: ul. Długa 1\nTytuł: Faktura 1</description><amount curr=\"PLN\">150.00</amount><ending-balance curr=\"PLN\">1150.00</ending-balance></operation>\n" +
                "</operations>\n</account-history>\n";

            var statement = ImportSingle(new Import_XML_PKO(), Encoding.UTF8, file);

            // The account keeps its PL prefix as written in the file.
            Assert.AreEqual("PL61109010140000071219812874", statement.Header.AccountNumber);
            // The number is built from the since and to dates without dashes, joined by a hyphen.
            Assert.AreEqual("20200101-20200131", statement.Header.StatementNumber);
            // The opening balance is worked back from the oldest operation: ending balance 1150.00
            // minus its amount 150.00 gives 1000.00. The closing balance is the newest ending
            // balance, 1099.50.
            Assert.AreEqual(1000.00m, statement.Header.OpenBalance.Balance);
            Assert.AreEqual(1099.50m, statement.Footer.CloseBalance.Balance);
            var operations = statement.BankOperations.ToList();
            Assert.AreEqual(2, operations.Count);
            // The operations come back reversed into date order, so index 0 is the 2020-01-02
            // credit.
            Assert.AreEqual(150.00m, operations[0].Amount);
            Assert.AreEqual(new DateTime(2020, 1, 2), operations[0].AccountingDate);
            // Only the start is fixed, so anything appended after the title line does not break
            // the test.
            StringAssert.StartsWith(operations[0].Title, "Faktura 1");
            Assert.AreEqual("FIRMA ŁÓDŹ", operations[0].ContractorName.Trim());
            Assert.AreEqual("27114020040000300201355387", operations[0].ContractorAccount);
            Assert.AreEqual(-50.50m, operations[1].Amount);
            Assert.AreEqual(BankOperationType.D, operations[1].OperationSign);
            // Description lines after Tytuł are joined to the title with "; ". The value after the
            // own-reference label is also copied to ClientReference.
            Assert.AreEqual("Czynsz; Referencje własne zleceniodawcy: SAGE0000066666", operations[1].Title);
            Assert.AreEqual("SAGE0000066666", operations[1].ClientReference);
            Assert.AreEqual("34109010140000071219812875", operations[1].ContractorAccount);
        }
    }
}
