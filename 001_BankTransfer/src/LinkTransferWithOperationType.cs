using PrilaDex.Automation;
using PrilaDex.BankTransfer.Service.Automation;
using System;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Typ zadania EP, związanego z powiązywaniem operacji bankowych z odpowiadającymi im transferami
    /// </summary>
    public class LinkTransferWithOperationType : IType
    {
        /// <summary>
        /// Identyfikator typu
        /// </summary>
        public static readonly Guid globalID = new Guid("0869C851-6B17-48fa-B23E-4CA501DC5655");

        /// <summary>
        /// Construktor
        /// </summary>
        public LinkTransferWithOperationType()
        {
            // Name is read from the localized resource once, when the object is constructed. It
            // keeps the text of the UI culture current at that moment, even if the culture later
            // changes.
            Name = AutomationRes.LinkingTransfersWithOperations;
        }
        /// <summary>
        /// Identyfikator typu EP
        /// </summary>
        public Guid ID => globalID;
        /// <summary>
        /// Nazwa typu EP
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Moduł funkcjonalny
        /// </summary>
        public ApplicationFuncionality? Functionality => ApplicationFuncionality.BankTransfers;
    }
}
