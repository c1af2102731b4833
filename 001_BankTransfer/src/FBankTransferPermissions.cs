using System;
using System.Collections.Generic;
using Symfonia.Common.Application;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.Users;


namespace PrilaDex.BankTransfer.Service
{

    /// <summary>
    /// Klasa udostępnia informacje o uprawnieniach obsługiwanych przez moduł przelewy elektroniczne.
    /// </summary>
    public static class FBankTransferPermissions
    {
        /// <summary>
        /// Jedyny dostęp do atrybutów sesji statycznych obecnej klasy.
        /// </summary>
        private static CSessionData SessionData
        {
            get
            {
                // The class name keys this class's state in the current session's data, so every
                // session keeps its own flags and caches.
                string name = typeof(FBankTransferPermissions).Name;
                CSessionData result =
                    FCommonServer.CurrentSession.GetData<CSessionData>(name);

                // Created on first access in a session and stored under the same key, so later
                // reads in that session get this same instance.
                if (result == null)
                {
                    result = new CSessionData();

                    FCommonServer.CurrentSession[name] = result;
                }

                return result;
            }
        }


        /// <summary>
        /// Obiekt używany do zerowania stanu warstwy e-Przelewów po wylogowaniu 
        /// użytkownika.
        /// </summary>
        private class CSessionData
        {
            /// <summary>
            /// Daje informację czy jest właśnie wykonywana inicjalizacja.
            /// </summary>
            public bool Initializing = false;

            /// <summary>
            /// Daje informację o tym czy sterownik został zainicjalizowany
            /// w danej sesji.
            /// </summary>
            public BoolLock Initialized = new BoolLock(false);

            /// <summary>
            /// Pamięć podręczna na uprawnienia do operacji.
            /// </summary>
            public Dictionary<Guid, bool> PermissionsDict =
                new Dictionary<Guid, bool>();

            /// <summary>
            /// Pamięć podręczna na identyfikatory uprawnień do operacji.
            /// </summary>
            public Dictionary<Guid, IIdentifier> OperationIdsDict =
                new Dictionary<Guid, IIdentifier>();
        }


        /// <summary>
        /// Guid rodzaju obiektu menedżera uprawnień dla tego modułu.
        /// </summary>
        public static readonly Guid OperationsElementKindGuid;


        /// <summary>
        /// Zwraca listę obsługiwanych uprawnień do operacji.
        /// </summary>
        public static class Operations
        {
            /// <summary>
            /// Umożliwia wrażanie przez operatora zgody lub odmowy na transmisję 
            /// przelewu.
            /// </summary>
            public static string AcceptTransferRightShortcut =
                "{5C24AADF-C77C-4338-9D39-5C478E22BC71}";

            /// <summary>
            /// Nazwa uprawnienia do akceptowania przelewów.
            /// </summary>
            public static string AcceptTransferRightName =
                "Akceptacja i odrzucanie przelewów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do akceptacji przelewów.
            /// </summary>
            public static string AcceptTransferRightDsc =
                "Umożliwia akceptację i odrzucanie przelewów";

            /// <summary>
            /// Umożliwia claimowanie operacji bankowych i wyciągów z usługodawcą zewnętrznym
            /// </summary>
            public static string ImportOpersAndStatementsRightShortcut = "{95F43722-FCC9-4ace-89F6-ABCE5B0CC21C}";

            /// <summary>
            /// Nazwa uprawnienia do claimowania operacji bankowych i wyciągów.
            /// </summary>
            public static string ImportOpersAndStatementsRightName = "Odbieranie operacji bankowych i wyciągów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do odbierania operacji bankowych i wyciągów
            /// </summary>
            public static string ImportOpersAndStatementsRightDsc = "Umożliwia odbieranie operacji bankowych i wyciągów";

            /// <summary>
            /// Umożliwia usuwanie operacji bankowych i wyciągów
            /// </summary>
            public static string RemoveOperationOrStatementRightShortcut = "{B2674EB2-72FD-48ea-99C1-8B2D7A3D66A7}";

            /// <summary>
            /// Nazwa uprawnienia do usuwania operacji bankowych i wyciągów.
            /// </summary>
            public static string RemoveOperationOrStatementRightName = "Usuwanie operacji bankowych i wyciągów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do usuwania operacji bankowych i wyciągów.
            /// </summary>
            public static string RemoveOperationOrStatementRightDsc = "Umożliwia usuwanie operacji bankowych i wyciągów";
                       
            /// <summary>
            /// Umożliwia modyfikację przelewów. 
            /// </summary>
            public static string EditTransferRightShortcut =
                "{E0E01442-192D-4257-9C9A-AF8EAD8C6420}";

