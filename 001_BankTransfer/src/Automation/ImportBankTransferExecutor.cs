/*
 * Imports one bank transfer, supplied as XML, in a background automation task. RegisterTask puts
 * the format provider, the XML and a log text into ImportBankTransferData and registers it under
 * the import task type and this executor's GlobalID. Later, _DoJob validates the XML through the
 * provider, builds the document and rejects duplicates. It then matches the principal's account
 * against the active electronic company accounts, checks currency for currency and SEPA transfers,
 * saves the transfer and writes a history entry. Failures inside the job are collected into one
 * result that is passed to HandleResult.
 */
namespace PrilaDex.BankTransfer.Service.Automation
{
    using PrilaDex.Automation;
    using PrilaDex.Automation.Service;
    using PrilaDex.Documents;
    using Symfonia.Common.Defs;
    using Symfonia.Common.Subjects.BankingInfos;
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Trasa importu przelewu bankowego
    /// </summary>
    public class ImportBankTransferExecutor : BankExecutorBase<ImportBankTransferData>
    {
        /// <summary>
        /// Returned by ID and passed with the task type's GlobalID at registration, which ties a
        /// registered import task to this executor.
        /// </summary>
        public static readonly Guid GlobalID = new Guid("{3F0A2FC6-ECE3-4565-8284-D6E53C0711AF}");

        /// <summary>
        /// Rejestracja zadania
        /// </summary>
        /// <param name="provider">Biblioteka dostawcy formatu</param>
        /// <param name="transferXml">Dokument przelewu w formacie XML</param>
        public static IResult RegisterTask(BankTransferDocumentProvider provider, XmlDocument transferXml, String logText)
        {
            // Any exception raised while building or registering the task is added to this result
            // instead of propagating, so callers see a failure only through the returned IResult.
            CResult res = new CResult("ImportBankTransferExecutor.RegisterTask");

            try
            {
                ImportBankTransferData data = new ImportBankTransferData();

                data.TransferXml = transferXml;
                data.Provider = provider;
                data.LogText = logText;

                res.Check(AutomationService.RegisterTask(ImportBankTransferTaskType.GlobalID, ImportBankTransferExecutor.GlobalID, data));
            }
            catch (Exception exception)
            {
                res.Add(exception);
            }

            return res;
        }

        public ImportBankTransferExecutor()
        {
            // Set in the constructor, so every instance has ParalelTaskExecuting false before any
            // job runs.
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
                return AutomationRes.ImportingBankTransfers;
            }
        }

