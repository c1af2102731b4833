using PrilaDex.BankTransfer.Service.Automation;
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
        }

        public static IResult Install(IModuleInstallParams installParams)
        {
            var result = new CResult("Instalacja modułu przelewów bankowych");
            if (result.Check(FBankTransferPermissions.Install(installParams)).Error) return result;
            if (result.Check(FBankFormatPlugin.Initialize()).Error) return result;
            if (result.Check(FBankSystem.Install()).Error) return result;
            if (result.Check(FBankAccounts.Install()).Error) return result;
            if (result.Check(FBankTransfer.Install()).Error) return result;
            result.Check(FBankOperations.Install(installParams));
            return result;
        }

        public static IResult Upgrade(IModuleUpgradeParams upgradeParams)
        {
            var result = new CResult("Aktualizacja modułu przelewów bankowych");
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
            if (result.Check(FBankTransferPermissions.RegisterInDocumentsSystem()).Error) return result;
            result.Check(AutomationRegistration.RegisterInDocumentsSystem());
            return result;
        }

        public static IResult Deinitialize()
        {
            var result = new CResult("Deinicjalizacja modułu przelewów bankowych");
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
