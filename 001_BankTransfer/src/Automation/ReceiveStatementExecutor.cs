/*
 * Receives bank statements and intraday documents in a background automation task. RegisterTask
 * stores the format parameters in ReceiveStatementExecutorData and registers them under the
 * receive task type and this executor's GlobalID. Later, _DoJob takes the bank account from those
 * parameters and attaches OnReceivedStatementsAndIntradaysDocuments to the statement format of the
 * account's bank system. It then asks that format to receive documents, and the handler saves each
 * batch it is given. The handler is detached once receiving ends.
 */
namespace PrilaDex.BankTransfer.Service.Automation
{
    using PrilaDex.Automation;
    using PrilaDex.Automation.Service;
    using Symfonia.Common.Defs;

    using System;

    /// <summary>
    /// Trasa importu wyciągu bankowego
    /// </summary>
    public class ReceiveStatementExecutor : BankExecutorBase<ReceiveStatementExecutorData>
    {
        public static readonly Guid GlobalID = new Guid("{ED1071AC-DCF5-4496-83B8-A39B15EEA019}");

        /// <summary>
        /// Rejestracja zadania
        /// </summary>
        /// <param name="bankAccount">Rachunek bankowy</param>
        /// <param name="formatParameters">Parametry formatu</param>
        public static IResult RegisterTask(IBankAccount bankAccount, ReceiveStatementsParameters formatParameters)
        {
            // Exceptions raised while registering are added to this result, so they reach the
            // caller only through the returned IResult.
            CResult res = new CResult("ImportStatementExecutor.RegisterTask");
            try
            {
                ReceiveStatementExecutorData data = new ReceiveStatementExecutorData();

                data.FormatParameters = formatParameters;

                res.Check(AutomationService.RegisterTask(ReceiveStatementTaskType.GlobalID, ReceiveStatementExecutor.GlobalID, data));
            }
            catch (Exception exception)
            {
                res.Add(exception);
            }

            return res;
        }

        public ReceiveStatementExecutor()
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
                return AutomationRes.ReceivingBankStatements;
            }
        }

        protected override ReceiveStatementExecutorData _DoJob(ReceiveStatementExecutorData data)
        {
            // Ścieżka z wynikiem.
            CResult res = new CResult("Odbieranie dokumentów wyciągów i intraday w tle");

            try
            {
                // The account is read from the format parameters, so a null FormatParameters or
                // account ends up as a caught exception in the result.
                IBankAccount bankAccount = data.FormatParameters.BankAccount;

                using (new IgnoreAssemblyVersionScope())
                {
                    try
                    {
                        // The handler must be attached before ReceiveStatementsOrIntradaysFromBank
                        // runs so that documents delivered during receiving are saved.
                        bankAccount.BankSystem.StatementInFormat.StatementsOrIntradaysReceived += this.OnReceivedStatementsAndIntradaysDocuments;
                        res.Check(bankAccount.BankSystem.StatementInFormat.ReceiveStatementsOrIntradaysFromBank(bankAccount, data.FormatParameters));
                    }
                    finally
                    {
                        // Detaching in finally keeps the handler from staying attached to the
                        // format object when receiving throws.
                        bankAccount.BankSystem.StatementInFormat.StatementsOrIntradaysReceived -= this.OnReceivedStatementsAndIntradaysDocuments;
                    }

                }
            }
            catch (Exception exception)
            {
                res.Add(exception);
            }

            // Called for success and failure alike; the input data is returned unchanged.
            this.HandleResult(res);

            return data;
        }

        public IResult OnReceivedStatementsAndIntradaysDocuments(object sender, StatementsOrIntradaysReceivedEventArgs args)
        {
            CResult res = new CResult("OnReceivedStatementsAndIntradaysDocuments");
                
            // A save failure is returned in the handler's result instead of being thrown into the
            // code that raised the event.
            try
            {
                res.Check(FBankStatement.SaveReceivedStatementsAndIntradaysDocuments(args));
            }
            catch (Exception exception)
            {
                res.Add(exception);
            }

            return res;
        }
    }
}