        protected override ImportBankTransferData _DoJob(ImportBankTransferData data)
        {
            // Ścieżka z wynikiem, dajemy tu jakiś sensowny opis.
            CResult res = new CResult(AutomationRes.ImportingBankTransfers);
            ImportBankTransferData realData = data;

            // Null data is the only case that throws out of _DoJob; every later failure is caught
            // below and reported through HandleResult.
            if (realData == null)
                throw new Exception("Niepoprawne dane"); // Brak danych, to nawet nie mamy czego logować.

            Boolean isExisting = false;

            try
            {
                BankTransferDocumentProvider provider = realData.Provider;

                if (provider == null)
                    throw new Exception("Nie wskazano poprawnego providera dokumentów bankowych");

                // The raw XML is validated through the provider before the document is created
                // from that same XML.
                res.CheckAndVerify(provider.ValidateDocument(new XmlNodeReader(realData.TransferXml)));

                IDocument document = provider.CreateDocument(realData.TransferXml);

                // A transfer whose Id is already stored is rejected; the exception is caught below
                // and added to the result, so nothing is saved.
                Documents.Services.FDocuments.DocumentExists(document.Id, ref isExisting);

                if (isExisting == true)
                    throw new BankTransferException("Nie można zaimportować przelewu. Przelew o takim identyfikatorze już istnieje");

                IList<IBankAccount> electronicBankAccounts;

                res.CheckAndVerify(FBankAccounts.GetAllElectronicBankAccounts(out electronicBankAccounts));

                BankTransferDocument transferDocument = (BankTransferDocument)document;

                // This value and each account number go through the same RemoveIBANCountryCode
                // call, so both sides are compared in the same form. If this returns null, no
                // account can match and the job fails with the undefined-or-inactive message.
                String transferDocumentAccount = FBankingInfos.RemoveIBANCountryCode(transferDocument.Principal.Account);

                Boolean electronicBankAccountExists = false;

                foreach (var bankAccount in electronicBankAccounts)
                {
                    // Inactive accounts are skipped entirely; access is verified for each active
                    // account the loop reaches, even before its number is compared.
                    if (bankAccount.Active)
                    {
                        Boolean accessGranted;

                        CResult.Verify(FBankAccounts.VerifyAccessToBankAcount(bankAccount, out accessGranted));

                        if ((transferDocumentAccount != null) && (FBankingInfos.RemoveIBANCountryCode(bankAccount.AccountNo).Equals(transferDocumentAccount)))
                        {
                            if (!accessGranted)
                                throw new BankTransferException("Brak praw dostępu do rachunku firmowego '{0}' występującego na przelewie '{1}'",
                                    new Object[] { bankAccount.AccountName, document });

                            // Only currency and SEPA transfers get the currency check; for other
                            // types a matching accessible account is accepted without it.
                            if ((document.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Guid) ||
                                (document.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferSepa.Guid))
                                    switch (FBankingInfos.CheckCurrencySymbolsCompliance(transferDocument.Currency, bankAccount.Currency))
                                    {
                                        case CurrencySymbolPairComliance.No:

                                            throw new BankOperationException("Waluta {0} wystawcy przelewu nie jest zgodna z walutą {1} rachunku bankowego {2}",
                                                new Object[] { transferDocument.Currency, bankAccount.Currency, bankAccount.AccountNo });
                                        case CurrencySymbolPairComliance.NoCurrencyOfTransfer:

                                            throw new BankOperationException("Waluta wystawcy przelewu walutowego jest pusta");
                                        case CurrencySymbolPairComliance.NoCurrencyOfAccount:

                                            throw new BankOperationException("Waluta rachunku bankowego {0} nie została określona w ustawieniach",
                                                new Object[] { bankAccount.AccountNo });
                                        // Any other compliance value counts as matching
                                        // currencies, and the account is accepted.
                                        default:
                                            break;
                                    }


                            electronicBankAccountExists = true;
                            // The loop stops at the first active account whose number matches, so
                            // later accounts with the same number are not examined.
                            break;
                        }
                    }
                }

                if (electronicBankAccountExists == false)
                    throw new BankTransferException("Numer rachunku wystawcy jest niezdefiniowany lub jest nieaktywny");

                // The history entry is written only when saving succeeds. For LogText "Import" and
                // client id 7 its text reads "Import przy użyciu aplikacji klienckiej: 7".
                if ((electronicBankAccountExists == true) && (res.Check(FBankTransfer.SaveBankTransfer(document as BankTransferDocument)).Success))
                {
                    // The on-demand flag is set on the in-memory document after the save call has
                    // returned.
                    if (document is PrilaDex.OnDemand.IReadableOnDemand)
                        ((PrilaDex.OnDemand.IReadableOnDemand)document).IsOnDemand = true;

                    res.Check(Documents.FDocumentsHistory.LogOnDocumentOperation(document.Id,
                        string.Format("{0} przy użyciu aplikacji klienckiej: {1}",
                        realData.LogText,
                        FEnvironment.Commons.ClientId),
                        DocumentsSystem.DocumentsHierarchy.OperationTypes.ImportBankTransferData.Id));
                }
            }
            catch (Exception exception)
            {
                res.Add(exception);
            }

            // The result goes to HandleResult on success and failure alike, and the input data is
            // returned unchanged.
            this.HandleResult(res);

            return data;
        }

        private void Sender_SendingProgressChanged(Int32 value)
        {

        }
    }
}
