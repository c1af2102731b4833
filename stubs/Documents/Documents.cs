// Stand-in for the ERP host: the repository's documents (attributes, links, attachments, subjects), providers and types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PrilaDex.DocumentsRepository.Definitions.DocumentsHierarchy;
using PrilaDex.OnDemand;
using Symfonia.Common.Defs;

namespace PrilaDex.Documents
{
    public partial interface IDocument : IIdentifiable
    {
        new IIdentifier Id { get; set; }
        IIdentifier TypeId { get; set; }
        string Number { get; set; }
        List<ILinkedDocument> LinkedDocuments { get; }
    }

    public partial class Document : IDocument, ICopyFrom
    {
        private readonly Dictionary<Tuple<Guid, Guid>, object> attributes = new Dictionary<Tuple<Guid, Guid>, object>();

        public IIdentifier Id { get; set; } = new CIdentifier();
        public IIdentifier TypeId { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public DateTime? IssueDate { get; set; }
        public string IssuedBy { get; set; }
        public IIdentifier IssuedById { get; set; }
        public List<ILinkedDocument> LinkedDocuments { get; } = new List<ILinkedDocument>();
        public List<Attachment> Attachments { get; } = new List<Attachment>();
        public List<IDocumentSubject> Subjects { get; } = new List<IDocumentSubject>();
        /// <summary>A document of the in-memory repository is always read whole.</summary>
        public bool IsCompleted => true;

        public IDocumentsType DocumentsType
        {
            get
            {
                IDocumentsType type = null;
                if (!CIdentifier.IsNullOrEmpty(TypeId)) Services.FDocumentsTypes.GetDocumentsType(TypeId, out type);
                return type;
            }
        }

        public void Complete() { }

        public object GetClassifiableDocumentAttributeValue(Guid dimensionGuid, Guid clasificationGuid)
        {
            object value;
            if (attributes.TryGetValue(Tuple.Create(dimensionGuid, clasificationGuid), out value)) return value;
            return attributes.FirstOrDefault(a => a.Key.Item1 == dimensionGuid).Value;
        }

        public void SetClassifiableDocumentAttributeValue(Guid dimensionGuid, Guid clasificationGuid, object value)
        {
            attributes[Tuple.Create(dimensionGuid, clasificationGuid)] = value;
        }

        /// <summary>Sets a feature by dimension alone (every classification holding it).</summary>
        internal void SetFeature(Guid dimensionGuid, object value)
        {
            var keys = attributes.Keys.Where(k => k.Item1 == dimensionGuid).ToList();
            if (keys.Count == 0) keys.Add(Tuple.Create(dimensionGuid, Guid.Empty));
            foreach (var k in keys) attributes[k] = value;
        }

        public void AddLinkedDocument(ILinkedDocument link) { LinkedDocuments.Add(link); }
        public void AddLinkedDocuments(IEnumerable<ILinkedDocument> links) { LinkedDocuments.AddRange(links.ToList()); }
        public void RemoveLinkedDocument(ILinkedDocument link) { LinkedDocuments.Remove(link); }
        public void AddAttachment(Attachment attachment) { Attachments.Add(attachment); }
        public void AddAttachments(IEnumerable<Attachment> attachments) { Attachments.AddRange(attachments.ToList()); }
        public void RemoveAttachment(Attachment attachment) { Attachments.Remove(attachment); }
        public void AddSubject(IDocumentSubject subject) { Subjects.Add(subject); }
        public void AddSubjects(IEnumerable<IDocumentSubject> subjects) { Subjects.AddRange(subjects.ToList()); }
        public void RemoveSubjects(IEnumerable<IDocumentSubject> subjects) { foreach (var s in subjects.ToList()) Subjects.Remove(s); }

        public virtual void CopyFrom(object source)
        {
            var doc = source as Document;
            var idoc = source as IDocument;
            if (idoc == null || ReferenceEquals(idoc, this)) return;
            Id = new CIdentifier(idoc.Id);
            TypeId = idoc.TypeId == null ? null : new CIdentifier(idoc.TypeId);
            Number = idoc.Number;
            LinkedDocuments.Clear();
            LinkedDocuments.AddRange(idoc.LinkedDocuments);
            if (doc == null) return;
            Description = doc.Description;
            IssueDate = doc.IssueDate;
            IssuedBy = doc.IssuedBy;
            IssuedById = doc.IssuedById;
            attributes.Clear();
            foreach (var a in doc.attributes) attributes[a.Key] = a.Value;
            Attachments.Clear();
            Attachments.AddRange(doc.Attachments);
            Subjects.Clear();
            Subjects.AddRange(doc.Subjects);
        }

        /// <summary>Documents are equal when they hold the same data (links and attachments aside).</summary>
        public override bool Equals(object obj)
        {
            var other = obj as Document;
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(Id, other.Id) && Equals(TypeId, other.TypeId) && Number == other.Number && Description == other.Description
                && IssueDate == other.IssueDate && SameAttributes(attributes, other.attributes) && SameAttributes(other.attributes, attributes)
                && Subjects.Count == other.Subjects.Count && Subjects.Zip(other.Subjects, (a, b) => Equals(a.Id, b.Id) && a.Kind == b.Kind).All(x => x);
        }

        private static bool SameAttributes(Dictionary<Tuple<Guid, Guid>, object> a, Dictionary<Tuple<Guid, Guid>, object> b)
        {
            foreach (var kv in a)
            {
                object v;
                b.TryGetValue(kv.Key, out v);
                if (!Equals(kv.Value, v)) return false;
            }
            return true;
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Number) ? string.Format("dokument {0}", Id) : Number;
        }
    }

