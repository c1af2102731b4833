/*
 * Integration tests that check how bank statement and intraday operations get linked to sent
 * transfers. Helpers build a transfer, save it through FBankTransfer, optionally send it and read
 * it back. AssertLinked then checks both sides of a link: the operation's stored TransferGuid, the
 * transfer's Executed status, and its accounting date taken from the operation. The tests cover
 * linking when a statement is saved, linking by hand, linking by a registered task, copying the
 * recipient subject, and a file round trip where the reference written into a sent file comes back
 * in an imported MT940 statement. Each test first calls StatementTestData.Account for the shared
 * account number.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.BankTransfer.Service.Automation;
using PrilaDex.Documents;
using PrilaDex.DocumentsSystem;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankOperationLinkTest
    {
        /// <summary>
        /// Principal account of every transfer, and the account of every statement and intraday
        /// document built here.
        /// </summary>
        private const string AccountNo = "92160014620000000000006603";
        /// <summary>
        /// Recipient account on the transfers and the counterparty account given to each operation;
        /// in the round trip it also replaces the account in the generated MT940 text.
        /// </summary>
        private const string RecipientNo = "08114020040000300201356602";

        /// <summary>A transfer saved to be sent, as the transfer screen saves it.</summary>
        private static BankTransferDocument SavedTransfer(decimal amount, string title)
        {
            var transfer = new BankTransferPlainDocument { Amount = amount, Title = title, RealizationDate = DateTime.Today, IssueDate = DateTime.Today };
            transfer.Principal.Account = AccountNo;
            transfer.Principal.Name = "Firma testowa";
            transfer.Recipient.Account = RecipientNo;
            transfer.Recipient.Name = "Jan Kowalski";
            // A contractor subject in the Recipient role with a fresh random id, so
            // CopySubjectFromTransferToOperation has a subject to copy.
            transfer.AddSubject(new DocumentSubjectContractor(new CIdentifier(Guid.NewGuid()), new CIdentifier(DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid)));
            // Sets the state a newly created transfer gets before its first save; the test stops
            // here if that fails.
            Assert.IsTrue(FBankTransfer.SetBankTransferStateAfterCreate(transfer).Success);
            var saved = FBankTransfer.SaveBankTransfer(transfer);
            Assert.IsTrue(saved.Success, saved.ToString());
            return transfer;
        }

        /// <summary>The transfer sent through the account's bank system transfer format (BGŻ PLI - REF), read back.</summary>
        private static BankTransferDocument Sent(BankTransferDocument transfer)
        {
            // SendBankTransfers takes this flag by ref; its value after the call is not used here.
            bool background = false;
            var sent = FBankTransfer.SendBankTransfers(new[] { transfer.Id }, ref background);
            Assert.IsTrue(sent.Success, sent.ToString());
            // Read back after sending so the returned document carries the reference number and
            // state set by the send.
            return Transfer(transfer.Id);
        }

        private static BankTransferDocument SentTransfer(decimal amount, string title)
        {
            return Sent(SavedTransfer(amount, title));
        }

        private static BankTransferDocument Transfer(IIdentifier id)
        {
            BankTransferDocument transfer;
            Assert.IsTrue(FBankTransfer.GetBankTransfer(id, out transfer).Success);
            return transfer;
        }

        private static BankOperationDocument Operation(IIdentifier id)
        {
            BankOperationDocument operation;
            Assert.IsTrue(FBankOperations.GetBankOperation(id, out operation).Success);
            return operation;
        }

        private static void AssertLinked(BankOperationDocument operation, BankTransferDocument transfer)
        {
            // The operation is fetched again, so the check sees the persisted TransferGuid rather
            // than the object passed in.
            Assert.AreEqual(transfer.Id.GuidId, Operation(operation.Id).TransferGuid);
            var linked = Transfer(transfer.Id);
            Assert.AreEqual(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid, linked.InternalStateId.GuidId);
            // The transfer's accounting date must equal the operation's.
            Assert.AreEqual(operation.AccountingDate, linked.AccountingDate);
        }

        [TestMethod]
        public void SavedStatement_LinksOperationByReferenceAmountAndAccounts()
        {
            StatementTestData.Account(AccountNo, "Powiązania");
            var transfer = SentTransfer(45.00m, "Faktura 45");
            var other = SentTransfer(46.00m, "Faktura 46");
            // matching and sameReference are identical and both carry the first transfer's
            // reference; otherAmount carries the second transfer's reference but -46.50 against
            // its 46.00, so only the amount differs.
            var matching = StatementTestData.Operation(-45.00m, "Faktura 45", RecipientNo, reference: transfer.ReferenceNumber);
            var otherAmount = StatementTestData.Operation(-46.50m, "Faktura 46", RecipientNo, reference: other.ReferenceNumber);
            var sameReference = StatementTestData.Operation(-45.00m, "Faktura 45", RecipientNo, reference: transfer.ReferenceNumber);

            // All three operations go into one statement in this order, so matching comes before
            // sameReference.
            var result = FBankStatement.SaveStatement(StatementTestData.Statement(AccountNo, "L/1", DateTime.Today, matching, otherAmount, sameReference));

            Assert.IsTrue(result.Success, result.ToString());
            AssertLinked(matching, transfer);
            Assert.AreEqual(Guid.Empty, Operation(sameReference.Id).TransferGuid, "a reference met twice links its first operation alone");
            Assert.AreEqual(Guid.Empty, Operation(otherAmount.Id).TransferGuid);
            // The second transfer, matched by no operation, stays Sent.
            Assert.AreEqual(DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid, Transfer(other.Id).InternalStateId.GuidId);
        }

        [TestMethod]
        public void ByHand_ByTask_CopySubject()
        {
            StatementTestData.Account(AccountNo, "Powiązania");
            var byHand = SentTransfer(47.00m, "Faktura 47");
            var toSend = SavedTransfer(48.00m, "Faktura 48");
            // No client reference is passed, so this operation can only be linked by hand.
            var noReference = StatementTestData.Operation(-47.00m, "Faktura 47", RecipientNo, DateTime.Today);
            // The reference is a fixed prefix and the transfer's integer id padded to ten digits;
            // an IntId of 48 gives "SAGE0000000048". The transfer is saved but not sent yet.
            var beforeSending = StatementTestData.Operation(-48.00m, "Faktura 48", RecipientNo, DateTime.Today, string.Format("SAGE{0:D10}", toSend.Id.IntId));
            // Saved as an intraday document rather than a statement.
            var intraday = new BankIntraDayDocument { AccountNumber = AccountNo, Currency = "PLN" };
            intraday.BankOperations = new[] { noReference, beforeSending };
            Assert.IsTrue(FBankStatement.SaveIntraDay(intraday).Success);
            Assert.AreEqual(Guid.Empty, Operation(beforeSending.Id).TransferGuid, "a transfer not sent yet is not linked");

            // toSend is only saved, not sent, so the link is refused on its InternalStateId.
            var refused = FBankOperations.LinkTransferWithOperationByHand(Operation(noReference.Id), toSend);
            StringAssert.Contains(TransferTestData.Errors(refused), "Parametr 'InternalStateId' ma nieprawidłową wartość");
            Assert.AreEqual(Guid.Empty, Operation(noReference.Id).TransferGuid, "a refused link leaves nothing");
            var linked = FBankOperations.LinkTransferWithOperationByHand(Operation(noReference.Id), byHand);
            Assert.IsTrue(linked.Success, linked.ToString());
            AssertLinked(noReference, byHand);
            // Linking the same pair again is refused on TransferGuid, which the first link already
            // set.
            StringAssert.Contains(TransferTestData.Errors(FBankOperations.LinkTransferWithOperationByHand(Operation(noReference.Id), byHand)), "Parametr 'TransferGuid' ma nieprawidłową wartość");

            // Sending now gives the transfer the reference the operation was built with, which the
            // next line confirms.
            var byTask = Sent(toSend);
            Assert.AreEqual(beforeSending.ClientReference, byTask.ReferenceNumber);
            // The task is given only the operation's id; no transfer is passed to it.
            var task = TransferTestData.Tasks(() => LinkTransferWithOperationExecutor.RegisterTask(new[] { beforeSending.Id }.ToList()));
            Assert.IsTrue(task.Success, task.ToString());
            AssertLinked(beforeSending, byTask);

            var copied = Operation(beforeSending.Id);
            Guid recipient = DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid;
            // Under the default product line the copy reports success yet adds no Recipient
            // subject.
            Assert.IsTrue(FBankOperations.CopySubjectFromTransferToOperation(byTask, copied).Success);
            Assert.IsNull(FBankOperations.GetSubjectInRole(copied.Subjects, recipient), "only the retail product line copies the subject");
            // The product line is global configuration, so finally puts it back to ERP even if the
            // copy throws.
            FConfig.ConfigurationProductLine = EConfigurationProductLine.ConfProdLineMSRetail;
            try
            {
                Assert.IsTrue(FBankOperations.CopySubjectFromTransferToOperation(byTask, copied).Success);
            }
            finally
            {
                FConfig.ConfigurationProductLine = EConfigurationProductLine.ERP;
            }
            // Both now hold the same recipient subject id.
            Assert.AreEqual(FBankOperations.GetSubjectInRole(byTask.Subjects, recipient).Id.GuidId, FBankOperations.GetSubjectInRole(copied.Subjects, recipient).Id.GuidId);
        }

        [TestMethod]
        public void RoundTrip_TransferSentInRefFormat_StatementImportedInRefFormat_Linked()
        {
            // The returned account supplies the transfer and statement folders used below.
            var account = StatementTestData.Account(AccountNo, "Powiązania");
            var transfer = SentTransfer(49.00m, "Faktura 49");
            // Picks the sent .pli file containing the upper-cased title, read as Windows-1250;
            // Single fails on none or several matches.
            string sentFile = Directory.GetFiles(Environment.ExpandEnvironmentVariables(account.TransfersFolder), "*.pli")
                .Single(f => File.ReadAllText(f, Encoding.GetEncoding(1250)).Contains("FAKTURA 49"));
            // The reference follows the title and a space in the file: a line "FAKTURA 49 ABC123"
            // gives "ABC123".
            string reference = Regex.Match(File.ReadAllText(sentFile, Encoding.GetEncoding(1250)), @"FAKTURA 49 (\w+)").Groups[1].Value;
            Assert.AreEqual(transfer.ReferenceNumber, reference);

            string statementFile = Path.Combine(account.StatementsFolder, "l2.sta");
            // A debit of 49,00 whose details end in the title and the reference, with the
            // template's counterparty account replaced by the recipient's, written in code page
            // 852.
            File.WriteAllText(statementFile, StatementTestData.Mt940(AccountNo, "00002/001", DateTime.Today, "49,00", "D", "FAKTURA 49 " + reference)
                .Replace("35114020040000300201356601", RecipientNo), Encoding.GetEncoding(852));
            // Imports through the receive task, with the statement file and an empty list of other
            // files.
            var received = TransferTestData.Tasks(() => ReceiveStatementExecutor.RegisterTask(account, new ReceiveStatementDocumentFilesParameters(new FileInfo(statementFile), new FileInfo[0], account, true)));

            Assert.IsTrue(received.Success, received.ToString());
            // Exactly one statement with this number, holding exactly one operation.
            var operation = StatementTestData.Operations(StatementTestData.Statements(AccountNo).Single(s => s.Header.StatementNumber == "00002/001")).Single();
            Assert.AreEqual(reference, operation.ClientReference);
            AssertLinked(operation, transfer);
        }
    }
}
