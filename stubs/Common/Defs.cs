// Stand-in for the ERP host: session, configuration, module parameters, scopes and small framework types (Symfonia.Common.Defs).
using System;
using System.Collections.Generic;

namespace Symfonia.Common.Defs
{
    /// <summary>A flag guarded by a lock; converts to bool.</summary>
    public partial class BoolLock
    {
        private readonly object sync = new object();
        private bool state;
        public BoolLock(bool state) { this.state = state; }
        public object LockObj => sync;
        public bool State { get { lock (sync) return state; } set { lock (sync) state = value; } }
        public static implicit operator bool(BoolLock l) => l != null && l.State;
    }

    public static partial class SCTDateTime
    {
        public static DateTime Now => DateTime.Now;
        public static DateTime Today => DateTime.Today;
        public static readonly DateTime MinValue = new DateTime(1900, 1, 1);
        public static readonly DateTime MaxValue = new DateTime(9999, 12, 31);
    }

    public interface IModuleInstallParams { }

    public interface IModuleUpgradeParams
    {
        bool UpgradingModuleToVersion(Version version);
        bool UpgradingModuleToLatestVersion { get; }
    }

    public partial class ModuleInstallParams : IModuleInstallParams { }

    /// <summary>Upgrade from FromVersion (exclusive) up to ToVersion (inclusive; null = the latest).</summary>
    public partial class ModuleUpgradeParams : IModuleUpgradeParams
    {
        public ModuleUpgradeParams(Version fromVersion, Version toVersion = null) { FromVersion = fromVersion; ToVersion = toVersion; }
        public Version FromVersion { get; }
        public Version ToVersion { get; }
        public bool UpgradingModuleToVersion(Version version) => version > FromVersion && (ToVersion == null || version <= ToVersion);
        public bool UpgradingModuleToLatestVersion => ToVersion == null;
    }

    public enum EConfigurationProductLine { ERP, Ksiegowosc, EdsDefinitions, EdsAutomation, BusinessOffice, SfericSB, ConfProdLineMSRetail }

    public enum ConfigEntryScope { Database, User, Session, SessionAndMemory }

    /// <summary>Configuration entities kept in memory, one dictionary per scope.</summary>
    public static partial class FConfig
    {
        private static readonly Dictionary<ConfigEntryScope, Dictionary<string, object>> entities = new Dictionary<ConfigEntryScope, Dictionary<string, object>>();

        public static EConfigurationProductLine ConfigurationProductLine { get; set; } = EConfigurationProductLine.ERP;
        public static string ConfigurationProductLineName { get; set; } = "Symfonia ERP";
        public static string ConfigurationProductCompanyName { get; set; } = "Symfonia";
        public static string ConfigBusinessLine { get; set; } = "ERP";

        private static Dictionary<string, object> Scope(ConfigEntryScope scope)
        {
            lock (entities)
            {
                if (!entities.TryGetValue(scope, out var d)) entities[scope] = d = new Dictionary<string, object>();
                return d;
            }
        }

        public static IResult EntityExists(string name, ConfigEntryScope scope, out bool exists)
        {
            var d = Scope(scope);
            lock (d) exists = d.ContainsKey(name);
            return new CResult("FConfig.EntityExists");
        }

        public static IResult DefineEntity(string name, object value, ConfigEntryScope scope)
        {
            var result = new CResult("FConfig.DefineEntity");
            var d = Scope(scope);
            lock (d)
            {
                if (d.ContainsKey(name)) result.Add(new SCTException(SCTUtility.FormatString("Encja konfiguracji '{0}' już istnieje", name)));
                else d[name] = value;
            }
            return result;
        }

        public static IResult UnDefineEntity(ConfigEntryScope scope, string name)
        {
            var d = Scope(scope);
            lock (d) d.Remove(name);
            return new CResult("FConfig.UnDefineEntity");
        }

        public static IResult GetEntityValue<T>(string name, ConfigEntryScope scope, out T value)
        {
            var result = new CResult("FConfig.GetEntityValue");
            value = default(T);
            var d = Scope(scope);
            lock (d)
            {
                if (!d.TryGetValue(name, out var v)) result.Add(new SCTException(SCTUtility.FormatString("Brak encji konfiguracji '{0}'", name)));
                else if (v != null) value = (T)Convert.ChangeType(v, typeof(T));
            }
            return result;
        }

        public static IResult SetEntityValue(string name, object value, ConfigEntryScope scope)
        {
            var result = new CResult("FConfig.SetEntityValue");
            var d = Scope(scope);
            lock (d)
            {
                if (!d.ContainsKey(name)) result.Add(new SCTException(SCTUtility.FormatString("Brak encji konfiguracji '{0}'", name)));
                else d[name] = value;
            }
            return result;
        }

        public static IResult SaveConfig(ConfigEntryScope scope) => new CResult("FConfig.SaveConfig");
    }

