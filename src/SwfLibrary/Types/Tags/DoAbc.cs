/*
 * Reads and writes a bytecode tag body: a 32-bit flags word, a null-terminated name, then a
 * bytecode block handled by Abc46. The block is given the header length minus the flag and name
 * bytes before it reads itself, and the Abc property lets callers replace the parsed block before
 * it is written back.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SwfLibrary.Abc;

namespace SwfLibrary.Types.Tags
{
    public class DoAbc : TagBody
    {
        protected Abc46 _abc;
        protected uint Flags;
        public string Name;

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
            var name = new List<byte>();
            for (var b = input.ReadByte(); b != 0; b = input.ReadByte())
            {
                name.Add(b);
            }
            Name = Encoding.UTF8.GetString(name.ToArray());
            // Length is filled in before ReadExternal is called on the new block, e.g. a body
            // length of 1011 with the name "frame1" gives 1011 - 4 - 7 = 1000.
            _abc = new Abc46
            {
                Length = (uint) (_parent.Header.Length - 4 - name.Count - 1)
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
            output.Write(Encoding.UTF8.GetBytes(Name));
            output.Write((byte) 0);
            _abc.WriteExternal(output);
        }

        /// <summary>
        /// Get Abc
        /// </summary>
        public Abc46 Abc { get { return _abc; } set { _abc = value; } }
    }
}
