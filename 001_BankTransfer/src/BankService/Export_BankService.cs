using Newtonsoft.Json;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.Documents;
using PrilaDex.DocumentsSystem.DocumentsHierarchy;
using Symfonia.Common.Defs;
using Symfonia.Common.Defs.Tracing;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using static PrilaDex.BankTransfer.Service.BankTransferDocument;
using FBankHelper = PrilaDex.BankTransfer.BankHelper;

namespace PrilaDex.BankTransfer.Service.BankService
{
    /// <summary>
    /// Each instance stands for one bank and service format pair. The two BankService* names are
    /// what the cloud call receives, while BankName and FormatName are the display values. The
    /// encoding parameter lives on the instance and is carried over by the copy constructor.
    /// </summary>
    public class Export_BankService : IBankTransferFileFormat, IBankSystemPart, ISupportedBankTransferTypesInfo
    {
        #region Public Properties

        /// <summary>
        /// Wersja formatu.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// System bankowy.
        /// </summary>
        public virtual string[] BankSystemComplements => new[] { " - [WS]" };

        /// <summary>
        /// Lista obsługiwanych typów przelewów.
        /// </summary>
        public virtual IEnumerable<Type> SupportedBankTransferTypes
        {
            get
            {
                // A new array is built on every read. The four types listed are the ones the
                // switch in GetCreditTransferTransactionInformation dispatches on, so a type added
                // here also needs a setter there to get type-specific fields.
                return new Type[]
                {
                    typeof(BankTransferPlainDocument),
                    typeof(BankTransferUsDocument),
                    typeof(BankTransferZusDocument),
                    typeof(BankTransferCurrencyDocument)
                };
            }
        }

        /// <summary>
        /// Rozszerzenie plików dla przelewów.
        /// </summary>
        public virtual string[] FileNameExtensions => new[] { ".xml" };

        /// <inheritdoc/>
        public virtual string FormatName { get; }

        /// <inheritdoc/>
        public virtual string BankName { get; }

        /// <summary>
        /// Sent to the cloud bank service as the target format name. GetExport_BankServiceList
        /// fills it with the combination's target format, not with the display FormatName.
        /// </summary>
        public string BankServiceFormatName { get; }

        /// <summary>
        /// Sent to the cloud bank service as the bank name. GetExport_BankServiceList fills it with
        /// the bank identifier, while BankName holds the display name.
        /// </summary>
        public string BankServiceBankName { get; }

        #endregion

        #region ISCIdentifiable Members
        /// <summary>
        /// Identyfikator typu formatu banku.
        /// </summary>
        public IIdentifier Id { get; set; }
        #endregion

        #region ADHKExportService

        /// <summary>
        /// Zdarzenie generowane po wysłaniu grupy przelewów.
        /// </summary>
        public event ResultEventHandler<BankTransfersSentEventArgs> TransfersSent;

        /// <summary>
        /// Ustala i zapisuje numer referencji transakcji przelewu.
        /// </summary>
        /// <param name="doc">Dokument zawierający dane przelewu.</param>
        /// <returns>Wynik operacji.</returns>
        public Symfonia.Common.Defs.IResult PrepareBankTransferReferenceNumber(BankTransferDocument doc)
        {
            // Reference-number preparation is handed entirely to the format plugin; nothing is
            // added here.
            return FBankFormatPlugin.PrepareBankTransferReferenceNumber(doc);
        }

        /// <summary>
        /// Ustala parametry (<see cref="ISendTransferToBankParameters"/>) do wykorzystania przy realizacji wysyłania grupy przelewów do banku.
        /// </summary>
        /// <param name="bankAccount">Konto bankowe powiązane z przelewami.</param>
        /// <param name="transfers">Kolekcja przelewów do wygenerowania pliku.</param>
        /// <param name="sendParameters">Parametry (<see cref="ISendTransferToBankParameters"/>) dla banku. Jeżeli w banku nie ma potrzeby ustalania parametrów, należy zwrócić <c>null</c>.</param>
        /// <returns>Wynik operacji.</returns>
        public Symfonia.Common.Defs.IResult PrepareToSendBankTransfersToBank(IBankAccount bankAccount, ICollection<BankTransferDocument> transfers, out SendTransfersParameters sendParameters)
        {
            // Set before validation so the out parameter is null whenever the method returns a
            // failed result.
            sendParameters = null;

            var res = SCTParamsValidator.Validate("Przygotowanie do wysłania przelewów do banku",
                new CParamValidator("bankAccount", bankAccount),
                new CParamValidator("transfersGroup", transfers));

            if(!res)
            {
                return res;
            }

            // An empty parameter object is enough, because SendBankTransfersToBank only requires
            // that the object passed to it is not null.
            sendParameters = new SendTransfersParameters();

            return res;
        }

