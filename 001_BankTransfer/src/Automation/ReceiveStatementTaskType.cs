/*
 * Describes the statement-receiving task type. Its GlobalID is the task type passed by
 * ReceiveStatementExecutor.RegisterTask, its name comes from the ReceivingBankStatements resource,
 * and its functionality is FVBank.
 */
namespace PrilaDex.BankTransfer.Service.Automation
{
    using PrilaDex.Automation;

    using System;

    public class ReceiveStatementTaskType : IType
    {
        public static readonly Guid GlobalID = new Guid("{1A763481-C733-4372-B92A-2FE5E04FFB3D}");

        public ReceiveStatementTaskType()
        {
            Name = AutomationRes.ReceivingBankStatements;
        }

        #region IType

        public Guid ID { get { return GlobalID; } }

        public String Name { get; private set; }

        public ApplicationFuncionality? Functionality { get { return ApplicationFuncionality.FVBank; } }
        #endregion
    }
}
