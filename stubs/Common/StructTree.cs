// Stand-in for the ERP host: the structure tree (elements with extended attributes, element kinds, relations,
// dictionaries, classifications and dimensions), kept in memory and mirrored into the DAL's live tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.Users;

namespace Symfonia.Common.StructTree.Struct
{
    public interface IExAttribute
    {
        string Name { get; }
        string DisplayName { get; set; }
        object Value { get; set; }
        bool AccessFlag { get; set; }
    }

    [Serializable]
    public partial class CExAttribute : IExAttribute
    {
        public CExAttribute(string name, string displayName, object value, bool accessFlag) { Name = name; DisplayName = displayName; Value = value; AccessFlag = accessFlag; }
        public string Name { get; }
        public string DisplayName { get; set; }
        public object Value { get; set; }
        public bool AccessFlag { get; set; }
    }

    public interface IElement : IIdentifiable
    {
        new IIdentifier Id { get; set; }
        IIdentifier ElementKind { get; set; }
        string Shortcut { get; set; }
        string Title { get; set; }
        IExAttribute[] ExtendedAttributes { get; }
        void AddExtendedAttribute(string name, string displayName, object value, bool accessFlag);
        void RemoveExtendedAttribute(string name);
    }

    [Serializable]
    public partial class CElement : IElement
    {
        private readonly List<IExAttribute> attributes = new List<IExAttribute>();

        public CElement() { }

        /// <summary>A copy of the element (its attributes copied too).</summary>
        public CElement(IElement element)
        {
            Id = new CIdentifier(element.Id); ElementKind = element.ElementKind == null ? null : new CIdentifier(element.ElementKind);
            Shortcut = element.Shortcut; Title = element.Title;
            foreach (var a in element.ExtendedAttributes ?? new IExAttribute[0]) attributes.Add(new CExAttribute(a.Name, a.DisplayName, a.Value, a.AccessFlag));
        }

        public IIdentifier Id { get; set; } = new CIdentifier();
        public IIdentifier ElementKind { get; set; }
        public string Shortcut { get; set; }
        public string Title { get; set; }
        public IExAttribute[] ExtendedAttributes => attributes.ToArray();

        public void AddExtendedAttribute(string name, string displayName, object value, bool accessFlag)
        {
            RemoveExtendedAttribute(name);
            attributes.Add(new CExAttribute(name, displayName, value, accessFlag));
        }

        public void RemoveExtendedAttribute(string name) => attributes.RemoveAll(a => a.Name == name);
        public override string ToString() => Title ?? Shortcut;
    }

    public partial class CancelElementChangingEventArgs : SCTCancelDataChangingEventArgs
    {
        public CancelElementChangingEventArgs(IElement element, DataChangeType changeType, bool testOnly) : base(changeType, testOnly) { Element = element; }
        public IElement Element { get; }
    }

    /// <summary>Elements of the tree by Guid; rows mirrored into the live tables Elements and ElementExAttributes.</summary>
    public static partial class FElements
    {
        private static readonly Dictionary<Guid, CElement> elements = new Dictionary<Guid, CElement>();

        public static event EventHandler<CancelElementChangingEventArgs> ElementChanging;

        private static CElement Find(IIdentifier id)
        {
            if (id == null) return null;
            lock (elements)
            {
                if (id.GuidId != Guid.Empty) return elements.TryGetValue(id.GuidId, out var e) ? e : null;
                return elements.Values.FirstOrDefault(e => e.Id.IntId == id.IntId && id.IntId != 0);
            }
        }

        public static IResult GetElement(IIdentifier id, out IElement element)
        {
            var found = Find(id);
            element = found == null ? null : new CElement(found);
            return new CResult("FElements.GetElement");
        }

        public static IResult GetElements(IIdentifier elementKindId, out DREnumerable<CElement> result) => GetElements(elementKindId, false, out result);

        public static IResult GetElements(IIdentifier elementKindId, bool withAttributes, out DREnumerable<CElement> result)
        {
            lock (elements)
                result = new DREnumerable<CElement>(elements.Values.Where(e => e.ElementKind != null && e.ElementKind.Equals(elementKindId)).Select(e => new CElement(e)));
            return new CResult("FElements.GetElements");
        }

        public static IResult GetElementGuidFromId(int id, out Guid guid)
        {
            guid = Find(new CIdentifier(id))?.Id.GuidId ?? Guid.Empty;
            var result = new CResult("FElements.GetElementGuidFromId");
            if (guid == Guid.Empty) result.Add(new SCTException(SCTUtility.FormatString("Nie znaleziono elementu o identyfikatorze {0}", id)));
            return result;
        }

