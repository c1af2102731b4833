/*
 * Checks that every right listed in FBankTransferPermissions.Operations is granted by default and
 * that an empty right id is an error. It also checks that denying the edit rights refuses saving a
 * bank system or account with a single message, until the rights are allowed again.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using Symfonia.Common.Defs;
using Symfonia.Common.Users;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class PermissionTest
    {
        private static bool Granted(Guid right)
        {
            bool granted;
            Assert.IsTrue(FBankTransferPermissions.IsPermissionGranted(right, out granted).Success);
            return granted;
        }

        [TestMethod]
        public void DeniedRight_RefusesItsJob_UntilAllowed()
        {
            // Collects every Guid field of Operations by reflection, so a newly added right is
            // checked without changing the test.
            var rights = typeof(FBankTransferPermissions.Operations).GetFields().Where(f => f.FieldType == typeof(Guid)).Select(f => (Guid)f.GetValue(null)).ToList();
            Assert.IsTrue(rights.All(Granted));
            Assert.IsTrue(FBankTransferPermissions.IsPermissionGranted(Guid.Empty, out bool none).Error);

            var system = new CBankSystem { Name = "System testowy bez prawa" };
            var account = new CBankAccount("Rachunek testowy bez prawa", "Bank Pekao", "56124000000000000000000403");
            // The rights are shared, so finally restores them even when an assertion fails.
            try
            {
                FPermissions.Deny(FBankTransferPermissions.Operations.EditBankSystemsRightGuid);
                FPermissions.Deny(FBankTransferPermissions.Operations.EditBankAccountsRightGuid);
                Assert.IsFalse(Granted(FBankTransferPermissions.Operations.EditBankSystemsRightGuid));
                Assert.AreEqual("Brak prawa do edycji systemów bankowych", FBankSystem.SaveBankSystem(system).GetErrors(true).Single().Message);
                Assert.AreEqual("Brak prawa do edycji rachunków bankowych", FBankAccounts.SaveBankAccount(account).GetErrors(true).Single().Message);
            }
            finally
            {
                FPermissions.Allow(FBankTransferPermissions.Operations.EditBankSystemsRightGuid);
                FPermissions.Allow(FBankTransferPermissions.Operations.EditBankAccountsRightGuid);
            }
            // Once allowed again, the same system saves. It is then removed so it does not stay in
            // the database.
            Assert.IsTrue(FBankSystem.SaveBankSystem(system).Success);
            Assert.IsTrue(FBankSystem.RemoveBankSystem(system.Id).Success);
        }
    }
}
