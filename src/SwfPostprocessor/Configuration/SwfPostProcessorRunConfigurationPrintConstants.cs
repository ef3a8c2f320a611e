/*
 * Constant-printing mode, chosen by -cpr. It reads the movie and has StringConstantPrinter write
 * to the output file, which is the input path itself when -o is absent.
 */
using System.Collections.Generic;
using SwfLibrary;
using SwfPostprocessor.UnityCompiler;

namespace SwfPostprocessor.Configuration
{
    public class SwfPostProcessorRunConfigurationPrintConstants : SwfPostProcessorRunConfigurationBase
    {
        public SwfPostProcessorRunConfigurationPrintConstants()
        {
            ConfigurationFlags = new List<string>
            {
                "-cpr",
            };
        }

        public override void ParseArgs(IList<string> args)
        {
            SetPathSwfFromArgs(args);
            SetPathOutputFromArgs(args);
        }

        public override void Run()
        {
            PrintStart("ConstantPrinter");
            var swf = OpenSwfFormat();
            // Opened only after OpenSwfFormat has read and closed the input, so overwriting the
            // input path cannot truncate it before it is read.
            var output = GetFileOutput();
            new StringConstantPrinter(swf, output);
            CloseFileOutput(output);
        }
    }
}