        private static bool Changing(IElement element, DataChangeType type, CResult result)
        {
            var args = new CancelElementChangingEventArgs(element, type, false);
            ElementChanging?.Invoke(null, args);
            if (args.Cancel) result.Add(new SCTException(args.CancelReason));
            return !args.Cancel;
        }

        public static IResult SaveElement(IElement element)
        {
            var result = new CResult("FElements.SaveElement");
            var existing = Find(element.Id);
            if (!Changing(element, existing == null ? DataChangeType.Add : DataChangeType.Update, result)) return result;
            if (element.Id == null) element.Id = new CIdentifier();
            if (element.Id.GuidId == Guid.Empty) element.Id.GuidId = existing?.Id.GuidId ?? Guid.NewGuid();
            if (element.Id.IntId == 0) element.Id.IntId = existing?.Id.IntId ?? DALStore.NextId();
            var copy = new CElement(element);
            lock (elements) elements[copy.Id.GuidId] = copy;

            var ds = new DataSetStruct();
            DALStore.Upsert(DALStore.Table(ds.Elements), "Guid", copy.Id.GuidId, new Dictionary<string, object>
            {
                { "ElementId", copy.Id.IntId }, { "ElementKindGuid", copy.ElementKind?.GuidId ?? Guid.Empty },
                { "Shortcut", copy.Shortcut }, { "Title", copy.Title }
            });
            var exAttrs = DALStore.Table(ds.ElementExAttributes);
            DALStore.Delete(exAttrs, r => Equals(r["ElementId"], copy.Id.IntId));
            lock (exAttrs)
                foreach (var a in copy.ExtendedAttributes)
                    exAttrs.Rows.Add(exAttrs.NewRow().Fill(exAttrs, ("ElementId", copy.Id.IntId), ("Name", a.Name), ("StringValue", a.Value?.ToString())));
            return result;
        }

        public static IResult RemoveElement(IIdentifier id)
        {
            var result = new CResult("FElements.RemoveElement");
            var existing = Find(id);
            if (existing == null) return result;
            if (!Changing(new CElement(existing), DataChangeType.Delete, result)) return result;
            lock (elements) elements.Remove(existing.Id.GuidId);
            var ds = new DataSetStruct();
            DALStore.Delete(DALStore.Table(ds.Elements), r => Equals(r["ElementId"], existing.Id.IntId));
            DALStore.Delete(DALStore.Table(ds.ElementExAttributes), r => Equals(r["ElementId"], existing.Id.IntId));
            return result;
        }
    }

    internal static class DataRowExtensions
    {
        public static DataRow Fill(this DataRow row, DataTable table, params (string column, object value)[] values)
        {
            foreach (var v in values) row[v.column] = v.value ?? DBNull.Value;
            return row;
        }
    }

    public interface IElementKind : IIdentifiable
    {
        string Name { get; set; }
        string Shortcut { get; set; }
        string Owner { get; set; }
    }

    public partial class CElementKind : IElementKind
    {
        public IIdentifier Id { get; set; } = new CIdentifier();
        public string Name { get; set; }
        public string Shortcut { get; set; }
        public string Owner { get; set; }
    }

    public static partial class FElementKind
    {
        private static readonly Dictionary<Guid, IElementKind> kinds = new Dictionary<Guid, IElementKind>();

        public static IResult NewElementKind(out IElementKind elementKind)
        {
            elementKind = new CElementKind();
            return new CResult("FElementKind.NewElementKind");
        }

        public static IResult SaveElementKind(IElementKind elementKind)
        {
            if (elementKind.Id.GuidId == Guid.Empty) elementKind.Id.GuidId = Guid.NewGuid();
            if (elementKind.Id.IntId == 0) elementKind.Id.IntId = DALStore.NextId();
            lock (kinds) kinds[elementKind.Id.GuidId] = elementKind;
            return new CResult("FElementKind.SaveElementKind");
        }

        public static IResult ElementKindExistsByGuid(Guid guid, out bool exists)
        {
            lock (kinds) exists = kinds.ContainsKey(guid);
            return new CResult("FElementKind.ElementKindExistsByGuid");
        }

        public static IResult GetElementKind(IIdentifier id, out IElementKind elementKind)
        {
            lock (kinds) elementKind = kinds.Values.FirstOrDefault(k => k.Id.Equals(id));
            return new CResult("FElementKind.GetElementKind");
        }
    }

    public interface IRelationType : IIdentifiable
    {
        string Name { get; }
        string Description { get; }
    }

