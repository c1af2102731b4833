// Stand-in for the ERP host: the documents system's hierarchy constants, services and on-demand reading.
using System;
using System.Collections.Generic;
using Symfonia.Common.Defs;

namespace PrilaDex.DocumentsSystem.DocumentsHierarchy
{
    public partial class Dimensions
    {
        protected Dimensions() { }
        public static class InternalState { public static readonly Guid Guid = new Guid("{3B1F6C20-8E0A-4C55-9D1E-5A7B2C9E0101}"); }
        public static class ReferenceNumber { public static readonly Guid Guid = new Guid("{3B1F6C20-8E0A-4C55-9D1E-5A7B2C9E0102}"); }
    }

    /// <summary>Kinds of operations written to a document's history.</summary>
    public partial class OperationTypes
    {
        protected OperationTypes() { }
        public static class ImportDocumentIntoTheSysten { public const int Id = 1; }
        public static class ChangedTransferStatus { public const int Id = 2; }
        public static class MarkTransferAsRejectedByBank { public const int Id = 3; }
        public static class ImportBankTransferData { public const int Id = 4; }
        public static class LinkingOperationWithTransfer { public const int Id = 5; }
        public static class LinkingTransferWithOperation { public const int Id = 6; }
        public static class OverwritingOperationsFromBankStatement { public const int Id = 7; }
        public static class SecondEffortOfOverwritingOperationsFromBankStatement { public const int Id = 8; }
    }
}

namespace PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries
{
    public partial class SubjectRoles
    {
        protected SubjectRoles() { }
        public static class Elements
        {
            public static class Principal { public static readonly Guid Guid = new Guid("{3B1F6C20-8E0A-4C55-9D1E-5A7B2C9E0201}"); }
            public static class Recipient { public static readonly Guid Guid = new Guid("{3B1F6C20-8E0A-4C55-9D1E-5A7B2C9E0202}"); }
        }
    }

    public partial class Statuses
    {
        protected Statuses() { }
        public static class Elements
        {
            public static class IsSending
            {
                public static readonly Guid Guid = new Guid("{3B1F6C20-8E0A-4C55-9D1E-5A7B2C9E0401}");
                public static readonly string Name = "W trakcie wysyłania";
            }

            public static class Sent
            {
                public static readonly Guid Guid = new Guid("{3B1F6C20-8E0A-4C55-9D1E-5A7B2C9E0402}");
                public static readonly string Name = "Wysłany";
            }

            public static class Canceled
            {
                public static readonly Guid Guid = new Guid("{3B1F6C20-8E0A-4C55-9D1E-5A7B2C9E0403}");
                public static readonly string Name = "Anulowany";
            }
        }
    }

    public static partial class AttachmentContentTypes
    {
        public static class Elements
        {
            public static class OriginalDocument { public static readonly Guid Guid = new Guid("{3B1F6C20-8E0A-4C55-9D1E-5A7B2C9E0301}"); }
        }
    }
}

namespace PrilaDex.Documents
{
    /// <summary>The hierarchy constants above, for code that imports PrilaDex.Documents (nested types are inherited).</summary>
    public static partial class DocumentsHierarchy
    {
        public class Dimensions : global::PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions { }
        public class OperationTypes : global::PrilaDex.DocumentsSystem.DocumentsHierarchy.OperationTypes { }

        public static class Dictionaries
        {
            public class SubjectRoles : global::PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles { }

            public class Statuses : global::PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses { }
        }
    }
}

namespace PrilaDex.DocumentsSystem
{
    public static partial class PermissionData
    {
        public const string RDF_Permission_DocumentsDelete = "RDF_Permission_DocumentsDelete";
    }

    public static partial class ParametersFuncionality
    {
        public const string EP_BankTransferAcceptance = "EP_BankTransferAcceptance";
        public const string EP_BankTransferLogToCloud = "EP_BankTransferLogToCloud";
    }
}

namespace PrilaDex.DocumentsSystem.Services
{
    public static partial class ContractorService
    {
        /// <summary>Contractors that refuse split payment; a test or the host adds them.</summary>
        public static readonly HashSet<Guid> NotAble2SplitPayment = new HashSet<Guid>();

        public static IResult AreTheyAllAble2SplitPayment(IEnumerable<IIdentifier> contractorsIds, out bool areTheyAllAble)
        {
            areTheyAllAble = true;
            foreach (var id in contractorsIds) if (id != null && NotAble2SplitPayment.Contains(id.GuidId)) areTheyAllAble = false;
            return new CResult("ContractorService.AreTheyAllAble2SplitPayment");
        }
    }

    /// <summary>Save-permission hooks the module registers, kept in memory.</summary>
    public static partial class DocumentsSystemManager
    {
        private static readonly Dictionary<string, List<string>> SaveDocumentPermissionOverrides = new Dictionary<string, List<string>>();
        private static readonly List<Func<Guid, string>> SaveDocumentPermissionCheckByDocumentTypeHandlers = new List<Func<Guid, string>>();

        public static void RegisterSaveDocumentPermissionOverride(string permission, List<string> overridingPermissions)
        {
            SaveDocumentPermissionOverrides[permission] = overridingPermissions;
        }

        public static void RegisterSaveDocumentPermissionCheckByDocumentTypeHandlers(Func<Guid, string> handler)
        {
            SaveDocumentPermissionCheckByDocumentTypeHandlers.Add(handler);
        }
    }
}

namespace PrilaDex.OnDemand
{
    public partial interface IReadableOnDemand
    {
        bool IsOnDemand { get; set; }
    }

    /// <summary>A read cache scope of the repository; the stand-in reads straight from memory.</summary>
    public partial class ReadOnDemandCache : IDisposable
    {
        public void Dispose() { }
    }
}

namespace PrilaDex.DocumentsRepository.Definitions.DocumentsHierarchy
{
    public partial interface ICopyFrom
    {
        void CopyFrom(object source);
    }
}

// Namespaces the project imports that hold nothing it uses.
namespace PrilaDex.DocumentsRepository { internal static class NsMarker__ { } }
namespace PrilaDex.DocumentsRepository.BO { internal static class NsMarker__ { } }
namespace PrilaDex.DocumentsRepository.Services { internal static class NsMarker__ { } }
namespace PrilaDex.DocumentsSystem.Definitions { internal static class NsMarker__ { } }
namespace PrilaDex.DocumentsSystem.Services.DictDocumentMetadataService { internal static class NsMarker__ { } }
namespace PrilaDex.DocumentsSystem.Services.DocDocumentMetadataService { internal static class NsMarker__ { } }
namespace PrilaDex.Documents.Definitions { internal static class NsMarker__ { } }
namespace PrilaDex.Common.Documents { internal static class NsMarker__ { } }
namespace PrilaDex.Common.Interfaces { internal static class NsMarker__ { } }
namespace PrilaDex.Common.Interfaces.DocumentsSystem { internal static class NsMarker__ { } }