    public partial class DocumentOnDemand : Document, IReadableOnDemand
    {
        public DocumentOnDemand() { }
        public DocumentOnDemand(IDocument document) { CopyFrom(document); }
        public bool IsOnDemand { get; set; }
    }

    /// <summary>A document as the repository keeps it (a copy of what was saved).</summary>
    public partial class DBDocument : DocumentOnDemand
    {
        public DBDocument() { }
        public DBDocument(IDocument document) : base(document) { }
    }

    public partial interface IDocumentProvider
    {
        IDocument CreateDocument();
        IDocument CreateDocument(IDocument document);
    }

    public partial class DocumentProvider : IDocumentProvider
    {
        public bool CanCreateDocument { get; set; }
        public bool WithChildren { get; set; }
        public virtual IDocument CreateDocument() { return new DocumentOnDemand(); }
        public virtual IDocument CreateDocument(IDocument document) { return new DocumentOnDemand(document); }
        public virtual IDocument CreateDocument(XmlReader documentData) { throw new NotSupportedException(); }
    }

    /// <summary>The provider a documents type is registered with when its documents are of class T (T has an (IDocument) constructor).</summary>
    public partial class DocumentProvider<T> : DocumentProvider where T : IDocument, new()
    {
        public override IDocument CreateDocument() { return new T(); }
        public override IDocument CreateDocument(IDocument document) { return (IDocument)Activator.CreateInstance(typeof(T), document); }
    }

    public partial interface IDocumentsType
    {
        IIdentifier Id { get; }
        bool IsActive { get; set; }
        IDocumentProvider DocumentProvider { get; }
    }

    public partial class DocumentsType : IDocumentsType
    {
        public DocumentsType(Guid guid, string name, IDocumentProvider provider) { Id = new CIdentifier(guid); Name = name; DocumentProvider = provider; IsActive = true; }
        public IIdentifier Id { get; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public IDocumentProvider DocumentProvider { get; set; }
        public override string ToString() { return Name; }
    }

    public partial interface ILinkedDocument
    {
        IIdentifier Id { get; }
        DocumentLinkType LinkType { get; }
        IDocument Document { get; }
    }

    public partial class DocumentLinkType
    {
        public DocumentLinkType(IIdentifier id) { Id = id; }
        public IIdentifier Id { get; }
    }

    public partial class LinkedDocument : ILinkedDocument
    {
        public LinkedDocument(IIdentifier documentId, IIdentifier linkTypeId) : this(documentId, new DocumentLinkType(linkTypeId)) { }
        public LinkedDocument(IDocument document, DocumentLinkType linkType) : this(document.Id, linkType) { }
        public LinkedDocument(IIdentifier documentId, DocumentLinkType linkType) { Id = documentId; LinkType = linkType; }
        public IIdentifier Id { get; }
        public DocumentLinkType LinkType { get; }

        public IDocument Document
        {
            get
            {
                IDocument document;
                Services.FDocuments.GetDocument(Id, out document);
                return document;
            }
        }
    }

