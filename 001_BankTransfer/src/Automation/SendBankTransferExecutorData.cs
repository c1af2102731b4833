/*
 * Carries the job input for sending transfers from RegisterTask to _DoJob: the company bank
 * account, the transfers and the format parameters. _DoJob reads all three unchanged and passes
 * them to SendBankTransfers. Id satisfies IIdentifiable; RegisterTask sets the other three
 * properties but not Id.
 */
using PrilaDex.Automation;
using Symfonia.Common.Defs;
using System.Collections.Generic;

namespace PrilaDex.BankTransfer.Service.Automation
{
    public class SendBankTransferExecutorData : IIdentifiable
    {

        // ---------- PROPERTIES -------------------------------------------------------------------------------------------

        #region SendTransfersParameters FormatParameters
        public SendTransfersParameters FormatParameters { get; set; }
        #endregion

        #region IList<BankTransferDocument> Transfers

        private IList<BankTransferDocument> transfers;

        public IList<BankTransferDocument> Transfers
        {
            get { return transfers; }
            set { transfers = value; }
        }

        #endregion

        #region IBankAccount BankAccount

        private IBankAccount bankAccount;

        public IBankAccount BankAccount
        {
            get { return bankAccount; }
            set { bankAccount = value; }
        }

        #endregion

        #region IIdentifier Id

        private IIdentifier id;

        public IIdentifier Id
        {
            get { return id; }
            set { id = value; }
        }

        #endregion

    }

}
