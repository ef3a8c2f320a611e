/*
 * The -cpr output: every string constant of every bytecode tag's constant pool, one a line, in
 * pool order (the implied empty entry 0 left out).
 */
using System.IO;
using System.Linq;
using System.Text;
using SwfLibrary;

namespace SwfPostprocessor.UnityCompiler
{
    public class StringConstantPrinter
    {
        public StringConstantPrinter(SwfFormat swf, Stream output)
        {
            var writer = new StreamWriter(output, new UTF8Encoding(false));
            foreach (var abc in swf.AbcBlocks)
            {
                foreach (var constant in abc.Strings.Skip(1))
                {
                    writer.WriteLine(constant);
                }
            }
            writer.Flush();
        }
    }
}
