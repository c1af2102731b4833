/*
 * Tests receiving, saving and removing bank statements and their operations against the stored
 * documents, with StatementTestData building the accounts, statements, operations and MT940 text
 * the tests need. Accounts are looked up by number and created only once, so the tests in the
 * class share one account and its bank system, and saved documents stay between tests. Each test
 * therefore uses its own statement numbers and measures operation counts as before-and-after
 * differences. Receiving runs through ReceiveStatementExecutor tasks or the file-picking path,
 * saving and removing through FBankStatement and FBankOperations, and each check reads the stored
 * documents back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.BankTransfer.Service.Automation;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using PrilaDex.Documents;
using PrilaDex.Documents.Services;
using PrilaDex.DocumentsSystem;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Subjects.Contractors;
using Symfonia.Common.Users;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankStatementTest
    {
        /// <summary>
        /// Account numbers are kept without a country code. ContractorNo is the same number the
        /// Mt940 text puts in its :86: field as the counterparty account, after the PL prefix.
        /// </summary>
        private const string AccountNo = "22160014620000000000006602";
        private const string VatAccountNo = "65160014620000000000006604";
        private const string ContractorNo = "35114020040000300201356601";

        [TestMethod]
        public void Receive_SavesWhatTheFormatReadWithAttachments_SkipsVatAccount()
        {
            var account = StatementTestData.Account(AccountNo, "Wyciągi");
            string dir = StatementTestData.Folder();
            string file = Path.Combine(dir, "w1.sta"), pdf = Path.Combine(dir, "w1.pdf");
            // The statement file is written in code page 852, and the PDF holds only a header
            // marker. The task is given the .sta as the statement and the .pdf as an attachment.
            File.WriteAllText(file, StatementTestData.Mt940(AccountNo, "00001/001", DateTime.Today, "150,00", "C", "Faktura 1"), Encoding.GetEncoding(852));
            File.WriteAllText(pdf, "%PDF-1.4");

            var received = TransferTestData.Tasks(() => ReceiveStatementExecutor.RegisterTask(account, new ReceiveStatementDocumentFilesParameters(new FileInfo(file), new[] { new FileInfo(pdf) }, account, true)));

            Assert.IsTrue(received.Success, received.ToString());
            // Single fails unless the statement number was stored exactly once, so this also
            // checks that the task did not save it twice.
            var statement = StatementTestData.Statements(AccountNo).Single(s => s.Header.StatementNumber == "00001/001");
            CollectionAssert.AreEquivalent(new[] { "w1.sta", "w1.pdf" }, statement.Attachments.Select(a => a.Name).ToArray());
            // The MT940 amount "150,00" uses a comma as the decimal separator and is read as
            // 150.00.
            Assert.AreEqual(150.00m, StatementTestData.Operations(statement).Single().Amount);

            // The vat flag only takes effect if this call creates the account, because Account
            // returns an already stored account unchanged.
            var vatAccount = StatementTestData.Account(VatAccountNo, "Rachunek VAT", vat: true);
            var vatStatement = StatementTestData.Statement(VatAccountNo, "V/1", DateTime.Today, StatementTestData.Operation(10m, "VAT", ContractorNo));
            // For a VAT account the save reports no error but adds a warning naming the account,
            // and no statement is stored for it.
            var saved = FBankStatement.SaveReceivedStatementsAndIntradaysDocuments(new StatementsOrIntradaysReceivedEventArgs(0, vatAccount, new[] { vatStatement }, new BankIntraDayDocument[0]));

            Assert.IsFalse(saved.Error, saved.ToString());
            Assert.IsTrue(saved.GetWarnings(true).Any(w => w.Message.Contains("Rachunek VAT")));
            Assert.IsFalse(StatementTestData.Statements(VatAccountNo).Any());
        }

        [TestMethod]
        public void ReceiveFromBank_TwoFilesPicked_EachTaskOnItsOwn()
        {
            var account = StatementTestData.Account(AccountNo, "Wyciągi");
            // Both files sit in the account's statements folder. The first one is received alone
            // beforehand, so it is already stored when both files are picked.
            string known = Path.Combine(account.StatementsFolder, "r1.sta"), fresh = Path.Combine(account.StatementsFolder, "r2.sta");
            File.WriteAllText(known, StatementTestData.Mt940(AccountNo, "00011/001", DateTime.Today, "11,00", "C", "Faktura 11"), Encoding.GetEncoding(852));
            File.WriteAllText(fresh, StatementTestData.Mt940(AccountNo, "00012/001", DateTime.Today, "12,00", "C", "Faktura 12"), Encoding.GetEncoding(852));
            Assert.IsTrue(TransferTestData.Tasks(() => ReceiveStatementExecutor.RegisterTask(account, new ReceiveStatementDocumentFilesParameters(new FileInfo(known), new FileInfo[0], account, true))).Success);

            // This is assigned inside the lambda because TasksCounter is read from the receive
            // call's own result, while Tasks returns what is passed to Errors.
            IResult received = null;
            var tasks = TransferTestData.Tasks(() => received = StatementTestData.FilesPicked(() => FBankStatement.ReceiveStatementsOrIntradaysFromBank(new[] { account }, true), known, fresh));

            // Each picked file gets its own task. The known file's task fails as a duplicate that
            // names its statement number, while the fresh file is still saved exactly once.
            Assert.AreEqual(2, ((CResult)received).Values["TasksCounter"]);
            StringAssert.Contains(TransferTestData.Errors(tasks), "Wyciąg o numerze '00011/001'");
            Assert.AreEqual(1, StatementTestData.Statements(AccountNo).Count(s => s.Header.StatementNumber == "00012/001"));
        }

        [TestMethod]
        public void SaveStatement_SavesOperationsOnce_LinksThem_RefusesDuplicate()
        {
            StatementTestData.Account(AccountNo, "Wyciągi");
            // The contractor owns ContractorNo, so a saved operation with that counterparty
            // account is expected to carry this contractor as its principal subject.
            var contractor = new CContractor { Name = "Jan Kowalski", BankingInfo = new CBankingInfo { Accounts = new IAccount[] { new CAccount("k", "b", ContractorNo) } } };
            Assert.IsTrue(FContractors.SaveContractor(contractor).Success);
            DateTime day = DateTime.Today.AddDays(-3);

            var intraday = new BankIntraDayDocument { AccountNumber = AccountNo, Currency = "PLN" };
            intraday.BankOperations = new[] { StatementTestData.Operation(100m, "Wpłata 2", ContractorNo, day) };
            // The intraday operation has the same amount, title, day and counterparty as the
            // statement's credit below.
            Assert.IsTrue(FBankStatement.SaveIntraDay(intraday).Success);
            // This is the count of all operation documents, taken after the intraday save, so the
            // difference checked later counts only the operations the statement adds.
            int operations = StatementTestData.OperationsCount();

            var statement = StatementTestData.Statement(AccountNo, "00002/001", day,
                StatementTestData.Operation(100m, "Wpłata 2", ContractorNo, day), StatementTestData.Operation(-30m, "VAT", ContractorNo, day), StatementTestData.Operation(-70m, "Netto", ContractorNo, day));
            // Item1 is the -70 net debit and Item2 is the -30 VAT debit. After saving, the net
            // operation points to the VAT one as its secondary, and the VAT one points back to the
            // net one as its primary.
            var pair = Tuple.Create(statement.BankOperations.ElementAt(2), statement.BankOperations.ElementAt(1));
            statement.AddVatOperationPair(pair);
            var result = FBankStatement.SaveStatement(statement);

            Assert.IsTrue(result.Success, result.ToString());
            // The statement has three operations but adds only two documents. The 100 credit
            // matches the intraday operation and reuses its document, as the equal Guid checked
            // below shows.
            Assert.AreEqual(operations + 2, StatementTestData.OperationsCount(), "the intraday operation is not saved twice");
            Assert.IsTrue(FBankStatement.HasLinkedOperations(statement.Id));
            var saved = StatementTestData.Operations(StatementTestData.Statements(AccountNo).Single(s => s.Header.StatementNumber == "00002/001"));
            Assert.AreEqual(3, saved.Count);
            Assert.IsTrue(saved.All(o => o.StatementGuid == statement.Id.GuidId));
            var credit = saved.Single(o => o.Amount == 100m);
            Assert.AreEqual(intraday.BankOperations.Single().Id.GuidId, credit.Id.GuidId);
            Assert.AreEqual(contractor.Id.GuidId, credit.Subjects.Single(s => s.Role.Id.GuidId == DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Principal.Guid).Id.GuidId);
            Assert.AreEqual(pair.Item2.Id.GuidId, saved.Single(o => o.Amount == -70m).VatOperationSecondaryGuid);
            Assert.AreEqual(pair.Item1.Id.GuidId, saved.Single(o => o.Amount == -30m).VatOperationPrimaryGuid);

            // A second statement with the same account and number but other operations is refused
            // as a duplicate, and none of its operations are stored.
            var again = FBankStatement.SaveStatement(StatementTestData.Statement(AccountNo, "00002/001", day, StatementTestData.Operation(5m, "Inna", ContractorNo, day)));

            Assert.IsTrue(again.GetErrors(true).OfType<StatementDuplicatedException>().Any(), again.ToString());
            Assert.AreEqual(operations + 2, StatementTestData.OperationsCount());
        }

        [TestMethod]
        public void RemoveStatementAndOperations_CheckRights_KeepOperationsOfStatements()
        {
            StatementTestData.Account(AccountNo, "Wyciągi");
            DateTime day = DateTime.Today.AddDays(-5);
            var statement = StatementTestData.Statement(AccountNo, "00003/001", day, StatementTestData.Operation(12m, "Do usunięcia", ContractorNo, day));
            Assert.IsTrue(FBankStatement.SaveStatement(statement).Success);
            var intraday = new BankIntraDayDocument { AccountNumber = AccountNo, Currency = "PLN" };
            intraday.BankOperations = new[] { StatementTestData.Operation(13m, "Intraday do usunięcia", ContractorNo, day) };
            Assert.IsTrue(FBankStatement.SaveIntraDay(intraday).Success);
            var statementOperation = StatementTestData.Operations(statement).Single().Id;
            var intradayOperation = intraday.BankOperations.Single().Id;

            // An operation that belongs to a statement cannot be removed on its own.
            var linked = FBankOperations.RemoveBankOperations(new[] { statementOperation });
            Assert.IsTrue(linked.GetErrors(true).OfType<DeleteOperLinkedWithStatementException>().Any(), linked.ToString());

            // While the remove right is denied, both removals fail. The right is restored in
            // finally so later tests are not left without it.
            FPermissions.Deny(FBankTransferPermissions.Operations.RemoveOperationOrStatementRightGuid);
            try
            {
                Assert.IsTrue(FBankStatement.RemoveStatement(statement.Id).Error);
                Assert.IsTrue(FBankOperations.RemoveBankOperations(new[] { intradayOperation }).Error);
            }
            finally
            {
                FPermissions.Allow(FBankTransferPermissions.Operations.RemoveOperationOrStatementRightGuid);
            }
            Assert.IsTrue(StatementTestData.Exists(statement.Id) && StatementTestData.Exists(intradayOperation));

            // Removing the statement also removes its operation. The intraday operation, which
            // belongs to no statement, needs its own removal.
            var removed = FBankStatement.RemoveStatement(statement.Id);
            Assert.IsTrue(removed.Success, removed.ToString());
            Assert.IsTrue(FBankOperations.RemoveBankOperations(new[] { intradayOperation }).Success);
            Assert.IsFalse(StatementTestData.Exists(statement.Id) || StatementTestData.Exists(statementOperation) || StatementTestData.Exists(intradayOperation));
        }
    }

    /// <summary>Company accounts whose bank system reads BNP Paribas MT940 - REF and writes BGŻ PLI - REF; statements, operations and transfers for them.</summary>
    internal static class StatementTestData
    {
        /// <summary>
        /// These are the statement import format and the transfer export format given to the bank
        /// system of each account that Account creates. BankTransferSendTest relies on this export
        /// format refusing an empty title.
        /// </summary>
        public static readonly Guid ParibasRefImport = new Guid("{2F2C92BC-96D2-462c-8846-770856BF6DB2}");
        public static readonly Guid BgzRefExport = new Guid("{6626cfbb-c652-4a23-aa78-45e9b644df81}");

        /// <summary>The call's file dialog answered with the files, as a user picks them: typed into its file name box, then Open.</summary>
        public static IResult FilesPicked(Func<IResult> call, params string[] files)
        {
            // This runs on each idle tick of the message loop while call waits in a dialog. Each
            // open form with an editable drop-down combo box and an accept button gets the paths,
            // each quoted and joined by spaces, and then its accept button is clicked. For two
            // paths a and b, the box gets "a" "b".
            EventHandler idle = (sender, e) =>
            {
                // The form list is copied first because clicking accept can close a form while the
                // loop walks the list.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    var name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    // Forms without such a box or without an accept button are passed over, so
                    // other windows open during the call are not touched.
                    if (name == null || form.AcceptButton == null) continue;
                    name.Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
                    form.AcceptButton.PerformClick();
                }
            };
            Application.Idle += idle;
            // The handler is removed even when call throws, so no later test's forms are answered
            // with these files.
            try { return call(); }
            finally { Application.Idle -= idle; }
        }

        public static string Folder()
        {
            // Each call creates a new directory under the temp path, named with a fresh Guid, so
            // separate calls do not share a folder.
            string dir = Path.Combine(Path.GetTempPath(), "bank-statements-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static IBankAccount Account(string number, string name, bool vat = false)
        {
            IBankAccount account;
            // An account already stored under the number is returned as it is, and name and vat
            // are ignored. Because stored data persists, only the first caller's arguments take
            // effect.
            FBankAccounts.GetBankAccountByAccountNo(number, out account);
            if (account != null) return account;
            // Each new account gets its own bank system, and one fresh folder serves for both
            // statements and transfers.
            var system = new CBankSystem { Name = "System " + name, StatementInFormatId = new CIdentifier(ParibasRefImport), TransferOutFormatId = new CIdentifier(BgzRefExport) };
            Assert.IsTrue(FBankSystem.SaveBankSystem(system).Success);
            string dir = Folder();
            var created = new CBankAccount(name, "BNP Paribas", number) { Currency = "PLN", VatAccount = vat, BankSystem = system, StatementsFolder = dir, TransfersFolder = dir };
            var saved = FBankAccounts.SaveBankAccount(created);
            Assert.IsTrue(saved.Success, saved.ToString());
            // The account is read back after saving, so callers get the stored account rather than
            // the object just built.
            FBankAccounts.GetBankAccountByAccountNo(number, out account);
            return account;
        }

        public static BankOperationDocument Operation(decimal amount, string title, string contractorAccount, DateTime? day = null, string reference = "")
        {
            // The sign follows the amount: a negative amount gives D, and zero or positive gives
            // C. The one date serves as both the accounting date and the currency date.
            DateTime date = day ?? DateTime.Today;
            return new BankOperationDocument
            {
                Amount = amount, OperationSign = amount < 0 ? BankOperationType.D : BankOperationType.C, Title = title, ClientReference = reference,
                AccountingDate = date, CurrencyDate = date, ContractorAccount = contractorAccount, ContractorName = "JAN KOWALSKI", Currency = "PLN", OperationCodeGVC = 20
            };
        }

        public static BankStatementDocument Statement(string accountNo, string number, DateTime day, params BankOperationDocument[] operations)
        {
            var statement = new BankStatementDocument();
            statement.Header.AccountNumber = accountNo;
            statement.Header.StatementNumber = number;
            statement.Header.OpenBalance.Date = day;
            statement.Header.OpenBalance.CurrencyType = "PLN";
            // Operations are added through AddOperation in the given order. The VAT pair test
            // relies on this order when it uses ElementAt.
            foreach (var operation in operations) statement.AddOperation(operation);
            return statement;
        }

        /// <summary>A BNP Paribas MT940 statement of one operation (sign C or D) on the day.</summary>
        public static string Mt940(string accountNo, string number, DateTime day, string amount, string sign, string title)
        {
            // The tags follow MT940: :20: reference, :25: account with the PL prefix, :28C:
            // statement number, :60F: and :62F: opening and closing balances, :61: the single
            // operation and :86: its details. In :61:, the yyMMdd value date is followed by the
            // entry date as MMdd, which is the last four characters of the same text, then the
            // sign and the amount. The counterparty account in :86: is fixed.
            string d = day.ToString("yyMMdd");
            return ":20:1234567890\r\n:25:/PL" + accountNo + "\r\n:28C:" + number + "\r\n:60F:C" + d + "PLN1000,00\r\n" +
                   ":61:" + d + d.Substring(2) + sign + amount + "N020NONREF//BANKREF1\r\n" +
                   ":86:020^00PRZELEW^20" + title + "^27JAN KOWALSKI^38PL35114020040000300201356601\r\n:62F:C" + d + "PLN1000,00\r\n-\r\n";
        }

        public static List<BankStatementDocument> Statements(string accountNo)
        {
            ICollection<BankStatementDocument> statements;
            // This loads every stored statement and keeps those whose account number, with the
            // IBAN country code removed, equals accountNo, so a stored PL22... number matches
            // 22....
            Assert.IsTrue(FBankStatement.GetStatements(DocumentIds(BankDocumentsHierarchy.Types.Bank.Statement.Guid), out statements).Success);
            return statements.Where(s => FBankingInfos.RemoveIBANCountryCode(s.Header.AccountNumber) == accountNo).ToList();
        }

        public static List<BankOperationDocument> Operations(BankStatementDocument statement)
        {
            // Only links of the bank-operation type are followed, and each linked operation is
            // loaded with its load asserted.
            return statement.LinkedDocuments.Where(l => l.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid)
                .Select(l => { BankOperationDocument o; Assert.IsTrue(FBankOperations.GetBankOperation(l.Id, out o).Success); return o; }).ToList();
        }

        public static int OperationsCount()
        {
            // This counts operation documents across all stored documents, so the number is
            // meaningful only as a before-and-after difference.
            return DocumentIds(BankDocumentsHierarchy.Types.Bank.Operation.Guid).Count;
        }

        public static bool Exists(IIdentifier id)
        {
            bool exists = false;
            Assert.IsTrue(FDocuments.DocumentExists(id, ref exists).Success);
            return exists;
        }

        private static List<IIdentifier> DocumentIds(Guid typeGuid)
        {
            Symfonia.Common.DAL.IDREnumerable<DBDocument> docs;
            // All documents are enumerated and filtered by type in memory. The list is built
            // before the using block disposes the enumerable.
            Assert.IsTrue(FDocuments.GetDocuments(out docs, -1, null, null, null).Success);
            using (docs)
                return docs.Where(d => d.TypeId.GuidId == typeGuid).Select(d => d.Id).ToList();
        }
    }
}
