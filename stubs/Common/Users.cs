// Stand-in for the ERP host: users, sign-in, operations and permissions (granted unless a test denies one).
using System;
using System.Collections.Generic;
using System.Data;
using Symfonia.Common.Defs;

namespace Symfonia.Common.Users
{
    public interface IOperation
    {
        IIdentifier Id { get; }
        string Name { get; }
    }

    public partial class COperation : IOperation
    {
        public COperation(IIdentifier id, string name) { Id = id; Name = name; }
        public IIdentifier Id { get; }
        public string Name { get; }
    }

    /// <summary>Operations (rights) by Guid; each gets an int id on first use.</summary>
    public static partial class FEKOperations
    {
        private static readonly Dictionary<Guid, IOperation> operations = new Dictionary<Guid, IOperation>();

        internal static IOperation Get(Guid guid, string name = null)
        {
            lock (operations)
            {
                if (!operations.TryGetValue(guid, out var op))
                    operations[guid] = op = new COperation(new CIdentifier(operations.Count + 1, guid), name ?? guid.ToString());
                return op;
            }
        }

        public static IResult GetOperation(IIdentifier operationId, out IOperation operation)
        {
            operation = null;
            if (operationId == null) return new CResult("FEKOperations.GetOperation");
            if (operationId.GuidId != Guid.Empty) operation = Get(operationId.GuidId);
            else lock (operations) foreach (var op in operations.Values) if (op.Id.IntId == operationId.IntId) operation = op;
            return new CResult("FEKOperations.GetOperation");
        }
    }

    public partial class PermissionsChangedEventArgs : EventArgs
    {
        /// <summary>Per user id: the rows of the user's effective permissions (DSEffPermissions.EffPerm) that changed.</summary>
        public Dictionary<int, DataTable> UsersChangedPermissionsDictionary { get; } = new Dictionary<int, DataTable>();
    }

    /// <summary>Permissions: every right is granted, but the ones a test denies.</summary>
    public static partial class FPermissions
    {
        private static readonly HashSet<Guid> denied = new HashSet<Guid>();

        public static event ResultEventHandler<PermissionsChangedEventArgs> PermissionsChanged;

        public static void Deny(Guid operationGuid) { lock (denied) denied.Add(operationGuid); PermissionsChanged?.Invoke(null, new PermissionsChangedEventArgs()); }
        public static void Allow(Guid operationGuid) { lock (denied) denied.Remove(operationGuid); PermissionsChanged?.Invoke(null, new PermissionsChangedEventArgs()); }

        internal static bool IsGranted(IIdentifier operationId)
        {
            if (operationId == null) return true;
            var guid = operationId.GuidId;
            if (guid == Guid.Empty && FEKOperations.GetOperation(operationId, out var op).Success && op != null) guid = op.Id.GuidId;
            lock (denied) return !denied.Contains(guid);
        }

        public static IResult GetUsersWithAccess(IIdentifier operationId, bool withGroups, out List<IIdentifier> users)
        {
            users = new List<IIdentifier>();
            if (IsGranted(operationId) && FLoginService.CurrentUserId != null) users.Add(FLoginService.CurrentUserId);
            return new CResult("FPermissions.GetUsersWithAccess");
        }

        public static IResult GrantAccess(List<IIdentifier> users, IIdentifier[] elements, IIdentifier[] operations, bool withPropagation)
        {
            foreach (var op in operations ?? new IIdentifier[0]) if (op.GuidId != Guid.Empty) lock (denied) denied.Remove(op.GuidId);
            return new CResult("FPermissions.GrantAccess");
        }

        public static IResult VerifyAccessToElements(IIdentifier userId, List<IIdentifier> elements, List<IIdentifier> operations, out bool access)
        {
            access = true;
            foreach (var op in operations ?? new List<IIdentifier>()) access &= IsGranted(op);
            return new CResult("FPermissions.VerifyAccessToElements");
        }
    }

    public static partial class FOPermissions
    {
        public static IResult VerifyAccess(IIdentifier userId, out bool granted, IIdentifier operationId)
        {
            granted = FPermissions.IsGranted(operationId);
            return new CResult("FOPermissions.VerifyAccess");
        }
    }

    /// <summary>The signed-in user of the one session.</summary>
    public static partial class FLoginService
    {
        private static readonly object logonLock = new object();
        public static IIdentifier CurrentUserId { get; private set; }

        public static event ResultEventHandler<EventArgs> UserLoggedOn;
        public static event ResultEventHandler<EventArgs> UserLoggedOff;

        public static IResult LogOn(int userId)
        {
            var result = new CResult("FLoginService.LogOn");
            CurrentUserId = new CIdentifier(userId);
            if (UserLoggedOn != null) foreach (ResultEventHandler<EventArgs> h in UserLoggedOn.GetInvocationList()) result.Check(h(null, EventArgs.Empty));
            return result;
        }

        public static bool IsAnyUserLoggedIn() => CurrentUserId != null;

        public static IResult GetCurrentUserId(out IIdentifier userId)
        {
            userId = CurrentUserId;
            var result = new CResult("FLoginService.GetCurrentUserId");
            if (userId == null) result.Add(new SCTException("Żaden użytkownik nie jest zalogowany"));
            return result;
        }

        public static IResult GetCurrentUserIdWithoutLogon(out IIdentifier userId)
        {
            userId = CurrentUserId;
            return new CResult("FLoginService.GetCurrentUserIdWithoutLogon");
        }

        public static IDisposable AcquireLogonLockIf(bool condition) => new MonitorLock(condition ? logonLock : null);
    }

    internal sealed class MonitorLock : IDisposable
    {
        private readonly object sync;
        public MonitorLock(object sync) { this.sync = sync; if (sync != null) System.Threading.Monitor.Enter(sync); }
        public void Dispose() { if (sync != null) System.Threading.Monitor.Exit(sync); }
    }

    public partial class DSEffPermissions : DataSet
    {
        public DSEffPermissions() { Tables.Add(new EffPermDataTable()); }

        public partial class EffPermDataTable : DataTable
        {
            public EffPermDataTable() : base("EffPerm")
            {
                UserIdColumn = Columns.Add("UserId", typeof(int));
                OperIdColumn = Columns.Add("OperId", typeof(int));
                RoleIdColumn = Columns.Add("RoleId", typeof(int));
                ElementIdColumn = Columns.Add("ElementId", typeof(int));
            }
            public DataColumn UserIdColumn { get; }
            public DataColumn OperIdColumn { get; }
            public DataColumn RoleIdColumn { get; }
            public DataColumn ElementIdColumn { get; }
        }
    }
}
