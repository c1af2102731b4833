using System;

using PrilaDex.Documents;
using Symfonia.Common.Defs;
using System.Xml.Schema;
using System.Runtime.Serialization;

namespace PrilaDex.BankTransfer.Service
{
  [Serializable]
  public class StatementDuplicatedException : SCTException
  {
    public StatementDuplicatedException(BankStatementDocument statement) : base(string.Format("Wyciąg o numerze '{0}' dla rachunku '{1}' już istnieje ", statement.Header.StatementNumber, statement.Header.AccountNumber))
    { }

    public StatementDuplicatedException(SerializationInfo information, StreamingContext context) : base(information, context)
    {}
  }
}
