/*
 * The movie header: signature, version and file length (stored uncompressed), then the frame-size
 * RECT, frame rate and frame count (the start of the part that may be compressed). The RECT is
 * written with the bit width it was read with, or wider if a changed value needs it.
 */
using System;
using System.IO;
using SwfLibrary.Types.Tags;
using SwfLibrary.Utils;

namespace SwfLibrary.Types.Header
{
    public class SwfHeader
    {
        public string Signature;
        public byte Version;
        public uint FileLength;
        public int XMin, XMax, YMin, YMax;
        public ushort FrameRate;
        public ushort FrameCount;
        private int _rectBits;

        public void ReadExternal(BinaryReader input)
        {
            Primitives.ResetBuffer();
            _rectBits = (int) Primitives.ReadUB(input, 5);
            XMin = Primitives.ReadSB(input, _rectBits);
            XMax = Primitives.ReadSB(input, _rectBits);
            YMin = Primitives.ReadSB(input, _rectBits);
            YMax = Primitives.ReadSB(input, _rectBits);
            Primitives.ResetBuffer();
            FrameRate = input.ReadUInt16();
            FrameCount = input.ReadUInt16();
        }

        public void WriteExternal(BinaryWriter output)
        {
            _rectBits = Math.Max(_rectBits, Math.Max(Math.Max(BitUtil.LengthSb(XMin), BitUtil.LengthSb(XMax)),
                                                     Math.Max(BitUtil.LengthSb(YMin), BitUtil.LengthSb(YMax))));
            Primitives.ResetBuffer();
            Primitives.WriteUB(output, (uint) _rectBits, 5);
            Primitives.WriteUB(output, (uint) XMin, _rectBits);
            Primitives.WriteUB(output, (uint) XMax, _rectBits);
            Primitives.WriteUB(output, (uint) YMin, _rectBits);
            Primitives.WriteUB(output, (uint) YMax, _rectBits);
            Primitives.FlushBits(output);
            output.Write(FrameRate);
            output.Write(FrameCount);
        }
    }
}
