using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankSystemParameterHelperTest
    {
        private class ParameterizedFormat : IBankFormat
        {
            public IIdentifier Id { get; set; }
            public string FormatName => "Format testowy";
            public string BankName => "Bank testowy";

            [BankSystemParameter("Kodowanie", "Kodowanie pliku.", EscapeTypeEnum.EscapeNone, null, null, EntryScopeEnum.Database)]
            public TargetEncodingEnum EncodingType { get; set; } = TargetEncodingEnum.UTF8_BOM;

            [BankSystemParameter("Numer referencyjny", "Numer referencyjny w tytule.", EscapeTypeEnum.EscapeNone, null, null, EntryScopeEnum.User)]
            public bool REF { get; set; }

            public string NotAParameter { get; set; }
        }

        [TestMethod]
        public void ScanAndApply_SetsFormatPropertiesFromBankSystemValues()
        {
            var parameters = BankSystemParameterHelper.ScanBankSystemParameters(new ParameterizedFormat());

            CollectionAssert.AreEquivalent(new[] { "EncodingType", "REF" }, parameters.Select(p => p.PropertyName).ToArray());
            BankSystemParameter encoding = parameters.Single(p => p.PropertyName == "EncodingType");
            Assert.AreEqual("Kodowanie", encoding.DisplayName);
            Assert.AreEqual("UTF8_BOM", encoding.ValueDefault);

            // As FBankSystem for " - REF" systems, then CBankSystem when it builds the format.
            parameters.Single(p => p.PropertyName == "REF").Value = true.ToString();
            encoding.Value = TargetEncodingEnum.CP_852.ToString();
            var format = new ParameterizedFormat();
            BankSystemParameterHelper.ApplyBankSystemParameters(format, parameters, null);

            Assert.IsTrue(format.REF);
            Assert.AreEqual(TargetEncodingEnum.CP_852, format.EncodingType);

            encoding.Value = "CP_999";
            BankSystemParameterHelper.ApplyBankSystemParameters(format, parameters, null);
            Assert.IsNotNull(encoding.ErrorText);
            Assert.AreEqual(TargetEncodingEnum.CP_852, format.EncodingType);
        }

        [TestMethod]
        public void ParameterNameForExAttributes_IsPerUserOnlyInUserScope()
        {
            var parameters = BankSystemParameterHelper.ScanBankSystemParameters(new ParameterizedFormat());

            Assert.AreEqual("OUT.EncodingType", BankSystemParameterHelper.GetParameterNameForExAttributes("OUT.", parameters.Single(p => p.PropertyName == "EncodingType"), "7"));
            Assert.AreEqual("OUT.REF.7", BankSystemParameterHelper.GetParameterNameForExAttributes("OUT.", parameters.Single(p => p.PropertyName == "REF"), "7"));
        }

        [TestMethod]
        public void TargetEncoding_MapsToCodePagesAndBack()
        {
            var expectedBytesOfZ = new[] { (TargetEncodingEnum.Windows_1250, 0xBF), (TargetEncodingEnum.CP_852, 0xBE), (TargetEncodingEnum.ISO_8859_2, 0xBF) };
            foreach (var (target, byteOfZ) in expectedBytesOfZ)
            {
                Encoding encoding = BankSystemParameterHelper.TargetEncodingEnumToEncoding(target);
                CollectionAssert.AreEqual(new[] { (byte)byteOfZ }, encoding.GetBytes("ż"), target.ToString());
                Assert.AreEqual(target, BankSystemParameterHelper.TargetEncodingEnumForEncoding(encoding));
            }

            Encoding withBom = BankSystemParameterHelper.TargetEncodingEnumToEncoding(TargetEncodingEnum.UTF8_BOM);
            Encoding withoutBom = BankSystemParameterHelper.TargetEncodingEnumToEncoding(TargetEncodingEnum.UTF8);
            Assert.AreEqual(3, withBom.GetPreamble().Length);
            Assert.AreEqual(0, withoutBom.GetPreamble().Length);
            Assert.AreEqual(TargetEncodingEnum.UTF8_BOM, BankSystemParameterHelper.TargetEncodingEnumForEncoding(withBom));
            Assert.AreEqual(TargetEncodingEnum.UTF8, BankSystemParameterHelper.TargetEncodingEnumForEncoding(withoutBom));
        }
    }
}
