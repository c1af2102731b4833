/*
 * Validates, imports, deduplicates and links bank operation documents read from bank statements
 * and intraday files. An import goes through _SaveBankOperationsFromDoc. It first normalises the
 * client account and currency across the batch and checks field ranges. It then groups the
 * account's existing operations in the batch's date span by title and amount, and matches each new
 * operation against them, first in a strict pass and then in a looser pass. Saving, history
 * logging and security changes happen in one transaction. After the commit, debit operations are
 * matched to sent transfers by client reference and linked both ways. Per-session state records
 * whether the document-deletion handler is subscribed, and most public entry points call
 * Initialize first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using Symfonia.Common.Defs;
using Symfonia.Common.Defs.Tracing;
using Symfonia.Common.Subjects;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Essets;
using Symfonia.Common.DAL;
using PrilaDex.Tools;
using PrilaDex.Defs;
using PrilaDex.Documents;
using PrilaDex.Documents.Services;
using PrilaDex.DocumentsSystem;
using PrilaDex.OnDemand;

using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Application;
using FBankHelper = PrilaDex.BankTransfer.BankHelper;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Przechowalnia wspólnych operacji na dokumentach w wyciągu
    /// </summary>
    public static partial class FBankOperations
    {
        /// <summary>
        /// Upper length bound for Title in ValidateOperationRange: a title of exactly 490
        /// characters passes and one of 491 is reported. The other Max fields below bound
        /// AdditionalInfo, ClientInfo, ContractorName and ContractorAddress in the same way, and an
        /// empty or null value always passes.
        /// </summary>
        public static readonly int MaxTitleLength = 490;
        public static readonly int MaxAdditionalInfoLength = 140;
        public static readonly int MaxClientInfoLength = 140;
        public static readonly int MaxContractorNameLength = 200;
        public static readonly int MaxContractorAddressLength = 200;

        /// <summary>
        /// Action id pushed through BankTransferActionScope while RemoveBankOperations deletes
        /// documents. FDocuments_DocumentsDeleting checks for it, or for the statement-removal
        /// action, before it reverts the transfers linked to the deleted operations.
        /// </summary>
        internal static readonly Guid RemoveOperationsAction = new Guid("{1EDC39C1-D987-4cf6-B118-EB6FE3F220CF}");
        /// <summary>
        /// Action id kept active while an operation and a transfer are saved as a linked pair, both
        /// in LinkOperationWithTransfer and in the batch linking loop of
        /// FindMatchingTransfersForOprations.
        /// </summary>
        internal static readonly Guid LinkOperationWithMatchingTransferAction = new Guid("{B66F1504-FBC5-49cb-A66B-ED3A53571D81}");

        /// <summary>
        /// Sesja użytkownika zawierając informację o stanie inicjalizacji 
        /// </summary>
        private class CSessionData
        {
            /// <summary>
            /// Zmienna informująca, że jest w trakcie inicjalizacji
            /// </summary>
            public bool Initializing = false;

            /// <summary>
            /// Serves both as the subscription flag and as the monitor that Initialize and
            /// Deinitialize lock on. Each session therefore has exactly one lock object, which
            /// lives as long as its CSessionData entry.
            /// </summary>
            public BoolLock Initialized = new BoolLock(false);

            /// <summary>
            /// Informacja czy ma być uruchamiane zadanie wiązania operacji bankowej z przelewem jako asynchroniczne zadanie pracujące w tle
            /// </summary>
            public bool AsynchronousOperationWithTransferLinking = false;
        }

        /// <summary>
        /// Uzyskuje stan sesji użytkownika
        /// </summary>
        private static CSessionData SessionData
        {
            get
            {
                // The data is kept in the current server session under the class name, so each
                // session has its own CSessionData. It is created lazily on first access and
                // stored back into the session, so every later read in that session returns the
                // same instance.
                string dinfoName = typeof(FBankOperations).Name;
                CSessionData sessionData = FCommonServer.CurrentSession.GetData<CSessionData>(dinfoName);
                if (sessionData == null)
                {
                    sessionData = new CSessionData();
                    FCommonServer.CurrentSession[dinfoName] = sessionData;
                }
                return sessionData;
            }
        }

        #region Inicjalizacja
        /// <summary>
        /// Inicjalizuje obiekt obsługi.
        /// </summary>
        /// <returns>Stan wykonania.</returns>
        public static IResult Initialize()
        {
            CResult res = CResult.New(ServicesRes.Initialize_FBankOperations);
            // Every read of SessionData returns the same session entry, so this locks on that
            // session's single BoolLock. Concurrent Initialize and Deinitialize calls within one
            // session are therefore serialised.
            lock (SessionData.Initialized)
            {
                // Idempotent: once initialisation has succeeded, further calls return the empty
                // result at once. This lets the public methods below call Initialize freely before
                // each operation.
                if (SessionData.Initialized)
                {
                    return res;
                }

                // Guards against re-entry while the subscription is in progress. C# locks are
                // re-entrant on the same thread, so the lock alone would not stop a nested call.
                if (SessionData.Initializing)
                {
                    return res;
                }
                try
                {
                    SessionData.Initializing = true;
                    // Subscribing the deletion handler is the only work done here; it lets this
                    // class revert linked transfers when bank operations are deleted. The flag is
                    // set after the subscription, so if subscribing throws, the session stays
                    // uninitialised and the exception goes into res.
                    FDocuments.DocumentsDeleting += new EventHandler<CancelElementsDeletingEventArgs<IDocument>>(FDocuments_DocumentsDeleting);
                    SessionData.Initialized.State = true;
                }
                catch (Exception ex)
                {
                    res.Add(ex);
                }
                finally
                {
                    SessionData.Initializing = false;
                }
            }
            return res;
        }
        /// <summary>
        /// Deinicjalizuje obiekt obsługi.
        /// </summary>
        /// <returns>Stan wykonania.</returns>
        public static IResult Deinitialize()
        {
            CResult res = SCTParamsValidator.Validate(ServicesRes.Deinitialize_FBankOperations);
            lock (SessionData.Initialized)
            {
                // Mirror of Initialize. It unsubscribes the deletion handler and clears the flag,
                // and does nothing when the session was never initialised or an (un)initialisation
                // is already under way.
                if (!SessionData.Initialized)
                {
                    return res;
                }

                if (SessionData.Initializing)
                {
                    return res;
                }
                try
                {
                    SessionData.Initializing = true;
                    // A fresh delegate over the same static method removes the earlier
                    // subscription, because delegate equality compares target and method, not
                    // instance identity.
                    FDocuments.DocumentsDeleting -= new EventHandler<CancelElementsDeletingEventArgs<IDocument>>(FDocuments_DocumentsDeleting);
                    SessionData.Initialized.State = false;
                }
                catch (Exception ex)
                {
                    res.Add(ex);
                }
                finally
                {
                    SessionData.Initializing = false;
                }
            }
            return res;
        }
        #endregion

        #region Statyczna inicjalizacja klasy
        /// <summary>
        /// Statyczny konstruktor
        /// </summary>
        public static void StaticConstruct() { }

        #endregion

        #region IModule Members

        /// <summary>
        /// Instalacja modułu
        /// </summary>
        /// <param name="installParams">Parametry instalacji</param>
        /// <returns>Status instalacji</returns>
        public static IResult Install(IModuleInstallParams installParams)
        {
            // Nothing is installed; an empty result is returned.
            IResult result = new CResult("FBankOperations.Install");
            return result;
        }

        /// <summary>
        /// Aktualizacja modułu
        /// </summary>
        /// <param name="upgradeParams">Parametry aktualizacji</param>
        /// <returns>Status aktualizacji</returns>
        public static IResult Upgrade(IModuleUpgradeParams upgradeParams)
        {
            IResult result = new CResult("FBankOperations.Upgrade");
            try
            {
                // Runs only when this upgrade crosses version 15.1. It creates the StatementOrder
                // dimension with Int32 values and attaches it to the bank operation classification
                // definition.
                if (upgradeParams.UpgradingModuleToVersion(new Version(15, 1)))
                {
                    IClasificationDimension statementOrderClsfDim = ResourcesInstaller.CreateDimension(BankDocumentsHierarchy.Dimensions.StatementOrder.Guid, BankDocumentsHierarchy.Dimensions.StatementOrder.Symbol, BankDocumentsHierarchy.Dimensions.StatementOrder.Name, typeof(Int32));
                    // Returns at the first failed save, so the classification is never changed to
                    // refer to a dimension that was not stored.
                    if (result.Check(FDimensions.Save(statementOrderClsfDim)).Error)
                    {
                        return result;
                    }
                    IClasificationDef operationClasDef;
                    result.CheckAndVerify(FClasifications.GetClasificationDef(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Definition.Guid), out operationClasDef));
                    // The dimension is added only when no dimension with the same Guid is already
                    // in the definition, so running the upgrade again does not duplicate it.
                    if (operationClasDef.ClasificationDimensions.FindAll(dims => dims.Id.GuidId == statementOrderClsfDim.Id.GuidId).Count == 0)
                    {
                        operationClasDef.ClasificationDimensions.Add(statementOrderClsfDim);
                        if (result.Check(FClasifications.SaveClasificationDef(operationClasDef)).Error)
                        {
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }
        #endregion


        #region Metody publiczne

        /// <summary>
        /// Weryfikuje operację bankową
        /// </summary>
        /// <param name="ic">Obiekt operacji bankowej</param>
        /// <param name="correct">Flaga oznaczająca poprawność</param>
        /// <returns>Stan wykonania walidacji</returns>
        public static IResult ValidateOperation(BankOperationDocument ic, out bool correct)
        {
            correct = true;
            CResult res = new CResult(ValidateOperation(ic));
            // Separates data errors from other failures. Every ObjectValidationException in the
            // result clears correct and is then removed, so the returned result holds only the
            // other errors, such as account lookup or permission problems. Callers read the
            // operation's validity from correct.
            Exception[] ex = res.GetErrors(true, typeof(ObjectValidationException));
            if (ex.Length != 0)
            {
                correct = false;
            }
            res.RemoveError(ex);
            return res;
        }

        /// <summary>
        /// Weryfikuje operację bankową
        /// </summary>
        /// <param name="op">Obiekt operacji bankowej</param>
        /// <returns>Stan wykonania walidacji</returns>
        public static IResult ValidateOperation(BankOperationDocument op)
        {
            CResult res = SCTParamsValidator.Validate("ValidateOperation");
            res.Check(Initialize());
            if (res.Error)
            {
                return res;
            }
            // A null operation is reported as an ObjectValidationException. The out-overload
            // therefore treats it as an invalid operation (correct = false) rather than as a
            // failed call.
            if (op == null)
            {
                res.Add(new ObjectValidationException("Obiekt operacji bankowej nie został zainstancjonowany, ma wartość null", "BankOperationDocument"));
                return res;
            }
            using (new PerformanceMeterScope("ValidateOperation", op.Number))
            {
                // Order matters. ValidateBankAccount runs first and, on success, also writes
                // BankAccountElementId onto op. Range checks run only when the client account is
                // defined, active and accessible to the user.
                if (!res.Check(ValidateBankAccount(op)))
                {
                    return res;
                }

                if (!res.Check(ValidateOperationRange(op)))
                {
                    return res;
                }
            }
            return res;
        }


        /// <summary>
        /// Sprawdza poprawność operacji
        /// </summary>
        /// <param name="op">Obiekt operacji bankowej</param>
        /// <returns>Stan wykonania walidacji</returns>
        private static IResult ValidateOperationRange(BankOperationDocument op)
        {
            CResult res = SCTParamsValidator.Validate("ValidateOperationRange");
            try
            {
                // Side effect: ContractorAccount is rewritten with every RegexCleanAccountNumber
                // match removed. The 35-character check further down therefore measures the
                // cleaned value, and the cleaned value is the one later saved.
                if (!String.IsNullOrEmpty(op.ContractorAccount))
                {
                    op.ContractorAccount = FBankHelper.RegexCleanAccountNumber.Replace(op.ContractorAccount, String.Empty);
                }
                // The checks below add errors instead of stopping, so a single call reports every
                // invalid field of the operation.
                if (op.DayOrder < 1)
                {
                    res.Add(new ObjectValidationException("Numer porządkowy dnia jest nieprawidłowy", "DayOrder"));
                }

                // Both bounds are exclusive, so a date exactly equal to SCTDateTime.MinValue or
                // SCTDateTime.MaxValue is rejected like one outside the range.
                if (op.CurrencyDate <= SCTDateTime.MinValue || op.CurrencyDate >= SCTDateTime.MaxValue)
                {
                    res.Add(new ObjectValidationException("Data waluty ma nieprawidłową wartość", "CurrencyDate"));
                }

                if (op.AccountingDate <= SCTDateTime.MinValue || op.AccountingDate >= SCTDateTime.MaxValue)
                {
                    res.Add(new ObjectValidationException("Data księgowania ma nieprawidłową wartość", "AccountingDate"));
                }

                // GVC codes must fit in three digits: 0 and 999 pass, while -1 and 1000 are
                // reported.
                if (op.OperationCodeGVC < 0 || op.OperationCodeGVC > 999)
                {
                    res.Add(new ObjectValidationException("Kod operacji GVC jest nieprawidłowy", "OperationCodeGVC"));
                }

                // Accepts zero to three ASCII letters: an empty code and "TRF" pass, while "AB1"
                // or "NTRF" fail.
                if (!new Regex("^[a-zA-Z]{0,3}$").Match(op.OperationCodeSWIFT).Success)
                {
                    res.Add(new ObjectValidationException("Kod transakcji SWIFT jest nieprawidłowy", "OperationCodeSWIFT"));
                }

                // BankOperationType.empty marks an operation whose sign was never set, which is
                // rejected.
                if (op.OperationSign == BankOperationType.empty)
                {
                    res.Add(new ObjectValidationException("Znak operacji jest nieprawidłowy", "OperationSign"));
                }

                if (!String.IsNullOrEmpty(op.OperationCodeName) && op.OperationCodeName.Length > 500)
                {
                    res.Add(new ObjectValidationException("Nazwa operacji zawiera więcej niż 500 znaków", "OperationCodeName"));
                }

                if (!String.IsNullOrEmpty(op.ClientReference) && op.ClientReference.Length > 35)
                {
                    res.Add(new ObjectValidationException("Nr referencyjny przekazany przez zleceniodawcę zawiera więcej niż 35 znaków", "ClientReference"));
                }

                if (!String.IsNullOrEmpty(op.BankReference) && op.BankReference.Length > 35)
                {
                    res.Add(new ObjectValidationException("Nr referencyjny generowany przez bank zawiera więcej niż 35 znaków", "BankReference"));
                }

                if (!String.IsNullOrEmpty(op.AdditionalInfo) && op.AdditionalInfo.Length > MaxAdditionalInfoLength)
                {
                    res.Add(new ObjectValidationException(String.Format("Informacje dodatkowe banku zawierają więcej niż {0} znaków", MaxAdditionalInfoLength), "AdditionalInfo"));
                }

                if (!String.IsNullOrEmpty(op.ClientInfo) && op.ClientInfo.Length > MaxClientInfoLength)
                {
                    res.Add(new ObjectValidationException(String.Format("Informacje dodatkowe klienta zawierają więcej niż {0} znaków", MaxClientInfoLength), "ClientInfo"));
                }

                // The client account must have 24 to 35 characters. An empty or null value is
                // reported with the too-short message, and only a non-short value reaches the
                // upper bound check.
                if (String.IsNullOrEmpty(op.ClientAccount) || op.ClientAccount.Length < 24)
                {
                    res.Add(new ObjectValidationException("Numer rachunku klienta zawiera mniej niż 24 znaki", "ClientAccount"));
                }
                else if (op.ClientAccount.Length > 35)
                {
                    res.Add(new ObjectValidationException("Numer rachunku klienta zawiera więcej niż 35 znaków", "ClientAccount"));
                }

                if (!String.IsNullOrEmpty(op.TransactionReference) && op.TransactionReference.Length > 35)
                {
                    res.Add(new ObjectValidationException("Opcjonalny nr referencyjny transakcji zawiera więcej niż 35 znaków", "TransactionReference"));
                }

                if (!String.IsNullOrEmpty(op.Title) && op.Title.Length > MaxTitleLength)
                {
                    res.Add(new ObjectValidationException(String.Format("Tytuł operacji zawiera więcej niż {0} znaków", MaxTitleLength), "Title"));
                }

                if (!String.IsNullOrEmpty(op.ContractorName) && op.ContractorName.Length > MaxContractorNameLength)
                {
                    res.Add(new ObjectValidationException(String.Format("Nazwa kontrahenta zawiera więcej niż {0} znaków", MaxContractorNameLength), "ContractorName"));
                }

                if (!String.IsNullOrEmpty(op.ContractorAddress) && op.ContractorAddress.Length > MaxContractorAddressLength)
                {
                    res.Add(new ObjectValidationException(String.Format("Adres kontrahenta zawiera więcej niż {0} znaków", MaxContractorAddressLength), "ContractorAddress"));
                }

                // The 35-character bound on the contractor account is checked only when a
                // contractor name or address remains after trimming. An operation without
                // contractor details is not checked here.
                if (!String.IsNullOrEmpty(op.ContractorName.Trim()) || !String.IsNullOrEmpty(op.ContractorAddress.Trim()))
                {
                    if (op.ContractorAccount.Length > 35)
                    {
                        res.Add(new ObjectValidationException("Numer rachunku kontrahenta zawiera więcej niż 35 znaków", "ContractorAccount"));
                    }
                }

                // Sign consistency: a negative amount needs sign D or RC, and a positive amount
                // needs C or RD. A zero amount passes with any sign. For example, -50 with sign C
                // is reported, and so is 50 with sign D.
                if (op.Amount < 0.0M)
                {
                    if (op.OperationSign != BankOperationType.D && op.OperationSign != BankOperationType.RC)
                    {
                        res.Add(new ObjectValidationException(String.Format("Znak operacji '{0}' niezgodny ze znakiem kwoty {1}", op.OperationSignText, op.Amount), "OperationSign"));
                    }
                }
                else if (op.Amount > 0.0M)
                {
                    if (op.OperationSign != BankOperationType.C && op.OperationSign != BankOperationType.RD)
                    {
                        res.Add(new ObjectValidationException(String.Format("Znak operacji '{0}' niezgodny ze znakiem kwoty {1}", op.OperationSignText, op.Amount), "OperationSign"));
                    }
                }
                // Split-payment fields: a negative VAT amount is an error on its own. Otherwise a
                // non-blank invoice number is limited to 35 characters and requires a NIP. The NIP
                // and payment id length checks after this block apply whether or not an invoice
                // number is present.
                if (op.VatTransferAmount < 0.0M)
                {
                    res.Add(new ObjectValidationException(String.Format("Nieprawidłowa kwota VAT '{0}' w przelewie podzielonej płatności", op.VatTransferAmount), "VatTransferAmount"));
                }
                else if (!string.IsNullOrWhiteSpace(op.VatTransferInvoiceNumber))
                {
                    if (op.VatTransferInvoiceNumber.Length > 35)
                    {
                        res.Add(new ObjectValidationException("Za długi numer faktury : '" + op.VatTransferInvoiceNumber + "' ", "VatTransferInvoiceNumber"));
                    }
                    if (string.IsNullOrWhiteSpace(op.VatTransferNIP))
                    {
                        res.Add(new ObjectValidationException(String.Format("Pusty identyfikator płatnika VAT (NIP) dla operacji {0} ", op.StatementOrder), "VatTransferNIP"));
                    }
                }
                if (!string.IsNullOrEmpty(op.VatTransferNIP) && op.VatTransferNIP.Length > 14)
                {
                    res.Add(new ObjectValidationException("Za długi identyfikator płatnika VAT (NIP) : '" + op.VatTransferNIP + "' ", "VatTransferNIP"));
                }
                if (!string.IsNullOrEmpty(op.VatTransferPaymentID) && op.VatTransferPaymentID.Length > 20)
                {
                    res.Add(new ObjectValidationException("Za długi Identyfikator płatności polecenia zapłaty : '" + op.VatTransferPaymentID + "' ", "VatTransferPaymentID"));
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }


        /// <summary>
        /// Validates a whole batch but stops at the first operation that fails, so the result
        /// describes only that operation.
        /// </summary>
        private static IResult ValidateOperationsRange(ICollection<BankOperationDocument> bankOperationDocuments)
        {
            CResult res = SCTParamsValidator.Validate("ValidateOperationsRange");
            foreach (var op in bankOperationDocuments)
            {
                if (!res.Check(ValidateOperationRange(op)))
                {
                    return res;
                }
            }
            return res;
        }


        /// <summary>
        /// Weryfikuje walutę w operacjach bankowych
        /// </summary>
        /// <param name="bankOperationDocuments">Operacje bankowe</param>
        /// <param name="currency">Waluta operacji</param>
        /// <returns>Wynik operacji</returns>
        public static IResult ValidateCurrency(ICollection<BankOperationDocument> bankOperationDocuments, ref String currency)
        {
            CResult res = SCTParamsValidator.Validate("ValidateCurrency");

            // The currency is resolved in order: the value passed in, then the first operation
            // carrying a Currency, then FBankingInfos.PlnShorcut if any operation's third currency
            // letter is "N". The resolved value is written back through the ref parameter for the
            // caller.
            if (String.IsNullOrEmpty(currency))
            {
                foreach (BankOperationDocument op in bankOperationDocuments)
                {
                    if (!String.IsNullOrEmpty(op.Currency))
                    {
                        currency = op.Currency;
                        break;
                    }
                }
            }
            if (String.IsNullOrEmpty(currency))
            {
                foreach (BankOperationDocument op in bankOperationDocuments)
                {
                    if (op.CurrencyThirdLetter == "N")
                    {
                        currency = FBankingInfos.PlnShorcut;
                        break;
                    }
                }
            }
            if (String.IsNullOrEmpty(currency))
            {
                res.Add(new BankOperationException("Nie udało się ustalić waluty operacji."));
            }
            else
            {
                // Operations without a currency are compared by third letter only; for "EUR" that
                // letter is "R". If the operation's letter is empty or matches, the operation
                // receives the full resolved currency; a different letter adds an error.
                String currencyThirdLetter = currency.SubstringSafe(2, 1);
                foreach (BankOperationDocument op in bankOperationDocuments)
                {
                    if (op.IsNullCurrency)
                    {
                        if (!String.IsNullOrEmpty(op.CurrencyThirdLetter) && op.CurrencyThirdLetter != currencyThirdLetter)
                        {
                            res.Add(new BankOperationException("Przypuszczalna niezgodność waluty."));
                        }
                        else
                        {
                            op.Currency = currency;
                        }
                    }
                    else
                    {
                        // Operations that already carry a currency must equal the resolved one
                        // exactly. Each mismatch adds its own error and the loop goes on, so all
                        // mismatches are reported.
                        if (currency != op.Currency)
                        {
                            res.Add(new BankOperationException("Niezgodność waluty. " + currency + " i " + op.Currency));
                        }
                    }
                }
            }
            return res;
        }

        public static IResult ValidateClientAccount(ICollection<BankOperationDocument> bankOperationDocuments, ref String clientAccount)
        {
            CResult res = SCTParamsValidator.Validate("Utworzenie instancji operacji bankowej na podstawie IDocument");
            // Normalises the batch to one client account. Every non-blank ClientAccount is cleaned
            // with RegexCleanAccountNumber, and so is the account passed in. If the passed account
            // is then empty, the first operation with a non-empty account supplies it.
            foreach (BankOperationDocument op in bankOperationDocuments)
            {
                if (!String.IsNullOrWhiteSpace(op.ClientAccount))
                {
                    op.ClientAccount = FBankHelper.RegexCleanAccountNumber.Replace(op.ClientAccount, String.Empty);
                }
            }
            clientAccount = FBankHelper.RegexCleanAccountNumber.Replace(clientAccount, String.Empty);
            if (String.IsNullOrEmpty(clientAccount))
            {
                clientAccount = bankOperationDocuments.FirstOrDefault(o => !String.IsNullOrEmpty(o.ClientAccount))?.ClientAccount;
            }
            if (String.IsNullOrEmpty(clientAccount))
            {
                res.Add(new BankOperationException("Brak numeru rachunku bankowego klienta operacji na wyciągu / intraday!"));
            }
            else
            {
                // Accounts are compared without the PL prefix, so "PL" plus digits and the bare
                // digits count as equal, and each matching operation is overwritten with the
                // resolved spelling. Operations without an account receive it too. The loop stops
                // at the first different account.
                String remPlBankAccname = FBankHelper.RemovePrefixPL(clientAccount);
                foreach (BankOperationDocument op in bankOperationDocuments)
                {
                    if (String.IsNullOrEmpty(op.ClientAccount))
                    {
                        op.ClientAccount = clientAccount;
                    }
                    else
                    {
                        if (FBankHelper.RemovePrefixPL(op.ClientAccount) == remPlBankAccname)
                        {
                            op.ClientAccount = clientAccount;
                        }
                        else
                        {
                            res.Add(new BankOperationException("Różne numery rachunków bankowych klienta dla operacji na jednym wyciągu / intraday!\nNiezgodność numerów rachunku klienta '" + clientAccount + "' i '" + op.ClientAccount + "'"));
                            break;
                        }
                    }
                }
                IBankAccount bankAccount;
                // The resolved account is looked up once for the whole batch. On success every
                // operation gets the same BankAccountElementId, which later keys the security
                // assignment and the transfer lookup.
                if (res.Check(ValidateBankAccount(clientAccount, out bankAccount)).Success)
                {
                    CIdentifier accountId = new CIdentifier(bankAccount.Element.Id);
                    foreach (BankOperationDocument op in bankOperationDocuments)
                        op.BankAccountElementId = accountId;
                }
            }
            return res;
        }

        /// <summary>
        /// Throws instead of returning a result. Both SaveBankOperationsFromDoc overloads call it
        /// inside their try block, so the exception ends up as an error in their result.
        /// </summary>
        public static void ValidateStatementOrder(ICollection<BankOperationDocument> bankOperationDocuments)
        {
            if (bankOperationDocuments != null && bankOperationDocuments.Any())
            {
                BankOperationDocument firstOpeartion;
                // If no operation has an order other than 1, for instance when every operation
                // carries order 1, the batch is renumbered 1, 2, 3 in collection order. Otherwise
                // the given orders must be strictly increasing: 3, 5, 9 passes, while 3, 3 or 5, 4
                // throws.
                if ((firstOpeartion = bankOperationDocuments.FirstOrDefault(o => o.StatementOrder != 1)) == null)
                {
                    int i = 1;
                    foreach (BankOperationDocument bankOperationDoc in bankOperationDocuments)
                    {
                        bankOperationDoc.StatementOrder = i++;
                    }
                }
                else
                {
                    int lastStmtOrder = bankOperationDocuments.FirstOrDefault().StatementOrder;
                    foreach (BankOperationDocument bankOperationDoc in bankOperationDocuments.Skip(1))
                    {
                        if (bankOperationDoc.StatementOrder <= lastStmtOrder)
                        {
                            throw new BankOperationException("Numery operacji bankowych muszą być rosnące.");
                        }
                        else
                        {
                            lastStmtOrder = bankOperationDoc.StatementOrder;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tworzy obiekt operacji bankowej na podstawie informacji w postaci obiektu dokumentu ogólnego
        /// </summary>
        /// <param name="idoc">Dokument zawierający dane na temat operacji bankowej</param>
        /// <param name="operationDocument">Zwracany obiekt operacji bankowej</param>
        /// <returns>Stan wykonania walidacji</returns>
        public static IResult CreateInstanceFromDoc(IDocument idoc, out BankOperationDocument operationDocument)
        {
            operationDocument = null;
            CResult res = SCTParamsValidator.Validate("Utworzenie instancji operacji bankowej na podstawie IDocument", new CParamValidator("idoc", idoc));
            // Only documents of the bank operation type are accepted; any other type is reported
            // before Initialize runs.
            if (idoc.TypeId == null || idoc.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.Operation.Guid)
            {
                res.Add(new ObjectValidationException("Nieprawidłowy typ dokumentu", "idoc.TypeId"));
            }
            if (!res.Success)
            {
                return res;
            }

            if (!res.Check(Initialize()).Success)
            {
                return res;
            }
            try
            {
                // Exceptions raised while the provider builds the document are turned into errors
                // in the result.
                res.Check(_CreateInstanceFromDoc(idoc, out operationDocument));
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }


        private static IResult _CreateInstanceFromDoc(IDocument idoc, out BankOperationDocument operationDocument)
        {
            operationDocument = null;
            CResult res = new CResult("Utworzenie instancji operacji bankowej na podstawie IDocument");

            IDocumentsType it;
            // A DBDocument that already carries its type avoids a second type lookup; any other
            // document has its type fetched by TypeId.
            DBDocument dbDoc = idoc as DBDocument;
            if (dbDoc != null && dbDoc.DocumentsType != null)
                it = dbDoc.DocumentsType;
            else
                if (!res.Check(FDocumentsTypes.GetDocumentsType(idoc.TypeId, out it)).Success)
                {
                    return res;
                }
            IDocumentProvider idProvider = it.DocumentProvider;
            if (idProvider == null)
            {
                throw new Exception("Nie można utworzyć instancji dokumentu bez zdefiniowanego dostawcy dokumentów");
            }
            // The type's provider builds the typed document. If the provider returns some other
            // type, the as cast leaves operationDocument null while the result stays successful.
            operationDocument = idProvider.CreateDocument(idoc) as BankOperationDocument;
            return res;
        }



        /// <summary>
        /// Usunięcie wszystkich dokumentów o podanych identyfikatorach
        /// </summary>
        /// <param name="operationsIds">Kolekcja identyfikatorów elementów do usunięcia</param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult RemoveBankOperations(IEnumerable<IIdentifier> operationsIds)
        {
            CResult res = SCTParamsValidator.Validate("Usunięcie operacji bankowych o zadanych identyfikatorach", new CParamValidator("elementIds", operationsIds));
            if (!res.Success)
            {
                return res;
            }
            if (!res.Check(Initialize()).Success)
            {
                return res;
            }
            try
            {
                using (new PerformanceMeterScope("RemoveBankOperations"))
                {
                    // hasAny stays true only when operationsIds yields no element. The loop reads
                    // at most one item, so a lazy sequence is not enumerated in full here. Empty
                    // input returns success without any permission check.
                    bool hasAny = true;

                    foreach (var operationsId in operationsIds)
                    {
                        hasAny = false;
                        break;
                    }
                    if (hasAny)
                    {
                        return res;
                    }

                    bool hasPermissionsToDeleteOrders = false;
                    // The user must hold the remove-operation-or-statement right. The loading and
                    // deletion below then run inside a permission scope created for that right
                    // with the documents-delete permission.
                    if (!res.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.RemoveOperationOrStatementRightGuid, out hasPermissionsToDeleteOrders)).Success)
                    {
                        return res;
                    }
                    if (!hasPermissionsToDeleteOrders)
                    {
                        res.Add(new BankTransferException("Brak prawa do usuwania operacji bankowych"));
                        return res;
                    }

                    using (SecurityManager.CreatePermissionScope(new CIdentifier(FBankTransferPermissions.Operations.RemoveOperationOrStatementRightGuid), new string[] { PermissionData.RDF_Permission_DocumentsDelete }))
                    {
                        IDREnumerable<DBDocument> documentsEnum = null;
                        if (!res.Check(FDocuments.GetDocuments(operationsIds, out documentsEnum)))
                        {
                            return res;
                        }
                        List<DBDocument> docs;
                        using (documentsEnum)
                            docs = new List<DBDocument>(documentsEnum);

                        // Every document is checked before anything is deleted, and every problem
                        // is collected. A document of another type is reported, and so is an
                        // operation linked to a statement, unless the statement-removal action is
                        // in progress.
                        foreach (DBDocument document in docs)
                        {
                            if (document.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.Operation.Guid)
                            {
                                res.Add(new BadDocToDeleteTypeException(document.Id));
                            }
                            else
                            {
                                IDocument statementDoc = null;
                                statementDoc = null;
                                if (!BankTransferActionScope.IsActionActive(FBankStatement.RemoveStatementAction) && _IsOperationLinkedWithStatement(document, out statementDoc))
                                {
                                    String statementNumber = String.Empty;
                                    if (statementDoc != null)
                                    {
                                        statementNumber = statementDoc.Number;
                                    }
                                    res.Add(new DeleteOperLinkedWithStatementException(document.ToString(), statementNumber));
                                }
                            }
                        }
                        if (!res.Success)
                        {
                            return res;
                        }
                        // The action scope makes FDocuments_DocumentsDeleting revert the transfers
                        // linked to these operations during this deletion.
                        using (new BankTransferActionScope(FBankOperations.RemoveOperationsAction))
                        {
                            res.Check(FDocuments.RemoveDocuments(operationsIds));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        /// <summary>
        /// Handler subscribed by Initialize; it is raised for every document deletion, not only for
        /// bank operations.
        /// </summary>
        private static void FDocuments_DocumentsDeleting(object sender, CancelElementsDeletingEventArgs<IDocument> e)
        {
            try
            {
                // Acts only during RemoveBankOperations or a statement removal; deletions started
                // anywhere else pass through unchanged.
                if (!BankTransferActionScope.IsActionActive(FBankStatement.RemoveStatementAction) && !BankTransferActionScope.IsActionActive(FBankOperations.RemoveOperationsAction))
                    return;

                // Only bank operation documents among the deleted elements are considered. If
                // there are none, the handler returns before querying any links.
                IEnumerable<IIdentifier> documentsToDeleteIds = e.Elements.Where(d => d.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.Operation.Guid).Select(d => d.Id);
                if (!documentsToDeleteIds.Any())
                {
                    return;
                }

                IEnumerable<ILinkedDocument> linkedTransfers = null;
                // Finds the transfers linked to these operations through the BankTransfer link
                // type.
                SCTUtility.Verify(FDocuments.GetLinkedDocuments(documentsToDeleteIds, BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankTransfer.Guid, ref linkedTransfers));
                if (!linkedTransfers.Any())
                {
                    return;
                }
                IDREnumerable<DBDocument> documentsEnum = null;
                SCTUtility.Verify(FDocuments.GetDocuments(linkedTransfers.Select(l => l.Id), out documentsEnum));
                foreach (DBDocument document in documentsEnum)
                {
                    BankTransferDocument bankTransferDoc = new BankTransferDocument(document);
                    // Undoes _LinkTransferWithOperation: an Executed transfer goes back to Sent
                    // with its accounting date cleared and is saved, so it can be matched again
                    // later. Transfers in other states are left as they are.
                    if (bankTransferDoc.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid)
                    {
                        bankTransferDoc.InternalStateId = new CIdentifier(DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid);
                        bankTransferDoc.AccountingDate = null;
                        SCTUtility.Verify(FBankTransfer.SaveBankTransfer(bankTransferDoc));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while reverting cancels the whole deletion, with the
                // exception's message as the reason.
                e.CancelEvent(ex.Message);
            }
        }


        /// <summary>
        /// Weryfikuje dostęp do rachunku bankowego klienta w kontekście operacji bankowej
        /// </summary>
        /// <param name="doc">Dokument operacji bankowej</param>
        /// <returns>Status operacji</returns>
        public static IResult ValidateBankAccount(BankOperationDocument doc)
        {
            CResult res = new CResult("FBankOperations.ValidateBankAccount");
            try
            {
                IBankAccount bankAccount;
                // Success also stamps the account's element id onto the document; on failure the
                // document is left unchanged.
                if (res.Check(ValidateBankAccount(doc.ClientAccount, out bankAccount)).Success)
                {
                    doc.BankAccountElementId = new CIdentifier(bankAccount.Element.Id);
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }



        public static IResult ValidateBankAccount(String clientAccount, out IBankAccount bankAccount)
        {
            CResult res = new CResult("FBankOperations.ValidateBankAccount");
            try
            {
                // An account is rejected if the lookup finds nothing or returns an element without
                // a usable id, then if it is inactive, then if the current user has no access to
                // it. Only the first reason that applies is reported.
                res.CheckAndVerify(FBankAccounts.GetBankAccountByAccountNoFromDict(clientAccount, out bankAccount));
                if (bankAccount == null || bankAccount.Element == null || CIdentifier.IsNullOrEmpty(bankAccount.Element.Id) || bankAccount.Element.Id.GuidId == Guid.Empty)
                {
                    res.Add(new BankOperationException("Numer rachunku bankowego '{0}' nie jest zdefiniowany", clientAccount));
                }
                else if (!bankAccount.Active)
                {
                    res.Add(new BankOperationException("Rachunek firmowy '{0}' jest nieaktywny", bankAccount.AccountName));
                }
                else
                {
                    bool ok;
                    if (res.Check(FBankAccounts.VerifyAccessToBankAcount(bankAccount, out ok)).Success)
                    {
                        if (!ok)
                        {
                            res.Add(new BankOperationException("Brak praw dostępu do rachunku firmowego '{0}' ", bankAccount.AccountName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the out value is reset, so callers get null together with the
                // error.
                bankAccount = null;
                res.Add(ex);
            }
            return res;
        }



        /// <summary>
        /// Sprawdza czy operacja jest połączona z wyciągiem
        /// </summary>
        /// <param name="docOperation">Obiekt dokumentu operacji</param>
        /// <returns>Status operacji</returns>
        private static bool _IsOperationLinkedWithStatement(IDocument docOperation)
        {
            // True when any link of the document uses the BankStatement link type.
            return docOperation.LinkedDocuments.Any(d => d.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankStatement.Guid);
        }

        /// <summary>
        /// Sprawdza czy operacja jest połączona z wyciągiem
        /// </summary>
        /// <param name="docOperation">Obiekt dokumentu operacji</param>
        /// <param name="docStatement">Dokument wyciągu</param>
        private static bool _IsOperationLinkedWithStatement(IDocument docOperation, out IDocument docStatement)
        {
            docStatement = null;
            // A null link collection counts as no statement link here.
            if (docOperation.LinkedDocuments == null)
                return (false);
            foreach (ILinkedDocument link in docOperation.LinkedDocuments)
            {
                if (link.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankStatement.Guid)
                {
                    // The first statement link wins and its Document is returned. That document
                    // may be null, and RemoveBankOperations then uses an empty statement number.
                    docStatement = link.Document;
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Sprawdza czy operacja jest połączona z przelewem
        /// </summary>
        /// <param name="doc">Obiekt dokumentu operacji</param>
        /// <returns>Status operacji</returns>
        private static bool _IsOperationLinkedWithTransfer(IDocument doc)
        {
            // True when any link of the document uses the BankTransfer link type.
            return doc.LinkedDocuments.Any(d => d.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankTransfer.Guid);
        }



        /// <summary>
        /// Sprawdza czy operacja jest połączona z przelewem
        /// </summary>
        /// <param name="docOperation">Obiekt dokumentu operacji</param>
        /// <param name="docTransfer">Dokument przelewu</param>
        /// <returns>Status operacji</returns>
        private static bool _IsOperationLinkedWithTransfer(IDocument docOperation, out IDocument docTransfer)
        {
            docTransfer = null;
            // Returns the document of the first BankTransfer link, or false with a null transfer
            // when there is none.
            foreach (ILinkedDocument link in docOperation.LinkedDocuments)
            {
                if (link.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankTransfer.Guid)
                {
                    docTransfer = link.Document;
                    return (true);
                }
            }
            return false;
        }


        private static void _LinkOperationWithTransfer(BankOperationDocument doc, BankTransferDocument transferDoc)
        {
            // Adds only the in-memory link from the operation to the transfer; nothing is saved
            // here. Both directions of the pair use the BankTransfer link type.
            doc.AddLinkedDocument(new LinkedDocument(transferDoc.Id, new CIdentifier(BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankTransfer.Guid)));
        }


        private static void _LinkTransferWithOperation(BankTransferDocument transferDoc, BankOperationDocument doc)
        {
            // Besides adding the reverse link, this marks the transfer Executed and copies the
            // operation's accounting date onto it. FDocuments_DocumentsDeleting undoes exactly
            // these two changes.
            transferDoc.AddLinkedDocument(new LinkedDocument(doc.Id, new CIdentifier(BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankTransfer.Guid)));
            transferDoc.AccountingDate = doc.AccountingDate;
            transferDoc.InternalStateId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid);
        }


        /// <summary>
        /// Znajduje przelew do powiązania z operacją 
        /// </summary>
        /// <param name="doc">operacja</param>
        /// <param name="transferDoc">znaleziony przelew</param>
        /// <returns>informacja czy jest do scalenia z operacją</returns>
        private static IResult _FindTransferToLink(BankOperationDocument doc, out BankTransferDocument transferDoc)
        {
            transferDoc = null;
            CResult res = new CResult("Szukanie przelewu do powiązania z operacją");
            // An operation already linked to a transfer is left alone, and the result is success
            // with no transfer.
            if (_IsOperationLinkedWithTransfer(doc))
            {
                return res;
            }

            // Only debit operations whose client reference is non-empty and does not start with
            // "NON" are searched.
            if (_CanOperationBeAutoLinkedWithTransfer(doc))
            {
                List<BankTransferDocument> transfers;
                // Transfers are looked up by bank account element, client reference and a cutoff
                // at the last millisecond of the operation's accounting day: AccountingDate.Date
                // plus one day minus 1 ms, which is 23:59:59.999 of that day.
                res.Check(FBankTransfer.GetBankTransfersByReferenceNumber(doc.BankAccountElementId.GuidId, doc.ClientReference, doc.AccountingDate.Date.AddDays(1).AddMilliseconds(-1), out transfers));
                res.Check(_FindTransferToLink(doc, transfers, out transferDoc));
            }
            return res;
        }


        private static IResult _FindTransferToLink(BankOperationDocument doc, List<BankTransferDocument> bankTransferDocuments, out BankTransferDocument bankTransferDocument)
        {
            CResult res = new CResult("Dopasowanie przelewu do powiązania z operacją");
            bankTransferDocument = null;

            // A null list gives success with no transfer and no messages.
            if (bankTransferDocuments != null)
            {
                var bankOperationExceptions = new List<BankOperationException>();
                foreach (BankTransferDocument transferDoc in bankTransferDocuments)
                {
                    // Candidates are tried in list order, and the first one passing every check is
                    // taken. Its state must be Sent, Canceled, BankRejected or NotAccepted.
                    if (transferDoc.InternalStateId.GuidId != DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid
                        && transferDoc.InternalStateId.GuidId != DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Guid
                        && transferDoc.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Guid
                        && transferDoc.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.NotAccepted.Guid)
                    {
                        bankOperationExceptions.Add(new BankOperationException("Błąd łączenia operacji: '{0}' z przelewem: Przelew '{1}' o pasującym numerze referencyjnym nie jest w jednym ze stanów: 'Wysłany', 'Anulowany', 'Odrzucony'", doc, transferDoc));
                        continue;
                    }

                    // A debit operation has a negative amount and a matching transfer the positive
                    // one: an operation of -250.00 matches only a transfer of 250.00.
                    if (transferDoc.Amount != -doc.Amount)
                    {
                        bankOperationExceptions.Add(new BankOperationException("Błąd łączenia operacji: '{0}'z przelewem: Przelew '{1}' o pasującym numerze referencyjnym ma kwotę inną niż kwota operacji", doc, transferDoc));
                        continue;
                    }
                    // Both accounts are compared after RemoveIBANCountryCode, so a prefixed and an
                    // unprefixed spelling of one account match. The transfer's recipient is
                    // compared with ContractorAccount, and its principal with ClientAccount.
                    if (FBankingInfos.RemoveIBANCountryCode(transferDoc.Recipient.Account) != FBankingInfos.RemoveIBANCountryCode(doc.ContractorAccount))
                    {
                        bankOperationExceptions.Add(new BankOperationException("Błąd łączenia operacji: '{0}'z przelewem: Przelew '{1}' o pasującym numerze referencyjnym ma rachunek kontrahenta inny niż rachunek kontrahenta w operacji", doc, transferDoc));
                        continue;
                    }
                    if (FBankingInfos.RemoveIBANCountryCode(transferDoc.Principal.Account) != FBankingInfos.RemoveIBANCountryCode(doc.ClientAccount))
                    {
                        bankOperationExceptions.Add(new BankOperationException("Błąd łączenia operacji: '{0}'z przelewem: Przelew '{1}' o pasującym numerze referencyjnym ma rachunek własny inny niż rachunek własny w operacji", doc, transferDoc));
                        continue;
                    }
                    // The currency symbols must agree in both letters compared by
                    // CheckCurrencySymbolsCompliance. Each kind of mismatch gets its own message,
                    // and the candidate is skipped.
                    CurrencySymbolPairComliance currencyCompliance = FBankingInfos.CheckCurrencySymbolsCompliance(transferDoc.Currency, doc.Currency);
                    if (currencyCompliance != CurrencySymbolPairComliance.BothLettersMatches)
                    {
                        switch (currencyCompliance)
                        {
                            case CurrencySymbolPairComliance.BothLettersAreNotMatches:
                                bankOperationExceptions.Add(new BankOperationException("Błąd łączenia operacji z przelewem: waluta {0} operacji nie jest zgodna z walutą {1} przelewu o zgodnym numerze referencyjnym {2}", doc.Currency, transferDoc.Currency, transferDoc.ReferenceNumber));
                                break;
                            case CurrencySymbolPairComliance.DocumentSymbolIsNotDefined:
                                bankOperationExceptions.Add(new BankOperationException("Błąd łączenia operacji z przelewem: waluta {0} operacji nie jest zgodna nieokreśloną walutą przelewu o zgodnym numerze referencyjnym {1}", doc.Currency, transferDoc.ReferenceNumber));
                                break;
                            case CurrencySymbolPairComliance.TransferSymbolIsNotDefined:
                                bankOperationExceptions.Add(new BankOperationException("Błąd łączenia operacji z przelewem: pusta waluta operacji nie jest zgodna z walutą {0} przelewu o zgodnym numerze referencyjnym {1}", transferDoc.Currency, transferDoc.ReferenceNumber));
                                break;
                        }
                        continue;
                    }
                    bankTransferDocument = transferDoc;
                    break;
                }
                // Rejection messages are reported only when no candidate matched. If a later
                // transfer matches, the earlier rejections are dropped and the result is success.
                if (bankTransferDocument == null && bankOperationExceptions.Count > 0)
                {
                    foreach (var errorInfo in bankOperationExceptions)
                    {
                        res.Add(errorInfo);
                    }
                }
            }
            return res;
        }






        internal static IResult LinkVatOperationsPairs(IEnumerable<Tuple<BankOperationDocument, BankOperationDocument>> vatOperationPairs)
        {
            var res = new CResult("LinkVatOperationsPairs");

            if (vatOperationPairs != null && vatOperationPairs.Any())
            {
                var primaryVatOperationId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankVATOperationPrimary.Guid);
                var secondaryVatOperationId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankVATOperationSecondary.Guid);
                var linkTypesTable = new DataSetDocuments.ElementsDataTable();

                // Reads the element rows of both VAT link types in one query and fills in their
                // integer ids, which are then passed with the Guids to the slim link calls below.
                res.Check(DALFExec.ExecuteCmd(DALMaker.MakeReadRequest(linkTypesTable, new CCondition(linkTypesTable.GuidColumn, SSOperationType.IN, new Guid[] { primaryVatOperationId.GuidId, secondaryVatOperationId.GuidId }))));
                if (res.Error)
                {
                    return res;
                }

                foreach (DataSetDocuments.ElementsRow linkTypeRow in linkTypesTable)
                {
                    if (primaryVatOperationId.GuidId == linkTypeRow.Guid)
                    {
                        primaryVatOperationId.IntId = linkTypeRow.ElementId;
                    }
                    else if (secondaryVatOperationId.GuidId == linkTypeRow.Guid)
                    {
                        secondaryVatOperationId.IntId = linkTypeRow.ElementId;
                    }
                }
                var deletedLinksPairs = new List<Tuple<BankOperationDocument, BankOperationDocument>>();
                var newLinkedPairs = new List<Tuple<BankOperationDocument, BankOperationDocument>>();

                Action<Guid, Guid, Guid, Guid> changeAction = (prevOperation, prevSplitOperation, newOperation, newSplitOperation) =>
                {
                    FTrace.TraceWarning(String.Format("Modyfikacja pary powiązanych operacji vat - z [{0}, {1}] na [{2}, {3}]", prevOperation, prevSplitOperation, newOperation, newSplitOperation));
                };

                var operationsToUpdate = new List<BankOperationDocument>();
                // Item1 should hold a BankVATOperationSecondary link to Item2, and Item2 a
                // BankVATOperationPrimary link to Item1. A link pointing to another document is
                // traced and removed, and the document is queued for saving. A missing or removed
                // link queues the pair for relinking. A link that is already correct is left
                // untouched.
                foreach (var pair in vatOperationPairs)
                {
                    if (pair.Item1 == null || pair.Item2 == null)
                    {
                        // A null member aborts the whole call before anything is saved, even when
                        // earlier pairs were already examined and their in-memory links removed.
                        res.Add(new BankOperationException("Pusty element pary operacji SplitPayment"));
                        return res;
                    }

                    var linkedDocument1 = pair.Item1.LinkedDocuments.FirstOrDefault(l => l.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankVATOperationSecondary.Guid);
                    var linkedDocument2 = pair.Item2.LinkedDocuments.FirstOrDefault(l => l.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankVATOperationPrimary.Guid);

                    if (linkedDocument1 != null)
                    {
                        if (linkedDocument1.Id.GuidId != pair.Item2.Id.GuidId)
                        {
                            changeAction(pair.Item1.Id.GuidId, linkedDocument1.Id.GuidId, pair.Item1.Id.GuidId, pair.Item2.Id.GuidId);
                            pair.Item1.RemoveLinkedDocument(linkedDocument1);
                            operationsToUpdate.Add(pair.Item1);
                            deletedLinksPairs.Add(pair);
                        }
                    }
                    else
                    {
                        deletedLinksPairs.Add(pair);
                    }

                    if (linkedDocument2 != null)
                    {
                        if (linkedDocument2.Id.GuidId != pair.Item1.Id.GuidId)
                        {
                            changeAction(linkedDocument2.Id.GuidId, pair.Item2.Id.GuidId, pair.Item1.Id.GuidId, pair.Item2.Id.GuidId);
                            pair.Item2.RemoveLinkedDocument(linkedDocument2);
                            operationsToUpdate.Add(pair.Item2);
                            newLinkedPairs.Add(pair);
                        }
                    }
                    else
                    {
                        newLinkedPairs.Add(pair);
                    }
                }

                // Documents with removed links are saved first, so the old links are gone before
                // the new ones are written.
                if (operationsToUpdate.Any())
                {
                    res.Check(FDocuments.SaveDocuments(operationsToUpdate));
                }

                foreach (var pair in deletedLinksPairs)
                {
                    // Each link is written with the slim call and also added to the in-memory
                    // document, so callers see the linked state without reloading.
                    res.Check(FDocuments.AddDocumentsLinksSlim(pair.Item1.Id, new IIdentifier[] { pair.Item2.Id }, secondaryVatOperationId));
                    pair.Item1.AddLinkedDocument(new LinkedDocument(pair.Item2.Id, secondaryVatOperationId));
                }

                foreach (var pair in newLinkedPairs)
                {
                    res.Check(FDocuments.AddDocumentsLinksSlim(pair.Item2.Id, new IIdentifier[] { pair.Item1.Id }, primaryVatOperationId));
                    pair.Item2.AddLinkedDocument(new LinkedDocument(pair.Item1.Id, primaryVatOperationId));
                }
            }
            return res;
        }





        /// <summary>
        /// Uruchomienie zadania wiązania operacji bankowych z pasującymi przelewami
        /// </summary>
        /// <param name="operationsDocs">Lista operacji</param>
        public static IResult FireLinkOperationsWithMatchingTransfersTask(ICollection<BankOperationDocument> operationsDocs)
        {
            var res = SCTParamsValidator.Validate("Uruchomienie zadania wiązania operacji bankowych z pasującymi przelewami", new CParamValidator("operationsDocs", operationsDocs));
            if (operationsDocs != null && operationsDocs.Any())
            {
                try
                {
                    // With the session flag set, only the operation ids are handed to
                    // LinkTransferWithOperationExecutor as a registered task. Otherwise each
                    // operation is linked synchronously and the results are merged, so one failure
                    // does not stop the rest.
                    if (SessionData.AsynchronousOperationWithTransferLinking)
                    {
                        res.Check(LinkTransferWithOperationExecutor.RegisterTask(operationsDocs.Select(d => d.Id).ToList()));
                    }
                    else
                    {
                        foreach (BankOperationDocument op in operationsDocs)
                        {
                            res.Check(LinkOperationWithMatchingTransfer(op));
                        }
                    }
                }
                catch (Exception ex)
                {
                    res.Add(ex);
                }
            }
            return res;
        }


        /// <summary>
        /// Scala operację z przelewem
        /// </summary>
        /// <param name="operationDoc">operacja</param>
        /// <returns>status wykonania</returns>
        public static IResult LinkOperationWithMatchingTransfer(BankOperationDocument operationDoc)
        {
            CResult res = SCTParamsValidator.Validate("Powiązanie operacji bankowej z przelewem", new CParamValidator("operation", operationDoc));
            if (!res.Success)
            {
                return res;
            }
            if (!res.Check(Initialize()))
            {
                return res;
            }
            try
            {
                // One transaction covers both the transfer search and the linking.
                using (new PerformanceMeterScope("LinkOperationWithMatchingTransfer", operationDoc.Number))
                using (TransScope scope = new TransScope())
                {
                    BankTransferDocument newTransferDoc = null;

                    // The search only reads, so on failure the scope is completed with nothing
                    // written and the search errors are returned.
                    if (!res.Check(_FindTransferToLink(operationDoc, out newTransferDoc)))
                    {
                        scope.Complete();
                        return res;
                    }
                    if (newTransferDoc != null)
                    {
                        // On a link failure the method returns without Complete, so the scope is
                        // disposed uncompleted.
                        if (!res.Check(LinkOperationWithTransfer(operationDoc, newTransferDoc)))
                        {
                            return res;
                        }

                        // After linking, the operation's subjects in the principal or recipient
                        // role for its sign are replaced in memory by the subject taken from the
                        // transfer, when the transfer supplies one.
                        IDocumentSubject takenSubject = TakeSubjectFromTransfer(newTransferDoc, operationDoc);
                        if (takenSubject != null)
                        {
                            IEnumerable<IDocumentSubject> principalRecipentSubjects = GetPrincipalRecipentSubjectsBySign(operationDoc);
                            operationDoc.RemoveSubjects(principalRecipentSubjects);
                            operationDoc.AddSubject(takenSubject);
                        }
                    }
                    if (res.Success)
                    {
                        scope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }


        public static IResult CopySubjectFromTransferToOperation(BankTransferDocument transferDoc, BankOperationDocument operationDoc)
        {
            CResult res = SCTParamsValidator.Validate("Powiązanie operacji bankowej z podmiotem", new CParamValidator("operation", operationDoc), new CParamValidator("przelew", transferDoc));
            if (res.Error)
            {
                return res;
            }
            // Only the ConfProdLineMSRetail product line copies subjects; every other
            // configuration returns success unchanged.
            if (FConfig.ConfigurationProductLine != EConfigurationProductLine.ConfProdLineMSRetail)
            {
                return res;
            }
            try
            {
                // A subject is copied only when the operation has no Recipient yet, so an existing
                // recipient is never replaced here.
                if (operationDoc.Subjects.FirstOrDefault(s => s.Role.Id.GuidId == DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid) == null)
                {
                    IDocumentSubject takenSubject = TakeSubjectFromTransfer(transferDoc, operationDoc);
                    if (takenSubject != null)
                    {
                        operationDoc.AddSubject(takenSubject);
                    }
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }


        private static IDocumentSubject TakeSubjectFromTransfer(BankTransferDocument transferDoc, BankOperationDocument operationDoc)
        {
            return TakeSubjectFromTransfer(SubjectKind.None, transferDoc, operationDoc);
        }

        private static IDocumentSubject TakeSubjectFromTransfer(SubjectKind sKind, BankTransferDocument transferDoc, BankOperationDocument operationDoc)
        {
            IDocumentSubject takenSubject = null;
            if (transferDoc != null && operationDoc != null)
            {
                // BankTransferUS and BankTransferZUS transfers yield a new unidentified-office
                // subject in the Recipient role, attached to the operation. For other transfers
                // only debit operations take the transfer's Recipient subject, filtered by kind
                // unless sKind is None. Credits and zero amounts give null.
                if (transferDoc.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferUS.Guid
                    || transferDoc.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferZUS.Guid)
                {
                    takenSubject = new DocumentSubjectUnidentifiedOffice(operationDoc.Id, new CIdentifier(DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid));
                }
                else if (operationDoc.Amount < 0.0m)
                {
                    if (sKind == SubjectKind.None)
                    {
                        takenSubject = transferDoc.Subjects.FirstOrDefault(s => s.Role.Id.GuidId == DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid);
                    }
                    else
                    {
                        takenSubject = transferDoc.Subjects.FirstOrDefault(s => s.Kind == sKind && s.Role.Id.GuidId == DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid);
                    }
                }
            }
            return takenSubject;
        }


        public static IDocumentSubject GetSubjectInRole(IEnumerable<IDocumentSubject> documentSubjects, Guid roleGuid)
        {
            // Returns the first subject whose role Guid equals roleGuid, or null when none has
            // that role.
            return documentSubjects.FirstOrDefault(s => s.Role.Id.GuidId == roleGuid);
        }


        /// <summary>
        /// Scala operację z przelewem ręcznie
        /// </summary>
        /// <param name="operationDoc">operacja</param>
        /// <param name="transferDoc">przelew</param>
        /// <returns>status wykonania</returns>
        public static IResult LinkTransferWithOperationByHand(BankOperationDocument operationDoc, BankTransferDocument transferDoc)
        {
            // The operation and its TransferGuid, then the transfer and its InternalStateId
            // (together with whether it equals Sent), go through SCTParamsValidator. Only when
            // everything passes does the same LinkOperationWithTransfer used by automatic matching
            // run.
            CResult res = SCTParamsValidator.Validate("Ręczne powiązanie przelewu z operacja bankową",
                                                        new CParamValidator("operation", operationDoc),
                                                        new CParamValidator("TransferGuid", operationDoc.TransferGuid, operationDoc.TransferGuid.Equals(Guid.Empty)));

            res.Add(SCTParamsValidator.Validate("Powiązanie przelewu z operacja bankową",
                                                    new CParamValidator("transfer", transferDoc),
                                                    new CParamValidator("InternalStateId", transferDoc.InternalStateId, transferDoc.InternalStateId.GuidId.Equals(DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid))));

            if (!res.Success)
            {
                return res;
            }
            res.Check(LinkOperationWithTransfer(operationDoc, transferDoc));
            return res;
        }



        /// <summary>
        /// Scala operację z przelewem
        /// </summary>
        /// <param name="operationDoc">operacja</param>
        /// <param name="transferDoc">przelew</param>
        /// <returns>status wykonania</returns>
        private static IResult LinkOperationWithTransfer(BankOperationDocument operationDoc, BankTransferDocument transferDoc)
        {
            CResult res = SCTParamsValidator.Validate("Powiązanie przelewu z operacja bankową",
                                                            new CParamValidator("operation", operationDoc),
                                                            new CParamValidator("TransferGuid", operationDoc.TransferGuid, operationDoc.TransferGuid.Equals(Guid.Empty)));
            if (!res.Success)
            {
                return res;
            }

            if (!res.Check(Initialize()))
            {
                return res;
            }
            try
            {
                // Both documents are linked in memory first. They are then saved and logged in the
                // order operation, operation history, transfer, transfer history. Any failure
                // returns without Complete, so the scope is disposed uncompleted and none of the
                // saves take effect.
                using (TransScope scope = new TransScope())
                {
                    _LinkOperationWithTransfer(operationDoc, transferDoc);
                    _LinkTransferWithOperation(transferDoc, operationDoc);

                    if (!res.Check(FBankOperations.CopySubjectFromTransferToOperation(transferDoc, operationDoc)))
                    {
                        return res;
                    }

                    using (new BankTransferActionScope(FBankOperations.LinkOperationWithMatchingTransferAction))
                    {
                        if (!res.Check(FDocuments.SaveDocument(operationDoc)))
                        {
                            return res;
                        }

                        if (!res.Check(FDocumentsHistory.LogOnDocumentOperation(operationDoc.Id, string.Format("Powiązanie operacji z przelewem '{0}'", transferDoc), DocumentsHierarchy.OperationTypes.LinkingOperationWithTransfer.Id)))
                        {
                            return res;
                        }

                        if (!res.Check(FDocuments.SaveDocument(transferDoc)))
                        {
                            return res;
                        }

                        if (!res.Check(FDocumentsHistory.LogOnDocumentOperation(transferDoc.Id, string.Format("Powiązanie przelewu z operacją '{0}'", operationDoc), DocumentsHierarchy.OperationTypes.LinkingTransferWithOperation.Id)))
                        {
                            return res;
                        }
                    }

                    if (res.Success)
                    {
                        scope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        /// <summary>
        /// Odlinkowuje operacje bankowe od paczki do nadpisania
        /// </summary>
        /// <param name="typesGuidsToUnlink">Typy powiązań do usunięcia</param>
        /// <param name="operations">Kolekcja identyfikatorów dokumentów operacji, siedzących w paczce, od której odlinkowujemy operacje tutaj </param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult UnlinkDocumentsTypesFromOperations(IEnumerable<Guid> typesGuidsToUnlink, IEnumerable<IIdentifier> operations)
        {
            CResult res = SCTParamsValidator.Validate("Odlinkowanie operacji bankowych z dokumentu Statement", new CParamValidator("operations", operations));

            if (!res.Success)
            {
                return res;
            }
            if (!res.Check(Initialize()).Success)
            {
                return res;
            }
            try
            {
                // hasAny stays true only when operations yields no element; empty input returns
                // success without loading anything.
                bool hasAny = true;

                foreach (var operationsId in operations)
                {
                    hasAny = false;
                    break;
                }
                if (hasAny)
                {
                    return res;
                }

                IDREnumerable<DBDocument> documentsEnum;
                res.CheckAndVerify(FDocuments.GetDocuments(operations, out documentsEnum));

                using (documentsEnum)
                {
                    foreach (DBDocument document in documentsEnum)
                    {
                        if (document.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.Operation.Guid)
                        {
                            // A document of another type throws. The catch below turns the
                            // exception into an error, while documents handled before it remain
                            // saved.
                            throw new Exception("Dokument nie jest operacją ");
                        }

                        // Iterates over a copy of the links so RemoveLinkedDocument can change the
                        // original collection. Each link whose type Guid is in typesGuidsToUnlink
                        // is removed, and the document is saved even if nothing changed.
                        foreach (ILinkedDocument link in new List<ILinkedDocument>(document.LinkedDocuments))
                        {
                            foreach (Guid typeGuidToUnlink in typesGuidsToUnlink)
                            {
                                if (link.LinkType.Id.GuidId == typeGuidToUnlink)
                                {
                                    document.RemoveLinkedDocument(link);
                                }
                            }
                        }
                        res.CheckAndVerify(FDocuments.SaveDocument(document));
                    }
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }
        #endregion



        /// <summary>
        /// Odczytuje pojedynczą operację bankową
        /// </summary>
        /// <param name="id">Identyfikator</param>
        /// <param name="doc">Odczytana operacja</param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult GetBankOperation(IIdentifier id, out BankOperationDocument doc)
        {
            doc = null;
            CResult res = SCTParamsValidator.Validate("Pobranie pojedynczej operacji bankowej", new CParamValidator("id", id, null, CIdentifier.Empty));
            if (!res.Success)
            {
                return res;
            }
            if (!res.Check(Initialize()).Success)
            {
                return res;
            }

            try
            {
                IDocument idoc = null;

                // A missing document yields success with doc left null.
                if (!res.Check(FDocuments.GetDocument(id, out idoc)).Success || idoc == null)
                {
                    return res;
                }
                res.Check(_CreateInstanceFromDoc(idoc, out doc));
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }



        /// <summary>
        /// Wyciąga z dokumentu wartości parametrów istnienia operacji bankowej w bazie danych
        /// </summary>
        /// <param name="doc">dokument operacji bankowań</param>
        /// <param name="extraConditions">listę parametrów istnienia</param>
        /// <returns>Stan wykonania operacji</returns>
        private static IResult _GetExistanceCondsFromDoc(BankOperationDocument doc, out List<ICondition> extraConditions)
        {
            IResult res = new CResult("_GetExistanceCondsFromDoc");
            // Builds an equality condition on nearly every stored feature of the operation, so a
            // match means a document with the same content already exists. BankOperationExists and
            // GetExistingBankOperation use these conditions.
            extraConditions = new List<ICondition>();

            //Date of circulation on the account
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.AccountingDate.Guid), doc.AccountingDate));

            //Kwota operacji
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.Amount.Guid), doc.Amount));

            //Pole dodatkowe klienta opcjonalny referencyjny nr klienta
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ClientReference.Guid), doc.ClientReference));

            //Rachunek własny
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ClientAccount.Guid), doc.ClientAccount));

            //Numer rachunku kontrahenta
            if (!string.IsNullOrEmpty(doc.ContractorAccount))
            {
                extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorAccount.Guid),
                                                                doc.ContractorAccount));
            }
            else
            {
                // For an empty contractor account the condition is a group matching either an
                // empty string or NULL, so both ways of storing no value match. The contractor
                // name, the address and ClientInfo use the same pattern below.
                extraConditions.Add(new CCondition(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorAccount.Guid), string.Empty),
                                                    new DocumentFeatureCondition(SSLogic.OR, new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorAccount.Guid), SSOperationType.IS_NULL, null)));
            }

            //Nazwa kontrahenta
            if (!string.IsNullOrEmpty(doc.ContractorName))
            {
                extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorName.Guid), doc.ContractorName));
            }
            else
            {
                extraConditions.Add(new CCondition(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorName.Guid), string.Empty), new DocumentFeatureCondition(SSLogic.OR, new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorName.Guid), SSOperationType.IS_NULL, null)));
            }

            //Adres kontrahenta
            if (!string.IsNullOrEmpty(doc.ContractorAddress))
            {
                extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorAddress.Guid), doc.ContractorAddress));
            }
            else
            {
                extraConditions.Add(new CCondition(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorAddress.Guid), string.Empty), new DocumentFeatureCondition(SSLogic.OR, new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ContractorAddress.Guid), SSOperationType.IS_NULL, null)));
            }

            //Data waluty
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.CurrencyDate.Guid), doc.CurrencyDate));

            //Pole dodatkowe informacji deklarowanej przez klienta waluta
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.Currency.Guid), doc.Currency));

            //Kod transakcji SWIFT
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.OperationCodeSWIFT.Guid), doc.OperationCodeSWIFT));

            //Kod operacji GVC
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.OperationCodeGVC.Guid), doc.OperationCodeGVC));

            // ClientInfo
            if (!string.IsNullOrEmpty(doc.ClientInfo))
            {
                extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ClientInfo.Guid), doc.ClientInfo));
            }
            else
            {
                extraConditions.Add(new CCondition(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ClientInfo.Guid), string.Empty), new DocumentFeatureCondition(SSLogic.OR, new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ClientInfo.Guid), SSOperationType.IS_NULL, null)));
            }

            //Tytuł
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.Title.Guid), doc.Title));

            //Nazwa operacji
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.CodeName.Guid), doc.OperationCodeName));

            //Znak operacji
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.Sign.Guid), (Int32)doc.OperationSign));

            //Numer porządkowy dnia
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.DayOrder.Guid), doc.DayOrder));

            //Kod waluty po przeliczeniu
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.OperationConversionCurrency.Guid), doc.OperationConversionCurrency));

            //Kurs waluty operacji
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.OperationConversionCurrencyRate.Guid), doc.OperationConversionCurrencyRate));
            return res;
        }



        /// <summary>
        /// Tworzy warunki istnienia operacji bankowej w bazie danych
        /// </summary>
        /// <param name="clientAccount">Numer rachunku klienta</param>
        /// <param name="dayOrder">Numer porządkowy dnia</param>
        /// <param name="accountingDate">Data księgowania</param>
        /// <param name="extraConditions">listę parametrów istnienia</param>
        /// <returns>Stan wykonania operacji</returns>
        private static IResult _GetExistanceConds(String clientAccount, int dayOrder, DateTime accountingDate, out List<ICondition> extraConditions)
        {
            IResult res = new CResult("_GetExistanceConds");
            // A narrower key than _GetExistanceCondsFromDoc: only the client account, the
            // accounting date and the day order.
            extraConditions = new List<ICondition>();

            //Numer rachunku klienta
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ClientAccount.Guid), clientAccount));
            //Data księgowania
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.AccountingDate.Guid), accountingDate));
            //Numer porządkowy dnia
            extraConditions.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.DayOrder.Guid), dayOrder));

            return res;
        }


        /// <summary>
        /// Sprawdzenie istnienia w bazie pojedynczej operacji bankowej
        /// </summary>
        /// <param name="doc">Operacja bankowa </param>
        /// <param name="exists">Flaga informująca o istnieniu</param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult BankOperationExists(BankOperationDocument doc, out bool exists)
        {
            exists = false;
            CResult res = SCTParamsValidator.Validate("Sprawdzenie istnienia w bazie pojedynczej operacji bankowej", new CParamValidator("doc", doc));
            if (!res.Success)
            {
                return res;
            }
            if (!res.Check(Initialize()).Success)
            {
                return res;
            }
            try
            {
                // An operation with an Id is checked by Id first. The content match of
                // _GetExistanceCondsFromDoc runs only when that finds nothing or the operation has
                // no Id.
                if (!CIdentifier.IsNullOrEmpty(doc.Id))
                {
                    res.Check(FDocuments.DocumentExists(doc.Id, ref exists));
                }
                if (!res.Success || exists)
                {
                    return res;
                }

                List<IJoinCriteria> joins = new List<IJoinCriteria>();
                List<ICondition> extraConditions = new List<ICondition>();
                if (!res.Check(_GetExistanceCondsFromDoc(doc, out extraConditions)).Success)
                {
                    return res;
                }

                using (new ReadOnDemandCache())
                {
                    IDREnumerable<DBDocument> documentsEnum;
                    // Limit 1: only existence matters, so the first row sets the flag and ends the
                    // loop.
                    res.CheckAndVerify(FDocuments.GetDocuments(out documentsEnum, 1, joins, extraConditions, null));
                    using (documentsEnum)
                    {
                        foreach (DBDocument doc2 in documentsEnum)
                        {
                            exists = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }



        /// <summary>
        /// Odczyt istniejącej operacji bankowej o takich samych parametrach jak zadana 
        /// </summary>
        /// <param name="doc">Zadana operacja bankowa </param>
        /// <param name="existingDoc">Istniejąca operacja bankowa</param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult GetExistingBankOperation(BankOperationDocument doc, out BankOperationDocument existingDoc)
        {
            existingDoc = null;
            CResult res = SCTParamsValidator.Validate("Odczyt istniejącej operacji bankowej o takich samych parametrach jak zadana", new CParamValidator("doc", doc));
            if (!res.Success)
            {
                return res;
            }
            if (!res.Check(Initialize()).Success)
            {
                return res;
            }
            try
            {
                using (new PerformanceMeterScope("GetExistingBankOperation", doc.Number))
                {
                    List<IJoinCriteria> joins = new List<IJoinCriteria>();
                    List<ICondition> extraConditions = new List<ICondition>();
                    if (!res.Check(_GetExistanceCondsFromDoc(doc, out extraConditions)).Success)
                    {
                        return res;
                    }
                    using (new ReadOnDemandCache())
                    {
                        IDREnumerable<DBDocument> documentsEnum;
                        // Limit 1 and break: only the first matching document is converted into a
                        // BankOperationDocument.
                        res.CheckAndVerify(FDocuments.GetDocuments(out documentsEnum, 1, joins, extraConditions, null));
                        using (documentsEnum)
                            foreach (DBDocument doc2 in documentsEnum)
                            {
                                res.CheckAndVerify(_CreateInstanceFromDoc(doc2, out existingDoc));
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        /// <summary>
        /// Odczyt operacji bankowych spełniajacych określone warunki 
        /// </summary>
        /// <param name="extraConditions">Warunki</param>
        /// <param name="operations">Odczytane operacje bankowe</param>
        /// <returns>Stan wykonania operacji</returns>
        [Obsolete("Używaj metody GetBankOperations", false)]
        [Symfonia.Common.Defs.ObsoleteFrom("14.2.468.0")]
        public static IResult GetExistingBankOperations(List<ICondition> extraConditions, out List<BankOperationDocument> operations)
        {
            // Kept as a wrapper; it forwards unchanged to GetBankOperations.
            return GetBankOperations(extraConditions, out operations);
        }

        public static IResult GetBankOperations(IEnumerable<ICondition> extraConditions, out List<BankOperationDocument> operations)
        {
            operations = new List<BankOperationDocument>();
            CResult res = SCTParamsValidator.Validate("Odczyt operacji bankowych spełniajacych określone warunki", new CParamValidator("extraConditions", extraConditions));
            if (!res.Success)
            {
                return res;
            }
            if (!res.Check(Initialize()).Success)
            {
                return res;
            }
            try
            {
                List<IJoinCriteria> joins = new List<IJoinCriteria>();
                using (new ReadOnDemandCache())
                {
                    IDREnumerable<DBDocument> documentsEnum;
                    // Passes -1 instead of the limit 1 used by the existence checks, and converts
                    // each returned document through its type's provider before adding it.
                    res.CheckAndVerify(FDocuments.GetDocuments(out documentsEnum, -1, joins, extraConditions, null));
                    using (documentsEnum)
                        foreach (DBDocument doc in documentsEnum)
                        {
                            BankOperationDocument bankOperationDocument;
                            res.CheckAndVerify(_CreateInstanceFromDoc(doc, out bankOperationDocument));
                            operations.Add(bankOperationDocument);
                        }
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        #region SAVE

        /// <summary>
        /// Sprawdza czy operacja może być połączona z transferem
        /// </summary>
        /// <param name="doc">operacja</param>
        /// <returns>czy spełnia warunki do połączenia z transferem</returns>
        private static bool _CanOperationBeLinkedWithTransfer(BankOperationDocument doc)
        {
            // Whether an operation can be linked depends only on it being a debit.
            return doc.IsDebit;
        }

        /// <summary>
        /// Sprawdza czy operacja może być połączona automatycznie z transferem
        /// </summary>
        /// <param name="doc">operacja</param>
        /// <returns>czy spełnia warunki do połączenia z transferem</returns>
        private static bool _CanOperationBeAutoLinkedWithTransfer(BankOperationDocument doc)
        {
            // Empty references are excluded, and so are references starting with "NON", such as
            // "NONREF". A debit with reference "ABC123" qualifies.
            return _CanOperationBeLinkedWithTransfer(doc) && !String.IsNullOrEmpty(doc.ClientReference) && !doc.ClientReference.StartsWith("NON");
        }



        /// <summary>
        /// Zapisuje operacje bankowe wyekstraktowane z dokumentu wyciągu
        /// </summary>
        /// <param name="doc">Dokument wychodzący z operacji wczytywania wyciągu</param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult SaveBankOperationsFromDoc(BankStatementDocument doc)
        {
            // The warnings collector is created here and filled by the transfer-matching step;
            // callers that need the warnings use the ref overload.
            CResult res = new CResult("Wczytywanie dokumentu wyciągu - ostrzeżenia:");
            return SaveBankOperationsFromDoc(doc, ref res);
        }
        /// <summary>
        /// Zapisuje operacje bankowe wyekstraktowane z dokumentu wyciągu
        /// </summary>
        /// <param name="doc">Dokument wychodzący z operacji wczytywania wyciągu</param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult SaveBankOperationsFromDoc(BankStatementDocument doc, ref CResult resWarnings)
        {
            CResult res = SCTParamsValidator.Validate("Zapisanie operacji bankowych z dokumentu wyciągu", new CParamValidator("doc", doc));
            if (!res)
            {
                return res;
            }
            // The first result is replaced by a second check that the statement has a non-empty
            // Guid id, which is needed before operations are linked to it.
            res = SCTParamsValidator.Validate("Zapisanie operacji bankowych z dokumentu wyciągu", new CParamValidator("doc.Id.GuidId", doc.Id.GuidId, Guid.Empty));
            if (!res)
            {
                return res;
            }
            if (!res.Check(Initialize()))
            {
                return res;
            }
            try
            {
                using (OperationProgressScope progress = new OperationProgressScope(res.FinishedOperationDescription, 1))
                {
                    progress.Begin(1, res.FinishedOperationDescription + String.Format(" '{0}'", doc));
                    using (new PerformanceMeterScope("SaveBankOperationsFromDoc", doc.Number))
                    {
                        // A statement without operations returns success without any database
                        // work.
                        if (doc.BankOperations.Count == 0)
                        {
                            return res;
                        }

                        CIdentifier statementId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankStatement.Guid);
                        DataSetDocuments.ElementsDataTable linkTypesTable = new DataSetDocuments.ElementsDataTable();

                        // Resolves the integer id of the BankStatement link type so the new links
                        // carry both the Guid and the integer id; if the row is missing, only the
                        // Guid is set.
                        res.Check(DALFExec.ExecuteCmd(DALMaker.MakeReadRequest(linkTypesTable, new CCondition(linkTypesTable.GuidColumn, BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankStatement.Guid))));
                        if (linkTypesTable.Rows.Count > 0)
                        {
                            statementId.IntId = linkTypesTable[0].ElementId;
                        }
                        // Runs before numbering because the Number below uses StatementOrder; it
                        // may renumber the operations or throw.
                        ValidateStatementOrder(doc.BankOperations);
                        foreach (BankOperationDocument bankOperationDoc in doc.BankOperations)
                        {
                            // Operations already linked to a statement keep their link and Number.
                            // The others get a link to this statement and a Number made of the
                            // statement number, a slash and the order: statement "W12" with order
                            // 3 gives "W12/3".
                            if (!_IsOperationLinkedWithStatement(bankOperationDoc))
                            {
                                bankOperationDoc.AddLinkedDocument(new LinkedDocument(doc, new DocumentLinkType(statementId)));
                                bankOperationDoc.Number = String.Format("{0}/{1}", doc.Number, bankOperationDoc.StatementOrder);
                            }
                        }
                        // The header account and the statement currency seed the client account
                        // and currency resolution for the whole batch.
                        res.Check(_SaveBankOperationsFromDoc(doc.BankOperations, doc.Header.AccountNumber, doc.Currency, ref resWarnings));
                    }
                    progress.End(res);
                }

            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        /// <summary>
        /// Zapisuje operacje bankowe wyekstraktowane z dokumentu operacji intraday
        /// </summary>
        /// <param name="doc">Dokument wychodzący z operacji wczytywania operacji intraday</param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult SaveBankOperationsFromDoc(BankIntraDayDocument doc)
        {
            CResult res = new CResult("Wczytywanie dokumentu wyciągu intraday - ostrzeżenia:");
            return SaveBankOperationsFromDoc(doc, ref res);
        }

        /// <summary>
        /// Zapisuje operacje bankowe wyekstraktowane z dokumentu operacji intraday
        /// </summary>
        /// <param name="doc">Dokument wychodzący z operacji wczytywania operacji intraday</param>
        /// <returns>Stan wykonania operacji</returns>
        public static IResult SaveBankOperationsFromDoc(BankIntraDayDocument doc, ref CResult resWarnings)
        {
            CResult res = SCTParamsValidator.Validate("Zapisanie operacji bankowych z dokumentu IntraDay", new CParamValidator("doc", doc));
            if (!res)
                return res;
            // The operation collection must be present; an empty one returns success without
            // further work.
            res = SCTParamsValidator.Validate("Zapisanie operacji bankowych z dokumentu IntraDay", new CParamValidator("doc.BankOperations", doc.BankOperations));
            if (!res)
                return res;
            if (!res.Check(Initialize()))
                return res;
            try
            {
                if (doc.BankOperations.Count == 0)
                {
                    return res;
                }

                using (OperationProgressScope progress = new OperationProgressScope(res.FinishedOperationDescription, 1))
                {
                    progress.Begin(1, res.FinishedOperationDescription + String.Format(" '{0}'", doc));
                    // Unlike the statement overload, this adds no statement link and sets no
                    // Number; only the order is checked or renumbered.
                    ValidateStatementOrder(doc.BankOperations);
                    res.Check(_SaveBankOperationsFromDoc(doc.BankOperations, doc.AccountNumber, doc.Currency, ref resWarnings));
                    progress.End(res);
                }

            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }


        private static IResult _SaveBankOperationsFromDoc(ICollection<BankOperationDocument> operations, String clientAccount, String currency, ref CResult resWarnings)
        {
            CResult res = SCTParamsValidator.Validate("Zapisanie kolekcji operacji bankowych z jednego dokumentu", new CParamValidator("operations", operations));
            if (!res || !res.Check(Initialize()))
            {
                return res;
            }

            try
            {
                if (operations.Count == 0)
                {
                    return res;
                }

                // Validation order matters. ValidateClientAccount normalises accounts and sets
                // BankAccountElementId, and ValidateCurrency fills in missing currencies; only
                // then are field ranges checked, so the range checks see the normalised values.
                if (!res.Check(FBankOperations.ValidateClientAccount(operations, ref clientAccount)))
                {
                    return res;
                }
                if (!res.Check(FBankOperations.ValidateCurrency(operations, ref currency)))
                {
                    return res;
                }

                if (!res.Check(FBankOperations.ValidateOperationsRange(operations)))
                {
                    return res;
                }

                Dictionary<String, Dictionary<Decimal, List<BankOperationDocument>>> existingTitleDict;
                // Loads the existing operations of the same account over the batch's date span,
                // grouped by title without whitespace and then by amount. Only these groups are
                // candidates for overwriting.
                if (!res.Check(FBankOperations.GetExistingTitleDict(operations, clientAccount, out existingTitleDict)))
                    return res;

                List<BankOperationDocumentTuple> BankOperationDocumentTuples;
                // All saves, history entries and security changes of both passes run in one
                // transaction; transfer matching runs only after it completes.
                using (TransScope scope = new TransScope())
                {
                    using (new OperationProgressScope("_SaveBankOperationsFromDoc", operations.Count))
                    {
                        int numberSaved = 0;
                        using (new PerformanceMeterScope("SaveBankOperationsFromDoc.SaveOperationsLoop", "Count=" + operations.Count))
                        {
                            List<BankOperationDocument> notMatchingOperations = new List<BankOperationDocument>();
                            var securityDict = new Dictionary<IIdentifier, List<IIdentifier>>();
                            // Two passes. Pass 0 tries every operation with a strict contractor
                            // name and address match. Operations left unmatched (NotSaved) are
                            // retried in pass 1 with name and address ignored, and there an
                            // operation still without a match is imported as new.
                            for (int pass = 0; pass < 2; pass++)
                            {
                                ICollection<BankOperationDocument> operations2;
                                if (pass == 0)
                                {
                                    operations2 = operations;
                                }
                                else
                                {
                                    operations2 = notMatchingOperations;
                                }
                                var docsToSave = new List<KeyValuePair<BankOperationDocument, int>>();
                                foreach (BankOperationDocument newOperation in operations2)
                                {
                                    List<BankOperationDocument> existingOperations = null;
                                    Dictionary<Decimal, List<BankOperationDocument>> tietleMiniDict;
                                    if (existingTitleDict.TryGetValue(newOperation.TitleNoWhiteSpaces, out tietleMiniDict) && tietleMiniDict.TryGetValue(newOperation.Amount, out existingOperations))
                                    {
                                        // Candidates are sorted by ascending DayOrder, so the
                                        // earliest matching existing operation is reused first.
                                        existingOperations.Sort(new Comparison<BankOperationDocument>((o1, o2) => o1.DayOrder - o2.DayOrder));
                                    }
                                    int historyOperation = DocumentsHierarchy.OperationTypes.ImportDocumentIntoTheSysten.Id;
                                    SaveSimulateResult saved = SaveSimulateResult.Saved;
                                    if (existingOperations?.Count > 0)
                                    {
                                        // save is false, so _SaveBankOperation only simulates. It
                                        // decides between a new import and an overwrite, copies
                                        // the existing Id and links onto newOperation, and returns
                                        // the history type; the real write is the bulk save below.
                                        // Without candidates, saved stays Saved and the operation
                                        // is imported as new.
                                        res.Check(_SaveBankOperation(newOperation, existingOperations, securityDict, false, pass != 0, out saved, out historyOperation));
                                    }
                                    if (!res)
                                    {
                                        return res;
                                    }
                                    // Saved operations go into this pass's bulk save. NotSaved
                                    // ones from pass 0 wait for pass 1. OtherExists ones are
                                    // dropped because an existing statement-linked operation
                                    // already represents them.
                                    if (saved == SaveSimulateResult.Saved)
                                    {
                                        ++numberSaved;
                                        docsToSave.Add(new KeyValuePair<BankOperationDocument, int>(newOperation, historyOperation));
                                    }
                                    else if (saved == SaveSimulateResult.NotSaved)
                                    {
                                        if (pass == 0)
                                            notMatchingOperations.Add(newOperation);
                                        continue;
                                    }
                                    else if (saved == SaveSimulateResult.OtherExists)
                                    {
                                        continue;
                                    }
                                    // _SaveBankOperation removes the reused operation from its
                                    // list. Empty lists and title groups are then pruned, so later
                                    // lookups skip them.
                                    if (existingOperations != null && existingOperations.Count == 0 && tietleMiniDict != null)
                                    {
                                        tietleMiniDict.Remove(newOperation.Amount);
                                        if (tietleMiniDict.Count == 0)
                                            existingTitleDict.Remove(newOperation.TitleNoWhiteSpaces);
                                    }
                                }
                                // Each pass saves its accepted operations in one bulk call, then
                                // writes one history entry per document according to its history
                                // type.
                                if (docsToSave.Count > 0)
                                {
                                    IEnumerable<BankOperationDocument> bulk = docsToSave.Select(ts => ts.Key);
                                    if (res.Check(FDocuments.SaveDocuments(bulk)).Error)
                                    {
                                        return res;
                                    }
                                    List<Tuple<IIdentifier, String, int>> logs = new List<Tuple<IIdentifier, String, int>>();
                                    foreach (var ts in docsToSave)
                                    {
                                        if (ts.Value == DocumentsHierarchy.OperationTypes.ImportDocumentIntoTheSysten.Id)
                                        {
                                            logs.Add(new Tuple<IIdentifier, String, int>(ts.Key.Id, "Import dokumentu do systemu", ts.Value));
                                            // Only newly imported documents are collected per
                                            // BankAccountElementId for security; overwritten
                                            // documents keep their existing security.
                                            if (securityDict.ContainsKey(ts.Key.BankAccountElementId))
                                            {
                                                securityDict[ts.Key.BankAccountElementId].Add(ts.Key.Id);
                                            }
                                            else
                                            {
                                                securityDict.Add(ts.Key.BankAccountElementId, new List<IIdentifier>() { ts.Key.Id });
                                            }
                                        }
                                        else if (ts.Value == DocumentsHierarchy.OperationTypes.SecondEffortOfOverwritingOperationsFromBankStatement.Id)
                                        {
                                            logs.Add(new Tuple<IIdentifier, String, int>(ts.Key.Id, "Nadpisanie danymi operacji z wyciągu, próba 2", ts.Value));
                                        }
                                        else if (ts.Value == DocumentsHierarchy.OperationTypes.OverwritingOperationsFromBankStatement.Id)
                                        {
                                            logs.Add(new Tuple<IIdentifier, String, int>(ts.Key.Id, "Nadpisanie danymi operacji z wyciągu", ts.Value));
                                        }
                                    }
                                    res.Check(FDocumentsHistory.LogOnDocumentOperations(logs));
                                }
                            }
                            // After both passes, each account's new documents get that account
                            // added to their security, with one call per account.
                            foreach (IIdentifier id in securityDict.Keys)
                            {
                                if (securityDict[id].Count > 0)
                                {
                                    res.Check(FDocuments.ChangeDocumentsSecurity(securityDict[id], new IIdentifier[] { id }, SecurityChangeKind.Add));
                                }
                            }

                        }
                        if (res.Success)
                        {
                            scope.Complete();
                        }
                    }
                }
                // Runs after the transaction on every operation passed in, each wrapped in a tuple
                // that collects the per-operation matching results.
                BankOperationDocumentTuples = new List<BankOperationDocumentTuple>();
                foreach (var op in operations)
                {
                    BankOperationDocumentTuples.Add(new BankOperationDocumentTuple() { BankOperationDocument = op });
                }
                res.Check(FindMatchingTransfersForOprations(BankOperationDocumentTuples, ref resWarnings));
                // The result of the contractor-subject step goes to SCTUtility.Verify instead of
                // being merged into res.
                SCTUtility.Verify(FindAndAddContractorSubject(BankOperationDocumentTuples));

            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }


        /// <summary>
        /// Carries one operation through transfer matching. It holds the transfer found for the
        /// operation, the link result (a non-null value marks a duplicate reference or a failed
        /// match or link), the warnings, and the contractor subjects collected for it.
        /// </summary>
        public class BankOperationDocumentTuple
        {
            public List<IDocumentSubject> DocumentSubjectContractorsList { get; set; } = new List<IDocumentSubject>();
            public BankOperationDocument BankOperationDocument { get; set; }
            public BankTransferDocument BankTransferDocument { get; set; }
            public CResult ResultLinkTransfer { get; set; }
            public CResult ResultWarnings { get; set; }
        }

        public static IResult GetExistingTitleDict(ICollection<BankOperationDocument> bankOperationDocuments, String clientAccount, out Dictionary<String, Dictionary<Decimal, List<BankOperationDocument>>> existingTitleDict)
        {
            CResult res = SCTParamsValidator.Validate("GetExistingTitleDict");

            existingTitleDict = new Dictionary<String, Dictionary<Decimal, List<BankOperationDocument>>>();
            // The bounds start inverted, so the first operation sets both; times are dropped with
            // .Date.
            DateTime minDate = SCTDateTime.MaxValue, maxDate = SCTDateTime.MinValue;
            foreach (BankOperationDocument op in bankOperationDocuments)
            {
                if (op.AccountingDate.Date < minDate.Date)
                    minDate = op.AccountingDate.Date;
                if (op.AccountingDate.Date > maxDate.Date)
                    maxDate = op.AccountingDate.Date;
            }
            List<ICondition> extraConds = new List<ICondition>();
            extraConds.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.AccountingDate.Guid), SSOperationType.GreaterEqual, minDate));
            // The upper bound is the day after the latest date, so operations late on the last day
            // are included: dates on days D and D+2 give a range from D 00:00 to D+3 00:00
            // inclusive.
            extraConds.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.AccountingDate.Guid), SSOperationType.LessEqual, maxDate.AddDays(1)));
            // The client account is matched with the Like operator, using the value already
            // normalised by ValidateClientAccount.
            extraConds.Add(new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.ClientAccount.Guid), SSOperationType.Like, clientAccount));
            List<BankOperationDocument> bankOperations = null;
            if (res.Check(FBankOperations.GetBankOperations(extraConds, out bankOperations)).Error)
            {
                return res;
            }
            if (bankOperations != null)
            {
                foreach (BankOperationDocument op in bankOperations)
                {
                    Dictionary<Decimal, List<BankOperationDocument>> titleMiniDict;
                    // Groups by whitespace-free title, then by amount. Two operations with the
                    // same title and amount share one list, which _SaveBankOperation later narrows
                    // by date, accounts, sign and codes.
                    if (!existingTitleDict.TryGetValue(op.TitleNoWhiteSpaces, out titleMiniDict))
                    {
                        titleMiniDict = new Dictionary<Decimal, List<BankOperationDocument>>();
                        existingTitleDict.Add(op.TitleNoWhiteSpaces, titleMiniDict);
                    }
                    List<BankOperationDocument> operations;
                    if (!titleMiniDict.TryGetValue(op.Amount, out operations))
                    {
                        operations = new List<BankOperationDocument>();
                        titleMiniDict.Add(op.Amount, operations);
                    }
                    operations.Add(op);
                }
                bankOperations = null;
            }
            return res;
        }

        /// <summary>
        /// Keeps at most one subject per subject Guid under each contractor account key, and
        /// creates the list when the key is first used.
        /// </summary>
        private static void AddSubjectToDictionary(Dictionary<string, List<IDocumentSubject>> contractorAccountsKnown, string contractorAccount, IDocumentSubject documentSubject)
        {
            if (contractorAccountsKnown.TryGetValue(contractorAccount, out List<IDocumentSubject> docSubjectList))
            {
                if (docSubjectList.FirstOrDefault(d => d.Id.GuidId == documentSubject.Id.GuidId) is null)
                {
                    docSubjectList.Add(documentSubject);
                }
            }
            else
            {
                contractorAccountsKnown.Add(contractorAccount, new List<IDocumentSubject>() { documentSubject });
            }
        }

        /// <summary>
        /// Applies every contractor id to every tuple: 2 ids and 3 tuples give up to 6 entries.
        /// </summary>
        private static void SetDocumentSubjectContractorForBankOperationDocumentTuples(List<BankOperationDocumentTuple> bankOperationDocumentTuples, IEnumerable<IIdentifier> contractorIds)
        {
            foreach (IIdentifier contractorId in contractorIds)
            {
                SetDocumentSubjectContractorForBankOperationDocumentTuples(bankOperationDocumentTuples, contractorId);
            }
        }
        private static void SetDocumentSubjectContractorForBankOperationDocumentTuples(List<BankOperationDocumentTuple> bankOperationDocumentTuples, IIdentifier contractorId)
        {
            foreach (BankOperationDocumentTuple bankOperationDocumentTuple in bankOperationDocumentTuples)
            {
                SetDocumentSubjectContractorForBankOperationDocumentTuple(bankOperationDocumentTuple, contractorId);
            }
        }
        /// <summary>
        /// Adds a contractor subject in the role given by the operation's sign, unless the same
        /// contractor is already listed in that role. A contractor id applied twice is therefore
        /// stored once.
        /// </summary>
        private static void SetDocumentSubjectContractorForBankOperationDocumentTuple(BankOperationDocumentTuple bankOperationDocumentTuple, IIdentifier contractorId)
        {
            Guid principalRecipentSubjectGuid = GetPrincipalRecipentSubjectGuidBySign(bankOperationDocumentTuple.BankOperationDocument.Amount);
            if (bankOperationDocumentTuple.DocumentSubjectContractorsList.Any(
                            s => s.Id.GuidId == contractorId.GuidId &&
                            s.Role.Id.GuidId == principalRecipentSubjectGuid) == false)
            {
                bankOperationDocumentTuple.DocumentSubjectContractorsList.Add(new DocumentSubjectContractor(contractorId, new CIdentifier(principalRecipentSubjectGuid)));
            }
        }



        private static IResult FindMatchingTransfersForOprations(List<BankOperationDocumentTuple> bankOperationDocumentTuples, ref CResult resWarnings)
        {
            CResult res = new CResult("FindMatchingTransfersForOprations");
            //Wyszukanie kandydatów do wiązania z przelewami
            using (new PerformanceMeterScope("SaveBankOperationsFromDoc.FireLinkOperationsWithMatchingTransfers"))
            {
                List<BankOperationDocumentTuple> intraCandidates = new List<BankOperationDocumentTuple>();
                DateTime lastDate = DateTime.MinValue;
                List<String> referenceNumbers = new List<String>();
                // Candidates are auto-linkable, not yet linked to a transfer, and have a reference
                // accepted by FBankHelper.IsClientReference. A reference repeated within the batch
                // marks the later operation as failed and adds neither its reference nor its date
                // to the query; the first occurrence is still matched.
                foreach (BankOperationDocumentTuple bankOperationDocumentTuple in bankOperationDocumentTuples)
                {
                    BankOperationDocument operationDocument = bankOperationDocumentTuple.BankOperationDocument;
                    if (_CanOperationBeAutoLinkedWithTransfer(operationDocument) && !_IsOperationLinkedWithTransfer(operationDocument) && FBankHelper.IsClientReference(operationDocument.ClientReference))
                    {
                        intraCandidates.Add(bankOperationDocumentTuple);
                        if (referenceNumbers.Contains(operationDocument.ClientReference))
                        {
                            bankOperationDocumentTuple.ResultLinkTransfer = new CResult("Szukanie operacji do połączenia z przelewem.", new BankOperationException("Numer referencyjny klienta {0} nie jest unikalny.", operationDocument.ClientReference));
                        }
                        else
                        {
                            referenceNumbers.Add(operationDocument.ClientReference);
                            // The latest accounting date among the unique references sets the
                            // cutoff for the single transfer query.
                            if (lastDate < operationDocument.AccountingDate)
                            {
                                lastDate = operationDocument.AccountingDate;
                            }
                        }
                    }
                }
                if (intraCandidates.Any())
                {
                    // One query serves all candidates. It uses the bank account of the first
                    // candidate, which the whole batch shares after ValidateClientAccount, and a
                    // cutoff at the last millisecond of the latest accounting day.
                    IIdentifier accountElementId = intraCandidates.First().BankOperationDocument.BankAccountElementId;
                    if (!res.Check(
                            FBankTransfer.GetBankTransfersByReferenceNumbers(accountElementId.GuidId, referenceNumbers, lastDate.Date.AddDays(1).AddMilliseconds(-1), out Dictionary<string, List<BankTransferDocument>> bankTransferDocumentsReferenceNumberDictionary)
                        ).Success)
                    {
                        return res;
                    }
                    //Wyszukanie przelewów pasujących do operacji
                    foreach (BankOperationDocumentTuple bankOperationDocumentTuple in intraCandidates)
                    {
                        CResult resCandidateCheck = new CResult("Szukanie przelewów dla operacji.");
                        BankOperationDocument op = bankOperationDocumentTuple.BankOperationDocument;
                        // Candidates whose reference has no transfers are only traced. A failed
                        // match is traced and stored on the tuple, where it is appended to any
                        // earlier duplicate-reference error.
                        if (bankTransferDocumentsReferenceNumberDictionary.TryGetValue(op.ClientReference, out List<BankTransferDocument> bankTransfers))
                        {
                            if (resCandidateCheck.Check(_FindTransferToLink(op, bankTransfers, out BankTransferDocument transfer)).Success)
                            {
                                if (transfer != null)
                                {
                                    bankOperationDocumentTuple.BankTransferDocument = transfer;
                                }
                            }
                            else
                            {
                                FTrace.TraceWarning("Błąd łączenia operacji " + op.Number + " dla numeru eferencyjnego " + op.ClientReference + " : " + resCandidateCheck.ToStringShort());
                                if (bankOperationDocumentTuple.ResultLinkTransfer == null)
                                    bankOperationDocumentTuple.ResultLinkTransfer = resCandidateCheck;
                                else
                                    bankOperationDocumentTuple.ResultLinkTransfer.Append(resCandidateCheck);
                            }
                        }
                        else
                        {
                            FTrace.TraceWarning("Numeru referencyjnego klienta: '" + op.ClientReference + "' z operacji: " + op.Number + " nie ma w przelewach.");
                        }

                    }
                    using (new BankTransferActionScope(FBankOperations.LinkOperationWithMatchingTransferAction))
                    {
                        CIdentifier transferId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankTransfer.Guid);
                        CIdentifier operationId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid);
                        Guid[] linkTypeGuids = new Guid[] { transferId.GuidId, operationId.GuidId };
                        DataSetDocuments.ElementsDataTable linkTypesTable = new DataSetDocuments.ElementsDataTable();
                        // Resolves the integer ids of the link types so the slim link call below
                        // gets both the Guid and the integer id.
                        if (res.Check(DALFExec.ExecuteCmd(DALMaker.MakeReadRequest(linkTypesTable, new CCondition(linkTypesTable.GuidColumn, SSOperationType.IN, linkTypeGuids)))).Error)
                        {
                            return res;
                        }
                        foreach (DataSetDocuments.ElementsRow linkTypeRow in linkTypesTable)
                        {
                            if (transferId.GuidId == linkTypeRow.Guid)
                            {
                                transferId.IntId = linkTypeRow.ElementId;
                            }
                            else if (operationId.GuidId == linkTypeRow.Guid)
                            {
                                operationId.IntId = linkTypeRow.ElementId;
                            }
                        }

                        //Powiązanie operacji z przelewami
                        foreach (BankOperationDocumentTuple bankOperationDocumentTuple in intraCandidates)
                        {
                            // Only candidates with a found transfer and no recorded error are
                            // linked. Each gets its own transaction, so one failure does not undo
                            // the others.
                            if (bankOperationDocumentTuple.BankTransferDocument != null && bankOperationDocumentTuple.ResultLinkTransfer == null)
                            {
                                CResult resLink = new CResult("Łączenie operacji z przelewem.");
                                BankOperationDocument operationDocument = bankOperationDocumentTuple.BankOperationDocument;
                                BankTransferDocument transferDocument = bankOperationDocumentTuple.BankTransferDocument;
                                using (TransScope scope = new TransScope())
                                {
                                    try
                                    {
                                        FBankOperations._LinkOperationWithTransfer(operationDocument, transferDocument);
                                        FBankOperations._LinkTransferWithOperation(transferDocument, operationDocument);
                                        // Uses slim writes instead of full saves: a two-way
                                        // BankTransfer link, then the transfer's AccountingDate
                                        // and its InternalState set to Executed as direct feature
                                        // writes. The in-memory changes of the two helpers above
                                        // keep the objects in line with these writes.
                                        if (resLink.Check(FDocuments.AddTwoWayDocumentsLinksSlim(operationDocument.Id, new IIdentifier[] { transferDocument.Id }, transferId, transferId)).Success)
                                        {
                                            resLink.Check(FDocuments.SetDocumentFeatureSlim(transferDocument.Id, new CIdentifier(BankDocumentsHierarchy.Dimensions.AccountingDate.Guid), operationDocument.AccountingDate));
                                            resLink.Check(FDocuments.SetDocumentFeatureSlim(transferDocument.Id, new CIdentifier(DocumentsHierarchy.Dimensions.InternalState.Guid), new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid)));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        resLink.Add(ex);
                                    }
                                    if (resLink.Success)
                                    {
                                        // History is written only on success, inside the scope and
                                        // before Complete, so a failed link leaves no history
                                        // entry.
                                        FDocumentsHistory.LogOnDocumentOperation(operationDocument.Id, String.Format("Powiązanie operacji z przelewem '{0}'", transferDocument), DocumentsHierarchy.OperationTypes.LinkingOperationWithTransfer.Id);
                                        FDocumentsHistory.LogOnDocumentOperation(transferDocument.Id, String.Format("Powiązanie przelewu z operacją '{0}'", operationDocument), DocumentsHierarchy.OperationTypes.LinkingTransferWithOperation.Id);
                                        scope.Complete();
                                    }
                                    else
                                    {

                                        FTrace.TraceWarning("Błąd zapisu łączenia operacji " + operationDocument.Number + " dla numeru eferencyjnego " + operationDocument.ClientReference + " : " + resLink.ToStringShort());
                                        if (bankOperationDocumentTuple.ResultLinkTransfer == null)
                                            bankOperationDocumentTuple.ResultLinkTransfer = resLink;
                                        else
                                            bankOperationDocumentTuple.ResultLinkTransfer.Append(resLink);
                                    }
                                }
                            }

                        }
                    }
                    // At most six failed candidates are copied into resWarnings: the
                    // post-decrement compares 5, 4, 3, 2, 1 and 0 and passes, then fails at -1,
                    // where a trailing "and more" note is added and the loop ends.
                    int resWarningsLogsLimitLeft = 5;
                    foreach (BankOperationDocumentTuple bankOperationDocumentTuple in intraCandidates)
                    {
                        // True only when a result exists and is unsuccessful; a null result gives
                        // false through the ?? operator.
                        if (!bankOperationDocumentTuple.ResultLinkTransfer?.Success ?? false)
                        {
                            if (resWarningsLogsLimitLeft-- < 0)
                            {
                                resWarnings.Check(new CResult("", new BankOperationException("... i więcej ....  ")));
                                break;
                            }
                            else
                                resWarnings.Check(bankOperationDocumentTuple.ResultLinkTransfer);
                        }
                    }
                }
            }
            return res;
        }


        private static Guid GetPrincipalRecipentSubjectGuidBySign(decimal amount)
        {
            // Debits (amount below zero) map to the Recipient role, and everything else, zero
            // included, to Principal.
            return amount < 0.0m ? DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid : DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Principal.Guid;
        }


        private static IEnumerable<IDocumentSubject> GetPrincipalRecipentSubjectsBySign(BankOperationDocument bankOperationDocument)
        {
            Guid principalRecipentSubjectGuid = GetPrincipalRecipentSubjectGuidBySign(bankOperationDocument.Amount);
            // Lazily filters the subjects in the role chosen by the amount's sign; the caller
            // enumerates it while removing those subjects.
            return bankOperationDocument.Subjects.Where(s => s.Role.Id.GuidId == principalRecipentSubjectGuid);
        }


        /// <summary>
        /// Zapisz operację bankową łącznie z sprawdzeniem jej istnienia
        /// </summary>
        /// <param name="newOperation">operacja do zapisu</param>
        /// <param name="existingOperations">Istniejące operacje</param>
        /// <returns>Stan wykonania operacji</returns>
        private static IResult _SaveBankOperation(BankOperationDocument newOperation, List<BankOperationDocument> existingOperations, Dictionary<IIdentifier, List<IIdentifier>> securityDict, bool save, bool ignoreNameAndAddress, out SaveSimulateResult saved, out int historyOperation)
        {
            // Starts as NotSaved, so an early return from the strict search reports no match.
            saved = SaveSimulateResult.NotSaved;
            historyOperation = -1;
            CResult res = SCTParamsValidator.Validate("Zapisanie pojedynczej operacji bankowej", new CParamValidator("newOperation", newOperation));
            if (!res.Success)
            {
                return res;
            }
            try
            {
                using (new PerformanceMeterScope("SaveBankOperation", newOperation.Number))
                {
                    TransScope scope = null;
                    try
                    {
                        // With save true, the method writes and logs the operation itself inside
                        // its own transaction. With save false, as in the batch path, it only
                        // decides the outcome and returns historyOperation for the caller's bulk
                        // save.
                        if (save)
                        {
                            scope = new TransScope();
                        }
                        BankOperationDocument existingDoc = null;
                        using (new PerformanceMeterScope("SaveBankOperation.CheckExistingOperations", newOperation.Number))
                            if (CIdentifier.IsNullOrEmpty(newOperation.Id) || newOperation.Id.GuidId == Guid.Empty)
                            {
                                if (existingOperations?.Count > 0)
                                {
                                    #region Szukanie istniejącej operacji
                                    foreach (BankOperationDocument op in existingOperations)
                                    {
                                        // An existing operation is a candidate only if the
                                        // accounting date, the client and contractor accounts
                                        // (without PL prefix), the sign and the GVC code all
                                        // match. SWIFT codes are compared only when both are
                                        // non-empty.
                                        if (newOperation.AccountingDate != op.AccountingDate ||
                                            FBankHelper.RemovePrefixPL(newOperation.ClientAccount) != FBankHelper.RemovePrefixPL(op.ClientAccount) ||
                                           FBankHelper.RemovePrefixPL(newOperation.ContractorAccount) != FBankHelper.RemovePrefixPL(op.ContractorAccount))
                                        {
                                            continue;
                                        }
                                        if (newOperation.OperationSign != op.OperationSign)
                                        {
                                            continue;
                                        }
                                        if (!String.IsNullOrEmpty(newOperation.OperationCodeSWIFT) && !String.IsNullOrEmpty(op.OperationCodeSWIFT) &&
                                            newOperation.OperationCodeSWIFT != op.OperationCodeSWIFT)
                                        {
                                            continue;
                                        }
                                        if (newOperation.OperationCodeGVC != op.OperationCodeGVC)
                                        {
                                            continue;
                                        }
                                        // Names are compared with whitespace removed. Differing
                                        // names still match when the addresses differ but name
                                        // plus address concatenate to the same text: new
                                        // "ABC"/"DEF" matches old "AB"/"CDEF", since both give
                                        // "ABCDEF". Differing names with equal addresses do not
                                        // match.
                                        if (!ignoreNameAndAddress)
                                        {
                                            String newName = newOperation.ContractorName.RemoveWhitespace();
                                            String oldName = op.ContractorName.RemoveWhitespace();
                                            if (newName != oldName)
                                            {
                                                String oldAddr = op.ContractorAddress.RemoveWhitespace();
                                                String newAddr = newOperation.ContractorAddress.RemoveWhitespace();
                                                if (newAddr == oldAddr || newName + newAddr != oldName + oldAddr)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        existingDoc = op;
                                        break;
                                    }
                                    #endregion Szukanie istniejącej operacji
                                    // In the strict pass, no match means NotSaved. In the relaxed
                                    // pass the method goes on and the operation is saved as new.
                                    if (existingDoc == null && !ignoreNameAndAddress)
                                    {
                                        if (res.Success)
                                        {
                                            scope?.Complete();
                                        }
                                        return res;
                                    }
                                }
                            }
                        if (existingDoc != null)
                        {
                            // Reusing the existing Id turns the save into an overwrite. Links,
                            // attachments, issue data and subjects are carried over, so they are
                            // kept when the new content replaces the old.
                            newOperation.Id = existingDoc.Id;
                            if (existingDoc.LinkedDocuments.Count > 0)
                            {
                                newOperation.AddLinkedDocuments(existingDoc.LinkedDocuments);
                            }
                            if (existingDoc.Attachments.Count > 0)
                            {
                                newOperation.AddAttachments(existingDoc.Attachments);
                            }
                            newOperation.IssueDate = existingDoc.IssueDate;
                            newOperation.IssuedBy = existingDoc.IssuedBy;
                            newOperation.IssuedById = existingDoc.IssuedById;

                            newOperation.AddSubjects(existingDoc.Subjects);
                            // Removed from the candidate list so one existing operation cannot
                            // absorb two new operations of the same batch.
                            existingOperations?.Remove(existingDoc);
                            // An existing operation already linked to a statement takes
                            // precedence: OtherExists drops the new operation, although its Id and
                            // links were already copied in memory.
                            if (FBankOperations._IsOperationLinkedWithStatement(existingDoc))
                            {
                                saved = SaveSimulateResult.OtherExists;
                                scope?.Complete();
                                return res;

                            }
                        }
                        if (save)
                        {
                            // Full validation, including the account lookup, runs only when this
                            // method writes the operation itself.
                            res.CheckAndVerify(ValidateOperation(newOperation));

                            if (!res.Check(FDocuments.SaveDocument(newOperation)))
                            {
                                return res;
                            }
                        }
                        saved = SaveSimulateResult.Saved;
                        if (save)
                        {
                            using (new PerformanceMeterScope("SaveBankOperation.LogDocumentOperation", newOperation.Number))
                            {
                                if (existingDoc == null)
                                {
                                    res.Check(FDocumentsHistory.LogOnDocumentOperation(newOperation.Id, "Import dokumentu do systemu", DocumentsHierarchy.OperationTypes.ImportDocumentIntoTheSysten.Id));
                                    // Without a collector, the account is added to the document's
                                    // security at once; with one, the id is queued per account for
                                    // the caller's single call.
                                    if (securityDict == null)
                                    {
                                        res.Check(FDocuments.ChangeDocumentsSecurity(new List<IIdentifier>() { newOperation.Id }, new List<IIdentifier>() { newOperation.BankAccountElementId }, SecurityChangeKind.Add));
                                    }
                                    else
                                    {
                                        if (securityDict.ContainsKey(newOperation.BankAccountElementId))
                                        {
                                            securityDict[newOperation.BankAccountElementId].Add(newOperation.Id);
                                        }
                                        else
                                        {
                                            securityDict.Add(newOperation.BankAccountElementId, new List<IIdentifier>() { newOperation.Id });
                                        }
                                    }
                                }
                                else
                                {
                                    res.Check(FDocumentsHistory.LogOnDocumentOperation(newOperation.Id, ignoreNameAndAddress ? "Nadpisanie danymi operacji z wyciągu, próba 2" : "Nadpisanie danymi operacji z wyciągu", ignoreNameAndAddress ? DocumentsHierarchy.OperationTypes.SecondEffortOfOverwritingOperationsFromBankStatement.Id : DocumentsHierarchy.OperationTypes.OverwritingOperationsFromBankStatement.Id));
                                }
                            }
                        }
                        else
                        {
                            // In simulation only the history type is returned: import for a new
                            // operation, otherwise an overwrite whose type depends on whether this
                            // is the relaxed second pass.
                            if (existingDoc == null)
                            {
                                historyOperation = DocumentsHierarchy.OperationTypes.ImportDocumentIntoTheSysten.Id;
                            }
                            else
                            {
                                historyOperation = ignoreNameAndAddress ? DocumentsHierarchy.OperationTypes.SecondEffortOfOverwritingOperationsFromBankStatement.Id : DocumentsHierarchy.OperationTypes.OverwritingOperationsFromBankStatement.Id;
                            }
                        }
                    }
                    finally
                    {
                        // The method's own transaction is completed only on success and is then
                        // disposed; with save false there is no scope to handle.
                        if (scope != null)
                        {
                            if (res.Success)
                            {
                                scope.Complete();
                            }
                            scope.Dispose();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }

        /// <summary>
        /// Outcome of matching a new operation against existing ones, read by the two-pass loop in
        /// _SaveBankOperationsFromDoc.
        /// </summary>
        private enum SaveSimulateResult
        {
            /// <summary>
            /// No existing operation matched in the strict pass; the caller retries the operation
            /// in the relaxed pass.
            /// </summary>
            NotSaved,
            /// <summary>
            /// To be written, either as a new import or as an overwrite of the matched existing
            /// operation.
            /// </summary>
            Saved,
            /// <summary>
            /// Matched an existing operation already linked to a statement, so the new operation is
            /// not written.
            /// </summary>
            OtherExists
        }
        #endregion
    }
}
