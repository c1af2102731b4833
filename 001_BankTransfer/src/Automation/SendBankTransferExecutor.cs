/*
 * Sends a list of bank transfers for one account in a background automation task. RegisterTask
 * stores the account, the transfers and the format parameters in SendBankTransferExecutorData and
 * registers them under the send task type and this executor's GlobalID. Later, _DoJob passes all
 * three to FBankTransfer.SendBankTransfers and hands the returned result to HandleResult.
 */
namespace PrilaDex.BankTransfer.Service.Automation
{
    using PrilaDex.Automation;
    using PrilaDex.Automation.Service;
    using Symfonia.Common.Defs;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Trasa wysyłania przelewu bankowego
    /// </summary>
    public class SendBankTransferExecutor : BankExecutorBase<SendBankTransferExecutorData>
    {
        public static readonly Guid GlobalID = new Guid("{4277A44D-DD2E-4586-8803-1431E101F4B7}");

        /// <summary>
        /// Rejestracja zadania
        /// </summary>
        /// <param name="bankAccount">Rachunek bankowy</param>
        /// <param name="transfers">Przelewy do wysłania</param>
        /// <param name="formatParameters">Parametry formatu przelewów</param>
        public static IResult RegisterTask(IBankAccount bankAccount, IList<BankTransferDocument> transfers, SendTransfersParameters formatParameters)
        {
            // Registration failures are caught into this result rather than thrown to the caller.
            CResult res = new CResult("SendBankTransferExecutor.RegisterTask");
            try
            {
                SendBankTransferExecutorData data = new SendBankTransferExecutorData();

                data.BankAccount = bankAccount;
                data.Transfers = transfers;
                data.FormatParameters = formatParameters;

                res.Check(AutomationService.RegisterTask(SendBankTransferTaskType.GlobalID, SendBankTransferExecutor.GlobalID, data));
            }
            catch (Exception exception)
            {
                res.Add(exception);
            }

            return res;
        }

        public SendBankTransferExecutor()
        {
            this.ParalelTaskExecuting = false;
        }

        public override Guid ID
        {
            get { return GlobalID; }
        }

        protected override string _StartInfo
        {
            get
            {
                return AutomationRes.SendingBankTransfers;
            }
        }

        protected override SendBankTransferExecutorData _DoJob(SendBankTransferExecutorData data)
        {
            // ścieżka z wynikiem
            IResult res = FBankTransfer.SendBankTransfers(data.BankAccount, data.Transfers, data.FormatParameters);

            this.HandleResult(res);

            return data;
        }
    }
}
