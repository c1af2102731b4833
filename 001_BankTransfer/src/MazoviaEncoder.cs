/*
 * Encodes chars into single-byte Mazovia text, reversing the decoder's table. Chars below 128 keep
 * their code, and each char of MazoviaAsUnicode.Content maps to 128 plus its position.
 */
using System.Collections.Generic;
using System.Text;

namespace PrilaDex.BankTransfer.Service
{
    internal sealed class MazoviaEncoder : Encoder
    {
        private Dictionary<char, byte> Translator = new Dictionary<char, byte>();

        internal MazoviaEncoder()
        {
            for (byte i = 0; i < 128; i++)
            {
                char c = (char)i;
                Translator.Add(c, i);
            }
            for (byte b = 0; b < 128; b++)
            {
                char c = (char)MazoviaAsUnicode.Content[b];
                // Dictionary.Add throws if Content repeats a char or holds one below 128.
                Translator.Add(c, (byte)(b + 128));
            }
        }

        public override int GetByteCount(char[] chars, int index, int count, bool flush)
        {
            return count;
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex, bool flush)
        {
            byte elm;

            for (int i = 0; i < charCount; i++)
            {
                // Chars that are not in the table are written as 0x3F, the question mark.
                if (!Translator.TryGetValue(chars[charIndex + i], out elm))
                    elm = 0x3F;
                bytes[byteIndex + i] = elm;
            }

            return charCount;
        }
    }
}
