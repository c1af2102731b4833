/*
 * Registers the commands for bank statements and bank operations. receive answers the statement
 * format's file dialog automatically by hooking Application.Idle while the module receives. The
 * import and save commands read statements from a bank file or from the service's XML and store
 * them through the FBankStatement facade. The listing commands read every saved document id and
 * keep those of one document type. The link commands join operations with transfers by hand or
 * through the automation task. Shared helpers resolve accounts and ids, and print statements,
 * operations and linked transfers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.Automation;
using PrilaDex.Documents;
using PrilaDex.Documents.Services;
using PrilaDex.DocumentsSystem;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;

namespace BankTransferHost
{
    /// <summary>Commands of statements and bank operations: receive, import, save, list, remove, link with transfers.</summary>
    internal static partial class Program
    {
        static partial void RegisterStatementCommands()
        {
            // receive <account> [statements|intradays] <file...>: the format's file dialog is answered with the files, as a user picks them
            Commands["receive"] = args =>
            {
                // StatementAccount already prints why an account was not found, so the command
                // only returns.
                var account = StatementAccount(args[0]);
                if (account == null) return;
                // Only the second word switches to intraday mode. Words starting with "intraday"
                // or "statement" are dropped from the file list wherever they appear. For example,
                // receive 123 intradays a.sta receives intradays from the file a.sta. The paths
                // are made absolute because they are typed into the dialog.
                bool intradays = args.Length > 1 && args[1].StartsWith("intraday", StringComparison.OrdinalIgnoreCase);
                var files = args.Skip(1).Where(a => !a.StartsWith("intraday", StringComparison.OrdinalIgnoreCase) && !a.StartsWith("statement", StringComparison.OrdinalIgnoreCase))
                    .Select(Path.GetFullPath).ToArray();
                foreach (var missing in files.Where(f => !File.Exists(f))) Console.WriteLine("  brak pliku " + missing);
                // Every missing file is listed first; any missing file then stops the command
                // before the dialog handler is attached.
                if (files.Any(f => !File.Exists(f))) return;
                // The document counts are taken before receiving, so the new statements and
                // operations are printed as differences.
                var before = StatementDocuments(BankDocumentsHierarchy.Types.Bank.Statement.Guid).Count;
                var operationsBefore = StatementDocuments(BankDocumentsHierarchy.Types.Bank.Operation.Guid).Count;
                IResult result;
                // The Idle handler stays attached only for this call; disposing the scope detaches
                // it, so later dialogs are left to the user. The second argument is !intradays.
                using (AnswerFileDialog(files))
                    result = FBankStatement.ReceiveStatementsOrIntradaysFromBank(new[] { account }, !intradays);
                Print(intradays ? "odbiór intraday" : "odbiór wyciągów", result);
                object tasks;
                // TasksCounter is read from the result's Values; when it is absent, 0 is printed.
                Console.WriteLine("  zadań: " + (((CResult)result).Values.TryGetValue("TasksCounter", out tasks) ? tasks : 0) +
                    ", nowych wyciągów: " + (StatementDocuments(BankDocumentsHierarchy.Types.Bank.Statement.Guid).Count - before) +
                    ", nowych operacji: " + (StatementDocuments(BankDocumentsHierarchy.Types.Bank.Operation.Guid).Count - operationsBefore));
            };
            // statements-import <account> <file>: the file read by the account's statement format, what it read saved as received
            Commands["statements-import"] = args =>
            {
                var account = StatementAccount(args[0]);
                if (account == null) return;
                // The as cast gives null both when the account has no bank system and when its
                // statement format is not a file format.
                var format = account.BankSystem?.StatementInFormat as IBankStatementFileFormat;
                if (format == null)
                {
                    Console.WriteLine("  system bankowy rachunku nie ma plikowego formatu wyciągów");
                    return;
                }
                ICollection<BankStatementDocument> statements;
                ICollection<BankIntraDayDocument> intradays;
                using (var stream = File.OpenRead(args[1]))
                    if (!Print("odczyt pliku formatem '" + format.FormatName + "'", format.ImportDocumentsFromBankFile(out statements, out intradays, stream))) return;
                Console.WriteLine("  odczytano wyciągów: " + statements.Count + ", intraday: " + intradays.Count + ", operacji: " +
                    (statements.Sum(st => st.BankOperations.Count) + intradays.Sum(i => i.BankOperations.Count)));
                Print("zapis odczytanych dokumentów", FBankStatement.SaveReceivedStatementsAndIntradaysDocuments(new StatementsOrIntradaysReceivedEventArgs(0, account, statements, intradays)));
                // Only documents that have a positive integer id are printed. Intraday documents
                // are shown through their operations, because PrintStatement covers statements
                // only.
                foreach (var s in statements.Where(s => !CIdentifier.IsNullOrEmpty(s.Id) && s.Id.IntId > 0)) PrintStatement(s);
                foreach (var o in intradays.SelectMany(i => i.BankOperations).Where(o => !CIdentifier.IsNullOrEmpty(o.Id) && o.Id.IntId > 0)) PrintOperation(o);
            };
            // statement-save <xmlfile>: a statement in the service's XML (BankStatement) saved with its operations
            Commands["statement-save"] = args =>
            {
                BankStatementDocument statement;
                using (var reader = XmlReader.Create(args[0]))
                    statement = (BankStatementDocument)new BankStatementDocumentProvider().CreateDocument(reader);
                // The operations are taken from the parsed statement before SaveStatement is
                // called, and they are printed only after a successful save.
                var operations = statement.BankOperations.ToList();
                if (Print("zapis wyciągu", FBankStatement.SaveStatement(statement)))
                {
                    PrintStatement(statement);
                    foreach (var o in operations) PrintOperation(o);
                }
            };
            // intraday-save <xmlfile>: intraday operations in the service's XML (BankIntraDay) saved
            Commands["intraday-save"] = args =>
            {
                // Unlike statement-save, the intraday document is created empty and then filled by
                // its own ReadXml.
                var intraday = new BankIntraDayDocument();
                using (var reader = XmlReader.Create(args[0]))
                    intraday.ReadXml(reader);
                if (Print("zapis intraday", FBankStatement.SaveIntraDay(intraday)))
                    foreach (var o in intraday.BankOperations) PrintOperation(o);
            };
            Commands["statements"] = args =>
            {
                ICollection<BankStatementDocument> statements;
                // GetStatements receives the id of every saved statement document.
                Print("wyciągi", FBankStatement.GetStatements(StatementDocuments(BankDocumentsHierarchy.Types.Bank.Statement.Guid), out statements));
                foreach (var s in statements) PrintStatement(s);
                Console.WriteLine("wyciągów: " + statements.Count);
            };
            Commands["statement-remove"] = args =>
            {
                // Ids may be integers or GUIDs, comma-separated or given as separate words. Each
                // id is removed in turn, and the counts are re-read after each removal.
                foreach (var id in StatementIds(args))
                    if (Print("usunięcie wyciągu " + id.IntId, FBankStatement.RemoveStatement(id)))
                        Console.WriteLine("  usunięto wyciąg " + id.IntId + ", wyciągów: " + StatementDocuments(BankDocumentsHierarchy.Types.Bank.Statement.Guid).Count +
                            ", operacji: " + StatementDocuments(BankDocumentsHierarchy.Types.Bank.Operation.Guid).Count);
            };
            // operations [statementId]: all operations, or those linked with the statement
            Commands["operations"] = args =>
            {
                // By default this is every operation id. With arguments, it is replaced by the ids
                // linked to those statements through the BankOperation link type.
                var ids = StatementDocuments(BankDocumentsHierarchy.Types.Bank.Operation.Guid);
                if (args.Length > 0)
                {
                    ICollection<BankStatementDocument> statements;
                    if (!Print("wyciąg", FBankStatement.GetStatements(StatementIds(args), out statements))) return;
                    ids = statements.SelectMany(s => s.LinkedDocuments)
                        .Where(l => l.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid).Select(l => l.Id).ToList();
                }
                int count = 0;
                foreach (var id in ids)
                {
                    BankOperationDocument operation;
                    // Operations that fail to load or come back null are reported but not counted.
                    if (Print("operacja " + id.IntId, FBankOperations.GetBankOperation(id, out operation)) && operation != null)
                    {
                        PrintOperation(operation);
                        count++;
                    }
                }
                Console.WriteLine("operacji: " + count);
            };
            Commands["operations-remove"] = args =>
            {
                var ids = StatementIds(args);
                // The printed number is how many ids were requested, not re-read from storage.
                if (Print("usunięcie operacji", FBankOperations.RemoveBankOperations(ids)))
                    Console.WriteLine("  usunięto operacji: " + ids.Count + ", operacji: " + StatementDocuments(BankDocumentsHierarchy.Types.Bank.Operation.Guid).Count);
            };
            // link <operationId> <transferId>: by hand
            Commands["link"] = args =>
            {
                BankOperationDocument operation;
                BankTransferDocument transfer;
                // Single throws when the word holds no id or several, for example "5,6"; Main
                // prints that as an error.
                if (!Print("operacja", FBankOperations.GetBankOperation(StatementIds(args.Take(1)).Single(), out operation)) || operation == null) return;
                if (!Print("przelew", FBankTransfer.GetBankTransfer(StatementIds(args.Skip(1)).Single(), out transfer)) || transfer == null) return;
                Print("ręczne powiązanie operacji z przelewem", FBankOperations.LinkTransferWithOperationByHand(operation, transfer));
                PrintLinked(operation.Id);
            };
            // link-task <ids>: the operations linked with matching transfers by the automation task
            Commands["link-task"] = args =>
            {
                var ids = StatementIds(args);
                // The ids are operation ids. After the task is registered, each operation is
                // printed with its linked transfer, if any. Main then prints the task results that
                // the registration added.
                Print("zadanie wiązania operacji z przelewami", LinkTransferWithOperationExecutor.RegisterTask(ids));
                foreach (var id in ids) PrintLinked(id);
            };
            // copy-subject <operationId> [retail]: the subject of the linked transfer copied to the operation (the code does it on the retail product line only)
            Commands["copy-subject"] = args =>
            {
                // The product line is saved here and restored in finally, so the retail override
                // does not outlast the command, even on an early return or an exception.
                var line = FConfig.ConfigurationProductLine;
                if (args.Contains("retail")) FConfig.ConfigurationProductLine = EConfigurationProductLine.ConfProdLineMSRetail;
                try
                {
                    BankOperationDocument operation;
                    BankTransferDocument transfer;
                    // The word "retail" is excluded before the ids are parsed.
                    if (!Print("operacja", FBankOperations.GetBankOperation(StatementIds(args.Where(a => a != "retail")).Single(), out operation)) || operation == null) return;
                    // Guid.Empty means the operation has no linked transfer.
                    if (operation.TransferGuid == Guid.Empty)
                    {
                        Console.WriteLine("  operacja nie jest powiązana z przelewem");
                        return;
                    }
                    if (!Print("przelew", FBankTransfer.GetBankTransfer(new CIdentifier(operation.TransferGuid), out transfer)) || transfer == null) return;
                    // The operation is saved only when the copy succeeded; its subjects are listed
                    // either way.
                    if (Print("kopiowanie podmiotu z przelewu do operacji", FBankOperations.CopySubjectFromTransferToOperation(transfer, operation)))
                        Print("zapis operacji", FDocuments.SaveDocument(operation));
                    foreach (var s in operation.Subjects) Console.WriteLine("  podmiot: " + s.Kind + " " + s.Id?.GuidId + " rola " + s.Role?.Id?.GuidId);
                    Console.WriteLine("  podmiotów operacji: " + operation.Subjects.Count());
                }
                finally
                {
                    FConfig.ConfigurationProductLine = line;
                }
            };
        }

        /// <summary>The account by its number, name or id.</summary>
        private static IBankAccount StatementAccount(string key)
        {
            // Lookup order is account number, then name, then integer id, and the last only if the
            // key parses as an int. For example, "12" is first tried as an account number and as a
            // name.
            IBankAccount account;
            FBankAccounts.GetBankAccountByAccountNo(key, out account);
            if (account == null) FBankAccounts.GetBankAccountByName(key, out account);
            int id;
            if (account == null && int.TryParse(key, out id)) FBankAccounts.GetBankAccountById(new CIdentifier(id), out account);
            if (account == null) Console.WriteLine("  brak rachunku '" + key + "'");
            return account;
        }

        /// <summary>The identifiers of the saved documents of the type, as the ERP's document lists read them.</summary>
        private static List<IIdentifier> StatementDocuments(Guid typeGuid)
        {
            var ids = new List<IIdentifier>();
            IDREnumerable<DBDocument> docs;
            // Every document is read with no filter, and the type is matched in memory by its
            // GUID. The enumerable is disposed after the loop.
            CResult.Verify(FDocuments.GetDocuments(out docs, -1, null, null, null));
            using (docs)
                foreach (var d in docs)
                    if (d.TypeId.GuidId == typeGuid) ids.Add(d.Id);
            return ids;
        }

        private static List<IIdentifier> StatementIds(IEnumerable<string> args)
        {
            // Each word is split at commas and empty pieces are dropped, so "1,,2" and "3" give 1,
            // 2 and 3. A piece that parses as a GUID becomes a GUID id; any other piece goes
            // through int.Parse, which throws on non-numbers.
            return args.SelectMany(a => a.Split(',')).Where(a => a.Length > 0)
                .Select(a => { Guid g; return Guid.TryParse(a, out g) ? new CIdentifier(g) : new CIdentifier(int.Parse(a)); }).Cast<IIdentifier>().ToList();
        }

        private static void PrintStatement(BankStatementDocument s)
        {
            // The operation count comes from the links of the BankOperation link type, not from
            // the BankOperations collection.
            Console.WriteLine("wyciąg " + s.Id.IntId + " (" + s.Id.GuidId + "): nr " + s.Header.StatementNumber + ", rachunek " + s.Header.AccountNumber + ", " + s.Currency +
                ", saldo otwarcia " + s.Header.OpenBalance.Balance.ToString("0.00", CultureInfo.InvariantCulture) + " z " + s.Header.OpenBalance.Date.ToString("yyyy-MM-dd") +
                ", operacji: " + s.LinkedDocuments.Count(l => l.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankOperation.Guid));
            foreach (var a in s.Attachments) Console.WriteLine("  załącznik: " + a.Name);
        }

        private static void PrintOperation(BankOperationDocument o)
        {
            // A statement or transfer GUID equal to Guid.Empty is left out of the line.
            Console.WriteLine("operacja " + o.Id.IntId + " (" + o.Id.GuidId + "): " + o.Number + ", " + o.AccountingDate.ToString("yyyy-MM-dd") + ", " +
                o.Amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + o.Currency + ", '" + o.Title + "'" +
                (string.IsNullOrEmpty(o.ClientReference) ? "" : ", ref " + o.ClientReference) + ", kontrahent " + o.ContractorAccount + " " + o.ContractorName +
                (o.StatementGuid != Guid.Empty ? ", wyciąg " + o.StatementGuid : "") + (o.TransferGuid != Guid.Empty ? ", przelew " + o.TransferGuid : ""));
        }

        private static void PrintLinked(IIdentifier operationId)
        {
            BankOperationDocument operation;
            // A failed or empty read prints nothing, since this only follows up on a printed
            // result.
            if (!FBankOperations.GetBankOperation(operationId, out operation).Success || operation == null) return;
            PrintOperation(operation);
            BankTransferDocument transfer;
            if (operation.TransferGuid != Guid.Empty && FBankTransfer.GetBankTransfer(new CIdentifier(operation.TransferGuid), out transfer).Success && transfer != null)
                Console.WriteLine("  przelew " + transfer.Id.IntId + ": ref " + transfer.ReferenceNumber + ", stan " + FBankTransfer.GetBankTransferStateNameFromGuid(transfer.InternalStateId.GuidId) +
                    ", data księgowania " + transfer.AccountingDate?.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Answers the next file dialog (the statement format's OpenFileDialog) with the files, as a user would: while it is open,
        /// the file names are typed into its file name box and its Open button is pressed. Without files the dialog waits for the user.
        /// </summary>
        private static IDisposable AnswerFileDialog(string[] files)
        {
            // On each idle tick, open forms are scanned. A form with a drop-down-style ComboBox
            // and an AcceptButton is taken as the file dialog. Its box gets the quoted full paths
            // separated by spaces, for example "C:\a.sta" "C:\b.sta", and Open is clicked. The
            // forms are copied into a list first because clicking can close a form while the loop
            // is still running.
            EventHandler idle = (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    var name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    if (name == null || form.AcceptButton == null) continue;
                    name.Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
                    form.AcceptButton.PerformClick();
                }
            };
            // With no files, the handler is never attached, but a scope is still returned so the
            // using block works the same way.
            if (files.Length > 0) Application.Idle += idle;
            return new StatementScope(() => Application.Idle -= idle);
        }

        /// <summary>
        /// Runs the given action on each call to Dispose; AnswerFileDialog uses it to detach the
        /// Idle handler.
        /// </summary>
        private sealed class StatementScope : IDisposable
        {
            private readonly Action end;
            public StatementScope(Action end) { this.end = end; }
            public void Dispose() { end(); }
        }
    }
}
