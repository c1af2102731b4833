// Stand-in for the ERP host: the documents repository in memory (saves, queries, links, events), its history and types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;

namespace PrilaDex.Documents
{
    public partial class CancelElementsChangingEventArgs<T> : SCTCancelDataChangingEventArgs
    {
        public CancelElementsChangingEventArgs(IEnumerable<T> elements, DataChangeType changeType) : base(changeType, false) { Elements = elements.ToList(); }
        public List<T> Elements { get; }
    }

    public partial class CancelElementsDeletingEventArgs<T> : SCTCancelDataChangingEventArgs
    {
        public CancelElementsDeletingEventArgs(IEnumerable<T> elements) : base(DataChangeType.Delete, false) { Elements = elements.ToList(); }
        public List<T> Elements { get; }
    }

    public partial class ElementsChangedEventArgs<T> : EventArgs
    {
        public ElementsChangedEventArgs(IEnumerable<T> elements, DataChangeType changeType) { Elements = elements.ToList(); ChangeType = changeType; }
        public List<T> Elements { get; }
        public DataChangeType ChangeType { get; }
    }

    /// <summary>A classifiable attribute (dimension of a classification) of a document.</summary>
    public partial class DocumentFeatureColumn
    {
        public DocumentFeatureColumn(Guid clasificationGuid, Guid dimensionGuid) { ClasificationGuid = clasificationGuid; DimensionGuid = dimensionGuid; }
        public Guid ClasificationGuid { get; }
        public Guid DimensionGuid { get; }
    }

    public partial class DocumentFeatureCondition : ICondition
    {
        public DocumentFeatureCondition(DocumentFeatureColumn column, object value) : this(SSLogic.AND, column, SSOperationType.Equal, value) { }
        public DocumentFeatureCondition(DocumentFeatureColumn column, SSOperationType operation, object value) : this(SSLogic.AND, column, operation, value) { }
        public DocumentFeatureCondition(SSLogic logic, DocumentFeatureColumn column, SSOperationType operation, object value)
        {
            Logic = logic; Column = column; Operation = operation; Value = value;
        }
        public SSLogic Logic { get; }
        public DocumentFeatureColumn Column { get; }
        public SSOperationType Operation { get; }
        public object Value { get; }
    }

    public enum DocumentDataColumn { DateOfIssue, Number }

    public partial class DocumentsCondition : ICondition
    {
        public DocumentsCondition(DocumentDataColumn column, SSOperationType operation, object value) { Column = column; Operation = operation; Value = value; }
        public DocumentDataColumn Column { get; }
        public SSOperationType Operation { get; }
        public object Value { get; }
    }

    public static partial class IdentifierUtilities
    {
        /// <summary>Conditions selecting the documents with the given identifiers.</summary>
        public static IEnumerable<ICondition> MakeIdentifiersConditions(IEnumerable<IIdentifier> ids, DataColumn idColumn, DataColumn guidColumn)
        {
            return new ICondition[] { new DocumentIdsCondition(ids) };
        }
    }

    internal partial class DocumentIdsCondition : ICondition
    {
        public DocumentIdsCondition(IEnumerable<IIdentifier> ids) { Ids = (ids ?? new IIdentifier[0]).ToList(); }
        public List<IIdentifier> Ids { get; }
    }

    public static partial class FDocumentsHistory
    {
        public static IResult LogOnDocumentOperation(IIdentifier documentId, string description, int operationTypeId)
        {
            return new CResult("FDocumentsHistory.LogOnDocumentOperation");
        }

        public static IResult LogOnDocumentOperations(IEnumerable<Tuple<IIdentifier, string, int>> operations)
        {
            return new CResult("FDocumentsHistory.LogOnDocumentOperations");
        }
    }

    public partial class DataSetDocuments : DataSet
    {
        public partial class DocumentsDataTable : DataTable
        {
            public DocumentsDataTable() : base("Documents") { Columns.Add("Id", typeof(int)); Columns.Add("Guid", typeof(Guid)); }
            public DataColumn IdColumn => Columns["Id"];
            public DataColumn GuidColumn => Columns["Guid"];
        }

