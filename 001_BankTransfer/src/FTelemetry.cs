using PrilaDex.Common.Business.Module.Adapters;
using PrilaDex.Common.Interfaces;
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;
using Unity;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Klasa statyczna udostępniająca metody do obsługi Telemetrii Aplikacji
    /// </summary>
    public static class FTelemetry
    {
        /// <summary>
        /// Failures here are swallowed. If a lookup fails, that service and any resolved after it
        /// stay null, which is why every call below uses ?. .
        /// </summary>
        static FTelemetry()
        {
            try
            {
                // Setup runs before the lookups below, which resolve from the same locator.
                var serviceSetuper = new TelemetryServiceSetuper(FServiceLocator.GetInstance<IUnityContainer>());
                serviceSetuper.Setup();
                TelemetryLimitedService = FServiceLocator.GetInstance<ITelemetryLimitedService>();
                TelemetryService = FServiceLocator.GetInstance<ITelemetryService>();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Serwis ograniczonej telemetrii
        /// </summary>
        public static ITelemetryLimitedService TelemetryLimitedService { get; private set; }

        /// <summary>
        /// Serwis telemetrii
        /// </summary>
        public static ITelemetryService TelemetryService { get; private set; }

        /// <summary>
        /// Cap handed to TrackLimitedQuantityPageView. Only the limited call uses it.
        /// </summary>
        private const int QUANTITY = 10;
        // nazwa zdarzeń do telemetrii
        private const string EP_STATEMENT = "EP Statement";

        /// <summary>
        /// Wywołanie do limitowanej telemetrii. Zlicza liczbę pierwszych [10] przypadków dla statementa
        /// </summary>
        /// <param name="bankSystemStatementInFormatIdGuid"></param>
        /// <param name="currency"></param>
        public static void TelemetryForStatementFormat(Guid bankSystemStatementInFormatIdGuid, string currency = "")
        {
            // Telemetry errors are swallowed so reporting never throws to the caller.
            try
            {
                IDictionary<string, string> dict = new Dictionary<string, string> {
                    { "StatementInFormatId", bankSystemStatementInFormatIdGuid.ToString() },
                    { "Currency", currency },
                };
                TelemetryLimitedService?.TrackLimitedQuantityPageView(EP_STATEMENT, QUANTITY, dict, null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wysłanie eventu do Telemetrii o potencjalnym błędzie statementa. Zliczane są wszystkie występnienia zdarzenia.
        /// </summary>
        /// <param name="bankSystemStatementInFormatIdGuid"></param>
        public static void TelemetryForStatementFormatError(Guid bankSystemStatementInFormatIdGuid)
        {
            try
            {
                // Uses the same event name as the limited call. The "Error" entry, whose value is
                // "True", marks the error case.
                IDictionary<string, string> dict = new Dictionary<string, string> {
                    { "StatementInFormatId", bankSystemStatementInFormatIdGuid.ToString() },
                    { "Error", true.ToString() },
                };
                TelemetryService?.TrackPageView(EP_STATEMENT, dict, null);
            }
            catch (Exception)
            {
            }
        }
    }
}
