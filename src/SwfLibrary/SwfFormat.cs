/*
 * A whole movie: reads the 8-byte header, then the rest, which is plain (FWS), zlib (CWS) or LZMA
 * (ZWS: a 4-byte compressed length and 5 LZMA property bytes come before the data), then the frame
 * header and the tags up to the end tag. Write lays the movie out again in the compression asked
 * for, with the file length and every tag length taken from what is written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Text;
using SharpCompress.Compressors.LZMA;
using SwfLibrary.Abc;
using SwfLibrary.Types.Header;
using SwfLibrary.Types.Tags;

namespace SwfLibrary
{
    public class SwfFormat
    {
        public SwfHeader Header = new SwfHeader();
        public List<Tag> Tags = new List<Tag>();

        /// <summary>
        /// The compression the movie was read (or last written) with.
        /// </summary>
        public SwfCompression Compression { get; private set; }

        /// <summary>
        /// The bytecode block of every DoAbc tag, in tag order.
        /// </summary>
        public IEnumerable<Abc46> AbcBlocks
        {
            get { return Tags.Select(t => t.Body).OfType<DoAbc>().Select(d => d.Abc); }
        }

        public byte Version
        {
            get { return Header.Version; }
            set { Header.Version = value; }
        }

        /// <summary>
        /// True when data starts with one of the three movie signatures.
        /// </summary>
        public static bool HasSignature(byte[] data)
        {
            if (data == null || data.Length < 8 || data[1] != 'W' || data[2] != 'S')
            {
                return false;
            }
            return data[0] == 'F' || data[0] == 'C' || data[0] == 'Z';
        }

        public void Read(Stream stream)
        {
            var input = new BinaryReader(stream);
            Header.Signature = Encoding.ASCII.GetString(input.ReadBytes(3));
            Header.Version = input.ReadByte();
            Header.FileLength = input.ReadUInt32();
            var bodyLength = (int) Header.FileLength - 8;

            byte[] body;
            switch (Header.Signature)
            {
                case "FWS":
                    Compression = SwfCompression.None;
                    body = input.ReadBytes(bodyLength);
                    break;
                case "CWS":
                    Compression = SwfCompression.Zlib;
                    body = ReadAll(new ZLibStream(stream, CompressionMode.Decompress));
                    break;
                case "ZWS":
                    Compression = SwfCompression.Lzma;
                    var compressedLength = input.ReadUInt32();
                    var properties = input.ReadBytes(5);
                    body = ReadAll(new LzmaStream(properties, stream, compressedLength, bodyLength));
                    break;
                default:
                    throw new InvalidDataException("Not a SWF movie: signature " + Header.Signature);
            }

            var reader = new BinaryReader(new MemoryStream(body));
            Header.ReadExternal(reader);
            Tags.Clear();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var tag = new Tag();
                tag.ReadExternal(reader);
                Tags.Add(tag);
                if (tag.Header.Code == Tag.End)
                {
                    break;
                }
            }
        }

        public void Write(Stream stream, SwfCompression compression)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            Header.WriteExternal(writer);
            foreach (var tag in Tags)
            {
                tag.WriteExternal(writer);
            }
            var bytes = body.ToArray();

            Compression = compression;
            Header.Signature = compression == SwfCompression.Zlib ? "CWS"
                : compression == SwfCompression.Lzma ? "ZWS" : "FWS";
            Header.FileLength = (uint) bytes.Length + 8;

            var output = new BinaryWriter(stream);
            output.Write(Encoding.ASCII.GetBytes(Header.Signature));
            output.Write(Header.Version);
            output.Write(Header.FileLength);
            switch (compression)
            {
                case SwfCompression.None:
                    output.Write(bytes);
                    break;
                case SwfCompression.Zlib:
                    using (var zlib = new ZLibStream(stream, CompressionLevel.Optimal, true))
                    {
                        zlib.Write(bytes, 0, bytes.Length);
                    }
                    break;
                case SwfCompression.Lzma:
                    var data = new MemoryStream();
                    byte[] properties;
                    using (var lzma = new LzmaStream(LzmaEncoderProperties.Default, false, data))
                    {
                        lzma.Write(bytes, 0, bytes.Length);
                        properties = lzma.Properties;
                    }
                    var compressed = data.ToArray();
                    output.Write((uint) compressed.Length);
                    output.Write(properties);
                    output.Write(compressed);
                    break;
            }
            output.Flush();
        }

        private static byte[] ReadAll(Stream decompressor)
        {
            var result = new MemoryStream();
            decompressor.CopyTo(result);
            return result.ToArray();
        }
    }
}
