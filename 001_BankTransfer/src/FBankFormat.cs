/*
 * Supplies bank file formats to the bank transfer module and prepares transfer documents and their
 * file paths for export. Format lists are cached per user session in a nested state object:
 * locally scanned plugin formats are created lazily after Initialize resets the scanner, and
 * formats from the online bank service are fetched on demand, throttled by a shared interval.
 * Callers that read formats go through Initialize first, so the scanner exists before any lookup.
 * Path helpers turn relative and profile-based folders into usable directories, and
 * PrepareBankTransferToSend stamps, serializes, attaches and saves a transfer under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using PrilaDex.Automation.Defs.Plugins;
using PrilaDex.BankTransfer.Infrastructure;
using PrilaDex.BankTransfer.Service.BankService;
using PrilaDex.Defs;
using PrilaDex.Documents;
using PrilaDex.DocumentsRepository.Definitions;
using PrilaDex.DocumentsRepository.Services;
using Symfonia.Common.Defs;
using Symfonia.Common.Essets;
using Symfonia.Common.StructTree;
using Symfonia.Common.AccessControl;
using System.Net.Http;

namespace PrilaDex.BankTransfer.Service
{
    public static class FBankFormatPlugin
    {
        [Obsolete("Proszę nie używać tego identyikatora, należy podawać łańcuch znaków w postaci NazwaObiektu.NazwaAkcji"), ObsoleteFrom("15.0.508.0")]
        const string TRACE_ID = "BankFormatsLoader";

        /// <summary>
        /// Per-session state is stored in the current session under the class name as key and
        /// created on first access, so every later call in that session sees the same instance.
        /// </summary>
        static CSessionData SessionData
        {
            get
            {
                var sessionDataKey = typeof(FBankFormatPlugin).Name;
                var sessionData = FCommonServer.CurrentSession.GetData<CSessionData>(sessionDataKey);
                if (sessionData == null)
                {
                    sessionData = new CSessionData();
                    FCommonServer.CurrentSession[sessionDataKey] = sessionData;
                }
                return sessionData;
            }
        }

        /// <summary>
        /// Only replaces the plugin scanner with a fresh lazy one; the actual scan runs on the
        /// first read of the plugin format list. Initialize and Deinitialize lock on the same
        /// object, so they never run at once. Because a C# lock is reentrant, a nested call on the
        /// same thread would still get in; the Initializing flag makes such a call return at once.
        /// </summary>
        public static IResult Initialize()
        {
            IResult result = new CResult(ServicesRes.Initialize_FBankFileFormat);

            lock (SessionData.Initialized)
            {
                if (SessionData.Initialized)
                    return result;

                if (SessionData.Initializing)
                    return result;

                try
                {
                    SessionData.Initializing = true;

                    SessionData.RegisteredBankFormatsReset();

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

                return result;
            }
        }

        /// <summary>
        /// Mirrors Initialize: it resets the scanner and clears the state, so the next Initialize
        /// starts from a new scanner. It leaves the cached service format list as it is.
        /// </summary>
        public static IResult Deinitialize()
        {
            IResult result = SCTParamsValidator.Validate(ServicesRes.Deinitialize_FBankFileFormat);

            lock (SessionData.Initialized)
            {
                if (!SessionData.Initialized)
                    return result;

                if (SessionData.Initializing)
                    return result;

                try
                {
                    SessionData.Initializing = true;

                    SessionData.RegisteredBankFormatsReset();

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

                return result;
            }
        }

        /// <summary>
        /// The profile part of the path is replaced by the literal %UserProfile% so the stored
        /// default stays valid for any user. For example, a profile folder followed by \Documents
        /// becomes %UserProfile%\Documents\&lt;company&gt;\&lt;product line&gt;;
        /// CreateDirectoryIfNotExists expands it again before use.
        /// </summary>
        public static string GetBankDocumentsDefaultDirectoryPath()
        {
            string personalFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string userProfileEnv = Environment.GetEnvironmentVariable("UserProfile");
            if (!string.IsNullOrEmpty(userProfileEnv))
            {
                personalFolderPath = personalFolderPath.Replace(userProfileEnv, "%UserProfile%");
            }
            return Path.Combine(Path.Combine(personalFolderPath, FConfig.ConfigurationProductCompanyName), FConfig.ConfigurationProductLineName);
        }

        public static string GetStatementsDefaultDirectoryPath()
        {
            return Path.Combine(GetBankDocumentsDefaultDirectoryPath(), "Wyciągi");
        }

        /// <summary>
        /// A relative path resolves against the current directory, so it differs from its full
        /// form; the current-directory prefix is then swapped for basePath. For example,
        /// "Transfers2" with current directory C:\App becomes C:\App\Transfers2, then
        /// basePath\Transfers2. Absolute paths come back unchanged.
        /// </summary>
        public static string GetFullPath(string path, string basePath)
        {
            var fullPath = Path.GetFullPath(path);
            if (fullPath != path)
            {
                var setupPath = Path.GetFullPath(".");
                path = fullPath.Replace(setupPath, basePath);
            }
            return path;
        }

        /// <summary>
        /// Returns false instead of throwing when the path cannot be expanded or created.
        /// </summary>
        public static bool CreateDirectoryIfNotExists(string dirPath)
        {
            dirPath = Environment.ExpandEnvironmentVariables(dirPath);
            try
            {
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string GetTransfersDefaultDirectoryPath()
        {
            return Path.Combine(GetBankDocumentsDefaultDirectoryPath(), "Przelewy");
        }
        /// <summary>
        /// Minimum time between two attempts to fetch service formats while the session cache is
        /// still null.
        /// </summary>
        public static TimeSpan BankServiceFormatsGetMaxFrequency { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Static, so the throttle is shared by all sessions, while the fetched list is kept per
        /// session.
        /// </summary>
        public static DateTime RegisteredBankServiceFormatsGetDateTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Matches by runtime type across plugin and service formats together; when the service
        /// list is null or empty, only plugin formats are searched. Reading the list can start a
        /// service fetch.
        /// </summary>
        public static IResult GetBankFormats<T>(out ICollection<T> formats) where T : IBankFormat
        {
            IResult result = new CResult("Pobieranie formatów bankowych danego typu");
            result.Check(Initialize());

            formats = new List<T>();

            try
            {
                foreach (IBankFormat format in SessionData.RegisteredBankFormats)
                {
                    if (format is T)
                        formats.Add((T)format);
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        public static IResult GetBankFormat<T>(out T format, IIdentifier formatId) where T : IBankFormat
        {
            IResult result = new CResult("Pobranie formatu bankowego danego typu o zadanym Id");
            result.Check(Initialize());

            format = default(T);

            try
            {
                // Plugin formats are searched first; the service list, whose getter may call the
                // bank service, is read only when no plugin format matches the id and type. The
                // cast through object allows a null result for a reference-type T.
                format = (T)(object)(SessionData.RegisteredBankPluginFormats?.FirstOrDefault(f => 
                    object.Equals(f.Id, formatId) 
                    && f is T)
                    );
                if (format == null)
                    format = (T)(object)(SessionData.RegisteredBankServiceFormats?.FirstOrDefault(f => 
                        object.Equals(f.Id, formatId) 
                        && f is T)
                        );
               
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        public static bool RegisteredBankServiceFormatsIsNull {  get { return SessionData.RegisteredBankServiceFormatsIsNull; } }

        /// <summary>
        /// Holds one session's scanner, its cached service formats and its initialization flags.
        /// </summary>
        private class CSessionData
        {
            public bool Initializing;
            public BoolLock Initialized = new BoolLock(false);
            
            private Lazy<BankFormatPluginScanner> bankFormatPluginScanner;
            List<IBankFormat> _registeredBankServiceFormats = null;
            /// <summary>
            /// Returns a new combined list only when service formats exist; otherwise it returns
            /// the scanner's own list.
            /// </summary>
            public List<IBankFormat> RegisteredBankFormats
            {
                get
                {
                    if (RegisteredBankServiceFormats?.Any() != true)
                        return RegisteredBankPluginFormats;
                    return RegisteredBankPluginFormats.Concat(RegisteredBankServiceFormats).ToList();
                }
            }

            /// <summary>
            /// Scan errors are shown once as warnings, then cleared so later reads do not show them
            /// again. This getter needs RegisteredBankFormatsReset to have run, or the scanner
            /// field is null.
            /// </summary>
            public List<IBankFormat> RegisteredBankPluginFormats {
                get {
                    if (bankFormatPluginScanner.Value.ResultsBankPlugin.Any()) {
                        foreach (var item in bankFormatPluginScanner.Value.ResultsBankPlugin) {
                            if (!item.Value.Success) {
                                Messenger.ShowWarning(item.Value.ToString());
                            }
                        }
                        bankFormatPluginScanner.Value.ResultsBankPlugin.Clear();
                    }
                    return bankFormatPluginScanner.Value.BankPluginFormats;
                }
            }
            public List<IBankFormat> RegisteredBankServiceFormats
            {
                get
                {
                    var now = DateTime.Now;
                    // A fetch is tried only while nothing is cached and the interval has passed.
                    // The timestamp is set before any early return, so a skipped or failed attempt
                    // also waits. With the 10-second default, a failed attempt blocks retries for
                    // 10 seconds.
                    if (_registeredBankServiceFormats == null && RegisteredBankServiceFormatsGetDateTime + BankServiceFormatsGetMaxFrequency < now)
                    {
                        RegisteredBankServiceFormatsGetDateTime = now;
                        // Returns null while the database is being upgraded or created.
                        if (Symfonia.Common.DAL.DatabaseUpgradingScope.Upgrading || Symfonia.Common.DAL.DatabaseCreatingScope.Creating) return _registeredBankServiceFormats;
                        var accessToken = BankService.Authentication.Token;
                        PrilaDex.Tools.ParametersService.GetBoolParameterValue(PrilaDex.DocumentsSystem.ParametersFuncionality.EP_BankTransferLogToCloud, out bool logBankTransferToCloud);
                        // Service formats are fetched only when this parameter is on; otherwise
                        // null is returned and the throttle applies.
                        if (logBankTransferToCloud)
                        {
                            // A nested dispatcher frame keeps the UI message loop running while
                            // the token task finishes. The continuation runs on the current
                            // synchronization context and ends the frame. A faulted or cancelled
                            // task leaves the token null.
                            var frame = new System.Windows.Threading.DispatcherFrame();
                            BankService.Authentication.GetValidTokenAsync().ContinueWith(t =>
                            {
                                accessToken = t.Status == TaskStatus.RanToCompletion ? t.Result : null;
                                frame.Continue = false;
                            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                            System.Windows.Threading.Dispatcher.PushFrame(frame);
                        }
                        else
                        {
                            return _registeredBankServiceFormats;
                        }
                        if (!string.IsNullOrEmpty(accessToken)) { 
                        // A failed fetch stores null and sets ResultBankService; the warning is
                        // shown once and the result cleared. With the cache still null, another
                        // attempt follows after the interval.
                        _registeredBankServiceFormats = GetBankServiceFormats(accessToken);
                            if (ResultBankService != null && !ResultBankService.Success)
                            {
                                Messenger.ShowWarning(ResultBankService.ToString());
                                ResultBankService = null;
                            }
                        }
                        else
                        {
                            Messenger.ShowWarning("Błąd pobierania formatów z 'Serwisu Bankowego' \nBłąd autoryzacji. ");
                        }
                    }
                    return _registeredBankServiceFormats;
                }
                set { _registeredBankServiceFormats = value; }
            }

            public bool RegisteredBankServiceFormatsIsNull
            {
                get
                {
                    return _registeredBankServiceFormats == null;
                }
            }

            /// <summary>
            /// Chooses a special scanner variant when the application's business line name matches
            /// one exact string; otherwise the base scanner.
            /// </summary>
            private static BankFormatPluginScanner GetBankFormatPluginScanner()
            {
                if ((Symfonia.Common.Application.FApplication.ProductBusinessLine == "Symfonia Kadry i Płace"))
                    return new BankFormatPluginScannerKIP();
                return new BankFormatPluginScanner();

            }

            public void RegisteredBankFormatsReset()
            {
                bankFormatPluginScanner = new Lazy<BankFormatPluginScanner>(() => GetBankFormatPluginScanner());
            }

            public List<IBankFormat> GetBankServiceFormats(string accessToken)
            {
                List<IBankFormat> bankServiceFormat = null;
                try
                {
                    // The async call runs on the thread pool and is waited on synchronously, so
                    // its errors arrive wrapped in an AggregateException.
                    bankServiceFormat = Export_BankService.GetExport_BankServiceList(Task.Run(() => BankService.BankService.Instance.GetCompatibilityMatrixAsync(accessToken)).Result);
                }
                catch (Exception ex)
                {
                    // A BankServiceException is searched first inside the flattened aggregate,
                    // then as the exception itself. If one is found, it is wrapped with a
                    // formatted message; otherwise the raw exception is reported.
                    BankServiceException ex2 = (ex as AggregateException)?.Flatten().InnerExceptions.OfType<BankServiceException>().FirstOrDefault();
                    if (ex2 == null) ex2 = ex as BankServiceException;
                    Exception exGeneratedError = null;
                    if (ex2 != null) exGeneratedError = new BankTransferException(ex2, BankServiceErrorHandling.FormatBankServiceError(ex2, 1));
                    ResultBankService = new CResult("Błąd pobierania formatów z 'Serwisu Bankowego'", exGeneratedError != null ? exGeneratedError : ex);
                }
                return bankServiceFormat;
            }
            public IResult ResultBankService { get; set; }
        }

        /// <summary>
        /// Builds
        /// folder\AccountName_&lt;exportNumber&gt;p_&lt;yyyy&gt;r&lt;MM&gt;m&lt;dd&gt;d_&lt;HH&gt;g&lt;mm&gt;m&lt;ss&gt;s&lt;ext&gt;.
        /// For example, export 7 for account "Main" gives Main_7p_ followed by the current date and
        /// time and the extension. Any failure, including an empty folder setting, is rethrown with
        /// the folder and account number.
        /// </summary>
        public static string PrepareTransferNewFilePath(IBankAccount bankAccount, int exportNumber, string fileExtension)
        {
            string path = "";
            try
            {
                path = bankAccount.TransfersFolder;
                if (string.IsNullOrWhiteSpace(path))
                    throw new Exception("Nie podano");
                path = Environment.ExpandEnvironmentVariables(path);
                path = FBankFormatPlugin.GetFullPath(path, GetTransfersDefaultDirectoryPath());
                FBankFormatPlugin.CreateDirectoryIfNotExists(path);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Nieprawidłowy katalog przelewów: '{0}'. Sprawdź ustawienia dla rachunku bankowego '{1}'.", path, bankAccount.AccountNo), ex);
            }
            return string.Format("{0}_{1}p_{2:yyyy}r{2:MM}m{2:dd}d_{2:HH}g{2:mm}m{2:ss}s{3}", (path + Path.DirectorySeparatorChar + bankAccount.AccountName), exportNumber, SCTDateTime.Now, fileExtension);
        }
        
        /// <summary>
        /// Fills the reference number only when empty: a fixed prefix followed by the document's
        /// integer id padded to 10 digits, for example 42 becomes 0000000042 after the prefix.
        /// </summary>
        public static IResult PrepareBankTransferReferenceNumber(BankTransferDocument doc)
        {
            var result = SCTParamsValidator.Validate(Infrastructure.Resources.BankTransfer_Model_PrepareReferenceNumber,
                                                       new CParamValidator("doc", doc));
            if (!result.Success)
                return result;

            try
            {
                if(string.IsNullOrEmpty( doc.ReferenceNumber))
                    doc.ReferenceNumber = string.Format("SAGE{0:D10}", doc.Id.IntId);
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        public static IResult PrepareBankTransferToSend(BankTransferDocument doc, int exportNumber)
        {
            var result = new CResult("Eksport dokumentów przelewów do strumienia");
            // przelew może doście do etapu exportu tylko raz na raz w kilku wątkach dla tego samego dokumentu
            lock (FBankTransfer.SendingTransferLockScope.LockObj)
            using (new FBankTransfer.SendingTransferLockScope(doc))
            {
                // Export id, Sent status and reference number are set before serializing, so the
                // attached XML holds the values that are saved.
                doc.ExportId = exportNumber;
                doc.InternalStateId = new CIdentifier(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid);

                result.CheckAndVerify(PrepareBankTransferReferenceNumber(doc));

                var xml = new StringBuilder();
                using (var writer = XmlWriter.Create(xml))
                {
                    doc.WriteXml(writer);
                    writer.Flush();

                    // The XML text is converted to bytes and attached as a generated attachment;
                    // only then is the document saved.
                    using (var stream = new MemoryStream(PrilaDex.Tools.XmlEncodingUtilities.ConvertToBytes(xml.ToString())))
                        doc.AddAttachment(new Attachment(AttachmentType.Generated, "Przelew wysłany.xml", AttachmentContentType.XmlDocument, stream, "Dane przelewu wysłane do pliku"));
                }

                result.CheckAndVerify(FBankTransfer.SaveBankTransfer(doc));
            }
            return result;
        }
    }

    #region Exception handler

    /// <summary>
    /// Exception type for bank file format errors, with a serialization constructor and an internal
    /// message-with-arguments constructor.
    /// </summary>
    [Serializable]
    public class FBankFileFormatException : SCTException
    {
        FBankFileFormatException()
        {
        }

        public FBankFileFormatException(
            System.Runtime.Serialization.SerializationInfo information,
            System.Runtime.Serialization.StreamingContext context)
            : base(information, context)
        {
        }

        internal FBankFileFormatException(string message, params object[] p)
            : base(message, p)
        {
        }
    }

    #endregion
}
