/*
 * Checks the NBP VideoTEL export in two ways. First, through the interface map, it checks which
 * class implements the send call. Then it exports US, ZUS and plain transfers and compares the
 * quoted, space-separated text that comes back. Each transfer goes through FromNbp, which makes
 * sure the NBP principal account is registered in the bank account service and sets it on the
 * transfer. Output is decoded as Windows-1250 and split on Environment.NewLine.
 */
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
            // The interface map pairs each IBankTransfersSendFormat method with the method that
            // actually runs for this class.
            var map = typeof(global::BankTransfer.BankFileFormatPlugin.Beta.NBP.Export_VideoTEL_NBP).GetInterfaceMap(typeof(IBankTransfersSendFormat));
            // FindIndex gives the slot of SendBankTransfersToBank in InterfaceMethods, and
            // TargetMethods uses the same index.
            int index = System.Array.FindIndex(map.InterfaceMethods, m => m.Name == nameof(IBankTransfersSendFormat.SendBankTransfersToBank));

            // The test passes only when Export_VideoTEL_NBP itself declares the method that runs,
            // not a base class.
            Assert.AreEqual(typeof(global::BankTransfer.BankFileFormatPlugin.Beta.NBP.Export_VideoTEL_NBP), map.TargetMethods[index].DeclaringType);
        }

        /// <summary>
        /// This number is written into each transfer's principal and appears as the eighth field of
        /// the plain record asserted at the end.
        /// </summary>
        private const string NbpAccount = "95101000000000000000000777";

        /// <summary>The transfer filled, from the company's NBP account.</summary>
        private static T FromNbp<T>(T transfer, decimal amount) where T : BankTransferDocument
        {
            IBankAccount account;
            // The lookup must succeed even when the account is missing. A missing account shows up
            // as a null account, not as a failed result.
            Assert.IsTrue(FBankAccounts.GetBankAccountByAccountNo(NbpAccount, out account).Success);
            // The account is saved only when absent, so repeated runs against the same store find
            // the existing one instead of saving another.
            if (account == null)
                Assert.IsTrue(FBankAccounts.SaveBankAccount(new CBankAccount("Rachunek NBP", "NBP", NbpAccount) { Currency = "PLN" }).Success);
            TestTransfers.Fill(transfer, amount, "PLN", "27114020040000300201355387");
            // This runs after Fill so that the NBP number replaces whatever principal account Fill
            // set.
            transfer.Principal.Account = NbpAccount;
            return transfer;
        }

        [TestMethod]
        public void Export_UsAndZusTransfers_EachWritesItsRecord()
        {
            var us = FromNbp(new BankTransferUsDocument { PrincipalIdentifier = "1234563218", PrincipalIdentifierType = "N", FormSymbol = "VAT7", ObligationIdentification = "" }, 50m);
            us.PeriodType.PeriodType = BankTransferUsDocument.TPeriodType.M;
            us.PeriodType.PeriodValue = "24M05";
            var zus = FromNbp(new BankTransferZusDocument { PayerNIPIdentifier = "1234563218", PayerIdentifierType = "R", PayerIdentifier = "123456785",
                PaymentType = BankTransferZusDocument.TPaymentType.S, Period = "202405", DeclarationNumber = "01", DecisionNumber = "" }, 60m);

            // Both documents go into one export call, so the US and ZUS sections must follow each
            // other in one text.
            string text = TestTransfers.Export(new global::BankTransfer.BankFileFormatPlugin.Beta.NBP.Export_VideoTEL_NBP(), Encoding.GetEncoding(1250), us, zus);

            // each after its kind's header and date lines, with no title
            var lines = text.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);
            // Each kind takes three lines: its header at index 0, the date line at 1 and the
            // record at 2 for US, then 3, 4 and 5 for ZUS.
            Assert.AreEqual("\"PUS\" \"1\" ", lines[0]);
            StringAssert.StartsWith(lines[2], "\"Nazwa banku\" \"JAN KOWALSKI\" \"27114020040000300201355387\" 0 50.00 ");
            // Nine marks are four empty title lines joined by three separators, which matches the
            // empty title of a US transfer.
            StringAssert.Contains(lines[2], "\"?????????\" \"PLN\"");
            Assert.AreEqual("\"ZUS\" \"1\" ", lines[3]);
            StringAssert.StartsWith(lines[5], "\"Nazwa banku\" \"JAN KOWALSKI\" \"27114020040000300201355387\" 0 60.00 ");
        }

        [TestMethod]
        public void Export_WritesOneQuotedLinePerTransferWithTheAccountName()
        {
            var transfer = FromNbp(new BankTransferPlainDocument(), 150.00m);
            transfer.Title = "Faktura 1";

            // the title is four lines joined by "???", as the NBP statement file reads them
            string text = TestTransfers.Export(new global::BankTransfer.BankFileFormatPlugin.Beta.NBP.Export_VideoTEL_NBP(), Encoding.GetEncoding(1250), transfer);

            // Amounts use a dot as the decimal separator, here 150.00. The record ends with a
            // space before the line break.
            Assert.AreEqual("\"Nazwa banku\" \"JAN KOWALSKI\" \"27114020040000300201355387\" 0 150.00 \"NBP\" \"Rachunek NBP\" \"95101000000000000000000777\" " +
                            "\"Faktura 1?????????\" \"PLN\" \"Odbiorca\" \"JAN KOWALSKI\" \"0\" \"REF1\" " + System.Environment.NewLine, text);
        }
    }
}