            /// <summary>
            /// Nazwa uprawnienia do edycji przelewów.
            /// </summary>
            public static string EditTransferRightName =
                "Edycja przelewów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do edycji przelewów.
            /// </summary>
            public static string EditTransferRightDsc =
                "Umożliwia edycję przelewów";

            /// <summary>
            /// Umożliwia anulowanie zleconego przelewu.
            /// </summary>
            public static string CancelTransferRightShortcut =
                "{CBB6B05C-3D35-4bc9-B183-A6E334ABFA6A}";

            /// <summary>
            /// Nazwa uprawnienia do anulowania przelewów.
            /// </summary>
            public static string CancelTransferRightName =
                "Anulowanie przelewów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do anulowania przelewów.
            /// </summary>
            public static string CancelTransferRightDsc =
                "Umożliwia anulowanie przelewów o statusie 'Wysłany'";

            /// <summary>
            /// Umożliwia usunięcie przelewu.
            /// </summary>
            public static string RemoveTransferRightShortcut =
                "{9D781C89-1922-4e70-BA0C-AF9587134A64}";

            /// <summary>
            /// Nazwa uprawnienia do usuwania przelewów.
            /// </summary>
            public static string RemoveTransferRightName =
                "Usuwanie przelewów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do usuwania przelewów.
            /// </summary>
            public static string RemoveTransferRightDsc =
                "Umożliwia usuwanie przelewów";

            /// <summary>
            /// Umożliwia zlecenie transakcji.
            /// </summary>
            public static string OrderTransferRightShortcut =
                "{2DCFFFDC-1431-4ada-B0E0-460CED41F657}";

            /// <summary>
            /// Nazwa uprawnienia do dodawania przelewów.
            /// </summary>
            public static string OrderTransferRightName =
                "Zlecanie przelewów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do dodawania przelewów.
            /// </summary>
            public static string OrderTransferRightDsc =
                "Umożliwia zlecanie nowych przelewów";

            /// <summary>
            /// Uprawnienie do wysłania przelewu bankowego.
            /// </summary>
            public static string SendTransferRightShortcut =
                "{F9AB139C-5F7C-4535-81F5-686F624FF171}";

            /// <summary>
            /// Nazwa uprawnienia do wysyłania przelewów.
            /// </summary>
            public static string SendTransferRightName =
                "Wysyłanie przelewów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do wysyłania przelewów.
            /// </summary>
            public static string SendTransferRightDsc =
                "Umożliwia wysyłanie przelewów do systemów bankowych";
            
            /// <summary>
            /// Uprawnienie do modułu
            /// </summary>
            public static string ModuleRightShortcut =
                "{5921BC3F-A0C9-433b-A51C-CCA3A870C3FD}";
            
            /// <summary>
            /// Nazwa uprawnienia do modułu.
            /// </summary>
            public static string ModuleRightName =
                "Prawo do modułu e-Przelewy";

            
            
            /// <summary>
            /// Uprawnienie do importu przelewów.
            /// </summary>
            public static string ImportTransferRightShortcut =
                "{A0530907-861A-402c-A4FF-1A4D8A7EA648}";

            /// <summary>
            /// Nzawa uprawnienia do importu przelewów.
            /// </summary>
            public static string ImportTransferRightName =
                "Import przelewów";

            /// <summary>
            /// Dodatkowy opis do importu przelewów.
            /// </summary>
            public static string ImportTransferRightDsc =
                "Umożliwia import przelewów";

            /// <summary>
            /// Uprawnienie do eksportu przelewów.
            /// </summary>
            public static string ExportTransferRightShortcut =
                "{70b21ed6-30cd-4887-8321-eb443fc99671}";

            /// <summary>
            /// Nzawa uprawnienia do eksportu przelewów.
            /// </summary>
            public static string ExportTransferRightName =
                "Eksport przelewów";

            /// <summary>
            /// Dodatkowy opis do eksportu przelewów.
            /// </summary>
            public static string ExportTransferRightDsc =
                "Umożliwia export przelewów";

            /// <summary>
            /// Uprawnienie do edycji systemów bankowych.
            /// </summary>
            public static string EditBankSystemsRightShortcut =
                "{004A05BF-411A-4db4-8F1D-A108A492CA66}";

            /// <summary>
            /// Nzawa uprawnienia do edycji systemów bankowych.
            /// </summary>
            public static string EditBankSystemsRightName =
                "Edycja systemów bankowych";

            /// <summary>
            /// Dodatkowy opis do edycji systemów bankowych.
            /// </summary>
            public static string EditBankSystemsRightDsc =
                "Umożliwia dodawanie, modyfikacje i usuwanie systemów bankowych";


            /// <summary>
            /// Uprawnienie do edycji rachunków bankowych.
            /// </summary>
            public static string EditBankAccountsRightShortcut =
                "{91CF32B9-739F-46e5-A7A6-F01EE263FB3E}";

