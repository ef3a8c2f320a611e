/*
 * Constant-printing mode, chosen by -cpr. It reads the movie and has StringConstantPrinter write
 * to the output file given by -o, or to the console when -o is absent.
 */
using System;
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
            if (string.Empty == PathOutput)
            {
                new StringConstantPrinter(swf, Console.OpenStandardOutput());
                return;
            }
            var output = GetFileOutput();
            new StringConstantPrinter(swf, output);
            CloseFileOutput(output);
        }
    }
}