    public partial class CRelationType : IRelationType
    {
        public CRelationType(string name, string description, IIdentifier id) { Name = name; Description = description; Id = id; }
        public IIdentifier Id { get; }
        public string Name { get; }
        public string Description { get; }
    }

    public interface IElementRelations : IIdentifiable
    {
        IIdentifier RelationTypeId { get; }
        IIdentifier ElementId1 { get; set; }
        IIdentifier ElementId2 { get; set; }
    }

    public partial class CElementRelations : IElementRelations
    {
        public IIdentifier Id { get; set; }
        public IIdentifier RelationTypeId { get; set; }
        public IIdentifier ElementId1 { get; set; }
        public IIdentifier ElementId2 { get; set; }
    }

    public enum RelationDirection { Parent, Child }

    [Serializable]
    public partial class RelationTypeNotFoundWarning : SCTWarning
    {
        public RelationTypeNotFoundWarning(string message) : base(message) { }
    }

    /// <summary>Relations between elements, kept in the live table ElementRelations (element Guids).</summary>
    public static partial class FRelations
    {
        private static readonly Dictionary<Guid, IRelationType> types = new Dictionary<Guid, IRelationType>();

        private static DataTable Table => DALStore.Table(new DataSetStruct().ElementRelations);

        private static Guid ElementGuid(IIdentifier id)
        {
            if (id == null) return Guid.Empty;
            if (id.GuidId != Guid.Empty) return id.GuidId;
            FElements.GetElementGuidFromId(id.IntId, out var g);
            return g;
        }

        private static IElementRelations ToRelation(DataRow r) => new CElementRelations
        {
            Id = new CIdentifier((int)r["ElementRelationId"]),
            RelationTypeId = new CIdentifier((Guid)r["RelationTypeGuid"]),
            ElementId1 = new CIdentifier((Guid)r["ElementGuid1"]),
            ElementId2 = new CIdentifier((Guid)r["ElementGuid2"])
        };

        public static IResult GetTypeRelationByGuid(Guid guid, out IRelationType relationType)
        {
            var result = new CResult("FRelations.GetTypeRelationByGuid");
            lock (types) types.TryGetValue(guid, out relationType);
            if (relationType == null) result.Add(new RelationTypeNotFoundWarning(SCTUtility.FormatString("Nie znaleziono typu relacji {0}", guid)));
            return result;
        }

        public static IResult Save(IRelationType relationType)
        {
            lock (types) types[relationType.Id.GuidId] = relationType;
            return new CResult("FRelations.Save");
        }

        public static IResult Save(IElementRelations relation)
        {
            DALStore.Upsert(Table, "ElementRelationId", relation.Id.IntId, new Dictionary<string, object>
            {
                { "RelationTypeGuid", relation.RelationTypeId.GuidId }, { "ElementGuid1", ElementGuid(relation.ElementId1) }, { "ElementGuid2", ElementGuid(relation.ElementId2) }
            });
            return new CResult("FRelations.Save");
        }

        public static IResult AddRelation(IIdentifier relationTypeId, IIdentifier elementId1, IIdentifier elementId2, out IElementRelations relation)
        {
            relation = new CElementRelations { Id = new CIdentifier(DALStore.NextId()), RelationTypeId = relationTypeId, ElementId1 = elementId1, ElementId2 = elementId2 };
            return Save(relation);
        }

        private static List<DataRow> Rows(Func<DataRow, bool> match) { var t = Table; lock (t) return t.Rows.Cast<DataRow>().Where(match).ToList(); }

        public static IResult GetRelation(IIdentifier elementId, IIdentifier relationTypeId, out List<IElementRelations> relations)
        {
            var g = ElementGuid(elementId);
            relations = Rows(r => Equals(r["RelationTypeGuid"], relationTypeId.GuidId) && Equals(r["ElementGuid1"], g)).Select(ToRelation).ToList();
            return new CResult("FRelations.GetRelation");
        }

        public static IResult GetElementRelation(IIdentifier elementId, IIdentifier relationTypeId, out IList<IElement> related)
            => GetElementRelation(elementId, relationTypeId, DateTime.Now, RelationDirection.Parent, out related);

        /// <summary>Parent: the elements the element points to; Child: the elements pointing to it.</summary>
        public static IResult GetElementRelation(IIdentifier elementId, IIdentifier relationTypeId, DateTime date, RelationDirection direction, out IList<IElement> related)
        {
            var g = ElementGuid(elementId);
            string from = direction == RelationDirection.Parent ? "ElementGuid1" : "ElementGuid2", to = direction == RelationDirection.Parent ? "ElementGuid2" : "ElementGuid1";
            related = new List<IElement>();
            foreach (var r in Rows(r => Equals(r["RelationTypeGuid"], relationTypeId.GuidId) && Equals(r[from], g)))
            {
                FElements.GetElement(new CIdentifier((Guid)r[to]), out var e);
                if (e != null) related.Add(e);
            }
            return new CResult("FRelations.GetElementRelation");
        }

