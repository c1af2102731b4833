using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.PKO.Tests
{
    [TestClass]
    public class Import_eConnect_PKO_Test
    {
    }
}
