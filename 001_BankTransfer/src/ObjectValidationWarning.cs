/*
 * Validation warning that carries, along with its message, the name of the property found invalid.
 * It keeps that name across serialization by writing and reading it under the "PropertyName" key.
 */
using System;
using System.Runtime.Serialization;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Bazowy wyjątek rzucany, gdy walidacja wykryje, że danych są niekompletne lub przechowalne
    /// </summary>
    [Serializable]
    public class ObjectValidationWarning : SCTWarning
    {
        private string propertyName = String.Empty;


        /// <summary>
        /// Leaves the property name as an empty string.
        /// </summary>
        protected ObjectValidationWarning() { }

        public ObjectValidationWarning(string message, string propertyName) : base(message) { this.propertyName = propertyName; }


        #region Constructor Stuff
        protected ObjectValidationWarning(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This must use the same key that GetObjectData writes, or GetValue throws during
            // deserialization.
            this.propertyName = (String)info.GetValue("PropertyName", typeof(String));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
            info.AddValue("PropertyName", this.PropertyName);
        }
        #endregion

        public String PropertyName { get { return propertyName; } }
    }
}
