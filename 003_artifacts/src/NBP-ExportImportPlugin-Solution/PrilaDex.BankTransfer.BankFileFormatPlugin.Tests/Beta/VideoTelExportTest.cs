using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service;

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
    }
}
