/*
 * Registers three console commands, upgrade, telemetry and csv-map, into the shared Commands table
 * that Main dispatches each input line through. The upgrade command takes a text snapshot of the
 * bank systems and accounts before and after the module upgrade, then prints the set difference,
 * so only changed lines show. The csv-map command merges options from the command line and from
 * settings files and gives each mapped field an expression. It then feeds every data row of a CSV
 * file through the module's operation mapper and prints either the mapped operation or the row's
 * error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FormatConverter.Engine;
using PrilaDex.BankTransfer.Service;
using PrilaDex.Common.Business.Module.Adapters;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;

namespace BankTransferHost
{
    /// <summary>Commands of the module upgrade, the telemetry and the CSV operation mapper.</summary>
    internal static partial class Program
    {
        static partial void RegisterOtherCommands()
        {
            // upgrade <fromVersion> [to=<version>]: the ERP upgrades the module of a database in an older version (the session's data)
            Commands["upgrade"] = args =>
            {
                // Options collects every key=value word, so the positional fromVersion must be the
                // first word. A missing first word or an unparsable version throws, and Main
                // prints that as an error.
                var o = Options(args);
                var from = new Version(args[0]);
                // Without to=, null is passed on, and the printed text shows "najnowszej" in its
                // place.
                var to = o.TryGetValue("to", out var toText) ? new Version(toText) : null;
                // The snapshot is taken before the scope opens, so the comparison below shows only
                // what the upgrade changed.
                var before = BankSystemsAndAccounts();
                // The upgrade runs inside DatabaseUpgradingScope, which is disposed before the
                // second snapshot is read.
                using (new DatabaseUpgradingScope())
                {
                    Print("aktualizacja modułu z wersji " + from + " do " + (to?.ToString() ?? "najnowszej"),
                        BankTransferModule.Upgrade(new ModuleUpgradeParams(from, to)));
                }
                var after = BankSystemsAndAccounts();
                // Except compares whole lines as sets. A system whose formats changed therefore
                // shows once under "było" with its old line and once under "jest" with its new
                // line. Identical duplicate lines collapse into one.
                foreach (var line in before.Except(after)) Console.WriteLine("  było:   " + line);
                foreach (var line in after.Except(before)) Console.WriteLine("  jest:   " + line);
                // The counts depend on the "system" and "rachunek" prefixes written by
                // BankSystemsAndAccounts. The changed counts are the numbers of distinct lines
                // removed and added.
                Console.WriteLine("systemów bankowych: " + after.Count(l => l.StartsWith("system")) + ", rachunków: " + after.Count(l => l.StartsWith("rachunek"))
                    + ", zmienionych: " + before.Except(after).Count() + " (było) / " + after.Except(before).Count() + " (jest)");
            };

            // telemetry: what the module tracked in the host's telemetry services
            Commands["telemetry"] = args =>
            {
                // The cast to the concrete TelemetryService exposes its Tracked list. If no
                // service is registered, or the registered one is another type, the list stays
                // empty and the command prints zero events.
                var service = FServiceLocator.GetInstance<ITelemetryService>() as TelemetryService;
                var tracked = service == null ? new List<KeyValuePair<string, IDictionary<string, string>>>() : service.Tracked.ToList();
                foreach (var t in tracked)
                    Console.WriteLine("  " + t.Key + ": " + string.Join(", ", (t.Value ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)));
                Console.WriteLine("zdarzeń telemetrii: " + tracked.Count);
            };

            // csv-map <file> [settings file] [O.Field=expression ...] [separator=;] [decimal=,] [dates=dd.MM.yyyy|...] [encoding=1250]
            Commands["csv-map"] = args =>
            {
                // Command-line options are read first. A settings file only adds keys not already
                // present, so command-line values win, and among several files the first file to
                // set a key wins. Keys compare case-insensitively, because Options builds the
                // dictionary that way.
                var o = Options(args);
                // Every word after the CSV path that has no '=' is a settings file. Lines without
                // '=' and lines whose trimmed text starts with '#' are skipped.
                foreach (var file in args.Skip(1).Where(a => !a.Contains("=")))
                    foreach (var line in File.ReadAllLines(file).Where(l => l.Contains("=") && !l.TrimStart().StartsWith("#")))
                    {
                        // Splitting at the first '=' only keeps later '=' signs inside the value.
                        // For example, "O.Title=[a]=x" gives the key "O.Title" and the expression
                        // "[a]=x".
                        var p = line.Split(new[] { '=' }, 2);
                        if (!o.ContainsKey(p[0].Trim())) o[p[0].Trim()] = p[1].Trim();
                    }
                // separator=tab gives a tab character; any other value contributes only its first
                // character. For example, separator=,; gives ','. The default is ';'.
                var separator = o.TryGetValue("separator", out var sep) ? (sep == "tab" ? '\t' : sep[0]) : ';';
                // The encoding option is a code page number such as 1250; without it the file is
                // read as UTF-8.
                var encoding = o.TryGetValue("encoding", out var enc) ? Encoding.GetEncoding(int.Parse(enc)) : Encoding.UTF8;
                // Blank lines are dropped before indexing, so the first non-blank line is the
                // header. The row numbers printed below count non-blank lines only. A file with no
                // non-blank line throws at lines[0].
                var lines = File.ReadAllLines(args[0], encoding).Where(l => l.Trim().Length > 0).ToList();
                var header = SplitCsv(lines[0], separator);

                var mapper = new BankOperationDocumentMapper();
                // The decimal option replaces the decimal separator in the number format held by
                // the mapper's setter. For example, decimal=, sets it to ','.
                if (o.TryGetValue("decimal", out var dec)) mapper.BankOperationDocumentSetter.NumberFormatInfo.NumberDecimalSeparator = dec;
                var settings = new FormatConverter.Engine.Settings.Settings();
                // dates= takes several formats separated by '|'. Without it, the settings reuse
                // the setter's own date formats.
                if (o.TryGetValue("dates", out var dates)) settings.GeneralSettings.DateTimeFormats = dates.Split('|');
                else settings.GeneralSettings.DateTimeFormats = mapper.BankOperationDocumentSetter.DateTimeFormats;
                foreach (var field in mapper.MappedFieldInfos)
                {
                    // the field's expression: given in the settings, else the column named like the field
                    if (o.TryGetValue(field.TargetFieldInfo.Name, out var expression)) field.Expression = expression;
                    else
                    {
                        var column = header.FirstOrDefault(h => h.Equals(field.TargetFieldInfo.Name, StringComparison.OrdinalIgnoreCase)
                            || h.Equals(field.TargetFieldInfo.DisplayName, StringComparison.OrdinalIgnoreCase));
                        // A matching header column is wrapped in brackets, for example a column
                        // Kwota becomes "[Kwota]". With no option and no matching column, the
                        // expression is empty.
                        field.Expression = column == null ? "" : "[" + column + "]";
                    }
                }
                mapper.Settings = settings;
                mapper.WriteEvaluatedSettings(mapper.MappedFieldInfos);
                // Only fields with an expression are listed, so fields left unmatched do not
                // appear.
                foreach (var field in mapper.MappedFieldInfos.Where(f => !string.IsNullOrEmpty(f.Expression)))
                    Console.WriteLine("  pole " + field.TargetFieldInfo.Name + " (" + field.TargetFieldInfo.DisplayName + ") <- " + field.Expression);

                // mapped counts only the rows that mapped without an exception. The summary prints
                // it against the number of data rows, which is the non-blank lines minus the
                // header.
                int mapped = 0;
                for (int i = 1; i < lines.Count; i++)
                {
                    var cells = SplitCsv(lines[i], separator);
                    // Cells are paired with header names by position. A short row gets "" for its
                    // missing columns, and cells beyond the header's length are dropped.
                    var row = header.Select((h, n) => new KeyValuePair<string, string>(h, n < cells.Count ? cells[n] : "")).ToList();
                    try
                    {
                        var op = RowMapper.Map(mapper, row);
                        mapped++;
                        // A CurrencyDate in year 1900 or earlier is treated as unset and left out.
                        // The MPP VAT part appears only when the VAT amount is non-zero or a NIP
                        // is present. The amount uses two decimals in invariant culture.
                        Console.WriteLine("  operacja " + i + ": " + op.AccountingDate.ToString("yyyy-MM-dd")
                            + (op.CurrencyDate.Year <= 1900 ? "" : " waluta " + op.CurrencyDate.ToString("yyyy-MM-dd"))
                            + " " + op.OperationSign + " " + op.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + op.Currency
                            + (string.IsNullOrEmpty(op.Description) ? "" : " | opis: " + op.Description)
                            + " | tytuł: " + op.Title
                            + (string.IsNullOrEmpty(op.ClientReference) ? "" : " | ref: " + op.ClientReference)
                            + (op.VatTransferAmount == 0 && string.IsNullOrEmpty(op.VatTransferNIP) ? "" : " | MPP VAT " + op.VatTransferAmount + " NIP " + op.VatTransferNIP + " faktura " + op.VatTransferInvoiceNumber)
                            + (string.IsNullOrEmpty(op.ClientAccount) ? "" : " | rachunek: " + op.ClientAccount)
                            + (string.IsNullOrEmpty(op.ContractorAccount) ? "" : " | kontrahent: " + op.ContractorAccount + " " + op.ContractorName)
                            + (op.OperationCodeGVC == 0 ? "" : " | GVC " + op.OperationCodeGVC));
                    }
                    catch (Exception ex)
                    {
                        // A failing row is reported with its number, and the loop continues with
                        // the next row.
                        Console.WriteLine("  wiersz " + i + ": błąd: " + ex.Message);
                    }
                }
                Console.WriteLine("operacji: " + mapped + "/" + (lines.Count - 1));
            };
        }

        /// <summary>The bank systems (name and formats) and the bank accounts (number, name, bank system), one line each.</summary>
        private static List<string> BankSystemsAndAccounts()
        {
            // One text line per bank system and per account. These lines are exactly what upgrade
            // compares, so any field added here becomes part of that diff.
            var lines = new List<string>();
            FBankSystem.GetAllBankSystems(out IList<IBankSystem> systems);
            foreach (var s in systems)
                lines.Add("system " + s.Name + "  wyciągi: " + s.StatementInFormatId?.GuidId + "  przelewy: " + s.TransferOutFormatId?.GuidId
                    // a format that is not loaded (e.g. one that an upgrade step converts) has no parameters: printed by its id alone
                    + string.Concat((s.TransferOutFormatParameters ?? new List<BankSystemParameter>()).Where(p => p.PropertyName == "REF").Select(p => "  REF=" + p.Value)));
            FBankAccounts.GetAllBankAccountsFromDict(out IList<IBankAccount> accounts);
            foreach (var a in accounts)
                lines.Add("rachunek " + a.AccountNo + " " + a.AccountName + "  system: " + a.BankSystem?.Name);
            return lines;
        }

        /// <summary>The cells of a CSV line; a cell in quotes may hold the separator, "" stands for a quote.</summary>
        private static List<string> SplitCsv(string line, char separator)
        {
            // Walks the line once, keeping a flag for whether it is inside quotes. For example,
            // with ';' the line a;"b;c";"say ""hi""" gives a, b;c and say "hi". Every cell is
            // trimmed, including leading and trailing spaces that were inside quotes.
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                // Inside quotes, a doubled quote appends one quote and skips the second character.
                // Any other quote only toggles the quoted state and is not kept.
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (c == separator && !quoted) { cells.Add(cell.ToString().Trim()); cell.Clear(); }
                else cell.Append(c);
            }
            // The last cell is added after the loop. So "a;" yields two cells, and an empty line
            // yields one empty cell.
            cells.Add(cell.ToString().Trim());
            return cells;
        }
    }
}
