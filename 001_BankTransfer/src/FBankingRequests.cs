/*
 * Event argument and parameter types for sending transfers and receiving bank statements. Each
 * event argument type carries a percentage progress, to which subtypes add the sent transfer
 * documents or, for one bank account, the received statement and intraday documents. A parameter
 * type bundles a bank account with a mode flag for a receive request.
 */
using System;
using System.Collections.Generic;
using PrilaDex.DocumentsSystem;
using PrilaDex.DocumentsSystem.DocumentsHierarchy;
using PrilaDex.Documents;
using PrilaDex.DocumentsRepository.Definitions;
using PrilaDex.Automation.Defs.Plugins;

namespace PrilaDex.BankTransfer.Service
{
    public class DataTransmissionProgressEventArgs : EventArgs
    {
        public DataTransmissionProgressEventArgs(double percentageProgress)
        {
            PercentageProgress = percentageProgress;
        }

        public double PercentageProgress { get; set; }
    }

    /// <summary>
    /// The transfers passed in are kept in a private property, so handlers only read the progress.
    /// </summary>
    public class BankTransfersSentEventArgs : DataTransmissionProgressEventArgs
    {
        public BankTransfersSentEventArgs(double percentageProgress, ICollection<BankTransferDocument> bankTransfers) : base(percentageProgress)
        {
            BankTransfers = bankTransfers;
        }

        private ICollection<BankTransferDocument> BankTransfers { get; set; }
    }

    /// <summary>
    /// Statement and intraday collections come from the caller; either may be empty.
    /// </summary>
    public class StatementsOrIntradaysReceivedEventArgs : DataTransmissionProgressEventArgs
    {
        public StatementsOrIntradaysReceivedEventArgs(double percentageProgress, IBankAccount bankAccount, 
            ICollection<BankStatementDocument> statements, ICollection<BankIntraDayDocument> intradays) : base(percentageProgress)
        {
            BankAccount = bankAccount;
            Statements = statements;
            Intradays = intradays;
        }

        public IBankAccount BankAccount { get; set; }
        public ICollection<BankStatementDocument> Statements { get; set; }
        public ICollection<BankIntraDayDocument> Intradays { get; set; }
    }

    public class SendTransfersParameters
    {
        public SendTransfersParameters()
        {

        }
    }

    /// <summary>
    /// Bundles the account to download for with a flag that selects the statements mode of the
    /// request.
    /// </summary>
    public class ReceiveStatementsParameters
    {
        public ReceiveStatementsParameters(IBankAccount bankAccount, bool modeStatements)
        {
            BankAccount = bankAccount;
            ModeStatements = modeStatements;
        }

        private IBankAccount bankAccount;
        public IBankAccount BankAccount
        {
            get { return bankAccount; }
            set { bankAccount = value; }
        }
        public bool ModeStatements { get; set; }
    }
}