    /// <summary>The data of one session: named objects.</summary>
    public partial class CSession
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        public bool UiAllowed { get; set; }
        public T GetData<T>(string key) where T : class { lock (data) return data.TryGetValue(key, out var v) ? v as T : null; }
        public object this[string key]
        {
            get { lock (data) return data.TryGetValue(key, out var v) ? v : null; }
            set { lock (data) data[key] = value; }
        }
    }

    public partial class SessionArgs : EventArgs
    {
        public SessionArgs(CSession session) { Session = session; }
        public CSession Session { get; }
    }

    /// <summary>One process, one session: opened by the host.</summary>
    public static partial class FCommonServer
    {
        private static CSession current = new CSession();
        public static CSession CurrentSession => current;
        public static event EventHandler<SessionArgs> SessionOpened;

        public static CSession OpenSession(bool uiAllowed = false)
        {
            current = new CSession { UiAllowed = uiAllowed };
            SessionOpened?.Invoke(null, new SessionArgs(current));
            return current;
        }
    }

    public enum DataChangeType { None, Add, Change, Update, Delete }

    public partial class SCTCancelDataChangingEventArgs : EventArgs
    {
        public SCTCancelDataChangingEventArgs(DataChangeType changeType, bool testOnly) { ChangeType = changeType; TestOnly = testOnly; }
        public DataChangeType ChangeType { get; }
        public bool TestOnly { get; }
        public bool Cancel { get; private set; }
        public string CancelReason { get; private set; }
        public IIdentifier OperationId { get; private set; }
        public void CancelEvent(string reason) { Cancel = true; CancelReason = reason; }
        public void CancelChange(string reason) => CancelEvent(reason);
        public void CancelChange(IIdentifier operationId, string reason) { OperationId = operationId; CancelEvent(reason); }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed partial class ObsoleteFromAttribute : Attribute
    {
        public ObsoleteFromAttribute(string version) { Version = version; }
        public string Version { get; }
    }

    [Serializable]
    public partial class BadResultException : SCTException
    {
        public BadResultException(IResult result) : base(result?.ToStringShort()) { Result = result; }
        public IResult Result { get; }
    }

    /// <summary>Services registered by the host, by type.</summary>
    public static partial class FServiceLocator
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        public static bool IsSet { get { lock (services) return services.Count > 0; } }
        public static void Register<T>(T instance) { lock (services) services[typeof(T)] = instance; }
        public static T GetInstance<T>() { lock (services) return services.TryGetValue(typeof(T), out var v) ? (T)v : default(T); }
    }

    public static partial class FEnvironment
    {
        public static partial class Commons
        {
            public static string ClientId { get; set; } = "ERP";
        }
    }

    /// <summary>
    /// A transaction scope over the stand-in's in-memory data: changes are journalled, and undone when the
    /// outermost scope ends unless it and every scope nested in it were completed.
    /// </summary>
    public partial class TransScope : IDisposable
    {
        [ThreadStatic] private static TransScope current;
        private readonly TransScope outer;
        private readonly bool savepoint;
        private readonly List<Action> undo;
        private bool completed, doomed;

        public TransScope() : this(false) { }

        /// <summary>A savepoint: undone alone when not completed, joined to the outer transaction when completed.</summary>
        internal TransScope(bool savepoint)
        {
            outer = current;
            this.savepoint = savepoint;
            undo = outer == null || savepoint ? new List<Action>() : outer.undo;
            current = this;
        }

        public static TransScope Current => current;
        public void Complete() { completed = true; }

        /// <summary>Remembers how to undo a change made in the current transaction (none: the change stands).</summary>
        internal static void Journal(Action undoChange) { current?.undo.Add(undoChange); }

        public void Dispose()
        {
            if (current != this) return;
            current = outer;
            bool failed = doomed || !completed;
            if (outer != null && !savepoint) { if (failed) outer.doomed = true; return; }
            if (!failed) { outer?.undo.AddRange(undo); return; }
            for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
        }
    }

    public enum MessengerButtons { OK, OKCancel, YesNo }
    public enum MessengerIcon { None, Information, Warning, Error }

    /// <summary>UI messages: printed on the console.</summary>
    public static partial class Messenger
    {
        public static void ShowWarning(string message) => Console.WriteLine("[ostrzeżenie] " + message);
        public static void ShowMessage(MessengerButtons buttons, MessengerIcon icon, string message) => Console.WriteLine("[" + icon + "] " + message);
    }

    public partial class FourElementContainer<T1, T2, T3, T4>
    {
        public FourElementContainer(T1 param1, T2 param2, T3 param3, T4 param4) { Param1 = param1; Param2 = param2; Param3 = param3; Param4 = param4; }
        public T1 Param1 { get; set; }
        public T2 Param2 { get; set; }
        public T3 Param3 { get; set; }
        public T4 Param4 { get; set; }
    }

    public interface IXmlTransport { }
    public interface IXmlImport { }
    public interface IXmlExport { }
}

namespace Symfonia.Common.Essets
{
    using Symfonia.Common.Defs;

    public static partial class FEssets
    {
        /// <summary>The id that stands for all data sets when granting rights.</summary>
        public static readonly IIdentifier AllDataSetIId = new CIdentifier(-1, new Guid("{00000000-0000-0000-0000-0000000000A1}"));
    }
}
