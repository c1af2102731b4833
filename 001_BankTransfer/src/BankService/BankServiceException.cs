/*
 * Represents a failure reported by the bank service, carrying either an HTTP status code or a
 * service-level status code, the raw response body and an optional retry hint. IsTransient and
 * IsDataError sort the failure by those codes: socket errors and 502, 503, 504 and 429 responses
 * count as transient, while 400, 422 and 500 count as data errors. The two sets do not overlap,
 * and an instance built only from General or TimeOut is neither.
 */
using System;
using System.Net;

namespace PrilaDex.BankTransfer.Service.BankService
{
    public class BankServiceException : InvalidOperationException
    {
        /// <summary>
        /// Null when built from a BankServiceStatusCode, so every StatusCode comparison in
        /// IsTransient and IsDataError is then false.
        /// </summary>
        public HttpStatusCode? StatusCode { get; }
        /// <summary>
        /// Set only by the constructors taking a BankServiceStatusCode; null otherwise.
        /// </summary>
        public BankServiceStatusCode? BSStatusCode { get; }
        /// <summary>
        /// Left null by the constructor that wraps an inner exception.
        /// </summary>
        public string ResponseContent { get; }

        /// <summary>
        /// The message embeds the enum name, so ServiceUnavailable yields text ending in
        /// "ServiceUnavailable" instead of 503.
        /// </summary>
        public BankServiceException(HttpStatusCode statusCode, string responseContent)
            : base(String.Format("Błąd HTTP: {0}", statusCode))
        {
            StatusCode = statusCode;
            ResponseContent = responseContent;
        }

        /// <summary>
        /// Formats the service-level enum name into the message, e.g. SocketEx.
        /// </summary>
        public BankServiceException(BankServiceStatusCode statusCode, string responseContent)
            : base(String.Format("Błąd HTTP: {0}", statusCode))
        {
            BSStatusCode = statusCode;
            ResponseContent = responseContent;
        }

        /// <summary>
        /// Delegates with a null RetryAfter, so retry delays fall back to the computed backoff.
        /// </summary>
        public BankServiceException(HttpStatusCode statusCode, string message, string responseContent)
            : this(statusCode, message, responseContent, null)
        {
        }

        /// <summary>
        /// Only this constructor sets RetryAfter; every other one leaves it null.
        /// </summary>
        public BankServiceException(HttpStatusCode statusCode, string message, string responseContent, TimeSpan? retryAfter)
            : base(message)
        {
            StatusCode = statusCode;
            ResponseContent = responseContent;
            RetryAfter = retryAfter;
        }

        /// <summary>
        /// Podpowiedź czasu czekania przed kolejną próbą, przekazywana przez serwis (Retry-After)
        /// w odpowiedziach 429 (Too Many Requests) i 503 (Service Unavailable).
        /// </summary>
        public TimeSpan? RetryAfter { get; }

        public BankServiceException(BankServiceStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            BSStatusCode = statusCode;
        }

        /// <summary>
        /// Values are set explicitly, so integer casts of these members stay fixed when members are
        /// added.
        /// </summary>
        public enum BankServiceStatusCode
        {
            General = 10,
            SocketEx = 50,
            TimeOut = 60,
        }

        /// <summary>
        /// Błąd przemijający – warto ponowić próbę (błąd połączenia lub niesprawność serwisu po stronie serwera).
        /// </summary>
        public bool IsTransient =>
            (BSStatusCode == BankServiceStatusCode.SocketEx) ||
            (StatusCode == HttpStatusCode.BadGateway) ||
            (StatusCode == HttpStatusCode.ServiceUnavailable) ||
            (StatusCode == HttpStatusCode.GatewayTimeout) ||
            (StatusCode == (HttpStatusCode)429);

        /// <summary>
        /// Błąd danych – paczka/przelew został odrzucony przez serwis, nie warto ponawiać próby.
        /// </summary>
        public bool IsDataError =>
            (StatusCode == HttpStatusCode.BadRequest) ||
            (StatusCode == (HttpStatusCode)422) ||
            (StatusCode == HttpStatusCode.InternalServerError);
    }
}
