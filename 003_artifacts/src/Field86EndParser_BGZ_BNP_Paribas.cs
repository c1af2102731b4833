/*
 * Empty subclass of Field86EndParser that inherits all of its behaviour unchanged.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    internal class Field86EndParser_BGZ_BNP_Paribas : Field86EndParser
    {
    }
}
