/*
 * Checks that the Credit Agricole CSV export writes a '#' header row and then one quoted,
 * comma-separated record per transfer, with CRLF after each line. A plain transfer gets type 1 and
 * a tax transfer gets type 3.
 */
using System;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.CreditAgricole;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class CsvExportTest
    {
        [TestMethod]
        public void ExportCreditAgricole_WritesHeaderThenOneRecordPerTransfer()
        {
            var transfer = TestTransfers.Fill(new BankTransferPlainDocument(), 150.00m, "PLN", "27114020040000300201355387");
            transfer.Title = "Faktura 1";
            var tax = TestTransfers.Fill(new BankTransferUsDocument(), 100m, "PLN", "27114020040000300201355387");
            tax.PrincipalIdentifierType = "N";
            tax.PrincipalIdentifier = "1234563218";
            tax.PeriodType.PeriodValue = "20M01";
            tax.FormSymbol = "VAT7";
            // A null recipient street on the tax transfer must not make the export fail, because
            // Export asserts result.Success.
            tax.Recipient.Street = null;

            string[] lines = TestTransfers.Export(new Export_CSV_CreditAgricole(), Encoding.GetEncoding(1250), transfer, tax)
                .Split(new[] { "\r\n" }, StringSplitOptions.None);

            // The output has a header, two records and a final CRLF, so the split gives four
            // parts, and the last part is empty.
            Assert.AreEqual(4, lines.Length);
            StringAssert.StartsWith(lines[0], "#\"Typ przelewu\",\"Data realizacji przelewu\",\"Kwota w PLN\",\"Numer rachunku zleceniodawcy\",");
            // The amount is written with a dot and two decimals, and the date as yyyy-MM-dd. The
            // post code and place are joined into one field, and the second name field and the
            // unused trailing title fields are empty quoted strings.
            Assert.AreEqual("1,\"2020-01-15\",150.00,\"61109010140000071219812874\",\"FIRMA SP Z O O\",\"\",\"ul. Polna 1\",\"00-001 Warszawa\"," +
                            "\"27114020040000300201355387\",\"JAN KOWALSKI\",\"\",\"ul. Lesna 2\",\"00-002 Krakow\",\"Faktura 1\",\"\",\"\",\"\",\"\"", lines[1]);
            StringAssert.StartsWith(lines[2], "3,\"2020-01-15\",100.00,\"61109010140000071219812874\",");
            // The identifier type and the identifier are joined into one field ("N" +
            // "1234563218").
            StringAssert.Contains(lines[2], ",\"N1234563218\",\"20M01\",\"VAT7\",\"\",");
            Assert.AreEqual("", lines[3]);
        }
    }
}
