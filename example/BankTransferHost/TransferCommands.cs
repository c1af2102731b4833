/*
 * Registers the console commands that work with bank transfers through the FBankTransfer service:
 * creating and editing each transfer type, listing and looking transfers up, changing their
 * states, the acceptance parameter, export package numbers, sending, writing a bank file and
 * importing from XML. Each handler turns its words into options with Options and into identifiers
 * with Ids or Id. Print reports each service result, and its boolean decides whether the next step
 * runs. Most handlers then reload the affected transfers and show them with PrintTransfer, so the
 * output reflects the saved state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.Automation;
using Symfonia.Common.Defs;

namespace BankTransferHost
{
    /// <summary>Bank transfers: save each type, change states, queries, export numbers, sending to the bank and import from XML.</summary>
    internal static partial class Program
    {
        /// <summary>
        /// Adds one handler per command word to the Commands table; each handler receives the words
        /// that follow the command.
        /// </summary>
        static partial void RegisterTransferCommands()
        {
            // transfer-save type=plain|us|zus|currency|sepa account=<company account> recipient=<account> name=<recipient> amount= title= date=yyyy-MM-dd
            //   plain: [vat=<VAT amount> nip= invoice= paymentid=] [nip=<NIP/REGON of the recipient>]
            //   us: idtype=N|R|P|1|2|3 payerid= period=<type>:<value> (e.g. M:24M05) form=VAT7 obligation=
            //   zus: nip= payertype= payerid= paytype=A|B|D|E|M|S|T|U zperiod=yyyyMM decl=01 decision=
            //   currency/sepa: currency= swift=<recipient BIC> charges=SHA|BEN|OUR
            //   id=<id>: edit the saved transfer with the given fields instead of creating one
            Commands["transfer-save"] = args =>
            {
                var o = Options(args);
                BankTransferDocument doc;
                // A given id switches to edit mode; the type option is then not used, because the
                // loaded transfer keeps its own class.
                bool edit = o.ContainsKey("id");
                if (edit)
                {
                    // A failed read or a missing transfer ends the command before any field is
                    // touched.
                    if (!Print("odczyt przelewu", FBankTransfer.GetBankTransfer(Id(o["id"]), out doc)) || doc == null) return;
                }
                else
                {
                    // Without a type a plain transfer is created; an unknown type makes
                    // NewTransfer throw ArgumentException.
                    doc = NewTransfer(o.TryGetValue("type", out var type) ? type : "plain");
                    // The fetch result is only printed, so a failed fetch does not stop creation,
                    // and Fill runs after it.
                    Print("dane zleceniodawcy", FBankTransfer.FetchPrincipalAddressAndName(doc));
                }
                Fill(doc, o);
                // The state is set after the fields are filled and before validation and saving,
                // using the edit or create variant to match the mode.
                Print(edit ? "stan po edycji" : "stan po utworzeniu",
                    edit ? FBankTransfer.SetBankTransferStateAfterUserEdit(doc) : FBankTransfer.SetBankTransferStateAfterCreate(doc));
                // the transfer form's check before saving: its warnings are shown, they don't stop the save
                Print("sprawdzenie przelewu", FBankTransfer.ValidateBankTransfer(doc));
                // The transfer is printed only when the save succeeds, so its id comes from the
                // saved document.
                if (Print("zapis przelewu", FBankTransfer.SaveBankTransfer(doc)))
                    PrintTransfer(doc);
            };

            // transfers: all saved transfers; transfers <ids> [status=tosend,sent,...]: the given ones in the given statuses
            Commands["transfers"] = args =>
            {
                List<BankTransferDocument> found;
                var ids = Ids(args);
                // With no identifiers every saved transfer is listed and any status option is not
                // used.
                if (ids.Count == 0)
                {
                    found = AllTransfers();
                    Console.WriteLine("przelewy: " + found.Count);
                }
                else
                {
                    var o = Options(args);
                    // Status names are lowercased and looked up in StatusNames, so
                    // status=ToSend,sent gives two Guids; an unknown name throws
                    // KeyNotFoundException, and without the option all seven statuses are used.
                    var statuses = (o.TryGetValue("status", out var s) ? s.Split(',') : StatusNames.Keys.ToArray()).Select(n => StatusNames[n.ToLowerInvariant()]).ToList();
                    if (!Print("przelewy o identyfikatorach i statusach", FBankTransfer.GetBankTransfersByIdsAndStatuses(ids, statuses, out found))) return;
                }
                foreach (var t in found) PrintTransfer(t);
            };

            Commands["transfer"] = args =>
            {
                BankTransferDocument doc;
                if (Print("odczyt przelewu", FBankTransfer.GetBankTransfer(Id(args[0]), out doc)) && doc != null)
                    PrintTransfer(doc, true);
            };

            // transfers-ref <ref...> [account=<company account>]
            Commands["transfers-ref"] = args =>
            {
                var o = Options(args);
                // Without an account option Guid.Empty is passed to the lookup as is.
                var accountGuid = Guid.Empty;
                if (o.TryGetValue("account", out var accountNo))
                {
                    IBankAccount account;
                    if (!Print("rachunek", FBankAccounts.GetBankAccountByAccountNo(accountNo, out account)) || account == null) return;
                    accountGuid = account.Element.Id.GuidId;
                }
                Dictionary<string, List<BankTransferDocument>> dict;
                // Every word without '=' is a reference number; SCTDateTime.MaxValue is passed as
                // the date bound.
                if (!Print("przelewy o numerach referencyjnych", FBankTransfer.GetBankTransfersByReferenceNumbers(accountGuid, args.Where(a => !a.Contains("=")), SCTDateTime.MaxValue, out dict))) return;
                foreach (var kv in dict)
                    foreach (var t in kv.Value)
                    {
                        // Each transfer line is prefixed with the reference number it was found
                        // under.
                        Console.Write(kv.Key + ": ");
                        PrintTransfer(t);
                    }
            };

            // These three commands only differ in the label and the service call that ChangeStates
            // makes for the given ids.
            Commands["accept"] = args => ChangeStates("akceptacja", args, FBankTransfer.AcceptBankTransfers);
            Commands["reject"] = args => ChangeStates("odrzucenie", args, FBankTransfer.RejectBankTransfers);
            Commands["bank-rejected"] = args => ChangeStates("odrzucenie przez bank", args, FBankTransfer.MarkBankTransfersAsRejectedByBank);
            Commands["transfer-remove"] = args =>
            {
                var ids = Ids(args);
                if (!Print("usuwanie przelewów", FBankTransfer.RemoveBankTransfers(ids))) return;
                // The count is the number of identifiers parsed, not a number reported back by the
                // service.
                Console.WriteLine("usunięto: " + ids.Count);
            };
            Commands["cancel"] = args =>
            {
                List<BankTransferDocument> transfers;
                // Cancelling first loads the transfers and asks whether they are ready to cancel;
                // either failure stops the command.
                if (!Print("odczyt przelewów", FBankTransfer.GetBankTransfers(Ids(args), out transfers))) return;
                if (!Print("gotowe do anulowania", FBankTransfer.AreTransfersReadyToCancel(transfers))) return;
                // The lambda ignores the ids ChangeStates passes and cancels the list already
                // loaded; ChangeStates still reloads by ids to print the result.
                ChangeStates("anulowanie", args, ids => FBankTransfer.CancelBankTransfers(transfers));
            };

            // acceptance on|off: the ERP parameter "transfers require acceptance"
            Commands["acceptance"] = args =>
            {
                // Only the exact word "on" turns acceptance on; no argument or any other word
                // turns it off. The value is then read back and shown.
                PrilaDex.Tools.ParametersService.SetParameterValue(PrilaDex.DocumentsSystem.ParametersFuncionality.EP_BankTransferAcceptance, args.Length > 0 && args[0] == "on");
                bool required;
                if (Print("akceptacja przelewów", FBankTransfer.IsTransferAcceptanceRequired(out required)))
                    Console.WriteLine("wymagana: " + (required ? "tak" : "nie"));
            };

            // export-number [next]
            Commands["export-number"] = args =>
            {
                int number;
                bool next = args.Length > 0 && args[0] == "next";
                // "next" asks the service for the next export number instead of the current one;
                // either way the number is printed only on success.
                if (Print(next ? "kolejny numer paczki" : "numer paczki", next ? FBankTransfer.GetNextExportNumber(out number) : FBankTransfer.GetExportNumber(out number)))
                    Console.WriteLine("numer: " + number);
            };

            // send <ids> [background]
            Commands["send"] = args =>
            {
                var ids = Ids(args);
                // The word "background" is also skipped by Ids, so it can stand among the
                // identifiers.
                bool background = args.Contains("background");
                var folders = new List<string>();
                List<BankTransferDocument> transfers;
                if (Print("odczyt przelewów", FBankTransfer.GetBankTransfers(ids, out transfers)))
                    foreach (var t in transfers)
                    {
                        IBankAccount account;
                        // Collects the transfers folder of each principal account; accounts that
                        // fail to load or have no folder are skipped, and environment variables in
                        // the path are expanded.
                        if (FBankAccounts.GetBankAccountByAccountNo(t.Principal.Account, out account).Success && !string.IsNullOrEmpty(account?.TransfersFolder))
                            folders.Add(Environment.ExpandEnvironmentVariables(account.TransfersFolder));
                    }
                folders = folders.Distinct().ToList();
                // A snapshot of existing files lets new ones be found after sending; for example,
                // a folder with a.txt that then holds a.txt and b.txt prints only b.txt.
                var before = new HashSet<string>(folders.Where(Directory.Exists).SelectMany(Directory.GetFiles));
                // background is passed by ref and printed afterwards, so the printed value is the
                // one the service left in it.
                Print("wysyłanie przelewów", FBankTransfer.SendBankTransfers(ids, ref background));
                Console.WriteLine("w tle: " + (background ? "tak" : "nie"));
                foreach (var file in folders.Where(Directory.Exists).SelectMany(Directory.GetFiles).Where(f => !before.Contains(f)).OrderBy(f => f))
                    Console.WriteLine("plik: " + file);
                // The transfers are reloaded after sending so their new states and package numbers
                // are shown.
                if (FBankTransfer.GetBankTransfers(ids, out transfers).Success)
                    foreach (var t in transfers) PrintTransfer(t);
            };

            // transfers-export <company account> <file> <ids>: the file written by the account's bank system transfer format
            Commands["transfers-export"] = args =>
            {
                IBankAccount account;
                if (!Print("rachunek", FBankAccounts.GetBankAccountByAccountNo(args[0], out account))) return;
                // Only a bank system whose transfer out format is an IBankTransferFileFormat can
                // write a file; anything else ends with an error message.
                var format = account?.BankSystem?.TransferOutFormat as IBankTransferFileFormat;
                if (format == null)
                {
                    Console.WriteLine("błąd: rachunek nie ma systemu bankowego z plikowym formatem przelewów");
                    return;
                }
                List<BankTransferDocument> transfers;
                // Identifiers start at the third word, after the account number and the file path.
                if (!Print("odczyt przelewów", FBankTransfer.GetBankTransfers(Ids(args.Skip(2)), out transfers))) return;
                // File.Create replaces an existing file; the using block closes the stream before
                // the file length is read below.
                using (var stream = File.Create(args[1]))
                    if (!Print("eksport przelewów (" + format.FormatName + ")", format.ExportDocumentsToBankFile(transfers, account, stream))) return;
                Console.WriteLine("plik: " + Path.GetFullPath(args[1]) + " (" + new FileInfo(args[1]).Length + " B, przelewów: " + transfers.Count + ")");
            };

            // transfer-import <xmlfile>
            Commands["transfer-import"] = args =>
            {
                var xml = new XmlDocument();
                xml.Load(args[0]);
                // The Guids of all transfers before the import let the new ones be picked out and
                // printed afterwards.
                var before = new HashSet<Guid>(AllTransfers().Select(t => t.Id.GuidId));
                if (!Print("import przelewu", ImportBankTransferExecutor.RegisterTask(new BankTransferDocumentProvider(), xml, "Import przelewu z pliku " + Path.GetFileName(args[0])))) return;
                foreach (var t in AllTransfers().Where(t => !before.Contains(t.Id.GuidId))) PrintTransfer(t);
            };
        }

        /// <summary>
        /// Keys are lowercase because the transfers command lowercases names before the lookup;
        /// statuses come from both the bank and the general documents hierarchies.
        /// </summary>
        private static readonly Dictionary<string, Guid> StatusNames = new Dictionary<string, Guid>
        {
            { "foracceptance", BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid },
            { "notaccepted", BankDocumentsHierarchy.Dictionaries.Statuses.Elements.NotAccepted.Guid },
            { "tosend", BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid },
            { "sent", PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid },
            { "canceled", PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Guid },
            { "bankrejected", BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Guid },
            { "executed", BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid },
        };

        private static BankTransferDocument NewTransfer(string type)
        {
            // The type is matched case-insensitively, so "ZUS" and "zus" give the same class.
            switch (type.ToLowerInvariant())
            {
                case "plain": return new BankTransferPlainDocument();
                case "us": return new BankTransferUsDocument();
                case "zus": return new BankTransferZusDocument();
                case "currency": return new BankTransferCurrencyDocument();
                case "sepa": return new BankTransferSepaDocument();
                default: throw new ArgumentException("nieznany typ przelewu '" + type + "' (plain, us, zus, currency, sepa)");
            }
        }

        /// <summary>Sets the fields given on the command line, as the transfer screen would.</summary>
        private static void Fill(BankTransferDocument doc, Dictionary<string, string> o)
        {
            string v;
            // The account option also copies the account's BIC into the principal and its
            // currency, unless a currency option is given; a failed account lookup still leaves
            // the account number set.
            if (o.TryGetValue("account", out v))
            {
                doc.Principal.Account = v;
                IBankAccount account;
                if (FBankAccounts.GetBankAccountByAccountNo(v, out account).Success && account != null)
                {
                    doc.Principal.SwiftBicCode = account.SWIFT_BIC;
                    if (!o.ContainsKey("currency") && !string.IsNullOrEmpty(account.Currency)) doc.Currency = account.Currency;
                }
            }
            if (o.TryGetValue("recipient", out v)) doc.Recipient.Account = v;
            if (o.TryGetValue("name", out v)) doc.Recipient.Name = v;
            if (o.TryGetValue("street", out v)) doc.Recipient.Street = v;
            if (o.TryGetValue("postcode", out v)) doc.Recipient.PostCode = v;
            if (o.TryGetValue("place", out v)) doc.Recipient.Place = v;
            if (o.TryGetValue("swift", out v)) doc.Recipient.SwiftBicCode = v;
            // A comma is read as the decimal point, so "12,50" becomes 12.50; a value like
            // "1.234,50" becomes "1.234.50" and throws FormatException.
            if (o.TryGetValue("amount", out v)) doc.Amount = decimal.Parse(v.Replace(',', '.'), CultureInfo.InvariantCulture);
            if (o.TryGetValue("currency", out v)) doc.Currency = v;
            // The date must match yyyy-MM-dd exactly, otherwise ParseExact throws FormatException.
            if (o.TryGetValue("date", out v)) doc.RealizationDate = DateTime.ParseExact(v, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (o.TryGetValue("ref", out v)) doc.ReferenceNumber = v;
            if (o.TryGetValue("info", out v)) doc.AdditionalInfo = v;
            // The issue date is set to today only when empty, so an edited transfer keeps its own.
            if (!doc.IssueDate.HasValue) doc.IssueDate = SCTDateTime.Today;

            if (doc is BankTransferPlainDocument plain)
            {
                if (o.TryGetValue("title", out v)) plain.Title = v;
                // Only the vat option turns the split payment on; nip, invoice and paymentid are
                // stored even without it.
                if (o.TryGetValue("vat", out v))
                {
                    plain.VatTransfer = true;
                    plain.VatTransferAmount = decimal.Parse(v.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
                if (o.TryGetValue("nip", out v)) plain.VatTransferNIP = v;
                if (o.TryGetValue("invoice", out v)) plain.VatTransferInvoiceNumber = v;
                if (o.TryGetValue("paymentid", out v)) plain.VatTransferPaymentID = v;
            }
            else if (doc is BankTransferUsDocument us)
            {
                if (o.TryGetValue("idtype", out v)) us.PrincipalIdentifierType = v;
                if (o.TryGetValue("payerid", out v)) us.PrincipalIdentifier = v;
                if (o.TryGetValue("form", out v)) us.FormSymbol = v;
                // The obligation is given value, else the current one, else an empty string, so it
                // is never left null.
                us.ObligationIdentification = o.TryGetValue("obligation", out v) ? v : us.ObligationIdentification ?? string.Empty;
                if (o.TryGetValue("period", out v))
                {
                    // The period is split at the first colon: "M:24M05" gives type M, parsed
                    // case-insensitively, and value "24M05"; "M" alone gives an empty value, and
                    // an unknown type throws.
                    var p = v.Split(new[] { ':' }, 2);
                    us.PeriodType.PeriodType = (BankTransferUsDocument.TPeriodType)Enum.Parse(typeof(BankTransferUsDocument.TPeriodType), p[0], true);
                    us.PeriodType.PeriodValue = p.Length > 1 ? p[1] : string.Empty;
                }
            }
            else if (doc is BankTransferZusDocument zus)
            {
                if (o.TryGetValue("nip", out v)) zus.PayerNIPIdentifier = v;
                // As with the obligation, these ZUS fields fall back to the current value and then
                // to an empty string, so they are never null after Fill.
                zus.PayerIdentifierType = o.TryGetValue("payertype", out v) ? v : zus.PayerIdentifierType ?? string.Empty;
                zus.PayerIdentifier = o.TryGetValue("payerid", out v) ? v : zus.PayerIdentifier ?? string.Empty;
                // The payment type is parsed case-insensitively; a letter outside the enum throws
                // ArgumentException.
                if (o.TryGetValue("paytype", out v)) zus.PaymentType = (BankTransferZusDocument.TPaymentType)Enum.Parse(typeof(BankTransferZusDocument.TPaymentType), v, true);
                zus.Period = o.TryGetValue("zperiod", out v) ? v : zus.Period ?? string.Empty;
                if (o.TryGetValue("decl", out v)) zus.DeclarationNumber = v;
                zus.DecisionNumber = o.TryGetValue("decision", out v) ? v : zus.DecisionNumber ?? string.Empty;
            }
            else if (doc is BankTransferCurrencyDocument currency)
            {
                if (o.TryGetValue("title", out v)) currency.Title = v;
                // Charges are parsed case-insensitively into TransferCharge, so "sha" works as
                // well as "SHA".
                if (o.TryGetValue("charges", out v)) currency.Charges = (TransferCharge)Enum.Parse(typeof(TransferCharge), v, true);
            }
            else if (doc is BankTransferSepaDocument sepa)
            {
                if (o.TryGetValue("title", out v)) sepa.Title = v;
            }
        }

        private static void ChangeStates(string what, string[] args, Func<IEnumerable<IIdentifier>, IResult> change)
        {
            // The change result is only printed, so the transfers are reloaded and shown even when
            // the change failed.
            var ids = Ids(args);
            Print(what, change(ids));
            List<BankTransferDocument> transfers;
            if (FBankTransfer.GetBankTransfers(ids, out transfers).Success)
                foreach (var t in transfers) PrintTransfer(t);
        }

        /// <summary>The saved transfers, as the ERP's list of transfers shows them.</summary>
        private static List<BankTransferDocument> AllTransfers()
        {
            // Goes through the whole document listing, keeps only bank transfer documents and
            // converts each to its typed class; documents that fail to convert are dropped
            // silently.
            var list = new List<BankTransferDocument>();
            Symfonia.Common.DAL.IDREnumerable<PrilaDex.Documents.DBDocument> docs;
            // The listing's result goes through CResult.Verify before the loop uses docs.
            CResult.Verify(PrilaDex.Documents.Services.FDocuments.GetDocuments(out docs, -1, null, null, null));
            // The using block disposes the enumerable once the loop ends.
            using (docs)
                foreach (var d in docs)
                    if (FBankTransfer.IsBankTransferDocument(d))
                    {
                        BankTransferDocument t;
                        if (FBankTransfer.GetBankTransferDocumentObjectByType(d, out t).Success) list.Add(t);
                    }
            return list;
        }

        private static IIdentifier Id(string word)
        {
            Guid guid;
            // A word that parses as a Guid becomes a Guid identifier, otherwise an integer one, so
            // "12" gives id 12 and "abc" throws FormatException.
            return Guid.TryParse(word, out guid) ? new CIdentifier(guid) : new CIdentifier(int.Parse(word));
        }

        private static List<IIdentifier> Ids(IEnumerable<string> args)
        {
            // Skips options and the "background" word, splits on commas and drops empty pieces, so
            // "1,,2" and "3" give ids 1, 2 and 3.
            return args.Where(a => !a.Contains("=") && a != "background").SelectMany(a => a.Split(',')).Where(a => a.Length > 0).Select(Id).ToList();
        }

        private static void PrintTransfer(BankTransferDocument t, bool details = false)
        {
            // One summary line per transfer; the reference and package parts appear only when a
            // reference is set and ExportId is above zero.
            Console.WriteLine("przelew " + t.Id.IntId + " (" + t.Id.GuidId + "): " + t.DocumentsType + ", stan '" + FBankTransfer.GetBankTransferStateNameFromGuid(t.InternalStateId.GuidId) +
                "', " + t.Amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + t.Currency + ", z " + t.Principal.Account + " do " + t.Recipient.Account + " (" + t.Recipient.Name + ")" +
                (string.IsNullOrEmpty(t.ReferenceNumber) ? "" : ", ref " + t.ReferenceNumber) + (t.ExportId > 0 ? ", paczka " + t.ExportId : ""));
            // Details add the realization date, principal name, title, the split payment data when
            // present, and the attachment names.
            if (!details) return;
            Console.WriteLine("  data realizacji: " + t.RealizationDate.ToString("yyyy-MM-dd") + ", zleceniodawca: " + t.Principal.Name + ", tytuł: " + TitleOf(t));
            if (t is BankTransferPlainDocument p && p.VatTransfer)
                Console.WriteLine("  podzielona płatność: VAT " + p.VatTransferAmount.ToString("0.00", CultureInfo.InvariantCulture) + ", NIP " + p.VatTransferNIP + ", faktura " + p.VatTransferInvoiceNumber);
            foreach (var a in t.Attachments) Console.WriteLine("  załącznik: " + a.Name);
        }

        private static string TitleOf(BankTransferDocument t)
        {
            // Plain, currency and SEPA transfers have a title field; tax and ZUS transfers get one
            // built from form symbol and period or from payment type and period, and any other
            // class gives an empty string.
            if (t is BankTransferPlainDocument p) return p.Title;
            if (t is BankTransferCurrencyDocument c) return c.Title;
            if (t is BankTransferSepaDocument s) return s.Title;
            if (t is BankTransferUsDocument u) return u.FormSymbol + " " + u.PeriodType.PeriodValue;
            if (t is BankTransferZusDocument z) return "ZUS " + z.PaymentType + " " + z.Period;
            return string.Empty;
        }
    }
}
