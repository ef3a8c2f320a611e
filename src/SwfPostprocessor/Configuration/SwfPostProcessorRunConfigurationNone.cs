/*
 * Fallback mode returned when no flag matches; it ignores the arguments and prints only the usage
 * line.
 */
using System;
using System.Collections.Generic;

namespace SwfPostprocessor.Configuration
{
    public class SwfPostProcessorRunConfigurationNone : SwfPostProcessorRunConfigurationBase
    {
        public override void Run()
        {
            Console.WriteLine("Usage : -upp [inputfile] -o [outputfile] -c[zlib/lzma/none] ");
        }

        public override void ParseArgs(IList<string> args)
        {
        }
    }
}
