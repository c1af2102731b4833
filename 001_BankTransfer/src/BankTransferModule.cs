/*
 * Entry points the ERP calls on the bank transfer module, each handing work to the module's
 * facades in a fixed sequence and merging their outcomes into one CResult. StaticConstruct
 * prepares the facades before a session opens. Install and Upgrade run each facade's install or
 * upgrade step, and Install registers the document types first. Initialize brings the facades up
 * and then registers permissions and automation with the documents system, and Deinitialize takes
 * the facades down in reverse order. Install, Upgrade and Initialize stop at the first failing
 * step, while Deinitialize runs every step.
 */
using System;
using PrilaDex.BankTransfer.Service.Automation;
using PrilaDex.Documents;
using PrilaDex.Documents.Services;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Moduł przelewów bankowych wywoływany przez system ERP: instalacja, aktualizacja, inicjalizacja i deinicjalizacja fasad.
    /// </summary>
    public static class BankTransferModule
    {
        /// <summary>
        /// Wywoływane przed otwarciem sesji: fasady podpinają się pod zdarzenia serwera.
        /// </summary>
        public static void StaticConstruct()
        {
            FBankTransferPermissions.StaticConstruct();
            FBankOperations.StaticConstruct();
            FBankStatement.StaticConstruct();
            // FBankAccounts is prepared by forcing its static constructor to run now rather than
            // at its first member access; the runtime runs a type initializer at most once, so a
            // later access does not repeat it.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(FBankAccounts).TypeHandle);
        }

        public static IResult Install(IModuleInstallParams installParams)
        {
            var result = new CResult("Instalacja modułu przelewów bankowych");
            // Each step's outcome is merged into result. When Check reports an error, the
            // remaining steps are skipped and the returned result carries that failure. Document
            // types come first, so every later step runs with them already registered.
            if (result.Check(InstallDocumentsTypes()).Error) return result;
            if (result.Check(FBankTransferPermissions.Install(installParams)).Error) return result;
            if (result.Check(FBankFormatPlugin.Initialize()).Error) return result;
            if (result.Check(FBankSystem.Install()).Error) return result;
            if (result.Check(FBankAccounts.Install()).Error) return result;
            if (result.Check(FBankTransfer.Install()).Error) return result;
            result.Check(FBankOperations.Install(installParams));
            return result;
        }

        /// <summary>
        /// Rejestracja typów dokumentów modułu (BankDocumentsHierarchy) z ich dostawcami dokumentów.
        /// </summary>
        private static IResult InstallDocumentsTypes()
        {
            var result = new CResult("Instalacja typów dokumentów przelewów bankowych");
            // Each of the five transfer variants gets its own BankTransferDocumentProvider, built
            // with that variant's Guid, so each provider is bound to its type.
            var types = new[]
            {
                Tuple.Create(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Guid, BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Name),
                Tuple.Create(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferUS.Guid, BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferUS.Name),
                Tuple.Create(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferZUS.Guid, BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferZUS.Name),
                Tuple.Create(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Guid, BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Name),
                Tuple.Create(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferSepa.Guid, BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferSepa.Name),
            };
            // Errors are collected but do not stop the loop. Every type, including the statement
            // and operation types below, is saved even after an earlier save failed, and Install
            // then checks the combined result.
            foreach (var type in types)
            {
                result.Check(FDocumentsTypes.SaveDocumentsType(new DocumentsType(type.Item1, type.Item2, new BankTransferDocumentProvider(type.Item1))));
            }
            result.Check(FDocumentsTypes.SaveDocumentsType(new DocumentsType(BankDocumentsHierarchy.Types.Bank.Statement.Guid,
                BankDocumentsHierarchy.Types.Bank.Statement.Name, new BankStatementDocumentProvider())));
            result.Check(FDocumentsTypes.SaveDocumentsType(new DocumentsType(BankDocumentsHierarchy.Types.Bank.Operation.Guid,
                BankDocumentsHierarchy.Types.Bank.Operation.Name, new DocumentProvider<BankOperationDocument>())));
            return result;
        }

        public static IResult Upgrade(IModuleUpgradeParams upgradeParams)
        {
            var result = new CResult("Aktualizacja modułu przelewów bankowych");
            // Upgrade has no document-type or format-plugin step. The remaining facades run in
            // Install's order and stop at the first error.
            if (result.Check(FBankTransferPermissions.Upgrade(upgradeParams)).Error) return result;
            if (result.Check(FBankSystem.Upgrade(upgradeParams)).Error) return result;
            if (result.Check(FBankAccounts.Upgrade(upgradeParams)).Error) return result;
            if (result.Check(FBankTransfer.Upgrade(upgradeParams)).Error) return result;
            result.Check(FBankOperations.Upgrade(upgradeParams));
            return result;
        }

        public static IResult Initialize()
        {
            var result = new CResult("Inicjalizacja modułu przelewów bankowych");
            if (result.Check(FBankTransferPermissions.Initialize()).Error) return result;
            if (result.Check(FBankFormatPlugin.Initialize()).Error) return result;
            if (result.Check(FBankSystem.Initialize()).Error) return result;
            if (result.Check(FBankAccounts.Initialize()).Error) return result;
            if (result.Check(FBankTransfer.Initialize()).Error) return result;
            if (result.Check(FBankOperations.Initialize()).Error) return result;
            if (result.Check(FBankStatement.Initialize()).Error) return result;
            // Registration with the documents system runs only after every facade has initialized,
            // with permissions registered before automation.
            if (result.Check(FBankTransferPermissions.RegisterInDocumentsSystem()).Error) return result;
            result.Check(AutomationRegistration.RegisterInDocumentsSystem());
            return result;
        }

        public static IResult Deinitialize()
        {
            var result = new CResult("Deinicjalizacja modułu przelewów bankowych");
            // The steps run in the reverse of Initialize's order and never return early, so each
            // facade still gets its teardown after another one fails.
            result.Check(FBankStatement.Deinitialize());
            result.Check(FBankOperations.Deinitialize());
            result.Check(FBankTransfer.Deinitialize());
            result.Check(FBankAccounts.Deinitialize());
            result.Check(FBankSystem.Deinitialize());
            result.Check(FBankFormatPlugin.Deinitialize());
            result.Check(FBankTransferPermissions.Deinitialize());
            return result;
        }
    }
}
