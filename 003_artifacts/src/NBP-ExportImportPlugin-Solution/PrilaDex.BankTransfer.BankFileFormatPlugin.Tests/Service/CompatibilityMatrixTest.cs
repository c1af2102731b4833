using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service.BankService;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class CompatibilityMatrixTest
    {
        [TestMethod]
        public void DeserializeApiRoot_ReadsSupportedBanksAndFormats()
        {
            const string json = @"{""lastUpdated"":""2026-01-02T03:04:05Z"",""apiVersion"":""v1"",
              ""endpoints"":{""payment"":{""path"":""/convert/payment"",""totalSupportedBanks"":1,
              ""supportedBanks"":[{""bankId"":""pko"",""displayName"":""PKO BP"",
              ""supportedSourceFormats"":[""pain.001.001.12-json""],""supportedTargetFormats"":[""elixir-0""]}]}}}";

            var matrix = CompatibilityMatrix.DeserializeApiRoot(json);

            Assert.AreEqual("v1", matrix.ApiVersion);
            var bank = matrix.Endpoints.Payment.SupportedBanks[0];
            Assert.AreEqual("pko", bank.BankId);
            Assert.AreEqual("elixir-0", bank.SupportedTargetFormats[0]);
            Assert.IsNull(matrix.Endpoints.Statement);
        }
    }
}
