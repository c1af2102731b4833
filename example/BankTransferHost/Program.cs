/*
 * Sets the host up the way the ERP would: it opens a session, registers client, auth and Unity
 * services, logs on, saves a company, then installs and initializes the bank transfer module. It
 * then reads standard input line by line. Each line is split into words, the first word picks a
 * handler from the Commands table filled by the partial Register methods, and the remaining words
 * become its arguments. A handler's exception is printed and the loop goes on. End of input or
 * "exit" deinitializes the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrilaDex.Automation.Service;
using PrilaDex.BankTransfer.Service;
using Symfonia.Authorization.Application.Interfaces;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.Company;
using Lorvomex.PL.Common.eArchive.API.Interfaces;
using Symfonia.Common.Users;
using Unity;

namespace BankTransferHost
{
    /// <summary>
    /// The host example: does the ERP's part (session, company, module install and initialize), then reads
    /// typed commands from standard input, one per line, each calling the facade the ERP's screens would call.
    /// </summary>
    internal static partial class Program
    {
        /// <summary>
        /// Keys are case-insensitive, so "HELP" finds help. Each Register method adds entries here,
        /// and assigning an existing key replaces the earlier handler.
        /// </summary>
        private static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase);

        private static int Main()
        {
            // UTF8Encoding(false) writes no byte order mark at the start of the output.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            BankTransferModule.StaticConstruct();
            FCommonServer.OpenSession();
            FServiceLocator.Register<IClientConfig>(new ClientConfig());
            FServiceLocator.Register<IAuthSessionManager>(new AuthSessionManager());
            FServiceLocator.Register<IUnityContainer>(new UnityContainer());
            Print("logowanie", FLoginService.LogOn(1));
            Print("firma", FCompany.SaveCompany(new CCompany { Name = "Firma Przykładowa Sp. z o.o." }));
            using (new DatabaseCreatingScope())
            {
                // An error from Install or Initialize ends the host with exit code 1 before any
                // command is read. Install runs inside DatabaseCreatingScope.
                if (!Print("instalacja", BankTransferModule.Install(new ModuleInstallParams()))) return 1;
            }
            if (!Print("inicjalizacja", BankTransferModule.Initialize())) return 1;

            RegisterCommands();
            // help is registered after the other commands, so it lists every key sorted, including
            // itself, and replaces any earlier "help" entry.
            Commands["help"] = args => Console.WriteLine(string.Join(" ", Commands.Keys.OrderBy(k => k)));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = Split(line);
                // Empty lines and lines whose first word starts with '#' are skipped without being
                // echoed.
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                // exit only leaves the loop, so deinitialization below still runs.
                if (words[0].Equals("exit", StringComparison.OrdinalIgnoreCase)) break;
                Console.WriteLine("> " + line.Trim());
                if (!Commands.TryGetValue(words[0], out var command))
                {
                    Console.WriteLine("nieznane polecenie '" + words[0] + "' (help: lista poleceń)");
                    continue;
                }
                // The count is taken before the command runs, so Skip(tasks) below prints only the
                // results added during this command. This relies on new results being appended
                // after the existing ones.
                int tasks = AutomationService.TaskResults.Count;
                try
                {
                    command(words.Skip(1).ToArray());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("błąd: " + ex.Message);
                }
                // the automation tasks the command registered, each with its own result (the ERP's task list)
                foreach (var task in AutomationService.TaskResults.Skip(tasks)) Print("zadanie '" + task.FinishedOperationDescription + "'", task);
            }
            Print("deinicjalizacja", BankTransferModule.Deinitialize());
            return 0;
        }

        private static void RegisterCommands()
        {
            RegisterBankSystemCommands();
            RegisterTransferCommands();
            RegisterStatementCommands();
            RegisterBankServiceCommands();
            RegisterOtherCommands();
        }

        static partial void RegisterBankSystemCommands();
        static partial void RegisterTransferCommands();
        static partial void RegisterStatementCommands();
        static partial void RegisterBankServiceCommands();
        static partial void RegisterOtherCommands();

        /// <summary>Prints the result: its state and its errors, warnings and infos; true when it has no error.</summary>
        private static bool Print(string what, IResult result)
        {
            // Error takes precedence over the Attention state, so a result with both prints as
            // BŁĄD.
            Console.WriteLine(what + ": " + (result.Error ? "BŁĄD" : result.State == EResultStatus.Attention ? "uwaga" : "ok"));
            foreach (var e in result.GetErrors(true)) Console.WriteLine("  błąd: " + e.Message);
            foreach (var w in result.GetWarnings(true)) Console.WriteLine("  ostrzeżenie: " + w.Message);
            foreach (var i in result.GetUsersInfos(true)) Console.WriteLine("  informacja: " + i);
            return !result.Error;
        }

        /// <summary>Splits a command line into words; "quoted text" stays one word.</summary>
        private static string[] Split(string line)
        {
            var words = new List<string>();
            var word = new System.Text.StringBuilder();
            // any records that a word has started, so an empty pair of quotes still yields an
            // empty word while runs of whitespace yield nothing. For example, a  "b c" "" gives a,
            // b c and an empty word. A quote in the middle of a word only toggles the quoted
            // state: ab"c d" gives abc d.
            bool quoted = false, any = false;
            foreach (var c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words.ToArray();
        }

        /// <summary>The key=value words of a command, keys case-insensitive.</summary>
        private static Dictionary<string, string> Options(string[] args)
        {
            // Only words containing '=' are taken, split at their first '='. A repeated key, even
            // in a different case, makes ToDictionary throw, and Main prints that as an error.
            return args.Where(a => a.Contains("=")).Select(a => a.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase);
        }
    }
}