        /// <summary>
        /// Metoda realizująca wysłanie grupy przelewów do banku.
        /// </summary>
        /// <param name="bankAccount">Konto bankowe powiązane z przelewami.</param>
        /// <param name="transfers">Kolekcja przelewów do wygenerowania pliku.</param>
        /// <param name="sendParameters">Parametry (<see cref="ISendTransferToBankParameters"/>) do wykorzystania dla banku.</param>
        /// <returns>Wynik wykonania operacji</returns>
        public IResult SendBankTransfersToBank(IBankAccount bankAccount, ICollection<BankTransferDocument> transfers, SendTransfersParameters sendParameters)
        {
            // sendParameters is validated here too, so callers must pass the object from
            // PrepareToSendBankTransfersToBank rather than null.
            var res = SCTParamsValidator.Validate("Wysłanie przelewów do banku",
                new CParamValidator("bankAccount", bankAccount),
                new CParamValidator("transfersGroup", transfers),
                new CParamValidator("sendParameters", sendParameters));

            // An empty collection returns the successful validation result without creating any
            // file or raising TransfersSent.
            if(!res || !transfers.Any())
            {
                return res;
            }

            try
            {
                // Only the first extension is used when naming files, so an empty array stops the
                // whole send before any export number is taken.
                if(FileNameExtensions == null || FileNameExtensions.Length < 1)
                {
                    throw new Exception($"Nie zdefiniowano rozszerzenia plików przelewów dla formatu {this.FormatName}");
                }

                //wykonywanie eksportu w paczkach
                var quantityInOne = Math.Max(1, bankAccount.BankSystem.MaximumTransfersQuantityInFile);

                var count = transfers.Count;

                // Example: 250 transfers with a limit of 100 give i = 0, 100 and 200, with packets
                // of 100, 100 and 50. A limit of 0 or less is raised to 1 by Math.Max, which gives
                // one file per transfer.
                for(int i = 0; i < count; i += quantityInOne)
                {
                    // Skip and Take walk the collection in its enumeration order, so each packet
                    // keeps the order in which the caller supplied the transfers.
                    var transfersGroup = transfers.Skip(i).Take(quantityInOne).ToList();

                    // Each packet gets its own result, so a failure is reported per packet and
                    // merged into res only after it has been classified.
                    var resTransOne = new CResult("Wysłanie paczki przelewów");
                    int exportId = 0;
                    string file = null;
                    // fileCreated and fileCompleted drive the cleanup in the catch block. A file
                    // that was opened but never finished is deleted, and a failure before the file
                    // exists stops all further packets.
                    bool fileCreated = false;
                    bool fileCompleted = false;

                    try
                    {
                        // The export number is taken first because the file path depends on it. A
                        // failure here leaves exportId at 0, and the error message below then
                        // leaves out the packet number.
                        resTransOne.CheckAndVerify(FBankTransfer.GetNextExportNumber(out exportId));

                        file = FBankFormatPlugin.PrepareTransferNewFilePath(bankAccount, exportId, FileNameExtensions[0]);

                        // FileMode.CreateNew throws if the path already exists, so an existing
                        // file is never overwritten. That failure happens before fileCreated is
                        // set and therefore stops the remaining packets.
                        using(var st = new FileStream(file, FileMode.CreateNew, FileAccess.Write))
                        {
                            fileCreated = true;

                            // Preparing the transfers and writing the file share one scope.
                            // Complete is reached only when every step succeeded; on an exception
                            // the scope is disposed without it.
                            using(var tscope = new TransScope())
                            {
                                foreach(var transfer in transfersGroup)
                                {
                                    // Every transfer in the packet is prepared with the same
                                    // exportId before the file is written.
                                    resTransOne.CheckAndVerify(FBankFormatPlugin.PrepareBankTransferToSend(transfer, exportId));
                                }

                                // The cloud service output is written straight into the open
                                // FileStream. Its result is checked here in the same way as the
                                // preparation results.
                                resTransOne.CheckAndVerify(ExportDocumentsToBankFile(transfersGroup, bankAccount, st));

                                tscope.Complete();
                            }

                            // Set only after the scope has completed, so a failure while the
                            // stream is still open counts as an unfinished file.
                            fileCompleted = true;
                        }
                    }
                    catch(Exception exc)
                    {
                        var msgPacketName = exportId > 0 ? $"paczki przelewów nr {exportId}" : $"paczki przelewów";
                        // When the failure came as a BadResultException and the packet result
                        // holds an error, the collected short result text is shown instead of the
                        // bare exception message.
                        var msgError = exc is BadResultException && resTransOne.Error ? resTransOne.ToStringShort() : exc.Message;

                        res.Add(new BankTransferException(exc, $"Nie udało się wysłać {msgPacketName}: {msgError}"));

                        // Processing stops when no file was created, or when
                        // BankServiceErrorHandling classifies the packet error as one that applies
                        // to all packets. Otherwise the next packet is tried.
                        bool stopProcessing = !fileCreated || BankServiceErrorHandling.IsErrorForAllPackets(resTransOne);

                        res.Check(resTransOne);

                        // Removes the partial file so no incomplete export stays on disk. A
                        // failure to delete is added to the result and does not end the loop.
                        if(fileCreated && !fileCompleted)
                        {
                            try
                            {
                                if(File.Exists(file))
                                {
                                    File.Delete(file);
                                }
                            }
                            catch(Exception e)
                            {
                                res.Add(new BankTransferException(e, $"Nie udało się usunąć pliku {file}: {e.Message}"));
                            }
                        }

                        // Counts the transfers after this packet. Example: 250 transfers, i = 100
                        // and a packet of 100 leave 50 unsent.
                        var packetDif = count - i - transfersGroup.Count;

                        // When the failing packet is the last one there is nothing left to report
                        // as skipped, so no stop message is added even if stopProcessing is true.
                        if(packetDif > 0 && stopProcessing)
                        {
                            res.Add(new BankTransferException($"Przerwano wysyłanie - pozostałe przelewy ({packetDif}) nie zostały wysłane."));

                            break;
                        }

                        // Skips the progress event, so TransfersSent is raised only for packets
                        // that were written.
                        continue;
                    }

                    res.Check(resTransOne);

                    // Progress is the percentage of transfers reached so far, earlier failed
                    // packets included, computed as a double. After the first packet of 100 out of
                    // 250 it is 100*(0+100)/250 = 40, and after the last packet it is 100.
                    TransfersSent?.Invoke(this, new BankTransfersSentEventArgs(100 * (i + transfersGroup.Count) / (double)count, transfersGroup));
                }
            }
            catch(Exception e)
            {
                // Catches failures outside the per-packet handling, such as the missing-extension
                // exception, and ends the whole send with the error in the result.
                res.Add(e);
            }

            return res;
        }

        /// <summary>
        /// Leaves all names, Id and Version unset; the encoding still defaults to UTF-8.
        /// </summary>
        public Export_BankService() { }
        /// <summary>
        /// Used by GetExport_BankServiceList. The Guid becomes Id through CIdentifier, and the
        /// encoding keeps its UTF-8 default.
        /// </summary>
        public Export_BankService(string bankServiceBankName, string bankServiceFormatName, string bankName, string formatName, System.Guid id, string version)
        {
            this.BankServiceFormatName = bankServiceFormatName;
            this.BankServiceBankName = bankServiceBankName;
            this.Id = new Symfonia.Common.Defs.CIdentifier(id);
            this.FormatName = formatName;
            this.BankName = bankName;
            this.Version = version;
        }
        /// <summary>
        /// Copies the names, identifier, version and chosen encoding. Id is the same object as the
        /// source's, not a new one.
        /// </summary>
        public Export_BankService(Export_BankService source)
        {
            if (source == null)
            {
                throw new System.ArgumentNullException(nameof(source));
            }

            this.BankServiceFormatName = source.BankServiceFormatName;
            this.BankServiceBankName = source.BankServiceBankName;
            this.Id = source.Id;
            this.FormatName = source.FormatName;
            this.BankName = source.BankName;
            // The encoding is copied as well, so a copy writes files in the same encoding as its
            // source.
            this.targetEncoding = source.targetEncoding;
            this.Version = source.Version;
        }

