using System;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankHelperTest
    {
        private static readonly string[] DebitCodes = { "WN", "WINIEN", "DEBIT", "DEBET" };
        private static readonly string[] CreditCodes = { "MA", "CREDIT", "KREDYT" };

        [TestMethod]
        public void SplitPaymentTitle_SentAndReadBack_GivesSameValues()
        {
            string canonical = BankHelper.GetSplitPaymentCanonicalString(1234.5m, "123-456-32-18", "FV 1/2024");
            Assert.AreEqual("/VAT/1234,50/IDC/123-456-32-18/INV/FV 1/2024/TXT/", canonical);

            decimal vat = 0;
            string idc = null, inv = null, idp = null, clientReference = null, title = null, additionalInfo = null, error = null;
            bool detected = BankHelper.ParseSplitPayment(canonical + "Zapłata SAGE0000000123", true,
                ref vat, ref idc, ref inv, ref idp, ref clientReference, ref title, ref additionalInfo, ref error);

            Assert.IsTrue(detected);
            Assert.IsNull(error);
            Assert.AreEqual(1234.50m, vat);
            Assert.AreEqual("1234563218", idc);
            Assert.AreEqual("FV 1/2024", inv);
            Assert.IsNull(idp);
            Assert.AreEqual("SAGE0000000123", clientReference);
            Assert.AreEqual("Zapłata", title);
        }

        [TestMethod]
        public void ParseSplitPayment_ReportsBadSectionAndIgnoresPlainTitle()
        {
            decimal vat = 0;
            string idc = null, inv = null, idp = null, clientReference = null, title = null, additionalInfo = null, error = null;

            Assert.IsTrue(BankHelper.ParseSplitPayment("/VAT/12,00/IDC/1234563218/INV/", false,
                ref vat, ref idc, ref inv, ref idp, ref clientReference, ref title, ref additionalInfo, ref error));
            StringAssert.StartsWith(error, "Nieprawidłowy numer faktury w sekcji /INV/.");

            error = null;
            Assert.IsFalse(BankHelper.ParseSplitPayment("Zapłata za fakturę FV 1/2024", false,
                ref vat, ref idc, ref inv, ref idp, ref clientReference, ref title, ref additionalInfo, ref error));
            Assert.IsNull(error);
        }

        [TestMethod]
        public void ClientReference_FoundInTitleAndRecognised()
        {
            string reference = BankHelper.ExtractClientReference("Faktura 12 S A G E 0000 000 123", out string rest);

            Assert.AreEqual("SAGE0000000123", reference);
            Assert.AreEqual("Faktura 12 ", rest);
            Assert.IsTrue(BankHelper.IsClientReference(reference));
            Assert.IsFalse(BankHelper.IsClientReference("SAGE00001"));
            Assert.IsFalse(BankHelper.IsClientReference("NONREF"));
            Assert.AreEqual(string.Empty, BankHelper.ExtractClientReference("Bez numeru", out rest));
            Assert.AreEqual("Bez numeru", rest);
        }

        [TestMethod]
        public void AccountNumber_GetsPLPrefixAndValidatesAsIban()
        {
            const string nrb = "61109010140000071219812874";
            string cleaned = BankHelper.RegexCleanAccountNumber.Replace("61 1090-1014 0000 0712 1981 2874", string.Empty);
            Assert.AreEqual(nrb, cleaned);

            // As Export_BankService.GetAccountIdentification: the PL prefix is added only when the number has no country prefix.
            Assert.AreEqual(string.Empty, BankHelper.RegexBankAccountPL.Match(nrb).Groups["COUNTRY_PREFIX"].Value);
            Assert.AreEqual("PL" + nrb, BankHelper.AddPrefixPL(nrb));
            Assert.AreEqual("PL" + nrb, BankHelper.AddPrefixPL("PL" + nrb));
            Assert.AreEqual("DE89370400440532013000", BankHelper.AddPrefixPL("DE89370400440532013000"));

            Assert.IsTrue(BankHelper.ValidateIbanAccount("PL" + nrb));
            Assert.IsTrue(BankHelper.ValidateIbanAccount("DE89 3704 0044 0532 0130 00"));
            Assert.IsFalse(BankHelper.ValidateIbanAccount("PL62109010140000071219812874"));
            Assert.IsFalse(BankHelper.ValidateIbanAccount(nrb));
            Assert.AreEqual(nrb, BankHelper.RemovePrefixPL("PL" + nrb));
        }

        [TestMethod]
        public void CsvFields_SignQuotationDateAndAmount()
        {
            Assert.AreEqual(BankOperationType.D, BankHelper.ParseOperationSign("WN", DebitCodes, CreditCodes, false));
            Assert.AreEqual(BankOperationType.C, BankHelper.ParseOperationSign("KREDYT", DebitCodes, CreditCodes, false));
            Assert.AreEqual(BankOperationType.empty, BankHelper.ParseOperationSign("X", DebitCodes, CreditCodes, false));
            Assert.ThrowsException<FormatException>(() => BankHelper.ParseOperationSign("X", DebitCodes, CreditCodes, true));

            Assert.AreEqual("Firma \"ABC\" sp. z o.o.", BankHelper.RemoveQuotation("\"Firma \"\"ABC\"\" sp. z o.o.\"", '"', true));
            Assert.AreEqual("PLN", BankHelper.RemoveQuotationSimple(" \"PLN\" ", '"', true));
            Assert.AreEqual("bez cudzysłowu", BankHelper.RemoveQuotation("bez cudzysłowu", '"', true));

            Assert.AreEqual(new DateTime(2024, 3, 5), BankHelper.ParseDate("05.03.2024", new[] { "yyyy-MM-dd", "dd.MM.yyyy" }));
            Assert.AreEqual(-1234.56m, BankHelper.ParseDecimal("-1234,56", new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = " " }));
        }

        [TestMethod]
        public void CountryCode_NormalizedOrResolvedFromName()
        {
            Assert.AreEqual("DE", BankHelper.NormalizeCountryCode(" de "));
            Assert.IsNull(BankHelper.NormalizeCountryCode("POL"));
            Assert.AreEqual("PL", BankHelper.ResolveCountryCodeFromDictionary("POL"));
            Assert.AreEqual("DE", BankHelper.ResolveCountryCodeFromDictionary("Germany"));
            Assert.IsNull(BankHelper.ResolveCountryCodeFromDictionary("Atlantyda"));
        }
    }
}
