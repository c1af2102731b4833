using System;
using System.Runtime.Serialization;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Wyjątek rzucany przez operację z rachunkiem bankowym, gdy program nie zna tego rachunku.
    /// </summary>
    [Serializable]
    public class UnknownAccountException: Exception
    {


        #region Constructor Stuff
        private string unknownAccountNo;

        /// <summary>
        /// The message must be built before the constructor body runs, hence the static
        /// PrepareInfo. A null number leaves an empty slot in the message.
        /// </summary>
        public UnknownAccountException(string unknownAccountNo)
            : base(PrepareInfo(unknownAccountNo))
        {
            this.unknownAccountNo = unknownAccountNo;
        }

        /// <summary>
        /// The key "UnknownAccountNo" must match the one written in GetObjectData, or GetString
        /// fails when deserializing.
        /// </summary>
        protected UnknownAccountException(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
            this.unknownAccountNo = info.GetString("UnknownAccountNo");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first so the message and stack trace survive serialization
            // alongside the account number.
            base.GetObjectData(info, context);
            info.AddValue("UnknownAccountNo", this.unknownAccountNo);
        }
        #endregion

        private static string PrepareInfo(string unknownAccountNo)
        {
            return String.Format("Rachunek bankowy {0} nie istnieje lub nie jest zdefiniowany jako rachunek bankowy firmy. ", unknownAccountNo);
        }
        
        /// <summary>
        /// Property zapewnia dostęp do informacji o numerze nieznanego rachunku bankowego. 
        /// </summary>
        public String UnknownAccountNo { get { return unknownAccountNo; } }
    }
}
