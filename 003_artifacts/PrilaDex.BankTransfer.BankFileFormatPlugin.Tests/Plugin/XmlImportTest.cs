/*
 * Reads XML statements in the WYCIAGI layout with the Getin and BOS import formats. The shared
 * Getin statement carries a space as thousands separator, a credit, a debit and an RC storno. One
 * BOS case removes the empty contractor account elements, and another builds two one-day
 * statements in a single file to check that each is read separately.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Tests
{
    [TestClass]
    public class XmlImportTest
    {
        /// <summary>
        /// The balances agree: 1000.00 + 1150.00 - 50.50 - 5.00 = 2094.50. Amounts such as "1
        /// 150,00" use a space for thousands and a comma for decimals.
        /// </summary>
        private const string GetinStatement =
            "<?xml version=\"1.0\" encoding=\"ISO-8859-2\"?>\r\n" +
            "<WYCIAGI>\r\n" +
            "<WYCIAG data=\"2024-01-01 - 2024-01-31\" rachunek=\"PL61109010140000071219812874\" waluta=\"PLN\">\r\n" +
            "<SALDO_OTWARCIA><STRONA>C</STRONA><KWOTA>1 000,00</KWOTA></SALDO_OTWARCIA>\r\n" +
            "<OPERACJA><POZYCJA>1</POZYCJA><DATA_WALUTY>2024-01-02</DATA_WALUTY><DATA_KSIEGOWANIA>2024-01-03</DATA_KSIEGOWANIA>" +
            "<OPIS>PRZELEW</OPIS><RACHUNEK>27114020040000300201355387</RACHUNEK><STRONA>C</STRONA>" +
            "<NAZWA1>Paweł Żak</NAZWA1><NAZWA3>ul. Leśna 2</NAZWA3><TRESC1>Faktura 1</TRESC1><KWOTA>1 150,00</KWOTA></OPERACJA>\r\n" +
            "<OPERACJA><POZYCJA>2</POZYCJA><DATA_WALUTY>2024-01-04</DATA_WALUTY>" +
            "<OPIS>OPLATA</OPIS><RACHUNEK></RACHUNEK><STRONA>D</STRONA><TRESC1>Prowizja</TRESC1><KWOTA>50,50</KWOTA></OPERACJA>\r\n" +
            "<OPERACJA><POZYCJA>3</POZYCJA><DATA_WALUTY>2024-01-04</DATA_WALUTY><OPIS>STORNO</OPIS><RACHUNEK></RACHUNEK><STRONA>RC</STRONA><KWOTA>5,00</KWOTA></OPERACJA>\r\n" +
            "<SALDO_ZAMKNIECIA><STRONA>C</STRONA><KWOTA>2 094,50</KWOTA></SALDO_ZAMKNIECIA>\r\n" +
            "</WYCIAG>\r\n" +
            "</WYCIAGI>\r\n";

        [TestMethod]
        public void Getin_ImportsStatementAndOperations()
        {
            var statement = PluginTestFiles.Import(new Import_XML_Getin(), GetinStatement, Encoding.GetEncoding("iso-8859-2")).Single();

            Assert.AreEqual(1000.00m, statement.Header.OpenBalance.Balance);
            Assert.AreEqual(new DateTime(2024, 1, 1), statement.Header.OpenBalance.Date);
            Assert.AreEqual(new DateTime(2024, 1, 31), statement.Footer.CloseBalance.Date);
            Assert.AreEqual(2094.50m, statement.Footer.CloseBalance.Balance);

            var operations = statement.BankOperations.ToList();
            Assert.AreEqual(3, operations.Count);
            Assert.AreEqual(1150.00m, operations[0].Amount);
            Assert.AreEqual(new DateTime(2024, 1, 2), operations[0].CurrencyDate);
            // The accounting date comes from DATA_KSIEGOWANIA. The second operation has none, and
            // its expected accounting date equals its value date, 2024-01-04.
            Assert.AreEqual(new DateTime(2024, 1, 3), operations[0].AccountingDate);
            Assert.AreEqual("Faktura 1", operations[0].Title);
            Assert.AreEqual("Paweł Żak", operations[0].ContractorName);
            Assert.AreEqual("ul. Leśna 2", operations[0].ContractorAddress);
            Assert.AreEqual(-50.50m, operations[1].Amount);
            Assert.AreEqual(new DateTime(2024, 1, 4), operations[1].AccountingDate);
            // DayOrder is taken from POZYCJA.
            Assert.AreEqual(2, operations[1].DayOrder);
            Assert.AreEqual(-5.00m, operations[2].Amount); // RC: storno of a credit, debit side
        }

        [TestMethod]
        public void Bos_OperationWithoutContractorAccount_IsRead()
        {
            // Removing the empty RACHUNEK elements leaves the second and third operations with no
            // account element at all.
            var text = GetinStatement.Replace("<RACHUNEK></RACHUNEK>", "");

            var statement = PluginTestFiles.Import(new Import_XML_BOS(), text, Encoding.GetEncoding("iso-8859-2")).Single();

            Assert.AreEqual(3, statement.BankOperations.Count());
            // A missing account is expected as an empty string, not null.
            Assert.AreEqual("", statement.BankOperations.Last().ContractorAccount);
        }

        [TestMethod]
        public void Getin_TwoStatementsInOneRead_EachReadAlone()
        {
            // The data attribute holds one date instead of a range. {0} sets both the day and the
            // balance, so day 1 has 1,00 and day 2 has 2,00. The template has no other braces for
            // string.Format to misread.
            const string day =
                "<WYCIAG data=\"2024-02-0{0}\" rachunek=\"PL61109010140000071219812874\" waluta=\"PLN\">" +
                "<SALDO_OTWARCIA><STRONA>C</STRONA><KWOTA>{0},00</KWOTA></SALDO_OTWARCIA><SALDO_ZAMKNIECIA><STRONA>C</STRONA><KWOTA>{0},00</KWOTA></SALDO_ZAMKNIECIA></WYCIAG>\r\n";
            string text = "<?xml version=\"1.0\" encoding=\"ISO-8859-2\"?>\r\n<WYCIAGI>\r\n" + string.Format(day, 1) + string.Format(day, 2) + "</WYCIAGI>\r\n";

            var statements = PluginTestFiles.Import(new Import_XML_Getin(), text, Encoding.GetEncoding("iso-8859-2")).ToList();

            Assert.AreEqual(2, statements.Count);
            // With a single date, the closing balance date is that same day, so the second
            // statement closes on 2024-02-02.
            Assert.AreEqual(new DateTime(2024, 2, 2), statements[1].Footer.CloseBalance.Date);
        }
    }
}
