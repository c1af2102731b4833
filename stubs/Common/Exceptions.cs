// Stand-in for the ERP host: the framework's exception types, identifiers and small utilities.
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Symfonia.Common.Defs
{
    [Serializable]
    public class SCTException : Exception
    {
        public SCTException() { }
        public SCTException(string message) : base(message) { }
        public SCTException(string message, Exception innerException) : base(message, innerException) { }
        public SCTException(string format, params object[] args) : base(SCTUtility.FormatString(format, args)) { }
        public SCTException(Exception innerException, string message) : base(message, innerException) { }
        protected SCTException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class SCTWarning : SCTException
    {
        public SCTWarning() { }
        public SCTWarning(string message) : base(message) { }
        public SCTWarning(Exception innerException, string message) : base(innerException, message) { }
        protected SCTWarning(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class SCTUserInfo : SCTWarning
    {
        public SCTUserInfo(string message) : base(message) { }
        protected SCTUserInfo(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public static class SCTUtility
    {
        public static string FormatString(string format, params object[] args)
        {
            if (format == null) return string.Empty;
            if (args == null || args.Length == 0) return format;
            try { return string.Format(format, args); }
            catch (FormatException) { return format + " " + string.Join(", ", args.Select(a => a?.ToString())); }
        }

        public static void Verify(this IResult result) => CResult.Verify(result);
    }

    public class CParamValidator
    {
        public string Name { get; }
        public object Value { get; }
        /// <summary>Values that count as empty besides null (e.g. Guid.Empty, CIdentifier.Empty).</summary>
        public object[] EmptyValues { get; } = new object[0];
        /// <summary>Set when the caller's condition on the value does not hold (e.g. !String.IsNullOrEmpty(accountNo)).</summary>
        public bool ConditionFailed { get; }
        public CParamValidator(string name, object value) { Name = name; Value = value; }
        public CParamValidator(string name, object value, bool isValid) : this(name, value) { ConditionFailed = !isValid; }
        public CParamValidator(string name, object value, params object[] emptyValues) : this(name, value) { EmptyValues = emptyValues ?? new object[0]; }
        /// <summary>Null, one of EmptyValues, or an empty string, Guid or identifier that the caller's condition refused.</summary>
        public bool Empty => Value == null || EmptyValues.Any(e => e != null && Equals(Value, e))
            || (ConditionFailed && (Equals(Value, string.Empty) || Equals(Value, Guid.Empty) || (Value is IIdentifier id && CIdentifier.IsNullOrEmpty(id))));
        public bool Invalid => Empty || ConditionFailed;
    }

    public static class SCTParamsValidator
    {
        /// <summary>A result named after the operation, with an error for each parameter that is empty or fails the caller's condition.</summary>
        public static CResult Validate(string operationDescription, params CParamValidator[] parameters)
        {
            var result = new CResult(operationDescription);
            foreach (var p in parameters ?? new CParamValidator[0])
                if (p.Empty) result.Add(new ArgumentNullException(p.Name, SCTUtility.FormatString("Parametr '{0}' nie może być pusty", p.Name)));
                else if (p.Invalid) result.Add(new ArgumentException(SCTUtility.FormatString("Parametr '{0}' ma nieprawidłową wartość '{1}'", p.Name, p.Value), p.Name));
            return result;
        }
    }

    [Flags]
    public enum EIdentifierKind { None = 0, Id = 1, GuidId = 2 }

    public interface IIdentifier
    {
        Guid GuidId { get; set; }
        int IntId { get; set; }
        EIdentifierKind Kind { get; }
    }

    public interface IIdentifiable
    {
        IIdentifier Id { get; }
    }

    [Serializable]
    public class CIdentifier : IIdentifier, IEquatable<IIdentifier>
    {
        public static readonly CIdentifier Empty = new CIdentifier();

        public CIdentifier() { }
        public CIdentifier(int id) { IntId = id; }
        public CIdentifier(Guid guid) { GuidId = guid; }
        public CIdentifier(int id, Guid guid) { IntId = id; GuidId = guid; }
        public CIdentifier(Guid guid, int id) { IntId = id; GuidId = guid; }
        public CIdentifier(IIdentifier other) { if (other != null) { IntId = other.IntId; GuidId = other.GuidId; } }

        public Guid GuidId { get; set; }
        public int IntId { get; set; }
        public EIdentifierKind Kind => (IntId != 0 ? EIdentifierKind.Id : 0) | (GuidId != Guid.Empty ? EIdentifierKind.GuidId : 0);

        public static bool IsNullOrEmpty(IIdentifier id) => id == null || (id.IntId == 0 && id.GuidId == Guid.Empty);

        public bool Equals(IIdentifier other)
        {
            if (other == null) return false;
            if (GuidId != Guid.Empty && other.GuidId != Guid.Empty) return GuidId == other.GuidId;
            if (IntId != 0 && other.IntId != 0) return IntId == other.IntId;
            return GuidId == other.GuidId && IntId == other.IntId;
        }

        public override bool Equals(object obj) => Equals(obj as IIdentifier);
        public override int GetHashCode() => GuidId != Guid.Empty ? GuidId.GetHashCode() : IntId;
        public override string ToString() => GuidId != Guid.Empty ? GuidId.ToString("B").ToUpperInvariant() : IntId.ToString();
        public static bool operator ==(CIdentifier a, CIdentifier b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        public static bool operator !=(CIdentifier a, CIdentifier b) => !(a == b);
    }
}
