/*
 * Sends requests to the cloud bank-statement converter over one shared HttpClient: a compatibility
 * lookup, and a payment conversion that uploads source JSON as multipart form data. Instance is a
 * lazily built singleton whose timeouts and base URL come from app settings and client
 * configuration. Both public calls go through SendToBankServiceAsync. It attaches the bearer
 * token, enforces the per-call timeout and turns every failure into a BankServiceException. HTTP
 * error statuses are mapped by HandleBankServiceHttpError, which also clears the shared
 * Authentication token on 401.
 */
using Symfonia.Common.Defs;
using Symfonia.Common.Defs.Tracing;
using Lorvomex.PL.Common.eArchive.API.Interfaces;
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrilaDex.BankTransfer.Service.BankService
{
  public class BankService
  {
    // Define a static HttpClient instance
    private static readonly HttpClient httpClient = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

    private static BankService _instance;
    public static BankService Instance
    {
      get
      {
        if( _instance == null )
        {
          _instance = new BankService();

          // Missing, unparsable or negative settings keep the default; 0 is accepted.
          if( long.TryParse(ConfigurationManager.AppSettings["BankWebService.TimeoutConvert"], out long timeoutConvert) && timeoutConvert >= 0 )
            _instance.TimeoutConvert = timeoutConvert;

          if( long.TryParse(ConfigurationManager.AppSettings["BankWebService.TimeoutFormats"], out long timeoutFormats) && timeoutFormats >= 0 )
            _instance.TimeoutFormats = timeoutFormats;

          try
          {
            IClientConfig clientConfig = FServiceLocator.GetInstance<IClientConfig>()
                                                        ?? throw new InvalidOperationException("Nie udało się pobrać ClientConfig");

            var host = clientConfig.CloudDeclarationBaseUrl;
            if( !string.IsNullOrEmpty(host) )
            {
              _instance.BaseApiUrl = host.Trim('/', ' ');
            }
          }
          catch( Exception ex )
          {
            // A failure here leaves the default BaseApiUrl in place, and the singleton is still
            // returned.
            FTrace.TraceError($"Nie udało się pobrać adresu bazowego dla 'Serwisu Bankowego' z konfiguracji. \nProgram będzie działał na domyślnym adrsie: '{_instance.BaseApiUrl}'. \n" + ex.Message, $"{nameof(BankService)}.{nameof(Instance)}");
          }
        }

        return _instance;
      }
      set { _instance = value; }
    }

    public string BaseApiUrl { get; set; } = "https://app.converter-host.example";

    /// <summary>
    /// Czas oczekiwania operacji konwersji, czyli de facto czas oczekiwania na odebranie zaimportowanych danych bankowych.
    /// Domyślnie 60000 milisekund. 
    /// </summary>
    public long TimeoutConvert { get; set; } = 60000; // Timeout dla dluzej trwajacych wywolan

    /// <summary>
    /// Czas oczekiwania we wszystkich operacjach z wyjątkiem konwersji. 
    /// Domyślnie 4000 milisekund. 
    /// </summary>
    public long TimeoutFormats { get; set; } = 4000; // Domyślny timeout

    public BankService()
    {
    }

    public async Task<CompatibilityMatrix> GetCompatibilityMatrixAsync(string accessToken)
    {
      var uri = $"{BaseApiUrl}/bankstatement-converter/api/v1/banks/compatibility";
      var request = new HttpRequestMessage(HttpMethod.Get, uri);

      // Uses the shorter format timeout and cannot be cancelled by the caller.
      var response = await SendToBankServiceAsync(
          request,
          accessToken,
          TimeoutFormats,
          CancellationToken.None,
          nameof(BankService) + '.' + nameof(GetCompatibilityMatrixAsync)
      );

      CompatibilityMatrix result = null;
      try
      {
        result = CompatibilityMatrix.DeserializeApiRoot(response);
      }
      catch( Exception ex )
      {
        FTrace.TraceError(
            "Wystąpił nieoczekiwany błąd podczas deserializacji listy formatów pobranych z 'Serwisu Bankowego'. ",
            nameof(BankService) + '.' + nameof(GetCompatibilityMatrixAsync)
        );
        // Transport and HTTP errors already surface as BankServiceException from the send; only
        // deserialization problems are wrapped here.
        throw new BankTransferException(ex, "Wystąpił nieoczekiwany błąd podczas deserializacji listy formatów pobranych z 'Serwisu Bankowego'. ");
      }

      return result;
    }

    public async Task<string> PerformByCloudBankServiceAsync(string accessToken, string source, string sourceFormat, string targetFormat, string bankId, CancellationToken cancellationToken)
    {
      // Only the source is checked; the format and bank identifiers are lowercased and passed
      // through as plain form fields.
      if( string.IsNullOrWhiteSpace(source) )
        throw new ArgumentException("Nie podano danych źródłowych", nameof(source));

      var request = new HttpRequestMessage(HttpMethod.Post, $"{BaseApiUrl}/bankstatement-converter/api/v1/convert/payment");
      var content = new MultipartFormDataContent();

      // Dodaj poszczególne parametry formularza
      content.Add(new StringContent(bankId?.ToLower()), "bankId");
      content.Add(new StringContent(targetFormat?.ToLower()), "targetFormat");
      content.Add(new StringContent(sourceFormat?.ToLower()), "sourceFormat");

      // The source JSON travels as a file part named 'file' with the file name 'source.json'.
      var jsonContent = new StringContent(source, Encoding.UTF8, "application/json");
      // Dodaj plik
      content.Add(jsonContent, "file", "source.json");
      request.Content = content;

      // Conversion uses TimeoutConvert and honours the caller's cancellation token.
      return await SendToBankServiceAsync(
          request,
          accessToken,
          TimeoutConvert,
          cancellationToken,
          $"{nameof(BankService)}.{nameof(PerformByCloudBankServiceAsync)}"
      );
    }

    private static async Task<string> SendToBankServiceAsync(HttpRequestMessage request, string accessToken, long timeoutMilliseconds, CancellationToken cancellationToken, string traceSource)
    {
      // Takes ownership of the request and disposes it on every path; the linked source fires when
      // either the caller cancels or the timeout elapses.
      using( request )
      using( var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken) )
      {
        try
        {
          // The shared HttpClient has an infinite timeout, so this is the only limit; a value of 0
          // or less leaves the call unbounded.
          if( timeoutMilliseconds > 0 )
          {
            timeoutCts.CancelAfter(TimeSpan.FromMilliseconds(timeoutMilliseconds));
          }

          request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

          using( var response = await httpClient.SendAsync(request, timeoutCts.Token) )
          {
            // The body is read before the status check so that error responses can be logged and
            // carried in the exception.
            var content = await response.Content.ReadAsStringAsync();

            if( !response.IsSuccessStatusCode )
              HandleBankServiceHttpError(response, content, traceSource);

            return content?.Trim();
          }
        }
        catch( BankServiceException )
        {
          // Exceptions raised by HandleBankServiceHttpError pass through unchanged instead of
          // falling into the general handlers below.
          throw;
        }
        catch( Exception ex ) when( timeoutCts.IsCancellationRequested )
        {
          // The linked source cannot say why it fired, so the caller's own token decides: if it
          // was cancelled, the user cancelled; otherwise the timeout expired. Both map to TimeOut.
          var reason = cancellationToken.IsCancellationRequested
              ? "Operacja została anulowana przez użytkownika."
              : "Przekroczono czas oczekiwania na odpowiedź z serwisu bankowego.";

          FTrace.TraceWarning($"{reason} {ex}", traceSource);
          throw new BankServiceException(BankServiceException.BankServiceStatusCode.TimeOut, reason, ex);
        }
        catch( Exception ex ) when( BankServiceErrorHandling.IsNetworkError(ex) )
        {
          // Reached only when no cancellation was requested, because the cancellation filter above
          // is tested first.
          var reason = "Brak połączenia z internetem lub serwerem bankowym.";

          FTrace.TraceError($"{reason} {ex}", traceSource);
          throw new BankServiceException(BankServiceException.BankServiceStatusCode.SocketEx, reason, ex);
        }
        catch( Exception ex )
        {
          // Anything else becomes a General error, with the original exception kept as the inner
          // exception.
          var reason = "Wystąpił nieoczekiwany błąd podczas komunikacji z serwisem bankowym.";

          FTrace.TraceError($"{reason} {ex}", traceSource);
          throw new BankServiceException(BankServiceException.BankServiceStatusCode.General, reason, ex);
        }
      }
    }

    /// <summary>
    /// Always throws: it picks a message for the status, traces it with the numeric code and the
    /// body, then raises a BankServiceException carrying the status, the body and any Retry-After
    /// delay.
    /// </summary>
    private static void HandleBankServiceHttpError(HttpResponseMessage response, string responseContent, string traceSource)
    {
      string reason;

      switch( response.StatusCode )
      {
        case System.Net.HttpStatusCode.Unauthorized:
          reason = "Brak autoryzacji: Nieprawidłowy token JWT";
          // Drops the shared cached token after the server rejected it.
          Authentication.Token = null;
          break;

        case System.Net.HttpStatusCode.Forbidden:
          reason = "Niewystarczające uprawnienia: Brak uprawnień do operacji";
          break;

        case (System.Net.HttpStatusCode) 422: // HttpStatusCode.UnprocessableEntity
          reason = "Nieprzetwarzalne dane: Nieobsługiwany format banku";
          break;

        case System.Net.HttpStatusCode.InternalServerError:
          reason = "Błąd systemu: Wyjątek podczas operacji";
          break;

        case System.Net.HttpStatusCode.BadRequest:
          reason = "Błąd walidacji API";
          break;

        default:
          reason = $"Błąd HTTP: {response.StatusCode}";
          break;
      }

      FTrace.TraceEvent(SCTTraceEventType.Error, traceSource,
          $"{reason} (HTTP {(int) response.StatusCode}). Treść: {responseContent}");

      throw new BankServiceException(response.StatusCode, reason, responseContent, GetRetryAfter(response));
    }

    /// <summary>
    /// Prefers the relative Retry-After delay. An absolute date becomes the time left from now,
    /// clamped at zero: a date 30 seconds past gives TimeSpan.Zero, and one 90 seconds ahead gives
    /// about 90 seconds. Returns null when the header is absent or has neither form.
    /// </summary>
    private static TimeSpan? GetRetryAfter(HttpResponseMessage response)
    {
      if( response.Headers.RetryAfter is RetryConditionHeaderValue retryAfter )
      {
        if( retryAfter.Delta is TimeSpan delta )
        {
          return delta;
        }

        if( retryAfter.Date is DateTimeOffset date )
        {
          var timeout = date - DateTimeOffset.UtcNow;
          return timeout > TimeSpan.Zero ? timeout : TimeSpan.Zero;
        }
      }

      return null; // Default fallback
    }
  }
}
