/*
 * Holds the job input for statement receiving: the format parameters, from which _DoJob reads the
 * bank account, and the Id that IIdentifiable requires. RegisterTask fills only FormatParameters.
 */
namespace PrilaDex.BankTransfer.Service.Automation
{
    using PrilaDex.Automation;
    using Symfonia.Common.Defs;


    public class ReceiveStatementExecutorData : IIdentifiable
    {
        // ---------- PROPERTIES -------------------------------------------------------------------------------------------

        #region ReceiveStatementsParameters FormatParameters

        public ReceiveStatementsParameters FormatParameters { get; set; }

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
