/*
 * Runs the bank account service end to end: saving an account, finding it by number, id and name,
 * making it the company's main account, and removing it. It also covers refusals with their exact
 * Polish messages. Saved stores an account with fixed folders and, when given a name, the bank
 * system found under that name. Errors joins a result's error messages so whole messages can be
 * compared. Each test removes the accounts it saved.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.Company;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankAccountTest
    {
        /// <summary>
        /// Two account numbers: Pln gets a bank system and is later found without its PL prefix,
        /// while Eur stays without a bank system.
        /// </summary>
        private const string Pln = "13124000000000000000000401", Eur = "83124000000000000000000402";

        private static IBankAccount Saved(string accountNo, string name, string currency, string systemName)
        {
            var account = new CBankAccount(name, "Bank Pekao", accountNo) { Currency = currency, StatementsFolder = "Wyciagi", TransfersFolder = "Przelewy" };
            if (systemName != null)
            {
                IBankSystem system;
                // The bank system must already exist under this name. The test does not create it.
                Assert.IsTrue(FBankSystem.GetBankSystemByName(systemName, out system).Success);
                account.BankSystem = system;
            }
            var result = FBankAccounts.SaveBankAccount(account);
            Assert.IsTrue(result.Success, result.ToString());
            return account;
        }

        private static string Errors(IResult result) => string.Join("\n", result.GetErrors(true).Select(e => e.Message));

        [TestMethod]
        public void SaveBankAccount_ComesBackByIdNumberAndName_DefaultThenRemoved()
        {
            // The account is saved with a PL prefix but looked up below by the bare number.
            var saved = Saved("PL" + Pln, "Rachunek testowy", "PLN", "Alior Bank SA");
            // the ERP's company data (read by the module through a 5 s cache): the account made the main one
            ICompany company;
            Assert.IsTrue(FCompany.GetCompany(out company).Success);
            // Single throws unless exactly one of the company's accounts has the saved account's
            // id.
            company.BankingInfo.MainAccount = company.BankingInfo.Accounts.Single(a => a.Element.Id.GuidId == saved.Element.Id.GuidId);
            Assert.IsTrue(FCompany.SaveCompany(company).Success);

            IBankAccount byNumber, byId, byName, byDefault;
            Assert.IsTrue(FBankAccounts.GetBankAccountByAccountNo(Pln, out byNumber).Success);
            Assert.AreEqual("Rachunek testowy", byNumber.AccountName);
            Assert.AreEqual("Wyciagi", byNumber.StatementsFolder);
            Assert.AreEqual("Przelewy", byNumber.TransfersFolder);
            Assert.AreEqual("Alior Bank SA", byNumber.BankSystem.Name);
            Assert.IsTrue(FBankAccounts.GetBankAccountById(saved.Element.Id, out byId).Success);
            Assert.IsTrue(FBankAccounts.GetBankAccountByName("Rachunek testowy", out byName).Success);
            Assert.AreEqual(byNumber.Element.Id.GuidId, byId.Element.Id.GuidId);
            Assert.AreEqual(byNumber.Element.Id.GuidId, byName.Element.Id.GuidId);

            Assert.IsTrue(FBankAccounts.GetDefaultBankAccount(out byDefault).Success);
            // The default account is expected to be the one just made the company's main account.
            Assert.AreEqual(saved.Element.Id.GuidId, byDefault.Element.Id.GuidId);

            bool access;
            Assert.IsTrue(FBankAccounts.VerifyAccessToBankAcount(Pln, out access).Success);
            Assert.IsTrue(access);
            // A PLN account counts as supported by its own system's transfer format. The EUR case
            // below must not.
            Assert.IsTrue(FBankAccounts.IsAccountCurrencySupportedByPlugin(byNumber, byNumber.BankSystem.TransferOutFormat));

            var removeSystem = FBankSystem.RemoveBankSystem(byNumber.BankSystem.Id);
            // Removing a bank system fails while an account still points to it.
            Assert.AreEqual("Nie można usunąć systemu bankowego, gdyż istnieje powiązany z nim rachunek bankowy", Errors(removeSystem));

            Assert.IsTrue(FBankAccounts.RemoveBankAccount(saved.Element.Id).Success);
            // After removal the lookups still succeed but return null, and the default account is
            // null too.
            Assert.IsTrue(FBankAccounts.GetBankAccountByAccountNo(Pln, out byNumber).Success);
            Assert.IsNull(byNumber);
            Assert.IsTrue(FBankAccounts.GetDefaultBankAccount(out byDefault).Success);
            Assert.IsNull(byDefault);
        }

        [TestMethod]
        public void BadAccount_RefusedWithTheMessage()
        {
            // The number differs from Pln only in its last digits and is refused as an invalid NRB
            // number.
            var wrongNumber = FBankAccounts.SaveBankAccount(new CBankAccount("Rachunek testowy zły", "Bank Pekao", "13124000000000000000000499"));
            Assert.AreEqual("Numer rachunku '13124000000000000000000499' nie jest poprawnym numerem NRB", Errors(wrongNumber));
            var emptyName = FBankAccounts.SaveBankAccount(new CBankAccount("", "Bank Pekao", Eur));
            Assert.AreEqual("Nazwa rachunku bankowego nie może być pusta", Errors(emptyName));
            IBankAccount account;
            // The refused save with an empty name left nothing stored under the Eur number.
            Assert.IsTrue(FBankAccounts.GetBankAccountByAccountNo(Eur, out account).Success);
            Assert.IsNull(account);

            bool access;
            // For an invalid number the access check returns an error and leaves access false.
            Assert.IsTrue(FBankAccounts.VerifyAccessToBankAcount("13124000000000000000000499", out access).Error);
            Assert.IsFalse(access);

            // an account without a bank system: no statements; a EUR account: not for a PLN transfer format
            account = Saved(Eur, "Rachunek testowy EUR", "EUR", null);
            IBankSystem system;
            // For an account without a bank system, the lookup succeeds and returns a null system.
            Assert.IsTrue(FBankAccounts.GetBankSystemForAccount(account.Element.Id, out system).Success);
            Assert.IsNull(system);
            var receive = FBankStatement.ReceiveStatementsOrIntradaysFromBank(new[] { account }, true);
            Assert.AreEqual("Nie można odebrać wyciągu gdyż rachunek bankowy 'Rachunek testowy EUR' nie ma przypisanego systemu bankowego", Errors(receive));
            Assert.IsTrue(FBankSystem.GetBankSystemByName("Alior Bank SA", out system).Success);
            // The EUR account is not supported by the PLN system's transfer format.
            Assert.IsFalse(FBankAccounts.IsAccountCurrencySupportedByPlugin(account, system.TransferOutFormat));
            Assert.IsTrue(FBankAccounts.RemoveBankAccount(account.Element.Id).Success);
        }
    }
}