            /// <summary>
            /// Nzawa uprawnienia do edycji rachunków bankowych.
            /// </summary>
            public static string EditBankAccountsRightName =
                "Edycja rachunków bankowych";

            /// <summary>
            /// Dodatkowy opis do edycji rachunków bankowych.
            /// </summary>
            public static string EditBankAccountsRightDsc =
                "Umożliwia dodawanie, modyfikacje i usuwanie rachunków bankowych";

            /// <summary>
            /// Uprawnienie do e-Przelewów bankowego.
            /// </summary>
            public static string TransferRightShortcut =
                "{7CF1E480-5648-49b4-B829-FFD6E684FE16}";

            /// <summary>
            /// Nazwa uprawnienia do e-Przelewów
            /// </summary>
            public static string TransferRightName =
                "Prawo do e-Przelewów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do e-Przelewów
            /// </summary>
            public static string TransferRightDsc =
                "Umożliwia dostęp do funkcjonalności e-Przelewów";

            /// <summary>
            /// Uprawnienie do powiązania
            /// </summary>
            public static string LinkingTransfersRightShortcut =
                "{6C83CB2E-EA53-4ec5-905C-EDB81CD87C57}";

            /// <summary>
            /// Nazwa uprawnienia do powiązania
            /// </summary>
            public static string LinkingTransfersRightName =
                "Łączenie przelewów z operacjami";

            /// <summary>
            /// Dodatkowy opis uprawnienia do powiązania
            /// </summary>
            public static string LinkingTransfersRightDsc =
                "Umożliwia łączenie przelewów z operacjami bankowymi";

            /// <summary>
            /// Uprawnienie do dostępu do wyciągów i operacji bankowych.
            /// </summary>
            public static string AccessToStatementsAndOpersRightShortcut =
                "{BC8D1692-F129-41ca-BB7A-6D154859A749}";

            /// <summary>
            /// Nazwa uprawnienia do dostępu do wyciągów i operacji.
            /// </summary>
            public static string AccessToStatementsAndOpersRightName =
                "Dostęp do wyciągów i operacji";

            /// <summary>
            /// Dodatkowy opis uprawnienia do dostępu do wyciągów i operacji.
            /// </summary>
            public static string AccessToStatementsAndOpersRightDsc =
                "Dostęp do dokumentów typu: Wyciagi bankowe i Operacje bankowe";

            /// <summary>
            /// Uprawnienie do dostępu do przelewów.
            /// </summary>
            public static string AccessToTransfersRightShortcut =
                "{FB3535B0-B00A-4189-B930-040567D4E12D}";

            /// <summary>
            /// Nazwa uprawnienia do dostępu do przelewów.
            /// </summary>
            public static string AccessToTransfersRightName =
                "Dostęp do przelewów";

