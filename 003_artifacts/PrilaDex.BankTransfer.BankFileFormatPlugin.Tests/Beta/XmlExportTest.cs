/*
 * Exports one plain transfer and one tax transfer through the Deutsche Bank XML format and parses
 * the output with XDocument. The test checks the record order and the field values. It also checks
 * how the tax identifiers and a long additional-info text spread over the text and name elements.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.DeutscheBank;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class XmlExportTest
    {
        [TestMethod]
        public void ExportDeutscheBank_WritesPlainAndTaxTransfers()
        {
            // The date, principal account, address and REF1 asserted below come from
            // TestTransfers.Fill, not from this test.
            var transfer = TestTransfers.Fill(new BankTransferPlainDocument(), 1234.56m, "PLN", "27114020040000300201355387");
            transfer.Title = "Faktura 1 & 2";
            transfer.Recipient.Name = "JAN KOWALSKI & SYN";
            var tax = TestTransfers.Fill(new BankTransferUsDocument(), 100m, "PLN", "27114020040000300201355387");
            tax.PrincipalIdentifierType = "N";
            tax.PrincipalIdentifier = "1234563218";
            tax.PeriodType.PeriodValue = "20M01";
            tax.FormSymbol = "VAT7";
            tax.ReferenceNumber = "REF2";
            // These 108 characters split into 35, 35, 35 and 3 characters, which the asserts
            // expect in NAZWA_NAD1 and NAZWA_NAD4.
            tax.AdditionalInfo = new string('A', 35) + new string('B', 35) + new string('C', 35) + "DDD";

            // Parsing would fail on an unescaped ampersand. Value returns unescaped text, so the
            // names are compared with a plain "&".
            var xml = XDocument.Parse(TestTransfers.Export(new Export_XML_DB(), Encoding.GetEncoding("iso-8859-2"), transfer, tax));

            Assert.AreEqual("PRZELEWY", xml.Root.Name.LocalName);
            var records = xml.Root.Elements("PRZELEW").ToList();
            Assert.AreEqual(2, records.Count);
            Assert.AreEqual("20200115", records[0].Element("DATA").Value);
            Assert.AreEqual("61109010140000071219812874", records[0].Element("rach_obc").Value);
            Assert.AreEqual("27114020040000300201355387", records[0].Element("RACHUNEK").Value);
            Assert.AreEqual("JAN KOWALSKI & SYN", records[0].Element("NAZWA1").Value);
            Assert.AreEqual("ul. Lesna 2", records[0].Element("NAZWA3").Value);
            Assert.AreEqual("00-002 Krakow", records[0].Element("NAZWA4").Value);
            Assert.AreEqual("1234,56", records[0].Element("KWOTA").Value);
            Assert.AreEqual("Faktura 1 & 2", records[0].Element("TRESC1").Value);
            Assert.AreEqual("REF1", records[0].Element("REFERENCJE").Value);
            // The tax record puts the identifier type N before the identifier, the period and form
            // symbol in the second line, and an empty /TXT/ in the third.
            Assert.AreEqual("/TI/N1234563218", records[1].Element("TRESC1").Value);
            Assert.AreEqual("/OKR/20M01/SFP/VAT7", records[1].Element("TRESC2").Value);
            Assert.AreEqual("/TXT/", records[1].Element("TRESC3").Value);
            Assert.AreEqual("REF2", records[1].Element("REFERENCJE").Value);
            Assert.AreEqual(new string('A', 35), records[1].Element("NAZWA_NAD1").Value);
            Assert.AreEqual("DDD", records[1].Element("NAZWA_NAD4").Value);
        }
    }
}
