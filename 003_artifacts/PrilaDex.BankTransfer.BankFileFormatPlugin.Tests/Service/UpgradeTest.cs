/*
 * Checks that upgrading the module from 13.11 to 19.2 converts data written in the old layout. The
 * test saves a bank system and a company account, then inserts raw rows through the DAL: an old
 * account element, its link to the new account, a relation from the old element to the system, and
 * a transfer on the old element whose currency and split-payment columns are null. After the
 * upgrade the relation belongs to the company account and the transfer points to the new element
 * with PLN. The null split-payment columns become false, 0 and an empty string. Column, Read and
 * CompanyAccount resolve dimension columns and fetch the stored rows and account.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Subjects;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class UpgradeTest
    {
        private static readonly Guid AccountBankSystemRelationType = new Guid("{C25B1C71-DD16-49a8-AF1D-F71E667B20DA}");

        /// <summary>
        /// Rows are built and read by column name, so each dimension id is first turned into its
        /// column.
        /// </summary>
        private static string Column(Guid dimension)
        {
            Assert.IsTrue(FClasifications.GetDimColumnName(new CIdentifier(dimension), out string column).Success);
            return column;
        }

        private static DataRow Read(Guid clasification, Guid documentGuid)
        {
            // Clone copies only the table structure, so the read fills rows for this Guid alone.
            // Single fails unless exactly one row matches.
            var table = FClasifications.GetClasificationTable(new CIdentifier(clasification)).Clone();
            Assert.IsTrue(DALFExec.ExecuteCmd(DALMaker.MakeReadRequest(table, new CCondition(table.Columns["Guid"], documentGuid))).Success);
            return table.Rows.Cast<DataRow>().Single();
        }

        /// <summary>The account of the company data with the bank system related to it.</summary>
        private static IBankAccount CompanyAccount(string accountNo)
        {
            Assert.IsTrue(FBankAccounts.GetBankAccountsByAccountNoFromAllCompanyData(out var accounts).Success);
            // Single fails if the number appears on no account or on more than one.
            return accounts.Single(a => a.AccountNo == accountNo);
        }

        [TestMethod]
        public void Upgrade_FromVersion13_11_BringsDataSavedInTheOldLayoutIntoTheNewOne()
        {
            // the module's data of a version 13.11 database: the account in the company data (before the bank accounts dictionary),
            // its bank system related to that old element, a plain transfer of that account without currency and split payment columns
            var system = new CBankSystem { Name = "System aktualizacji 13.11" };
            system.StatementInFormatId = new CIdentifier(new Guid("{DA6E26F7-C5E7-45C0-A4EA-5AE7F67C1739}"));
            system.TransferOutFormatId = new CIdentifier(new Guid("{0C259DB3-CA03-4755-A977-1BD0186946C8}"));
            Assert.IsTrue(FBankSystem.SaveBankSystem(system).Success);
            // Saved without a bank system, so only the upgrade can give it one (checked before the
            // upgrade).
            var account = new CBankAccount("Rachunek aktualizacji", "Bank PKO", "08102028920000999900001111");
            var saved = FBankAccounts.SaveBankAccount(account);
            Assert.IsTrue(saved.Success, saved.ToString());

            var oldAccountGuid = Guid.NewGuid();
            var elements = new DSSubjects.ElementsDataTable();
            // Values go in column order; the old element is known only by this Guid.
            elements.Rows.Add(7013110, oldAccountGuid);
            var accounts = new DSSubjects.AccountsDataTable();
            // Links the new account's element to the old element's Guid.
            accounts.Rows.Add(7013111, account.Element.Id.IntId, oldAccountGuid);
            var relations = new DataSetStruct.ElementRelationsDataTable();
            // Relates the old element, not the new account, to the bank system.
            relations.Rows.Add(7013112, AccountBankSystemRelationType, oldAccountGuid, system.Id.GuidId);
            // The inserts stop at the first failure and the assertion then fails.
            Assert.IsTrue(DALFExec.Insert(elements).Success && DALFExec.Insert(accounts).Success && DALFExec.Insert(relations).Success);

            var transferGuid = Guid.NewGuid();
            var transfers = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid)).Clone();
            transfers.Columns.Add(Column(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid), typeof(Guid));
            transfers.Columns.Add(Column(BankDocumentsHierarchy.Dimensions.Currency.Guid), typeof(string));
            // The transfer points to the old element Guid and has a null currency.
            transfers.Rows.Add(7013113, transferGuid, oldAccountGuid, null);
            var plain = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankTransferPlainDocument.Guid)).Clone();
            plain.Columns.Add(Column(BankDocumentsHierarchy.Dimensions.VatTransfer.Guid), typeof(bool));
            plain.Columns.Add(Column(BankDocumentsHierarchy.Dimensions.TransferVatAmount.Guid), typeof(decimal));
            plain.Columns.Add(Column(BankDocumentsHierarchy.Dimensions.TransferInvoiceNumber.Guid), typeof(string));
            plain.Columns.Add(Column(BankDocumentsHierarchy.Dimensions.TransferNIP.Guid), typeof(string));
            plain.Columns.Add(Column(BankDocumentsHierarchy.Dimensions.TransferPaymentID.Guid), typeof(string));
            // All five split-payment columns are null, as in the old layout.
            plain.Rows.Add(7013113, transferGuid, null, null, null, null, null);
            Assert.IsTrue(DALFExec.Insert(transfers).Success && DALFExec.Insert(plain).Success);

            // Before the upgrade the account has no bank system, since the relation sits on the
            // old element.
            Assert.IsNull(CompanyAccount(account.AccountNo).BankSystem);

            IResult result;
            using (new DatabaseUpgradingScope())
            {
                // up to 19.2: the later steps convert the formats of every bank system, which the other tests use
                result = BankTransferModule.Upgrade(new ModuleUpgradeParams(new Version(13, 11), new Version(19, 2)));
            }
            Assert.IsTrue(result.Success, result.ToString());

            // The upgrade moves the bank system to the company account.
            Assert.AreEqual(system.Id.GuidId, CompanyAccount(account.AccountNo).BankSystem?.Id.GuidId);
            var transfer = Read(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, transferGuid);
            // The old element Guid is replaced with the new account's element Guid.
            Assert.AreEqual(account.Element.Id.GuidId, transfer[Column(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid)]);
            // The null currency becomes PLN.
            Assert.AreEqual("PLN", transfer[Column(BankDocumentsHierarchy.Dimensions.Currency.Guid)]);
            var plainTransfer = Read(BankDocumentsHierarchy.Clasifications.BankTransferPlainDocument.Guid, transferGuid);
            // The null split-payment columns become false, 0 and an empty string.
            Assert.AreEqual(false, plainTransfer[Column(BankDocumentsHierarchy.Dimensions.VatTransfer.Guid)]);
            Assert.AreEqual(0m, plainTransfer[Column(BankDocumentsHierarchy.Dimensions.TransferVatAmount.Guid)]);
            Assert.AreEqual(string.Empty, plainTransfer[Column(BankDocumentsHierarchy.Dimensions.TransferNIP.Guid)]);
        }
    }
}
