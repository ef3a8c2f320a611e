/*
 * Bit-packed fields of SWF records, read and written most significant bit first. Reading and
 * writing each keep a one-byte buffer; ResetBuffer empties both, FlushBits writes out a partly
 * filled byte padded with zero bits.
 */
using System.IO;

namespace SwfLibrary.Types.Tags
{
    public static class Primitives
    {
        private static uint _readBuffer;
        private static int _readBits;
        private static uint _writeBuffer;
        private static int _writeBits;

        public static void ResetBuffer()
        {
            _readBuffer = 0;
            _readBits = 0;
            _writeBuffer = 0;
            _writeBits = 0;
        }

        public static uint ReadUB(BinaryReader input, int bits)
        {
            uint result = 0;
            for (var i = 0; i < bits; i++)
            {
                if (_readBits == 0)
                {
                    _readBuffer = input.ReadByte();
                    _readBits = 8;
                }
                _readBits--;
                result = (result << 1) | ((_readBuffer >> _readBits) & 1);
            }
            return result;
        }

        public static int ReadSB(BinaryReader input, int bits)
        {
            var value = ReadUB(input, bits);
            return bits == 0 ? 0 : (int) (value << (32 - bits)) >> (32 - bits);
        }

        /// <summary>
        /// Writes the low bits of value; a negative number cast to uint comes out as a signed field.
        /// </summary>
        public static void WriteUB(BinaryWriter output, uint value, int bits)
        {
            for (var i = bits - 1; i >= 0; i--)
            {
                _writeBuffer = (_writeBuffer << 1) | ((value >> i) & 1);
                _writeBits++;
                if (_writeBits == 8)
                {
                    output.Write((byte) _writeBuffer);
                    _writeBuffer = 0;
                    _writeBits = 0;
                }
            }
        }

        public static void FlushBits(BinaryWriter output)
        {
            if (_writeBits > 0)
            {
                output.Write((byte) (_writeBuffer << (8 - _writeBits)));
            }
            _writeBuffer = 0;
            _writeBits = 0;
        }
    }
}
