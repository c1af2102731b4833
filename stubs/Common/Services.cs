// Stand-in for the ERP host: sign-in session manager, client config, telemetry services and console UI messages.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Symfonia.Common.Defs;
using Unity;

namespace Symfonia.Authorization.Application.Interfaces
{
    public interface IAuthSessionManager
    {
        Task<string> GetTokenAsync(string serviceName, bool refreshIfExpired);
    }

    /// <summary>Hands out a token for the asked service (one per service for the process).</summary>
    public partial class AuthSessionManager : IAuthSessionManager
    {
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public Task<string> GetTokenAsync(string serviceName, bool refreshIfExpired)
        {
            lock (tokens)
            {
                if (!tokens.TryGetValue(serviceName, out var token))
                    tokens[serviceName] = token = serviceName + "." + Guid.NewGuid().ToString("N");
                return Task.FromResult(token);
            }
        }
    }
}

namespace Lorvomex.PL.Common.eArchive.API.Interfaces
{
    public interface IClientConfig
    {
        string CloudDeclarationBaseUrl { get; }
    }

    /// <summary>The client config read from the application settings (key CloudDeclarationBaseUrl).</summary>
    public partial class ClientConfig : IClientConfig
    {
        public string CloudDeclarationBaseUrl => ConfigurationManager.AppSettings["CloudDeclarationBaseUrl"];
    }
}

namespace PrilaDex.Common.Business.Module.Adapters
{
    public interface ITelemetryService
    {
        void TrackPageView(string name, IDictionary<string, string> properties, IDictionary<string, double> metrics);
    }

    public interface ITelemetryLimitedService
    {
        void TrackLimitedQuantityPageView(string name, int quantity, IDictionary<string, string> properties, IDictionary<string, double> metrics);
    }

    /// <summary>Keeps what is tracked; the limited service keeps at most the given quantity of its events of one name and properties.</summary>
    public partial class TelemetryService : ITelemetryService, ITelemetryLimitedService
    {
        private readonly Dictionary<string, int> limitedCounts = new Dictionary<string, int>();

        public List<KeyValuePair<string, IDictionary<string, string>>> Tracked { get; } = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public void TrackPageView(string name, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            lock (Tracked) Tracked.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
        }

        public void TrackLimitedQuantityPageView(string name, int quantity, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            lock (Tracked)
            {
                var key = name + "|" + string.Join("|", (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value));
                limitedCounts.TryGetValue(key, out var count);
                if (count >= quantity) return;
                limitedCounts[key] = count + 1;
                Tracked.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
            }
        }
    }

    /// <summary>Registers the telemetry services in the container and the service locator.</summary>
    public partial class TelemetryServiceSetuper
    {
        private readonly IUnityContainer container;
        public TelemetryServiceSetuper(IUnityContainer container) { this.container = container; }

        public void Setup()
        {
            var service = FServiceLocator.GetInstance<ITelemetryService>() as TelemetryService ?? new TelemetryService();
            if (container != null)
            {
                container.RegisterInstance<ITelemetryService>(service);
                container.RegisterInstance<ITelemetryLimitedService>(service);
            }
            FServiceLocator.Register<ITelemetryService>(service);
            FServiceLocator.Register<ITelemetryLimitedService>(service);
        }
    }
}

namespace PrilaDex.CommonEntities
{
    public static partial class UserInteraction
    {
        public static void ShowMessage(string message) => Console.WriteLine("[komunikat] " + message);
    }
}
