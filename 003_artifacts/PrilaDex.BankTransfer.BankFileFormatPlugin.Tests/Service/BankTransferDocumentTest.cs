/*
 * Round-trips each bank transfer type through XML. Fill sets the fields all transfers share, and
 * RoundTrip writes the transfer with WriteXml, validates and rebuilds it with
 * BankTransferDocumentProvider, and checks those shared fields. The test then checks the fields
 * specific to each type. If the provider rebuilds a document of another type, the cast in
 * RoundTrip fails.
 */
using System;
using System.Text;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankTransferDocumentTest
    {
        /// <summary>
        /// Sets the fields every transfer type shares. RoundTrip compares against the same
        /// literals, so a change here must also be made there.
        /// </summary>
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

        /// <summary>The transfer written to XML and read back by the provider.</summary>
        private static T RoundTrip<T>(T transfer) where T : BankTransferDocument
        {
            // The XML is written to a string and reloaded into an XmlDocument, the form that both
            // ValidateDocument, through an XmlNodeReader, and CreateDocument take.
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
                transfer.WriteXml(writer);
            var xml = new XmlDocument();
            xml.LoadXml(sb.ToString());

            var provider = new BankTransferDocumentProvider();
            // The written XML is used as the failure message, so a rejected document can be read
            // in the test output.
            Assert.IsTrue(provider.ValidateDocument(new XmlNodeReader(xml)).Success, sb.ToString());
            var t = (T)provider.CreateDocument(xml);
            // The type identifier and the Guid must survive as well as the fields Fill set.
            Assert.AreEqual(transfer.TypeId.GuidId, t.TypeId.GuidId);
            Assert.AreEqual(transfer.Guid, t.Guid);
            Assert.AreEqual("SYMF0000000042", t.ReferenceNumber);
            Assert.AreEqual(123.45m, t.Amount);
            Assert.AreEqual(new DateTime(2024, 6, 3), t.RealizationDate);
            // Currency is compared with the source instead of a literal, because the currency and
            // SEPA transfers set their own while the others keep their defaults.
            Assert.AreEqual(transfer.Currency, t.Currency);
            Assert.AreEqual("61109010140000071219812874", t.Principal.Account);
            Assert.AreEqual("Odbiorca", t.Recipient.Name);
            Assert.AreEqual("Warszawa", t.Recipient.Place);
            return t;
        }

        [TestMethod]
        public void EachTransferType_KeepsItsFields_InAttributesAndXml()
        {
            // A plain transfer with every VAT split-payment field and the white-list fields set.
            var plain = Fill(new BankTransferPlainDocument { Title = "Faktura 1/2024", VatTransfer = true, VatTransferAmount = 23.08m,
                VatTransferNIP = "1234563218", VatTransferInvoiceNumber = "FV 1/2024", VatTransferPaymentID = "ID1", WhiteList = true, WhiteListDate = new DateTime(2024, 6, 1) });
            var readPlain = RoundTrip(plain);
            Assert.AreEqual("Faktura 1/2024", readPlain.Title);
            Assert.IsTrue(readPlain.VatTransfer);
            Assert.AreEqual(23.08m, readPlain.VatTransferAmount);
            Assert.AreEqual("FV 1/2024", readPlain.VatTransferInvoiceNumber);
            Assert.AreEqual("1234563218", readPlain.VatTransferNIP);
            Assert.AreEqual("ID1", readPlain.VatTransferPaymentID);
            Assert.AreEqual(true, readPlain.WhiteList);
            Assert.AreEqual(new DateTime(2024, 6, 1), readPlain.WhiteListDate);

            var us = Fill(new BankTransferUsDocument { PrincipalIdentifier = "1234563218", PrincipalIdentifierType = "N", FormSymbol = "VAT7", ObligationIdentification = "1" });
            // The period type and value are set on the nested PeriodType object after
            // construction.
            us.PeriodType.PeriodType = BankTransferUsDocument.TPeriodType.M;
            us.PeriodType.PeriodValue = "24M05";
            var readUs = RoundTrip(us);
            Assert.AreEqual("N", readUs.PrincipalIdentifierType);
            Assert.AreEqual("1234563218", readUs.PrincipalIdentifier);
            Assert.AreEqual("VAT7", readUs.FormSymbol);
            Assert.AreEqual("1", readUs.ObligationIdentification);
            Assert.AreEqual(BankTransferUsDocument.TPeriodType.M, readUs.PeriodType.PeriodType);
            Assert.AreEqual("24M05", readUs.PeriodType.PeriodValue);

            var zus = Fill(new BankTransferZusDocument { PayerNIPIdentifier = "1234563218", PayerIdentifierType = "R", PayerIdentifier = "123456785",
                PaymentType = BankTransferZusDocument.TPaymentType.U, Period = "202405", DeclarationNumber = "01", DecisionNumber = "1234567890123" });
            var readZus = RoundTrip(zus);
            Assert.AreEqual("1234563218", readZus.PayerNIPIdentifier);
            Assert.AreEqual("R", readZus.PayerIdentifierType);
            Assert.AreEqual("123456785", readZus.PayerIdentifier);
            // PaymentType is compared as text, by its enum name U.
            Assert.AreEqual("U", readZus.PaymentType.ToString());
            Assert.AreEqual("202405", readZus.Period);
            Assert.AreEqual("01", readZus.DeclarationNumber);
            Assert.AreEqual("1234567890123", readZus.DecisionNumber);

            // A currency transfer also carries the charges option and the recipient's SWIFT/BIC
            // code.
            var currency = Fill(new BankTransferCurrencyDocument { Title = "Invoice 7", Charges = TransferCharge.SHA, Currency = "USD" });
            currency.Recipient.SwiftBicCode = "BOFAUS3N";
            var readCurrency = RoundTrip(currency);
            Assert.AreEqual("Invoice 7", readCurrency.Title);
            Assert.AreEqual(TransferCharge.SHA, readCurrency.Charges);
            Assert.AreEqual("BOFAUS3N", readCurrency.Recipient.SwiftBicCode);

            var sepa = Fill(new BankTransferSepaDocument { Title = "SEPA 1", Currency = "EUR" });
            Assert.AreEqual("SEPA 1", RoundTrip(sepa).Title);
        }
    }
}
