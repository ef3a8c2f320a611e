/*
 * The -vb report: for each DefineBinaryData tag, its position among the tags and its payload
 * length, and for a payload that is itself a movie, its signature, version and tag count, or why
 * it did not read.
 */
using System;
using System.IO;
using SwfLibrary;
using SwfLibrary.Types.Tags;

namespace SwfPostprocessor.UnityCompiler
{
    public class DefineBinaryTagPrinter
    {
        public DefineBinaryTagPrinter(SwfFormat swf)
        {
            for (var i = 0; i < swf.Tags.Count; i++)
            {
                var binary = swf.Tags[i].Body as DefineBinaryData;
                if (binary == null)
                {
                    continue;
                }

                Console.WriteLine("DefineBinaryData at tag {0} : {1} bytes", i, binary.Data.Length);
                if (!SwfFormat.HasSignature(binary.Data))
                {
                    continue;
                }

                var inner = new SwfFormat();
                try
                {
                    inner.Read(new MemoryStream(binary.Data));
                    Console.WriteLine("  movie : {0} version {1}, {2} tags", inner.Header.Signature, inner.Version,
                                      inner.Tags.Count);
                }
                catch (Exception e)
                {
                    Console.WriteLine("  movie failed to read : {0}", e.Message);
                }
            }
        }
    }
}
