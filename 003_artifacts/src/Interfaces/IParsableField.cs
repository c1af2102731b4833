/*
 * Field parser contract; ParsableField answers CanParse from the peeked line's field id.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces
{
    public interface IParsableField
    {
        bool IsOptional { get; }
        string FieldValue { get; }
        bool CanParse(IBufferedTextReader input);
    }
}
