/*
 * Holds the body of a binary-data tag: a 16-bit character id, a 32-bit reserved value and the
 * remaining bytes as a raw payload. The payload size comes from the parent tag's header, and
 * writing emits the three parts in read order, so an unchanged body round-trips byte for byte.
 */
using System.IO;
using SwfLibrary.Types.Tags;

namespace SwfLibrary.Types.Tags
{
    public class DefineBinaryData : TagBody
    {
        private ushort _characterId;
        private uint _reserved;
        public byte[] Data;

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="parent">Parent Tag of this body</param>
        public DefineBinaryData(Tag parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Read Fom Stream
        /// Header is already parsed
        /// </summary>
        /// <param name="input">The BinaryReader to read from</param>
        public override void ReadExternal(BinaryReader input)
        {
            _characterId = input.ReadUInt16();
            _reserved = input.ReadUInt32();
            // Subtracts the 2-byte id and the 4-byte reserved value; e.g. a body length of 106
            // leaves 100 payload bytes.
            var length = _parent.Header.Length - 2 - 4;
            Data = input.ReadBytes(length);
        }

        /// <summary>
        /// Write To Stream
        /// </summary>
        /// <param name="output">The BinaryWriter to write to</param>
        public override void WriteExternal(BinaryWriter output)
        {
            output.Write(_characterId);
            output.Write(_reserved);
            output.Write(Data);
        }
    }
}
