using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Symfonia.Common.Defs;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.Service.BankService
{
    public static class BankServiceErrorHandling
    {
        /// <summary>
        /// Maksymalna liczba prób wysłania paczki do serwisu bankowego (włącznie z pierwszą).
        /// </summary>
        public const int MaxSendAttempts = 3;

        /// <summary>
        /// Podstawowy czas przerwy pomiędzy kolejnymi próbami (w milisekundach) - wykładniczo zwiększany.
        /// </summary>
        public const int RetryDelayMilliseconds = 1000;

        /// <summary>
        /// Górny limit przerwy pomiędzy próbami (także dla czasów podawanych przez serwis w Retry-After).
        /// </summary>
        public const int MaxRetryDelayMilliseconds = 30000;

        /// <summary>
        /// Domyślna maksymalna długość doklejanych do komunikatu szczegółów z odpowiedzi serwisu.
        /// </summary>
        public const int MaxResponseDetailsLength = 500;

        /// <summary>
        /// Wykonuje operację (<paramref name="export"/>) z ponawianiem prób przy błędach przemijających
        /// (nieosiągalny serwis, chwilowa niesprawność/przeciążenie serwisu) - maksymalnie <see cref="MaxSendAttempts"/> prób.
        /// Pozostałe błędy nie są ponawiane. <paramref name="delay"/> jest odpowiedzialne za odczekanie przerwy
        /// pomiędzy próbami.
        /// </summary>
        /// <param name="export">Operacja (np. wysłanie paczki do serwisu bankowego) do wykonania z ponawianiem prób.</param>
        /// <param name="delay">Czas przerwy pomiędzy kolejnymi próbami (przekazywany w każdej próbie osobno).</param>
        public static void ExportWithRetries(Action export, Action<TimeSpan> delay)
        {
            // The loop has no exit condition of its own. It ends on success, or when the filter
            // rejects an exception, which then propagates unchanged. With MaxSendAttempts = 3
            // there are at most two delays, and the third failure is rethrown.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    export();
                    return;
                }
                catch (BankServiceException ex) when (ex.IsTransient && attempt < MaxSendAttempts)
                {
                    delay(GetRetryDelay(ex, attempt));
                }
            }
        }

        /// <summary>
        /// Odczytuje podpowiedź czasu czekania przed kolejną próbą przekazaną przez serwis (nagłówek Retry-After),
        /// a jeżeli jej nie ma - stosuje przerwę wykładniczo zwiększaną wraz z kolejnymi próbami.
        /// </summary>
        public static TimeSpan GetRetryDelay(BankServiceException error, int attempt)
        {
            // Without Retry-After the delay doubles: attempt 1 gives 1000 ms, attempt 2 gives 2000
            // ms, attempt 3 gives 4000 ms. The 30000 ms cap applies from attempt 6 on, where 32000
            // ms would exceed it.
            var suggestedDelay = error.RetryAfter ?? TimeSpan.FromMilliseconds(RetryDelayMilliseconds * Math.Pow(2, attempt - 1));
            var maxDelay = TimeSpan.FromMilliseconds(MaxRetryDelayMilliseconds);
            // Only an upper bound is applied, so a Retry-After value is also capped at 30 s.
            return suggestedDelay > maxDelay ? maxDelay : suggestedDelay;
        }

        /// <summary>
        /// Sprawdza, czy to błąd sieciowy (serwis nieosiągalny, przerwane połączenie, brak rozpoznania nazwy serwera),
        /// także gdy jest opakowany w innym wyjątku środowiska uruchomieniowego.
        /// </summary>
        public static bool IsNetworkError(Exception ex)
        {
            // The whole InnerException chain is walked, so a socket error wrapped in another
            // exception still counts as a network error.
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current is SocketException)
                {
                    return true;
                }
                if (current is WebException webException)
                {
                    switch (webException.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.ConnectFailure:
                        case WebExceptionStatus.ReceiveFailure:
                        case WebExceptionStatus.SendFailure:
                        case WebExceptionStatus.PipelineFailure:
                        case WebExceptionStatus.ConnectionClosed:
                        case WebExceptionStatus.KeepAliveFailure:
                        case WebExceptionStatus.ProxyNameResolutionFailure:
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sprawdza, czy wśród błędów transferów jest błąd serwisu bankowego niebędący błędem danych
        /// (dotyczy on wtedy całej paczki, a nie pojedynczego transferu).
        /// W takim przypadku eksport zwraca błąd zbiorczy zamiast błędów każdego transferu.
        /// </summary>
        public static bool IsErrorForAllPackets(IResult packetResult)
        {
            foreach (var exc in packetResult.GetErrors(true, typeof(BankTransferException)))
            {
                // Only the direct InnerException is checked. Any non-data error counts, including
                // transient ones and errors carrying only BSStatusCode.
                if (exc.InnerException is BankServiceException bsException && !bsException.IsDataError)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds e.g. "Serwis Bankowy: Błąd HTTP: BadGateway (HTTP 502), liczba prób: 3.
        /// Szczegóły: …". BSStatusCode is not printed.
        /// </summary>
        public static string FormatBankServiceError(BankServiceException error, int attempts)
        {
            var message = new StringBuilder("Serwis Bankowy: ");
            // Trailing dots and spaces are cut so the appended ". Szczegóły" does not produce a
            // double period.
            message.Append(error.Message.TrimEnd(' ', '.'));

            if (error.StatusCode.HasValue)
            {
                message.Append($" (HTTP {(int)error.StatusCode.Value})");
            }

            // A value of zero or less leaves the attempt count out.
            if (attempts > 0)
            {
                message.Append(String.Format(", liczba prób: {0}", attempts));
            }

            var details = GetResponseDetails(error.ResponseContent);
            if (details != null)
            {
                message.Append(". Szczegóły: " + details);
            }

            return message.ToString();
        }

        /// <summary>
        /// Przygotowuje treść odpowiedzi serwisu bankowego do doklejenia do komunikatu błędu:
        /// jeżeli to JSON, wyodrębnia jego pola <c>title</c> i <c>errors</c>,
        /// odrzuca odpowiedzi HTML, a w pozostałych przypadkach zostawia gołą treść odpowiedzi
        /// w jednym wierszu. Zwraca <c>null</c> gdy brak wartościowych szczegółów.
        /// </summary>
        public static string GetResponseDetails(string responseContent)
        {
            var details = responseContent?.Trim();
            if (String.IsNullOrEmpty(details))
            {
                return null;
            }

            // Any content starting with "<" is dropped, not only HTML.
            if (details.StartsWith("<"))
            {
                return null;
            }

            // Only a JSON object is parsed; an array starting with "[" stays as raw text.
            if (details.StartsWith("{"))
            {
                try
                {
                    if (JObject.Parse(details) is JObject problemDetails)
                    {
                        var extracted = new System.Collections.Generic.List<string>();

                        var title = problemDetails["title"]?.ToString().Trim();
                        if (!String.IsNullOrEmpty(title))
                        {
                            extracted.Add(title);
                        }

                        if (problemDetails["errors"] is JToken errors)
                        {
                            // "$..*" selects every descendant token, and OfType<JValue> keeps only
                            // leaf values, without property names. For example
                            // {"iban":["bad"],"amount":["too big"]} gives "bad; too big".
                            extracted.AddRange(errors.SelectTokens("$..*").OfType<JValue>().Select(v => v.ToString().Trim()).Where(s => s.Length > 0));
                        }

                        // When neither title nor errors yield text, the raw JSON is kept.
                        if (extracted.Count > 0)
                        {
                            details = String.Join("; ", extracted);
                        }
                    }
                }
                catch (JsonException)
                {
                    // niepoprawny JSON - zostaje surowa treść
                }
            }

            // ciągi białych znaków (w tym podziały wierszy) zastępowane są pojedynczą spacją
            details = Regex.Replace(details, @"\s+", " ");

            if (details.Length <= MaxResponseDetailsLength)
            {
                return details;
            }

            // The result is then 501 characters long: 500 plus the ellipsis.
            return details.Substring(0, MaxResponseDetailsLength) + "…";
        }
    }
}
