/*
 * Reads and writes a bytecode tag body: a 32-bit flags word followed by a bytecode block handled
 * by Abc46. The block is given the header length minus the four flag bytes before it reads itself,
 * and the Abc property lets callers replace the parsed block before it is written back.
 */
using System.IO;
using SwfLibrary.Abc;

namespace SwfLibrary.Types.Tags
{
    public class DoAbc : TagBody
    {
        protected Abc46 _abc;
        protected uint Flags;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent Tag from this TagBody</param>
        public DoAbc(Tag parent) : base(parent)
        {
        }

        /// <summary>
        /// Read From Stream
        /// </summary>
        /// <param name="input">The BinaryReader to read from</param>
        public override void ReadExternal(BinaryReader input)
        {
            Flags = input.ReadUInt32();
            // Length is filled in before ReadExternal is called on the new block, e.g. a body
            // length of 1004 gives 1000.
            _abc = new Abc46
            {
                Length = (uint) _parent.Header.Length - 4
            };
            _abc.ReadExternal(input);
        }

        /// <summary>
        /// Write To Stream
        /// </summary>
        /// <param name="output">The BinaryWriter to write to</param>
        public override void WriteExternal(BinaryWriter output)
        {
            output.Write(Flags);
            _abc.WriteExternal(output);
        }

        /// <summary>
        /// Get Abc
        /// </summary>
        public Abc46 Abc { get { return _abc; } set { _abc = value; } }
    }
}
