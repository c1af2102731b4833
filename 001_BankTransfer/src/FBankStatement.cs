/*
 * Imports, validates, saves, links and removes bank statement and intraday documents, checking
 * import and removal rights, and queues download tasks for bank accounts. Save paths check the
 * caller's rights, match the document's account number to a defined, active, accessible bank
 * account with a compatible currency, then write the document and its bank operations inside one
 * transaction scope. The scope is completed only when the accumulated result has no error.
 * SaveReceivedStatementsAndIntradaysDocuments drives the per-document saves for a received batch
 * and then raises StatementsOrIntradaysSaved. Initialize must run before these calls and
 * subscribes OnSaveStatementsAndIntradaysDocuments to that event, guarded by per-session flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrilaDex.BankTransfer.Service.Automation;
using PrilaDex.BankTransfer.Resources.Messages;
using PrilaDex.Documents;
using PrilaDex.Documents.Services;
using PrilaDex.DocumentsSystem;
using PrilaDex.Tools;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.Users;
using Symfonia.Common.Subjects.BankingInfos;
using FBankHelper = PrilaDex.BankTransfer.BankHelper;

namespace PrilaDex.BankTransfer.Service
{
    public static class FBankStatement
    {
        /// <summary>
        /// Per-session initialization state: Initialized is the lock object and the done flag, and
        /// Initializing marks an initialization or deinitialization in progress on the current
        /// thread.
        /// </summary>
        private class CSessionData
        {
            public bool Initializing;
            public BoolLock Initialized = new BoolLock(false);
        }

        /// <summary>
        /// Lazily creates the session data on first access and stores it in the current session
        /// under the class name, so each session gets its own flags, and repeated reads within a
        /// session return the same object.
        /// </summary>
        private static CSessionData SessionData
        {
            get
            {
                CSessionData temp;
                string key = typeof(FBankStatement).Name;
                temp = FCommonServer.CurrentSession.GetData<CSessionData>(key);
                if (temp == null)
                {
                    temp = new CSessionData();
                    FCommonServer.CurrentSession[key] = temp;
                }
                return temp;
            }
        }

        internal static readonly Guid RemoveStatementAction = new Guid("{4951C412-8761-4d08-842C-9B1D449F938A}");

        public static List<String> VatAccounts { get; set; } = null;

        /// <summary>
        /// Runs once per application domain. From then on, every opened session adds another
        /// handler to the entity registration event.
        /// </summary>
        static FBankStatement()
        {
            FCommonServer.SessionOpened += new EventHandler<SessionArgs>(FCommonServer_SessionOpened);
        }

        private static void FCommonServer_SessionOpened(object sender, SessionArgs e)
        {
            DALFRegistration.RegisterEntitiesEvent += new DALFRegistration.RegisterEntitiesEventHandler(DALFRegistration_RegisterEntitiesEvent);
        }

        /// <summary>
        /// Only returns a new result named after this method, without doing any other work.
        /// </summary>
        private static IResult DALFRegistration_RegisterEntitiesEvent(DALFRegistration.RegisterEntitiesEventArgs e)
        {
            return new CResult("FBankStatement.DALFRegistration_RegisterEntitiesEvent");
        }

        /// <summary>
        /// Idempotent per session: later calls return the same empty result once Initialized is
        /// set. A C# lock can be re-entered by the thread that holds it, so the Initializing check
        /// stops a nested call on that thread from subscribing the handler twice.
        /// </summary>
        static public IResult Initialize()
        {
            CResult result = CResult.New(ServicesRes.Initialize_FBankStatement);

            lock (SessionData.Initialized)
            {
                if (SessionData.Initialized) return result;

                if (SessionData.Initializing) return result;

                try
                {
                    SessionData.Initializing = true;
                    // The event is static and shared across sessions, while the guard flags are
                    // per session.
                    StatementsOrIntradaysSaved += OnSaveStatementsAndIntradaysDocuments;

                    // Set only after the subscription succeeded. If it throws, the exception goes
                    // into the result, the flag stays false and a later call tries again.
                    SessionData.Initialized.State = true;
                }
                catch (Exception exc)
                {
                    result.Add(exc);
                }
                finally
                {
                    SessionData.Initializing = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of Initialize: it unsubscribes the save handler only when this session is
        /// initialized and no initialization or deinitialization is running, then clears the flag.
        /// </summary>
        static public IResult Deinitialize()
        {
            CResult result = SCTParamsValidator.Validate(ServicesRes.Deinitialize_FBankStatement);

            lock (SessionData.Initialized)
            {
                if (!SessionData.Initialized) return result;

                if (SessionData.Initializing) return result;

                try
                {
                    SessionData.Initializing = true;
                    StatementsOrIntradaysSaved -= OnSaveStatementsAndIntradaysDocuments;

                    SessionData.Initialized.State = false;
                }
                catch (Exception exc)
                {
                    result.Add(exc);
                }
                finally
                {
                    SessionData.Initializing = false;
                }
            }

            return result;
        }

        static public void StaticConstruct()
        {
        }

        /// <summary>
        /// Resolves the statement header's account number to a defined bank account and copies that
        /// account's element id into doc.BankAccountElementId, which SaveStatement later uses for
        /// the document security. Any failure is thrown as a BankTransferException and lands in the
        /// returned result, so callers must check it.
        /// </summary>
        public static IResult ValidateBankAccount(BankStatementDocument doc)
        {
            CResult result = new CResult("FBankStatement.ValidateBankAccount(BankStatementDocument)");

            try
            {
                IBankAccount bankAccount;

                // The first lookup uses the number exactly as written in the header. The fallbacks
                // below run only when this finds nothing.
                result.CheckAndVerify(FBankAccounts.GetBankAccountByAccountNoFromDict(doc.Header.AccountNumber, out bankAccount));

                if (bankAccount == null)
                {
                    if (!String.IsNullOrEmpty(doc.Header.AccountNumber))
                    {
                        string undecorated = FBankingInfos.UndecorateAccountNo(doc.Header.AccountNumber);

                        // Example: header "PL 12 3456…" undecorates to "PL123456…". The lookup is
                        // retried with "123456…", and only if that succeeds is the header
                        // rewritten to that undecorated, prefix-free form.
                        if (undecorated.StartsWith("PL"))
                        {
                            string removedPL = undecorated.Remove(0, 2);

                            result.CheckAndVerify(FBankAccounts.GetBankAccountByAccountNoFromDict(removedPL, out bankAccount));

                            if (bankAccount != null)
                            {
                                doc.Header.AccountNumber = removedPL;
                            }
                        }
                        else//sprobuj dodac PL
                        {
                            // Only a 26-character number without a prefix is tried. Its first two
                            // characters must equal the IBAN control digits computed for country
                            // "PL" over the remaining 24. If they match, "PL" is prepended to the
                            // original (still decorated) header value, which is kept even when the
                            // retried lookup also fails.
                            if (undecorated.Length == 26)
                            {
                                string countryCodeDigits = FBankingInfos.CalculateIBANControlDigitsString("PL", undecorated.Substring(2, 24));
                                if (String.Equals(countryCodeDigits, undecorated.Substring(0, 2)))
                                {
                                    doc.Header.AccountNumber = "PL" + doc.Header.AccountNumber;
                                    result.CheckAndVerify(FBankAccounts.GetBankAccountByAccountNoFromDict(doc.Header.AccountNumber, out bankAccount));
                                }
                            }
                        }
                    }
                }

                // A found account without an element or with an empty identifier is treated the
                // same as an unknown account.
                if (bankAccount == null || bankAccount.Element == null || CIdentifier.IsNullOrEmpty(bankAccount.Element.Id) || bankAccount.Element.Id.GuidId == Guid.Empty)
                {
                    throw new BankTransferException("Numer rachunku bankowego '{0}', którego dotyczy wyciąg '{1}', nie jest zdefiniowany", doc.Header.AccountNumber, doc);
                }

                if (!bankAccount.Active)
                {
                    throw new BankTransferException("Rachunek firmowy '{0}' występujący na wyciagu '{1}' jest nieaktywny", bankAccount.AccountName, doc);
                }

                bool accessAvalible;
                result.CheckAndVerify(FBankAccounts.VerifyAccessToBankAcount(bankAccount, out accessAvalible));

                if (accessAvalible == false)
                {
                    throw new BankTransferException("Brak praw dostępu do rachunku firmowego '{0}' występującego na wyciągu '{1}'", bankAccount.AccountName, doc);
                }

                // The account currency is compared with the statement's doc.Currency. Only the
                // compliant outcome reaches the default branch, so BankAccountElementId is set
                // only after every check has passed.
                switch (FBankingInfos.CheckCurrencySymbolsCompliance(bankAccount.Currency, doc.Currency))
                {
                    case CurrencySymbolPairComliance.CurrencyNotCompliant:
                        throw new BankTransferException("Waluta {0} wyciągu nie jest zgodna z walutą {1} rachunku bankowego {2} określoną w ustawieniach", doc.Header.OpenBalance.CurrencyType, bankAccount.Currency, bankAccount.AccountNo);
                    case CurrencySymbolPairComliance.CurrencyImportNA:
                        throw new BankTransferException("Waluta {0} wyciągu nie została określona w ustawieniach rachunku bankowego {2}", doc.Header.OpenBalance.CurrencyType, bankAccount.Currency, bankAccount.AccountNo);
                    case CurrencySymbolPairComliance.AccountCurrencyNA:
                        throw new BankTransferException("Waluta wyciągu jest pusta, a rachunek bankowy {0} jest w walucie {1}", bankAccount.AccountNo, bankAccount.Currency);
                    default:
                        doc.BankAccountElementId = new CIdentifier(bankAccount.Element.Id);
                        break;
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Same account resolution as the statement overload, but it reads and rewrites
        /// doc.AccountNumber and does not set any element id on the document. Currency is checked
        /// per bank operation, not on the document.
        /// </summary>
        public static IResult ValidateBankAccount(BankIntraDayDocument doc)
        {
            CResult result = new CResult("FBankStatement.ValidateBankAccount(BankIntraDayDocument)");

            try
            {
                IBankAccount bankAccount;

                result.CheckAndVerify(FBankAccounts.GetBankAccountByAccountNoFromDict(doc.AccountNumber, out bankAccount));

                if (bankAccount == null)
                {
                    if (!String.IsNullOrEmpty(doc.AccountNumber))
                    {
                        string undecorated = FBankingInfos.UndecorateAccountNo(doc.AccountNumber);

                        if (undecorated.StartsWith("PL"))
                        {
                            string removedPL = undecorated.Remove(0, 2);

                            result.CheckAndVerify(FBankAccounts.GetBankAccountByAccountNoFromDict(removedPL, out bankAccount));

                            if (bankAccount != null)
                            {
                                doc.AccountNumber = removedPL;
                            }
                        }
                        else//sprobuj dodac PL
                        {
                            if (undecorated.Length == 26)
                            {
                                string countryCodeDigits = FBankingInfos.CalculateIBANControlDigitsString("PL", undecorated.Substring(2, 24));
                                if (String.Equals(countryCodeDigits, undecorated.Substring(0, 2)))
                                {
                                    doc.AccountNumber = "PL" + doc.AccountNumber;
                                    result.CheckAndVerify(FBankAccounts.GetBankAccountByAccountNoFromDict(doc.AccountNumber, out bankAccount));
                                }
                            }
                        }
                    }
                }

                if (bankAccount == null || bankAccount.Element == null || CIdentifier.IsNullOrEmpty(bankAccount.Element.Id) || bankAccount.Element.Id.GuidId == Guid.Empty)
                {
                    throw new BankTransferException("Numer rachunku bankowego '{0}', którego dotyczy wyciąg '{1}', nie jest zdefiniowany", doc.AccountNumber, doc);
                }

                if (!bankAccount.Active)
                {
                    throw new BankTransferException("Rachunek firmowy '{0}' występujący na wyciagu '{1}' jest nieaktywny", bankAccount.AccountName, doc);
                }

                bool accessAvalible;
                result.CheckAndVerify(FBankAccounts.VerifyAccessToBankAcount(bankAccount, out accessAvalible));

                if (accessAvalible == false)
                {
                    throw new BankTransferException("Brak praw dostępu do rachunku firmowego '{0}' występującego na wyciągu '{1}'", bankAccount.AccountName, doc);
                }

                foreach (BankOperationDocument bankOperationDocument in doc.BankOperations)
                {
                    // Operations without a currency take the account's currency first, so an
                    // operation with no currency always passes the comparison below.
                    if (bankOperationDocument.IsNullCurrency)
                        bankOperationDocument.Currency = bankAccount.Currency;

                    // There is no default branch: compliant operations are left unchanged, and the
                    // first non-compliant one aborts the loop with an exception.
                    switch (FBankingInfos.CheckCurrencySymbolsCompliance(bankAccount.Currency, bankOperationDocument.Currency))
                    {
                        case CurrencySymbolPairComliance.CurrencyNotCompliant:
                            throw new BankTransferException("Waluta {0} operacji bankowej nie jest zgodna z walutą {1} rachunku bankowego {2} określoną w ustawieniach", bankOperationDocument.Currency, bankAccount.Currency, bankAccount.AccountNo);
                        case CurrencySymbolPairComliance.CurrencyImportNA:
                            throw new BankTransferException("Waluta {0} operacji bankowej nie została określona w ustawieniach rachunku bankowego {2}", bankOperationDocument.Currency, bankAccount.Currency, bankAccount.AccountNo);
                        case CurrencySymbolPairComliance.AccountCurrencyNA:
                            throw new BankTransferException("Waluta operacji bankowej jest pusta, a rachunek bankowy {0} jest w walucie {1}", bankAccount.AccountNo, bankAccount.Currency);
                    }
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Imports one statement. Initialize and the import right are checked first. In one
        /// transaction scope the code then rejects duplicates, validates the account, saves the
        /// document, saves its operations and links them, logs the import and applies the account's
        /// security. Non-error warnings gathered while saving operations are appended at the end.
        /// </summary>
        static public IResult SaveStatement(BankStatementDocument statementDocument)
        {
            CResult result = new CResult("FBankStatement.SaveStatement");
            result.Check(Initialize());
            if (result.Error)
                return result;

            try
            {
                using (new PerformanceMeterScope("SaveStatement", statementDocument.Number))
                {
                    bool accessAvalible = false;

                    // If the permission query itself fails, its errors are already in result and
                    // the method returns without throwing.
                    if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.ImportOpersAndStatementsRightGuid, out accessAvalible)).Success)
                        return result;

                    if (!accessAvalible)
                    {
                        result.Add(new BankTransferException("Brak prawa do odbierania wyciągów bankowych"));
                        return result;
                    }

                    using (TransScope scope = new TransScope())
                    {
                        int stamentsCount = 0;
                        // A duplicate is a stored statement with the same statement number, the
                        // same opening-balance date and an account number matched with Like
                        // against the undecorated, PL-stripped form. This means "PL12…" and "12…"
                        // headers collide.
                        result.Check(FDocuments.GetDocumentsCount(ref stamentsCount,
                            new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankStatement.Guid, BankDocumentsHierarchy.Dimensions.StatementNumber.Guid),
                                statementDocument.Header.StatementNumber),
                            new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankStatement.Guid, BankDocumentsHierarchy.Dimensions.StatementAccountNumber.Guid),
                                SSOperationType.Like, FBankHelper.RemovePrefixPL(FBankingInfos.UndecorateAccountNo(statementDocument.Header.AccountNumber))),
                            new DocumentFeatureCondition(new DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankStatement.Guid, BankDocumentsHierarchy.Dimensions.OpenBalanceDate.Guid),
                                statementDocument.Header.OpenBalance.Date)
                            ));

                        if (stamentsCount > 0)
                        {
                            scope.Complete();
                            // The duplicate exception is caught by its own handler below and
                            // recorded in result, so callers see it as an error rather than as a
                            // thrown exception.
                            throw new StatementDuplicatedException(statementDocument);
                        }

                        // The document number falls back to an empty string when there is no
                        // header or statement number.
                        statementDocument.Number = (statementDocument.Header != null ? statementDocument.Header.StatementNumber : null) ?? "";

                        // Must run before ChangeDocumentsSecurity, because it fills
                        // BankAccountElementId, which is passed as the security source below.
                        result.CheckAndVerify(ValidateBankAccount(statementDocument));

                        result.CheckAndVerify(FDocuments.SaveDocument(statementDocument));


                        CResult warnings = new CResult("Warnings");
                        // The second SaveDocument persists the links that LinkOperations added.
                        // LinkOperations links only operations that carry an Id, so it runs after
                        // SaveBankOperationsFromDoc.
                        if (statementDocument.BankOperations.Count > 0)
                        {
                            result.CheckAndVerify(FBankOperations.SaveBankOperationsFromDoc(statementDocument, ref warnings));

                            result.CheckAndVerify(LinkOperations(statementDocument));
                            result.CheckAndVerify(FBankOperations.LinkVatOperationsPairs(statementDocument.VatOperationPairs));

                            result.CheckAndVerify(FDocuments.SaveDocument(statementDocument));
                        }

                        result.CheckAndVerify(FDocumentsHistory.LogOnDocumentOperation(statementDocument.Id,
                            "Import dokumentu do systemu",
                            DocumentsHierarchy.OperationTypes.ImportDocumentIntoTheSysten.Id));

                        //ustaw bezpieczeństwo dokumentu zgodenie z ustawieniami w rachunku bankowym
                        result.CheckAndVerify(FDocuments.ChangeDocumentsSecurity(
                            new List<IIdentifier> { statementDocument.Id },
                            new List<IIdentifier> { statementDocument.BankAccountElementId },
                            SecurityChangeKind.NoDefRestAdd));

                        // The scope is completed only when every preceding step is error-free.
                        // Otherwise it is disposed without Complete being called.
                        if (result.Success)
                        {
                            scope.Complete();
                        }

                        //wyświetl dodatkowe ostrzeżenia
                        List<SCTWarning> innerWarnings = GetUsersInfosAsWarnings(warnings);
                        // These warnings are added after the completion decision, so they never
                        // affect whether the scope is completed.
                        if (innerWarnings.Any())
                        {
                            result.Check(
                                new CResult(
                                    "Warnings:",
                                    innerWarnings
                                )
                            );
                        }
                    }
                }
            }
            catch (StatementDuplicatedException exc)
            {
                result.Add(exc);
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Turns each user-info message of the given result into a warning, keeping their order. A
        /// result with no infos yields an empty list.
        /// </summary>
        public static List<SCTWarning> GetUsersInfosAsWarnings(CResult result)
        {
            List<SCTWarning> warnings = new List<SCTWarning>();
            foreach (string info in result.GetUsersInfos())
            {
                warnings.Add(new SCTWarning(info));
            }
            return warnings;
        }

        /// <summary>
        /// Imports an intraday document. Unlike SaveStatement, it does no duplicate check and does
        /// not save the intraday document itself. It only validates the account, saves the bank
        /// operations and links the VAT operation pairs, all in one transaction scope completed on
        /// success.
        /// </summary>
        static public IResult SaveIntraDay(BankIntraDayDocument intradayDocument)
        {
            CResult result = new CResult("FBankStatement.SaveIntraDay");
            result.Check(Initialize());
            if (result.Error)
                return result;

            try
            {
                using (new PerformanceMeterScope("SaveIntraDay", intradayDocument.Number))
                {
                    bool accessAvalible = false;
                    if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.ImportOpersAndStatementsRightGuid, out accessAvalible)).Success)
                        return result;

                    if (!accessAvalible)
                    {
                        result.Add(new BankTransferException("Brak prawa do odbierania operacji bankowych"));
                        return result;
                    }

                    using (TransScope scope = new TransScope())
                    {
                        result.CheckAndVerify(ValidateBankAccount(intradayDocument));

                        CResult warnings = new CResult("Warnings");
                        result.CheckAndVerify(FBankOperations.SaveBankOperationsFromDoc(intradayDocument, ref warnings));

                        result.CheckAndVerify(FBankOperations.LinkVatOperationsPairs(intradayDocument.VatOperationPairs));

                        if (result.Success)
                        {
                            scope.Complete();
                        }

                        //wyświetl dodatkowe ostrzeżenia
                        List<SCTWarning> innerWarnings = GetUsersInfosAsWarnings(warnings);
                        if (innerWarnings.Any())
                        {
                            result.Check(
                                new CResult(
                                    "Warnings:",
                                    innerWarnings
                                )
                            );
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Attaches every file as a document-visualisation attachment named after the file. A null
        /// collection returns an empty, successful result. The first file that cannot be opened
        /// stops the loop with the error in the result, and files already attached stay on the
        /// document.
        /// </summary>
        public static IResult AddDocumentAttachmentsFromFiles(BankDocument doc, ICollection<FileInfo> attachments)
        {
            CResult result = new CResult("Dodanie załączników do dokumentu");
            if (attachments == null)
                return result;

            try
            {
                foreach (FileInfo f in attachments)
                {
                    // The stream is disposed as soon as AddAttachment returns.
                    using (FileStream fs = File.OpenRead(f.FullName))
                    {
                        doc.AddAttachment(new PrilaDex.Documents.Attachment(
                            PrilaDex.Documents.AttachmentType.File, f.Name,
                            new PrilaDex.Documents.AttachmentContentType(
                            new CIdentifier(PrilaDex.Documents.PredefinedResources.Dictionaries.AttachmentContentTypes.Elements.DocumentVisualisation.Guid)),
                            fs, "Graficzna reprezentacja wyciągu"));
                    }
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }
            return result;
        }

        /// <summary>
        /// Registers download tasks for each account and reports their number under "TasksCounter".
        /// modeStatements is passed to the bank system's format, which chooses whether statements
        /// or intradays are fetched. An account that fails any precondition throws, which aborts
        /// the remaining accounts, while tasks already registered stay registered.
        /// </summary>
        public static IResult ReceiveStatementsOrIntradaysFromBank(ICollection<IBankAccount> bankAccounts, bool modeStatements)
        {
            CResult result = SCTParamsValidator.Validate(
                "Pobranie wyciągów bankowych lub intraday z banku",
                new CParamValidator(nameof(bankAccounts), bankAccounts)
            );
            if (!result.Success)
                return result;

            try
            {
                using (new IgnoreAssemblyVersionScope())
                {
                    int taskCounter = 0;

                    foreach (IBankAccount bankAccount in bankAccounts)
                    {
                        if (bankAccount.BankSystem == null)
                            throw new BankTransferException("Nie można odebrać wyciągu gdyż rachunek bankowy '{0}' nie ma przypisanego systemu bankowego", bankAccount.AccountName);
                        if (bankAccount.BankSystem.StatementInFormat == null)
                            throw new BankTransferException("Nie można odebrać wyciągu gdyż nie określono formatu do pobierania wyciągów systemie bankowym '{0}'", bankAccount.BankSystem.Name);
                        if (!bankAccount.Active)
                            throw new BankTransferException("Nie można odebrać wyciągu dla rachunku {0} gdyż jest nieaktywny", bankAccount.AccountName);
                        if (!bankAccount.Electronic)
                            throw new BankTransferException("Nie można odebrać wyciągu dla rachunku {0} gdyż nie jest oznaczony jako elektroniczny", bankAccount.AccountName);

                        ICollection<ReceiveStatementsParameters> receiveParams;
                        // The statement format decides how many receive parameter sets one account
                        // produces, and each set becomes one registered task.
                        result.CheckAndVerify(bankAccount.BankSystem.StatementInFormat.PrepareToReceiveStatementsOrIntradaysFromBank(bankAccount, out receiveParams, modeStatements));

                        foreach (ReceiveStatementsParameters receiveParam in receiveParams)
                        {
                            result.CheckAndVerify(PrilaDex.BankTransfer.Service.Automation.ReceiveStatementExecutor.RegisterTask(bankAccount, receiveParam));
                            // result accumulates, so once any error has been recorded, no later
                            // successful registration is counted either.
                            if (result.Success)
                                ++taskCounter;
                        }
                    }
                    result.Add("TasksCounter", taskCounter);
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Null, unknown and non-VAT account numbers all give false. The lookup result itself is
        /// ignored; only whether an account was returned matters.
        /// </summary>
        public static bool IsVatAccount(string accountNumber)
        {
            if (accountNumber == null)
                return false;

            IBankAccount bankAccount;
            FBankAccounts.GetBankAccountByAccountNo(accountNumber, out bankAccount);
            if (bankAccount == null)
                return false;

            return bankAccount.VatAccount;
        }

        /// <summary>
        /// Not the negation of IsVatAccount: an unknown or null number is false in both methods, so
        /// this is true only for a found account without the VAT flag.
        /// </summary>
        public static bool IsNotVatAccount(string accountNumber)
        {
            if (accountNumber == null)
                return false;

            IBankAccount bankAccount;
            FBankAccounts.GetBankAccountByAccountNo(accountNumber, out bankAccount);
            return bankAccount != null && !bankAccount.VatAccount;
        }

        /// <summary>
        /// Raised once per batch by SaveReceivedStatementsAndIntradaysDocuments with the
        /// accumulated result. Its return value is merged back into that result.
        /// </summary>
        static public event StatementsOrIntradaysSavedDelegate StatementsOrIntradaysSaved;
        public delegate IResult StatementsOrIntradaysSavedDelegate(IResult result, StatementsOrIntradaysReceivedEventArgs parameter);

        /// <summary>
        /// Saves a received batch document by document. Documents whose own Result already failed
        /// are skipped. When a list holds exactly one document, its account number must match the
        /// target account after both have their IBAN country code removed. Documents for
        /// VAT-flagged accounts are skipped with a warning. Every outcome is also written into the
        /// document's own Result.
        /// </summary>
        public static IResult SaveReceivedStatementsAndIntradaysDocuments(StatementsOrIntradaysReceivedEventArgs args)
        {
            CResult result = new CResult("SaveReceivedStatementsAndIntradaysDocuments");

            int savedStatements = 0;
            int savedIntraday = 0;
            try
            {
                using (new PerformanceMeterScope("SaveReceivedStatementsAndIntradaysDocuments"))
                {
                    string bankAccountNo = FBankingInfos.RemoveIBANCountryCode(args.BankAccount.AccountNo);

                    string documentAccountNo;

                    // Count compared through ?. gives null for a missing list, and null > 0 is
                    // false, so a null list is skipped like an empty one.
                    if (args.Statements?.Count > 0)
                    {
                        foreach (BankStatementDocument statementDocument in args.Statements)
                        {
                            if (!statementDocument.Result.Success)
                                continue;

                            documentAccountNo = FBankingInfos.RemoveIBANCountryCode(statementDocument.Header.AccountNumber);
                            // The account-match check applies only to a single-document list. With
                            // two or more statements, documents for other accounts go straight on
                            // to the VAT check and save.
                            if (args.Statements.Count == 1 && !bankAccountNo.Equals(documentAccountNo))
                            {
                                var exception = new UnknownAccountException(documentAccountNo);
                                statementDocument.Result.Add(new CResult("SaveReceivedStatementsAndIntradaysDocuments", exception));
                                result.Add(exception);
                                continue;
                            }

                            if (IsVatAccount(statementDocument.Header.AccountNumber))
                            {
                                string message = "Wyciąg dla rachunku '" + statementDocument.Header.AccountNumber + "' został pominięty," +
                                                 " ponieważ rachunek jest oznaczony jako 'Rachunek VAT'.";
                                statementDocument.Result.Add(new BankTransferException(message));
                                result.Add(new SCTWarning(message));
                                continue;
                            }

                            IResult saveResult = FBankStatement.SaveStatement(statementDocument);
                            statementDocument.Result.Add(new CResult(saveResult));

                            // Example: 3 statements, where one is skipped as VAT, one fails to
                            // save and one succeeds. savedStatements ends at 1, and the summary
                            // below reads "1/3".
                            if (saveResult.Success)
                                savedStatements++;

                            result.Check(saveResult);
                        }
                    }

                    if (args.Intradays?.Count > 0)
                    {
                        foreach (BankIntraDayDocument intradayDocument in args.Intradays)
                        {
                            if (!intradayDocument.Result.Success)
                                continue;

                            documentAccountNo = FBankingInfos.RemoveIBANCountryCode(intradayDocument.AccountNumber);

                            if (args.Intradays.Count == 1 && !bankAccountNo.Equals(documentAccountNo))
                            {
                                UnknownAccountException exception = new UnknownAccountException(documentAccountNo);
                                intradayDocument.Result.Add(new CResult("SaveReceivedStatementsAndIntradaysDocuments", exception));
                                result.Add(exception);
                                continue;
                            }

                            if (IsVatAccount(intradayDocument.AccountNumber))
                            {
                                string message = "Wyciąg INTRADAY dla rachunku '" + intradayDocument.AccountNumber +
                                                 "' został pominięty, ponieważ rachunek jest oznaczony jako 'Rachunek VAT'.";
                                intradayDocument.Result.Add(new BankTransferException(message));
                                result.Add(new SCTWarning(message));
                                continue;
                            }

                            IResult saveResult = FBankStatement.SaveIntraDay(intradayDocument);
                            intradayDocument.Result.Add(new CResult(saveResult));

                            if (saveResult.Success)
                                savedIntraday++;

                            result.Check(saveResult);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }
            finally
            {
                // Runs even when an exception escaped the loops, so the summary shows how many
                // documents were saved before the failure.
                if (args.Statements?.Count > 0)
                    result.Check(
                        new CResult("",
                            new SCTWarning($"Zaimportowano {savedStatements}/{args.Statements.Count} wyciągów")
                        ));
                if (args.Intradays?.Count > 0)
                    result.Check(
                        new CResult("",
                            new SCTWarning($"Zaimportowano {savedIntraday}/{args.Intradays.Count} intraday")
                        ));
            }
            // The event is raised after the summary and outside the first try, so subscribers see
            // the complete result and their exceptions are recorded without losing the counts.
            try
            {
                if (StatementsOrIntradaysSaved != null)
                    result.Check(StatementsOrIntradaysSaved(result, args));
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// The handler subscribed by Initialize. For each statement it sends telemetry for the bank
        /// system's statement format: the currency on success, an error entry otherwise. Its
        /// exceptions become a warning, so it adds no error to the batch result.
        /// </summary>
        public static IResult OnSaveStatementsAndIntradaysDocuments(IResult result, StatementsOrIntradaysReceivedEventArgs args)
        {
            CResult newResult = new CResult("OnSaveStatementsAndIntradaysDocuments");

            try
            {
                string bankAccountNo = FBankingInfos.RemoveIBANCountryCode(args.BankAccount.AccountNo);

                string documentAccountNo;

                if (args.Statements?.Count > 0)
                {
                    foreach (BankStatementDocument statementDocument in args.Statements)
                    {
                        documentAccountNo = FBankingInfos.RemoveIBANCountryCode(statementDocument.Header.AccountNumber);

                        IList<SCTMessage> subresults = statementDocument.Result.Subresults;
                        IList<SCTWarning> warnings = statementDocument.Result.Warnings;
                        if (statementDocument.Result.Success) FTelemetry.TelemetryForStatementFormat(args.BankAccount.BankSystem.StatementInFormatId.GuidId, statementDocument.Currency);
                        else FTelemetry.TelemetryForStatementFormatError(args.BankAccount.BankSystem.StatementInFormatId.GuidId);
                    }
                }

                if (args.Intradays?.Count > 0)
                {
                    foreach (BankIntraDayDocument intradayDocument in args.Intradays)
                    {
                        string documentAccountNo2 = FBankingInfos.RemoveIBANCountryCode(intradayDocument.AccountNumber);

                        IList<SCTWarning> warnings = intradayDocument.Result.Warnings;
                        IList<SCTMessage> subresults = intradayDocument.Result.Subresults;
                    }
                }
            }
            catch (Exception exc)
            {
                newResult.Add(new SCTWarning("Exception: " + exc.Message));
            }

            return newResult;
        }

        /// <summary>
        /// Loads the given documents as statements. The out list starts empty. A document of
        /// another type throws, which is recorded in result, and statements already added before it
        /// remain in the list.
        /// </summary>
        public static IResult GetStatements(IEnumerable<IIdentifier> statementsIds, out ICollection<BankStatementDocument> statements)
        {
            CResult result = new CResult("GetStatements");
            statements = new List<BankStatementDocument>();

            result.Check(Initialize());
            if (result.Error)
                return result;

            try
            {
                using (new PerformanceMeterScope("GetStatements"))
                {
                    IDREnumerable<DBDocument> dBDocuments = null;
                    if (statementsIds != null)
                        result.CheckAndVerify(
                            FDocuments.GetDocuments(statementsIds, out dBDocuments)
                        );

                    using (dBDocuments)
                    {
                        foreach (DBDocument doc in dBDocuments)
                        {
                            if (doc.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.Statement.Guid)
                                throw new Exception($"Dokument o identyfikatorze {doc.Id} nie jest wyciągiem bankowym");

                            statements.Add(new BankStatementDocument(doc));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }
            return result;
        }

        /// <summary>
        /// An error from the permission query is returned as is. A missing removal right is thrown
        /// and caught, so both cases come back as an error in the result, never as an exception.
        /// </summary>
        static IResult CheckPermissionsToRemoveStatement()
        {
            CResult result = new CResult("CheckPermissionsToRemoveStatement");

            try
            {
                bool accessAvalible = false;

                if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.RemoveOperationOrStatementRightGuid, out accessAvalible)).Success)
                    return result;

                if (!accessAvalible)
                {
                    throw new BankTransferException("Brak prawa do usuwania wyciągów");
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Removes one statement together with its linked bank operations. The removal right is
        /// checked here and again inside RemoveStatements.
        /// </summary>
        public static IResult RemoveStatement(IIdentifier statementId)
        {
            CResult result = SCTParamsValidator.Validate(
                "Usunięcie wyciągu bankwowego o zadanym identyfikatorze",
                new CParamValidator(nameof(statementId), statementId)
            );
            result.Check(Initialize());
            if (result.Error)
                return result;

            try
            {
                result.CheckAndVerify(CheckPermissionsToRemoveStatement());

                result.CheckAndVerify(RemoveStatements(new IIdentifier[] { statementId }));
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Defaults to also removing the bank operations that were linked to the statements.
        /// </summary>
        public static IResult RemoveStatements(IEnumerable<IIdentifier> statementsIds)
        {
            return RemoveStatements(statementsIds, true);
        }

        /// <summary>
        /// In one transaction scope it reads the statements, strips their bank-operation links,
        /// optionally removes those operations and then removes the statements. The scope is
        /// completed only if no step recorded an error. The permission and action scopes grant
        /// document deletion and mark the removal action for the duration of the work.
        /// </summary>
        public static IResult RemoveStatements(IEnumerable<IIdentifier> statementsIds, bool withBankOperations)
        {
            CResult result = SCTParamsValidator.Validate(
                "Usunięcie wyciągów bankowych o zadanych identyfikatorach",
                new CParamValidator(nameof(statementsIds), statementsIds)
            );
            result.Check(Initialize());
            if (result.Error)
                return result;

            try
            {
                using (OperationProgressScope progressFeedback = new OperationProgressScope(result.FinishedOperationDescription))
                {
                    using (new PerformanceMeterScope("RemoveStatements", "withBankOperations="+withBankOperations))
                    {
                        result.CheckAndVerify(CheckPermissionsToRemoveStatement());

                        ICollection<BankStatementDocument> statements;
                        ICollection<IIdentifier> unlinkedOperations;

                        using (PermissionScope permissionScope = SecurityManager.CreatePermissionScope(new CIdentifier(FBankTransferPermissions.Operations.RemoveOperationOrStatementRightGuid),
                            PermissionData.RDF_Permission_DocumentsDelete))
                        using (BankTransferActionScope actionScope = new BankTransferActionScope(RemoveStatementAction))
                        using (TransScope scope = new TransScope())
                        {
                            // Each step's subresult is also handed to the progress scope, so the
                            // progress display reflects that step's outcome.
                            progressFeedback.Begin(5, SperatoryRes.Operation_ReadRemovedStatement);
                            IResult subresult = GetStatements(statementsIds, out statements);
                            result.CheckAndVerify(subresult);
                            progressFeedback.End(subresult);

                            progressFeedback.Begin(10, SperatoryRes.Operation_RemoveOperationsFromStatements);
                            result.CheckAndVerify(UnlinkOperations(statements, out unlinkedOperations), out subresult);
                            progressFeedback.End(subresult);

                            //Usunięcie operacji bankowych
                            if (withBankOperations && unlinkedOperations.Count > 0)
                            {
                                progressFeedback.Begin(90, SperatoryRes.Operation_RemoveBankOperations);
                                subresult = FBankOperations.RemoveBankOperations(unlinkedOperations);
                                result.CheckAndVerify(subresult);
                                progressFeedback.End(subresult);
                            }
                            //Usunięcie wyciągów
                            progressFeedback.Begin(100, SperatoryRes.Operation_RemoveStatements);
                            // The statements are removed by the ids passed in, not by the ids that
                            // were successfully read.
                            subresult = FDocuments.RemoveDocuments(statementsIds);
                            result.CheckAndVerify(subresult, out subresult);
                            progressFeedback.End(subresult);

                            if (result.Success)
                            {
                                scope.Complete();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Unlike most methods here, it throws on a parameter or initialization error instead of
        /// returning a result. It returns true at the first document with a bank-operation link,
        /// and an empty sequence gives false.
        /// </summary>
        public static bool HasLinkedOperations(IEnumerable<IIdentifier> documentsId)
        {
            CResult result = SCTParamsValidator.Validate(
                "sprawdzenie czy istnieją linki do operacji",
                new CParamValidator(nameof(documentsId), documentsId)
            );
            result.Check(Initialize());
            if (result.Error)
                throw new Exception(result.ToString());


            foreach (var docId in documentsId)
                if (HasLinkedOperations(docId))
                    return true;

            return false;
        }

        /// <summary>
        /// A document that cannot be read is treated as having no links, so the method returns
        /// false without throwing.
        /// </summary>
        public static bool HasLinkedOperations(IIdentifier documentId)
        {
            CResult result = SCTParamsValidator.Validate(
                "sprawdzenie czy istnieją linki do operacji",
                new CParamValidator(nameof(documentId), documentId)
            );
            result.Check(Initialize());
            if (result.Error)
                throw new Exception(result.ToString());

            bool hasLinkedOperation = false;

            IDocument document;
            result.CheckAndVerify(FDocuments.GetDocument(documentId, out document));
            if (document != null)
            {
                foreach (var linkedDocument in document.LinkedDocuments)
                {
                    if (linkedDocument.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid)
                    {
                        hasLinkedOperation = true;
                        break;
                    }
                }
            }
            return hasLinkedOperation;
        }

        /// <summary>
        /// Collects the ids of all bank-operation links and removes those links from each
        /// statement. Links of other types stay in place.
        /// </summary>
        static IResult UnlinkOperations(IEnumerable<BankStatementDocument> statements, out ICollection<IIdentifier> unlinkedOperations)
        {
            CResult result = new CResult("UnlinkOperations");
            unlinkedOperations = new List<IIdentifier>();

            try
            {
                using (new PerformanceMeterScope("UnlinkOperations"))
                {
                    foreach (BankStatementDocument statement in statements)
                    {
                        // Iterates over a copy, because RemoveLinkedDocument changes the
                        // statement's own collection during the loop.
                        IList<ILinkedDocument> linkedDocument = new List<ILinkedDocument>(statement.LinkedDocuments);
                        if (linkedDocument.Count > 0)
                        {
                            foreach (ILinkedDocument query in linkedDocument)
                            {
                                //usuwamy tylko linki dotyczące operacji zarzuconych do wyciągu
                                if (BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid == query.LinkType.Id.GuidId)
                                {
                                    unlinkedOperations.Add(query.Id);
                                    statement.RemoveLinkedDocument(query);
                                }
                            }

                            // Saved whenever the statement had any links at all, even if none of
                            // them were bank-operation links.
                            result.CheckAndVerify(FDocuments.SaveDocument(statement));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// The same as the overload above, with the collected operation ids discarded.
        /// </summary>
        static IResult UnlinkOperations(IEnumerable<BankStatementDocument> statements)
        {
            return UnlinkOperations(statements, out _);
        }

        /// <summary>
        /// Links every bank operation that has a non-empty Id to the statement, skipping ids that
        /// are already linked, and then leaves only the operations without an Id in BankOperations.
        /// Example: three operations, two with ids of which one is already linked, and one without
        /// an id. This adds one link and leaves BankOperations with one item.
        /// </summary>
        static IResult LinkOperations(BankStatementDocument statementDocument)
        {
            CResult result = new CResult("LinkOperations");

            try
            {
                List<BankOperationDocument> notLinkedOperations = new List<BankOperationDocument>();//operacje bez identyfikatora w systemie
                List<Guid> linkedOperations = new List<Guid>();

                if (statementDocument.LinkedDocuments != null)
                {
                    foreach (var linkedDoc in statementDocument.LinkedDocuments)
                        if (BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid == linkedDoc.LinkType.Id.GuidId)
                            linkedOperations.Add(linkedDoc.Id.GuidId);
                }

                CIdentifier id;
                using (PrilaDex.Documents.DataSetDocuments.ElementsDataTable linkedTypes = new PrilaDex.Documents.DataSetDocuments.ElementsDataTable())
                {
                    // Reads the link-type element row so that the link identifier carries both the
                    // Guid and its integer element id. If no row is found, only the Guid is set.
                    result.Check(DALFExec.ExecuteCmd(
                        DALMaker.MakeReadRequest(linkedTypes,
                            new CCondition(linkedTypes.GuidColumn, BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid)
                        )
                    ));
                    id = new CIdentifier(BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid);
                    if (linkedTypes.Rows.Count > 0)
                        id.IntId = linkedTypes[0].ElementId;
                }

                foreach (BankOperationDocument operationDoc in statementDocument.BankOperations)
                {
                    if (operationDoc.Id != null && operationDoc.Id.GuidId != Guid.Empty)
                    {
                        if (!linkedOperations.Contains(operationDoc.Id.GuidId))
                        {
                            statementDocument.AddLinkedDocument(new LinkedDocument(operationDoc.Id, id));
                            // Adding the id here also prevents duplicate links when the same
                            // operation appears twice in the list.
                            linkedOperations.Add(operationDoc.Id.GuidId);
                        }
                    }
                    else
                    {
                        notLinkedOperations.Add(operationDoc);
                    }
                }

                // The list is replaced rather than edited, so the caller's operation list is no
                // longer referenced by the document.
                statementDocument.BankOperations = notLinkedOperations;
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }
    }
}
