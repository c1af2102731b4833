/*
 * Line source for field parsers, which Peek at a line and then Read it to move on.
 */
using System;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces
{
    public interface IBufferedTextReader : IDisposable
    {
        bool CanRead { get; }
        int CurrentLineNr { get; }
        string Read();
        string Peek();
        string Peek(string[] fieldIds, out int idx);
    }
}
