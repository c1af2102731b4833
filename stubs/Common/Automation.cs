// Stand-in for the ERP host: automation (task types, executors, tasks run at once in the calling process, their results kept).
using System;
using System.Collections.Generic;
using System.Linq;
using Symfonia.Common.Defs;

namespace PrilaDex.Automation
{
    public enum ApplicationFuncionality { BankTransfers, FVBank, CMO }

    public interface IType
    {
        Guid ID { get; }
        string Name { get; }
        ApplicationFuncionality? Functionality { get; }
    }

    /// <summary>The untyped side of an executor, as the automation service runs it.</summary>
    public abstract partial class ExecutorBase
    {
        public abstract Guid ID { get; }
        public bool ParalelTaskExecuting { get; set; } = true;
        public string StartInfo => _StartInfo;
        public string EndInfo => _EndInfo;
        protected abstract string _StartInfo { get; }
        protected virtual string _EndInfo => string.Empty;
        internal abstract object Run(object data);
    }

    public abstract partial class Executor<T> : ExecutorBase
    {
        protected abstract T _DoJob(T data);
        internal override object Run(object data) => _DoJob((T)data);
    }
}

namespace PrilaDex.Automation.Service
{
    /// <summary>Keeps registered types and executors; a registered task runs at once.</summary>
    public static partial class AutomationService
    {
        private static readonly Dictionary<Guid, IType> types = new Dictionary<Guid, IType>();
        private static readonly Dictionary<Guid, ExecutorBase> executors = new Dictionary<Guid, ExecutorBase>();
        private static readonly Dictionary<Guid, HashSet<Guid>> typeExecutors = new Dictionary<Guid, HashSet<Guid>>();

        public static IResult RegisterType(IType type)
        {
            lock (types) types[type.ID] = type;
            return new CResult("AutomationService.RegisterType");
        }

        public static IResult RegisterExecutor(ExecutorBase executor)
        {
            lock (types) executors[executor.ID] = executor;
            return new CResult("AutomationService.RegisterExecutor");
        }

        public static IResult AddExeToType(Guid executorId, Guid typeId)
        {
            var result = new CResult("AutomationService.AddExeToType");
            lock (types)
            {
                if (!types.ContainsKey(typeId)) result.Add(new SCTException(SCTUtility.FormatString("Nie zarejestrowano typu zadania {0}", typeId)));
                else if (!executors.ContainsKey(executorId)) result.Add(new SCTException(SCTUtility.FormatString("Nie zarejestrowano wykonawcy {0}", executorId)));
                else
                {
                    if (!typeExecutors.TryGetValue(typeId, out var set)) typeExecutors[typeId] = set = new HashSet<Guid>();
                    set.Add(executorId);
                }
            }
            return result;
        }

        private static readonly List<IResult> taskResults = new List<IResult>();

        /// <summary>What each task run so far ended with, oldest first, as the ERP's task list shows it.</summary>
        public static IList<IResult> TaskResults { get { lock (taskResults) return taskResults.ToList(); } }

        /// <summary>
        /// Registers the task and runs it at once, on its own: its failure (or its end info) is the task's result
        /// in TaskResults, not the registration's.
        /// </summary>
        public static IResult RegisterTask(Guid typeId, Guid executorId, object data)
        {
            ExecutorBase executor;
            lock (types)
            {
                executor = typeExecutors.TryGetValue(typeId, out var set) && set.Contains(executorId) ? executors[executorId] : null;
            }
            var result = new CResult("AutomationService.RegisterTask");
            if (executor == null)
            {
                result.Add(new SCTException(SCTUtility.FormatString("Wykonawca {0} nie jest przypisany do typu zadania {1}", executorId, typeId)));
                return result;
            }
            var task = new CResult(executor.StartInfo);
            try
            {
                // on a worker thread, as the ERP's task service runs tasks (never on the caller's UI thread); the caller waits
                System.Threading.Tasks.Task.Run(() => executor.Run(data)).GetAwaiter().GetResult();
                if (!string.IsNullOrEmpty(executor.EndInfo)) task.AddInfo(executor.EndInfo);
            }
            catch (Exception ex)
            {
                task.Add(ex);
            }
            lock (taskResults) taskResults.Add(task);
            return result;
        }
    }
}
