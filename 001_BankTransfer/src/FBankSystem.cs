/*
 * Manages the bank systems stored as tree-structure elements under one fixed element kind:
 * installing that kind, reading, saving and removing bank systems, and keeping them in step with
 * the bank formats supplied by the format plugin. Install and Upgrade both end by calling
 * GenerateBankSystems, which builds one bank system for each pairing of a statement-import format
 * with a transfer-export format in each bank/complement group. Upgrade first runs id conversions
 * for the module versions it is upgrading to. Initialize and Deinitialize only toggle flags kept
 * in per-session data. Reads wrap elements into CBankSystem objects, and writes go through
 * _SaveBankSystem, which always restamps the element kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using Symfonia.Authorization.Application.Service;

using PrilaDex.BankTransfer.Service.DocumentSystem;


using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.DAL;


namespace PrilaDex.BankTransfer.Service
{
	/// <summary>
	/// Metody dla systemu bankowego
	/// </summary>
    public static class FBankSystem
    {
        /// <summary>
        /// Obiekt danych sesji modułu
        /// </summary>
        private static CSessionData SessionData
        {
            // Lazily creates the data object, so the first access in a session always returns a
            // usable instance; later accesses in the same session get that same object back.
            get
            {
                // The session key is the class name, so each session holds exactly one
                // CSessionData for this class.
                string cKeyName = typeof(FBankSystem).Name;

                // pobranie obiektu danych z aktualnej sesji
                CSessionData oCSessionData = FCommonServer.CurrentSession.GetData<CSessionData>(cKeyName);

                // jeżeli nie ma to tworzymy obiekt danych
                if (oCSessionData == null)
                {
                    // The new object is stored back into the session right away, so the flags set
                    // by Initialize persist between calls in the same session.
                    oCSessionData = new CSessionData();

                    // zapis obiektu danych do sesji
                    FCommonServer.CurrentSession[cKeyName] = oCSessionData;
                }

                return oCSessionData;
            }
        }

        /// <summary>
        /// Maksymalna liczba przelewów
        /// </summary>
        public const int MaxValueForTransferQuantity = 1000;

        /// <summary>
        /// Guid elementu struktury drzewa bedacego slownikiem systemow bankowych
        /// </summary>
        public static Guid BankSystemEKGuid => new Guid("{6C6268B0-29A1-4e64-B713-A50865F5F6B2}");


        #region Metody instalacyjne oraz inizjalizujące moduł


        /// <summary>
        /// Zainstalowanie systemow bankowych
        /// </summary>
        /// <returns>Wynik operacji</returns>
        public static IResult Install()
        {
            // Errors are collected in the result object and not thrown; callers must inspect the
            // returned result.
            var oResult = new CResult(ServicesRes.Install_FBankSystem);
            try
            {
                // sprawdzenie, czy jest juz typ elementu struktury drzewa bedacego slownikiem systemow bankowych
                bool bExist;
                // Installation is idempotent. When the element kind already exists, nothing is
                // created and no bank systems are generated.
                oResult.Check(FElementKind.ElementKindExistsByGuid(BankSystemEKGuid, out bExist));
                if (oResult.Error)
                {
                    return oResult;
                }

                // tworzymy typ elementu, pod którym będą systemy bankowe
                IElementKind eBankSystemEK = null;
                // Bank systems are generated only together with a freshly created element kind. On
                // reinstall over an existing kind, new formats get their systems through Upgrade
                // instead.
                if (!bExist)
                {
                    oResult.Check(FElementKind.NewElementKind(out eBankSystemEK));
                    if (oResult.Error)
                    {
                        return oResult;
                    }

                    // The fixed Guid serves both as the element kind's id and, in text form, as
                    // its shortcut, so later lookups by BankSystemEKGuid find this kind.
                    eBankSystemEK.Name = Resource.BankSystemName;
                    eBankSystemEK.Shortcut = BankSystemEKGuid.ToString();
                    eBankSystemEK.Id.GuidId = BankSystemEKGuid;
                    eBankSystemEK.Owner = "EPF";
                    oResult.Check(FElementKind.SaveElementKind(eBankSystemEK));

                    // Generation runs after the save whether or not the save recorded an error,
                    // because oResult.Check does not stop execution here.
                    oResult.Check(GenerateBankSystems());
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from generation, is turned into an error entry on
                // the result rather than propagated.
                oResult.Add(ex);
            }

            return oResult;
        }

        /// <summary>
        /// Uaktualnienie systemow bankowych
        /// </summary>
        public static IResult Upgrade(Symfonia.Common.Defs.IModuleUpgradeParams upgradeParams)
        {
            // Every conversion result and the generation result are gathered into this one result
            // object.
            var oResult = new CResult("Upgrade");
            try
            {
                // The version conversions run in ascending order. Each one reloads the systems
                // from the store, so a later step sees what earlier steps saved.
                if (upgradeParams.UpgradingModuleToVersion(new Version(13, 10)))
                {
                    oResult.Check(UpgradeBankSystems_13_10());
                }

                if (upgradeParams.UpgradingModuleToVersion(new Version(20, 0)))
                {
                    oResult.Check(UpgradeBankSystems_20_0());
                }

                if (upgradeParams.UpgradingModuleToVersion(new Version(21, 0)))
                {
                    oResult.Check(UpgradeBankSystems_21_0());
                }

                // Generation runs on every upgrade, whatever the target version, so systems for
                // newly added bank formats are created at that point.
                oResult.Add(GenerateBankSystems());
            }
            catch (Exception ex)
            {
                oResult.Add(ex);
            }

            return oResult;
        }


        /// <summary>
        /// Metoda inicjalizujaca obiekt globalny FBankSystem.
        /// </summary>
        /// <returns></returns>
        public static IResult Initialize()
        {
            // Initialization does nothing but set a flag in the session data. It can be called
            // repeatedly, and GenerateBankSystems calls it every time it runs.
            var oResult = new CResult(ServicesRes.Initialize_FBankSystem);

            // The lock is taken on the session's Initialized object. Calls within one session are
            // serialized, while different sessions do not block each other.
            lock (SessionData.Initialized)
            {
                // A second call, or a reentrant call made while initialization is under way,
                // returns success at once without changing anything.
                if (SessionData.Initialized == true || SessionData.Initializing == true)
                {
                    return oResult;
                }

                try
                {
                    // Initializing marks the in-progress window, and the finally block clears it
                    // even if setting the state throws.
                    SessionData.Initializing = true;
                    SessionData.Initialized.State = true;
                }
                finally
                {
                    SessionData.Initializing = false;
                }
            }

            return oResult;
        }

        /// <summary>
        /// Metoda deinicjalizacji obiektu globalnego FBankSystem
        /// </summary>
        /// <returns></returns>
        public static IResult Deinitialize()
        {
            // Deinitialize mirrors Initialize. It returns without changes when the module was
            // never initialized or is being initialized right now.
            var oResult = SCTParamsValidator.Validate(ServicesRes.Deinitialize_FBankSystem);

            lock (SessionData.Initialized)
            {
                // Not initialized yet, so there is nothing to undo.
                if (SessionData.Initialized == false)
                {
                    return oResult;
                }

                // This guards against running at the same moment as an initialization in the same
                // session.
                if (SessionData.Initializing == true)
                {
                    return oResult;
                }

                try
                {
                    SessionData.Initializing = true;
                    // Only the flag is cleared. No other session state is released here.
                    SessionData.Initialized.State = false;
                }
                catch (Exception ex)
                {
                    oResult.Add(ex);
                }
                finally
                {
                    SessionData.Initializing = false;
                }

            }

            return oResult;
        }
        #endregion



        #region Metody zarzadzajace systemami bankowymi

        /// <summary>
        /// Pobranie systemu bankowego
        /// </summary>
        /// <param name="bankSystemId">Identyfikator systemu bankowego</param>
        /// <param name="bankSystem">Zwracany obiekt z danymi systemu bankowego</param>
        /// <returns>Wynik operacji</returns>
        public static IResult GetBankSystem(IIdentifier bankSystemId, out IBankSystem bankSystem)
        {
            var oResult = new CResult("Pobranie systemu bankowego");

            // bankSystem stays null unless the element is found. A missing element with no error
            // gives a successful result and a null output.
            bankSystem = null;

            IElement eElement;
            oResult.Check(FElements.GetElement(bankSystemId, out eElement));
            // A null element combined with a success result means "not found"; callers must check
            // the out parameter as well as the result.
            if (oResult.Error || eElement == null)
            {
                return oResult;
            }

            bankSystem = new CBankSystem();

            // The element kind is stamped onto the loaded element so that later saves through this
            // object file it under the bank-system kind.
            eElement.ElementKind = new CIdentifier(BankSystemEKGuid);
            bankSystem.Element = eElement;

            return oResult;
        }

        /// <summary>
        /// Pobranie systemu bankowego na podstawie nazwy
        /// </summary>
        /// <param name="bankSystemName">Nazwa systemu bankowego</param>
        /// <param name="bankSystem">Zwracany obiekt z danymi systemu bankowego</param>
        /// <returns>Wynik operacji</returns>
        public static IResult GetBankSystemByName(string bankSystemName, out IBankSystem bankSystem)
        {
            var oResult = new CResult("Pobranie systemu bankowego na podstawie nazwy");

            bankSystem = null;

            DREnumerable<CElement> drElements; 
            // This loads every element of the bank-system kind and filters by name in memory. The
            // cost grows with the number of bank systems.
            oResult.Check(FElements.GetElements(new CIdentifier(BankSystemEKGuid), out drElements));

            if (oResult.Error)
            {
                return oResult;
            }
            using (drElements)
            {
                foreach (var eElement in drElements)
                {
                    // The name match ignores case by lower-casing both sides. For example, "ING"
                    // matches "ing". The first match in enumeration order wins, and a null name or
                    // title would throw.
                    if (eElement.Title.ToLower() == bankSystemName.ToLower())
                    {
                        bankSystem = new CBankSystem();

                        eElement.ElementKind = new CIdentifier(BankSystemEKGuid);
                        bankSystem.Element = eElement;

                        // Returning inside the using block still disposes the element reader.
                        return oResult;
                    }

                }
            }

            return oResult;
        }

        /// <summary>
        /// Pobranie wszyskich systemów bankowych
        /// </summary>
        /// <param name="bankSystems">Zwracany obiekt z kolekcja systemów bankowych</param>
        /// <returns>Wynik operacji</returns>
        public static IResult GetAllBankSystems(out IList<IBankSystem> bankSystems)
        {
            var oResult = new CResult("Pobranie systemów bankowych");

            // The output list is assigned before the query runs, so callers always receive a
            // non-null list, which is empty when loading fails.
            var collection = new List<IBankSystem>();
            bankSystems = collection;

            DREnumerable<CElement> drElements;
            // This overload passes an extra true flag, unlike GetBankSystemByName, so the set of
            // elements returned can differ between the two lookups.
            oResult.Check(FElements.GetElements(new CIdentifier(BankSystemEKGuid), true, out drElements));

            // On failure the list is left empty and unsorted, and the result carries the error.
            if (oResult.Success)
            {
                using (drElements)
                {
                    foreach (var oElement in drElements)
                    {
                        IBankSystem newBankSys = new CBankSystem();
                        newBankSys.Element = oElement;
                        bankSystems.Add(newBankSys);
                    }

                }

                // The list is sorted with the default comparer of the bank-system type, so the
                // order comes from how CBankSystem compares itself.
                collection.Sort();
            }

            return oResult;
        }

        /// <summary>
        /// Zapis systemu bankowego
        /// </summary>
        /// <param name="bankSystem">Obiekt z danymi systemu bankowego</param>
        /// <returns>Wynik operacji</returns>
        public static IResult SaveBankSystem(IBankSystem bankSystem)
        {
            var oResult = new CResult("Zapis systemu bankowego");

            bool bRigthGranted;
            // The permission check runs before any write. If the check itself fails, its error is
            // returned and nothing is saved.
            if (!oResult.Check(FBankTransferPermissions.IsPermissionGranted(
                FBankTransferPermissions.Operations.EditBankSystemsRightGuid, out bRigthGranted)).Success)
            {
                return oResult;
            }
            // The check succeeded but the right is not granted, so the save is refused with a
            // BankTransferException on the result.
            if (!bRigthGranted)
            {
                oResult.Add(new BankTransferException("Brak prawa do edycji systemów bankowych"));
                return oResult;
            }

            // Internal callers such as generation and the upgrades bypass the permission check by
            // calling _SaveBankSystem directly.
            oResult.Check(_SaveBankSystem(bankSystem));

            return oResult;
        }

        private static IResult _SaveBankSystem(IBankSystem bankSystem)
        {
            var oResult = new CResult("Zapis systemu bankowego");

            // The element kind is forced here, so any bank system saved through this class always
            // lands under the bank-system kind, even one created fresh with new CBankSystem().
            bankSystem.Element.ElementKind = new CIdentifier(BankSystemEKGuid);
            bankSystem.TransferOutFormatParameters = bankSystem.TransferOutFormatParameters;
            bankSystem.StatementInFormatParameters = bankSystem.StatementInFormatParameters;

            // Only the underlying element is persisted. Format ids and parameters are expected to
            // be carried on that element through the properties set above.
            oResult.Check(FElements.SaveElement(bankSystem.Element));   

            return oResult;
        }

        /// <summary>
        /// Usuniecie systemu bankowego
        /// </summary>
        /// <param name="bankSystemId">Identyfikator systemu bankowego</param>
        /// <returns>Wynik operacji</returns>
        public static IResult RemoveBankSystem(IIdentifier bankSystemId)
        {
            var oResult = new CResult("Usuwanie systemu bankowego");

            // While FDatabase.Processing is true, the permission check is skipped entirely and
            // removal is allowed.
            bool bRigthGranted = FDatabase.Processing;
            if (!bRigthGranted && !oResult.Check(FBankTransferPermissions.IsPermissionGranted(
                FBankTransferPermissions.Operations.EditBankSystemsRightGuid, out bRigthGranted)).Success)
            {
                return oResult;
            }
            if (!bRigthGranted)
            {
                oResult.Add(new BankTransferException("Brak prawa do edycji systemów bankowych"));
                return oResult;
            }

            bool bExistsAnyAccountForBankSystem;
            // Removal is refused while any bank account still refers to this system, which keeps
            // accounts from pointing at a missing system.
            if (!oResult.Check(FBankAccounts.ExistsAnyAccountForBankSystem(
                bankSystemId, out bExistsAnyAccountForBankSystem)).Success)
            {
                return oResult;
            }
            // The check succeeded but found a linked account, so the removal is reported as an
            // error and the element stays in place.
            if (bExistsAnyAccountForBankSystem)
            {
                oResult.Add(new BankTransferException("Nie można usunąć systemu bankowego, gdyż istnieje powiązany z nim rachunek bankowy"));
                return oResult;
            }

            // This runs only after the permission check and the linked-account check have both
            // passed.
            oResult.Check(FElements.RemoveElement(bankSystemId));      

            return oResult;
        }

        #endregion


        #region Metody prywatne


        /// <summary>
        /// Metoda generująca systemy bankowe na podstawie struktury formatu banku
        /// </summary>
        private static IResult GenerateBankSystems()
        {
            var oResult = new CResult("Generowanie systemów bankowych");

            // The session flag is set before generation runs. This matters when generation is
            // reached from Install or Upgrade without a prior Initialize.
            oResult.Check(Initialize());

            // Pobranie wszystkich formatow
            ICollection<IBankFormat> bankFormats;

            // Formats are read from the format plugin. If that read fails, no systems are
            // generated.
            oResult.Check(FBankFormatPlugin.GetBankFormats<IBankFormat>(out bankFormats));
            if (oResult.Error)
            {
                return oResult;
            }

            // Formats are grouped by bank name plus complement. An IBankSystemPart contributes one
            // entry per complement, and a part with null complements contributes none. Any other
            // format contributes one entry with an empty complement. Each group is then split into
            // its transfer-send and statement-receive formats, and a format can appear in both
            // lists.
            var groupedBankMassInTransferFormats = bankFormats.OfType<IBankSystemPart>()
                .Where(i => i.BankSystemComplements != null)
                .SelectMany(ii => ii.BankSystemComplements.Select(iii => new { BankFormat = ii as IBankFormat, Complement = iii }))
                .Union(bankFormats.Where(i => !(i is IBankSystemPart)).Select(i => new { BankFormat = i, Complement = String.Empty }))
                .GroupBy(i => new { i.BankFormat.BankName, i.Complement })
                .ToDictionary(
                    i => i.Key,
                    i => new
                    {
                        TransfersSendFormats = i.Select(ii => ii.BankFormat).OfType<IBankTransfersSendFormat>(),
                        StatementsReceiveFormats = i.Select(ii => ii.BankFormat).OfType<IBankStatementsReceiveFormat>()
                    });

            // This list records the names created during this call, so a repeated group key can
            // still produce a system during an upgrade even after the first one has been added to
            // existingSystemsNames.
            var createdSystems = new List<string>();

            IList<IBankSystem> systems;
            oResult.Check(GetAllBankSystems(out systems));

            // Existing names are loaded once and then updated as systems are created, so names
            // produced in this loop also count when checking uniqueness.
            HashSet<string> existingSystemsNames = new HashSet<string>(systems.Select(i => i.Name));

            foreach (var bt2bMassKeyPair in groupedBankMassInTransferFormats)
            {
                // Sprawdzenie czy system dla podanych parametrów już istnieje lub 
                // czy w bieżącym wywolaniu funkcji system już nie został wygenerowany
                // Nawet jezeli system o nazwia juz istnieje, to istnienie identyfikatora w createdSystems
                // stwarza mozliwosc jego wygenerwoania (2 wystapianie identycznego pakietu: 1-szy zapisal jako juz istniejacy a 2-gi to prostuje
                foreach (var importStatementsFormat in bt2bMassKeyPair.Value.StatementsReceiveFormats)
                {
                    // Every statement format is paired with every transfer format in the group.
                    // For example, 2 statement formats and 3 transfer formats give 6 systems, all
                    // starting from the same base name.
                    foreach (var exportMassFormat in bt2bMassKeyPair.Value.TransfersSendFormats)
                    {
                        // The base name joins the bank name and the complement directly, with no
                        // separator. BankName "X" with Complement " - REF" gives "X - REF".
                        CBankSystem newSystem = new CBankSystem();
                        newSystem.Name = bt2bMassKeyPair.Key.BankName + bt2bMassKeyPair.Key.Complement;

                        // Outside a database upgrade this condition is always true. During an
                        // upgrade, a name that already exists is skipped unless this very call
                        // created it.
                        if (!existingSystemsNames.Contains(newSystem.Name) || !Symfonia.Common.DAL.DatabaseUpgradingScope.Upgrading || createdSystems.Contains(newSystem.Name))
                        {
                            // Wygenerowanie unikalnej nazwy
                            int num = 1;

                            string name = newSystem.Name;
                            // The name is made unique by appending a counter. If "X" and "X 1"
                            // already exist, the loop tries "X 1" and then "X 2", and takes "X 2".
                            while (existingSystemsNames.Contains(name))
                            {
                                name = string.Format("{0} {1}", newSystem.Name, num++);
                            }

                            newSystem.Name = name;
                            
                            newSystem.TransferOutFormat = exportMassFormat;
                            newSystem.StatementInFormat = importStatementsFormat;

                            // Complements containing "- REF" switch on the transfer format's REF
                            // parameter, stored as the string "True". Nothing happens if the
                            // format has no such parameter.
                            if (bt2bMassKeyPair.Key.Complement.Contains("- REF"))
                            {
                                BankSystemParameter refParam = newSystem.TransferOutFormatParameters.FirstOrDefault(t => t.PropertyName == "REF");
                                if (refParam != null)
                                {
                                    refParam.Value = true.ToString();
                                }
                            }

                            oResult.Add(_SaveBankSystem(newSystem));

                            // The name is recorded in both sets. The next pairing in the same
                            // group then gets a numbered suffix instead of a duplicate name.
                            createdSystems.Add(newSystem.Name);
                            existingSystemsNames.Add(newSystem.Name);
                        }
                    }
                }
            }

            return oResult;
        }


        /// <summary>
        /// Uaktualnienie systemow bankowych
        /// </summary>
        private static IResult UpgradeBankSystems_13_10()
        {
            var oResult = new CResult("Aktualizacja systemów bankowych");

            // The plugin is initialized before loading systems. An initialization error stops the
            // conversion before anything is changed.
            if (oResult.Check(FBankFormatPlugin.Initialize()).Error)
            {
                return oResult;
            }

            // Pobranie wszystkich systemów bankowych
            IList<IBankSystem> systems;
            // If loading the systems fails, no system is converted.
            if (oResult.Check(GetAllBankSystems(out systems)).Error)
            {
                return oResult;
            }

            // A system whose transfer format id is null is skipped; the cast to object avoids any
            // overloaded == on the identifier type.
            foreach (var system in systems)
            {
                //Konwersja wybranych identyfikatorow
                if ((object)system.TransferOutFormatId != null && system.TransferOutFormatId.GuidId == new Guid("{D1366AC6-63EA-4FC9-A317-CEE10EEE5648}"))
                {
                    // Only the transfer-format id is swapped. The parameters and the statement
                    // format are left as they are.
                    system.TransferOutFormatId = new CIdentifier(new Guid("{1CF9E48F-11B3-4b4f-B6A2-B454CEDE883F}"));
                    // Each changed system is saved on its own, and a failing save is added to the
                    // result without stopping the loop.
                    oResult.Add(_SaveBankSystem(system));
                }
            }

            return oResult;
        }

        /// <summary>
        /// Uaktualnienie systemow bankowych
        /// </summary>
        private static IResult UpgradeBankSystems_20_0()
        {
            var oResult = new CResult("Aktualizacja systemów bankowych");

            if (oResult.Check(FBankFormatPlugin.Initialize()).Error)
            {
                return oResult;
            }

            // Pobranie wszystkich systemów bankowych
            IList<IBankSystem> systems;
            if (oResult.Check(GetAllBankSystems(out systems)).Error)
            {
                return oResult;
            }

            foreach (var system in systems)
            {
                //Konwersja wybranych identyfikatorow
                if ((object)system.TransferOutFormatId != null && system.TransferOutFormatId.GuidId == new Guid("{5CB1855B-9D9E-4257-A7D6-BEC403486F53}"))
                {
                    system.TransferOutFormatId = new CIdentifier(new Guid("{0C259DB3-CA03-4755-A977-1BD0186946C8}"));
                    oResult.Add(_SaveBankSystem(system));
                }
                // The statement-format id is checked separately. A system matching both checks is
                // saved twice, once after each change.
                if ((object)system.StatementInFormatId != null && system.StatementInFormatId.GuidId == new Guid("{7FE429FF-1802-40E7-B885-3DE33E7A539D}"))
                {
                    system.StatementInFormatId = new CIdentifier(new Guid("{DA6E26F7-C5E7-45C0-A4EA-5AE7F67C1739}"));
                    // This second save includes the transfer-format change made above, if there
                    // was one.
                    oResult.Add(_SaveBankSystem(system));
                }
            }

            return oResult;
        }        
        
        
        
        /// <summary>
        /// Uaktualnienie systemow bankowych
        /// </summary>
        private static IResult UpgradeBankSystems_21_0()
        {
            var oResult = new CResult("Aktualizacja systemów bankowych 21.00");

            if (oResult.Check(FBankFormatPlugin.Initialize()).Error)
            {
                return oResult;
            }

            // Pobranie wszystkich systemów bankowych
            IList<IBankSystem> systems;
            if (oResult.Check(GetAllBankSystems(out systems)).Error)
            {
                return oResult;
            }

            // Konwersja wszystkich Eksportéw MASS do PAIN
            var oldMassEnt = new Dictionary<Guid, Tuple<Guid, bool>>
            {
                { new Guid("{A5553FA8-764B-4c99-9113-241AD58179C3}"),
                    Tuple.Create(new Guid("{0AC26C50-B5B7-4ED7-A99A-E8DF59E61427}"), true) },
                { new Guid("{6626cfbb-c652-4a23-aa78-45e9b644df81}"),
                    Tuple.Create(new Guid("{B230CA89-C04F-4418-BC1B-BA1B4217CDA6}"), true) },
                { new Guid("{D74EEA74-F696-43c0-886E-C0E9C1EA3678}"),
                    Tuple.Create(new Guid("{B230CA89-C04F-4418-BC1B-BA1B4217CDA6}"), true) },
                { new Guid("{3762fd6f-f0f7-4aec-bb53-d22aadd26f2a}"),
                    Tuple.Create(new Guid("{b18bc63e-3073-4b9a-a707-2b400579b403}"), true) },
                { new Guid("{BE78C1D2-DECF-41e2-BE91-72037D091B28}"),
                    Tuple.Create(new Guid("{3D4213EA-A513-46bb-8A19-BB574B7A2B25}"), true) },
                { new Guid("{47af9167-8275-4360-801a-6c87e80eb137}"),
                    Tuple.Create(new Guid("{592d9df6-742c-4f96-858d-47e77a832ff0}"), true) },
                { new Guid("{3C199AEA-C2CD-4c44-B95D-21445DA93084}"),
                    Tuple.Create(new Guid("{7D0AAF72-A50C-487E-A956-B7D7E5760385}"), true) },
                { new Guid("{02F70384-5E74-457B-8A5C-7BF3F74C12E2}"),
                    Tuple.Create(new Guid("{7D0AAF72-A50C-487E-A956-B7D7E5760385}"), true) },
                { new Guid("{27BAF23F-1DD5-4AD2-8694-2824830BBF32}"),
                    Tuple.Create(new Guid("{81CBA657-CB06-4196-AFA2-1498E6DC9D2A}"), true) },
                { new Guid("{3e201d00-d65a-424a-bbd5-5eb79a2fc3f2}"),
                    Tuple.Create(new Guid("{B230CA89-C04F-4418-BC1B-BA1B4217CDA6}"), false) },
                { new Guid("{F991193E-8D93-434e-B2BB-16E32D2CAECD}"),
                    Tuple.Create(new Guid("{7D0AAF72-A50C-487E-A956-B7D7E5760385}"), false) }
            };

            // This table maps old statement-input format ids to their replacements. It is applied
            // to StatementInFormatId below.
            var systemTransferOutFormatExportsToPain = new Dictionary<Guid, Guid>
            {
                { new Guid("{C61500E3-902C-4406-B17C-FDD7E105C626}"), new Guid("{E432D81A-2D8B-4efb-B97E-EC2A84184230}") },
                { new Guid("{0C2879E0-6974-4104-A634-62C16824F9A2}"), new Guid("{9F1F3A3D-1139-4381-83F7-7C5659E5FE44}") },
                { new Guid("{0542F5E5-6F7B-436c-80BA-68AD788DDD9E}"), new Guid("{796C820B-BEEE-45b7-854F-FD3E4E7A7785}") },
                { new Guid("{74B39587-7649-4438-81EE-EC9A7D11BE2D}"), new Guid("{796C820B-BEEE-45b7-854F-FD3E4E7A7785}") },
                { new Guid("{CC3EADA7-28E9-4169-B709-48B9F9BDF9BC}"), new Guid("{796C820B-BEEE-45b7-854F-FD3E4E7A7785}") },
                { new Guid("{44EF2496-2E7F-4832-BBE6-0F444C9FD395}"), new Guid("{110F76DB-07BE-4D76-BA9B-14A43C0078B9}") },
                { new Guid("{B4D49060-04D1-4ec9-B44A-36C9B7A03CB3}"), new Guid("{AEFB429C-9924-4526-A935-F496B060D563}") },
                { new Guid("{56FD0E62-70B5-4EAE-A35A-07758625170C}"), new Guid("{0B3C438A-46FF-48F2-A5F3-6273636796CA}") },
                { new Guid("{2F2C92BC-96D2-462c-8846-770856BF6DB2}"), new Guid("{8736E9D1-5C10-4198-B38C-EE55A66D1C8F}") }
            };

            // One flag decides whether each system is saved. Both conversions can set it, and the
            // system is written at most once per loop pass.
            bool save = false;
            foreach (var system in systems)
            {
                // zapis formatu przelewu
                if ((object)system.TransferOutFormatId != null)
                {
                    // The flag is reset only inside this branch, which runs when the system has a
                    // transfer-format id.
                    save = false;
                    Tuple<Guid, bool> transferOutFormat;

                    // konwersja
                    if (oldMassEnt.TryGetValue(system.TransferOutFormatId.GuidId, out transferOutFormat))
                    {
                        // A match in oldMassEnt replaces the transfer-format id with the tuple's
                        // first item. The tuple's second item says whether the REF parameter
                        // should also be turned on.
                        save = true;
                        system.TransferOutFormatId = new CIdentifier(transferOutFormat.Item1);
                        if (transferOutFormat.Item2)
                        {
                            // The parameters are read after the id has changed, so they are the
                            // ones belonging to the new transfer format.
                            BankSystemParameter refParam = system.TransferOutFormatParameters.FirstOrDefault(t => t.PropertyName == "REF");
                            if (refParam != null)
                            {
                                // The parameter is set to the string "True", the same value that
                                // generation sets for "- REF" complements.
                                refParam.Value = true.ToString();
                            }
                        }
                    }
                }

                // zapis formatu odczytu wyciągu
                Guid statementInFormat;
                // A statement-format conversion can mark the system for saving even when no
                // transfer-format conversion took place.
                if ((object)system.StatementInFormatId != null
                    && systemTransferOutFormatExportsToPain.TryGetValue(system.StatementInFormatId.GuidId, out statementInFormat))
                {
                    save = true;
                    // Only the id is replaced here. Statement-format parameters are left
                    // untouched.
                    system.StatementInFormatId = new CIdentifier(statementInFormat);
                }

                // A system is saved only when at least one conversion marked it, so systems that
                // need no conversion are not rewritten.
                if (save)
                {
                    // A failing save is added to the result and the loop continues with the
                    // remaining systems.
                    oResult.Add(_SaveBankSystem(system));
                }
            }

            // The result holds plugin or load errors if those occurred; otherwise it holds the
            // outcome of every save.
            return oResult;
        }
        #endregion


        /// <summary>
        /// Klasa z danymi sesji modułu
        /// </summary>
        private class CSessionData
        {
            /// <summary>
            /// Informacja czy moduł jest aktualnie inicjalizowany
            /// </summary>
            public bool Initializing = false;

            /// <summary>
            /// Informacja czy moduł został zainicjalizowany
            /// </summary>
            public BoolLock Initialized = new BoolLock(false);
        }
    }
}
