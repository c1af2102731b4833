/*
 * Exposes the public properties of a bank format that carry BankSystemParameterAttribute as
 * editable text parameters, and writes edited text back to them. ScanBankSystemParameters and
 * ApplyBankSystemParameters form a round trip linked by PropertyName. Both directions convert
 * through the invariant culture, so stored values do not depend on the user's locale. The class
 * also builds storage names for shared or per-user values and maps TargetEncodingEnum to and from
 * Encoding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Symfonia.Common.Defs;
using Symfonia.Common.Users;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Odczyt i ustawianie parametrów systemu bankowego na formacie (właściwości z atrybutem BankSystemParameter).
    /// </summary>
    public static class BankSystemParameterHelper
    {
        public static List<BankSystemParameter> ScanBankSystemParameters(IBankFormat bankFormat)
        {
            var parameters = new List<BankSystemParameter>();
            // Only public instance properties are scanned, and the attribute may be inherited from
            // a base property.
            foreach (PropertyInfo property in bankFormat.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var attribute = property.GetCustomAttribute<BankSystemParameterAttribute>(true);
                // Properties without both a getter and a setter are left out, because a parameter
                // has to be read and then applied back.
                if (attribute == null || !property.CanRead || !property.CanWrite)
                    continue;

                // Value, ValueDefault and ValueLast all start from the property's current value,
                // converted to invariant text.
                string value = ValueToString(property.GetValue(bankFormat));
                parameters.Add(new BankSystemParameter
                {
                    PropertyName = property.Name,
                    DisplayName = attribute.DisplayName,
                    EntryScope = attribute.EntryScope,
                    Value = value,
                    ValueDefault = value,
                    ValueLast = value
                });
            }
            return parameters;
        }

        public static void ApplyBankSystemParameters(IBankFormat bankFormat, List<BankSystemParameter> parameters, IBankSystem bankSystem)
        {
            // A null format or a null list does nothing.
            if (bankFormat == null || parameters == null)
                return;

            foreach (BankSystemParameter parameter in parameters)
            {
                PropertyInfo property = bankFormat.GetType().GetProperty(parameter.PropertyName, BindingFlags.Instance | BindingFlags.Public);
                // A parameter whose property is missing or read-only is skipped, and its ErrorText
                // is left as it was.
                if (property == null || !property.CanWrite)
                    continue;
                try
                {
                    property.SetValue(bankFormat, ValueFromString(parameter.Value, property.PropertyType));
                    parameter.ErrorText = null;
                }
                catch (Exception ex)
                {
                    // Failures are recorded per parameter and the loop carries on. The inner
                    // exception is preferred because reflection wraps a setter's own exception, so
                    // its message is the meaningful one.
                    parameter.ErrorText = (ex.InnerException ?? ex).Message;
                }
            }
        }

        public static string GetParameterNameForExAttributes(string prefix, BankSystemParameter parameter, string userId)
        {
            // User scope adds the user id. For example, prefix "Bank.", property "Separator" and
            // user "42" give "Bank.Separator.42"; any other scope gives "Bank.Separator".
            return parameter.EntryScope == EntryScopeEnum.User
                ? prefix + parameter.PropertyName + "." + userId
                : prefix + parameter.PropertyName;
        }

        public static string CurrentUserId()
        {
            IIdentifier userId;
            // Returns an empty string when the login service fails or gives no id, which makes a
            // user-scoped name end in a bare ".".
            return FLoginService.GetCurrentUserId(out userId).Success && userId != null ? userId.ToString() : string.Empty;
        }

        public static TargetEncodingEnum TargetEncodingEnumForEncoding(Encoding encoding)
        {
            switch (encoding.CodePage)
            {
                // UTF-8 is split by whether the encoding writes a BOM preamble. Any code page
                // other than the four handled ones throws NotSupportedException.
                case 65001: return encoding.GetPreamble().Length > 0 ? TargetEncodingEnum.UTF8_BOM : TargetEncodingEnum.UTF8;
                case 1250: return TargetEncodingEnum.Windows_1250;
                case 852: return TargetEncodingEnum.CP_852;
                case 28592: return TargetEncodingEnum.ISO_8859_2;
                default: throw new NotSupportedException(string.Format("Nieobsługiwane kodowanie '{0}'.", encoding.WebName));
            }
        }

        public static Encoding TargetEncodingEnumToEncoding(TargetEncodingEnum targetEncoding)
        {
            switch (targetEncoding)
            {
                // UTF8Encoding(true) has a preamble, so it maps back to UTF8_BOM in
                // TargetEncodingEnumForEncoding and the pair round-trips.
                case TargetEncodingEnum.UTF8_BOM: return new UTF8Encoding(true);
                case TargetEncodingEnum.UTF8: return new UTF8Encoding(false);
                case TargetEncodingEnum.Windows_1250: return Encoding.GetEncoding(1250);
                case TargetEncodingEnum.CP_852: return Encoding.GetEncoding(852);
                case TargetEncodingEnum.ISO_8859_2: return Encoding.GetEncoding(28592);
                default: throw new NotSupportedException(string.Format("Nieobsługiwane kodowanie '{0}'.", targetEncoding));
            }
        }

        private static string ValueToString(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object ValueFromString(string value, Type type)
        {
            // Nullable types are converted to their underlying type.
            Type valueType = Nullable.GetUnderlyingType(type) ?? type;
            // Null gives null. Empty text also gives null, except for string properties, which
            // receive the empty string.
            if (value == null || (value.Length == 0 && valueType != typeof(string)))
                return null;
            // Enum values are parsed by member name or numeric text. Unknown names throw, and
            // ApplyBankSystemParameters records the error.
            if (valueType.IsEnum)
                return Enum.Parse(valueType, value);
            return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }
    }
}