        public partial class DocumentsSecurityDataTable : DataTable
        {
            public DocumentsSecurityDataTable() : base("DocumentsSecurity") { Columns.Add("DocumentId", typeof(int)); Columns.Add("ElementId", typeof(int)); }
            public DataColumn ElementIdColumn => Columns["ElementId"];
        }

        /// <summary>The documents system's dictionary elements (link types, statuses...).</summary>
        public partial class ElementsDataTable : DataTable, IEnumerable<ElementsRow>
        {
            public IEnumerator<ElementsRow> GetEnumerator() => Rows.Cast<ElementsRow>().GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
            public ElementsDataTable() : base("DocumentsElements") { Columns.Add("ElementId", typeof(int)); Columns.Add("Guid", typeof(Guid)); }
            public DataColumn ElementIdColumn => Columns["ElementId"];
            public DataColumn GuidColumn => Columns["Guid"];
            public ElementsRow this[int index] => (ElementsRow)Rows[index];
            protected override Type GetRowType() => typeof(ElementsRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ElementsRow(builder);
        }

        public partial class ElementsRow : DataRow
        {
            internal ElementsRow(DataRowBuilder builder) : base(builder) { }
            public int ElementId => (int)this["ElementId"];
            public Guid Guid => (Guid)this["Guid"];
        }
    }
}

namespace PrilaDex.Documents.Services
{
    public enum SecurityChangeKind { Add, AddToExisting, NoDefRestAdd }

    public static partial class ResourcesInstaller
    {
        public static IClasificationDimension CreateDimension(Guid guid, string symbol, string name, Type dataType)
        {
            return new CClasificationDimension(new CIdentifier(guid), symbol, name, dataType);
        }
    }

    public static partial class FDocumentsTypes
    {
        private static readonly Dictionary<Guid, IDocumentsType> types = new Dictionary<Guid, IDocumentsType>();

        public static IResult GetDocumentsType(IIdentifier typeId, out IDocumentsType type)
        {
            var result = new CResult("FDocumentsTypes.GetDocumentsType");
            lock (types) types.TryGetValue(typeId?.GuidId ?? Guid.Empty, out type);
            return result;
        }

        public static IResult SaveDocumentsType(IDocumentsType type)
        {
            lock (types) types[type.Id.GuidId] = type;
            return new CResult("FDocumentsTypes.SaveDocumentsType");
        }
    }

    /// <summary>The repository: saved documents by Guid, each kept as a copy.</summary>
    public static partial class FDocuments
    {
        private static readonly Dictionary<Guid, DBDocument> store = new Dictionary<Guid, DBDocument>();
        private static int lastId;

        public static event EventHandler<CancelElementsChangingEventArgs<IDocument>> DocumentsChanging;
        public static event ResultEventHandler<ElementsChangedEventArgs<IDocument>> DocumentsChangedSynchronous;
        public static event EventHandler<CancelElementsDeletingEventArgs<IDocument>> DocumentsDeleting;

        private static DBDocument Find(IIdentifier id)
        {
            if (CIdentifier.IsNullOrEmpty(id)) return null;
            lock (store)
            {
                if (id.GuidId != Guid.Empty) return store.TryGetValue(id.GuidId, out var d) ? d : null;
                return store.Values.FirstOrDefault(d => d.Id.IntId == id.IntId);
            }
        }

        /// <summary>Keeps the stored copy (or its absence) so that the current transaction can bring it back.</summary>
        private static void Journal(Guid key)
        {
            DBDocument before;
            lock (store) before = store.TryGetValue(key, out var d) ? new DBDocument(d) : null;
            TransScope.Journal(() => { lock (store) { if (before == null) store.Remove(key); else store[key] = before; } });
        }

