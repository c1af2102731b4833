using System;
using System.Text;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankTransferDocumentTest
    {
        private static T Fill<T>(T transfer) where T : BankTransferDocument
        {
            transfer.Guid = Guid.NewGuid();
            transfer.ReferenceNumber = "SYMF0000000042";
            transfer.Amount = 123.45m;
            transfer.RealizationDate = new DateTime(2024, 6, 3);
            transfer.Principal.Account = "61109010140000071219812874";
            transfer.Principal.Name = "Firma";
            transfer.Recipient.Account = "PL27114020040000300201355387";
            transfer.Recipient.Name = "Odbiorca";
            transfer.Recipient.Place = "Warszawa";
            return transfer;
        }

        /// <summary>The transfer copied as the repository copies it, and written to XML and read back by the provider.</summary>
        private static T[] CopyAndRoundTrip<T>(T transfer) where T : BankTransferDocument
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
                transfer.WriteXml(writer);
            var xml = new XmlDocument();
            xml.LoadXml(sb.ToString());

            var provider = new BankTransferDocumentProvider();
            Assert.IsTrue(provider.ValidateDocument(new XmlNodeReader(xml)).Success, sb.ToString());
            var read = (T)provider.CreateDocument(xml);
            var copy = (T)provider.CreateDocument(transfer);

            foreach (var t in new[] { copy, read })
            {
                Assert.AreEqual(transfer.TypeId.GuidId, t.TypeId.GuidId);
                Assert.AreEqual(transfer.Guid, t.Guid);
                Assert.AreEqual("SYMF0000000042", t.ReferenceNumber);
                Assert.AreEqual(123.45m, t.Amount);
                Assert.AreEqual(new DateTime(2024, 6, 3), t.RealizationDate);
                Assert.AreEqual(transfer.Currency, t.Currency);
                Assert.AreEqual("61109010140000071219812874", t.Principal.Account);
                Assert.AreEqual("Odbiorca", t.Recipient.Name);
                Assert.AreEqual("Warszawa", t.Recipient.Place);
            }
            return new[] { copy, read };
        }

        [TestMethod]
        public void EachTransferType_KeepsItsFields_InAttributesAndXml()
        {
            var plain = Fill(new BankTransferPlainDocument { Title = "Faktura 1/2024", VatTransfer = true, VatTransferAmount = 23.08m,
                VatTransferNIP = "1234563218", VatTransferInvoiceNumber = "FV 1/2024", VatTransferPaymentID = "ID1", WhiteList = true, WhiteListDate = new DateTime(2024, 6, 1) });
            foreach (var t in CopyAndRoundTrip(plain))
            {
                Assert.AreEqual("Faktura 1/2024", t.Title);
                Assert.IsTrue(t.VatTransfer);
                Assert.AreEqual(23.08m, t.VatTransferAmount);
                Assert.AreEqual("FV 1/2024", t.VatTransferInvoiceNumber);
                Assert.AreEqual("1234563218", t.VatTransferNIP);
                Assert.AreEqual("ID1", t.VatTransferPaymentID);
                Assert.AreEqual(true, t.WhiteList);
                Assert.AreEqual(new DateTime(2024, 6, 1), t.WhiteListDate);
            }

            var us = Fill(new BankTransferUsDocument { PrincipalIdentifier = "1234563218", PrincipalIdentifierType = "N", FormSymbol = "VAT7", ObligationIdentification = "1" });
            us.PeriodType.PeriodType = BankTransferUsDocument.TPeriodType.M;
            us.PeriodType.PeriodValue = "24M05";
            foreach (var t in CopyAndRoundTrip(us))
            {
                Assert.AreEqual("N", t.PrincipalIdentifierType);
                Assert.AreEqual("1234563218", t.PrincipalIdentifier);
                Assert.AreEqual("VAT7", t.FormSymbol);
                Assert.AreEqual("1", t.ObligationIdentification);
                Assert.AreEqual(BankTransferUsDocument.TPeriodType.M, t.PeriodType.PeriodType);
                Assert.AreEqual("24M05", t.PeriodType.PeriodValue);
            }

            var zus = Fill(new BankTransferZusDocument { PayerNIPIdentifier = "1234563218", PayerIdentifierType = "R", PayerIdentifier = "123456785",
                PaymentType = BankTransferZusDocument.TPaymentType.U, Period = "202405", DeclarationNumber = "01", DecisionNumber = "1234567890123" });
            foreach (var t in CopyAndRoundTrip(zus))
            {
                Assert.AreEqual("1234563218", t.PayerNIPIdentifier);
                Assert.AreEqual("R", t.PayerIdentifierType);
                Assert.AreEqual("123456785", t.PayerIdentifier);
                Assert.AreEqual("U", t.PaymentType.ToString());
                Assert.AreEqual("202405", t.Period);
                Assert.AreEqual("01", t.DeclarationNumber);
                Assert.AreEqual("1234567890123", t.DecisionNumber);
            }

            var currency = Fill(new BankTransferCurrencyDocument { Title = "Invoice 7", Charges = TransferCharge.SHA, Currency = "USD" });
            currency.Recipient.SwiftBicCode = "BOFAUS3N";
            foreach (var t in CopyAndRoundTrip(currency))
            {
                Assert.AreEqual("Invoice 7", t.Title);
                Assert.AreEqual(TransferCharge.SHA, t.Charges);
                Assert.AreEqual("BOFAUS3N", t.Recipient.SwiftBicCode);
            }

            var sepa = Fill(new BankTransferSepaDocument { Title = "SEPA 1", Currency = "EUR" });
            foreach (var t in CopyAndRoundTrip(sepa))
                Assert.AreEqual("SEPA 1", t.Title);
        }
    }
}
