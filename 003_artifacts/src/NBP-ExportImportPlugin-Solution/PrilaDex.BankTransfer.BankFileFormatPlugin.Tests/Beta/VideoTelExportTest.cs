using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.DocumentSystem;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class VideoTelExportTest
    {
        [TestMethod]
        public void SendBankTransfersToBank_ThroughInterfaceReachesTheSplitByType()
        {
            var map = typeof(global::BankTransfer.BankFileFormatPlugin.Beta.NBP.Export_VideoTEL_NBP).GetInterfaceMap(typeof(IBankTransfersSendFormat));
            int index = System.Array.FindIndex(map.InterfaceMethods, m => m.Name == nameof(IBankTransfersSendFormat.SendBankTransfersToBank));

            Assert.AreEqual(typeof(global::BankTransfer.BankFileFormatPlugin.Beta.NBP.Export_VideoTEL_NBP), map.TargetMethods[index].DeclaringType);
        }

        [TestMethod]
        public void Export_WritesOneQuotedLinePerTransferWithTheAccountName()
        {
            const string nbpAccount = "95101000000000000000000777";
            IBankAccount account;
            Assert.IsTrue(FBankAccounts.GetBankAccountByAccountNo(nbpAccount, out account).Success);
            if (account == null)
                Assert.IsTrue(FBankAccounts.SaveBankAccount(new CBankAccount("Rachunek NBP", "NBP", nbpAccount) { Currency = "PLN" }).Success);
            var transfer = TestTransfers.Fill(new BankTransferPlainDocument(), 150.00m, "PLN", "27114020040000300201355387");
            transfer.Principal.Account = nbpAccount;
            transfer.Title = "Faktura 1";

            // the title is four lines joined by "???", as the NBP statement file reads them
            string text = TestTransfers.Export(new global::BankTransfer.BankFileFormatPlugin.Beta.NBP.Export_VideoTEL_NBP(), Encoding.GetEncoding(1250), transfer);

            Assert.AreEqual("\"Nazwa banku\" \"JAN KOWALSKI\" \"27114020040000300201355387\" 0 150.00 \"NBP\" \"Rachunek NBP\" \"95101000000000000000000777\" " +
                            "\"Faktura 1?????????\" \"PLN\" \"Odbiorca\" \"JAN KOWALSKI\" \"0\" \"REF1\" " + System.Environment.NewLine, text);
        }
    }
}
