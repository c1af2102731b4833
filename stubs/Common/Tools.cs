// Stand-in for the ERP host: PrilaDex tools (ERP parameters, scopes, security manager, XML bytes, user filters).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using PrilaDex.App.Interfaces;
using Symfonia.Common.Defs;
using Symfonia.Common.Users;

namespace PrilaDex.Tools
{
    /// <summary>ERP parameters in memory; the host or a test sets them.</summary>
    public static partial class ParametersService
    {
        private static readonly Dictionary<object, object> values = new Dictionary<object, object>();

        public static void SetParameterValue(object parameter, object value) { lock (values) values[parameter] = value; }

        public static IResult GetBoolParameterValue(object parameter, out bool value)
        {
            lock (values) value = values.TryGetValue(parameter, out var v) && Convert.ToBoolean(v);
            return new CResult("ParametersService.GetBoolParameterValue");
        }
    }

    /// <summary>Measures a block; prints its time when tracing is on.</summary>
    public partial class PerformanceMeterScope : IDisposable
    {
        private readonly System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        public PerformanceMeterScope(string name, string info = null) { Name = name; Info = info; }
        public string Name { get; }
        public string Info { get; }
        public void Dispose() { watch.Stop(); Symfonia.Common.Defs.Tracing.FTrace.TraceVerbose(Name + " " + Info + ": " + watch.ElapsedMilliseconds + " ms"); }
    }

    /// <summary>Progress of a long operation: steps printed when tracing is on.</summary>
    public partial class OperationProgressScope : IDisposable
    {
        public OperationProgressScope(string description, int count = 0) { Description = description; Count = count; }
        public string Description { get; }
        public int Count { get; }
        public void Begin(int percent, string step) => Symfonia.Common.Defs.Tracing.FTrace.TraceVerbose(Description + ": " + step);
        public void End(IResult result) { }
        public void Dispose() { }
    }

    public static partial class XmlEncodingUtilities
    {
        private static readonly Regex declaredEncoding = new Regex("^\\s*<\\?xml[^>]*encoding\\s*=\\s*[\"']([^\"']+)[\"']");

        /// <summary>The XML text as bytes in the encoding its declaration names (UTF-8 when none), without a BOM.</summary>
        public static byte[] ConvertToBytes(string xml)
        {
            var m = declaredEncoding.Match(xml ?? string.Empty);
            Encoding enc = m.Success ? Encoding.GetEncoding(m.Groups[1].Value) : new UTF8Encoding(false);
            return enc.GetBytes(xml ?? string.Empty);
        }
    }

    public partial class PermissionRequest
    {
        public PermissionRequest(IIdentifier operationId, List<PermissionRequest> propagations = null) { }
    }

    /// <summary>A block run with extra rights; rights are granted in the stand-in anyway.</summary>
    public partial class PermissionScope : IDisposable
    {
        public PermissionScope(PermissionRequest request) { }
        public void Dispose() { }
    }

    public static partial class SecurityManager
    {
        public static PermissionScope CreatePermissionScope(IIdentifier operationId, params string[] permissions)
            => new PermissionScope(new PermissionRequest(operationId));

        public static bool GetCurrentUserOperationRight(string operationGuid)
            => FPermissions.IsGranted(new CIdentifier(new Guid(operationGuid)));
    }

    public delegate IResult VerifierHandler(string value, out bool access);

    public static partial class VerificationManager
    {
        private static readonly Dictionary<Guid, VerifierHandler> verifiers = new Dictionary<Guid, VerifierHandler>();
        public static bool IsVerificationRegistered(Guid id) { lock (verifiers) return verifiers.ContainsKey(id); }
        public static void RegisterVerifier(Guid id, VerifierHandler verifier) { lock (verifiers) verifiers[id] = verifier; }
        public static IResult Verify(Guid id, string value, out bool access)
        {
            access = true;
            VerifierHandler v;
            lock (verifiers) verifiers.TryGetValue(id, out v);
            return v != null ? v(value, out access) : new CResult("VerificationManager.Verify");
        }
    }

    /// <summary>Static list filters per document type, kept in memory.</summary>
    public static partial class UserFilterService
    {
        private static readonly Dictionary<Guid, Dictionary<Guid, IListedDetailedElementFeatureFilterSet>> StaticFilters = new Dictionary<Guid, Dictionary<Guid, IListedDetailedElementFeatureFilterSet>>();

        public static IResult SetStaticFilters(Dictionary<Guid, IListedDetailedElementFeatureFilterSet> filters, Guid documentTypeGuid)
        {
            lock (StaticFilters) StaticFilters[documentTypeGuid] = filters;
            return new CResult("UserFilterService.SetStaticFilters");
        }
    }
}
