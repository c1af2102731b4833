/*
 * A field parser that reads its field from the reader into a document of type T.
 */
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces
{
    public interface IFieldParser<T> : IParsableField
    {
        void Parse(IBufferedTextReader input, T statementDocument);
    }
}
