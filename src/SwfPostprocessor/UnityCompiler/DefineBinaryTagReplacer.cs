/*
 * Runs the -upp rewrite on every movie embedded in a DefineBinaryData tag and writes it back into
 * the tag in the compression it was read with. A payload that is not a movie, or does not read as
 * one, stays as it is.
 */
using System;
using System.IO;
using System.Linq;
using SwfLibrary;
using SwfLibrary.Types.Tags;

namespace SwfPostprocessor.UnityCompiler
{
    public class DefineBinaryTagReplacer
    {
        private readonly SwfFormat _swf;

        public DefineBinaryTagReplacer(SwfFormat swf)
        {
            _swf = swf;
        }

        public void Replace()
        {
            foreach (var binary in _swf.Tags.Select(t => t.Body).OfType<DefineBinaryData>())
            {
                if (!SwfFormat.HasSignature(binary.Data))
                {
                    continue;
                }

                var inner = new SwfFormat();
                try
                {
                    inner.Read(new MemoryStream(binary.Data));
                }
                catch (Exception)
                {
                    continue;
                }

                new CompilerUnity(inner, ModifierMode.New, false, false).Compile();
                var output = new MemoryStream();
                inner.Write(output, inner.Compression);
                binary.Data = output.ToArray();
            }
        }
    }
}
