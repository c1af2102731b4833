// Stand-in for the ERP host: the application (product line, state lock, module info, business line).
using System;
using Symfonia.Common.Defs;
using Symfonia.Common.Users;

namespace Symfonia.Common.Application
{
    public enum ApplicationState { ApplicationStarting, ApplicationInitialized, ApplicationClosing }

    public static partial class FApplication
    {
        private static readonly object stateLock = new object();
        public static string ProductBusinessLine { get; set; } = "Symfonia ERP";
        public static ApplicationState State { get; set; } = ApplicationState.ApplicationInitialized;
        public static IDisposable AcquireStateLockIf(ApplicationState state) => new MonitorLock(State == state ? stateLock : null);
    }

    public partial class ApplicationInfo
    {
        public static ApplicationInfo Info { get; } = new ApplicationInfo();
        public string MainModuleCode { get; set; } = "EP";
    }

    public interface IBusinessLine
    {
        string Line { get; }
    }

    /// <summary>Texts of the application line (the EDS / RDF line's session client id among them).</summary>
    public static partial class ApplicationLineResourcesManager
    {
        public const string APP_SessionClientId = "APP_SessionClientId";
        private static readonly System.Collections.Generic.Dictionary<string, string> GeneralTextResources = new System.Collections.Generic.Dictionary<string, string> { { APP_SessionClientId, "RDF" } };
        public static string GetGeneralTextResource(string name) => GeneralTextResources.TryGetValue(name, out var text) ? text : name;
    }
}
