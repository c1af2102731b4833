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
        Exception[] GetUsersInfos(bool withSubresults = true);
        string ToStringShort();
    }

    /// <summary>Thrown by Verify / CheckAndVerify when a result holds an error; the error stays in the result.</summary>
    [Serializable]
    public class SCTResultException : SCTException
    {
        public IResult Result { get; }
        public SCTResultException(IResult result) : base(result.ToStringShort()) { Result = result; }
    }

    [Serializable]
    public class CResult : IResult
    {
        private readonly List<Exception> exceptions = new List<Exception>();
        private readonly List<Exception> warnings = new List<Exception>();
        private readonly List<Exception> usersInfos = new List<Exception>();

        public CResult() : this(string.Empty) { }
        public CResult(string finishedOperationDescription) { FinishedOperationDescription = finishedOperationDescription ?? string.Empty; }
        public CResult(IResult subResult) : this(subResult?.FinishedOperationDescription) { if (subResult != null) Check(subResult); }
        public CResult(string finishedOperationDescription, Exception ex) : this(finishedOperationDescription) { Add(ex); }

        public static CResult New(string finishedOperationDescription) => new CResult(finishedOperationDescription);
        public static CResult Error(string finishedOperationDescription, Exception ex) => new CResult(finishedOperationDescription, ex);

        public static void Verify(IResult result)
        {
            if (result != null && result.Error) throw new SCTResultException(result);
        }

        public string FinishedOperationDescription { get; set; }
        public List<IResult> Subresults { get; } = new List<IResult>();
        public Exception[] Exceptions => exceptions.ToArray();
        public Exception[] Warnings => warnings.ToArray();
        public Exception[] UsersInfos => usersInfos.ToArray();

        bool IResult.Error => HasError;
        public bool HasError => exceptions.Count > 0 || Subresults.Any(s => s.Error);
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

        public IResult AddAndVerify(Exception ex) { Add(ex); Verify(this); return this; }
        public IResult AddInfo(string info) { usersInfos.Add(new SCTUserInfo(info)); return this; }
        public IResult AddWarning(string warning) { warnings.Add(new SCTWarning(warning)); return this; }

        private bool IsKnown(IResult r)
        {
            if (ReferenceEquals(r, this)) return true;
            return Subresults.Any(s => ReferenceEquals(s, r) || (s is CResult c && c.IsKnown(r)));
        }

        public IResult Check(IResult subResult)
        {
            if (subResult != null && !ReferenceEquals(subResult, this) && !Subresults.Contains(subResult)) Subresults.Add(subResult);
            return subResult ?? new CResult();
        }

        public IResult CheckAndVerify(IResult subResult)
        {
            Check(subResult);
            Verify(subResult);
            return subResult ?? new CResult();
        }

        public bool RemoveError(Exception ex) => exceptions.Remove(ex) || Subresults.OfType<CResult>().Any(s => s.RemoveError(ex));
        public bool RemoveWarning(Exception ex) => warnings.Remove(ex) || Subresults.OfType<CResult>().Any(s => s.RemoveWarning(ex));

        public Exception[] GetErrors(bool withSubresults = true, params Type[] types)
        {
            var all = new List<Exception>(exceptions);
            if (withSubresults) foreach (var s in Subresults) all.AddRange(s.GetErrors(true));
            if (types != null && types.Length > 0) all = all.Where(e => types.Any(t => t.IsInstanceOfType(e))).ToList();
            return all.ToArray();
        }

        public T[] GetErrors<T>() where T : Exception => GetErrors(true).OfType<T>().ToArray();

        public Exception[] GetWarnings(bool withSubresults = true)
        {
            var all = new List<Exception>(warnings);
            if (withSubresults) foreach (var s in Subresults) all.AddRange(s.GetWarnings(true));
            return all.ToArray();
        }

        public Exception[] GetUsersInfos(bool withSubresults = true)
        {
            var all = new List<Exception>(usersInfos);
            if (withSubresults) foreach (var s in Subresults) all.AddRange(s.GetUsersInfos(true));
            return all.ToArray();
        }

        public string ToStringShort()
        {
            var msgs = GetErrors(true).Concat(GetWarnings(true)).Concat(GetUsersInfos(true)).Select(e => e.Message).Distinct();
            return string.Join(Environment.NewLine, msgs);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(FinishedOperationDescription).Append(": ").AppendLine(State.ToString());
            foreach (var e in GetErrors(true)) sb.Append("  błąd: ").AppendLine(e.Message);
            foreach (var e in GetWarnings(true)) sb.Append("  ostrzeżenie: ").AppendLine(e.Message);
            foreach (var e in GetUsersInfos(true)) sb.Append("  informacja: ").AppendLine(e.Message);
            return sb.ToString().TrimEnd();
        }
    }

    public delegate void ResultEventHandler<T>(object sender, T args);
}
