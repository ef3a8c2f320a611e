/*
 * Parses and rewrites the 32-bit attributes word bit by bit through Primitives. Reading resets the
 * bit buffer and then takes the fields in a fixed order. Writing emits them in the same order with
 * the direct-blit bit forced on, then flushes the bits. Every other field goes back exactly as it
 * was read.
 */
using System.IO;

namespace SwfLibrary.Types.Tags
{
    public class FileAttributes : TagBody
    {
        private uint _reserved;
        private uint _useDirectBlit;
        private uint _useGpu;
        private uint _hasMetaData;
        private uint _actionScript3;
        private uint _reserved2;
        private uint _useNetwork;
        private uint _reserved3;
        private byte[] _body;

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="parent">Parent Tag of this body</param>
        public FileAttributes(Tag parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Read From Stream
        /// Header is already parsed
        /// </summary>
        /// <param name="input">The BinaryReader to read from</param>
        public override void ReadExternal(BinaryReader input)
        {
            // first byte is 8 bits (1 byte)
            Primitives.ResetBuffer();
            // The widths are 1+1+1+1+1+2+1+24 = 32 bits, and WriteExternal must use the same order
            // and widths or the fields shift.
            _reserved = Primitives.ReadUB(input, 1); // should be 0
            _useDirectBlit = Primitives.ReadUB(input, 1); // should be 0 
            _useGpu = Primitives.ReadUB(input, 1); // should have been 1
            _hasMetaData = Primitives.ReadUB(input, 1);
            _actionScript3 = Primitives.ReadUB(input, 1);  // should have been 1
            _reserved2 = Primitives.ReadUB(input, 2);

            _useNetwork = Primitives.ReadUB(input, 1); // should have been 1

            // The trailing 24 bits are kept only so they can be written back unchanged.
            _reserved3 = Primitives.ReadUB(input, 24); //bottom 24 bits.
        }

        /// <summary>
        /// Write To Stream
        /// </summary>
        /// <param name="output">The BinaryWriter to write to</param>
        public override void WriteExternal(BinaryWriter output)
        {
            // Enable DirectBlit (needed by macs + AIR Desktop requirements),  see:
            // http://stackoverflow.com/questions/9010377/the-application-could-not-be-launched-error-message-opening-adobe-air-applicat
            _useDirectBlit = 0x01;
            // first byte is 8 bits (1 byte)
            Primitives.WriteUB(output, _reserved, 1); // should be 0
            // Because _useDirectBlit was set to 1 just above, every written body carries this bit
            // set, whatever was read.
            Primitives.WriteUB(output, _useDirectBlit, 1);
            Primitives.WriteUB(output, _useGpu, 1); // should have been 1
            Primitives.WriteUB(output, _hasMetaData, 1);
            Primitives.WriteUB(output, _actionScript3, 1);  // should have been 1
            Primitives.WriteUB(output, _reserved2, 2);

            Primitives.WriteUB(output, _useNetwork, 1); // should have been 1

            Primitives.WriteUB(output, _reserved3, 24); //bottom 24 bits.

            // Pushes out whatever WriteUB has left buffered once all 32 bits are written.
            Primitives.FlushBits(output);
        }
    }
}
