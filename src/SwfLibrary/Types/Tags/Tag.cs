/*
 * One tag of a movie: a header with the tag code and body length, then the body. The short header
 * is one 16-bit word, code in the top ten bits and length in the low six; length 0x3F means a
 * 32-bit length follows (the long form). Writing keeps the long form when the tag was read in it,
 * and takes the length from what the body writes. Tags without a class of their own keep their
 * bytes unchanged.
 */
using System.IO;

namespace SwfLibrary.Types.Tags
{
    public class TagHeader
    {
        public ushort Code;
        public int Length;
        public bool LongForm;
    }

    public class Tag
    {
        public const ushort End = 0;

        public TagHeader Header = new TagHeader();
        public TagBody Body;

        public void ReadExternal(BinaryReader input)
        {
            var codeAndLength = input.ReadUInt16();
            Header.Code = (ushort) (codeAndLength >> 6);
            Header.Length = codeAndLength & 0x3F;
            Header.LongForm = Header.Length == 0x3F;
            if (Header.LongForm)
            {
                Header.Length = input.ReadInt32();
            }

            var body = input.ReadBytes(Header.Length);
            Header.Length = body.Length;
            Body = CreateBody();
            Body.ReadExternal(new BinaryReader(new MemoryStream(body)));
        }

        public void WriteExternal(BinaryWriter output)
        {
            var body = new MemoryStream();
            Body.WriteExternal(new BinaryWriter(body));
            Header.Length = (int) body.Length;

            if (Header.LongForm || Header.Length >= 0x3F)
            {
                output.Write((ushort) (Header.Code << 6 | 0x3F));
                output.Write(Header.Length);
            }
            else
            {
                output.Write((ushort) (Header.Code << 6 | Header.Length));
            }
            output.Write(body.ToArray());
        }

        private TagBody CreateBody()
        {
            switch (Header.Code)
            {
                case 69:
                    return new FileAttributes(this);
                case 76:
                    return new SymbolClass(this);
                case 82:
                    return new DoAbc(this);
                case 87:
                    return new DefineBinaryData(this);
                default:
                    // SymbolClass keeps a body's bytes unparsed, which is all any other tag needs.
                    return new SymbolClass(this);
            }
        }
    }
}
