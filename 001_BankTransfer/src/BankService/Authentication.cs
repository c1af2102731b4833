/*
 * Obtains a bearer token for the bank service from a session manager, which is resolved from the
 * service locator on first use. The last token is kept in the shared Token property, which
 * BankService sets to null after an HTTP 401 response. Callers get null, with the cause traced,
 * when the manager cannot be resolved or any exception occurs.
 */
using Symfonia.Authorization.Application.Interfaces;
using Symfonia.Common.Defs;
using Symfonia.Common.Defs.Tracing;
using System;
using System.Threading.Tasks;

namespace PrilaDex.BankTransfer.Service.BankService
{
  public static class Authentication
  {
    public static IAuthSessionManager AuthSessionManager { get; set; }
    public static string Token { get; set; }

    static Authentication()
    {
    }

    public static string GetValidToken()
    {
      // Blocks the calling thread until the async lookup completes.
      return GetValidTokenAsync().GetAwaiter().GetResult();
    }

    public static async Task<string> GetValidTokenAsync()
    {
      try
      {
        if( AuthSessionManager == null )
        {
          AuthSessionManager = FServiceLocator.GetInstance<IAuthSessionManager>();
          if( AuthSessionManager == null )
          {
            FTrace.TraceError("Nie udało się pobrać AuthSessionManager", $"{nameof(Authentication)}.{nameof(GetValidTokenAsync)}");

            return null;
          }
        }

        Token = await AuthSessionManager.GetTokenAsync("BankService", true).ConfigureAwait(false);
        if( string.IsNullOrEmpty(Token) )
          FTrace.TraceError("Nie udało się uzyskać ważnego tokena.", $"{nameof(Authentication)}.{nameof(GetValidTokenAsync)}");
      }
      catch( Exception ex )
      {
        FTrace.TraceError($"Niespodziewany wyjątek podczas pobierania tokena. EXCEPTION: {ex}. ", $"{nameof(Authentication)}.{nameof(GetValidTokenAsync)}");

        return null;
      }

      return Token;
    }
  }
}
