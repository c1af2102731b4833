// Stand-in for the ERP host: operation results (CResult / IResult) of the Symfonia common framework.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Symfonia.Common.Defs
{
    public enum EResultStatus { Ok, Attention, Error }

    public interface IResult
    {
        string FinishedOperationDescription { get; set; }
        bool Success { get; }
        bool Error { get; }
        EResultStatus State { get; }
        Exception[] Exceptions { get; }
        Exception[] Warnings { get; }
        Exception[] UsersInfos { get; }
        List<IResult> Subresults { get; }
        IResult Add(Exception ex);
        IResult Check(IResult subResult);
        IResult CheckAndVerify(IResult subResult);
        Exception[] GetErrors(bool withSubresults = true, params Type[] types);
        Exception[] GetWarnings(bool withSubresults = true);
        string[] GetUsersInfos(bool withSubresults = true);
        string[] GetUsersInfos(string separator);
        string ToStringShort();
    }

    /// <summary>Thrown by Verify / CheckAndVerify when a result holds an error; the error stays in the result.</summary>
    [Serializable]
    public class SCTResultException : SCTException
    {
        public IResult Result { get; }
        public SCTResultException(IResult result) : base(result.ToStringShort()) { Result = result; }
    }

    /// <summary>Something a result is made of (a result itself is one).</summary>
    [Serializable]
    public abstract class SCTMessage { }

    /// <summary>The sub-results of a result; also seen as a list of messages.</summary>
    [Serializable]
    public class SubresultList : List<IResult>, IList<SCTMessage>
    {
        SCTMessage IList<SCTMessage>.this[int index] { get => this[index] as SCTMessage; set => this[index] = (IResult)value; }
        bool ICollection<SCTMessage>.IsReadOnly => false;
        int IList<SCTMessage>.IndexOf(SCTMessage item) => IndexOf(item as IResult);
        void IList<SCTMessage>.Insert(int index, SCTMessage item) => Insert(index, (IResult)item);
        void ICollection<SCTMessage>.Add(SCTMessage item) => Add((IResult)item);
        bool ICollection<SCTMessage>.Contains(SCTMessage item) => Contains(item as IResult);
        void ICollection<SCTMessage>.CopyTo(SCTMessage[] array, int index) { foreach (var r in this) array[index++] = r as SCTMessage; }
        bool ICollection<SCTMessage>.Remove(SCTMessage item) => Remove(item as IResult);
        IEnumerator<SCTMessage> IEnumerable<SCTMessage>.GetEnumerator() => Enumerable.Select<IResult, SCTMessage>(this, r => r as SCTMessage).GetEnumerator();
    }

    [Serializable]
    public class CResult : SCTMessage, IResult
    {
        private readonly List<Exception> exceptions = new List<Exception>();
        private readonly List<Exception> warnings = new List<Exception>();
        private readonly List<Exception> usersInfos = new List<Exception>();

        public CResult() : this(string.Empty) { }
        public CResult(string finishedOperationDescription) { FinishedOperationDescription = finishedOperationDescription ?? string.Empty; }
        public CResult(IResult subResult) : this(subResult?.FinishedOperationDescription) { if (subResult != null) Subresults.Add(subResult); }
        public CResult(string finishedOperationDescription, Exception ex) : this(finishedOperationDescription) { Add(ex); }
        public CResult(string finishedOperationDescription, IEnumerable<Exception> exs) : this(finishedOperationDescription) { foreach (var ex in exs ?? new Exception[0]) Add(ex); }

        public static CResult New(string finishedOperationDescription) => new CResult(finishedOperationDescription);

        public static void Verify(IResult result)
        {
            if (result != null && result.Error) throw new SCTResultException(result);
        }

        public string FinishedOperationDescription { get; set; }
        public SubresultList Subresults { get; } = new SubresultList();
        List<IResult> IResult.Subresults => Subresults;
        /// <summary>Named values a result carries besides its messages.</summary>
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        public Exception[] Exceptions => exceptions.ToArray();
        public SCTWarning[] Warnings => warnings.OfType<SCTWarning>().ToArray();
        Exception[] IResult.Warnings => warnings.ToArray();
        public Exception[] UsersInfos => usersInfos.ToArray();

        public bool Error => HasError;
        public bool HasError => exceptions.Count > 0 || Enumerable.Any<IResult>(Subresults, s => s.Error);
        public bool Success => !HasError;
        public EResultStatus State => HasError ? EResultStatus.Error
            : (GetWarnings().Length > 0 || GetUsersInfos().Length > 0 ? EResultStatus.Attention : EResultStatus.Ok);

        public static implicit operator bool(CResult result) => result != null && result.Success;

        public IResult Add(Exception ex)
        {
            if (ex == null) return this;
            if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            if (ex is SCTResultException re && IsKnown(re.Result)) return this;
            if (ex is SCTResultException re2) { Check(re2.Result); return this; }
            if (ex is SCTUserInfo) usersInfos.Add(ex);
            else if (ex is SCTWarning) warnings.Add(ex);
            else exceptions.Add(ex);
            return this;
        }

        /// <summary>Another result joins this one as a sub-result.</summary>
        public IResult Add(IResult subResult) => Check(subResult);

        public IResult AddAndVerify(Exception ex) { Add(ex); Verify(this); return this; }
        public IResult AddAndVerify(IResult subResult) => CheckAndVerify(subResult);
        public IResult Add(string name, object value) { Values[name] = value; return this; }
        public CResult Append(IResult subResult) => Check(subResult);
        public IResult AddInfo(string info) { usersInfos.Add(new SCTUserInfo(info)); return this; }

        private bool IsKnown(IResult r)
        {
            if (ReferenceEquals(r, this)) return true;
            return Enumerable.Any<IResult>(Subresults, s => ReferenceEquals(s, r) || (s is CResult c && c.IsKnown(r)));
        }

        /// <summary>Joins the sub-result and returns it (as a CResult, so callers can test it as a bool).</summary>
        public CResult Check(IResult subResult)
        {
            if (subResult != null && !ReferenceEquals(subResult, this) && !Subresults.Contains(subResult)) Subresults.Add(subResult);
            return AsCResult(subResult);
        }

        public CResult CheckAndVerify(IResult subResult)
        {
            Check(subResult);
            Verify(subResult);
            return AsCResult(subResult);
        }

        public CResult CheckAndVerify(IResult subResult, out IResult checkedResult) { checkedResult = subResult; return CheckAndVerify(subResult); }

        IResult IResult.Check(IResult subResult) => Check(subResult);
        IResult IResult.CheckAndVerify(IResult subResult) => CheckAndVerify(subResult);

        private static CResult AsCResult(IResult r) => r == null ? new CResult() : r as CResult ?? new CResult(r);

        public bool RemoveError(Exception ex) => exceptions.Remove(ex) || Subresults.OfType<CResult>().Any(s => s.RemoveError(ex));
        public void RemoveError(IEnumerable<Exception> exs) { foreach (var ex in exs?.ToArray() ?? new Exception[0]) RemoveError(ex); }
        public bool RemoveWarning(Exception ex) => warnings.Remove(ex) || Subresults.OfType<CResult>().Any(s => s.RemoveWarning(ex));
        public void RemoveWarning(IEnumerable<Exception> exs) { foreach (var ex in exs?.ToArray() ?? new Exception[0]) RemoveWarning(ex); }

        public Exception[] GetErrors(bool withSubresults = true, params Type[] types)
        {
            var all = new List<Exception>(exceptions);
            if (withSubresults) foreach (var s in Subresults) all.AddRange(s.GetErrors(true));
            if (types != null && types.Length > 0) all = all.Where(e => types.Any(t => t.IsInstanceOfType(e))).ToList();
            return all.ToArray();
        }

        public T[] GetErrors<T>(bool withSubresults = true) where T : Exception => GetErrors(withSubresults).OfType<T>().ToArray();

        public Exception[] GetWarnings(bool withSubresults = true)
        {
            var all = new List<Exception>(warnings);
            if (withSubresults) foreach (var s in Subresults) all.AddRange(s.GetWarnings(true));
            return all.ToArray();
        }

        public Exception[] GetWarnings(bool withSubresults, params Type[] types)
            => GetWarnings(withSubresults).Where(e => types == null || types.Length == 0 || types.Any(t => t.IsInstanceOfType(e))).ToArray();

        /// <summary>The users' infos' messages.</summary>
        public string[] GetUsersInfos(bool withSubresults = true)
        {
            var all = new List<string>(usersInfos.Select(e => e.Message));
            if (withSubresults) foreach (var s in Subresults) all.AddRange(s.GetUsersInfos(true));
            return all.ToArray();
        }

        /// <summary>The users' infos as lines (messages split on the separator).</summary>
        public string[] GetUsersInfos(string separator)
            => GetUsersInfos(true).SelectMany(m => m.Split(new[] { separator ?? Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)).ToArray();

        public string ToStringShort()
        {
            var msgs = GetErrors(true).Concat(GetWarnings(true)).Select(e => e.Message).Concat(GetUsersInfos(true)).Distinct();
            return string.Join(Environment.NewLine, msgs);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(FinishedOperationDescription).Append(": ").AppendLine(State.ToString());
            foreach (var e in GetErrors(true)) sb.Append("  błąd: ").AppendLine(e.Message);
            foreach (var e in GetWarnings(true)) sb.Append("  ostrzeżenie: ").AppendLine(e.Message);
            foreach (var m in GetUsersInfos(true)) sb.Append("  informacja: ").AppendLine(m);
            return sb.ToString().TrimEnd();
        }
    }

    public delegate IResult ResultEventHandler<T>(object sender, T args);
}
