// Stand-in for the ERP host: tracing, printed on the console (verbose lines only with SCT_TRACE set).
using System;

namespace Symfonia.Common.Defs.Tracing
{
    public enum SCTTraceEventType { Critical, Error, Warning, Information, Verbose }

    public static partial class FTrace
    {
        private static readonly bool verbose = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SCT_TRACE"));

        public static void TraceEvent(SCTTraceEventType type, string source, string message)
        {
            if (type == SCTTraceEventType.Verbose && !verbose) return;
            Console.Error.WriteLine("[" + type + "] " + (string.IsNullOrEmpty(source) ? "" : source + ": ") + message);
        }

        public static void TraceError(string message, string source = null) => TraceEvent(SCTTraceEventType.Error, source, message);
        public static void TraceWarning(string message, string source = null) => TraceEvent(SCTTraceEventType.Warning, source, message);
        public static void TraceVerbose(string message, string source = null) => TraceEvent(SCTTraceEventType.Verbose, source, message);
    }
}
