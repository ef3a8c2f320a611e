/*
 * Base of every tag body. Tag hands a body a reader over exactly its own bytes, and measures what
 * WriteExternal writes to set the header length.
 */
using System.IO;

namespace SwfLibrary.Types.Tags
{
    public abstract class TagBody
    {
        protected Tag _parent;

        protected TagBody(Tag parent)
        {
            _parent = parent;
        }

        public abstract void ReadExternal(BinaryReader input);

        public abstract void WriteExternal(BinaryWriter output);
    }
}
