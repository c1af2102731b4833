/*
 * Sends bank transfers into transfer files and checks the resulting files, states, export numbers
 * and reference numbers. NewFiles takes a snapshot of an account's transfers folder, runs the send
 * and returns only the files that appeared, so files left by earlier tests do not count. Accounts
 * and transfers come from TransferTestData and StatementTestData and persist between tests, so
 * each test uses its own amounts to find its lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Symfonia.Common.Defs;
using States = PrilaDex.BankTransfer.Service.BankDocumentsHierarchy.Dictionaries.Statuses.Elements;
using SystemStates = PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankTransferSendTest
    {
        /// <summary>
        /// Two accounts let one send call touch two transfers folders.
        /// </summary>
        private const string First = "85109010145000000000000506", Second = "58109010145000000000000507";

        private static string[] NewFiles(IBankAccount account, Action send)
        {
            // A folder that does not exist yet counts as empty.
            var before = Directory.Exists(account.TransfersFolder) ? Directory.GetFiles(account.TransfersFolder) : new string[0];
            send();
            return Directory.GetFiles(account.TransfersFolder).Except(before).ToArray();
        }

        [TestMethod]
        public void SendBankTransfers_Foreground_OneFilePerAccountInItsTransfersFolder()
        {
            var first = TransferTestData.Account(First);
            var second = TransferTestData.Account(Second);
            var a = TransferTestData.Saved(TransferTestData.Plain(First, 31m));
            var b = TransferTestData.Saved(TransferTestData.Plain(First, 32m));
            var c = TransferTestData.Saved(TransferTestData.Plain(Second, 33m));
            var ids = new[] { a.Id, b.Id, c.Id };

            string[] secondFiles = null;
            // The calls are nested so the outer one watches the first account's folder and the
            // inner one the second's, around a single send of all three transfers.
            var firstFiles = NewFiles(first, () => secondFiles = NewFiles(second, () =>
            {
                var result = FBankTransfer.SendBankTransfers(ids);
                Assert.IsTrue(result.Success, result.ToString());
            }));

            // Each account gets one file. The two transfers on First share a file of two lines,
            // one per transfer.
            Assert.AreEqual(1, firstFiles.Length);
            Assert.AreEqual(1, secondFiles.Length);
            var lines = File.ReadAllLines(firstFiles[0]);
            Assert.AreEqual(2, lines.Length);
            StringAssert.StartsWith(lines[0], "110,");
            // Amounts are written in hundredths: 31m appears as 3100 and 32m as 3200.
            StringAssert.Contains(lines[0], ",3100,");
            StringAssert.Contains(lines[1], ",3200,");

            List<BankTransferDocument> sent;
            Assert.IsTrue(FBankTransfer.GetBankTransfersByIdsAndStatuses(ids, new List<Guid> { SystemStates.Sent.Guid }, out sent).Success);
            Assert.AreEqual(3, sent.Count);
            int exportNumber;
            Assert.IsTrue(FBankTransfer.GetExportNumber(out exportNumber).Success);
            // The current export number equals the highest export id among the sent transfers.
            // Transfers sent in one file share one id, which also appears in the file name between
            // an underscore and p_.
            Assert.AreEqual(exportNumber, sent.Max(t => t.ExportId));
            Assert.AreEqual(sent.Single(t => t.Id.Equals(a.Id)).ExportId, sent.Single(t => t.Id.Equals(b.Id)).ExportId);
            StringAssert.Contains(Path.GetFileName(firstFiles[0]), "_" + sent.Single(t => t.Id.Equals(a.Id)).ExportId + "p_");
            Assert.IsTrue(sent.All(t => t.Attachments.Count == 1));

            // by reference number, on the account
            var reference = sent.Single(t => t.Id.Equals(c.Id)).ReferenceNumber;
            // Reference numbers carry a fixed prefix. The lookup by reference is scoped to an
            // account, so the same number finds c on the second account and nothing on the first.
            StringAssert.StartsWith(reference, "SAGE");
            List<BankTransferDocument> byReference;
            Assert.IsTrue(FBankTransfer.GetBankTransfersByReferenceNumber(second.Element.Id.GuidId, reference, SCTDateTime.MaxValue, out byReference).Success);
            Assert.AreEqual(c.Id.GuidId, byReference.Single().Id.GuidId);
            Assert.IsTrue(FBankTransfer.GetBankTransfersByReferenceNumber(first.Element.Id.GuidId, reference, SCTDateTime.MaxValue, out byReference).Success);
            Assert.AreEqual(0, byReference.Count);

            // nothing left to send
            StringAssert.Contains(TransferTestData.Errors(FBankTransfer.SendBankTransfers(ids)), "Nie wybrano przelewów o statusie 'Do wysłania'");
        }

        [TestMethod]
        public void SendBankTransfers_RefusedByTheFormat_LeftToSend_SentWhenMended()
        {
            // BGŻ PLI - REF asks for a title
            var account = StatementTestData.Account("38160014620000000000006605", "Odmowa");
            // The account comes from StatementTestData, whose export format requires a title, so
            // the empty title makes the format refuse the transfer.
            var untitled = TransferTestData.Plain("38160014620000000000006605", 34m);
            untitled.Title = "";
            var transfer = TransferTestData.Saved(untitled);

            // sent as the task: the format's refusal is the task's result
            var files = NewFiles(account, () => StringAssert.Contains(TransferTestData.Errors(TransferTestData.Tasks(() => FBankTransfer.SendBankTransfers(new[] { transfer.Id }))), "Tytuł przelewu nie może być pusty"));

            // A refused transfer writes no file, stays in the to-send state and keeps its export
            // id, so no export number is used up.
            Assert.AreEqual(0, files.Length);
            BankTransferDocument read;
            Assert.IsTrue(FBankTransfer.GetBankTransfer(transfer.Id, out read).Success);
            Assert.AreEqual(States.ToSend.Guid, read.InternalStateId.GuidId);
            Assert.AreEqual(transfer.ExportId, read.ExportId, "no package number");
            ((BankTransferPlainDocument)read).Title = "Faktura 34";
            // Once given a title and saved again, the same transfer is sent and writes one file.
            TransferTestData.Saved(read);
            files = NewFiles(account, () => Assert.IsTrue(FBankTransfer.SendBankTransfers(new[] { transfer.Id }).Success));
            Assert.AreEqual(1, files.Length);
        }

        [TestMethod]
        public void SendBankTransfers_Background_RunsTheTaskThatWritesTheFile()
        {
            var first = TransferTestData.Account(First);
            var transfer = TransferTestData.Saved(TransferTestData.Plain(First, 41m));
            // Asks for the background path. The flag is passed by ref, so the call can change it.
            bool background = true;

            var files = NewFiles(first, () =>
            {
                // The task's result carries the completion message checked next, and the file is
                // expected to exist once Tasks returns.
                var result = TransferTestData.Tasks(() => FBankTransfer.SendBankTransfers(new[] { transfer.Id }, ref background));
                Assert.IsTrue(result.Success, result.ToString());
                CollectionAssert.Contains(result.GetUsersInfos(true), "Zakończono poprawnie");
            });

            Assert.AreEqual(1, files.Length);
            // 41m appears as 4100, in hundredths.
            StringAssert.Contains(File.ReadAllText(files[0]), ",4100,");
            BankTransferDocument read;
            Assert.IsTrue(FBankTransfer.GetBankTransfer(transfer.Id, out read).Success);
            Assert.AreEqual(SystemStates.Sent.Guid, read.InternalStateId.GuidId);
        }

        [TestMethod]
        public void ExportNumbers_NextIsOneMoreAndBecomesCurrent()
        {
            int next, current, after;
            // Each GetNextExportNumber call takes a new number and makes it the current one, so
            // this test uses up two numbers.
            Assert.IsTrue(FBankTransfer.GetNextExportNumber(out next).Success);
            Assert.IsTrue(FBankTransfer.GetExportNumber(out current).Success);
            Assert.AreEqual(next, current);
            Assert.IsTrue(FBankTransfer.GetNextExportNumber(out after).Success);
            Assert.AreEqual(next + 1, after);
        }
    }
}
