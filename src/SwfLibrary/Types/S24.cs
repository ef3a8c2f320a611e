/*
 * A signed 24-bit branch offset of AVM2 bytecode, three bytes low first. Length is the operand's
 * byte length, which a jump adds to find where its offset counts from.
 */
namespace SwfLibrary.Types
{
    public struct S24
    {
        public int Value;

        public int Length
        {
            get { return 3; }
        }

        public static S24 Read(byte[] code, uint addr)
        {
            var raw = code[addr] | code[addr + 1] << 8 | code[addr + 2] << 16;
            // Shifting the top byte out and back in spreads bit 23 as the sign.
            return new S24 {Value = (raw << 8) >> 8};
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
