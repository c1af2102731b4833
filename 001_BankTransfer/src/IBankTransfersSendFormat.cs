using System.Collections.Generic;
using PrilaDex.BankTransfer.Service.BankService;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
	/// <summary>
	/// Expected order: PrepareBankTransferReferenceNumber sets each document's reference number.
	/// PrepareToSendBankTransfersToBank then produces a single SendTransfersParameters for the
	/// whole collection. SendBankTransfersToBank is then called once with that same collection and
	/// those parameters. The host gets the outcome through TransfersSent.
	/// </summary>
	public interface IBankTransfersSendFormat : IBankFormat
	{
        /// <summary>
        /// Build the IBankTransferOrder.ReferenceNumber property according to the format specification
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        IResult PrepareBankTransferReferenceNumber(BankTransferDocument doc);
        /// <summary>
        /// [Out] list of the transfer parameters
        /// According to naming synergy
        /// </summary>
        /// <param name="bankAccount"></param>
        /// <param name="transfers"></param>
        /// <param name="sendParameters"></param>
        /// <returns></returns>
		IResult PrepareToSendBankTransfersToBank(
				IBankAccount bankAccount,
				ICollection<BankTransferDocument> transfers,
                out SendTransfersParameters sendParameters);
        /// <summary>
        /// Actual transfer activity
        /// Method invoked only once
        /// Parameters for one communication method only provided (if any)
        /// Result of one method, which obliges to invoke every tranfer operation by this method. (every single transfer order to bank) 
        /// </summary>
        /// <param name="bankAccount"></param>
        /// <param name="transfers"></param>
        /// <param name="sendParameters"></param>
        /// <returns></returns>
		IResult SendBankTransfersToBank(
				IBankAccount bankAccount,
				ICollection<BankTransferDocument> transfers,
                SendTransfersParameters sendParameters);
        /// <summary>
        /// Ta metoda nie jest zdarzeniem w COM-ie jest zdarzeniem w .NET-cie: plugin wzywa AppHost o pomoc, AppHost wzywa WindowHost (RZ) o prezentowanie formatu,
        /// jest jed metoda wywoływana by przekazać mu w event-args (bank statements) kontekst. Zdarzenie S.A.P. nie zna.
        /// </summary>
        event ResultEventHandler<BankTransfersSentEventArgs> TransfersSent;
	}
}
