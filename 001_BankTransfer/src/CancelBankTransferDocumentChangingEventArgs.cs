using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Event argument klasy BankTransferDocument umożliwiający odrzuceniemodyfikacji
    /// </summary>
    public class CancelBankTransferDocumentChangingEventArgs : SCTCancelDataChangingEventArgs
    {
        /// <summary>
        /// changedBankTransfer stays null unless the insert/update constructor is used, so handlers
        /// of delete and test events must not rely on it.
        /// </summary>
        private BankTransferDocument originalBankTransfer;
        private BankTransferDocument changedBankTransfer;
        /// <summary>
        /// Konstruktor - używany przy usuwaniu
        /// </summary>
        /// <param name="originalBankTransfer">Wpłata/wypłata w wartościach bieżących</param>
        /// <param name="dcht">Typ operacji zmienającej dane obsługiwany przez argument</param>
        public CancelBankTransferDocumentChangingEventArgs(BankTransferDocument originalBankTransfer, DataChangeType dcht)
            : base(dcht, true)
        {
            // Like the insert/update constructor, this one always passes true to the base
            // constructor. Only the testOnly overload forwards a value chosen by the caller.
            this.originalBankTransfer = originalBankTransfer;
        }

        /// <summary>
        /// Konstruktor - używany przy <seealso cref="SCTDataModificationState.Test"/>
        /// </summary>
        /// <param name="originalBankTransfer">Wpłata/wypłata w wartościach bieżących (niezmienione)</param>
        /// <param name="dcht">Typ operacji zmienającej dane obsługiwany przez argument</param>
        /// <param name="testOnly">Wartość powinna być zawsze true</param>
        public CancelBankTransferDocumentChangingEventArgs(BankTransferDocument originalBankTransfer, DataChangeType dcht, bool testOnly)
            : base(dcht, testOnly)
        {
            this.originalBankTransfer = originalBankTransfer;
        }

        /// <summary>
        /// Konstruktor - używany przy insercie/aktualizacji
        /// </summary>
        /// <param name="originalBankTransfer">Wpłata/wypłata w wartościach bieżących (niezmienione)</param>
        /// <param name="changedBankTransfer">Zmiany w wpłacie/wypłacie</param>
        /// <param name="dcht">Typ operacji zmieniającej dane obsługiwany przez argument</param>
        public CancelBankTransferDocumentChangingEventArgs(BankTransferDocument originalBankTransfer, BankTransferDocument changedBankTransfer, DataChangeType dcht)
            : base(dcht, true)
        {
            // Both versions are kept so a handler can compare the current data with the proposed
            // change.
            this.originalBankTransfer = originalBankTransfer;
            this.changedBankTransfer = changedBankTransfer;
        }


        /// <summary>
        /// Property zwraca wpłatę/wypłatę przekazaną w konstruktorze
        /// </summary>
        public BankTransferDocument OriginalBankTransfer { get { return originalBankTransfer; } internal set { originalBankTransfer = value; } }

        /// <summary>
        /// Zapewnia dostęp do zmiennej zawierającej dane w wersji po zmianach.
        /// (Używany tylko w przpadku insert i update.)
        /// </summary>
        public BankTransferDocument ChangedBankTransfer { get { return changedBankTransfer; } internal set { changedBankTransfer = value; } }
    }
}
