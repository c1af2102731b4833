/*
 * Tests importing a transfer from XML through an automation task. Import registers the task with
 * ImportBankTransferExecutor, has TransferTestData.Tasks check the registration and gather the
 * task results, and returns their errors joined, so an empty string means the import succeeded.
 * The tests check the stored transfer, a repeated import, sending, and refusals for bad XML, a
 * foreign account, a mismatched currency and a denied access right.
 */
using System;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service.Automation;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Users;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class ImportBankTransferTest
    {
        private const string Pln = "31109010145000000000000508", Eur = "04109010145000000000000509";

        /// <summary>
        /// The root element gives the transfer kind. The amount uses a decimal point, and the Guid
        /// element becomes the id of the stored transfer. Values are joined into the text without
        /// escaping, so rest must already be valid XML.
        /// </summary>
        private static XmlDocument Xml(string root, string account, string currency, Guid guid, string rest = "")
        {
            var xml = new XmlDocument();
            xml.LoadXml("<" + root + "><Recipient><Account>27114020040000300201355387</Account><Name>Jan Kowalski</Name></Recipient>" +
                        "<Principal><Account>" + account + "</Account><Name>Firma</Name><SwiftBicCode>BPHKPLPK</SwiftBicCode></Principal>" +
                        "<RealizationDate>" + DateTime.Today.ToString("yyyy-MM-dd") + "</RealizationDate><Amount>51.50</Amount><Currency>" + currency + "</Currency>" +
                        "<Guid>" + guid + "</Guid>" + rest + "</" + root + ">");
            return xml;
        }

        private static string Import(XmlDocument xml)
        {
            return TransferTestData.Errors(TransferTestData.Tasks(() => ImportBankTransferExecutor.RegisterTask(new BankTransferDocumentProvider(), xml, "Import przelewu")));
        }

        [TestMethod]
        public void Import_PlainTransferXml_SavedOnTheCompanyAccount()
        {
            // The principal account must be a company account before the import.
            var account = TransferTestData.Account(Pln);
            var guid = Guid.NewGuid();
            var xml = Xml("BankTransferPlain", Pln, "PLN", guid, "<Title>Faktura 51</Title>");

            Assert.AreEqual("", Import(xml));

            BankTransferDocument read;
            // The transfer is read back under the Guid given in the XML.
            Assert.IsTrue(FBankTransfer.GetBankTransfer(new Symfonia.Common.Defs.CIdentifier(guid), out read).Success);
            Assert.AreEqual("Faktura 51", ((BankTransferPlainDocument)read).Title);
            Assert.AreEqual(51.50m, read.Amount);
            Assert.AreEqual(account.Element.Id.GuidId, read.BankAccountElementId.GuidId);
            // A second import of the same XML is refused because the id already exists.
            StringAssert.Contains(Import(xml), "Przelew o takim identyfikatorze już istnieje");

            // a new transfer: to be sent, and sent
            Assert.AreEqual(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid, read.InternalStateId.GuidId);
            // Sending runs through automation tasks as well; afterwards the transfer is in the
            // 'sent' state.
            Assert.IsTrue(TransferTestData.Tasks(() => FBankTransfer.SendBankTransfers(new[] { read.Id })).Success);
            Assert.IsTrue(FBankTransfer.GetBankTransfer(read.Id, out read).Success);
            Assert.AreEqual(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid, read.InternalStateId.GuidId);
        }

        [TestMethod]
        public void Import_Refused_BadXmlUnknownAccountOtherCurrencyNoAccess()
        {
            TransferTestData.Account(Pln);
            TransferTestData.Account(Eur, "EUR");

            // An element the transfer does not know makes the XML invalid.
            StringAssert.Contains(Import(Xml("BankTransferPlain", Pln, "PLN", Guid.NewGuid(), "<Unknown/>")), "Niepoprawny XML przelewu");
            StringAssert.Contains(Import(Xml("BankTransferPlain", "15109010145000000000000505", "PLN", Guid.NewGuid())), "Numer rachunku wystawcy jest niezdefiniowany lub jest nieaktywny");
            // A USD transfer on the EUR account is refused.
            StringAssert.Contains(Import(Xml("BankTransferCurrency", Eur, "USD", Guid.NewGuid(), "<Title>T</Title><Charges>SHA</Charges>")), "Waluta USD wystawcy przelewu nie jest zgodna z walutą EUR");

            // The access right is shared across tests, so the finally block restores it even if
            // the assertion fails.
            FPermissions.Deny(FCompanyBankAccounts.BankAccountsAccessOperationGuid);
            try
            {
                StringAssert.Contains(Import(Xml("BankTransferPlain", Pln, "PLN", Guid.NewGuid())), "Brak praw dostępu do rachunku firmowego");
            }
            finally
            {
                FPermissions.Allow(FCompanyBankAccounts.BankAccountsAccessOperationGuid);
            }
        }
    }
}
