/*
 * Walks bank transfers through their states. It covers acceptance and rejection while the
 * acceptance parameter is on, the refusals while it is off, a hand-set state refused on save, and
 * cancelling, bank rejection and removal around sending. Each step reads the transfer back through
 * State, so the stored state is checked rather than the object in memory. The acceptance parameter
 * is global, so a finally block switches it back off for the tests that follow.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.DocumentsSystem;
using PrilaDex.Tools;
using Symfonia.Common.Defs;
using States = PrilaDex.BankTransfer.Service.BankDocumentsHierarchy.Dictionaries.Statuses.Elements;
using SystemStates = PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankTransferStateTest
    {
        private const string Pln = "42109010145000000000000504";

        /// <summary>
        /// Reads the transfer again from storage and returns its internal state Guid.
        /// </summary>
        private static Guid State(BankTransferDocument transfer)
        {
            BankTransferDocument read;
            Assert.IsTrue(FBankTransfer.GetBankTransfer(transfer.Id, out read).Success);
            return read.InternalStateId.GuidId;
        }

        private static BankTransferDocument Saved(decimal amount)
        {
            return TransferTestData.Saved(TransferTestData.Plain(Pln, amount));
        }

        [TestMethod]
        public void Acceptance_AcceptAndRejectOnlyWhenRequiredAndForAcceptance()
        {
            TransferTestData.Account(Pln);
            // With acceptance on, new transfers start out waiting for acceptance.
            ParametersService.SetParameterValue(ParametersFuncionality.EP_BankTransferAcceptance, true);
            try
            {
                var accepted = Saved(11m);
                var rejected = Saved(12m);
                Assert.AreEqual(States.ForAcceptance.Guid, State(accepted));

                Assert.IsTrue(FBankTransfer.AcceptBankTransfers(new[] { accepted.Id }).Success);
                Assert.AreEqual(States.ToSend.Guid, State(accepted));
                // Accepting moves a transfer to to-send. An accepted transfer can no longer be
                // rejected, and the rejected one below can no longer be accepted.
                StringAssert.Contains(TransferTestData.Errors(FBankTransfer.RejectBankTransfers(new[] { accepted.Id })), "Nie można odrzucić przelewu");

                Assert.IsTrue(FBankTransfer.RejectBankTransfers(new[] { rejected.Id }).Success);
                Assert.AreEqual(States.NotAccepted.Guid, State(rejected));
                StringAssert.Contains(TransferTestData.Errors(FBankTransfer.AcceptBankTransfers(new[] { rejected.Id })), "Nie można zaakceptować przelewu");

                // edited by the user: back for acceptance
                BankTransferDocument edited;
                Assert.IsTrue(FBankTransfer.GetBankTransfer(rejected.Id, out edited).Success);
                edited.Amount = 13m;
                // The state is reset after a user edit and before saving, which brings a rejected
                // transfer back to waiting for acceptance.
                Assert.IsTrue(FBankTransfer.SetBankTransferStateAfterUserEdit(edited).Success);
                TransferTestData.Saved(edited);
                Assert.AreEqual(States.ForAcceptance.Guid, State(rejected));
            }
            finally
            {
                ParametersService.SetParameterValue(ParametersFuncionality.EP_BankTransferAcceptance, false);
            }

            // With acceptance off, new transfers are ready to send at once, and accepting them is
            // refused.
            var toSend = Saved(14m);
            Assert.AreEqual(States.ToSend.Guid, State(toSend));
            StringAssert.Contains(TransferTestData.Errors(FBankTransfer.AcceptBankTransfers(new[] { toSend.Id })), "Akceptacja przelewów jest wyłączona");

            // a state the machine does not allow from 'to send', set by hand
            BankTransferDocument byHand;
            Assert.IsTrue(FBankTransfer.GetBankTransfer(toSend.Id, out byHand).Success);
            // The not-accepted state cannot be reached from to-send. The save is refused, and the
            // stored state stays to-send.
            byHand.InternalStateId = new CIdentifier(States.NotAccepted.Guid);
            StringAssert.Contains(TransferTestData.Errors(FBankTransfer.SaveBankTransfer(byHand)), "Ten status można zmienić tylko na");
            Assert.AreEqual(States.ToSend.Guid, State(toSend));
        }

        [TestMethod]
        public void SentTransfers_CancelBankRejectAndRemove()
        {
            TransferTestData.Account(Pln);
            var canceled = Saved(21m);
            var bankRejected = Saved(22m);
            var removed = Saved(23m);

            List<BankTransferDocument> transfers;
            Assert.IsTrue(FBankTransfer.GetBankTransfers(new[] { canceled.Id }, out transfers).Success);
            // Before sending, neither cancelling nor marking as rejected by the bank is allowed.
            StringAssert.Contains(TransferTestData.Errors(FBankTransfer.AreTransfersReadyToCancel(transfers)), "Nie można anulować przelewu");
            StringAssert.Contains(TransferTestData.Errors(FBankTransfer.MarkBankTransfersAsRejectedByBank(new[] { bankRejected.Id })), "jako odrzucony przez bank");

            var send = FBankTransfer.SendBankTransfers(new[] { canceled.Id, bankRejected.Id });
            Assert.IsTrue(send.Success, send.ToString());
            Assert.AreEqual(SystemStates.Sent.Guid, State(canceled));

            Assert.IsTrue(FBankTransfer.GetBankTransfers(new[] { canceled.Id }, out transfers).Success);
            // Once the transfers are sent, cancelling and marking as rejected by the bank are both
            // allowed.
            Assert.IsTrue(FBankTransfer.AreTransfersReadyToCancel(transfers).Success);
            Assert.IsTrue(FBankTransfer.CancelBankTransfers(transfers).Success);
            Assert.AreEqual(SystemStates.Canceled.Guid, State(canceled));

            Assert.IsTrue(FBankTransfer.MarkBankTransfersAsRejectedByBank(new[] { bankRejected.Id }).Success);
            Assert.AreEqual(States.BankRejected.Guid, State(bankRejected));

            // sent transfers stay; the others go
            Assert.IsTrue(FBankTransfer.SendBankTransfers(new[] { removed.Id }).Success);
            // A sent transfer cannot be removed, while cancelled and bank-rejected transfers can.
            StringAssert.Contains(TransferTestData.Errors(FBankTransfer.RemoveBankTransfers(new[] { removed.Id })), "Przelewu o tym statusie nie można usunąć");
            Assert.IsTrue(FBankTransfer.RemoveBankTransfers(new[] { canceled.Id, bankRejected.Id }).Success);
            // One flag serves both checks: the first call must leave it false, and the second must
            // set it true.
            bool exists = false;
            PrilaDex.Documents.Services.FDocuments.DocumentExists(canceled.Id, ref exists);
            Assert.IsFalse(exists);
            PrilaDex.Documents.Services.FDocuments.DocumentExists(removed.Id, ref exists);
            Assert.IsTrue(exists);
        }
    }
}
