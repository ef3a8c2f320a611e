/*
 * An AVM2 variable-length unsigned integer: seven bits a byte, low bits first, the high bit of a
 * byte telling that another byte follows, five bytes at most. Length is how many bytes it took.
 */
using System;
using System.IO;

namespace SwfLibrary.Types
{
    public struct U30
    {
        public uint Value;
        public uint Length;

        public static explicit operator uint(U30 u30)
        {
            return u30.Value;
        }

        public static U30 Read(BinaryReader input)
        {
            return Read(input.ReadByte);
        }

        /// <summary>
        /// The lambda captures its own copy of addr, so the caller's address does not move; callers
        /// must add the returned Length themselves. Reading past the end of code throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static U30 Read(byte[] code, uint addr)
        {
            return Read(() => code[addr++]);
        }

        private static U30 Read(Func<byte> nextByte)
        {
            var result = new U30();
            int current;
            do
            {
                current = nextByte();
                // Byte k supplies the bits from 7k up: for the bytes 0x96 0x01, 0x16 | (1 << 7)
                // gives Value 150 and Length 2. The fifth byte shifts by 28, so its bits above the
                // low four fall outside the uint.
                result.Value |= (uint) (current & 0x7F) << (int) (7 * result.Length);
                result.Length++;
            } while ((current & 0x80) != 0 && result.Length < 5);
            return result;
        }

        /// <summary>
        /// Writes the inverse of Read: 150 becomes 0x96 0x01, and 0 still writes one byte, 0x00,
        /// because the loop body runs before the test.
        /// </summary>
        public static void Write(BinaryWriter output, uint value)
        {
            do
            {
                var current = (byte) (value & 0x7F);
                value >>= 7;
                output.Write(value != 0 ? (byte) (current | 0x80) : current);
            } while (value != 0);
        }

        public static uint[] ReadArray(BinaryReader input, int count)
        {
            var values = new uint[count];
            for (var i = 0; i < count; i++)
            {
                values[i] = Read(input).Value;
            }
            return values;
        }

        public static void WriteArray(BinaryWriter output, uint[] values)
        {
            foreach (var value in values)
            {
                Write(output, value);
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
