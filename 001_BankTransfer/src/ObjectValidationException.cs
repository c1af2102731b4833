/*
 * Exception for a failed property check that carries the name of the offending property, for
 * example "Title" or "ReferenceNumber" from the delimited exports.
 */
using System;
using System.Runtime.Serialization;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Wyjątek rzucany, gdy walidacja wykryje błędną wartość właściwości obiektu
    /// </summary>
    [Serializable]
    public class ObjectValidationException : SCTException
    {
        private string propertyName = String.Empty;

        public ObjectValidationException(string message, string propertyName) : base(message) { this.propertyName = propertyName; }

        protected ObjectValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The "PropertyName" key must match the one in GetObjectData; otherwise
            // deserialisation cannot find the stored name.
            this.propertyName = (String)info.GetValue("PropertyName", typeof(String));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
            info.AddValue("PropertyName", this.PropertyName);
        }

        public String PropertyName { get { return propertyName; } }
    }
}