        public static IResult DeleteRelationByElementAndType(IIdentifier elementId, IIdentifier relationTypeId)
        {
            var g = ElementGuid(elementId);
            DALStore.Delete(Table, r => Equals(r["RelationTypeGuid"], relationTypeId.GuidId) && (Equals(r["ElementGuid1"], g) || Equals(r["ElementGuid2"], g)));
            return new CResult("FRelations.DeleteRelationByElementAndType");
        }
    }

    public interface IDict : IIdentifiable
    {
        string Name { get; }
    }

    public partial class CDict : IDict
    {
        public CDict(Guid guid, string name) { Id = new CIdentifier(guid); Name = name; }
        public IIdentifier Id { get; }
        public string Name { get; }
    }

    public static partial class FDicts
    {
        public static partial class Operations
        {
            public static IOperation AddElements => FEKOperations.Get(new Guid("{5D3B3D0E-4B8E-4C39-9A53-0E3B2B6E1A01}"), "Dodawanie elementów słownika");
            public static IOperation EditElements => FEKOperations.Get(new Guid("{5D3B3D0E-4B8E-4C39-9A53-0E3B2B6E1A02}"), "Edycja elementów słownika");
            public static IOperation DeleteElements => FEKOperations.Get(new Guid("{5D3B3D0E-4B8E-4C39-9A53-0E3B2B6E1A03}"), "Usuwanie elementów słownika");
        }

        public static IResult PropagateInheritedAttributes2Element(IIdentifier elementKindId, IElement element) => new CResult("FDicts.PropagateInheritedAttributes2Element");

        public static IResult GrantAccesesToDicts(List<IDict> dicts, List<IIdentifier> users, List<IIdentifier> operations) => new CResult("FDicts.GrantAccesesToDicts");
    }

    public interface IClasificationDimension : IIdentifiable
    {
        string Symbol { get; }
        string Name { get; }
        Type DataType { get; }
    }

    public partial class CClasificationDimension : IClasificationDimension
    {
        public CClasificationDimension(IIdentifier id, string symbol, string name, Type dataType) { Id = id; Symbol = symbol; Name = name; DataType = dataType; }
        public IIdentifier Id { get; }
        public string Symbol { get; }
        public string Name { get; }
        public Type DataType { get; }
    }

    public interface IClasificationDef : IIdentifiable
    {
        List<IClasificationDimension> ClasificationDimensions { get; }
        List<IIdentifier> DimensionsIds { get; }
    }

    public partial class CClasificationDef : IClasificationDef
    {
        public CClasificationDef(IIdentifier id) { Id = id; }
        public IIdentifier Id { get; }
        public List<IClasificationDimension> ClasificationDimensions { get; } = new List<IClasificationDimension>();
        public List<IIdentifier> DimensionsIds => ClasificationDimensions.Select(d => d.Id).ToList();
    }

    public static partial class FDimensions
    {
        private static readonly Dictionary<Guid, IClasificationDimension> dimensions = new Dictionary<Guid, IClasificationDimension>();

        public static IResult Save(IClasificationDimension dimension)
        {
            lock (dimensions) dimensions[dimension.Id.GuidId] = dimension;
            return new CResult("FDimensions.Save");
        }

        internal static IClasificationDimension Get(Guid guid) { lock (dimensions) return dimensions.TryGetValue(guid, out var d) ? d : null; }
    }

    /// <summary>
    /// Classifications: definitions (a set of dimensions) and their record tables, live tables named "Clas_" + Guid,
    /// with an Id column (the record: the document's int id), a Guid column (the document's Guid) and one column per dimension.
    /// </summary>
    public static partial class FClasifications
    {
        private static readonly Dictionary<Guid, IClasificationDef> defs = new Dictionary<Guid, IClasificationDef>();

        public static IResult GetClasificationDef(IIdentifier id, out IClasificationDef def)
        {
            lock (defs)
                if (!defs.TryGetValue(id.GuidId, out def)) defs[id.GuidId] = def = new CClasificationDef(new CIdentifier(id.GuidId));
            return new CResult("FClasifications.GetClasificationDef");
        }

        public static IResult SaveClasificationDef(IClasificationDef def)
        {
            lock (defs) defs[def.Id.GuidId] = def;
            foreach (var d in def.ClasificationDimensions) FDimensions.Save(d);
            return new CResult("FClasifications.SaveClasificationDef");
        }

