/*
 * How the part of a movie after its 8-byte header is stored: CWS (zlib), ZWS (LZMA) or FWS (plain).
 */
namespace SwfLibrary.Types.Header
{
    public enum SwfCompression
    {
        Zlib,
        Lzma,
        None
    }
}
