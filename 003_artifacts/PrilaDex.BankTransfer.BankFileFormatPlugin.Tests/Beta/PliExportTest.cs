/*
 * Checks the comma-separated plain-transfer records of the VW Bank PLI and mBank text exports, and
 * the /SFP/ form-symbol part of the mBank tax description.
 */
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank.Transfers;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class PliExportTest
    {
        [TestMethod]
        public void Export_WritesPlainTransferRecord()
        {
            var transfer = TestTransfers.Fill(new BankTransferPlainDocument(), 150.00m, "PLN", "27114020040000300201355387");
            transfer.Title = "Faktura 1";

            string text = TestTransfers.Export(new Export_PLI_VWBank(), Encoding.GetEncoding("iso-8859-2"), transfer);

            // PLI writes the date as yyyyMMdd and the amount in grosze (150.00 → 15000). 10901014
            // is characters 3 to 10 of the principal account 61109010140000071219812874.
            StringAssert.StartsWith(text, "110,20200115,15000,10901014,0,");
            StringAssert.Contains(text, "61109010140000071219812874");
            StringAssert.Contains(text, "27114020040000300201355387");
            StringAssert.Contains(text, "Faktura 1");
        }

        [TestMethod]
        public void MBankUsBuilder_WritesFormSymbolUnderSfp()
        {
            var transfer = TestTransfers.Fill(new BankTransferUsDocument(), 100m, "PLN", "27114020040000300201355387");
            transfer.PrincipalIdentifierType = "N";
            transfer.PrincipalIdentifier = "1234563218";
            transfer.PeriodType.PeriodValue = "20M01";
            transfer.FormSymbol = "VAT7";

            // The builder is called directly, so only the tax description is checked, without the
            // full export around it.
            string description = new TransferUsExportBuilder().WriteDescriptionField(transfer);

            StringAssert.Contains(description, "\"/SFP/VAT7\"");
        }

        [TestMethod]
        public void MBankTxt_WritesPlainRecordThroughItsBuilder()
        {
            var transfer = TestTransfers.Fill(new BankTransferPlainDocument(), 150.00m, "PLN", "27114020040000300201355387");
            transfer.Title = "Faktura 1";

            string text = TestTransfers.Export(new Export_TXT_mBank(), Encoding.GetEncoding(852), transfer);

            StringAssert.StartsWith(text, "110,");
            // Unlike PLI, the mBank record keeps the amount as 150.00. The principal name is
            // followed by a space, with more text after it in the same quoted field.
            StringAssert.Contains(text, ",150.00,10901014,0,61109010140000071219812874,27114020040000300201355387,\"FIRMA SP Z O O ");
            StringAssert.Contains(text, "\",\"JAN KOWALSKI ");
            // 11402004 is characters 3 to 10 of the recipient account 27114020040000300201355387.
            // The fixed "51" and the reference REF1 from Fill follow the title fields.
            StringAssert.Contains(text, "\",0,11402004,\"Faktura 1\",\"\",\"\",\"51\",\"REF1\",,");
            StringAssert.StartsWith(text, "110,20200115,", "the execution date is the transfer's realization date");
        }
    }
}
