// Stand-in for the ERP host: FormatConverter (target fields, mapped fields, settings) and a small engine that maps
// the named columns of a row through a mapper's target fields and settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FormatConverter.Infrastructure
{
    public interface ITargetFieldInfo
    {
        string Name { get; }
        string DisplayName { get; }
    }

    public partial class TargetField<TSetter, T> : ITargetFieldInfo
    {
        private readonly Action<TSetter, T, string> setter;

        public TargetField(string name, string displayName, Action<TSetter, T, string> setter)
        {
            Name = name; DisplayName = displayName; this.setter = setter;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public void SetValue(TSetter target, T obj, string value) => setter(target, obj, value);
    }

    /// <summary>The fields a mapper can fill, in the order they were added.</summary>
    public partial class TargetFields<TSetter, T> : IEnumerable<TargetField<TSetter, T>>
    {
        private readonly List<TargetField<TSetter, T>> fields = new List<TargetField<TSetter, T>>();

        public void Add(string name, bool optional, string displayName, int order, string description, Action<TSetter, T, string> setter)
            => fields.Add(new TargetField<TSetter, T>(name, displayName, setter));

        public IEnumerator<TargetField<TSetter, T>> GetEnumerator() => fields.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IMappedFieldInfo
    {
        ITargetFieldInfo TargetFieldInfo { get; }
        string Expression { get; set; }
    }

    /// <summary>A target field with the expression (source columns) that fills it.</summary>
    public partial class MappedField<TSetter, T> : IMappedFieldInfo
    {
        public MappedField(TargetField<TSetter, T> targetField) { TargetField = targetField; }
        public TargetField<TSetter, T> TargetField { get; }
        public ITargetFieldInfo TargetFieldInfo => TargetField;
        public string Expression { get; set; }
        public string ExpressionValue { get; set; }
    }

    public interface IGeneralSettings
    {
        string[] DateTimeFormats { get; set; }
    }

    public interface IEvaluatorSettings
    {
        Dictionary<string, Engine.Settings.EvaluatorFieldSetting> EvaluatorFieldSettings { get; }
    }

    public interface ISettings
    {
        IGeneralSettings GeneralSettings { get; }
        IEvaluatorSettings EvaluatorSettings { get; }
    }

    public interface IMapper<T>
    {
        ISettings Settings { get; set; }
        IEnumerable<IMappedFieldInfo> MappedFieldInfos { get; }
        T Perform(Dictionary<string, string> evaluatedValues);
    }
}

namespace FormatConverter.Engine.Settings
{
    using FormatConverter.Infrastructure;

    public partial class EvaluatorFieldSetting
    {
        public string Expression { get; set; }
    }

    public partial class GeneralSettings : IGeneralSettings
    {
        public string[] DateTimeFormats { get; set; } = { "yyyy-MM-dd", "dd.MM.yyyy", "dd-MM-yyyy", "yyyyMMdd" };
    }

    public partial class EvaluatorSettings : IEvaluatorSettings
    {
        public Dictionary<string, EvaluatorFieldSetting> EvaluatorFieldSettings { get; } = new Dictionary<string, EvaluatorFieldSetting>();
    }

    public partial class Settings : ISettings
    {
        public IGeneralSettings GeneralSettings { get; } = new GeneralSettings();
        public IEvaluatorSettings EvaluatorSettings { get; } = new EvaluatorSettings();
    }
}

namespace FormatConverter.Engine
{
    using FormatConverter.Infrastructure;

    /// <summary>
    /// Maps a row (column name -> text) through a mapper. A field's expression (from the settings) names columns:
    /// a column name or [column name], #n for the n-th column (from 1), 'text' for a literal, parts joined with +.
    /// </summary>
    public static partial class RowMapper
    {
        public static string Evaluate(string expression, IList<KeyValuePair<string, string>> row)
        {
            if (string.IsNullOrWhiteSpace(expression)) return null;
            var sb = new StringBuilder();
            foreach (var raw in SplitParts(expression))
            {
                var part = raw.Trim();
                if (part.Length >= 2 && part[0] == '\'' && part[part.Length - 1] == '\'') sb.Append(part, 1, part.Length - 2);
                else if (part.StartsWith("#") && int.TryParse(part.Substring(1), out var n) && n >= 1 && n <= row.Count) sb.Append(row[n - 1].Value);
                else
                {
                    var name = part.Trim('[', ']');
                    var cell = row.FirstOrDefault(c => string.Equals(c.Key, name, StringComparison.OrdinalIgnoreCase));
                    if (cell.Key == null) throw new FormatException("Brak kolumny '" + name + "' w wierszu");
                    sb.Append(cell.Value);
                }
            }
            return sb.ToString();
        }

        private static IEnumerable<string> SplitParts(string expression)
        {
            var part = new StringBuilder(); bool quoted = false;
            foreach (var c in expression)
            {
                if (c == '\'') quoted = !quoted;
                if (c == '+' && !quoted) { yield return part.ToString(); part.Clear(); }
                else part.Append(c);
            }
            yield return part.ToString();
        }

        /// <summary>Sets the mapper's field expressions from its settings, evaluates them over the row and performs the mapping.</summary>
        public static T Map<T>(IMapper<T> mapper, IList<KeyValuePair<string, string>> row)
        {
            var values = new Dictionary<string, string>();
            foreach (var field in mapper.MappedFieldInfos)
            {
                if (!mapper.Settings.EvaluatorSettings.EvaluatorFieldSettings.TryGetValue(field.TargetFieldInfo.Name, out var setting)) continue;
                field.Expression = setting.Expression;
                var value = Evaluate(setting.Expression, row);
                if (value != null) values[field.TargetFieldInfo.Name] = value;
            }
            return mapper.Perform(values);
        }
    }
}
