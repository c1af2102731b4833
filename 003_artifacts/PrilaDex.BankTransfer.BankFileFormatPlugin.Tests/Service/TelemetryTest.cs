/*
 * Checks that saving received statements sends one "EP Statement" telemetry event per statement.
 * Each event carries the bank system's statement format id and the currency, and a statement with
 * an error in its Result is marked with Error "True". The account is tied to a bank system with a
 * known format so its events can be picked out from all tracked ones.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using PrilaDex.Common.Business.Module.Adapters;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class TelemetryTest
    {
        private const string AccountNo = "81102028920000999900002222";

        /// <summary>
        /// Builds a statement on the test account with an opening balance of 100 on the credit
        /// side, in PLN.
        /// </summary>
        private static BankStatementDocument Statement(string number)
        {
            var statement = new BankStatementDocument();
            statement.Header.AccountNumber = AccountNo;
            statement.Header.StatementNumber = number;
            statement.Header.OpenBalance.Date = new DateTime(2024, 6, 1);
            statement.Header.OpenBalance.Balance = 100m;
            statement.Header.OpenBalance.BalanceSignType = "C";
            statement.Header.OpenBalance.CurrencyType = "PLN";
            statement.Currency = "PLN";
            return statement;
        }

        [TestMethod]
        public void ReceivedStatements_TrackTheirFormat_AndTheFailedOnesAsErrors()
        {
            var format = new Guid("{DA6E26F7-C5E7-45C0-A4EA-5AE7F67C1739}");
            var system = new CBankSystem { Name = "System telemetrii" };
            // The format id is what the tracked events are filtered by.
            system.StatementInFormatId = new CIdentifier(format);
            Assert.IsTrue(FBankSystem.SaveBankSystem(system).Success);
            var saved = FBankAccounts.SaveBankAccount(new CBankAccount("Rachunek telemetrii", "Bank PKO", AccountNo) { Currency = "PLN", BankSystemGuid = system.Id.GuidId });
            Assert.IsTrue(saved.Success, saved.ToString());
            Assert.IsTrue(FBankAccounts.GetBankAccountByAccountNoFromDict(AccountNo, out IBankAccount account).Success);

            var read = Statement("T1/2024");
            var misread = Statement("T2/2024");
            // An error in the statement's Result marks it as failed for telemetry.
            misread.Result.Add(new BankTransferException("Nie odczytano salda zamknięcia"));
            var result = FBankStatement.SaveReceivedStatementsAndIntradaysDocuments(
                new StatementsOrIntradaysReceivedEventArgs(100, account, new[] { read, misread }, null));
            // The save as a whole succeeds even though one statement failed.
            Assert.IsTrue(result.Success, result.ToString());

            // Reads the events recorded by TelemetryService. They are listed in the order the
            // statements were passed, so the first event is the one for the statement that was
            // read correctly.
            var tracked = ((TelemetryService)FTelemetry.TelemetryService).Tracked
                .Where(t => t.Key == "EP Statement" && t.Value["StatementInFormatId"] == format.ToString()).Select(t => t.Value).ToList();
            Assert.AreEqual(2, tracked.Count);
            Assert.AreEqual("PLN", tracked[0]["Currency"]);
            Assert.AreEqual("True", tracked[1]["Error"]);
        }
    }
}
