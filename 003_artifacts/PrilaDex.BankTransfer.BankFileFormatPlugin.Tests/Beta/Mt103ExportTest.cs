/*
 * Checks the PKO MT103 export of one currency transfer, encoded in code page 852, by looking for
 * each tagged field in the output text.
 */
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class Mt103ExportTest
    {
        [TestMethod]
        public void Export_WritesHeaderAndTransferFields()
        {
            var transfer = TestTransfers.Fill(new BankTransferCurrencyDocument(), 1234.56m, "USD", "DE89370400440532013000", "COBADEFFXXX");
            transfer.Title = "Invoice 12";
            transfer.Charges = TransferCharge.OUR;

            string text = TestTransfers.Export(new Export_MT103_PKO(), Encoding.GetEncoding(852), transfer);

            // The file opens with :01: holding the ExportId of 7 set by Fill. :02: is the total
            // with a decimal comma, and :03: is the transfer count.
            StringAssert.StartsWith(text, ":01:7");
            StringAssert.Contains(text, ":02:1234,56");
            StringAssert.Contains(text, ":03:1");
            StringAssert.Contains(text, ":20:REF1");
            // :32A: joins the realization date as yyMMdd (2020-01-15 → 200115), the currency and
            // the amount.
            StringAssert.Contains(text, ":32A:200115USD1234,56");
            // The ordering account is written with a PL country prefix.
            StringAssert.Contains(text, ":50A:PL61109010140000071219812874");
            StringAssert.Contains(text, ":57A:COBADEFFXXX");
            StringAssert.Contains(text, ":59:/DE89370400440532013000");
            StringAssert.Contains(text, ":70:Invoice 12");
            // TransferCharge.OUR is written under :71A: by its own name.
            StringAssert.Contains(text, ":71A:OUR");
            StringAssert.Contains(text, "-}");
        }
    }
}
