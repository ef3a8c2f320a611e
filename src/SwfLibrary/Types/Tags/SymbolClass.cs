/*
 * Passes a symbol-class tag body through without parsing it. Reading copies as many bytes as the
 * parent header's length, and writing emits them unchanged.
 */
using System.IO;

namespace SwfLibrary.Types.Tags
{
    /// <summary>
    /// Keeps the raw body of a SymbolClass tag
    /// </summary>
    public class SymbolClass : TagBody
    {
        protected byte[] Body;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent Tag of this TagBody</param>
        public SymbolClass(Tag parent) : base(parent)
        {
        }

        /// <summary>
        /// Read From Stream
        /// </summary>
        /// <param name="input">The BinaryReader to read from</param>
        public override void ReadExternal(BinaryReader input)
        {
            // If the stream ends early, ReadBytes returns fewer bytes and Body is simply shorter.
            Body = input.ReadBytes(_parent.Header.Length);
        }

        /// <summary>
        /// Write To Stream
        /// </summary>
        /// <param name="output">The BinaryWriter to write to</param>
        public override void WriteExternal(BinaryWriter output)
        {
            output.Write(Body);
        }
    }
}