        /// <summary>A save is whole or nothing: when a handler fails, the store is left as it was before it.</summary>
        public static IResult SaveDocument(IDocument document)
        {
            var result = new CResult("FDocuments.SaveDocument");
            using (var savepoint = new TransScope(true))
            try
            {
                if (document.Id == null) document.Id = new CIdentifier();
                var stored = Find(document.Id);
                if (stored != null) { document.Id.GuidId = stored.Id.GuidId; document.Id.IntId = stored.Id.IntId; }
                if (document.Id.GuidId == Guid.Empty) document.Id.GuidId = Guid.NewGuid();
                if (document.Id.IntId == 0) document.Id.IntId = System.Threading.Interlocked.Increment(ref lastId);
                var changeType = stored == null ? DataChangeType.Add : DataChangeType.Change;

                var changing = new CancelElementsChangingEventArgs<IDocument>(new[] { document }, changeType);
                DocumentsChanging?.Invoke(null, changing);
                if (changing.Cancel)
                {
                    result.Add(new SCTException(changing.CancelReason ?? "Zapis dokumentu został przerwany"));
                    return result;
                }
                Journal(document.Id.GuidId);
                lock (store) store[document.Id.GuidId] = new DBDocument(document);

                if (DocumentsChangedSynchronous != null)
                    foreach (ResultEventHandler<ElementsChangedEventArgs<IDocument>> handler in DocumentsChangedSynchronous.GetInvocationList())
                        result.Check(handler(null, new ElementsChangedEventArgs<IDocument>(new[] { document }, changeType)));
                if (result.Success) savepoint.Complete();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        public static IResult SaveDocuments(IEnumerable<IDocument> documents)
        {
            var result = new CResult("FDocuments.SaveDocuments");
            foreach (var d in documents.ToList())
                if (!result.Check(SaveDocument(d)).Success) break;
            return result;
        }

        public static IResult GetDocument(IIdentifier id, out IDocument document)
        {
            var result = new CResult("FDocuments.GetDocument");
            var stored = Find(id);
            document = stored == null ? null : new DBDocument(stored);
            if (stored == null) result.Add(new SCTException(SCTUtility.FormatString("Dokument o identyfikatorze {0} nie istnieje", id)));
            return result;
        }

        public static IResult GetDocuments(IEnumerable<IIdentifier> ids, out IDREnumerable<DBDocument> documents)
        {
            documents = new DREnumerable<DBDocument>((ids ?? new IIdentifier[0]).Select(Find).Where(d => d != null).Select(d => new DBDocument(d)));
            return new CResult("FDocuments.GetDocuments");
        }

        public static IResult GetDocuments(out IDREnumerable<DBDocument> documents, int top, IEnumerable<IJoinCriteria> joins, IEnumerable<ICondition> conditions, object orderBy)
        {
            var found = Query(conditions);
            if (top >= 0) found = found.Take(top).ToList();
            documents = new DREnumerable<DBDocument>(found.Select(d => new DBDocument(d)));
            return new CResult("FDocuments.GetDocuments");
        }

        public static IResult GetDocumentsCount(ref int count, params ICondition[] conditions)
        {
            count = Query(conditions).Count;
            return new CResult("FDocuments.GetDocumentsCount");
        }

        public static IResult DocumentExists(IIdentifier id, ref bool exists)
        {
            exists = Find(id) != null;
            return new CResult("FDocuments.DocumentExists");
        }

        public static IResult RemoveDocuments(IEnumerable<IIdentifier> ids)
        {
            var result = new CResult("FDocuments.RemoveDocuments");
            try
            {
                var docs = (ids ?? new IIdentifier[0]).Select(Find).Where(d => d != null).Select(d => (IDocument)new DBDocument(d)).ToList();
                var deleting = new CancelElementsDeletingEventArgs<IDocument>(docs);
                DocumentsDeleting?.Invoke(null, deleting);
                if (deleting.Cancel)
                {
                    result.Add(new SCTException(deleting.CancelReason ?? "Usunięcie dokumentów zostało przerwane"));
                    return result;
                }
                foreach (var d in docs) Journal(d.Id.GuidId);
                lock (store) foreach (var d in docs) store.Remove(d.Id.GuidId);
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        public static IResult GetLinkedDocuments(IEnumerable<IIdentifier> ids, Guid linkTypeGuid, ref IEnumerable<ILinkedDocument> linkedDocuments)
        {
            linkedDocuments = (ids ?? new IIdentifier[0]).Select(Find).Where(d => d != null)
                .SelectMany(d => d.LinkedDocuments).Where(l => l.LinkType.Id.GuidId == linkTypeGuid).ToList();
            return new CResult("FDocuments.GetLinkedDocuments");
        }

        /// <summary>Adds links to a saved document without raising the save events.</summary>
        public static IResult AddDocumentsLinksSlim(IIdentifier documentId, IEnumerable<IIdentifier> linkedIds, IIdentifier linkTypeId)
        {
            var result = new CResult("FDocuments.AddDocumentsLinksSlim");
            var stored = Find(documentId);
            if (stored == null) result.Add(new SCTException(SCTUtility.FormatString("Dokument o identyfikatorze {0} nie istnieje", documentId)));
            else
            {
                Journal(stored.Id.GuidId);
                lock (store) foreach (var id in linkedIds) stored.AddLinkedDocument(new LinkedDocument(id, linkTypeId));
            }
            return result;
        }

        public static IResult AddTwoWayDocumentsLinksSlim(IIdentifier documentId, IEnumerable<IIdentifier> linkedIds, IIdentifier linkTypeId, IIdentifier backLinkTypeId)
        {
            var result = new CResult("FDocuments.AddTwoWayDocumentsLinksSlim");
            if (!result.Check(AddDocumentsLinksSlim(documentId, linkedIds, linkTypeId)).Success) return result;
            foreach (var id in linkedIds) result.Check(AddDocumentsLinksSlim(id, new[] { documentId }, backLinkTypeId));
            return result;
        }

        /// <summary>Sets one attribute of a saved document without raising the save events.</summary>
        public static IResult SetDocumentFeatureSlim(IIdentifier documentId, IIdentifier dimensionId, object value)
        {
            var result = new CResult("FDocuments.SetDocumentFeatureSlim");
            var stored = Find(documentId);
            if (stored == null) result.Add(new SCTException(SCTUtility.FormatString("Dokument o identyfikatorze {0} nie istnieje", documentId)));
            else
            {
                Journal(stored.Id.GuidId);
                lock (store) stored.SetFeature(dimensionId.GuidId, value);
            }
            return result;
        }

        /// <summary>Document security is not kept by the stand-in: every user sees every document.</summary>
        public static IResult ChangeDocumentsSecurity(IEnumerable<IIdentifier> documentsIds, IEnumerable<IIdentifier> elementsIds, SecurityChangeKind kind)
        {
            return new CResult("FDocuments.ChangeDocumentsSecurity");
        }

        private static List<DBDocument> Query(IEnumerable<ICondition> conditions)
        {
            lock (store) return store.Values.Where(d => Matches(d, conditions)).OrderBy(d => d.Id.IntId).ToList();
        }

        private static bool Matches(Document doc, IEnumerable<ICondition> conditions)
        {
            bool? acc = null;
            foreach (var cond in conditions ?? new ICondition[0])
            {
                bool value;
                SSLogic logic = SSLogic.AND;
                if (cond is DocumentFeatureCondition f)
                {
                    logic = f.Logic;
                    value = CCondition.Compare(Plain(doc.GetClassifiableDocumentAttributeValue(f.Column.DimensionGuid, f.Column.ClasificationGuid)), f.Operation, Plain(f.Value));
                }
                else if (cond is DocumentsCondition dc)
                    value = CCondition.Compare(dc.Column == DocumentDataColumn.Number ? doc.Number : doc.IssueDate, dc.Operation, dc.Value);
                else if (cond is DocumentIdsCondition ic)
                    value = ic.Ids.Any(i => (i.GuidId != Guid.Empty && i.GuidId == doc.Id.GuidId) || (i.GuidId == Guid.Empty && i.IntId == doc.Id.IntId));
                else if (cond is CCondition c && c.Conditions != null)
                {
                    logic = c.Logic;
                    value = Matches(doc, c.Conditions);
                }
                else
                    continue;
                acc = acc == null ? value : (logic == SSLogic.OR ? acc.Value || value : acc.Value && value);
            }
            return acc ?? true;
        }

        /// <summary>Identifiers compare by Guid (or int id); collections element by element.</summary>
        private static object Plain(object value)
        {
            if (value is IIdentifier id) return id.GuidId != Guid.Empty ? id.GuidId : id.IntId;
            if (value is System.Collections.IEnumerable e && !(value is string)) return e.Cast<object>().Select(Plain).ToList();
            return value;
        }
    }
}
