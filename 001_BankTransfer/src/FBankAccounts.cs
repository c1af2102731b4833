using Newtonsoft.Json;
using PrilaDex.Automation.Defs.PDFSigning;
using PrilaDex.Common.Business.Modules.AccesToBankingData;
using PrilaDex.Common.Interfaces.DocumentsSystem;
using PrilaDex.Defs;
using PrilaDex.DocumentsSystem.Services;
using PrilaDex.DocumentsSystem.Services.DictDocumentMetadataService;
using PrilaDex.DocumentsSystem.Services.DocDocumentMetadataService;
using PrilaDex.Tools;
using Symfonia.Common.Application;
using Symfonia.Common.Applications;
using Symfonia.Common.Clasifications;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.Defs.CommunicationInterfaces;
using Symfonia.Common.Definitions;
using Symfonia.Common.Dictionaries;
using Symfonia.Common.digitalSignature;
using Symfonia.Common.Essets;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Subjects;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Subjects.Company;
using Symfonia.Common.Users;
using Symfonia.Common.Utils.XML;
using Lorvomex.PL.Common.Features;
using FormatConverter.Infrastructure;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Rachunki bankowe
    /// </summary>
    public class FBankAccounts
    {
        /// <summary>
        /// Per-session state of this module: both account caches, the initialization flags and the
        /// migration marker.
        /// </summary>
        private class CSessionData
        {
            /// <summary>
            /// Moduł zainicjowany
            /// </summary>
            public BoolLock Initialized = new BoolLock(false);

            /// <summary>
            /// Trwa inicjalizacja
            /// </summary>
            public bool Initializing;
            /// <summary>
            /// Cache na dane rachunków bankowych (Lista pobrana z danych firmy)
            /// </summary>
            public Dictionary<string, IBankAccount> BankAccountsFromCompanyCache = new Dictionary<string, IBankAccount>();
            /// <summary>
            /// Czas przeładowania cache'a listy rachunków bankowych pobranych z danych firmy
            /// </summary>
            public DateTime BankAccountsFromCompanyCacheFillTime = SCTDateTime.Now;
            /// <summary>
            /// Domyślny rachunek banowy (Rachunek pobrany z danych firmy)
            /// </summary>
            public IBankAccount DefaultBankAccount;
            /// <summary>
            /// Cache na dane rachunków bankowych (Cache pobrany bezpośrednio ze słownika rachunków bankowych)
            /// </summary>
            public IList<IAccount> BankAccountsFromDictCache = new List<IAccount>();
            /// <summary>
            /// Czas przeładowania cache'a słownika rachunków bankowych
            /// </summary>
            public DateTime BankAccountsFromDictFillTime = SCTDateTime.Now;
            /// <summary>
            /// Odznaczenie ze jest wykonywana wewnętrzna operacja migracji
            /// </summary>
            public bool InternalUpgrade;

            public void ClearBankAccountsCache()
            {
                BankAccountsFromCompanyCache.Clear();
                DefaultBankAccount = null;

                BankAccountsFromDictCache.Clear();
            }
        }
        /// <summary>
        /// Created on first access and stored in the current session under the class name. Later
        /// reads in the same session return the same object.
        /// </summary>
        private static CSessionData SessionData
        {
            get
            {
                string sessionKey = typeof(FBankAccounts).Name;
                CSessionData sessionData = FCommonServer.CurrentSession.GetData<CSessionData>(sessionKey);
                if(sessionData == null)
                {
                    sessionData = new CSessionData();
                    FCommonServer.CurrentSession[sessionKey] = sessionData;
                }
                return sessionData;
            }
        }

        private static readonly Guid RelationTypeGuidAccountBankSystemElement = new Guid("{C25B1C71-DD16-49a8-AF1D-F71E667B20DA}"); // Guid dla typu relacji BankAccountBankSystem

        private static readonly Type[] DefaultBankTransferDocumentTypes = { typeof(BankTransferPlainDocument), typeof(BankTransferUsDocument), typeof(BankTransferZusDocument) };

        static FBankAccounts()
        {
            // The static constructor runs once per application domain. Login handling is attached
            // each time a session opens.
            FCommonServer.SessionOpened += FCommonServer_SessionOpened;
        }

        private static void FCommonServer_SessionOpened(object sender, SessionArgs e)
        {
            FLoginService.UserLoggedOn += FLoginService_UserLoggedOn;
        }

        private static readonly string Upgrade1910ConfigParamName = "{2B752B2D-B24A-4B97-ABC5-9255A1B86FA7}";
        private static IResult FLoginService_UserLoggedOn(object sender, EventArgs e)
        {
            var result = new CResult(nameof(FLoginService_UserLoggedOn));
            try
            {
                // Only these two client ids and only sessions with UI handle the post-upgrade
                // flag. Other sessions leave the flag entry in place.
                if (FEnvironment.Commons.ClientId == "RDF" ||
                    FEnvironment.Commons.ClientId == "EDS")
                {
                    if (!FCommonServer.CurrentSession.UiAllowed)
                    {
                        return result;
                    }

                    FConfig.EntityExists(Upgrade1910ConfigParamName, ConfigEntryScope.SessionAndMemory, out var res);
                    if (res)
                    {
                        // The flag entry set by _Upgrade1910 is undefined before the message is
                        // shown, and the config is saved afterwards, so the message appears at one
                        // login only.
                        FConfig.UnDefineEntity(ConfigEntryScope.SessionAndMemory, Upgrade1910ConfigParamName);

                        var t = new Task(() =>
                        {
                            // The message runs on a background task after a 1 s delay, so the
                            // login handler returns without waiting for the user's OK.
                            System.Threading.Thread.Sleep(1000);
                            Messenger.ShowMessage(MessengerButtons.OK, MessengerIcon.Information, Resource.ParibasAfterUpgradeInfo);
                        });
                        t.Start();

                        DALFInitialization.SaveDatabaseConfig();
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        /// <summary>
        /// Inicjalizuje moduł FBankAccounts.
        /// </summary>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult Initialize()
        {
            var result = new CResult(ServicesRes.Initialize_FBankAccount);

            // Monitor locks are re-entrant on the same thread, so Initializing is what stops a
            // nested call (for example from an event raised during setup) from running the setup
            // twice. Such a call returns an empty result at once.
            lock (SessionData.Initialized)
            {
                if (SessionData.Initialized) return result;

                if (SessionData.Initializing) return result;

                try
                {
                    SessionData.Initializing = true;
                    // The caches are cleared so the first reads after initialization load from the
                    // database.
                    SessionData.ClearBankAccountsCache();

                    Guid verificationRegistrationGuid = new Guid("{44425406-3976-402A-8C14-EC6006B18C81}");
                    // Registration is checked first, so Initialize called again after Deinitialize
                    // does not register the verifier twice. Deinitialize never unregisters it.
                    if (!VerificationManager.IsVerificationRegistered(verificationRegistrationGuid))
                    {
                        VerificationManager.RegisterVerifier(verificationRegistrationGuid, VerificationManager_VerifyAccessToBankAccount);
                    }

                    // PermissionsChanged is only used outside EdsDefinitions. Deinitialize uses
                    // the same condition, so subscribe and unsubscribe stay paired.
                    if (FConfig.ConfigurationProductLine != EConfigurationProductLine.EdsDefinitions)
                    {
                        FPermissions.PermissionsChanged += FPermissions_PermissionsChanged;
                    }

                    FElements.ElementChanging += FElements_ElementChanging;

                    // Set last, so that if any step above throws, the module stays uninitialized
                    // and the next call repeats the setup.
                    SessionData.Initialized.State = true;
                }
                catch (Exception ex)
                {
                    result.Add(ex);
                }
                finally
                {
                    SessionData.Initializing = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Deinicjalizuje moduł FBankAccounts.
        /// </summary>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult Deinitialize()
        {
            // Validate with no validators only creates an empty result with this title.
            var result = SCTParamsValidator.Validate(ServicesRes.Initialize_FBankAccount);

            lock (SessionData.Initialized)
            {
                if (!SessionData.Initialized) return result;

                if (SessionData.Initializing) return result;

                try
                {
                    SessionData.Initializing = true;

                    if (FConfig.ConfigurationProductLine != EConfigurationProductLine.EdsDefinitions)
                    {
                        FPermissions.PermissionsChanged -= FPermissions_PermissionsChanged;
                    }

                    FElements.ElementChanging -= FElements_ElementChanging;

                    SessionData.ClearBankAccountsCache();

                    SessionData.Initialized.State = false;
                }
                catch (Exception ex)
                {
                    result.Add(ex);
                }
                finally
                {
                    SessionData.Initializing = false;
                }
            }
            return result;
        }

        private static void FElements_ElementChanging(object sender, CancelElementChangingEventArgs args)
        {
            // Test-only checks and changes of type None are never cancelled.
            if (args.TestOnly || (args.ChangeType == DataChangeType.None)) return;

            if (args.Element == null) return; // Jest to dopustimie. Jeżeli element jest null to zostanie wymagalność dodatkowo wykryta.

            if (args.Element.ElementKind == null) return; // Jest to dopustimie. Jeżeli rodzaj elementu jest null to zostanie wymagalność dodatkowo wykryta.

            Guid elementKindGuid = args.Element.ElementKind.GuidId;
            // The element kind may arrive with an empty Guid. It is then resolved through
            // FElementKind so the dictionary check below still works.
            if (elementKindGuid == Guid.Empty)
            {
                IElementKind testEk;
                var result1 = FElementKind.GetElementKind(args.Element.ElementKind, out testEk);
                SCTUtility.Verify(result1);
                if (testEk != null)
                {
                    elementKindGuid = testEk.Id.GuidId;
                }
            }

            // Only elements of the bank accounts dictionary are checked from here on.
            if (elementKindGuid != FCompanyBankAccounts.DictGuid) return;

            // W tym miejscu mamy element typu słownikowego FCompanyBankAccounts
            switch (args.ChangeType)
            {
                case DataChangeType.Delete:
                    {
                        IRelationType erRelationType;
                        SCTUtility.Verify(FRelations.GetTypeRelationByGuid(RelationTypeGuidAccountBankSystemElement, out erRelationType));
                        // Without the relation type no account can be linked to a bank system, so
                        // deletion is allowed.
                        if (erRelationType == null) return; // Nie odnaleziono typu relacji informacyjznego

                        // Weryfikacja czy istnieje istnieje relacja ze słownikiem FBankSystem
                        List<IElementRelations> elementRelations;
                        SCTUtility.Verify(FRelations.GetRelation(args.Element.Id, erRelationType.Id, out elementRelations));

                        // Any account-to-bank-system relation blocks deletion here.
                        // RemoveBankAccount deletes those relations first, so its own removal
                        // passes this check.
                        if ((elementRelations != null) && (elementRelations.Count > 0))
                        {
                            args.CancelEvent("Nie można usunąć elementu gdyż jest on powiązany z systemem bankowym. Usunięcie jest możliwe tylko na kontrolce rachunków bankowych.");
                            return;
                        }
                    }
                    break;
                case DataChangeType.Update:
                    {
                        // Skipped during this module's own database upgrade, and when no ambient
                        // TransScope exists. Only transactional updates are checked.
                        if ((DatabaseUpgradingScope.Upgrading && SessionData.InternalUpgrade) || TransScope.Current == null)
                            return;
                        var vatAccountExAttr = args.Element.ExtendedAttributes.FirstOrDefault(a => a.Name.Equals(FCompanyBankAccounts.VatAccount));
                        var currentVerValue = vatAccountExAttr != null ? vatAccountExAttr.Value : null;
                        // Without a VAT attribute value on the incoming element, the update is
                        // allowed.
                        if (currentVerValue == null)
                            return;

                        // Reads the VAT attribute value currently stored in the database for the
                        // same element Guid. Only the first row is used.
                        var dataSetStruct = new DataSetStruct();
                        List<IResultColumn> resCols = CDALRequest.GetResCols(dataSetStruct.ElementExAttributes.StringValueColumn);
                        var reqConditions = new ICondition[] { new CCondition(dataSetStruct.ElementExAttributes.NameColumn, FCompanyBankAccounts.VatAccount), new CCondition(dataSetStruct.Elements.GuidColumn, args.Element.Id.GuidId) };
                        string exAttrValue = string.Empty;
                        var result = DALFExec.ExecuteCmd(new CDALRequest((System.Data.DataTable)dataSetStruct.ElementExAttributes, (System.Data.DataSet)dataSetStruct, resCols,
                                   new IJoinCriteria[] { new CJoinCriteria(dataSetStruct.ElementExAttributes.ElementIdColumn, dataSetStruct.Elements.ElementIdColumn, SSJoinType.Left) },
                                   reqConditions));
                        SCTUtility.Verify(result);
                        using (var reader = result.DataReader)
                        {
                            while (reader.Read())
                            {
                                exAttrValue = reader.GetString(0);
                                break;
                            }
                        }

                        // Nothing stored yet, or the same value ignoring case, means the VAT flag
                        // is not being changed.
                        if (string.IsNullOrEmpty(exAttrValue))
                            return;

                        if (string.Compare(exAttrValue, currentVerValue.ToString(), true) == 0)
                            return;

                        // The flag may change only while no bank operation document, bank
                        // statement or bank transfer document refers to the account.
                        if (IsAccountUsed(args.Element.Id.GuidId))
                        {
                            args.CancelEvent("Nie można zmienić wartości 'Rachunek VAT', rachunek jest powiązany z dokumentami bankowymi.");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// True when the classification holds at least one record whose given dimension equals
        /// dimValue.
        /// </summary>
        private static bool AnyDocumentExists(Guid clasificationGuid, Guid dimensionGuid, object dimValue)
        {
            Dictionary<IIdentifier, object> dimensions = new Dictionary<IIdentifier, object>();
            dimensions.Add(new CIdentifier(dimensionGuid), dimValue);
            List<IIdentifier> recordsIds = new List<IIdentifier>();
            SCTUtility.Verify(FClasifications.GetRecordsByAttributes(new CIdentifier(clasificationGuid), dimensions, out recordsIds));

            return recordsIds.Count > 0;
        }

        private static bool IsAccountUsed(Guid accoutElementGuid)
        {
            // The classifications are checked in this order, and the check stops at the first one
            // with a match.
            if (AnyDocumentExists(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid, accoutElementGuid))
                return true;

            if (AnyDocumentExists(BankDocumentsHierarchy.Clasifications.BankStatement.Guid, BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid, accoutElementGuid))
                return true;

            if (AnyDocumentExists(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid, accoutElementGuid))
                return true;

            return false;
        }

        private static IResult FPermissions_PermissionsChanged(object sender, PermissionsChangedEventArgs args)
        {
            var result = new CResult(nameof(FPermissions_PermissionsChanged));

            // Operacja została wywołana z modułu EDS Definitions.
            // Moduł EDS Definitions nie używa wymagalności do obsługi przyznawania użytkownikom dostępu.
            // Dlatego poniższy kod ma sens tylko w module EDS Automation.

            if (FConfig.ConfigurationProductLine == EConfigurationProductLine.EdsDefinitions) return result;

            if ((args == null) || (args.UsersChangedPermissionsDictionary == null)) return result;

            IOperation addOperation = null;
            // Pobranie obiektu do oberacji dodawania danych względem słownika "Rachunki bankowe"
            if (result.Check(FEKOperations.GetOperation(new CIdentifier(FBankTransferPermissions.Operations.EditBankAccountsRightGuid), out addOperation)).Error || (addOperation == null))
                return result;

            IDict bankAccountsDict = null;
            // Pobranie obiektu słownika "Rachunki bankowe"
            if (result.Check(FCompanyBankAccounts.GetDict(out bankAccountsDict)).Error || (bankAccountsDict == null))
                return result;

            // Odfiltrowanie użytkowników dla których przyznano wprost operację 'Dodawanie danych' względem słownika "Rachunki bankowe"
            DSEffPermissions.EffPermDataTable effPermDataTable = new DSEffPermissions.EffPermDataTable();
            List<IIdentifier> usersFiltered = new List<IIdentifier>();
            // Keys are int user ids, and each value holds that user's changed permission rows.
            foreach (int userId in args.UsersChangedPermissionsDictionary.Keys)
            {
                if (args.UsersChangedPermissionsDictionary[userId] == null) continue;

                DataTable dtAdded = args.UsersChangedPermissionsDictionary[userId].GetChanges(DataRowState.Added); // Wyodrębnienie przyznanych (Dodanych) uprawnień użytkownika
                if (dtAdded == null) continue;

                // Keeps only newly added rows for the edit-bank-accounts operation that have no
                // RoleId, which are rights given to the user directly. Rights that come through a
                // role are skipped here.
                DataRow[] addedRows = dtAdded.Select(string.Format("{0} = {1} and {2} Is NULL", effPermDataTable.OperIdColumn.ColumnName, addOperation.Id.IntId, effPermDataTable.RoleIdColumn.ColumnName)); // Odfiltrowanie pozycji z listy przyznanych uprawnień tylko dla operacji 'Dodawanie danych'
                if ((addedRows == null) || (addedRows.Length == 0)) continue; // Użytkownik nie ma przyznanego uprawnienie do operacji 'Dodawanie danych' monitorowanym słowniku

                // The identifier carries only the int id, with Guid.Empty for the Guid part.
                usersFiltered.Add(new CIdentifier(userId, Guid.Empty));
            }

            if (usersFiltered.Count > 0)
            {
                // Nadanie uprawnień użytkowników korzystajacych z modułu "Elektoniczne przekazy bankowe" do korzystania ze słownika 'Rachunki bankowe'
                // Warunkiem nadania uprawnienia do odczytu słownika jest uprawnie do dodawania elementów słowników
                result.Check(FDicts.GrantAccesesToDicts(new List<IDict>(new IDict[] { bankAccountsDict }),
                                                                   usersFiltered,
                                                                   new List<IIdentifier>(new IIdentifier[] { FDicts.Operations.AddElements.Id, FDicts.Operations.EditElements.Id, FDicts.Operations.DeleteElements.Id })));
            }

            return result;
        }

        /// <summary>
        /// Used by VerificationManager. An unknown account number gives access false with a
        /// successful result, and so does an inactive account.
        /// </summary>
        private static IResult VerificationManager_VerifyAccessToBankAccount(string bankAccount, out bool access)
        {
            return VerifyAccessToBankAcount(bankAccount, true, true, out access);
        }

        /// <summary>
        /// Instalacja modułu FBankAccounts.
        /// </summary>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult Install()
        {
            var result = new CResult(ServicesRes.Install_FBankAccount);

            IRelationType rType;
            result.Check(FRelations.GetTypeRelationByGuid(RelationTypeGuidAccountBankSystemElement, out rType));
            // Runs only when the lookup succeeded but found nothing. The not-found warning is
            // expected then and is removed so it does not mark the result. Running Install again
            // finds the type and changes nothing.
            if (result && (rType == null))
            {
                result.RemoveWarning(result.GetWarnings(true, typeof(RelationTypeNotFoundWarning)));
                rType = new CRelationType("BankAccountBankSystem", "Relacje pomiędzy rachunkiem a systemem bankowym", new CIdentifier(RelationTypeGuidAccountBankSystemElement));
                result.Check(FRelations.Save(rType));
            }

            return result;
        }

        /// <summary>
        /// Uaktualnienie modułu FBankAccounts.
        /// </summary>
        /// <param name="upgradeParams">Parametry wywołania uaktualnienia.</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult Upgrade(IModuleUpgradeParams upgradeParams)
        {
            var result = new CResult("Upgrade");
            try
            {
                // Each versioned step runs only when this upgrade crosses that version. Several
                // steps can run in one upgrade, in ascending order.
                if (upgradeParams.UpgradingModuleToVersion(new Version(13, 12)))
                {
                    Dictionary<int, int> accountsIdDictionary = new Dictionary<int, int>();
                    Dictionary<Guid, Guid> accountsGuidDictionary = new Dictionary<Guid, Guid>();

                    DSSubjects.AccountsDataTable accountsDT = new DSSubjects.AccountsDataTable();
                    DSSubjects.ElementsDataTable eDT = new DSSubjects.ElementsDataTable();
                    DSSubjects.ElementsDataTable eaDT = new DSSubjects.ElementsDataTable();
                    List<IResultColumn> resCols = CDALRequest.GetResCols(new object[] { eDT.ElementIdColumn, eDT.GuidColumn, eaDT.ElementIdColumn, eaDT.GuidColumn });
                    // Pairs each company-data account, by MainElementGuid, with its dictionary
                    // element, by ElementId, giving the old and new id and Guid of the same
                    // account.
                    IDALResult execResult = DALFExec.ExecuteCmd(new CDALRequest((System.Data.DataTable)accountsDT, new DSSubjects(), resCols,
                                                        new IJoinCriteria[] {   new CJoinCriteria(accountsDT.MainElementGuidColumn, eDT.GuidColumn, SSJoinType.Left),       // AccountID - Dane firmy
                                                                                    new CJoinCriteria(accountsDT.ElementIdColumn, eaDT.ElementIdColumn, SSJoinType.Left)}));  // Id_Elementu - Typ słownika
                    result.CheckAndVerify(execResult);

                    using (DALDataReader dataReader = execResult.DataReader)
                    {
                        while (dataReader.Read())
                        {
                            int oldAccountId = dataReader.GetInt32(0);          // Id - Dane firmy
                            Guid oldAccounGuid = dataReader.GetGuid(1);         // Guid - Dane firmy
                            int newAccountId = dataReader.GetInt32(2);          // Id - Typ słownika
                            Guid newAccountGuid = dataReader.GetGuid(3);        // Guid - Typ słownika

                            // Add throws on a repeated key. The exception is caught at the end and
                            // stops the remaining steps.
                            accountsIdDictionary.Add(oldAccountId, newAccountId);
                            accountsGuidDictionary.Add(oldAccounGuid, newAccountGuid);
                        }
                    }

                    IRelationType rType;
                    result.CheckAndVerify(FRelations.GetTypeRelationByGuid(RelationTypeGuidAccountBankSystemElement, out rType));
                    if (rType == null)
                    {
                        result.Add(new BankAccountsException("Nie znaleziono typu relacji pomiędzy rachunkiem a systemem bankowym"));
                        // Returning here also skips the 19.10 and 20.0 steps below.
                        return result;
                    }

                    DataSetStruct.ElementRelationsDataTable erDT = new DataSetStruct.ElementRelationsDataTable();
                    foreach (Guid oldGuid in accountsGuidDictionary.Keys)
                    {
                        // Relations that still hold the old company-data Guid in ElementGuid1 are
                        // moved to the dictionary element Guid. The loop stops at the first failed
                        // update, and updates already made are not undone here.
                        CDALUpdateRequest updReq = new CDALUpdateRequest(erDT,
                                                                              new IUpdateItem[] { new CUpdateColumn(erDT.ElementGuid1Column, accountsGuidDictionary[oldGuid]) },         // Ustawienie nowej wartości Id słownika
                                                                              new ICondition[] { new CCondition(erDT.ElementGuid1Column, oldGuid) });                                   // Filtrowanie do pozycji ze ststyego Id - Dane firmy

                        if (result.Check(DALFExec.ExecuteCmd(updReq)).Error)
                            break;
                    }

                    if (FConfig.ConfigurationProductLine != EConfigurationProductLine.EdsDefinitions)
                    {
                        // Nadanie uprawnieia użytkowników korzystajacych z modułu "Zarządzanie płatnościami elektronicznymi" do korzystania ze słownika rachunków bankowych
                        IDict bankAccountsDict = null;
                        // Pobranie obiektu słownika "Rachunki bankowe"
                        if (result.Check(FCompanyBankAccounts.GetDict(out bankAccountsDict)).Error || (bankAccountsDict == null))
                            return result;

                        List<IDict> dictsToGrantAccess = new List<IDict>(new IDict[] { bankAccountsDict });
                        // A missing currencies dictionary is reported, but access to the bank
                        // accounts dictionary is still granted.
                        IDict currenciesDict = FBankingInfos.CurrenciesDict;
                        if (currenciesDict == null)
                        {
                            result.Add(new BankingInfosException("Słownik '{0}' nie został zainicjalizowany. Prawa do słownika nie będą nadane.", FBankingInfos.CurrenciesName));
                        }
                        else
                        {
                            dictsToGrantAccess.Add(currenciesDict);
                        }

                        List<IIdentifier> usersWhoHaveAccess = new List<IIdentifier>();
                        // Every user holding the edit-bank-accounts operation gets add, edit and
                        // delete rights on the listed dictionaries.
                        result.Check(FPermissions.GetUsersWithAccess(new CIdentifier(FBankTransferPermissions.Operations.EditBankAccountsRightGuid), false, out usersWhoHaveAccess));
                        if (usersWhoHaveAccess != null && usersWhoHaveAccess.Count > 0)
                        {
                            // Nadanie uprawnień użytkowników korzystajacych z modułu "Zarządzanie płatnościami elektronicznymi" do korzystania ze słownika 'Rachunki bankowe'
                            // Warunkiem nadania uprawnienia do odczytu słownika jest uprawnie do dodawania elementów słowników
                            result.Check(FDicts.GrantAccesesToDicts(dictsToGrantAccess,
                                                                               usersWhoHaveAccess,
                                                                               new List<IIdentifier>(new IIdentifier[] { FDicts.Operations.AddElements.Id,
                                                                                                                              FDicts.Operations.EditElements.Id,
                                                                                                                              FDicts.Operations.DeleteElements.Id})));
                        }
                    }
                }

                if (upgradeParams.UpgradingModuleToVersion(new Version(19, 10)))
                    result.Check(_Upgrade1910());

                if (upgradeParams.UpgradingModuleToVersion(new Version(20, 0)))
                    result.Check(_Upgrade2020());
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        private static IResult _Upgrade1910()
        {
            var result = new CResult("FBankAccounts._Upgrade1910");
            try
            {
                if (result.Check(FBankSystem.GetAllBankSystems(out var allBankSystems)).Error)
                {
                    return result;
                }

                var statement_transfer_pair = new Tuple<Guid, Guid>(new Guid("510877b8-6d03-4cdd-8634-4b9582b74a28"), new Guid("b230ca89-c04f-4418-bc1b-ba1b4217cda6"));
                // The target is the first system using exactly this statement and transfer format
                // pair. Without it the step does nothing.
                var pl_bank_system = allBankSystems.Where(bs => bs.StatementInFormatId.GuidId == statement_transfer_pair.Item1 && bs.TransferOutFormatId.GuidId == statement_transfer_pair.Item2).FirstOrDefault();
                if (pl_bank_system == null)
                {
                    return result;
                }

                if (result.Check(GetAllBankAccountsFromDict(out var bankAccounts)).Error)
                {
                    return result;
                }

                var removedBankSystems = new List<Guid>();

                // Only accounts whose bank name, looked up from the account number, contains the
                // name filter are moved. Accounts already on the target, or with no bank system,
                // are left alone.
                foreach (var ba in bankAccounts)
                {
                    string bankNameFromAccNo = string.Empty;
                    if (result.Check(FBankingInfos.GetBankNameFromAccountNo(ba.AccountNo, out bankNameFromAccNo)).Error)
                    {
                        continue;
                    }

                    if (bankNameFromAccNo == null || !bankNameFromAccNo.Contains("BGŻ BNP Paribas")) // Dotyczy tylko rachunków BGŻ
                    {
                        continue;
                    }

                    var ic = pl_bank_system;
                    if (ba.BankSystemGuid == ic.Id.GuidId)
                    {
                        continue;
                    }

                    var cbSystem = ba.BankSystem;
                    if (cbSystem == null || ba.BankSystemGuid == Guid.Empty)
                    {
                        continue;
                    }

                    // The old system id is remembered so the system can be removed once no account
                    // points at it.
                    removedBankSystems.Add(cbSystem.Id.GuidId);
                    ba.BankSystem = ic;
                    if (result.Check(SaveBankAccount(ba)).Error)
                    {
                        // A failed save stops the step: no system is removed and the login flag is
                        // not set.
                        return result;
                    }
                }

                foreach (var removedBankSystemId in removedBankSystems)
                {
                    // Checks the in-memory account list, so a system still used by another account
                    // stays.
                    if (!bankAccounts.Any(a => a.BankSystemGuid == removedBankSystemId))
                    {
                        result.Check(FBankSystem.RemoveBankSystem(new CIdentifier(removedBankSystemId)));
                    }
                }

                if (removedBankSystems.Any())
                {
                    // The flag is kept in session and memory scope. FLoginService_UserLoggedOn
                    // reads it to show the post-upgrade message once.
                    result.Check(FConfig.EntityExists(Upgrade1910ConfigParamName, ConfigEntryScope.SessionAndMemory, out var exists));
                    if (!exists)
                    {
                        result.Check(FConfig.DefineEntity(Upgrade1910ConfigParamName, 1, ConfigEntryScope.SessionAndMemory));
                    }

                    result.Check(FConfig.SetEntityValue(Upgrade1910ConfigParamName, 1, ConfigEntryScope.SessionAndMemory));
                    result.Check(FConfig.SaveConfig(ConfigEntryScope.SessionAndMemory));
                }

                if (result.Check(FBankSystem.GetAllBankSystems(out var afterUpgradeBankSystems)).Success)
                {
                    if (bankAccounts == null)
                    {
                        bankAccounts = new List<IBankAccount>();
                    }

                    // This is a left outer join of systems to accounts: GroupJoin plus
                    // DefaultIfEmpty gives a null account for a system that has none. Systems are
                    // removed when their lower-cased name contains the filter text, no listed
                    // account uses them, and they do not use exactly the target format pair.
                    var systemsWithoutAccounts = afterUpgradeBankSystems.GroupJoin(bankAccounts, (sys) => sys.Id.GuidId, (account) => account.BankSystemGuid, (sys, gj) => new { sys, gj })
                                                             .SelectMany(a => a.gj.DefaultIfEmpty(), (a, subaccount) => new { a, subaccount })
                                                             .Where(a => a.a.sys.Name.ToLower().Contains("paribas"))
                                                             .Select(a => new Tuple<IBankSystem, IBankAccount>(a.a.sys, a.subaccount))
                                                             .Where(p => p.Item2 == null && (p.Item1.StatementInFormatId.GuidId != statement_transfer_pair.Item1 || p.Item1.TransferOutFormatId.GuidId != statement_transfer_pair.Item2)); // Wszystkie systemy bankowe na których nie ma rachunków bankowych

                    foreach (var systemToRemove in systemsWithoutAccounts)
                    {
                        result.Check(FBankSystem.RemoveBankSystem(systemToRemove.Item1.Id));
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        private static IResult _Upgrade2020()
        {
            var result = new CResult("FBankAccounts._Upgrade2020");
            try
            {
                // This flag makes FElements_ElementChanging skip its VAT check for the account
                // saves below while the database upgrade runs. It is cleared in finally, even
                // after an exception.
                SessionData.InternalUpgrade = true;

                // Accepts either a 26-character NRB whose first two characters equal the check
                // digits computed for "PL" with the rest, or a 28-character IBAN starting with
                // "PL", from which the country code is dropped. Characters 2 to 4 of the NRB are
                // then compared with the listed prefixes. For "PL" + "12" + "345…" the NRB is
                // "12345…" and "345" is looked up. Any other length or shape gives false.
                bool IsmBankAccount(string accountNo)
                {
                    string[] bId = { "114", "151", "163", "215" };

                    string nrb = string.Empty;
                    if (accountNo?.Length == 26 && accountNo.StartsWith(FBankingInfos.CalculateIBANControlDigitsString("PL", accountNo.Substring(2))))
                    {
                        nrb = accountNo;
                    }
                    else if (accountNo?.Length == 28 && accountNo.StartsWith("PL"))
                    {
                        nrb = accountNo.Substring(2);
                    }

                    return !string.IsNullOrEmpty(nrb) && bId.Contains(nrb.Substring(2, 3));
                }

                if (result.Check(FBankSystem.GetAllBankSystems(out var allBankSystems)).Error)
                {
                    return result;
                }

                var mBankStatementInFormatId_New = new Guid("{DA6E26F7-C5E7-45C0-A4EA-5AE7F67C1739}");
                var mBankTransferOutFormatId_New = new Guid("{0C259DB3-CA03-4755-A977-1BD0186946C8}");
                var mBankSystems = allBankSystems.Where(bs => bs.StatementInFormatId != null && bs.StatementInFormatId.GuidId == mBankStatementInFormatId_New && bs.TransferOutFormatId != null && bs.TransferOutFormatId.GuidId == mBankTransferOutFormatId_New)
                    .ToList();

                var mBankBankSystem_NewName = "mBank SA (Beta)";

                // All systems with the target statement and transfer pair are collected. The kept
                // one is the system already carrying the target name, or else the first one found.
                if (mBankSystems.Count >= 1)
                {
                    var mBankBankSystem_New = mBankSystems.Where(bs => bs.Name.Equals(mBankBankSystem_NewName)).FirstOrDefault() ?? mBankSystems[0];

                    if (mBankBankSystem_New.Name != mBankBankSystem_NewName)
                    {
                        mBankBankSystem_New.Name = mBankBankSystem_NewName;
                        // The rename result is added to the result but does not stop the step.
                        result.Add(FBankSystem.SaveBankSystem(mBankBankSystem_New));
                    }

                    if (mBankSystems.Count > 1) // everything above 1, should be migrated and removed
                    {
                        var mBankBankSystems_ToClean = mBankSystems.Where(bs => bs != mBankBankSystem_New).ToList();

                        if (result.Check(GetAllBankAccountsFromDict(out var bankAccounts)).Success)
                        {
                            foreach (var bankAccount in bankAccounts)
                            {
                                var belongsToMBankBS = mBankBankSystems_ToClean.FirstOrDefault(bs => bs.Id.GuidId == bankAccount.BankSystem?.Id.GuidId);

                                if (belongsToMBankBS != null)
                                {
                                    // An account moves to the kept system when its number matches
                                    // or its current system's name contains the marker text.
                                    // Otherwise its system is taken off the clean-up list and
                                    // kept.
                                    if (IsmBankAccount(bankAccount.AccountNo) || bankAccount.BankSystem.Name.Contains("mBank"))
                                    {
                                        bankAccount.BankSystem = mBankBankSystem_New;
                                        if (result.Check(SaveBankAccount(bankAccount)).Error)
                                        {
                                            return result;
                                        }
                                    }
                                    else // only unused systems will be removed
                                    {
                                        mBankBankSystems_ToClean.Remove(belongsToMBankBS);
                                    }
                                }
                            }

                            foreach (var bankSystem_ToRemove in mBankBankSystems_ToClean)
                            {
                                var wasOldOneUsed = false;
                                // Removal is decided from the stored relations, not from the
                                // in-memory list, so a system still linked to any account stays.
                                if (!result.Check(ExistsAnyAccountForBankSystem(bankSystem_ToRemove.Id, out wasOldOneUsed)).Success)
                                {
                                    return result;
                                }
                                if (!wasOldOneUsed)
                                {
                                    result.Check(FBankSystem.RemoveBankSystem(bankSystem_ToRemove.Id));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            finally
            {
                SessionData.InternalUpgrade = false;
            }
            return result;
        }

        public static IDictionary<string, string> Registration_GetElementsForAccountDimension()
        {
            // Keys are the cached account numbers without a country code, and values are account
            // names. Only accounts the current user may access are returned.
            Dictionary<string, string> dims = new Dictionary<string, string>();

            Dictionary<string, IBankAccount> bankAccounts;
            GetBankAccountsByAccountNo(out bankAccounts);

            foreach (KeyValuePair<string, IBankAccount> item in bankAccounts)
            {
                bool isAllowed = false;
                VerifyAccessToBankAcount(item.Value, out isAllowed);

                if (isAllowed)
                {
                    dims.Add(item.Key, item.Value.AccountName.ToString());
                }
            }

            return dims;
        }

        /// <summary>
        /// Checks whether given bank account currency is supported by bank transfer in plugin.
        /// </summary>
        /// <returns>True if account is supported by plugin.</returns>
        public static bool IsAccountCurrencySupportedByPlugin(IBankAccount bankAccount, IBankTransfersSendFormat plugin)
        {
            if (plugin == null)
            {
                return true; // internal operation has no additional restrictions
            }
            else
            {
                // A null plugin means an internal operation, which allows any currency. A plugin
                // without ISupportedBankTransferTypesInfo is treated as offering the plain, US and
                // ZUS types.
                return IsAccountCurrencySupportedByDocumentType(bankAccount, plugin is ISupportedBankTransferTypesInfo ? (plugin as ISupportedBankTransferTypesInfo).SupportedBankTransferTypes : DefaultBankTransferDocumentTypes);
            }
        }

        /// <summary>
        /// Checks whether given bank account currency is supported by bank transfer created from given document type.
        /// </summary>
        /// <returns>True if account is supported by document type.</returns>
        public static bool IsAccountCurrencySupportedByDocumentType(IBankAccount bankAccount, Type documentType)
        {
            return IsAccountCurrencySupportedByDocumentType(bankAccount, new Type[] { documentType });
        }

        /// <summary>
        /// Checks whether given bank account currency is supported by any document type in given list.
        /// </summary>
        /// <returns>True if account is supported by any of given document type.</returns>
        public static bool IsAccountCurrencySupportedByDocumentType(IBankAccount bankAccount, IEnumerable<Type> documentTypes)
        {
            // A missing or blank currency counts as PLN, and PLN needs a plain, US or ZUS transfer
            // type. EUR needs a SEPA or currency transfer, and any other currency needs a currency
            // transfer only. A USD account checked against the three default types therefore gives
            // false.
            if (string.IsNullOrWhiteSpace(bankAccount?.Currency) || bankAccount.Currency == FBankingInfos.PlnShorcut)
            {
                var plnTypesSupported = new List<Type>()
                {
                    typeof(BankTransferPlainDocument),
                    typeof(BankTransferUsDocument), // PLN/{EUR|USD|GBP|...}
                    typeof(BankTransferZusDocument),
                };

                var intersection = documentTypes.Intersect(plnTypesSupported);
                var isSupported = intersection.Count() > 0;

                return isSupported;
            }
            else if (bankAccount.Currency == FBankingInfos.EurShorcut)
            {
                foreach (var dt in documentTypes)
                {
                    if (dt.Equals(typeof(BankTransferSepaDocument)) || dt.Equals(typeof(BankTransferCurrencyDocument)))
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (var dt in documentTypes)
                {
                    if (dt.Equals(typeof(BankTransferCurrencyDocument)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region IBAN i NRB

        /// <summary>
        /// Zdeformatowanie numeru rachunku bankowego, poprzez usunięcie formatujących znaków ('-' pauza i ' ' spacja)
        /// </summary>
        /// <param name="decoratedAccountNo">Numer rachunku bankowego, który ma być zdeformatowany</param>
        /// <returns>Zdeformatowany numer rachunku bankowego</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.UndecorateAccountNo(String decoratedAccountNo)")]
        [ObsoleteFrom("14.3.103.0")]
        public static string UndecorateAccountNo(string decoratedAccountNo)
        {
            return FBankingInfos.UndecorateAccountNo(decoratedAccountNo);
        }

        /// <summary>
        /// Dekorowanie numeru rachunku bankowego. Dekorowanie polega na dodaniu pauz i spacji w celu usprawnienia odczytu rachunku bankowego przez człowieka.
        /// </summary>
        /// <param name="decoratedAccountNo">Numer rachunku bankowego, który ma być zdekorowany</param>
        /// <returns>Zdekorowany numer rachunku bankowego</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.DecorateAccountNo(String decoratedAccountNo)")]
        [ObsoleteFrom("14.3.103.0")]
        public static string DecorateAccountNo(string decoratedAccountNo)
        {
            return FBankingInfos.DecorateAccountNo(decoratedAccountNo);
        }

        /// <summary>
        /// Sprawdzenie czy ciąg znaków jest zdekorwowanym numerem rachunku bankowego NRB. Dekorowanie polega na dodaniu pauz i spacji w celu usprawnienia odczytu rachunku bankowego przez człowieka.
        /// </summary>
        /// <param name="decoratedAccountNo">Ciąg znaków będący zdekorowanym numerem rachunku bankowego NRB.</param>
        /// <returns>Zwraca True gdy podany ciąg znaków reprezentuje zdekorowanym numerem rachunku bankowego NRB. W przeciwnym wypadku zwraca False.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.IsAccountNRB")]
        [ObsoleteFrom("14.3.103.0")]
        public static bool IsAccountNRB(string decoratedAccountNo)
        {
            return FBankingInfos.IsAccountNRB(decoratedAccountNo);
        }

        /// <summary>
        /// Weryfikuje czy ciąg znaków jest zdekorwowanym numerem rachunku bankowego NRB. W przypadku negatywnej weryfikacji zwracany jest informacyjny komunikat. Dekorowanie polega na dodaniu pauz i spacji w celu usprawnienia odczytu rachunku bankowego przez człowieka.
        /// </summary>
        /// <param name="decoratedAccountNo">Ciąg znaków będący zdekorowanym numerem rachunku bankowego NRB, który ma być weryfikowany.</param>
        /// <returns>Gdy weryfikacja ciągu znaków zakończy się sukcesem zwracana jest witryna z wartością Success = True. Gdy weryfikacja ciągu znaków zakończy się porażką zwracana jest witryna z wartością Success = False oraz z listą informacji dotyczących niepowodzenia w obliczu wartości właściwości IResult.Warnings.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.ValidateAccountIsNRB")]
        [ObsoleteFrom("15.0.990.0")]
        public static IResult ValidateAccountIsNRB(string decoratedAccountNo)
        {
            return FBankingInfos.ValidateAccountIsNRB(decoratedAccountNo);
        }

        /// <summary>
        /// Zwraca nieumundurowany numer rachunku bankowego NRB. W przypadku gdy ciąg znaków nie spełnia koniecznych wymogów rachunku bankowego to zwracana jest pusta wartość.
        /// </summary>
        /// <param name="decoratedAccountNo">Ciąg znaków zwierający zdekorowany numer rachunku bankowego NRB lub IBAN.</param>
        /// <param name="accountNRB">Przekazywanym argumentom metody zostanie nadany wymagany numer rachunu bankowego w wypadku pomyślnego wykonania metody.</param>
        /// <returns>Gdy weryfikacja ciągu znaków zakończy się sukcesem zwracana jest witryna z wartością Success = True. Gdy weryfikacja ciągu znaków zakończy się porażką zwracana jest witryna z wartością Success = False oraz z listą informacji dotyczących niepowodzenia w obliczu wartości właściwości IResult.Warnings</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.NormalizeToNRBAccount")]
        [ObsoleteFrom("14.3.103.0")]
        public static IResult NormalizeToNRBAccount(string decoratedAccountNo, out string accountNRB)
        {
            return FBankingInfos.NormalizeToNRBAccount(decoratedAccountNo, out accountNRB);
        }

        /// <summary>
        /// Zwraca numer rachunku bankowego NRB na podstawie informacji o numerze banku i kliencie w formacie Polski.
        /// </summary>
        /// <param name="bankNumber">Numer banku posiadającego podany jako argument numer klienta w formacie Polski.</param>
        /// <param name="clientNumber">Ciąg znaków będący numerem klienta w formacie Polski.</param>
        /// <param name="accountNRB">Przekazywany jako out argument metody ciąg znaków, który po pomyślnym wykonaniu metody będzie zawierał numer rachunku bankowego NRB.</param>
        /// <returns>Gdy weryfikacja ciągu znaków zakończy się sukcesem zwracana jest witryna z wartością Success = True. Gdy weryfikacja ciągu znaków zakończy się porażką zwracana jest witryna z wartością Success = False oraz z listą informacji dotyczących niepowodzenia w obliczu wartości właściwości IResult.Warnings.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.CreateNRBAccount")]
        [ObsoleteFrom("15.0.990.0")]
        public static IResult CreateNRBAccount(string bankNumber, string clientNumber, out string accountNRB)
        {
            return FBankingInfos.CreateNRBAccount(bankNumber, clientNumber, out accountNRB);
        }

        /// <summary>
        /// Obliczkowa cyfr kontrolnych numeru rachunku IBAN na podstawie podanego jako argument wartości kodu kraju i danych konta. Obliczanie kodu IBAN jest zawsze obliczany na podstawie reprezentującego kraj dwu literowego ciągu znaków oraz 30 znakowego ciągu znaków reprezentującego numer konta. Użytkownik metody ma możliwość usunięcia lub dostawienia 0 znaków po lewo aż uzyska się jednostkę kodu IBAN wynoszącą 30 znaków.
        /// </summary>
        /// <param name="countryCode">Ciąg dwuliterowy reprezentujący kraj dla którego ma być określony IBAN rachunku bankowego.</param>
        /// <param name="countryAccount">Ciąg znaków reprezentujący numer konta, które ma być zamienione na IBAN.</param>
        /// <returns>Ciąg znaków reprezentujący cyfry kontrolne kodu IBAN.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.CalculateIBANControlDigitsString(String countryCode, String countryAccount)")]
        [ObsoleteFrom("14.3.103.0")]
        public static string CalculateIBANControlDigitsString(string countryCode, string countryAccount)
        {
            return FBankingInfos.CalculateIBANControlDigitsString(countryCode, countryAccount);
        }

        /// <summary>
        /// Obliczkowa cyfr kontrolnych numeru rachunku IBAN na podstawie podanego jako argument wartości kodu kraju i danych konta.
        /// </summary>
        /// <param name="countryCode">Ciąg dwuliterowy reprezentujący kraj dla którego ma być określony IBAN rachunku bankowego.</param>
        /// <param name="countryAccount">Ciąg znaków reprezentujący numer konta, które ma być zamienione na IBAN.</param>
        /// <returns>Wartość cyfr kontrolnych numeru rachunku IBAN lub 0 w przypadku błędnie wygenerowanego numeru konta IBAN.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.CalculateIBANControlDigits")]
        [ObsoleteFrom("15.0.990.0")]
        public static byte CalculateIBANControlDigits(string countryCode, string countryAccount)
        {
            return FBankingInfos.CalculateIBANControlDigits(countryCode, countryAccount);
        }

        /// <summary>
        /// Sprawdzenie czy ciąg znaków jest zdekorwowanym numerem rachunku bankowego IBAN. Dekorowanie polega na dodaniu pauz i spacji w celu usprawnienia odczytu rachunku bankowego przez człowieka.
        /// </summary>
        /// <param name="decoratedAccountNo">Ciąg znaków będący zdekorowanym numerem rachunku bankowego IBAN.</param>
        /// <returns>Zwraca True gdy podany ciąg znaków reprezentuje zdekorowanym numerem rachunku bankowego IBAN. W przeciwnym wypadku zwraca False.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.IsAccountIBAN")]
        [ObsoleteFrom("14.3.103.0")]
        public static bool IsAccountIBAN(string decoratedAccountNo)
        {
            return FBankingInfos.IsAccountIBAN(decoratedAccountNo);
        }

        /// <summary>
        /// Weryfikuje czy ciąg znaków jest zdekorwowanym numerem rachunku bankowego IBAN. W przypadku negatywnej weryfikacji zwracany jest informacyjny komunikat. Dekorowanie polega na dodaniu pauz i spacji w celu usprawnienia odczytu rachunku bankowego przez człowieka.
        /// </summary>
        /// <param name="decoratedAccountNo">Ciąg znaków będący zdekorowanym numerem rachunku bankowego IBAN, który ma być weryfikowany.</param>
        /// <returns>Gdy weryfikacja ciągu znaków zakończy się sukcesem zwracana jest witryna z wartością Success = True. Gdy weryfikacja ciągu znaków zakończy się porażką zwracana jest witryna z wartością Success = False oraz z listą informacji dotyczących niepowodzenia w obliczu wartości właściwości IResult.Warnings.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.ValidateAccountIsIBAN")]
        [ObsoleteFrom("15.0.990.0")]
        public static IResult ValidateAccountIsIBAN(string decoratedAccountNo)
        {
            return FBankingInfos.ValidateAccountIsIBAN(decoratedAccountNo);
        }

        /// <summary>
        /// Sprawdzenie czy w rachunku bankowym IBAN jest obecny kod kraju. Dekorowanie polega na dodaniu pauz i spacji w celu usprawnienia odczytu rachunku bankowego przez człowieka.
        /// </summary>
        /// <param name="decoratedAccountNo">Ciąg znaków będący zdekorowanym numerem rachunku bankowego IBAN.</param>
        /// <returns>Zwraca True gdy podany ciąg znaków reprezentuje zdekorowanym numerem rachunku bankowego IBAN z kodem kraju na początku. W przeciwnym wypadku zwraca False.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.HasIBANCountryCode")]
        [ObsoleteFrom("14.3.103.0")]
        public static bool HasIBANCountryCode(string decoratedAccountNo)
        {
            return FBankingInfos.HasIBANCountryCode(decoratedAccountNo);
        }

        /// <summary>
        /// Usuwa kod kraju dostępny w każdym rachunku bankowym IBAN.
        /// </summary>
        /// <param name="decoratedAccountNo">Ciąg znaków, z którego ma być usunięty kod kraju. Jeżeli ciąg nie reprezentuje prawidłowego rachunku bankowego IBAN to zostanie zwrócona wartość wejściowa.</param>
        /// <returns>Ciąg znaków pozbawiony kodu kraju.</returns>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.RemoveIBANCountryCode")]
        [ObsoleteFrom("14.3.103.0")]
        public static string RemoveIBANCountryCode(string decoratedAccountNo)
        {
            return FBankingInfos.RemoveIBANCountryCode(decoratedAccountNo);
        }

        /// <summary>
        /// Tworzenie pełnego numeru rachunku bankowego IBAN na podstawie kodu kraju oraz numeru konta. Użytkownik jest odpowiedzialny za wybór odpowiedniego rachunku IBAN do podanego jako argument kodu kraju.
        /// </summary>
        /// <param name="countryCode">Kod kaju wynikający z ISO 3166 reprezentowany przez ciąg znaków o długości dwóch liter.</param>
        /// <param name="countryAccount">Numer konta bez kodu IBAN i dwóch cyfr kontrolnych.</param>
        /// <param name="accountIBAN">Wynik metody poprzez przekazywany out argument, uzyskany po jej pomyślnym wykonaniu. W razie porażki metody nie ulega zmianie i jest pustym ciągiem znaków.</param>
        /// <returns>Gdy weryfikacja ciągu znaków zakończy się sukcesem zwracana jest witryna z wartością Success = True. Gdy weryfikacja ciągu znaków zakończy się porażką zwracana jest witryna z wartością Success = False oraz z listą informacji dotyczących niepowodzenia w obliczu wartości właściwości IResult.Warnings.</returns>
        /// <example>Jeżeli chcemy utworzyć pełen numer rachunku bankowego IBAN dla konta polskiego to musimy jako wartość kodu kraju podać ciąg znaków "PL". Precyzja wyboru kodu IBAN należy w całości do osoby wywołującej metodę.</example>
        [Obsolete("Proszę nie używać tej metody. Należy korzystać z metody FBankingInfos.CreateIBANAccount")]
        [ObsoleteFrom("15.0.990.0")]
        public static IResult CreateIBANAccount(string countryCode, string countryAccount, out string accountIBAN)
        {
            return FBankingInfos.CreateIBANAccount(countryCode, countryAccount, out accountIBAN);
        }

        #endregion

        #region Metoda związane z rachunkami bankowymi

        /// <summary>
        /// Pobranie Id systemu bankowego powiązanego z wybranym rachunkiem bankowym
        /// </summary>
        /// <param name="bankAccountId">Id rachunku bankowego, dla którego chcemy pobrać system bankowy</param>
        /// <param name="bankSystemId">Zwracane Id systemu bankowego</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult GetBankSystemForAccount(IIdentifier bankAccountId, out IIdentifier bankSystemId)
        {
            var result = new CResult("Pobieranie id systemu bankowego dla rachunku bankowego");

            // Stays CIdentifier.Empty, with a successful result, when the account is not found.
            // The lookup uses the company-data cache, not the dictionary.
            bankSystemId = CIdentifier.Empty;

            try
            {
                if (result.Check(Initialize()).Error) return result;

                IBankAccount bankAccount;
                result.Check(GetBankAccountById(bankAccountId, out bankAccount));

                if (result.Success && (bankAccount != null))
                {
                    bankSystemId = new CIdentifier(bankAccount.BankSystemGuid);
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie obiektu systemu bankowego powiązanego z wybranym rachunkiem bankowym
        /// </summary>
        /// <param name="bankAccountId">Id rachunku bankowego, dla którego chcemy pobrać system bankowy</param>
        /// <param name="bankSystem">Zwracany obiekt systemu bankowego</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult GetBankSystemForAccount(IIdentifier bankAccountId, out IBankSystem bankSystem)
        {
            var result = new CResult("Pobieranie systemu bankowego dla rachunku bankowego");

            bankSystem = null;

            try
            {
                if (result.Check(Initialize()).Error) return result;

                IBankAccount bankAccount;
                result.Check(GetBankAccountById(bankAccountId, out bankAccount));

                if (result.Success && (bankAccount != null))
                {
                    // Stays null, with a successful result, when the account is not found.
                    bankSystem = bankAccount.BankSystem;
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Czy istnieje przynajmniej jeeden rachunek powiązany z wybranym systemem bankowym
        /// </summary>
        /// <param name="bankSystemId">Id systemu bankowego, dla którego wykonujemy sprawdzenie</param>
        /// <param name="exist">Flaga informująca o tym, czy istnieje przynajmniej jeeden rachunek powiązany z wybranym systemem bankowym</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult ExistsAnyAccountForBankSystem(IIdentifier bankSystemId, out bool exist)
        {
            exist = false;
            var result = SCTParamsValidator.Validate("Weryfikacja istnienia rachunków bankowych powiązanych z systemem bankowym o zadanym identyfikatorze",
                                                 new CParamValidator("bankSystemId", bankSystemId));
            if (!result.Success) return result;

            try
            {
                if (result.Check(Initialize()).Error) return result;

                var relationType = default(IRelationType);
                if (!result.Check(FRelations.GetTypeRelationByGuid(RelationTypeGuidAccountBankSystemElement, out relationType)).Success)
                    return result;

                // A missing relation type leaves exist false with a successful result.
                if (relationType != null)
                {
                    var elementRelation = default(IList<IElement>);
                    // The bank system is the parent, and accounts are its child elements as of the
                    // current time.
                    if (!result.Check(FRelations.GetElementRelation(bankSystemId, relationType.Id, DateTime.Now, RelationDirection.Child, out elementRelation)).Success)
                        return result;

                    exist = (elementRelation != null) && (elementRelation.Count > 0);
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie rachunku bankowego o podanym Id.
        /// </summary>
        /// <param name="id">Identyfikator rachunku bankowego, który ma zostać pobrany.</param>
        /// <param name="bankAccount">Rachunek bankowy o podanym Id.</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult GetBankAccountById(IIdentifier id, out IBankAccount bankAccount)
        {
            var result = new CResult("Pobieranie rachunku bankowego po id");

            bankAccount = null;

            try
            {
                Dictionary<string, IBankAccount> bankAccounts;
                result.CheckAndVerify(GetBankAccountsByAccountNo(out bankAccounts));

                // A linear scan over copies of the company-data cache, matching Id through
                // object.Equals.
                foreach (var d in bankAccounts.Values)
                {
                    if (object.Equals(d.Id, id))
                    {
                        bankAccount = d;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie rachunku bankowego o podanym numerze konta.
        /// </summary>
        /// <param name="accountNo">Numer konta, który ma zostać pobrany, można podać w postaci zdekorowanej (znaki - i spacja) oraz z prefiksem wskazującym typ konta (np. IBAN, NRB, PL). Informacja o typie jest pomijana, ponieważ obsługiwane są tylko konta polskie. Numer konta polskiego podany w dowolnej prawidłowej postaci (tzn. z lub bez prefiksu, podany w postaci NRB lub IBAN) zostanie odnaleziony i zwrócony w polu bankAccount.</param>
        /// <param name="bankAccount">Rachunek bankowy o podanym numerze konta.</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult GetBankAccountByAccountNo(String accountNo, out IBankAccount bankAccount)
        {
            var result = new CResult("Pobranie rachunku bankowego na podstawie numeru rachunku");

            bankAccount = null;

            try
            {
                // Cache keys have the country code removed, so the lookup key is normalized the
                // same way.
                accountNo = FBankingInfos.RemoveIBANCountryCode(accountNo);
                // A failed refill is recorded, but the lookup still runs against whatever the
                // cache holds.
                result.Check(Fill_BankAccountsFromCompanyCache());

                IBankAccount account;
                SessionData.BankAccountsFromCompanyCache.TryGetValue(accountNo, out account);

                if (account != null)
                {
                    // A copy is returned, so callers cannot change the cached object.
                    bankAccount = new DocumentSystem.CBankAccount(account);
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie rachunku bankowego o wybranej nazwie
        /// </summary>
        /// <param name="name">nazwa rachunku, który ma zostać pobrany.</param>
        /// <param name="bankAccount">Rachunek bankowy o podanej nazwie.</param>
        public static IResult GetBankAccountByName(string name, out IBankAccount bankAccount)
        {
            var result = new CResult("Pobranie rachunku bankowego na podstawie nazwy rachunku");

            bankAccount = null;

            try
            {
                Dictionary<string, IBankAccount> bankAccounts;
                result.CheckAndVerify(GetBankAccountsByAccountNo(out bankAccounts));

                foreach (var d in bankAccounts.Values)
                {
                    if (string.Equals(d.AccountName, name))
                    {
                        bankAccount = d;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie rachunków bankowych.
        /// </summary>
        /// <param name="bankAccounts">Lista rachunków bankowych.</param>
        public static IResult GetBankAccountsByAccountNoFromAllCompanyData(out IList<IBankAccount> bankAccounts)
        {
            var result = new CResult("Pobranie rachunków bankowych z danych firmy");

            bankAccounts = null;

            try
            {
                var companies = new List<ICompany>();
                result.Check(FCompany.GetCompany(out companies));

                if (result.Error || (companies == null))
                    return result;

                // Reads every company on each call, with no cache. The list stays null when the
                // companies cannot be read.
                bankAccounts = new List<IBankAccount>();
                var addedAccountsList = new List<string>();
                foreach (var c in companies)
                {
                    if (c.BankingInfo != null)
                    {
                        foreach (var a in c.BankingInfo.Accounts)
                        {
                            IBankAccount bankAccount;
                            result.Check(AccountToBankAccount(a, out bankAccount));
                            if (bankAccount == null)
                                continue;

                            var uniqueAccNo = FBankingInfos.RemoveIBANCountryCode(bankAccount.AccountNo);

                            // Numbers are compared without the country code. The first company
                            // listing a number wins.
                            if (!addedAccountsList.Contains(uniqueAccNo))
                            {
                                bankAccounts.Add(bankAccount);
                                addedAccountsList.Add(uniqueAccNo);
                            }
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

        private static IResult Fill_BankAccountsFromCompanyCache()
        {
            var result = new CResult("Napełnienie cache rachunków bankowych pobranych z danych firmy");
            // Callers already hold this lock. Monitor re-entry lets the calls nest.
            lock (SessionData.BankAccountsFromCompanyCache)
            {
                // The cache is refilled when it is empty or older than 5 s, so a cache filled at
                // time t is reloaded by a call at t + 6 s. When the company has no accounts the
                // cache stays empty and every call reloads it.
                if ((SessionData.BankAccountsFromCompanyCache.Count == 0) || (SessionData.BankAccountsFromCompanyCacheFillTime.AddSeconds(5) < SCTDateTime.Now))
                {
                    // Zapisywanie danych cache'a
                    SessionData.BankAccountsFromCompanyCache.Clear();
                    SessionData.DefaultBankAccount = null;

                    var company = default(ICompany);
                    result.Check(FCompany.GetCompany(out company));

                    if (company?.BankingInfo != null)
                    {
                        var mainAccountId = Guid.Empty;
                        if (company.BankingInfo.MainAccount != null)
                            mainAccountId = company.BankingInfo.MainAccount.Id.GuidId;

                        IBankAccount bankAccount;
                        foreach (var a in company.BankingInfo.Accounts)
                        {
                            // An account whose relation check ended in an error can still come
                            // back non-null. It is cached then without a bank system.
                            result.Check(AccountToBankAccount(a, out bankAccount));

                            if (bankAccount != null)
                            {
                                var uniqueAccNo = FBankingInfos.RemoveIBANCountryCode(bankAccount.AccountNo);
                                // A repeated number keeps the first account. The default is set
                                // only when the main account's own entry is the one kept, so a
                                // main account whose number was already added leaves
                                // DefaultBankAccount null.
                                if (!SessionData.BankAccountsFromCompanyCache.ContainsKey(uniqueAccNo))
                                {
                                    SessionData.BankAccountsFromCompanyCache.Add(uniqueAccNo, bankAccount);
                                    if (SessionData.DefaultBankAccount == null)
                                    {
                                        if (a.Id.GuidId == mainAccountId)
                                        {
                                            SessionData.DefaultBankAccount = bankAccount;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    SessionData.BankAccountsFromCompanyCacheFillTime = SCTDateTime.Now;
                }
            }
            return result;
        }

        public static IResult GetBankAccountsByAccountNo(out Dictionary<string, IBankAccount> bankAccounts)
        {
            var result = new CResult("Pobranie rachunków bankowych");

            bankAccounts = null;

            try
            {
                if (result.Check(Initialize()).Error) return result;

                // The copy is taken under the lock, so a refill cannot change the cache halfway
                // through. Callers get independent CBankAccount copies.
                lock (SessionData.BankAccountsFromCompanyCache)
                {
                    if (result.Check(Fill_BankAccountsFromCompanyCache()).Error)
                        return result;

                    bankAccounts = new Dictionary<String, IBankAccount>();
                    foreach (var account in SessionData.BankAccountsFromCompanyCache)
                    {
                        bankAccounts.Add((String)account.Key.Clone(), new DocumentSystem.CBankAccount(account.Value));
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie domyślnego rachunku bankowego
        /// </summary>
        public static IResult GetDefaultBankAccount(out IBankAccount bankAccount)
        {
            var result = new CResult("Pobranie domyślnego rachunku bankowego");

            bankAccount = null;

            try
            {
                if (result.Check(Initialize()).Error)
                    return result;

                lock (SessionData.BankAccountsFromCompanyCache)
                {
                    if (result.Check(Fill_BankAccountsFromCompanyCache()).Error)
                        return result;

                    // With no main account the result is null with success.
                    if (SessionData.DefaultBankAccount == null)
                        return result;

                    bankAccount = new DocumentSystem.CBankAccount(SessionData.DefaultBankAccount);
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie wszystkich rachunków
        /// </summary>
        /// <param name="bankAccounts">Lista rachunków bankowych</param>
        public static IResult GetAllBankAccounts(out IList<IBankAccount> bankAccounts)
        {
            var result = new CResult("Pobranie rachunków bankowych");

            bankAccounts = new List<IBankAccount>();

            try
            {
                Dictionary<string, IBankAccount> bankAccountsDict;
                result.CheckAndVerify(GetBankAccountsByAccountNo(out bankAccountsDict));

                bankAccounts = new List<IBankAccount>(bankAccountsDict.Values);
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie wszystkich elektronicznych rachunków
        /// </summary>
        /// <param name="bankAccounts">Lista elektronicznych rachunków bankowych</param>
        public static IResult GetAllElectronicBankAccounts(out IList<IBankAccount> bankAccounts)
        {
            var result = new CResult("Pobranie elektronicznych rachunków bankowych");

            bankAccounts = new List<IBankAccount>();

            try
            {
                Dictionary<string, IBankAccount> bankAccountsDict;
                result.CheckAndVerify(GetBankAccountsByAccountNo(out bankAccountsDict));

                foreach (var a in bankAccountsDict.Values)
                {
                    if (a.Electronic)
                        bankAccounts.Add(a);
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns null when the relation type lookup fails or the account has no dictionary
        /// element (a warning is added). Otherwise a copy is returned, even when several relations
        /// make the result an error. BankSystemGuid is set only for exactly one relation to an
        /// element of the bank system kind.
        /// </summary>
        private static IResult AccountToBankAccount(IAccount account, out IBankAccount bankAccount)
        {
            var result = new CResult("Pobieranie rachunku bankowego");

            bankAccount = null;

            // Pobieram relację reprezentująca powiązanie rachunku bankowego z systemem bankowym
            IList<IElement> eRel;
            var rts = default(IRelationType);
            if (!result.Check(FRelations.GetTypeRelationByGuid(RelationTypeGuidAccountBankSystemElement, out rts)))
                return result;
            if (rts != null)
            {
                if (account.Element == null)
                {
                    result.Add(new BankTransferWarning($"Rachunek bankowy (Nazwa: {account.AccountName}, Numer: {account.AccountNo}) jest uszkodzony. Nie jest powiązany z elementem słownika rachunków bankowych."));
                    return result;
                }

                result.Check(FRelations.GetElementRelation(account.Element.Id, rts.Id, out eRel));
                bankAccount = new DocumentSystem.CBankAccount(account);

                // An account with several bank system relations is still returned alongside the
                // error, with no BankSystemGuid.
                if (eRel.Count > 1)
                {
                    return result.Add(new BankTransferException("Rachunek bankowy ma więcej niż jeden powiązany system bankowy"));
                }
                else if (eRel.Count == 0)
                {
                    return result;
                }

                var element = eRel[0];

                if (element.ElementKind.GuidId.Equals(FBankSystem.BankSystemEKGuid))
                {
                    bankAccount.BankSystemGuid = element.Id.GuidId;
                }
            }

            return result;
        }

        private static void Fill_BankAccountsFromDictCache()
        {
            lock (SessionData.BankAccountsFromDictCache)
            {
                // The same 5 s rule as the company-data cache. An empty dictionary is reloaded on
                // every call.
                if ((SessionData.BankAccountsFromDictCache.Count == 0) || (SessionData.BankAccountsFromDictFillTime.AddSeconds(5) < SCTDateTime.Now))
                {
                    // Zapisywanie danych cache'a
                    SessionData.BankAccountsFromDictCache.Clear();
                    IList<IAccount> accList;
                    SCTUtility.Verify(FCompanyBankAccounts.GetAccounts(out accList));
                    if (accList != null)
                    {
                        foreach (var ac in accList)
                        {
                            SessionData.BankAccountsFromDictCache.Add(ac);
                        }
                    }
                    SessionData.BankAccountsFromDictFillTime = SCTDateTime.Now;
                }
            }
        }

        /// <summary>
        /// Pobranie wszystkich rachunków. Należy używać tej metody zamiast odpowiednika wykorzystującego dane firmy. Odwołuje się bezpośrednio do słownika rachunków bankowych.
        /// </summary>
        /// <param name="bankAccounts">Lista rachunków bankowych</param>
        public static IResult GetAllBankAccountsFromDict(out IList<IBankAccount> bankAccounts)
        {
            var result = new CResult("Pobranie rachunków bankowych poprzez słownik");

            bankAccounts = new List<IBankAccount>();

            try
            {
                lock (SessionData.BankAccountsFromDictCache)
                {
                    // Napełnienie cache'a danymi i zwrócenie kopii cache'a
                    Fill_BankAccountsFromDictCache();
                    foreach (var i in SessionData.BankAccountsFromDictCache)
                    {
                        bankAccounts.Add(new DocumentSystem.CBankAccount(i));
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie wszystkich rachunków. Należy używać tej metody zamiast odpowiednika wykorzystującego dane firmy. Odwołuje się bezpośrednio do słownika rachunków bankowych.
        /// </summary>
        /// <param name="bankAccounts">Lista rachunków bankowych</param>
        /// <param name="condition">Funkcja weryfikująca stan rachunków bankowych</param>        
        public static IResult GetAllBankAccountsFromDict(out IList<IBankAccount> bankAccounts, Func<IAccount, bool> condition)
        {
            var result = new CResult("Pobranie rachunków bankowych poprzez słownik");

            bankAccounts = new List<IBankAccount>();

            try
            {
                lock (SessionData.BankAccountsFromDictCache)
                {
                    // Napełnienie cache'a danymi i zwrócenie kopii cache'a
                    Fill_BankAccountsFromDictCache();
                    foreach (var i in SessionData.BankAccountsFromDictCache)
                    {
                        // The condition runs under the cache lock on the cached IAccount objects.
                        // Only matching accounts are copied.
                        if (condition(i))  //  #639757 - jeżeli rachunek bankowy nie będzie obsługiwał typu pliku wybranego w Definicja struktury uzyskanych danych z banku to nie będzie widoczny na liście aktywnych płatności
                        {
                            bankAccounts.Add(new DocumentSystem.CBankAccount(i));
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

        /// <summary>
        /// Pobranie rachunku bankowego o podanym numerze konta. Należy używać tej metody zamiast odpowiednika wykorzystującego dane firmy. Odwołuje się bezpośrednio do słownika rachunków bankowych.
        /// </summary>
        /// <param name="accountNo">Numer konta, który ma zostać pobrany, można podać w postaci zdekorowanej (znaki - i spacja) oraz z prefiksem wskazującym typ konta (np. IBAN, NRB, PL). Informacja o typie jest pomijana, ponieważ obsługiwane są tylko konta polskie. Numer konta polskiego podany w dowolnej prawidłowej postaci (tzn. z lub bez prefiksu, podany w postaci NRB lub IBAN) zostanie odnaleziony i zwrócony w polu bankAccount.</param>
        /// <param name="bankAccount">Rachunek bankowy o podanym numerze konta.</param>
        public static IResult GetBankAccountByAccountNoFromDict(String accountNo, out IBankAccount bankAccount)
        {
            var result = new CResult("Pobranie rachunku bankowego ze słownika na podstawie numeru rachunku");

            bankAccount = null;

            try
            {
                lock (SessionData.BankAccountsFromDictCache)
                {
                    // The stored number matches either in its given undecorated form or in the
                    // other form. Without a country code the "PL" IBAN form is built, and with one
                    // the NRB form is built. If the conversion yields nothing, only the exact form
                    // matches. The first match wins.
                    String undecoratedAccountNo = FBankingInfos.UndecorateAccountNo(accountNo);
                    String undecoratedIbanOrNrbAccountNo = null;
                    if (!FBankingInfos.HasIBANCountryCode(undecoratedAccountNo))
                    {
                        FBankingInfos.CreateIBANAccount("PL", undecoratedAccountNo, out undecoratedIbanOrNrbAccountNo);
                    }
                    else
                    {
                        FBankingInfos.NormalizeToNRBAccount(undecoratedAccountNo, out undecoratedIbanOrNrbAccountNo);
                    }

                    Fill_BankAccountsFromDictCache();
                    var linq = from account in SessionData.BankAccountsFromDictCache
                               where (String.IsNullOrEmpty(undecoratedIbanOrNrbAccountNo)
                                       ? account.AccountNo == undecoratedAccountNo
                                       : account.AccountNo == undecoratedAccountNo || account.AccountNo == undecoratedIbanOrNrbAccountNo)
                               select account;
                    foreach (var i in linq)
                    {
                        bankAccount = new DocumentSystem.CBankAccount(i);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Pobranie rachunku bankowego o wybranej nazwie. Należy używać tej metody zamiast odpowiednika wykorzystującego dane firmy. Odwołuje się bezpośrednio do słownika rachunków bankowych.
        /// </summary>
        /// <param name="name">nazwa rachunku, który ma zostać pobrany.</param>
        /// <param name="bankAccount">Rachunek bankowy o podanej nazwie.</param>
        public static IResult GetBankAccountByNameFromDict(string name, out IBankAccount bankAccount)
        {
            var result = new CResult("Pobranie rachunku bankowego ze słownika na podstawie nazwy rachunku");

            bankAccount = null;

            try
            {
                lock (SessionData.BankAccountsFromDictCache)
                {
                    Fill_BankAccountsFromDictCache();
                    foreach (var d in SessionData.BankAccountsFromDictCache)
                    {
                        if (String.Equals(d.AccountName, name))
                        {
                            bankAccount = new DocumentSystem.CBankAccount(d);
                            break;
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

        /// <summary>
        /// Pobranie rachunku bankowego o podanym Id. Należy używać tej metody zawsze w ramach przetwarzania danych z tabel słownikowych. Inne usługi, używają innego cache'a danych (wykorzystuje dane firmy).
        /// </summary>
        public static IResult GetBankAccountByIdFromDict(IIdentifier id, out IBankAccount bankAccount)
        {
            var result = new CResult("Pobieranie rachunku bankowego po id");

            bankAccount = null;

            try
            {
                IAccount acc;
                // Reads the dictionary directly, bypassing both caches.
                result.Check(FCompanyBankAccounts.GetAccountByElementId(id, out acc));
                if (result.Success && (acc != null))
                {
                    bankAccount = new DocumentSystem.CBankAccount(acc);
                    // The copy's Id is set to the requested element id, so callers see the id they
                    // asked for.
                    bankAccount.Id = id;
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Weryfikacja czy użytkownik z którym wykonywana jest aktualna operacja ma dostęp do wskazanego rachunku bankowego
        /// </summary>
        /// <param name="accountNo">Numer rachunku, którego dostęp jest sprawdzany przez usługę</param>
        /// <param name="access">Flaga określająca czy użytkownik biorący udział w aktualnej operacji ma dostęp do przekazanego numeru rachunku</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult VerifyAccessToBankAcount(string accountNo, out bool access)
        {
            return VerifyAccessToBankAcount(accountNo, false, false, out access);
        }

        /// <summary>
        /// Weryfikacja czy użytkownik z którym wykonywana jest aktualna operacja ma dostęp do wskazanego rachunku bankowego
        /// </summary>
        /// <param name="accountNo">Numer rachunku, którego dostęp jest sprawdzany przez usługę</param>
        /// <param name="activeOnly">Czy rachunek musi być aktywny, aby uznać że użytkownik posiada do niego dostęp</param>
        /// <param name="justLeaveIfNotExists">Czy jeżeli rachunek nie istnieje, funkcja ma opuścić procedurę szukania dostępu</param>
        /// <param name="access">Flaga określająca czy użytkownik biorący udział w aktualnej operacji ma dostęp do przekazanego numeru rachunku</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult VerifyAccessToBankAcount(string accountNo, bool activeOnly, bool justLeaveIfNotExists, out bool access)
        {
            access = false;
            var result = SCTParamsValidator.Validate("Weryfikacja dostępu do rachunku bankowego",
                new CParamValidator("accountNo", accountNo, !String.IsNullOrEmpty(accountNo)));

            // An empty number fails validation, and a failed Initialize ends the check. In both
            // cases access stays false.
            if (!result || !result.Check(Initialize()))
                return result;

            // Pobranie danych rachunku bankowego, którego dostęp mamy sprawdzić
            IBankAccount bankAccount;
            result.Check(GetBankAccountByAccountNo(accountNo, out bankAccount));

            if (!result)
                return result;

            // With justLeaveIfNotExists false, an unknown number reaches the overload below with
            // null and fails its parameter check. Access stays false either way.
            if (justLeaveIfNotExists && (bankAccount == null))
                return result;

            if (activeOnly && (bankAccount != null) && !bankAccount.Active)
                return result;

            // W oparciu o pobrany rachunek bankowy weryfikowany jest dostęp zgodnie z wymaganiami modułu
            result.Check(VerifyAccessToBankAcount(bankAccount, out access));

            return result;
        }

        /// <summary>
        /// Weryfikacja czy użytkownik z którym wykonywana jest aktualna operacja ma dostęp do wskazanego rachunku bankowego
        /// </summary>
        /// <param name="bankAccount">Rachunek bankowy, którego dostęp jest sprawdzany przez usługę</param>
        /// <param name="access">Flaga określająca czy użytkownik biorący udział w aktualnej operacji ma dostęp do przekazanego numeru rachunku</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult VerifyAccessToBankAcount(IBankAccount bankAccount, out bool access)
        {
            access = false;
            var result = SCTParamsValidator.Validate("Weryfikacja dostępu do rachunku bankowego",
                new CParamValidator("bankAccount", bankAccount));

            if (!result || !result.Check(Initialize()))
                return result;

            try
            {
                // Weryfikacja dostępu do rachunku
                IIdentifier userId;
                result.Check(FLoginService.GetCurrentUserId(out userId));

                var operation = default(IOperation);
                // The operation is looked up only so the check stops when it is not defined.
                // Access itself is checked on the account element for that operation.
                result.Check(FEKOperations.GetOperation(new CIdentifier(FCompanyBankAccounts.BankAccountsAccessOperationGuid), out operation));
                if (result.Error) return result;

                result.Check(FPermissions.VerifyAccessToElements(userId, new List<IIdentifier> { bankAccount.Element.Id }, new List<IIdentifier>() { new CIdentifier(FCompanyBankAccounts.BankAccountsAccessOperationGuid) }, out access));
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Zapisanie rachunku bankowego.
        /// </summary>
        /// <param name="bankAccount">Rachunek bankowy.</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult SaveBankAccount(IBankAccount bankAccount)
        {
            var result = SCTParamsValidator.Validate("Zapis rachunku bankowego",
               new CParamValidator("bankAccount", bankAccount));
            if (result.Check(Initialize()).Error)
                return result;

            try
            {
                var userHasPermissionToEdit = false;

                // In EdsDefinitions the rights come from the dictionary: edit for an existing
                // record, add for a new one. Elsewhere the single edit-bank-accounts operation
                // covers both.
                if (FConfig.ConfigurationProductLine == EConfigurationProductLine.EdsDefinitions)
                {
                    bool recordExists;
                    if (!result.Check(FBankingInfos.IsAccountExists(bankAccount.Id, out recordExists)).Success)
                    {
                        return result;
                    }

                    if (recordExists)
                    {
                        if (!FCompanyBankAccounts.HasCurrentUserPermissionToEditAccounts)
                        {
                            result.Add(new BankTransferException("Brak prawa do edycji rachunków bankowych"));
                            return result;
                        }
                    }
                    else if (!FCompanyBankAccounts.HasCurrentUserPermissionToAddAccounts)
                    {
                        result.Add(new BankTransferException("Brak prawa do dodawania rachunków bankowych"));
                        return result;
                    }

                    userHasPermissionToEdit = true;
                }
                else
                {
                    // Weryfikacja czy użytkownik ma prawa do dokonania modyfikacji
                    if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.EditBankAccountsRightGuid, out userHasPermissionToEdit)).Success)
                    {
                        return result;
                    }

                    if (!userHasPermissionToEdit)
                    {
                        result.Add(new BankTransferException("Brak prawa do edycji rachunków bankowych"));
                        return result;
                    }
                }

                // używam TransScope bo jeszcze implementowane metody używają tego TransScope
                using (var trans = new TransScope())
                {
                    // All writes below share one TransScope. It is completed, and both caches are
                    // cleared, only when the whole result succeeded.
                    if (bankAccount.Element == null)
                    {
                        result.Add(new BankAccountsException("Właściwość IAccount.Element nie może być null"));
                        return result;
                    }

                    result.Check(FCompanyBankAccounts.SaveAccount(bankAccount));

                    // Only EdsAutomation also puts the account into the company banking data. It
                    // is matched by element Guid and added only when missing.
                    if (FConfig.ConfigurationProductLine == EConfigurationProductLine.EdsAutomation)
                    {
                        // Na ten moment zapisanie rachunku nie dodaje rachunku do danych firmy. Poniżej został zamieszczony dodatkowy kod, który obsługuje zapisanie rachunku w danych firmy

                        // Pobranie danych firmy
                        ICompany company;
                        result.Check(FCompany.GetCompany(out company));

                        IBankingInfo bankingInfo = company.BankingInfo;
                        if (bankingInfo == null)
                        {
                            result.Check(FBankingInfos.NewBankingInfo(out bankingInfo));
                            company.BankingInfo = bankingInfo;
                        }

                        bool accountExist = false;

                        // Sprawdzenie czy danych rachunek nie istnieje w obrębie danych firmy
                        var accountList = new List<IAccount>(bankingInfo.Accounts);
                        for (int i = 0; i < accountList.Count; i++)
                        {
                            var acc = accountList[i];

                            if ((acc.Element != null) && (acc.Element.Id.GuidId == bankAccount.Element.Id.GuidId))
                            {
                                // W relacji firmy istnieje rachunek o danym Id
                                accountExist = true;
                                break;
                            }
                        }

                        // W relacji firmy nie istnieje rachunek o danym Id, dlatego należy go tam dodać
                        if (!accountExist)
                        {
                            var newAccount = new CAccount((IAccount)bankAccount);
                            // The Id is cleared so the company copy is stored as a new company
                            // account record.
                            newAccount.Id = null;

                            accountList.Add(newAccount);
                        }

                        bankingInfo.Accounts = accountList.ToArray();

                        // Weryfikacja czy użytkownik ma możliwość zapisania danych firmy
                        IOperation addOperation;
                        if (!result.Check(FEKOperations.GetOperation(new CIdentifier(FCompany.DataChangeOperationGuid), out addOperation)).Success)
                            return result;

                        var newPropagations = new List<PermissionRequest>();
                        newPropagations.Add(new PermissionRequest(addOperation.Id));

                        // Otwarcie scope'a uprawnień dla użytkownika posiadającego prawo do edycji rachunków bankowych
                        var userPermissions = new PermissionRequest(new CIdentifier(FBankTransferPermissions.Operations.EditBankAccountsRightGuid), newPropagations);

                        // The company is saved under a permission scope that carries the company
                        // data-change operation from the edit-bank-accounts right. A user with
                        // only that right can therefore store the company data.
                        using (new PermissionScope(userPermissions))
                        {
                            result.Check(FCompany.SaveCompany(company));
                        }
                    }

                    // Zapisanie lub aktualizacja relacji między rachunkiem bankowym a systemem bankowym
                    IRelationType rTypeAccBank;
                    result.Check(FRelations.GetTypeRelationByGuid(RelationTypeGuidAccountBankSystemElement, out rTypeAccBank));
                    List<IElementRelations> accBankRels;
                    result.Check(FRelations.GetRelation(bankAccount.Element.Id, rTypeAccBank.Id, out accBankRels));

                    IElementRelations accBankRel;
                    IBankSystem bankSystem = null;

                    // An empty BankSystemGuid or an unknown system leaves existing relations
                    // untouched, because no relation is ever removed here.
                    if (bankAccount.BankSystemGuid != Guid.Empty)
                    {
                        result.Check(FBankSystem.GetBankSystem(new CIdentifier(bankAccount.BankSystemGuid), out bankSystem));
                    }

                    if (bankSystem != null)
                    {
                        // With no relation yet, one is added. With exactly one, it is pointed at
                        // the new system. With more than one, nothing changes.
                        if ((accBankRels == null) || (accBankRels.Count == 0))
                        {
                            if (bankAccount.BankSystemGuid != Guid.Empty)
                            {
                                result.Check(FRelations.AddRelation(
                                        rTypeAccBank.Id,
                                        bankAccount.Element.Id,
                                        bankSystem.Element.Id,
                                        out accBankRel));
                            }
                        }
                        else if (accBankRels.Count == 1)
                        {
                            accBankRel = accBankRels[0];
                            accBankRel.ElementId2 = bankSystem.Element.Id;

                            result.Check(FRelations.Save(accBankRel));
                        }
                    }

                    if (result)
                    {
                        trans.Complete();
                        // The caches are cleared after commit, so the next read loads the saved
                        // data.
                        lock (SessionData.BankAccountsFromCompanyCache)
                            SessionData.BankAccountsFromCompanyCache.Clear();
                        lock (SessionData.BankAccountsFromDictCache)
                            SessionData.BankAccountsFromDictCache.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        /// <summary>
        /// Usuwanie rachunku bankowego o podanym Id.
        /// </summary>
        /// <param name="bankAccountId">Identyfikator rachunku bankowego, który ma zostać usunięty.</param>
        /// <returns>Wynik przetwarzania metody.</returns>
        public static IResult RemoveBankAccount(IIdentifier bankAccountId)
        {
            var result = new CResult("Usuwanie rachunku bankowego");
            try
            {
                if (result.Check(Initialize()).Error) return result;

                bool userHasPermissionToEdit = false;

                if (FConfig.ConfigurationProductLine == EConfigurationProductLine.EdsDefinitions)
                {
                    // EdsDefinitions checks the dictionary delete right. The other product lines
                    // reuse the edit-bank-accounts right.
                    userHasPermissionToEdit = FCompanyBankAccounts.HasCurrentUserPermissionToDeleteAccounts;
                }
                else
                {
                    if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.EditBankAccountsRightGuid, out userHasPermissionToEdit)).Success)
                        return result;
                }

                // Weryfikacja czy użytkownik ma prawa do dokonania modyfikacji
                if (!userHasPermissionToEdit)
                {
                    result.Add(new BankTransferException("Brak prawa do edycji rachunków bankowych"));
                    return result;
                }

                // Odczytanie rachunku bankowego z bazy danych
                IBankAccount ba;
                // Read from the dictionary, not from the caches.
                result.Check(GetBankAccountByIdFromDict(bankAccountId, out ba));
                if (ba == null)
                {
                    result.Add(new BankTransferException("Rachunek bankowy o podanym identyfikatorze nie istnieje"));
                    return result;
                }

                // Pobranie informacji o firmie
                IBankingInfo bfInfo = null;
                // The company banking data is changed in memory here and saved inside the
                // transaction below. Only the first account with the same element Guid is dropped.
                if (FConfig.ConfigurationProductLine == EConfigurationProductLine.EdsAutomation)
                {
                    ICompany company;
                    result.Check(FCompany.GetCompany(out company));

                    // Usunięcie rachunku bankowego ze wszystkich rachunków
                    bfInfo = company.BankingInfo;
                    if ((bfInfo != null) && (bfInfo.Accounts != null))
                    {
                        var accList = new List<IAccount>(bfInfo.Accounts);
                        for (int i = 0; i < accList.Count; i++)
                        {
                            if ((accList[i].Element != null) && (accList[i].Element.Id.GuidId == ba.Element.Id.GuidId))
                            {
                                accList.RemoveAt(i);
                                break;
                            }
                        }
                        bfInfo.Accounts = accList.ToArray();
                    }
                }

                // Odczytanie typu relacji słownika rachunków bankowych z systemami bankowymi
                IRelationType rTypeAccBank;
                result.Check(FRelations.GetTypeRelationByGuid(RelationTypeGuidAccountBankSystemElement, out rTypeAccBank));
                if (result.Error) return result;

                // The relations must be deleted before the dictionary element.
                // FElements_ElementChanging cancels the deletion of an account that still has a
                // bank system relation.
                using (var trans = new TransScope())
                {
                    // Usunięcie powiązań rachunku bankowego z systemami bankowymi
                    result.Check(FRelations.DeleteRelationByElementAndType(ba.Element.Id, rTypeAccBank.Id));
                    if (result.Error) return result;

                    // Zapisanie zmian w danych firmy bez rachunku bankowego który ma zostać usunięty
                    if (bfInfo != null)
                        result.Check(FBankingInfos.SaveBankingInfo(bfInfo));

                    // Usunięcie rachunku bankowego do odpowiedniego słownika
                    result.Check(FCompanyBankAccounts.RemoveAccount(bankAccountId));

                    // The scope is completed only on success. Otherwise the relation removal and
                    // the company change are not committed.
                    if (result.Success) trans.Complete();
                }

                // Both caches are cleared only after a successful removal.
                if (result)
                {
                    lock (SessionData.BankAccountsFromCompanyCache)
                        SessionData.BankAccountsFromCompanyCache.Clear();
                    lock (SessionData.BankAccountsFromDictCache)
                        SessionData.BankAccountsFromDictCache.Clear();
                }
                else if (FConfig.ConfigurationProductLine == EConfigurationProductLine.EdsDefinitions)
                {
                    // Error message friendliness
                    var fkExceptionInResult = result.GetErrors<DALSaveFKConstraintException>(true);
                    // In EdsDefinitions, a failure on the FK_Elements_Accounts constraint is
                    // replaced with a result carrying the resource messages. Other errors are
                    // returned unchanged.
                    if (fkExceptionInResult != null)
                    {
                        foreach (var excpetion in fkExceptionInResult)
                        {
                            if (excpetion.FKConstraintName == "FK_Elements_Accounts")
                            {
                                var addInfo = Resource.RemoveBankAccount_FK_Failed1 + "\n" + Resource.RemoveBankAccount_FK_Failed2;

                                result = new CResult(addInfo, excpetion);
                                result.AddInfo(addInfo);

                                break;
                            }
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
    }
}
