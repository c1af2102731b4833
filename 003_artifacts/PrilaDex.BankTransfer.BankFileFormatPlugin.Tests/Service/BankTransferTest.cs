/*
 * Tests that each kind of bank transfer saves in the 'to send' state on the company account whose
 * number it carries, that a bad field is refused with its own message and leaves nothing stored,
 * and that a wrong recipient check digit only warns. TransferTestData builds the fixtures for
 * these and the other test classes. Account finds or creates a company account tied to the "Bank
 * BPH SA" system. Fill and Plain produce a complete transfer dated today, and Saved saves and
 * reads it back. Errors and Tasks turn results, including those of automation tasks, into
 * checkable text. An account must be created before transfers naming it are saved, because the
 * saved transfer is matched to that account's element.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.Automation.Service;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Tests
{
    /// <summary>Company accounts with the "Bank BPH SA" system (its PLI file format) and filled transfers, for the transfer tests.</summary>
    internal static class TransferTestData
    {
        /// <summary>
        /// Returns the stored account with this number, creating it first if it is missing. A new
        /// account is named from the digits after index 22, so "26109010145000000000000501" gives
        /// "Rachunek 0501". A number shorter than 22 characters makes Substring throw.
        /// </summary>
        public static IBankAccount Account(string accountNo, string currency = "PLN")
        {
            IBankAccount account;
            Assert.IsTrue(FBankAccounts.GetBankAccountByAccountNo(accountNo, out account).Success);
            // An existing account is returned unchanged, so the currency argument only matters the
            // first time a number is used.
            if (account != null) return account;
            IBankSystem system;
            Assert.IsTrue(FBankSystem.GetBankSystemByName("Bank BPH SA", out system).Success);
            var folder = Path.Combine(Path.GetTempPath(), "przelewy-" + accountNo);
            // Removes a transfers folder left from an earlier run, so the new account starts with
            // an empty folder.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            account = new CBankAccount("Rachunek " + accountNo.Substring(22), "Bank BPH", accountNo)
            {
                Currency = currency, SWIFT_BIC = "BPHKPLPK", TransfersFolder = folder, BankSystemGuid = system.Id.GuidId
            };
            var result = FBankAccounts.SaveBankAccount(account);
            Assert.IsTrue(result.Success, result.ToString());
            // Reads the account back so the caller gets the stored object; its Element id is what
            // saved transfers are compared against.
            Assert.IsTrue(FBankAccounts.GetBankAccountByAccountNo(accountNo, out account).Success);
            return account;
        }

        /// <summary>
        /// Fetches the principal's name and address first and then overwrites the account and BIC,
        /// so the principal account decides which company account the transfer belongs to. The
        /// recipient is a fixed domestic account and the date is today, because a past date is
        /// refused for a transfer to send. The post-create state is set last, on the filled
        /// transfer. The same instance is returned under its own type.
        /// </summary>
        public static T Fill<T>(T transfer, string accountNo, decimal amount) where T : BankTransferDocument
        {
            Assert.IsTrue(FBankTransfer.FetchPrincipalAddressAndName(transfer).Success);
            transfer.Principal.Account = accountNo;
            transfer.Principal.SwiftBicCode = "BPHKPLPK";
            transfer.Recipient.Account = "27114020040000300201355387";
            transfer.Recipient.Name = "Jan Kowalski";
            transfer.Recipient.Place = "Kraków";
            transfer.Amount = amount;
            transfer.RealizationDate = DateTime.Today;
            Assert.IsTrue(FBankTransfer.SetBankTransferStateAfterCreate(transfer).Success);
            return transfer;
        }

        /// <summary>
        /// The title repeats the amount, e.g. 100m gives "Faktura 100".
        /// </summary>
        public static BankTransferPlainDocument Plain(string accountNo, decimal amount)
        {
            var plain = Fill(new BankTransferPlainDocument(), accountNo, amount);
            plain.Title = "Faktura " + amount;
            return plain;
        }

        /// <summary>
        /// Joins the error messages with newlines. A result without errors gives an empty string,
        /// which the import tests compare against.
        /// </summary>
        public static string Errors(IResult result)
        {
            return string.Join("\n", result.GetErrors(true).Select(e => e.Message));
        }

        /// <summary>The call registers automation tasks (its own result must be right); the results of the tasks it ran, together.</summary>
        public static IResult Tasks(Func<IResult> register)
        {
            // Only task results added after this count belong to the call, so earlier results in
            // the shared list are skipped. This relies on the list only growing while the call
            // runs.
            int before = AutomationService.TaskResults.Count;
            var registered = register();
            Assert.IsTrue(registered.Success, registered.ToString());
            // Collects every new task result into one result, so a single Success or error list
            // covers all tasks the call ran.
            var tasks = new CResult("zadania");
            foreach (var task in AutomationService.TaskResults.Skip(before)) tasks.Check(task);
            return tasks;
        }

        /// <summary>
        /// Fails the test on an unsuccessful save, then returns a fresh copy read by Id so
        /// assertions see the stored values rather than the object in memory.
        /// </summary>
        public static BankTransferDocument Saved(BankTransferDocument transfer)
        {
            var result = FBankTransfer.SaveBankTransfer(transfer);
            Assert.IsTrue(result.Success, result.ToString());
            BankTransferDocument read;
            Assert.IsTrue(FBankTransfer.GetBankTransfer(transfer.Id, out read).Success);
            return read;
        }
    }

    [TestClass]
    public class BankTransferTest
    {
        /// <summary>
        /// One account per currency. Their last four digits differ, so each gets its own name and
        /// transfers folder.
        /// </summary>
        private const string Pln = "26109010145000000000000501", Eur = "96109010145000000000000502", Usd = "69109010145000000000000503";

        [TestMethod]
        public void SaveBankTransfer_EachType_SavedToSendOnItsAccount()
        {
            // Both accounts exist before any transfer names them; otherwise the save finds no
            // account element.
            var pln = TransferTestData.Account(Pln);
            var eur = TransferTestData.Account(Eur, "EUR");

            var plain = TransferTestData.Plain(Pln, 100m);
            // A split-payment transfer of 123 with a VAT part of 23. The VAT part must not exceed
            // the amount (see the Vat case in the next test).
            var vat = TransferTestData.Plain(Pln, 123m);
            vat.VatTransfer = true;
            vat.VatTransferAmount = 23m;
            vat.VatTransferNIP = "1234563218";
            vat.VatTransferInvoiceNumber = "FV 1/2024";
            // Tax-office transfer with an empty obligation identification and a monthly period.
            var us = TransferTestData.Fill(new BankTransferUsDocument { PrincipalIdentifier = "1234563218", PrincipalIdentifierType = "N", FormSymbol = "VAT7", ObligationIdentification = "" }, Pln, 50m);
            us.PeriodType.PeriodType = BankTransferUsDocument.TPeriodType.M;
            us.PeriodType.PeriodValue = "24M05";
            // ZUS transfer whose period is the current month in yyyyMM form, e.g. "202405".
            var zus = TransferTestData.Fill(new BankTransferZusDocument { PayerNIPIdentifier = "1234563218", PayerIdentifierType = "R", PayerIdentifier = "123456785",
                PaymentType = BankTransferZusDocument.TPaymentType.S, Period = DateTime.Today.ToString("yyyyMM"), DeclarationNumber = "01", DecisionNumber = "" }, Pln, 60m);
            // Currency and SEPA transfers go on the EUR account. Their recipient account and BIC
            // are replaced after Fill with foreign ones.
            var currency = TransferTestData.Fill(new BankTransferCurrencyDocument { Title = "Invoice 7", Charges = TransferCharge.SHA, Currency = "EUR" }, Eur, 70m);
            currency.Recipient.Account = "DE89370400440532013000";
            currency.Recipient.SwiftBicCode = "COBADEFFXXX";
            var sepa = TransferTestData.Fill(new BankTransferSepaDocument { Title = "SEPA 1", Currency = "EUR" }, Eur, 80m);
            sepa.Recipient.Account = "DE89370400440532013000";

            foreach (var transfer in new BankTransferDocument[] { plain, vat, us, zus, currency, sepa })
            {
                var read = TransferTestData.Saved(transfer);
                Assert.AreEqual(transfer.GetType(), read.GetType());
                // Every kind, read back, is in the 'to send' state set by Fill.
                Assert.AreEqual(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid, read.InternalStateId.GuidId);
                Assert.AreEqual(transfer.Amount, read.Amount);
                // The principal account number decides which company account element the stored
                // transfer points to.
                Assert.AreEqual((transfer.Principal.Account == Pln ? pln : eur).Element.Id.GuidId, read.BankAccountElementId.GuidId);
                // A plain transfer without split payment comes back with a VAT amount of 0, and
                // the split-payment one keeps its 23.
                if (read is BankTransferPlainDocument p)
                    Assert.AreEqual(transfer == vat ? 23m : 0m, p.VatTransferAmount);
            }
        }

        [TestMethod]
        public void SaveBankTransfer_BadField_RefusedWithItsMessage()
        {
            TransferTestData.Account(Pln);
            TransferTestData.Account(Usd, "USD");

            // Each case pairs a transfer that has one bad field with a fragment of the error
            // message expected for it.
            var cases = new Tuple<BankTransferDocument, string>[]
            {
                Tuple.Create<BankTransferDocument, string>(TransferTestData.Plain(Pln, 0m), "Kwota przelewu musi być większa od 0"),
                Tuple.Create<BankTransferDocument, string>(Past(TransferTestData.Plain(Pln, 10m)), "Data realizacji przelewu o stanie 'Do wysłania' nie może być w przeszłości"),
                Tuple.Create<BankTransferDocument, string>(Vat(TransferTestData.Plain(Pln, 10m), 20m), "Kwota VAT jest większa niż kwota przelewu"),
                Tuple.Create<BankTransferDocument, string>(TransferTestData.Fill(new BankTransferUsDocument { PrincipalIdentifier = "1234563218", PrincipalIdentifierType = "X", FormSymbol = "VAT7", ObligationIdentification = "" }, Pln, 5m), "Pole 'Identyfikator podmiotu'"),
                Tuple.Create<BankTransferDocument, string>(TransferTestData.Fill(new BankTransferZusDocument { PayerNIPIdentifier = "123", PayerIdentifierType = "", PayerIdentifier = "", Period = "", DeclarationNumber = "01", DecisionNumber = "" }, Pln, 5m), "Pole 'Identyfikator płatnika'"),
                Tuple.Create<BankTransferDocument, string>(TransferTestData.Fill(new BankTransferCurrencyDocument { Title = "T", Currency = "USD" }, Usd, 5m), "Rozliczenie opłat nie może być puste."),
                Tuple.Create<BankTransferDocument, string>(TransferTestData.Fill(new BankTransferSepaDocument { Title = "T", Currency = "USD" }, Usd, 5m), "Przelew SEPA musi być walucie EUR."),
            };
            foreach (var c in cases)
            {
                // The currency case gets the same recipient BIC as the valid currency transfer, so
                // the empty Charges field is what the save reports.
                if (c.Item1 is BankTransferCurrencyDocument) c.Item1.Recipient.SwiftBicCode = "COBADEFFXXX";
                var result = FBankTransfer.SaveBankTransfer(c.Item1);
                // The expected message doubles as the assertion text, so a failure shows which
                // case broke.
                Assert.IsTrue(result.Error, c.Item2);
                StringAssert.Contains(TransferTestData.Errors(result), c.Item2);
                bool exists = false;
                // A refused save leaves no document behind.
                PrilaDex.Documents.Services.FDocuments.DocumentExists(c.Item1.Id, ref exists);
                Assert.IsFalse(exists, c.Item2);
            }

            // an account that is not the company's: only a warning in the checks, then refused when the document security is set; nothing is kept
            var unknown = TransferTestData.Plain("15109010145000000000000505", 5m);
            StringAssert.Contains(TransferTestData.Errors(FBankTransfer.SaveBankTransfer(unknown)), "Pusty identyfikator elementu rachunku bankowego");
            BankTransferDocument kept;
            // Only the absence of the document is checked, not the result of the lookup.
            FBankTransfer.GetBankTransfer(unknown.Id, out kept);
            Assert.IsNull(kept);
        }

        [TestMethod]
        public void ValidateBankTransfer_WrongRecipientCheckDigit_WarnsAndTheSaveGoesOn()
        {
            TransferTestData.Account(Pln);
            var transfer = TransferTestData.Plain(Pln, 15m);
            // A recipient number whose check digit does not hold.
            transfer.Recipient.Account = "55114020044000320203456788";

            var check = FBankTransfer.ValidateBankTransfer(transfer);

            // Validation reports the bad number as a warning only, not as an error.
            Assert.IsFalse(check.Error, check.ToString());
            Assert.IsTrue(check.GetWarnings(true).Any(w => w.Message.Contains("Numer rachunku '55114020044000320203456788' nie jest poprawnym numerem NRB")), check.ToString());
            // The transfer still saves despite the warning.
            TransferTestData.Saved(transfer);
        }

        /// <summary>
        /// Moves the realization date to yesterday, which a transfer in the 'to send' state may not
        /// have.
        /// </summary>
        private static BankTransferPlainDocument Past(BankTransferPlainDocument plain)
        {
            plain.RealizationDate = DateTime.Today.AddDays(-1);
            return plain;
        }

        /// <summary>
        /// Turns on split payment with the given VAT amount. Called with 20 on a transfer of 10, it
        /// gives a VAT part larger than the amount.
        /// </summary>
        private static BankTransferPlainDocument Vat(BankTransferPlainDocument plain, decimal vat)
        {
            plain.VatTransfer = true;
            plain.VatTransferAmount = vat;
            plain.VatTransferNIP = "1234563218";
            plain.VatTransferInvoiceNumber = "FV 2";
            return plain;
        }
    }
}
