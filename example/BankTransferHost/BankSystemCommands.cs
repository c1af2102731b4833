/*
 * Registers console commands in Commands for listing and inspecting bank formats, creating,
 * updating and removing bank systems and bank accounts, and checking or changing bank transfer
 * permissions. Each command calls a module facade, reports the call's outcome through Print, and
 * shows records with the PrintFormat, PrintSystem and PrintAccount helpers. Lookups typed by the
 * user go through FindSystem and FindAccount, which accept a Guid or a name or number. Options
 * parses key=value arguments for the save commands, and Rights builds the table of permission
 * names by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Subjects.Company;

namespace BankTransferHost
{
    /// <summary>Commands of the format catalogue, bank systems, bank accounts and permissions.</summary>
    internal static partial class Program
    {
        static partial void RegisterBankSystemCommands()
        {
            Commands["formats"] = args =>
            {
                Print("formaty", FBankFormatPlugin.GetBankFormats<IBankFormat>(out ICollection<IBankFormat> formats));
                foreach (var f in formats) PrintFormat(f);
                Console.WriteLine("formatów: " + formats.Count);
            };
            Commands["format"] = args =>
            {
                // The first argument must be the format's Guid. new Guid throws on anything else,
                // and a missing argument throws before any lookup.
                Print("format", FBankFormatPlugin.GetBankFormat<IBankFormat>(out IBankFormat format, new CIdentifier(new Guid(args[0]))));
                if (format == null) Console.WriteLine("  brak formatu " + args[0]);
                else
                {
                    PrintFormat(format);
                    Console.WriteLine("  klasa: " + format.GetType().FullName + " (" + format.GetType().Assembly.GetName().Name + ")");
                    // Lists the format's configurable parameters as ScanBankSystemParameters
                    // reports them, each with its Value.
                    foreach (var p in BankSystemParameterHelper.ScanBankSystemParameters(format))
                        Console.WriteLine("  parametr " + p.PropertyName + " (" + p.DisplayName + ") = " + p.Value);
                }
            };

            Commands["systems"] = args =>
            {
                Print("systemy bankowe", FBankSystem.GetAllBankSystems(out IList<IBankSystem> systems));
                // The ?. operators print an empty id for a system with no statement or transfer
                // format set.
                foreach (var s in systems)
                    Console.WriteLine("  " + s.Id.GuidId + "  " + s.Name + "  wyciągi: " + s.StatementInFormatId?.GuidId + "  przelewy: " + s.TransferOutFormatId?.GuidId);
                Console.WriteLine("systemów: " + systems.Count);
            };
            Commands["system"] = args =>
            {
                var system = FindSystem(string.Join(" ", args));
                if (system != null) PrintSystem(system);
            };
            Commands["system-save"] = args =>
            {
                // Lookup order: an id option wins and its outcome is printed; otherwise a name
                // option is tried silently; if neither finds a system, a new CBankSystem is
                // created. So system-save name=Main creates Main on the first run and updates it
                // on later runs.
                var o = Options(args);
                IBankSystem system = null;
                if (o.TryGetValue("id", out var id)) Print("system bankowy", FBankSystem.GetBankSystem(new CIdentifier(new Guid(id)), out system));
                else if (o.TryGetValue("name", out var found)) FBankSystem.GetBankSystemByName(found, out system);
                if (system == null) system = new CBankSystem();
                // The name is assigned even when it was used for the lookup, so a system found by
                // id is renamed when a name is also given.
                if (o.TryGetValue("name", out var name)) system.Name = name;
                if (o.TryGetValue("statement", out var statement)) system.StatementInFormatId = new CIdentifier(new Guid(statement));
                if (o.TryGetValue("transfer", out var transfer)) system.TransferOutFormatId = new CIdentifier(new Guid(transfer));
                if (o.TryGetValue("max", out var max)) system.MaximumTransfersQuantityInFile = int.Parse(max);
                // Options such as in.X=1 or out.X=1 set parameters already present in
                // StatementInFormatParameters or TransferOutFormatParameters. Unknown names are
                // only reported.
                SetParameters(o, "in.", system.StatementInFormatParameters);
                SetParameters(o, "out.", system.TransferOutFormatParameters);
                // The system is printed only when Print reports the save as successful.
                if (Print("zapis systemu bankowego", FBankSystem.SaveBankSystem(system))) PrintSystem(system);
            };
            Commands["system-remove"] = args =>
            {
                var system = FindSystem(string.Join(" ", args));
                // The && short-circuits, so nothing is removed when FindSystem found no system.
                if (system != null && Print("usunięcie systemu bankowego", FBankSystem.RemoveBankSystem(system.Id)))
                    Console.WriteLine("  usunięto " + system.Id.GuidId + " " + system.Name);
            };

            Commands["account-save"] = args =>
            {
                var o = Options(args);
                IBankAccount account = null;
                // Accounts are matched only by number here; without a number option, a new
                // CBankAccount is always created. TryGetValue leaves number null when the option
                // is absent, and the next line relies on that.
                if (o.TryGetValue("number", out var number)) FBankAccounts.GetBankAccountByAccountNo(number, out account);
                if (account == null) account = new CBankAccount();
                if (number != null) account.AccountNo = number;
                if (o.TryGetValue("name", out var name)) account.AccountName = name;
                if (o.TryGetValue("bank", out var bank)) account.BankName = bank;
                if (o.TryGetValue("currency", out var currency)) account.Currency = currency;
                if (o.TryGetValue("swift", out var swift)) account.SWIFT_BIC = swift;
                if (o.TryGetValue("statements", out var statements)) account.StatementsFolder = statements;
                if (o.TryGetValue("transfers", out var transfers)) account.TransfersFolder = transfers;
                // bool.Parse accepts true or false in any letter case and throws on anything else,
                // which aborts the command before the save.
                if (o.TryGetValue("active", out var active)) account.Active = bool.Parse(active);
                if (o.TryGetValue("electronic", out var electronic)) account.Electronic = bool.Parse(electronic);
                if (o.TryGetValue("system", out var systemName))
                {
                    // the screen offers only existing systems
                    var system = FindSystem(systemName);
                    // An unknown system ends the command with nothing saved, after FindSystem has
                    // printed that it was not found.
                    if (system == null) return;
                    account.BankSystem = system;
                }
                if (Print("zapis rachunku bankowego", FBankAccounts.SaveBankAccount(account)))
                {
                    // main=true is handled only after a successful save, because the account has
                    // to exist before it can be found among the company's accounts.
                    if (o.TryGetValue("main", out var main) && bool.Parse(main))
                    {
                        // the ERP's company data screen: the company's main account
                        FCompany.GetCompany(out ICompany company);
                        // First matches by element Guid and throws if the saved account is not in
                        // company.BankingInfo.Accounts.
                        company.BankingInfo.MainAccount = company.BankingInfo.Accounts.First(a => a.Element.Id.GuidId == account.Element.Id.GuidId);
                        Print("rachunek główny firmy", FCompany.SaveCompany(company));
                    }
                    // Re-reads the account by number so the printed line shows what was stored; if
                    // that lookup returns nothing, the in-memory object is printed instead.
                    FBankAccounts.GetBankAccountByAccountNo(account.AccountNo, out var saved);
                    PrintAccount(saved ?? account);
                }
            };
            Commands["accounts"] = args =>
            {
                Print("rachunki bankowe", FBankAccounts.GetAllBankAccounts(out IList<IBankAccount> accounts));
                foreach (var a in accounts) PrintAccount(a);
                Console.WriteLine("rachunków: " + accounts.Count);
            };
            Commands["account"] = args =>
            {
                var account = FindAccount(string.Join(" ", args));
                if (account != null) PrintAccount(account);
            };
            Commands["account-default"] = args =>
            {
                Print("rachunek domyślny", FBankAccounts.GetDefaultBankAccount(out IBankAccount defaultAccount));
                if (defaultAccount == null) Console.WriteLine("  brak rachunku domyślnego");
                else PrintAccount(defaultAccount);
            };
            Commands["account-remove"] = args =>
            {
                var account = FindAccount(string.Join(" ", args));
                if (account != null && Print("usunięcie rachunku bankowego", FBankAccounts.RemoveBankAccount(account.Element.Id)))
                    Console.WriteLine("  usunięto " + account.AccountNo + " " + account.AccountName);
            };
            Commands["account-access"] = args =>
            {
                // All arguments are joined with spaces into one string. access is printed even
                // when the check reports an error.
                Print("dostęp do rachunku", FBankAccounts.VerifyAccessToBankAcount(string.Join(" ", args), out bool access));
                Console.WriteLine("  dostęp: " + (access ? "tak" : "nie"));
            };
            Commands["account-currency"] = args =>
            {
                // Usage: account-currency <account id, number or name> <transfer format Guid>.
                // Only the first argument goes to FindAccount, so an account name containing
                // spaces cannot be used here.
                var account = FindAccount(args[0]);
                if (account == null) return;
                Print("format", FBankFormatPlugin.GetBankFormat<IBankTransfersSendFormat>(out IBankTransfersSendFormat format, new CIdentifier(new Guid(args[1]))));
                if (format == null) { Console.WriteLine("  brak formatu przelewów " + args[1]); return; }
                // An account with no currency is shown as FBankingInfos.PlnShorcut, but the
                // support check receives the account unchanged.
                Console.WriteLine("  waluta " + (string.IsNullOrEmpty(account.Currency) ? FBankingInfos.PlnShorcut : account.Currency) + " rachunku " + account.AccountNo
                    + (FBankAccounts.IsAccountCurrencySupportedByPlugin(account, format) ? " jest" : " nie jest") + " obsługiwana przez format " + format.FormatName);
            };

            Commands["permissions"] = args =>
            {
                foreach (var right in Rights())
                {
                    // When the check fails, BŁĄD and the result are printed in place of the
                    // granted flag, which would otherwise read as odebrane.
                    var result = FBankTransferPermissions.IsPermissionGranted(right.Value, out bool granted);
                    Console.WriteLine("  " + right.Key + " " + right.Value + ": " + (result.Error ? "BŁĄD " + result : granted ? "przyznane" : "odebrane"));
                }
            };
            Commands["deny"] = args =>
            {
                if (!Rights().TryGetValue(args[0], out var right)) { Console.WriteLine("  nieznane prawo '" + args[0] + "' (permissions: lista praw)"); return; }
                // After the denial, the right is re-read through FBankTransferPermissions, so the
                // printed state is the one the module reports.
                Symfonia.Common.Users.FPermissions.Deny(right);
                Print("odebranie prawa " + args[0], FBankTransferPermissions.IsPermissionGranted(right, out bool granted));
                Console.WriteLine("  " + args[0] + ": " + (granted ? "przyznane" : "odebrane"));
            };
            Commands["allow"] = args =>
            {
                if (!Rights().TryGetValue(args[0], out var right)) { Console.WriteLine("  nieznane prawo '" + args[0] + "' (permissions: lista praw)"); return; }
                // Same flow as deny, with Allow instead of Deny.
                Symfonia.Common.Users.FPermissions.Allow(right);
                Print("przyznanie prawa " + args[0], FBankTransferPermissions.IsPermissionGranted(right, out bool granted));
                Console.WriteLine("  " + args[0] + ": " + (granted ? "przyznane" : "odebrane"));
            };
        }

        private static void PrintFormat(IBankFormat f)
        {
            // A format implementing both interfaces shows as wyciągi+przelewy; one implementing
            // neither shows an empty kind.
            var kind = string.Join("+", new[] { f is IBankStatementsReceiveFormat ? "wyciągi" : null, f is IBankTransfersSendFormat ? "przelewy" : null }.Where(k => k != null));
            Console.WriteLine("  " + f.Id.GuidId + "  " + f.BankName + " | " + f.FormatName + " | " + kind);
        }

        private static void PrintSystem(IBankSystem s)
        {
            Console.WriteLine("  system " + s.Id.GuidId + " " + s.Name + ", max przelewów w pliku: " + s.MaximumTransfersQuantityInFile);
            Console.WriteLine("  wyciągi: " + s.StatementInFormatId?.GuidId + " " + s.StatementInFormat?.BankName + " | " + s.StatementInFormat?.FormatName);
            // A null parameter list prints nothing; ErrorText, when set, is appended after the
            // value.
            foreach (var p in s.StatementInFormatParameters ?? new List<BankSystemParameter>())
                Console.WriteLine("    in." + p.PropertyName + " = " + p.Value + (p.ErrorText != null ? " (błąd: " + p.ErrorText + ")" : ""));
            Console.WriteLine("  przelewy: " + s.TransferOutFormatId?.GuidId + " " + s.TransferOutFormat?.BankName + " | " + s.TransferOutFormat?.FormatName);
            foreach (var p in s.TransferOutFormatParameters ?? new List<BankSystemParameter>())
                Console.WriteLine("    out." + p.PropertyName + " = " + p.Value + (p.ErrorText != null ? " (błąd: " + p.ErrorText + ")" : ""));
        }

        private static void PrintAccount(IBankAccount a)
        {
            // Element?. keeps the line printable for an account object that has no element.
            Console.WriteLine("  " + a.Element?.Id.GuidId + "  " + a.AccountNo + "  " + a.AccountName + "  " + a.Currency
                + (a.Active ? "" : " nieaktywny") + (a.Electronic ? " elektroniczny" : "")
                + "  wyciągi: " + a.StatementsFolder + "  przelewy: " + a.TransfersFolder + "  system: " + a.BankSystem?.Name);
        }

        private static void SetParameters(Dictionary<string, string> options, string prefix, List<BankSystemParameter> parameters)
        {
            // Both the prefix and the rest of the name match case-insensitively: with the prefix
            // in., the option IN.Timeout=5 sets the parameter named timeout to 5. When the list is
            // null or the name is unknown, brak parametru is printed and the option is skipped.
            foreach (var o in options.Where(o => o.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                var p = parameters?.FirstOrDefault(i => i.PropertyName.Equals(o.Key.Substring(prefix.Length), StringComparison.OrdinalIgnoreCase));
                if (p == null) Console.WriteLine("  brak parametru " + o.Key);
                else p.Value = o.Value;
            }
        }

        /// <summary>A bank system by its id (Guid) or name; says so when there is none.</summary>
        private static IBankSystem FindSystem(string idOrName)
        {
            IBankSystem system;
            // Any string that parses as a Guid is looked up only by id, never by name. The lookup
            // outcome is printed in both cases.
            if (Guid.TryParse(idOrName, out var guid)) Print("system bankowy", FBankSystem.GetBankSystem(new CIdentifier(guid), out system));
            else Print("system bankowy", FBankSystem.GetBankSystemByName(idOrName, out system));
            if (system == null) Console.WriteLine("  brak systemu bankowego '" + idOrName + "'");
            return system;
        }

        /// <summary>An account by its id (element Guid), number or name; says so when there is none.</summary>
        private static IBankAccount FindAccount(string key)
        {
            IBankAccount account;
            // A Guid key is tried only as an element id. Any other key is tried as an account
            // number first, then as a name when no account has that number.
            if (Guid.TryParse(key, out var guid)) Print("rachunek po id", FBankAccounts.GetBankAccountById(new CIdentifier(guid), out account));
            else
            {
                Print("rachunek po numerze", FBankAccounts.GetBankAccountByAccountNo(key, out account));
                if (account == null) Print("rachunek po nazwie", FBankAccounts.GetBankAccountByName(key, out account));
            }
            if (account == null) Console.WriteLine("  brak rachunku '" + key + "'");
            return account;
        }

        /// <summary>The rights FBankTransferPermissions.Operations defines, by the names of their Guid fields (without "RightGuid").</summary>
        private static Dictionary<string, Guid> Rights()
        {
            // Reads the public Guid fields whose names end in RightGuid, using GetValue(null) as
            // for static fields, so a field XRightGuid becomes key X. The case-insensitive
            // comparer lets deny x and deny X find the same right, and makes ToDictionary throw if
            // two field names differ only in case.
            return typeof(FBankTransferPermissions.Operations).GetFields()
                .Where(f => f.FieldType == typeof(Guid) && f.Name.EndsWith("RightGuid"))
                .ToDictionary(f => f.Name.Substring(0, f.Name.Length - "RightGuid".Length), f => (Guid)f.GetValue(null), StringComparer.OrdinalIgnoreCase);
        }
    }
}
