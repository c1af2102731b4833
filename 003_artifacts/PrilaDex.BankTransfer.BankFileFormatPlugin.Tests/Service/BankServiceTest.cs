/*
 * Tests for sending transfers through an HTTP bank conversion service instead of a file-format
 * plugin. The Converter class starts the BankConverter executable under mono on a free loopback
 * port and waits for its startup line. Class setup points BankService.Instance at it, turns on the
 * cloud logging parameter and sets RegisteredBankServiceFormatsGetDateTime to DateTime.MinValue;
 * class cleanup undoes the first two, stops the process and deletes the folders Account made. Each
 * test runs with a UI synchronization context, the previous one restored afterwards. Tests that
 * start their own Converter point the service at it and switch back to the shared one in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.BankTransfer.Service.BankService;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Tests
{
    /// <summary>The converter stand-in (stubs/BankConverter) run with mono on a free port, stopped when disposed.</summary>
    internal sealed class Converter : IDisposable
    {
        /// <summary>
        /// Runs until Dispose kills it or it exits by itself.
        /// </summary>
        private readonly Process process;
        /// <summary>
        /// Base address of the started process, set only after its startup line was read.
        /// </summary>
        public string Url { get; }

        public Converter(string arguments = "")
        {
            // Up to three attempts: the port is freed before the process binds it, so another
            // program may take it in between; an attempt whose process prints nothing is retried,
            // and the third goes on to the assertion.
            for (int attempt = 1; ; attempt++)
            {
                // Port 0 lets the system choose a free port; the listener is stopped at once so
                // the process can bind that port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // UseShellExecute must be false to redirect the streams; the executable path is
                // quoted in case it holds spaces, then the port and any extra arguments follow.
                process = Process.Start(new ProcessStartInfo("mono", "\"" + Exe() + "\" " + port + " " + arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                var line = process.StandardOutput.ReadLine();
                if (line == null && attempt < 3) continue; // the port was taken meanwhile
                // On the last attempt a missing line falls back to the error output, so the
                // failure message shows why the process did not start.
                StringAssert.StartsWith(line ?? process.StandardError.ReadToEnd(), "BankConverter:");
                // Both streams are drained on background threads for the life of the process, so a
                // full pipe buffer cannot block it, and the threads do not keep the test host
                // alive.
                new System.Threading.Thread(() => process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
                new System.Threading.Thread(() => process.StandardError.ReadToEnd()) { IsBackground = true }.Start();
                Url = "http://127.0.0.1:" + port;
                return;
            }
        }

        /// <summary>BankConverter.exe built beside the tests, in the artifacts layout or in its own bin folder.</summary>
        private static string Exe()
        {
            // The trailing separator is trimmed so DirectoryInfo.Name gives the last folder name
            // rather than an empty one.
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Walks from the output folder up to the root, trying three layouts at each level, and
            // returns the first path that exists; for an output folder bin/X/Y it looks for
            // stubs/BankConverter/bin/X/Y/BankConverter.exe at each ancestor.
            for (var d = output; d != null; d = d.Parent)
                foreach (var exe in new[] { Path.Combine(d.FullName, "BankConverter.exe"), Path.Combine(d.FullName, "BankConverter", output.Name, "BankConverter.exe"),
                    Path.Combine(d.FullName, "stubs", "BankConverter", "bin", output.Parent.Name, output.Name, "BankConverter.exe") })
                    if (File.Exists(exe)) return exe;
            // Assert.Fail throws, so null is never actually returned.
            Assert.Fail("BankConverter.exe not built: dotnet build stubs/BankConverter/BankConverter.csproj");
            return null;
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process is gone before the next Converter or test class
            // starts.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }

    [TestClass]
    public class BankServiceTest
    {
        /// <summary>
        /// Ids of the service's pain format and of the statement input format used by Account; the
        /// first must equal the id the service format list reports.
        /// </summary>
        private static readonly Guid PkoPain = new Guid("5b0c2d7e-8a41-4c3e-9f25-1d6a7e3b9c01"), BphMt940 = new Guid("8c027807-23b7-4a0e-aa2e-e113ded6b6d9");
        private static Converter converter;
        /// <summary>
        /// Service address from before the tests, restored in Stop for later test classes.
        /// </summary>
        private static string baseApiUrl;
        /// <summary>
        /// Folders made by Account; Stop deletes those that exist, recursively.
        /// </summary>
        private static readonly List<string> folders = new List<string>();

        [ClassInitialize]
        public static void Start(TestContext context)
        {
            converter = new Converter();
            // The singleton's address is saved before it is overwritten so Stop can restore it.
            baseApiUrl = BankService.BankService.Instance.BaseApiUrl;
            BankService.BankService.Instance.BaseApiUrl = converter.Url;
            PrilaDex.Tools.ParametersService.SetParameterValue(PrilaDex.DocumentsSystem.ParametersFuncionality.EP_BankTransferLogToCloud, true);
            FBankFormatPlugin.RegisteredBankServiceFormatsGetDateTime = DateTime.MinValue;
        }

        [ClassCleanup]
        public static void Stop()
        {
            PrilaDex.Tools.ParametersService.SetParameterValue(PrilaDex.DocumentsSystem.ParametersFuncionality.EP_BankTransferLogToCloud, false);
            BankService.BankService.Instance.BaseApiUrl = baseApiUrl;
            converter.Dispose();
            foreach (var folder in folders.Where(Directory.Exists)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// Context current before UiThread, put back after each test.
        /// </summary>
        private System.Threading.SynchronizationContext testContext;

        /// <summary>The test runs on a UI thread, as the ERP's screens call the facades (see UiSynchronizationContext).</summary>
        [TestInitialize]
        public void UiThread()
        {
            testContext = System.Threading.SynchronizationContext.Current;
            UiSynchronizationContext.Install();
        }

        [TestCleanup]
        public void NoUiThread()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(testContext);
        }

        [TestMethod]
        public void ServiceFormats_FromTheMatrix_ListedBesideThePluginFormats()
        {
            ICollection<IBankTransferFileFormat> formats;
            Assert.IsTrue(FBankFormatPlugin.GetBankFormats(out formats).Success);

            // Service formats are told apart from the plugin's formats by their type.
            var service = formats.OfType<Export_BankService>().ToList();
            // Exactly these two service bank names, in any order.
            CollectionAssert.AreEquivalent(new[] { "pkobp", "mbank" }, service.Select(f => f.BankServiceBankName).ToList());
            var pko = service.Single(f => f.BankServiceBankName == "pkobp");
            Assert.AreEqual(PkoPain, pko.Id.GuidId);
            Assert.AreEqual("PKO Bank Polski", pko.BankName);
            Assert.AreEqual("[ISO 20022] pain.001.001.03 (Beta)", pko.FormatName);
            Assert.AreEqual("pain", pko.BankServiceFormatName);
            Assert.IsTrue(formats.Count > service.Count, "the plugin formats stay listed");

            IBankTransfersSendFormat found;
            // Looking up by id returns the very instance from the list.
            Assert.IsTrue(FBankFormatPlugin.GetBankFormat(out found, new CIdentifier(PkoPain)).Success);
            Assert.AreSame(pko, found);
            Assert.IsInstanceOfType(found, typeof(IBankSystemPart));
            CollectionAssert.Contains(((ISupportedBankTransferTypesInfo)found).SupportedBankTransferTypes.ToList(), typeof(BankTransferCurrencyDocument));

            // a matrix the client cannot read: the cause stays with the error
            var matrix = Path.Combine(Path.GetTempPath(), "bank-service-bad-matrix-" + Guid.NewGuid().ToString("N") + ".json");
            // A lastUpdated value that is not a date, which the client fails to parse.
            File.WriteAllText(matrix, @"{""lastUpdated"":""wczoraj""}");
            try
            {
                using (var bad = new Converter("--matrix \"" + matrix + "\""))
                {
                    BankService.BankService.Instance.BaseApiUrl = bad.Url;
                    // Task.Run keeps the awaited continuations off the installed UI context while
                    // this thread blocks, and GetResult rethrows the original exception rather
                    // than an AggregateException, which ThrowsException needs for its exact type
                    // match.
                    var ex = Assert.ThrowsException<BankTransferException>(() => System.Threading.Tasks.Task.Run(() => BankService.BankService.Instance.GetCompatibilityMatrixAsync(Authentication.GetValidToken())).GetAwaiter().GetResult());
                    Assert.IsInstanceOfType(ex.InnerException, typeof(Newtonsoft.Json.JsonException));
                }
            }
            finally
            {
                // Restores the shared converter's address even when an assertion fails.
                BankService.BankService.Instance.BaseApiUrl = converter.Url;
                File.Delete(matrix);
            }
        }

        [TestMethod]
        public void SendThroughService_ConvertedFileInTheSystemsEncoding()
        {
            // At most 1000 transfers a file, so both transfers go into one file; Windows_1250 is
            // the encoding parameter.
            var folder = Account("05102010260000000000000911", "Serwis 1250", 1000, "Windows_1250");
            var first = TransferTestData.Saved(TransferTestData.Plain("05102010260000000000000911", 123.45m));
            var second = TransferTestData.Plain("05102010260000000000000911", 10m);
            second.Recipient.Name = "Zakład Łódź";
            second.VatTransfer = true;
            second.VatTransferAmount = 2.30m;
            second.VatTransferNIP = "1234563218";
            second.VatTransferInvoiceNumber = "FV 1/2024";
            TransferTestData.Saved(second);

            bool background = false;
            // The send sets the ref flag, checked just after.
            var result = TransferTestData.Tasks(() => FBankTransfer.SendBankTransfers(new[] { first.Id, second.Id }, ref background));

            Assert.IsTrue(result.Success, result.ToString());
            Assert.IsTrue(background);
            // Exactly one file: both transfers went in one packet.
            var file = Directory.GetFiles(folder).Single();
            StringAssert.EndsWith(file, ".xml");
            var bytes = File.ReadAllBytes(file);
            var text = Encoding.GetEncoding(1250).GetString(bytes);
            StringAssert.Contains(text, "Zakład Łódź");
            // Windows-1250 stores each of these characters in one byte, so character and byte
            // counts match; UTF-8 would need two bytes for each Polish letter.
            Assert.AreEqual(text.Length, bytes.Length, "one byte a character: Windows-1250");
            XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";
            var transactions = XDocument.Parse(text).Descendants(ns + "CdtTrfTxInf").ToList();
            Assert.AreEqual(2, transactions.Count);
            // Transactions come in file order; the amount uses a dot separator.
            Assert.AreEqual("123.45", (string)transactions[0].Descendants(ns + "InstdAmt").Single());
            // split payment: the VAT sections before the title
            StringAssert.StartsWith(string.Concat(transactions[1].Descendants(ns + "Ustrd").Select(u => u.Value)), "/VAT/2,30/IDC/1234563218/INV/FV 1/2024/TXT/Faktura 10");
            // Read back so the ReferenceNumber set by the send can be compared with EndToEndId.
            Assert.IsTrue(FBankTransfer.GetBankTransfer(first.Id, out first).Success);
            Assert.AreEqual(first.ReferenceNumber, (string)transactions[0].Descendants(ns + "EndToEndId").Single());
            // The debtor account appears as an IBAN: "PL" followed by the 26 digits.
            Assert.AreEqual("PL05102010260000000000000911", (string)XDocument.Parse(text).Descendants(ns + "DbtrAcct").Single().Descendants(ns + "IBAN").Single());
            Assert.AreEqual(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid, first.InternalStateId.GuidId);
        }

        [TestMethod]
        public void SendThroughService_TransientErrorsRetriedDataErrorsNot_EachReachesTheResult()
        {
            // One transfer a file, so each transfer is a packet of its own.
            var folder = Account("75102010260000000000000912", "Serwis paczki", 1, "UTF8");
            var a = TransferTestData.Saved(TransferTestData.Plain("75102010260000000000000912", 1m));
            var b = TransferTestData.Saved(TransferTestData.Plain("75102010260000000000000912", 2m));
            var matrix = Path.Combine(Path.GetTempPath(), "bank-service-empty-matrix-" + Guid.NewGuid().ToString("N") + ".json");
            // A matrix listing no supported banks, so the service refuses the payment format.
            File.WriteAllText(matrix, @"{""endpoints"":{""payment"":{""supportedBanks"":[]}}}");
            bool background = false;
            try
            {
                // The count 4 matches the three failed attempts of the first send plus the one
                // failure before success in the second.
                using (var busy = new Converter("--busy 4"))
                {
                    BankService.BankService.Instance.BaseApiUrl = busy.Url;
                    // 503 three times: the whole send stops after the first packet
                    var result = TransferTestData.Tasks(() => FBankTransfer.SendBankTransfers(new[] { a.Id, b.Id }, ref background));
                    var errors = TransferTestData.Errors(result);
                    // The error records three attempts for the 503.
                    StringAssert.Contains(errors, "Serwis Bankowy: Błąd HTTP: ServiceUnavailable (HTTP 503), liczba prób: 3. Szczegóły: Service Unavailable");
                    // The error counts the one transfer left unsent.
                    StringAssert.Contains(errors, "Przerwano wysyłanie - pozostałe przelewy (1) nie zostały wysłane.");
                    // No file is written; the folder listing and errors go into the failure
                    // message.
                    Assert.AreEqual(0, Directory.GetFiles(folder).Length, string.Join(", ", Directory.GetFiles(folder)) + errors);
                    BankTransferDocument unsent;
                    Assert.IsTrue(FBankTransfer.GetBankTransfer(a.Id, out unsent).Success);
                    Assert.AreEqual(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid, unsent.InternalStateId.GuidId, "the failed send is undone");

                    // 503 once, then converted
                    result = TransferTestData.Tasks(() => FBankTransfer.SendBankTransfers(new[] { b.Id }, ref background));
                    Assert.IsTrue(result.Success, result.ToString());
                    Assert.AreEqual(1, Directory.GetFiles(folder).Length);
                }
                // New transfers, since a and b were already handled above.
                var c = TransferTestData.Saved(TransferTestData.Plain("75102010260000000000000912", 3m));
                var d = TransferTestData.Saved(TransferTestData.Plain("75102010260000000000000912", 4m));
                using (var dropped = new Converter("--matrix \"" + matrix + "\""))
                {
                    BankService.BankService.Instance.BaseApiUrl = dropped.Url;
                    // 422 (the bank no longer served): not retried, the next packet still goes
                    var result = TransferTestData.Tasks(() => FBankTransfer.SendBankTransfers(new[] { c.Id, d.Id }, ref background));
                    var errors = TransferTestData.Errors(result);
                    // A 422 is recorded with a single attempt: it is not retried.
                    StringAssert.Contains(errors, "Serwis Bankowy: Nieprzetwarzalne dane: Nieobsługiwany format banku (HTTP 422), liczba prób: 1. Szczegóły: Unsupported bank format; Bank 'pkobp'");
                    // Two distinct packet numbers appear among the failures, one a transfer, since
                    // the 422 does not stop the send.
                    Assert.AreEqual(2, System.Text.RegularExpressions.Regex.Matches(errors, @"Nie udało się wysłać paczki przelewów nr \d+").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).Distinct().Count(), errors);
                    Assert.IsFalse(errors.Contains("Przerwano wysyłanie"), errors);
                    // Still one file, the one from b; neither c nor d produced one.
                    Assert.AreEqual(1, Directory.GetFiles(folder).Length);
                }
            }
            finally
            {
                BankService.BankService.Instance.BaseApiUrl = converter.Url;
                File.Delete(matrix);
            }
        }

        /// <summary>
        /// Session manager that returns a null token for any service.
        /// </summary>
        private sealed class NoSession : Symfonia.Authorization.Application.Interfaces.IAuthSessionManager
        {
            public System.Threading.Tasks.Task<string> GetTokenAsync(string serviceName, bool refreshIfExpired) => System.Threading.Tasks.Task.FromResult<string>(null);
        }

        [TestMethod]
        public void SendThroughService_WithoutToken_RefusedAndLeftToSendAgain()
        {
            var folder = Account("48102010260000000000000913", "Serwis bez tokena", 1000, "UTF8");
            var transfer = TransferTestData.Saved(TransferTestData.Plain("48102010260000000000000913", 5m));
            // Kept so finally can restore it for the resend and later tests.
            var session = Authentication.AuthSessionManager;
            bool background = false;
            Authentication.AuthSessionManager = new NoSession();
            try
            {
                // Without a token the send is refused before anything is written.
                StringAssert.Contains(TransferTestData.Errors(FBankTransfer.SendBankTransfers(new[] { transfer.Id }, ref background)), "nie zostaną wysłane. Brak Tokena.");
            }
            finally
            {
                Authentication.AuthSessionManager = session;
            }

            // Sending the same transfer again succeeds, so the refusal left it sendable.
            var result = TransferTestData.Tasks(() => FBankTransfer.SendBankTransfers(new[] { transfer.Id }, ref background));
            Assert.IsTrue(result.Success, result.ToString());
            Assert.AreEqual(1, Directory.GetFiles(folder).Length);
        }

        /// <summary>A company account whose bank system sends transfers through the service's PKO pain format; its empty transfers folder.</summary>
        private static string Account(string accountNo, string systemName, int maxInFile, string encoding)
        {
            // A new bank system each call: MT940 statements in, the service's pain format out, at
            // most maxInFile transfers a file.
            var system = new CBankSystem { Name = systemName, StatementInFormatId = new CIdentifier(BphMt940), TransferOutFormatId = new CIdentifier(PkoPain), MaximumTransfersQuantityInFile = maxInFile };
            // Single throws if the format has no EncodingType parameter.
            system.TransferOutFormatParameters.Single(p => p.PropertyName == "EncodingType").Value = encoding;
            var result = FBankSystem.SaveBankSystem(system);
            Assert.IsTrue(result.Success, result.ToString());
            // A GUID makes the folder unique for each call; it is registered for deletion before
            // the account is saved.
            var folder = Path.Combine(Path.GetTempPath(), "bank-service-transfers-" + accountNo + "-" + Guid.NewGuid().ToString("N"));
            folders.Add(folder);
            // The name uses the last four digits: Substring(22) of a 26-digit number, so
            // 05102010260000000000000911 gives "Rachunek 0911".
            result = FBankAccounts.SaveBankAccount(new CBankAccount("Rachunek " + accountNo.Substring(22), "PKO BP", accountNo)
            {
                Currency = "PLN", SWIFT_BIC = "BPKOPLPW", TransfersFolder = folder, BankSystemGuid = system.Id.GuidId
            });
            Assert.IsTrue(result.Success, result.ToString());
            return folder;
        }
    }
}