        #endregion

        #region Parametry systemu bankowego

        /// <summary>
        /// UTF8Encoding(true) is UTF-8 that provides a byte order mark as its preamble. It is the
        /// default until EncodingType is set.
        /// </summary>
        private Encoding targetEncoding = new UTF8Encoding(true);
        
        /// <summary>
        /// The getter derives the enum from the current Encoding object and the setter replaces
        /// that object, so targetEncoding is the only stored state for this parameter.
        /// </summary>
        [BankSystemParameter("Kodowanie", "Kodowanie w jakim zapisany będzie plik przelewu.", EscapeTypeEnum.EscapeNone, null, null, EntryScopeEnum.Database)]
        public TargetEncodingEnum EncodingType { get => BankSystemParameterHelper.TargetEncodingEnumForEncoding(targetEncoding); set => targetEncoding = BankSystemParameterHelper.TargetEncodingEnumToEncoding(value); }

        #endregion

        public bool SplitPaymentInTitle { get; set; } = true;

        /// <summary>
        /// Blocks on the asynchronous cloud call and writes the returned text into the caller's
        /// stream in targetEncoding.
        /// </summary>
        public void ExportBankServiceOutputToStream(string accessToken, string sourceJson, Stream stream)
        {
            // ConfigureAwait(false) means the blocking wait does not need the caller's
            // synchronization context. GetAwaiter().GetResult() rethrows the original exception
            // rather than an AggregateException, which lets ExportDocumentsToBankFile catch
            // BankServiceException by type.
            string output = BankService.Instance.PerformByCloudBankServiceAsync(accessToken, sourceJson,
                "json", this.BankServiceFormatName, this.BankServiceBankName,
                CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();

            // The last argument leaves the stream open after the writer is disposed, since the
            // stream belongs to the caller; 1024 is the writer's buffer size.
            using (var writer = new StreamWriter(stream, targetEncoding, 1024, true))
            {
                writer.Write(output);
                // Pushes the buffered text into the stream before the writer is disposed.
                writer.Flush();
            }
        }

        /// <summary>
        /// Gets a token, builds the JSON once and runs the cloud export through the retry helper.
        /// Failures while building the JSON or exporting end up in the returned result rather than
        /// being thrown.
        /// </summary>
        public IResult ExportDocumentsToBankFile(ICollection<BankTransferDocument> transfers, IBankAccount principalBankAccount, Stream stream)
        {
            var res = new CResult("Eksport dokumentów przelewów do strumienia");

            // Result blocks until the token task finishes.
            string accessToken = Authentication.GetValidTokenAsync().Result;
            // A null or empty token ends the export with an error before any JSON is built or the
            // service is called.
            if (string.IsNullOrEmpty(accessToken))
            {
                res.Add(new BankTransferException(new BankServiceException(BankServiceException.BankServiceStatusCode.General,
                    "Nie udało się uzyskać tokena autoryzacji do serwisu bankowego."),
                    "Serwis Bankowy: Nie udało się uzyskać tokena autoryzacji do serwisu bankowego."));
                return res;
            }

            // Counts the calls of the export lambda so the error text can report how many attempts
            // were made.
            int attempts = 0;
            try
            {
                // The JSON is built once, outside the retried action, so each attempt sends the
                // same content with the same token.
                string sourceJson = GetPainJson(transfers);
                // ExportWithRetries receives the export action and a delay action that blocks the
                // current thread with Thread.Sleep for the requested time.
                BankServiceErrorHandling.ExportWithRetries(
                    export: () => { attempts++; ExportBankServiceOutputToStream(accessToken, sourceJson, stream); },
                    delay: delay => Thread.Sleep(delay));
            }
            catch (BankServiceException bse)
            {
                // Service errors are formatted together with the attempt count. Any other
                // exception, for example the ArgumentException for an empty transfer collection,
                // is added as it is.
                res.Add(new BankTransferException(bse, BankServiceErrorHandling.FormatBankServiceError(bse, attempts)));
            }
            catch (Exception e)
            {
                res.Add(e);
            }
            return res;
        }

        /// <summary>
        /// Nothing is held that needs releasing.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Builds one format instance for each usable combination listed under each supported
        /// payment bank in the compatibility matrix.
        /// </summary>
        public static List<IBankFormat> GetExport_BankServiceList(CompatibilityMatrix compatibilityMatrix)
        {
            List<IBankFormat> list = new List<IBankFormat>();

            try
            {
                foreach (var bank in compatibilityMatrix.Endpoints.Payment.SupportedBanks)
                {
                    var bankId = bank.BankId;
                    var bankName = bank.DisplayName;
                    foreach (var combination in bank.SupportedCombinations)
                    {
                        {
                            // Keeps only non-deprecated combinations that convert JSON into pain.
                            // Both names are lowercased first, so 'PAIN' and 'Json' match as well.
                            if (combination.IsDeprecated == false && combination.TargetFormat.ToLower() == "pain" && combination.SourceFormat.ToLower() == "json")
                            {
                                // Example: the display name 'JSON → Name' becomes 'Name', shown as
                                // '[ISO 20022] Name (Beta)'. A display name without that prefix is
                                // used unchanged.
                                var name = combination.DisplayName.Replace("JSON → ", "");
                                // UniqueId must be a Guid string; otherwise the Guid constructor
                                // throws and the whole list build fails through the catch below.
                                var exportBankService = new Export_BankService(bankId, combination.TargetFormat, bankName, "[ISO 20022] " + name + " (Beta)", new Guid(combination.UniqueId), combination.Version);
                                list.Add(exportBankService);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a null part of the matrix, discards the partial list and
                // is rethrown wrapped in a general message.
                throw new Exception("Wystąpił problem podczas ustalania formatów przelewów.", e);
            }

            return list;
        }

        /// <summary>
        /// Metoda zwraca Kod Kraju ISO 3166-1 alpha-2 z pola Miejscowość w obiekcie Kontrahent
        /// </summary>
        /// <param name="transfer"></param>
        /// <returns></returns>
        private static string GetRecipientCountryCodeFromContractor(BankTransferDocument transfer)
        {
            // On an error result this resolver only traces a warning and still returns whatever
            // countryCode the call produced. GetRecipientCountryCode then normalizes it and uses
            // PL if the result is null.
            var res = FBankTransfer.GetRecipientCountryCode(transfer, out string countryCode);
            if (res.Error)
                FTrace.TraceWarning(
                    $"Nie udało się ustalić kodu kraju odbiorcy przelewu {transfer.ReferenceNumber}: {res.ToStringShort()}",
                    nameof(Export_BankService) + "." + nameof(GetRecipientCountryCodeFromContractor));
            return countryCode;
        }


        /// <summary>
        /// Metoda zwraca Kod Kraju ISO 3166-1 alpha-2 z pola Miejscowość w obiekcie Kontrahent.
        /// </summary>
        /// <param name="transfer">Przelew.</param>
        /// <param name="countryCodesCache">Opcjonalny słownik związku KontrahentID+kodPocztowy+miejscowość<=>Kod Kraju. Służy do cacheowania wcześniej wyliczonych kodów krajów.</param>
        /// <returns></returns>
        private static string GetRecipientCountryCode(BankTransferDocument transfer, IDictionary<string, string> countryCodesCache)
        {
            //jeżeli odbiorca nie jest kontrahentem lub nie ustawiono resolvera:
            /*  - użyj domyślny kod kraju PL
             */
            IDocumentSubject recipientSubject = transfer.Subjects.FirstOrDefault(s => s.Kind == SubjectKind.Contractor
                && s.Role?.Id?.GuidId == DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid);
            // Only a Contractor subject with the Recipient role gets a resolved code. Any other
            // recipient falls back to PL without calling the resolver.
            if (recipientSubject == null)
            {
                Symfonia.Common.Defs.Tracing.FTrace.TraceWarning("Dla przelewu " + transfer.ReferenceNumber + " użyto domyślnego kodu kraju PL: odbiorca nie jest kontrahentem.", nameof(Export_BankService) + "." + nameof(GetRecipientCountryCode));
                return "PL";
            }
            
            // The static resolver is read once into a local, so the null check and the calls below
            // use the same delegate even if the property is replaced in the meantime.
            var getCountryCode = RecipientCountryCodeResolver;
            if (getCountryCode == null)
            {
                Symfonia.Common.Defs.Tracing.FTrace.TraceWarning("Dla przelewu " + transfer.ReferenceNumber + " użyto domyślnego kodu kraju PL: brak resolvera kodu kraju.", nameof(Export_BankService) + "." + nameof(GetRecipientCountryCode));
                return "PL";
            }

            //jeżeli nie ustawiono słownika:
            /*  - wyznacz kod kraju i zwróć
             */
            var recipientSubjectIdGuid = recipientSubject.Id?.GuidId ?? Guid.Empty;
            // Without a cache, or when the subject has an empty Guid and so no usable key, the
            // resolver runs for every transfer.
            if (countryCodesCache == null || recipientSubjectIdGuid == Guid.Empty)
            {
                // A null result from NormalizeCountryCode means no valid code was found, and PL is
                // used.
                string countryCode = FBankHelper.NormalizeCountryCode(getCountryCode(transfer));
                if (countryCode == null)
                {
                    Symfonia.Common.Defs.Tracing.FTrace.TraceWarning("Dla przelewu " + transfer.ReferenceNumber + " użyto domyślnego kodu kraju PL: nie ustalono poprawnego kodu kraju odbiorcy.", nameof(Export_BankService) + "." + nameof(GetRecipientCountryCode));
                    countryCode = "PL";
                }
                return countryCode;
            }

            //jeżeli ustawiono słownik:
            /*  - przeszukaj słownik:
             *      - jeżeli nie znaleziono, wyznacz i zapamiętaj
             *  - zwróć znaleziony / wyznaczony kraj
             */
            var cacheKey = ($"{recipientSubjectIdGuid}|{transfer.Recipient.PostCode}|{transfer.Recipient.Place}");
            // The key joins the subject Guid, post code and place with '|', so the same contractor
            // at another address gets its own entry.
            if (!countryCodesCache.TryGetValue(cacheKey, out string cachedCountryCode))
            {
                // Runs the resolver only on a cache miss, so within one model build each key costs
                // one resolver call.
                cachedCountryCode = FBankHelper.NormalizeCountryCode(getCountryCode(transfer));
                if (cachedCountryCode == null)
                {
                    Symfonia.Common.Defs.Tracing.FTrace.TraceWarning("Dla przelewu " + transfer.ReferenceNumber + " użyto domyślnego kodu kraju PL: nie ustalono poprawnego kodu kraju odbiorcy.", nameof(Export_BankService) + "." + nameof(GetRecipientCountryCode));
                }
                // The PL fallback is stored too, so a key whose lookup failed is not resolved
                // again and is warned about only once.
                cachedCountryCode = cachedCountryCode ?? "PL";
                countryCodesCache[cacheKey] = cachedCountryCode;
            }
            return cachedCountryCode;
        }
        
        /// <summary>
        /// Serializes the pain model with Newtonsoft.Json into indented text.
        /// </summary>
        public static string GetPainJson(ICollection<BankTransferDocument> transfers)
        {
            var pain00100112model = GetPain00100112JsonModel(transfers);
            JsonSerializer serializer = new JsonSerializer(); //do not use DateFormatHandling.IsoDateFormat, Export Service converter deserializes directly to strings
            // Null members are left out of the JSON. The builders rely on this by setting unused
            // optional fields to null, and by replacing an empty SupplementaryData list with null.
            serializer.NullValueHandling = NullValueHandling.Ignore;
            serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
            using (StringWriter strWriter = new StringWriter())
            {
                using (JsonWriter writer = new JsonTextWriter(strWriter))
                {
                    serializer.Serialize(writer, pain00100112model);
                    writer.Flush();
                    // The text is read after the JSON writer is flushed, so everything it buffered
                    // is included.
                    return strWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Builds the header from the first transfer and the totals of all transfers, and leaves
        /// the payment blocks to GetPaymentInformationList.
        /// </summary>
        public static Pain00100112JsonModel GetPain00100112JsonModel(ICollection<BankTransferDocument> transfers)
        {
            if (transfers == null)
                throw new ArgumentNullException(nameof(transfers));
            // Empty input is rejected because the header reads First() from the collection.
            if (!transfers.Any())
                throw new ArgumentException("The collection 'transfers' cannot be empty.", nameof(transfers));

            // ControlSum adds every amount regardless of currency, and NumberOfTransactions counts
            // all transfers of the file. For example, amounts of 10, 20 and 5.50 give '3' and
            // 35.50.
            var pain00100112 = new Pain00100112JsonModel()
            {
                GroupHeader = new GroupHeader()
                {
                    MessageId = $"{transfers.First().ExportId}", //X(1-35)
                    CreationDateTime = DateTimeOffset.Now, //2013-12-03T09:30:47+01:00 - with time zone
                    NumberOfTransactions = transfers.Count.ToString(),
                    ControlSum = transfers.Sum(t => t.Amount), // DecimalNumber
                    Authorisations = new List<Authorisation>(),
                    InitiatingParty = GetPartyIdentification(transfers.First().Principal),
                    ForwardingAgent = null, //BranchAndFinancialInstitutionIdentification4
                    InitiationSource = null, //InitiationSource1Choice - <Max35Text>

                },
                PaymentInformation = GetPaymentInformationList(transfers),
                SupplementaryData = new List<SupplementaryData>()
            };
            return pain00100112;
        }

        /// <summary>
        /// Splits the transfers by realization day and builds one payment block per day, in
        /// ascending order.
        /// </summary>
        public static List<PaymentInformation> GetPaymentInformationList(ICollection<BankTransferDocument> transfers)
        {
            List<PaymentInformation> paymentInformationList = new List<PaymentInformation>();
            // Grouping uses only the date part, so transfers on the same day at different times
            // share a block. Example: days 5, 3 and 5 give a block for day 3 with one transfer,
            // then a block for day 5 with two.
            var grouped = transfers.GroupBy(t => t.RealizationDate.Date).OrderBy(g => g.Key).ToList(); //grouped by date: earliest first

            //Pre-computed country codes cache - to avoid overloading the resolver (e.g. with HTTP request) - contractor ID + zip code + place => country code
            IDictionary<string /*ContractorID|Recipient.PostCode|Recipient.Place*/, string /*countryCode*/> recipientCountryCodes =
                new Dictionary<string, string>();

            foreach (var grouper in grouped)
            {
                var date = grouper.Key;
                // The same country-code cache is passed to every block, so a recipient that
                // appears on different days is still resolved only once per file.
                PaymentInformation paymentInformation = GetPaymentInformation(grouper.ToList(), recipientCountryCodes);
                paymentInformationList.Add(paymentInformation);
            }
    
            return paymentInformationList;
        }

        /// <summary>
        /// Builds the identification without a country code; the Country field then holds whatever
        /// NormalizeCountryCode returns for null. Used for the initiating party and the debtor.
        /// </summary>
        public static PartyIdentification GetPartyIdentification(BankTransferDocument.Subject subject)
        {
            return GetPartyIdentification(subject, null);
        }

        /// <summary>
        /// Blank street, place and post code become null, so the JSON leaves them out instead of
        /// sending empty text.
        /// </summary>
        public static PartyIdentification GetPartyIdentification(BankTransferDocument.Subject subject, string countryCode)
        {
            return new PartyIdentification //PartyIdentification
            {
                Name = subject.Name, //Max140Text - X(1-140)
                PostalAddress = new PostalAddress
                {
                    StreetName = string.IsNullOrWhiteSpace(subject.Street) ? null : subject.Street, //Max70Text - X(1-70)
                    BuildingName = null,//Max35Text - X(1-35),
                    BuildingNumber = null,//Max16Text - X(1-16),
                    TownName = string.IsNullOrWhiteSpace(subject.Place) ? null : subject.Place,//Max35Text - X(1-35),
                    PostCode = string.IsNullOrWhiteSpace(subject.PostCode) ? null : subject.PostCode,//Max16Text - X(1-16),
                    Country = FBankHelper.NormalizeCountryCode(countryCode),//Country Code in ISO 3166-1 alpha-2
                },
                Identification = null, //Party20Choice 
                CountryOfResidence = null, //Country Code in ISO 3166-1 alpha-2
                ContactDetails = null,
            };
        }

        /// <summary>
        /// Builds a block without a country-code cache, so each recipient is resolved separately.
        /// </summary>
        public static PaymentInformation GetPaymentInformation(ICollection<BankTransferDocument> transfersGroup)
        {
            return GetPaymentInformation(transfersGroup, null);
        }

        /// <summary>
        /// Builds one payment block. The debtor, its account, the currency, the execution date and
        /// the block identifier are all taken from the first transfer of the group.
        /// </summary>
        public static PaymentInformation GetPaymentInformation(ICollection<BankTransferDocument> transfersGroup, IDictionary<string, string> countryCodesCache)
        {
            var principal = transfersGroup.First().Principal;

            //Convert the Principal's account to AccountIdentification object (IBAN or generic):
            string countryPrefix, principalBankNumberPL;
            // The principal account is converted once, and its IBAN, if valid, is reused for the
            // debtor agent below.
            var principalAccountIdentification = GetAccountIdentification(principal.Account, out countryPrefix, out principalBankNumberPL);

            // PaymentInformationId joins the export number padded to ten digits with the
            // realization date as yyMMdd. ExportId 42 gives 0000000042 followed by six date
            // digits, 16 characters in all.
            PaymentInformation paymentInformation = new PaymentInformation
            {
                PaymentInformationId = transfersGroup.First().ExportId.ToString("D10") + transfersGroup.First().RealizationDate.ToString("yyMMdd"),
                PaymentMethod = PaymentMethod.TRF,
                RequestedAdviceType = null,
                BatchBooking = false,
                NumberOfTransactions = transfersGroup.Count().ToString(),
                ControlSum = transfersGroup.Sum(t => t.Amount),
                PaymentTypeInformation = null,
                RequestedExecutionDate = new ExecutionDateChoice
                {
                    Date = transfersGroup.First().RealizationDate
                },
                PoolingAdjustmentDate = null,
                Debtor = GetPartyIdentification(principal),
                DebtorAccount = new CashAccount
                {
                    Identification = principalAccountIdentification,
                    Type = null,
                    Currency = transfersGroup.First().Currency,
                    Name = principal.Name,
                    Proxy = null
                },
                //Uses the SWIFT/BIC code and the IBAN of the account (the Polish clearing-system-member ID)
                DebtorAgent = GetBranchAndFinancialInstitutionIdentification(principal.Account, principalAccountIdentification?.IBAN, principal.SwiftBicCode),
                DebtorAgentAccount = null,
                InstructionForDebtorAgent = null,
                UltimateDebtor = null,
                ChargeBearer = null,
                ChargesAccount = null,
                ChargesAccountAgent = null,
                CreditTransferTransactionInformation = GetCreditTransferTransactionInformationList(transfersGroup, countryCodesCache)
            };
            return paymentInformation;
        }

        /// <summary>
        /// Overload without a cache, so every transfer's recipient country is resolved on its own.
        /// </summary>
        public static List<CreditTransferTransactionInformation> GetCreditTransferTransactionInformationList(ICollection<BankTransferDocument> transfersGroup)
        {
            return GetCreditTransferTransactionInformationList(transfersGroup, null);
        }
        /// <summary>
        /// Keeps the group's order, with one entry per transfer, and every entry shares the given
        /// cache.
        /// </summary>
        public static List<CreditTransferTransactionInformation> GetCreditTransferTransactionInformationList(ICollection<BankTransferDocument> transfersGroup, IDictionary<string, string> countryCodesCache)
        {
            List<CreditTransferTransactionInformation> creditTransferTransactionInformationList = new List<CreditTransferTransactionInformation>();
            foreach (var transfer in transfersGroup)
            {
                CreditTransferTransactionInformation creditTransferTransactionInformation = GetCreditTransferTransactionInformation(transfer, countryCodesCache);
                creditTransferTransactionInformationList.Add(creditTransferTransactionInformation);
            }
            return creditTransferTransactionInformationList;
        }

        /// <summary>
        /// InstructionId and EndToEndId both carry the reference number. Without a reference number
        /// the identification is null and left out of the JSON.
        /// </summary>
        public static PaymentIdentification GetPaymentIdentification(BankTransferDocument transfer)
        {
            PaymentIdentification paymentIdentification = null;

            if(!string.IsNullOrWhiteSpace(transfer.ReferenceNumber))
            {
                paymentIdentification = new PaymentIdentification
                {
                    InstructionId = transfer.ReferenceNumber,
                    EndToEndId = transfer.ReferenceNumber,
                    Uetr = null
                };
            }

            return paymentIdentification;
        }
        /// <summary>
        /// Overload without a cache.
        /// </summary>
        public static CreditTransferTransactionInformation GetCreditTransferTransactionInformation(BankTransferDocument transfer)
        {
            return GetCreditTransferTransactionInformation(transfer, null);
        }
        /// <summary>
        /// Fills the fields common to all transfer types, lets a type-specific setter add payment
        /// type, tax data and title lines, and appends AdditionalInfo last.
        /// </summary>
        public static CreditTransferTransactionInformation GetCreditTransferTransactionInformation(BankTransferDocument transfer, IDictionary<string, string> countryCodesCache)
        {
            AccountIdentification recipientAccountIdentification;
            string countryPrefix, recipientBankNumberPL;
            // The recipient account is converted once, and its IBAN, if valid, feeds the creditor
            // agent below.
            recipientAccountIdentification = GetAccountIdentification(transfer.Recipient.Account, out countryPrefix, out recipientBankNumberPL);

            // The creditor gets the resolved recipient country code, unlike the debtor, which is
            // built without one.
            CreditTransferTransactionInformation creditTransferTransactionInformation = new CreditTransferTransactionInformation
            {
                PaymentId = GetPaymentIdentification(transfer), //PaymentIdentification
                PaymentTypeInformation = null,
                Amount = new AmountType()
                {
                    InstructedAmount = new ActiveOrHistoricCurrencyAndAmount()
                    {
                        Currency = transfer.Currency, //3 letters
                        Value = transfer.Amount,
                    },
                    EquivalentAmount = null, // null = a single Amount in Debit Currency
                },
                CreditorAgentAccount = null,

                Creditor = GetPartyIdentification(transfer.Recipient, GetRecipientCountryCode(transfer, countryCodesCache)),

                CreditorAccount = new CashAccount()
                {
                    Identification = recipientAccountIdentification,
                    Type = null,
                    Currency = transfer.Currency, //Currency same as transaction's amount currency
                    Name = transfer.Recipient.Name,
                    Proxy = null
                }
            };

            // Set after construction because it needs recipientAccountIdentification. It is null
            // when no SWIFT/BIC code is given and the account is not Polish.
            creditTransferTransactionInformation.CreditorAgent = GetBranchAndFinancialInstitutionIdentification(transfer.Recipient.Account, recipientAccountIdentification?.IBAN, transfer.Recipient.SwiftBicCode);

            // Ensures setters can add to SupplementaryData without a null check.
            if (creditTransferTransactionInformation.SupplementaryData == null)
            {
                creditTransferTransactionInformation.SupplementaryData = new List<SupplementaryData>();
            }

            // Pattern matching picks the setter by runtime type. A type not listed here gets only
            // the common fields.
            switch (transfer)
            {
                case BankTransferPlainDocument transferPlain:
                    SetBankTransferPlainDocument(transferPlain, creditTransferTransactionInformation);
                    break;
                case BankTransferUsDocument transferUs:
                    SetBankTransferUsDocument(transferUs, creditTransferTransactionInformation);
                    break;
                case BankTransferZusDocument transferZus:
                    SetBankTransferZusDocument(transferZus, creditTransferTransactionInformation);
                    break;
                case BankTransferCurrencyDocument transferCurrency:
                    SetBankTransferCurrencyDocument(transferCurrency, creditTransferTransactionInformation);
                    break;
                default:
                    break;
            }

            // AdditionalInfo is added after the type-specific lines, so it is always the last
            // unstructured line.
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, transfer.AdditionalInfo);

            // An empty list becomes null so the JSON leaves it out.
            if (!creditTransferTransactionInformation.SupplementaryData.Any())
            {
                creditTransferTransactionInformation.SupplementaryData = null;
            }

            return creditTransferTransactionInformation;
        }

        /// <summary>
        /// Creates RemittanceInformation and its Unstructured list on first use and returns the
        /// live list, so adding to it changes the model.
        /// </summary>
        public static IList<string> GetRemittanceInformationUnstructured(CreditTransferTransactionInformation creditTransferTransactionInformation)
        {
            if (creditTransferTransactionInformation.RemittanceInformation == null)
            {
                creditTransferTransactionInformation.RemittanceInformation = new RemittanceInformation();
            }

            if (creditTransferTransactionInformation.RemittanceInformation.Unstructured == null)
            {
                creditTransferTransactionInformation.RemittanceInformation.Unstructured = new List<string>();
            }
            return creditTransferTransactionInformation.RemittanceInformation.Unstructured;
        }

        public static void AddRemittanceInformationUnstructured(CreditTransferTransactionInformation creditTransferTransactionInformation, string str)
        {

            // Null or whitespace text adds nothing and does not create the containers.
            if (!string.IsNullOrWhiteSpace(str))
            {
                GetRemittanceInformationUnstructured(creditTransferTransactionInformation).Add(str);
            }
        }

        /// <summary>
        /// Tests the raw value, not the formatted text, so a label with an empty value is skipped.
        /// For example, 'Okres: {0}' with a blank period adds no line.
        /// </summary>
        public static void AddRemittanceInformationUnstructured(CreditTransferTransactionInformation creditTransferTransactionInformation, string format, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // string.Format puts value into {0}; 'Formularz: {0}' with 'ABC' adds 'Formularz:
                // ABC'.
                GetRemittanceInformationUnstructured(creditTransferTransactionInformation).Add(string.Format(format, value));
            }
        }

        /// <summary>
        /// Puts the plain transfer title into the remittance text, with a prefix for VAT transfers.
        /// </summary>
        public static void SetBankTransferPlainDocument(BankTransferPlainDocument transferPlain, CreditTransferTransactionInformation creditTransferTransactionInformation)
        {
            var title = transferPlain.Title;

            // For a VAT transfer the canonical split-payment string comes first. The title follows
            // it, cut through SubstringSafe from index 0 with length 33.
            if (transferPlain.VatTransfer)
            {
                var splitPaymentStr = FBankHelper.GetSplitPaymentCanonicalString(transferPlain.VatTransferAmount, transferPlain.VatTransferNIP, transferPlain.VatTransferInvoiceNumber);
                title = splitPaymentStr + ExtensionMethods.SubstringSafe(title, 0, 33);
            }

            // A null or blank title without the VAT prefix adds nothing.
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, title);
        }

        /// <summary>
        /// Marks the transfer with category purpose TAXS, fills the tax data and adds labelled
        /// title lines.
        /// </summary>
        public static void SetBankTransferUsDocument(BankTransferUsDocument transferUs, CreditTransferTransactionInformation creditTransferTransactionInformation)
        {
            creditTransferTransactionInformation.PaymentTypeInformation = new PaymentTypeInformation()
            {
                CategoryPurpose = new CategoryPurpose
                {
                    Code = "TAXS" //Tax
                },
            };

            // RegistrationId joins the identifier type and the identifier with no separator, so
            // type 'X' and identifier '123' give 'X123'.
            creditTransferTransactionInformation.Tax = new TaxData()
            {
                Debtor = new TaxParty2
                {
                    RegistrationId = transferUs.PrincipalIdentifierType + transferUs.PrincipalIdentifier
                },
                Record = new List<TaxRecord>()
                {
                    new TaxRecord
                    {
                        // A null PeriodType gives a null Type, which the JSON leaves out. The form
                        // symbol is upper-cased.
                        Type = transferUs.PeriodType?.PeriodValue.ToString(),
                        FormsCode = transferUs.FormSymbol.ToUpper()
                    }
                },
                ReferenceNumber = transferUs.ObligationIdentification,
            };

            //recipient-title context
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, "Identyfikator zobowiązania: {0}", transferUs.ObligationIdentification);
            // Each label line is added only when its value is not blank, and the lines keep this
            // order.
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, "Formularz: {0}", transferUs.FormSymbol);
            // The ?. chain makes the argument null when PeriodType is null, so this line and the
            // next are skipped.
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, "Typ okresu: {0}", transferUs.PeriodType?.PeriodType.ToString());
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, "Okres: {0}", transferUs.PeriodType?.PeriodValue);
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, "Typ Id. Płatnika: {0}", transferUs.PrincipalIdentifierType);
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, "Id. Płatnika: {0}", transferUs.PrincipalIdentifier);
        }

