/*
 * Links saved bank operations to the contractors that own each operation's counterparty account.
 * Operations are grouped by account, and each account is looked up once through FContractors. The
 * contractor ids found are set on that account's tuples, and an operation that gained candidates
 * but still lacks a subject in its sign-dependent role gets them added. All changed operations are
 * then saved in one call, and an exception ends up in the returned result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.Contractors;
using PrilaDex.Documents;
using PrilaDex.Documents.Services;
using PrilaDex.DocumentsSystem;
using FBankHelper = PrilaDex.BankTransfer.BankHelper;

namespace PrilaDex.BankTransfer.Service
{
    public static partial class FBankOperations
    {
        /// <summary>
        /// Przypisuje zapisanym operacjom kontrahentów, do których należy rachunek kontrahenta operacji:
        /// jako zleceniodawcę dla wpływów, jako odbiorcę dla wypływów (gdy operacja nie ma jeszcze podmiotu w tej roli).
        /// </summary>
        private static IResult FindAndAddContractorSubject(List<BankOperationDocumentTuple> bankOperationDocumentTuples)
        {
            CResult res = new CResult("Przypisanie kontrahentów do operacji bankowych");
            try
            {
                // Only operations that already have an Id and a counterparty account take part.
                // The keys are accounts as returned by FBankHelper.RemovePrefixPL, so each key is
                // queried once however many operations share it.
                var tuplesByAccount = bankOperationDocumentTuples
                    .Where(t => !CIdentifier.IsNullOrEmpty(t.BankOperationDocument.Id) && !String.IsNullOrEmpty(t.BankOperationDocument.ContractorAccount))
                    .GroupBy(t => FBankHelper.RemovePrefixPL(t.BankOperationDocument.ContractorAccount))
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Rola podmiotu zależy od znaku kwoty każdej operacji, więc w słowniku rachunków jest pusta.
                var contractorAccountsKnown = new Dictionary<string, List<IDocumentSubject>>();
                foreach (string contractorAccount in tuplesByAccount.Keys)
                {
                    // The first lookup error returns at once, before any operation is changed or
                    // saved.
                    if (res.Check(FContractors.GetContractorsIdsByAccountNo(contractorAccount, out List<IIdentifier> contractorIds)).Error)
                    {
                        return res;
                    }
                    foreach (IIdentifier contractorId in contractorIds)
                    {
                        AddSubjectToDictionary(contractorAccountsKnown, contractorAccount, new DocumentSubjectContractor(contractorId, null));
                    }
                }

                // An account with no matching contractor never gets an entry here. Indexing
                // tuplesByAccount cannot miss, because every key came from it.
                foreach (var known in contractorAccountsKnown)
                {
                    SetDocumentSubjectContractorForBankOperationDocumentTuples(tuplesByAccount[known.Key], known.Value.Select(s => s.Id));
                }

                var changedOperations = new List<BankOperationDocument>();
                foreach (BankOperationDocumentTuple tuple in tuplesByAccount.Values.SelectMany(t => t))
                {
                    BankOperationDocument operation = tuple.BankOperationDocument;
                    // An operation that already has a subject in the role its sign calls for is
                    // left as it is, so an existing assignment is never replaced or joined by
                    // more.
                    if (tuple.DocumentSubjectContractorsList.Count > 0 && !GetPrincipalRecipentSubjectsBySign(operation).Any())
                    {
                        foreach (IDocumentSubject subject in tuple.DocumentSubjectContractorsList)
                        {
                            operation.AddSubject(subject);
                        }
                        changedOperations.Add(operation);
                    }
                }
                // No save happens when nothing changed.
                if (changedOperations.Count > 0)
                {
                    res.Check(FDocuments.SaveDocuments(changedOperations));
                }
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }
            return res;
        }
    }
}
