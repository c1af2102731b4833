/*
 * Marks a public format property as a bank-system parameter that BankSystemParameterHelper lists
 * and sets.
 */
using System;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Oznacza właściwość formatu jako parametr ustawiany w systemie bankowym.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BankSystemParameterAttribute : Attribute
    {
        /// <summary>
        /// Only displayName and entryScope are stored; the other arguments are not kept on the
        /// attribute.
        /// </summary>
        public BankSystemParameterAttribute(string displayName, string description, EscapeTypeEnum escapeType, string escapePattern, string escapeReplacement, EntryScopeEnum entryScope)
        {
            DisplayName = displayName;
            EntryScope = entryScope;
        }

        public string DisplayName { get; }
        public EntryScopeEnum EntryScope { get; }
    }
}
