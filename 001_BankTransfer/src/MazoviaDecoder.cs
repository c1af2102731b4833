/*
 * Decodes single-byte Mazovia text into chars through a 256-entry table. Bytes below 128 map to
 * the same code point, and bytes 128–255 take the char at position byte minus 128 in
 * MazoviaAsUnicode.Content.
 */
using System.Text;

namespace PrilaDex.BankTransfer.Service
{
    internal sealed class MazoviaDecoder : Decoder
    {
        private char[] Translator = new char[256];

        internal MazoviaDecoder()
        {
            for (byte i = 0; i < 128; i++)
            {
                char c = (char)i;
                Translator[i] = c;
            }
            for (byte b = 0; b < 128; b++)
            {
                char c = (char)MazoviaAsUnicode.Content[b];
                Translator[b + 128] = c;
            }
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return count;
        }

        /// <summary>
        /// Each byte yields exactly one char, so chars must have room for byteCount entries
        /// starting at charIndex.
        /// </summary>
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            for (int i = 0; i < byteCount; i++)
            {
                chars[charIndex + i] = Translator[bytes[byteIndex + i]];
            }

            return byteCount;
        }
    }
}