    public enum AttachmentType { Default, Data, File, Generated, TechnologicalPlusTransactional }

    public partial class AttachmentContentType
    {
        public AttachmentContentType(IIdentifier id) { Id = id; }
        public IIdentifier Id { get; }
        public static AttachmentContentType XmlDocument => new AttachmentContentType(new CIdentifier(PredefinedResources.Dictionaries.AttachmentContentTypes.Elements.XmlDocument.Guid));
    }

    public partial class Attachment
    {
        public Attachment(AttachmentType type, string name, AttachmentContentType contentType, Stream data, string description)
        {
            Type = type; Name = name; ContentType = contentType; Description = description;
            using (var ms = new MemoryStream()) { data.CopyTo(ms); Data = ms.ToArray(); }
        }
        public AttachmentType Type { get; }
        public string Name { get; }
        public AttachmentContentType ContentType { get; }
        public byte[] Data { get; }
        public string Description { get; }
    }

    public enum SubjectKind { None, Common, Contractor, Company, Employee, UnidentifiedOffice }

    public partial class DocumentSubjectRole
    {
        public DocumentSubjectRole(IIdentifier id) { Id = id; }
        public IIdentifier Id { get; }
    }

    public partial interface IDocumentSubject
    {
        IIdentifier Id { get; }
        SubjectKind Kind { get; }
        DocumentSubjectRole Role { get; }
    }

    public abstract partial class DocumentSubject : IDocumentSubject
    {
        protected DocumentSubject(IIdentifier id, IIdentifier roleId, SubjectKind kind) { Id = id; Role = new DocumentSubjectRole(roleId); Kind = kind; }
        public IIdentifier Id { get; }
        public SubjectKind Kind { get; }
        public DocumentSubjectRole Role { get; }
    }

    public partial class DocumentSubjectContractor : DocumentSubject
    {
        public DocumentSubjectContractor(IIdentifier id, IIdentifier roleId) : base(id, roleId, SubjectKind.Contractor) { }
    }

    public partial class DocumentSubjectCompany : DocumentSubject
    {
        public DocumentSubjectCompany(IIdentifier id, IIdentifier roleId) : base(id, roleId, SubjectKind.Company) { }
    }

    public partial class DocumentSubjectEmployee : DocumentSubject
    {
        public DocumentSubjectEmployee(IIdentifier id, IIdentifier roleId) : base(id, roleId, SubjectKind.Employee) { }
    }

    public partial class UnidentifiedDocumentSubject : DocumentSubject
    {
        public UnidentifiedDocumentSubject(IIdentifier id, IIdentifier roleId) : base(id, roleId, SubjectKind.UnidentifiedOffice) { }
    }

    public partial class DocumentSubjectUnidentifiedOffice : UnidentifiedDocumentSubject
    {
        public DocumentSubjectUnidentifiedOffice(IIdentifier id, IIdentifier roleId) : base(id, roleId) { }
    }

    public static partial class PredefinedResources
    {
        public static class Dictionaries
        {
            public static class Actions { public static readonly Guid Guid = new Guid("{6E2D6B5B-3C1A-4D61-9A0B-1F0C7A3E5A01}"); public static readonly string Name = "Akcje"; }
            public static class LinkTypes { public static readonly Guid Guid = new Guid("{6E2D6B5B-3C1A-4D61-9A0B-1F0C7A3E5A02}"); public static readonly string Name = "Typy powiązań"; }
            public static class States { public static readonly Guid Guid = new Guid("{6E2D6B5B-3C1A-4D61-9A0B-1F0C7A3E5A03}"); public static readonly string Name = "Stany"; }
            public static class AttachmentContentTypes
            {
                public static class Elements
                {
                    public static class DocumentVisualisation { public static readonly Guid Guid = new Guid("{6E2D6B5B-3C1A-4D61-9A0B-1F0C7A3E5A04}"); }
                    public static class XmlDocument { public static readonly Guid Guid = new Guid("{6E2D6B5B-3C1A-4D61-9A0B-1F0C7A3E5A05}"); }
                }
            }
        }
    }

    public enum DisplayDocumentFeatureKind { Default }

    public static partial class DocumentsTypeHelper
    {
        public static Guid GetFeatureIdentifier(DisplayDocumentFeatureKind kind, string featureName, Guid? clasificationGuid)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(kind + "|" + featureName + "|" + clasificationGuid)));
        }
    }
}