        /// <summary>
        /// Same shape as the tax-office setter, but with category code SSBE, the NIP as TaxId and a
        /// combined record type.
        /// </summary>
        public static void SetBankTransferZusDocument(BankTransferZusDocument transferZus, CreditTransferTransactionInformation creditTransferTransactionInformation)
        {
            creditTransferTransactionInformation.PaymentTypeInformation = new PaymentTypeInformation()
            {
                CategoryPurpose = new CategoryPurpose
                {
                    Code = "SSBE"
                },
            };

            creditTransferTransactionInformation.Tax = new TaxData()
            {
                Debtor = new TaxParty2
                {
                    TaxId = transferZus.PayerNIPIdentifier,
                    RegistrationId = transferZus.PayerIdentifierType + transferZus.PayerIdentifier
                },
                Record = new List<TaxRecord>()
                {
                    new TaxRecord
                    {
                        // Type concatenates payment type, period and declaration number with no
                        // separator.
                        Type = transferZus.PaymentType.ToString() + transferZus.Period + transferZus.DeclarationNumber,
                        Category = null
                    }
                },
            };
            //recipient-title context
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, "Nr decyzji: {0} ", transferZus.DecisionNumber);
            // Both format strings end with a space, and that space stays in the added lines.
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, "Okres: {0} ", transferZus.Period);
        }

        /// <summary>
        /// Currency transfers add only their title; every other field comes from the common
        /// builder.
        /// </summary>
        public static void SetBankTransferCurrencyDocument(BankTransferCurrencyDocument transferCurrency, CreditTransferTransactionInformation creditTransferTransactionInformation)
        {
            var title = transferCurrency.Title;
            AddRemittanceInformationUnstructured(creditTransferTransactionInformation, title);
        }

        /// <summary>
        /// Returns an IBAN identification when the number is a valid IBAN, after a PL prefix has
        /// been added where none is found. Otherwise it returns a generic identification with the
        /// same prefixed text.
        /// </summary>
        public static AccountIdentification GetAccountIdentification(string accountNumber, out string countryPrefix, out string plBankNumber)
        {
            countryPrefix = null;
            plBankNumber = null;

            //make sure we have the "PL" prefix in bank account, as validation requires one (the document itself is stored without it in the database)
            if (string.IsNullOrEmpty(FBankHelper.RegexBankAccountPL.Match(accountNumber).Groups["COUNTRY_PREFIX"].Value))
            {
                // Numbers stored without a country prefix are taken as Polish and get PL added.
                accountNumber = FBankHelper.AddPrefixPL(accountNumber);
            }

            //Account may be IBAN or generic account number.
            if (FBankHelper.ValidateIbanAccount(accountNumber))
            {
                // For a Polish IBAN, the characters from index 4 to 11 follow the country code and
                // the two check digits and form the eight-character bank number. Other countries
                // leave plBankNumber null.
                countryPrefix = accountNumber.Substring(0, 2);
                if (countryPrefix == "PL")
                {
                    plBankNumber = accountNumber.Substring(4, 8);
                }
                return new AccountIdentification
                {
                    IBAN = accountNumber
                };
            }
            else
            {
                // A number that is not a valid IBAN is still sent, as Other, so the identification
                // always carries the account text.
                return new AccountIdentification
                {
                    Other = new GenericAccountIdentification //use as alternative to IBAN: if IBAN is not valid
                    {
                        Identification = accountNumber,
                    }
                };
            }
        }

        /// <summary>
        /// Builds the agent identification from a SWIFT/BIC code and, for Polish accounts, from the
        /// bank number. Returns null when neither applies.
        /// </summary>
        public static BranchAndFinancialInstitutionIdentification GetBranchAndFinancialInstitutionIdentification(string accountNumber, string accountNumberIban, string swiftBicCode)
        {
            BranchAndFinancialInstitutionIdentification branchAndFinancialInstitutionIdentification = null;

            // Without a valid IBAN, the raw account gets a PL prefix so a clearing-system member
            // can still be derived from it.
            if (string.IsNullOrEmpty(accountNumberIban))
            {
                accountNumberIban = FBankHelper.AddPrefixPL(accountNumber);
            }

            var financialInstitutionIdentification = GetFinancialInstitutionIdentification(accountNumber, accountNumberIban, swiftBicCode);
            // A null institution identification leaves the whole agent null, which the JSON leaves
            // out.
            if (financialInstitutionIdentification != null)
            {
                branchAndFinancialInstitutionIdentification = new BranchAndFinancialInstitutionIdentification
                {
                    FinancialInstitutionId = financialInstitutionIdentification,
                    BranchId = null
                };
            }

            return branchAndFinancialInstitutionIdentification;
        }

        public static FinancialInstitutionIdentification GetFinancialInstitutionIdentification(string accountNumber, string accountNumberIbanPL, string swiftBicCode)
        {
            FinancialInstitutionIdentification financialInstitutionIdentification = null;

            // Created when a SWIFT/BIC code is given or the account starts with PL. An empty but
            // non-null code passes this test and ends up as a null BICFI.
            if (swiftBicCode != null || accountNumberIbanPL?.StartsWith("PL") == true)
            {
                financialInstitutionIdentification = new FinancialInstitutionIdentification
                {
                    BICFI = string.IsNullOrEmpty(swiftBicCode) ? null : swiftBicCode,
                    ClearingSystemMemberId = GetClearingSystemMemberIdentification(accountNumberIbanPL),
                    Name = null,
                    PostalAddress = null,
                    Other = null
                };
            }

            return financialInstitutionIdentification;
        }

        public static ClearingSystemMemberIdentification GetClearingSystemMemberIdentification(string accountNumberIban)
        {
            ClearingSystemMemberIdentification clearingSystemMemberIdentification = null;

            // Only PL accounts get a clearing-system member. MemberId is the eight characters from
            // index 4, the same bank number GetAccountIdentification extracts, so PLcc followed by
            // BBBBBBBB gives BBBBBBBB.
            if (accountNumberIban?.StartsWith("PL") == true)
            {
                clearingSystemMemberIdentification = new ClearingSystemMemberIdentification
                {
                    ClearingSystemId = new ClearingSystemIdentification
                    {
                        Code = "PLKNR"
                    },
                    MemberId = ExtensionMethods.SubstringSafe(accountNumberIban, 4, 8)
                };
            }

            return clearingSystemMemberIdentification;
        }

        /// <summary>
        /// Funkcja, która zwraca kod ISO 3166-1 alpha-2 kraju odbiorcy przelewu
        /// </summary>
        /// <remarks>
        /// Standardowo używana jest metoda <see cref="GetRecipientCountryCodeFromContractor"/>, która używa
        /// <see cref="FBankTransfer.GetRecipientCountryCode(BankTransferDocument, out string)"/>.
        /// Wartość tej właściwości może zostać podmieniona przed wygenerowaniem plików przelewów.
        /// </remarks>
        /// <value>
        /// Funkcja zwracająca kod kraju odbiorcy przelewu.
        /// </value>
        public static Func<BankTransferDocument, string> RecipientCountryCodeResolver { get; set; } = GetRecipientCountryCodeFromContractor;
    }
}
