// Stand-in for the ERP host: list columns (features) and static list filters of the ERP's document lists.
using System;
using System.Collections.Generic;

namespace PrilaDex.Defs
{
    public enum ListedDetailedElementFeatureType { Property, ExtendedProperty }

    public enum TextAlignment { Left, Center, Right }

    public interface IListedDetailedElementType { }

    public interface IListedDetailedElementFeature
    {
        Guid Identifier { get; }
        string Text { get; }
        string FeatureName { get; }
        string XmlElementName { get; }
        bool Searchable { get; }
        bool Sortable { get; }
        bool Filterable { get; }
        bool Visible { get; }
        bool Fixed { get; }
        ListedDetailedElementFeatureType FeatureType { get; }
        int ColumnWidth { get; }
        TextAlignment TextAlign { get; }
        IListedDetailedElementType GetElementType();
    }
}

namespace PrilaDex.App.Interfaces
{
    using PrilaDex.Defs;

    public enum ListedDetailedElementFeatureFilterType { SingleValue, Range }

    public interface IListedDetailedElementFeatureFilterValue { }

    public partial class SimpleYesNoFeatureFilterValue : IListedDetailedElementFeatureFilterValue
    {
        public SimpleYesNoFeatureFilterValue(IListedDetailedElementFeature feature, bool value, ListedDetailedElementFeatureFilterType filterType)
        {
            Feature = feature; Value = value; FilterType = filterType;
        }
        public IListedDetailedElementFeature Feature { get; }
        public bool Value { get; }
        public ListedDetailedElementFeatureFilterType FilterType { get; }
    }

    public partial class BaseListedDetailedElementFeatureFilterGroup : IListedDetailedElementFeatureFilterValue
    {
        public BaseListedDetailedElementFeatureFilterGroup(bool conjunction, params IListedDetailedElementFeatureFilterValue[] values)
        {
            Conjunction = conjunction; Values = new List<IListedDetailedElementFeatureFilterValue>(values);
        }
        public bool Conjunction { get; }
        public List<IListedDetailedElementFeatureFilterValue> Values { get; }
    }

    public interface IListedDetailedElementFeatureFilterSet
    {
        Guid Id { get; }
        string Name { get; }
    }

    public partial class SimpleListedDetailedElementFeatureFilterSet : IListedDetailedElementFeatureFilterSet
    {
        public SimpleListedDetailedElementFeatureFilterSet(Guid id, string name, bool visible, Guid documentTypeGuid)
        {
            Id = id; Name = name; Visible = visible; DocumentTypeGuid = documentTypeGuid;
        }
        public Guid Id { get; }
        public string Name { get; }
        public bool Visible { get; }
        public Guid DocumentTypeGuid { get; }
        private readonly List<IListedDetailedElementFeatureFilterValue> filterValues = new List<IListedDetailedElementFeatureFilterValue>();
        public void AddFilterValue(IListedDetailedElementFeatureFilterValue value) => filterValues.Add(value);
    }
}
