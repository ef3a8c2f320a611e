/*
 * Computes bit widths for packed integer fields. LengthUb finds the highest set bit, and LengthSb
 * adds one more for a sign.
 */
namespace SwfLibrary.Utils
{
    internal class BitUtil
    {
        public static byte LengthUb(uint value)
        {
            for (byte length = 32; length > 0; length--)
            {
                var check = value & 1 << (length - 1);
                if (check != 0)
                {
                    return length;
                }
            }
            // Zero has no set bit, so it still gets one bit.
            return 1;
        }

        public static byte LengthSb(int value)
        {
            byte length = 31;
            for (; length > 0; length--)
            {
                if ((value & (1 << (length - 1))) != 0)
                {
                    break;
                }
            }
            // E.g. 5 has highest set bit 3, so it needs 4 bits; zero ends the loop at 0 and gives
            // 1.
            return (byte)(length + 1);
        }
    }
}
