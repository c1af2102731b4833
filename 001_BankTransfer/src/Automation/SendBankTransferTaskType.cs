/*
 * Describes the transfer-sending task type. Its GlobalID is the task type under which
 * SendBankTransferExecutor.RegisterTask registers jobs, its name comes from the
 * SendingBankTransfers resource, and its functionality is FVBank.
 */
namespace PrilaDex.BankTransfer.Service.Automation
{
    using PrilaDex.Automation;

    using System;

    public class SendBankTransferTaskType : IType
    {
        public static readonly Guid GlobalID = new Guid("{8C2E1F97-F613-428b-BCAB-B25C7A3CDAAB}");

        public SendBankTransferTaskType()
        {
            Name = AutomationRes.SendingBankTransfers;
        }

        #region IType

        public Guid ID { get { return GlobalID; } }

        public String Name { get; private set; }

        public ApplicationFuncionality? Functionality { get { return ApplicationFuncionality.FVBank; } }
        #endregion
    }
}
