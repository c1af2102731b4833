using System;
using System.Runtime.Serialization;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// Wyjątek rzucany przez moduł Rachunków Bankowych
    [Serializable]
    public class BankAccountsException : SCTException
    {
        public BankAccountsException()
            : base() { }

        /// <summary>
        /// A single string argument binds to this overload rather than to the params one, so its
        /// text is not formatted. The params overload formats the message with its arguments at
        /// construction.
        /// </summary>
        public BankAccountsException(string message)
            : base(message)
        { }

        /// <summary>
        /// Konstruktor przyjmujący komunikat do sformatowania oraz jego parametry
        /// </summary>
        /// <param name="msg">Komunikat o błędzie</param>
        /// <param name="args">Parametry komunikatu</param>
        public BankAccountsException(string msg, params object[] args)
            : base(SCTUtility.FormatString(msg, args)) { }

        /// <summary> 
        /// Constructor used by serialization and subclassing. 
        /// </summary> 
        /// <param name="info">Serialization info</param> 
        /// <param name="context">Streaming context</param> 
        protected BankAccountsException(SerializationInfo info,
                                        StreamingContext context)
            : base(info, context) { }
    }
}
