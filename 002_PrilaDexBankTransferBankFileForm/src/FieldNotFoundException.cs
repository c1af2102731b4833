// Thrown by the MT940 imports when a required field is missing.
using System;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    [Serializable]
    public class FieldNotFoundException : Exception
    {
        /// <summary>
        /// The field name itself becomes the exception message.
        /// </summary>
        public FieldNotFoundException(string fieldName)
            : base(fieldName)
        {
        }
    }
}