        public static IResult GetDimColumnName(IIdentifier dimensionId, out string columnName)
        {
            var dim = FDimensions.Get(dimensionId.GuidId);
            columnName = "CDim_" + (!string.IsNullOrEmpty(dim?.Symbol) ? dim.Symbol : dimensionId.GuidId.ToString("N"));
            return new CResult("FClasifications.GetDimColumnName");
        }

        /// <summary>The live record table of the classification, with a column for each dimension of its definition.</summary>
        public static DataTable GetClasificationTable(IIdentifier clasificationId)
        {
            var t = new DataTable("Clas_" + clasificationId.GuidId.ToString("N"));
            t.Columns.Add("Id", typeof(int));
            t.Columns.Add("Guid", typeof(Guid));
            IClasificationDef def;
            lock (defs) defs.TryGetValue(clasificationId.GuidId, out def);
            foreach (var d in def?.ClasificationDimensions ?? new List<IClasificationDimension>())
            {
                GetDimColumnName(d.Id, out var col);
                if (!t.Columns.Contains(col)) t.Columns.Add(col, d.DataType ?? typeof(string));
            }
            return DALStore.Table(t);
        }

        public static IResult GetRecordsByAttributes(IIdentifier clasificationId, Dictionary<IIdentifier, object> dimensions, out List<IIdentifier> recordsIds)
        {
            var table = GetClasificationTable(clasificationId);
            var cols = dimensions.ToDictionary(d => { GetDimColumnName(d.Key, out var c); return c; }, d => d.Value);
            lock (table)
                recordsIds = table.Rows.Cast<DataRow>()
                    .Where(r => cols.All(c => table.Columns.Contains(c.Key) && CCondition.ValuesEqual(r[c.Key], c.Value)))
                    .Select(r => (IIdentifier)new CIdentifier(r["Id"] is int i ? i : 0, r["Guid"] is Guid g ? g : Guid.Empty)).ToList();
            return new CResult("FClasifications.GetRecordsByAttributes");
        }
    }

    /// <summary>The structure tree's typed data set (tables Elements, ElementExAttributes, ElementRelations).</summary>
    public partial class DataSetStruct : DataSet
    {
        public DataSetStruct()
        {
            Tables.Add(Elements = new ElementsDataTable());
            Tables.Add(ElementExAttributes = new ElementExAttributesDataTable());
            Tables.Add(ElementRelations = new ElementRelationsDataTable());
        }

        public ElementsDataTable Elements { get; }
        public ElementExAttributesDataTable ElementExAttributes { get; }
        public ElementRelationsDataTable ElementRelations { get; }

        public partial class ElementsDataTable : DataTable
        {
            public ElementsDataTable() : base("Elements")
            {
                ElementIdColumn = Columns.Add("ElementId", typeof(int));
                GuidColumn = Columns.Add("Guid", typeof(Guid));
                ElementKindGuidColumn = Columns.Add("ElementKindGuid", typeof(Guid));
                ShortcutColumn = Columns.Add("Shortcut", typeof(string));
                TitleColumn = Columns.Add("Title", typeof(string));
            }
            public DataColumn ElementIdColumn { get; }
            public DataColumn GuidColumn { get; }
            public DataColumn ElementKindGuidColumn { get; }
            public DataColumn ShortcutColumn { get; }
            public DataColumn TitleColumn { get; }
        }

        public partial class ElementExAttributesDataTable : DataTable
        {
            public ElementExAttributesDataTable() : base("ElementExAttributes")
            {
                ElementIdColumn = Columns.Add("ElementId", typeof(int));
                NameColumn = Columns.Add("Name", typeof(string));
                StringValueColumn = Columns.Add("StringValue", typeof(string));
            }
            public DataColumn ElementIdColumn { get; }
            public DataColumn NameColumn { get; }
            public DataColumn StringValueColumn { get; }
        }

        public partial class ElementRelationsDataTable : DataTable
        {
            public ElementRelationsDataTable() : base("ElementRelations")
            {
                ElementRelationIdColumn = Columns.Add("ElementRelationId", typeof(int));
                RelationTypeGuidColumn = Columns.Add("RelationTypeGuid", typeof(Guid));
                ElementGuid1Column = Columns.Add("ElementGuid1", typeof(Guid));
                ElementGuid2Column = Columns.Add("ElementGuid2", typeof(Guid));
            }
            public DataColumn ElementRelationIdColumn { get; }
            public DataColumn RelationTypeGuidColumn { get; }
            public DataColumn ElementGuid1Column { get; }
            public DataColumn ElementGuid2Column { get; }
        }
    }
}
