/*
 * Background automation task that links bank operations to their matching transfers. RegisterTask
 * queues a list of operation identifiers with the automation service under this executor's ID and
 * the link type's ID. When the task runs, _DoJob loads each operation and asks FBankOperations to
 * link it. Failures are collected into a result that is passed to HandleResult rather than thrown
 * to the caller.
 */
using PrilaDex.Automation.Service;
using PrilaDex.BankTransfer.Service.Automation;
using PrilaDex.Tools;
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Zadanie EP, związane z powiązywaniem operacji bankowych z odpowiadającymi im transferami 
    /// </summary>
    public class LinkTransferWithOperationExecutor : BankExecutorBase<List<IIdentifier>>
    {
        /// <summary>
        /// Identyfikator zadania
        /// </summary>
        public static readonly Guid globalID = new Guid("2F1492A7-0577-47bd-B2CA-B4690E01645B");

        /// <summary>
        /// Rejestruje zadanie do wykonania
        /// </summary>
        /// <param name="ids">Operacje bankowe</param>
        /// <returns>Wynik operacji</returns>
        public static IResult RegisterTask(List<IIdentifier> ids)
        {
            var res = new CResult("LinkTransferWithOperationExecutor.RegisterTask");
            try
            {
                // Exceptions from registration are added to the returned result instead of
                // propagating, so callers must inspect it.
                res.Check(AutomationService.RegisterTask(LinkTransferWithOperationType.globalID, globalID, ids));
            }
            catch (Exception e)
            {
                res.Add(e);
            }

            return res;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public LinkTransferWithOperationExecutor()
        { }


        /// <summary>
        /// Id zadania
        /// </summary>
        public override Guid ID => globalID;


        /// <summary>
        /// Informacja o zadaniu
        /// </summary>
        protected override string _StartInfo
        {
            get { return AutomationRes.LinkingTransfersWithOperations; }
        }

        /// <summary>
        /// Powiązuje przelewy z operacjami bankowymi
        /// </summary>
        /// <param name="data">Lista identyfikatorów operacji</param>
        /// <returns>Powiązane operacje</returns>
        protected override List<IIdentifier> _DoJob(List<IIdentifier> data)
        {
            CResult res = new CResult("LinkTransferWithOperationExecutor._DoJob");

            try
            {
                // A null list becomes an exception that is caught below, so it reaches
                // HandleResult like any other failure.
                if (data == null)
                {
                    throw new Exception("Niepoprawne dane.");
                }

                // Link outcomes are gathered in a separate result and merged into res once, after
                // the loop.
                CResult linkOperationWithMatchingTransferResult = new CResult("Łączenie operacji z przelewami");

                // The meter is labelled with the operation count, for example "OperationsCount=3"
                // for three identifiers.
                using (PerformanceMeterScope actionMeter = new PerformanceMeterScope("LinkTransferWithOperationExecutor", "OperationsCount=" + data.Count.ToString()))
                {
                    foreach (IIdentifier operationId in data)
                    {
                        BankOperationDocument bankOperationDoc;
                        // Each operation is loaded by its identifier before linking, and its load
                        // result is checked into res directly.
                        res.CheckAndVerify(FBankOperations.GetBankOperation(operationId, out bankOperationDoc));
                        linkOperationWithMatchingTransferResult.Check(FBankOperations.LinkOperationWithMatchingTransfer(bankOperationDoc));
                    }

                    res.Check(linkOperationWithMatchingTransferResult);
                }
            }
            catch (Exception e)
            {
                res.Add(e);
            }
            HandleResult(res);
            // The input list is returned as given, including null, regardless of which links
            // succeeded.
            return data;
        }

        private void Sender_SendingProgressChanged(int value)
        {
        }
    }
}
