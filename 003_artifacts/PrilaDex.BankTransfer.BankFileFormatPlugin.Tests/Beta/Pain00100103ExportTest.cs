/*
 * Exports one currency transfer through the mBank pain.001.001.03 format, parses the result as XML
 * and checks the ISO 20022 elements for count, debtor, amount, charges, creditor and remittance.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class Pain00100103ExportTest
    {
        /// <summary>
        /// Every element lookup must use this namespace; a bare name would match nothing, and
        /// Single would then throw.
        /// </summary>
        private static readonly XNamespace Ns = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";

        [TestMethod]
        public void Export_WritesCurrencyTransferAsPain001()
        {
            var transfer = TestTransfers.Fill(new BankTransferCurrencyDocument(), 1234.56m, "USD", "DE89370400440532013000", "COBADEFFXXX");
            transfer.Title = "Invoice 12";
            transfer.Charges = TransferCharge.OUR;

            var xml = XDocument.Parse(TestTransfers.Export(new Export_Pain00100103_mBank_BRE(), Encoding.UTF8, transfer));

            Assert.AreEqual(Ns + "Document", xml.Root.Name);
            Assert.AreEqual("1", xml.Descendants(Ns + "NbOfTxs").Single().Value);
            // The debtor IBAN comes without the PL prefix that the account passed in by Export
            // carries.
            Assert.AreEqual("PL61109010140000071219812874", xml.Descendants(Ns + "DbtrAcct").Single().Descendants(Ns + "IBAN").Single().Value);
            var tx = xml.Descendants(Ns + "CdtTrfTxInf").Single();
            var amount = tx.Element(Ns + "Amt").Element(Ns + "InstdAmt");
            Assert.AreEqual("USD", (string)amount.Attribute("Ccy"));
            // The decimal cast parses the element text, so the amount must be written with a dot,
            // for example 1234.56.
            Assert.AreEqual(1234.56m, (decimal)amount);
            Assert.AreEqual("REF1", tx.Element(Ns + "PmtId").Element(Ns + "EndToEndId").Value);
            // TransferCharge.OUR is mapped to DEBT, the ISO 20022 code for all charges borne by
            // the debtor.
            Assert.AreEqual("DEBT", tx.Element(Ns + "ChrgBr").Value);
            Assert.AreEqual("COBADEFFXXX", tx.Element(Ns + "CdtrAgt").Descendants(Ns + "BIC").Single().Value);
            Assert.AreEqual("DE89370400440532013000", tx.Element(Ns + "CdtrAcct").Descendants(Ns + "IBAN").Single().Value);
            // The currency transfer is marked with the proprietary purpose FRGN.
            Assert.AreEqual("FRGN", tx.Element(Ns + "Purp").Element(Ns + "Prtry").Value);
            Assert.AreEqual("Invoice 12", tx.Element(Ns + "RmtInf").Element(Ns + "Ustrd").Value);
        }
    }
}