            /// <summary>
            /// Dodatkowy opis uprawnienia do dostępu do przelewów.
            /// </summary>
            public static string AccessToTransfersRightDsc =
                "Dostęp do dokumentów typu: Przelewy";
            
            
            

                        
            /// <summary>
            /// GUID uprawnienia AcceptTransferRightShortcut.
            /// </summary>
            public static Guid AcceptTransferRightGuid =
                new Guid(AcceptTransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia ImportOpersAndStatementsRightShortcut.
            /// </summary>
            public static Guid ImportOpersAndStatementsRightGuid = new Guid(ImportOpersAndStatementsRightShortcut);

            /// <summary>
            /// GUID uprawnienia RemoveOperationOrStatementRightShortcut.
            /// </summary>
            public static Guid RemoveOperationOrStatementRightGuid = new Guid(RemoveOperationOrStatementRightShortcut);

            /// <summary>
            /// GUID uprawnienia EditTransferRightShortcut.
            /// </summary>
            public static Guid EditTransferRightGuid =
                new Guid(EditTransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia CancelTransferRightShortcut.
            /// </summary>
            public static Guid CancelTransferRightGuid =
                new Guid(CancelTransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia RemoveTransferRightShortcut.
            /// </summary>
            public static Guid RemoveTransferRightGuid =
                new Guid(RemoveTransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia OrderTransferRightShortcut.
            /// </summary>
            public static Guid OrderTransferRightGuid =
                new Guid(OrderTransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia SendTransferRightShortcut.
            /// </summary>
            public static Guid SendTransferRightGuid =
                new Guid(SendTransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia ModuleRightShortcut.
            /// </summary>
            public static Guid ModuleRightGuid =
                new Guid(ModuleRightShortcut);

            /// <summary>
            /// GUID uprawnienia ImportTransferRightShortcut.
            /// </summary>
            public static Guid ImportTransferRightGuid =
                new Guid(ImportTransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia ExportTransferRightShortcut.
            /// </summary>
            public static Guid ExportTransferRightGuid =
                new Guid(ExportTransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia EditBankSystemsRightShortcut.
            /// </summary>
            public static Guid EditBankSystemsRightGuid =
                new Guid(EditBankSystemsRightShortcut);

            /// <summary>
            /// GUID uprawnienia EditBankAccountsRightShortcut.
            /// </summary>
            public static Guid EditBankAccountsRightGuid =
                new Guid(EditBankAccountsRightShortcut);

            /// <summary>
            /// GUID uprawnienia do TransferRightShortcut.
            /// </summary>
            public static Guid TransferRightGuid =
                new Guid(TransferRightShortcut);

            /// <summary>
            /// GUID uprawnienia do LinkingTransfersRightShortcut.
            /// </summary>
            public static Guid LinkingTransfersRightGuid =
                new Guid(LinkingTransfersRightShortcut);

            /// <summary>
            /// GUID uprawnienia AccessToStatementsAndOpersRightShortcut.
            /// </summary>
            public static Guid AccessToStatementsAndOpersRightGuid =
                new Guid(AccessToStatementsAndOpersRightShortcut);

            /// <summary>
            /// GUID uprawnienia AccessToTransfersRightShortcut.
            /// </summary>
            public static Guid AccessToTransfersRightGuid =
                new Guid(AccessToTransfersRightShortcut);



            /// <summary>
            /// Operacja modułu z poprawioną kolejnością parametrów.
            /// </summary>
            public sealed class TransferModuleOperation :
                FourElementContainer<Guid, string, string, string>
            {
                /// <summary>
                /// Konstruktor domyślny.
                /// </summary>
                /// <param name="operGuid">GUID operacji.</param>
                /// <param name="shortcut">Skrót już zserializowany.</param>
                /// <param name="name">Nazwa operacji.</param>
                /// <param name="dsc">Opis operacji.</param>
                public TransferModuleOperation(Guid operGuid, string shortcut,
                                               string name, string dsc) :
                    base(operGuid, shortcut, name, dsc)
                { }

                /// <summary>
                /// Identyfikator operacji.
                /// </summary>
                public Guid GUID
                {
                    // Param1 to Param4 follow the constructor order: GUID, shortcut, name,
                    // description.
                    get { return this.Param1; }
                }

                /// <summary>
                /// Skrót uprawnienia.
                /// </summary>
                public string Shortcut
                {
                    // Holds the shortcut string the GUID was parsed from, not a second identifier.
                    get { return this.Param2; }
                }

                /// <summary>
                /// Nazwa operacji.
                /// </summary>
                public string Name
                {
                    get { return this.Param3; }
                }

                /// <summary>
                /// Opis operacji.
                /// </summary>
                public string Dsc
                {
                    get { return this.Param4; }
                }
            }

            
            /// <summary>
            /// Umożliwia operację TransferRight podzieloną na moduły
            /// </summary>
            public static TransferModuleOperation[] ModuleOperations
            {
                get
                {
                    // The ERP line gets 13 operations. It leaves out TransferRight and
                    // EditBankAccountsRight, and AcceptTransferRight comes first.
                    if (FConfig.ConfigurationProductLine == EConfigurationProductLine.ERP)
                    {
                        // A new array and new entries are built on every read, so callers may
                        // change the result without touching other callers.
                        return new TransferModuleOperation[]
                        {
                            new TransferModuleOperation(AcceptTransferRightGuid, AcceptTransferRightShortcut, AcceptTransferRightName, AcceptTransferRightDsc),
                            new TransferModuleOperation(ImportOpersAndStatementsRightGuid, ImportOpersAndStatementsRightShortcut, ImportOpersAndStatementsRightName, ImportOpersAndStatementsRightDsc),
                            new TransferModuleOperation(RemoveOperationOrStatementRightGuid, RemoveOperationOrStatementRightShortcut, RemoveOperationOrStatementRightName, RemoveOperationOrStatementRightDsc),
                            new TransferModuleOperation(EditTransferRightGuid, EditTransferRightShortcut, EditTransferRightName, EditTransferRightDsc),
                            new TransferModuleOperation(CancelTransferRightGuid, CancelTransferRightShortcut, CancelTransferRightName, CancelTransferRightDsc),
                            new TransferModuleOperation(RemoveTransferRightGuid, RemoveTransferRightShortcut, RemoveTransferRightName, RemoveTransferRightDsc),
                            new TransferModuleOperation(OrderTransferRightGuid, OrderTransferRightShortcut, OrderTransferRightName, OrderTransferRightDsc),
                            new TransferModuleOperation(SendTransferRightGuid, SendTransferRightShortcut, SendTransferRightName, SendTransferRightDsc),
                            new TransferModuleOperation(ImportTransferRightGuid, ImportTransferRightShortcut, ImportTransferRightName, ImportTransferRightDsc),
                            new TransferModuleOperation(EditBankSystemsRightGuid, EditBankSystemsRightShortcut, EditBankSystemsRightName, EditBankSystemsRightDsc),
                            new TransferModuleOperation(LinkingTransfersRightGuid, LinkingTransfersRightShortcut, LinkingTransfersRightName, LinkingTransfersRightDsc),
                            new TransferModuleOperation(AccessToStatementsAndOpersRightGuid, AccessToStatementsAndOpersRightShortcut, AccessToStatementsAndOpersRightName, AccessToStatementsAndOpersRightDsc),
                            new TransferModuleOperation(AccessToTransfersRightGuid, AccessToTransfersRightShortcut, AccessToTransfersRightName, AccessToTransfersRightDsc)
                        };
                    }

                    // Every other product line gets all 15 operations, with TransferRight first
                    // and EditBankAccountsRight placed before EditBankSystemsRight.
                    return new TransferModuleOperation[]
                    {
                        new TransferModuleOperation(TransferRightGuid, TransferRightShortcut, TransferRightName, TransferRightDsc),
                        new TransferModuleOperation(AcceptTransferRightGuid, AcceptTransferRightShortcut, AcceptTransferRightName, AcceptTransferRightDsc),
                        new TransferModuleOperation(ImportOpersAndStatementsRightGuid, ImportOpersAndStatementsRightShortcut, ImportOpersAndStatementsRightName, ImportOpersAndStatementsRightDsc),
                        new TransferModuleOperation(RemoveOperationOrStatementRightGuid, RemoveOperationOrStatementRightShortcut, RemoveOperationOrStatementRightName, RemoveOperationOrStatementRightDsc),
                        new TransferModuleOperation(EditTransferRightGuid, EditTransferRightShortcut, EditTransferRightName, EditTransferRightDsc),
                        new TransferModuleOperation(CancelTransferRightGuid, CancelTransferRightShortcut, CancelTransferRightName, CancelTransferRightDsc),
                        new TransferModuleOperation(RemoveTransferRightGuid, RemoveTransferRightShortcut, RemoveTransferRightName, RemoveTransferRightDsc),
                        new TransferModuleOperation(OrderTransferRightGuid, OrderTransferRightShortcut, OrderTransferRightName, OrderTransferRightDsc),
                        new TransferModuleOperation(SendTransferRightGuid, SendTransferRightShortcut, SendTransferRightName, SendTransferRightDsc),                    
                        new TransferModuleOperation(ImportTransferRightGuid, ImportTransferRightShortcut, ImportTransferRightName, ImportTransferRightDsc),
                        new TransferModuleOperation(EditBankAccountsRightGuid, EditBankAccountsRightShortcut, EditBankAccountsRightName, EditBankAccountsRightDsc),
                        new TransferModuleOperation(EditBankSystemsRightGuid, EditBankSystemsRightShortcut, EditBankSystemsRightName, EditBankSystemsRightDsc),
                        new TransferModuleOperation(LinkingTransfersRightGuid, LinkingTransfersRightShortcut, LinkingTransfersRightName, LinkingTransfersRightDsc),
                        new TransferModuleOperation(AccessToStatementsAndOpersRightGuid, AccessToStatementsAndOpersRightShortcut, AccessToStatementsAndOpersRightName, AccessToStatementsAndOpersRightDsc),
                        new TransferModuleOperation(AccessToTransfersRightGuid, AccessToTransfersRightShortcut, AccessToTransfersRightName, AccessToTransfersRightDsc)
                    };
                }
            }
        }


        /// <summary>
        /// Statyczny konstruktor.
        /// </summary>
        static FBankTransferPermissions()
        {
            // Assigned once when the type is initialised, so the readonly field never changes
            // afterwards.
            OperationsElementKindGuid = new Guid("{852BE6F6-B253-478e-AA6C-35A0499F5021}");
            // Runs once per type initialisation. From here on, every session opened afterwards
            // reaches FCommonServer_SessionOpened.
            FCommonServer.SessionOpened += new EventHandler<SessionArgs>(FCommonServer_SessionOpened);
        }


        /// <summary>
        /// Zdarzenie reagujące na otwarcie nowej sesji.
        /// </summary>
        /// <param name="sender">Nadawca zdarzenia.</param>
        /// <param name="e">Parametry.</param>
        private static void FCommonServer_SessionOpened(object sender, SessionArgs e)
        {
            // These subscriptions are made on every SessionOpened event, not once per type.
            DALFRegistration.RegisterEntitiesEvent +=
                                new DALFRegistration.RegisterEntitiesEventHandler(DALFRegistration_RegisterEntitiesEvent);
            // Logon and logoff lead to the handlers below, which clear the per-session permission
            // cache.
            FLoginService.UserLoggedOn +=
                new ResultEventHandler<EventArgs>(FApplication_UserLoggedOn);
            FLoginService.UserLoggedOff +=
                new ResultEventHandler<EventArgs>(FApplication_UserLoggedOff);
        }


        /// <summary>
        /// Metoda aktualizująca obiekty pamięci podręcznej. 
        /// </summary>
        /// <param name="e">Parametry</param>
        /// <returns>Informacja o wyniku</returns>
        private static IResult DALFRegistration_RegisterEntitiesEvent(DALFRegistration.RegisterEntitiesEventArgs e)
        {
            // Only returns a result named after the event. Nothing is registered or refreshed
            // here.
            CResult result = new CResult("FBankOperations.DALFRegistration_RegisterEntitiesEvent");
            return result;
        }


        /// <summary>
        /// Inicjalizacja sterownika.
        /// </summary>
        /// <returns>Wynik inicjalizacji.</returns>
        public static IResult Initialize()
        {
            // Returned unchanged when the service is already initialised or initialisation is in
            // progress.
            CResult result = CResult.New("Inicjalizacja serwisu uprawnień dla przelewów elektronicznych");

            // Locking on the session's Initialized object makes Initialize and Deinitialize take
            // turns within one session. SessionData gives the same instance on each read in a
            // session, so both methods lock the same object.
            lock (SessionData.Initialized)
            {
                #region Sprawdzenie czy sterownik nie jest już zainicjalizowany.

                // BoolLock is read here as a bool through its conversion. A second call after a
                // successful one does nothing.
                if (SessionData.Initialized)
                {
                    return result;
                }

                #endregion


                // A C# lock can be re-entered by the thread that holds it. A nested call made on
                // the same thread during initialisation would get past the lock, so this flag is
                // what stops it.
                if (SessionData.Initializing)
                {
                    return result;
                }

                // Errors are added to the result instead of thrown, so callers must check the
                // result to learn that initialisation failed.
                try
                {
                    // Set before any work, so a nested call on this thread returns at the check
                    // above.
                    SessionData.Initializing = true;


                    // Nasłuchujemy dla zdarzenia PermissionsChanged podającego informację
                    // na temat zmodyfikowanych uprawnień.
                    FPermissions.PermissionsChanged +=
                        new ResultEventHandler<PermissionsChangedEventArgs>(FPermissions_PermissionsChanged);


                    // This is the same lock IsPermissionGranted and the logon and logoff handlers
                    // take around the caches, so the clear never overlaps a lookup that holds it.
                    lock (SessionData)
                    {
                        #region Zerujemy wewnętrzne obiekty pamięci podręcznej sterownika.

                        // Only the operation-id cache is cleared here. The per-user permission
                        // cache is cleared on logon, on logoff and when permissions change.
                        SessionData.OperationIdsDict.Clear();

                        #endregion
                    }


                    // Set only after the subscription and the clear have finished. If an exception
                    // is thrown first, the state stays false.
                    SessionData.Initialized.State = true;
                }
                catch (Exception ex)
                {
                    // The exception is recorded in the result, and Initialized keeps its previous
                    // value.
                    result.Add(ex);
                }
                finally
                {
                    // Always reset, even after an exception, so the next Initialize or
                    // Deinitialize call is not turned away as if work were still in progress.
                    SessionData.Initializing = false;
                }
            }

            return result;
        }


        /// <summary>
        /// Wycofanie inicjalizacji sterownika.
        /// </summary>
        /// <returns>Wynik deinicjalizacji.</returns>
        public static IResult Deinitialize()
        {
            // Validation with no parameters only gives a result to return or add errors to.
            CResult result = SCTParamsValidator.Validate("Deinicjalizacja serwisu uprawnień dla przelewów elektronicznych");


            // Same lock object as Initialize, so deinitialisation cannot interleave with
            // initialisation in the same session.
            lock (SessionData.Initialized)
            {
                // Nothing to undo when the service was never initialised in this session.
                if (!SessionData.Initialized)
                {
                    return result;
                }

                // Same re-entrancy guard as in Initialize. The flag is shared by both methods.
                if (SessionData.Initializing)
                {
                    return result;
                }

                // Errors are added to the result instead of thrown.
                try
                {
                    // Blocks a nested Initialize or Deinitialize on this thread until the finally
                    // block runs.
                    SessionData.Initializing = true;

                    // Odpuszczamy nasłuchiwanie na zdarzenie PermissionsChanged.
                    FPermissions.PermissionsChanged -=
                        new ResultEventHandler<PermissionsChangedEventArgs>(FPermissions_PermissionsChanged);


                    // Same lock as every other read and write of the caches.
                    lock (SessionData)
                    {
                        #region Czyścimy pamięć podręczną sterownika.

                        // The permission cache is left as is. Logoff and permission-change
                        // handling clear it.
                        SessionData.OperationIdsDict.Clear();

                        #endregion
                    }


                    // Cleared only after unsubscribing succeeded. After an exception, the service
                    // still counts as initialised.
                    SessionData.Initialized.State = false;
                }
                catch (Exception ex)
                {
                    result.Add(ex);
                }
                finally
                {
                    // Always reset, so later calls are not rejected after a failure.
                    SessionData.Initializing = false;
                }
            }

            return result;
        }


        /// <summary>
        /// Inicjalizacja statyczna not używana.
        /// </summary>
        public static void StaticConstruct()
        {
        }


        /// <summary>
        /// Method registering in DocumentsSystem overrides check for some operations
        /// </summary>
        /// <returns></returns>
        public static IResult RegisterInDocumentsSystem()
        {
            // Errors from either registration go into this result. An exception stops the rest of
            // the registration.
            CResult result = CResult.New("FBankTransferPermissions.RegisterInDocumentsSystem");

            try
            {
                // Registers shortcut strings, not GUIDs. The order-transfer shortcut is given a
                // list that holds only the edit-transfer shortcut.
                PrilaDex.DocumentsSystem.Services.DocumentsSystemManager.RegisterSaveDocumentPermissionOverride(Operations.OrderTransferRightShortcut,
                                                                                                               new List<string>() { Operations.EditTransferRightShortcut });

                // The handler receives a method group, so FBankTransfer decides the
                // save-permission GUID for each document type.
                PrilaDex.DocumentsSystem.Services.DocumentsSystemManager.RegisterSaveDocumentPermissionCheckByDocumentTypeHandlers(FBankTransfer.GetSaveDocumentPermissionGuid);
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }
        

        /// <summary>
        /// Reakcja na zalogowanie użytkownika.
        /// </summary>
        /// <param name="e">Brak</param>
        /// <returns>Informacja o możliwych błędach.</returns>
        private static IResult FApplication_UserLoggedOn(object sender, EventArgs e)
        {
            CResult result = new CResult("FApplication_UserLoggedOff");

            // Exceptions are kept in the result, so the logon event receives an error result
            // instead of an exception.
            try
            {
                // Clearing the cached grants on logon means answers cached for the previous user
                // are never given to the new one. The operation-id cache is kept because it maps
                // GUIDs to operations and does not depend on the user.
                lock (SessionData)
                {
                    SessionData.PermissionsDict.Clear();
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }


            /// <summary>
        /// Reakcja na wylogowanie użytkownika.
        /// </summary>
        /// <param name="e">Brak</param>
        /// <returns>Informacja o możliwych błędach.</returns>
        private static IResult FApplication_UserLoggedOff(object sender, EventArgs e)
        {
            // The result is returned to the logoff event, with any exception kept in it.
            CResult result = new CResult("FApplication_UserLoggedOff");

            try
            {
                //Zeruję cały obiekt pamięci podręcznej na uprawnienia użytkownika
                //dla poprzedniej sesji.
                lock(SessionData)
                {
                    // Same lock as IsPermissionGranted, so a lookup cannot add an entry for the
                    // leaving user while the cache is being cleared.
                    SessionData.PermissionsDict.Clear();
                }

            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }


        /// <summary>
        /// Metoda instalacji modułu. Odbywa się fizyczny zapis danych o modułach sterowników
        /// w bazie danych.
        /// </summary>
        /// <param name="installParams">Parametry instalacji.</param>
        /// <returns>Wynik operacji instalacji.</returns>
        public static IResult Install(IModuleInstallParams installParams)
        {
            // Installation writes nothing. It only returns a result named after the step.
            return new CResult("FBankOperations.Install");
        }


        /// <summary>
        /// Reakcja na wykrycie zmiany uprawnień.
        /// </summary>
        /// <param name="sender">Nadawca zdarzenia.</param>
        /// <param name="args">Zdarzenia zawierające informację o tym 
        /// jacy użytkownicy lub grupy użytkowników mają uprawnienia anulowane.</param>
        /// <returns>Rezultat.</returns>
        private static IResult FPermissions_PermissionsChanged(object sender, PermissionsChangedEventArgs args)
        {
            // Any exception from the login check or from clearing the cache is kept in the result.
            CResult result = new CResult("FPermissions_PermissionsChanged");

            try
            {
                #region Sprawdzenie czy jakiś użytkownik jest aktualnie zalogowany.

                // Gdy ktoś jest zalogowany to będą zerowane pamięci podręczne.
                if (!FLoginService.IsAnyUserLoggedIn())
                {
                    // With nobody logged in, the cache is left as is. The next logon clears it
                    // anyway.
                    return result;
                }

                #endregion


                // Zeruję pamięć podręczną.
                SessionData.PermissionsDict.Clear();
            }
            catch (Exception ex)
            {
                // An exception here leaves the cache as it was, and the error goes back through
                // the result.
                result.Add(ex);
            }

            return result;
        }


        /// <summary>
        /// Sprawdzenie czy bieżący użytkownik posiada uprawnienie do danej operacji.
        /// </summary>
        /// <param name="operationGuid">GUID uprawnienia.</param>
        /// <param name="granted">Informacja czy uprawnienia występuje.</param>
        /// <returns>Informacja o błędach.</returns>
        public static IResult IsPermissionGranted(Guid operationGuid,
                                                  out bool granted)
        {
            // Assigned first so that every early return and every error path reports the
            // permission as not granted.
            granted = false;

            // Guid.Empty is rejected before any lookup, so it never becomes a key in either cache.
            CResult result = SCTParamsValidator.Validate("Weryfikacja uprawnienia użytkownika",
                new CParamValidator("operationGuid", operationGuid, Guid.Empty));

            if (!result.Success)
            {
                return result;
            }


            try
            {
                // Both locks are held for the whole lookup. The logon lock is taken first, then
                // the application-state lock.
                using (FLoginService.AcquireLogonLockIf(true))
                using (FApplication.AcquireStateLockIf(ApplicationState.ApplicationInitialized))
                {
                    IIdentifier userId;


                    // If the current user cannot be read, the error is returned and granted stays
                    // false.
                    if (!result.Check(FLoginService.GetCurrentUserIdWithoutLogon(out userId)).Success)
                    {
                        return result;
                    }


                    // With no user id, the result still counts as a success but granted stays
                    // false. Nothing is cached, so the question is asked again once a user logs
                    // on.
                    if (CIdentifier.IsNullOrEmpty(userId))
                    {
                        return result;
                    }


                    // The check and the later Add run under one lock, so two threads cannot both
                    // miss and add the same key, which would throw.
                    lock (SessionData)
                    {
                        #region Szukam wpisu na temat uprawnienia w pamięci podręcznej.

                        // The cache holds false answers as well as true ones, so a denied
                        // permission is not asked again until the cache is cleared.
                        if (SessionData.PermissionsDict.ContainsKey(operationGuid))
                        {
                            granted = SessionData.PermissionsDict[operationGuid];
                        }
                        else
                        {
                            // Overwritten below from OperationIdsDict, which by then always holds
                            // the GUID.
                            IIdentifier operationId = CIdentifier.Empty;


                            // Sprawdzamy czy dla tego uprawnienia istnieje wpis w cache.
                            // Jeżeli nie to zaciągamy informację na temat tej operacji.
                            if (!SessionData.OperationIdsDict.ContainsKey(operationGuid))
                            {
                                IOperation operation;


                                // If the lookup fails, nothing is cached in either dictionary, so
                                // the next call tries again.
                                if (!result.Check(FEKOperations.GetOperation(new CIdentifier(operationGuid), out operation)).Success)
                                {
                                    return result;
                                }


                                // An operation that is not found is stored as an empty identifier,
                                // so the lookup is not repeated for that GUID.
                                if (operation != null)
                                {
                                    SessionData.OperationIdsDict.Add(operationGuid, operation.Id);
                                }
                                else
                                {
                                    // For an empty identifier, the GUID itself is wrapped and
                                    // passed to VerifyAccess below.
                                    SessionData.OperationIdsDict.Add(operationGuid, CIdentifier.Empty);
                                }
                            }


                            // Szukamy informacji o identyfikatorze uprawnienia.
                            operationId = SessionData.OperationIdsDict[operationGuid];


                            // Odpytywujemy serwer na temat uprawnienia. Nie wpadamy w pętlę nieskończoną,
                            // gdyż w pamięci podręcznej są wpisane także identyfikatory operacji
                            // odwzorowujące nieistniejące uprawnienia.
                            if (result.Check(FOPermissions.VerifyAccess(userId, out granted,
                                                                        !CIdentifier.IsNullOrEmpty(operationId) ? operationId : new CIdentifier(operationGuid))).Success)
                            {
                                // Only a successful verification is cached. After a failed one the
                                // answer is not stored, and the next call asks the server again.
                                SessionData.PermissionsDict.Add(operationGuid, granted);
                            }
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes into the result. The caller must check the result, because
                // granted then keeps the last value assigned to it.
                result.Add(ex);
            }

            return result;
        }


        /// <summary>
        /// Metoda operująca na sterowniku.
        /// </summary>
        /// <param name="upgradeParams">Parametry</param>
        /// <returns>Informacja o wyniku na ewentualne błędy</returns>
        public static IResult Upgrade(IModuleUpgradeParams upgradeParams)
        {
            // Upgrading does nothing here and only returns a result named after the step.
            return new CResult("FBankOperations.Upgrade");
        }
    }
}
