/*
 * Checks that the PKO eConnect export writes a "Zlecenia" line and then one pipe-separated order
 * per transfer, with the date as MM/dd/yy.
 */
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class EConnectExportTest
    {
        [TestMethod]
        public void ExportPkoEConnect_WritesOrdersWithTitleAroundTheTypeFields()
        {
            var transfer = TestTransfers.Fill(new BankTransferPlainDocument(), 150.00m, "PLN", "27114020040000300201355387");
            transfer.Title = "Faktura 1/2020 za towary i uslugi w styczniu";

            // the title is cut every 35 characters: lines 1 and 2 before the type fields, 3 and 4 after them
            string text = TestTransfers.Export(new Export_eConnect_PKO(), Encoding.GetEncoding(1250), transfer);

            // The title splits into "Faktura 1/2020 za towary i uslugi w", which is exactly 35
            // characters, and " styczniu". The two parts after KRA|PLN|E are empty, so each is
            // written as a quoted single space.
            Assert.AreEqual("Zlecenia\r\n" +
                            "01/15/20|150.00|61109010140000071219812874|27114020040000300201355387|" +
                            "\"Faktura 1/2020 za towary i uslugi w\"|\" styczniu\"|KRA|PLN|E|\" \"|\" \"\r\n", text);
        }
    }
}
