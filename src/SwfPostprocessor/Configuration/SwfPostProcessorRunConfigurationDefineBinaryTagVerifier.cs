/*
 * Binary-data check mode, chosen by -vb or -verifybinary. It takes the input path after the flag,
 * reads the movie and passes it to DefineBinaryTagPrinter; no output file is used.
 */
using System.Collections.Generic;
using SwfLibrary;
using SwfPostprocessor.UnityCompiler;

namespace SwfPostprocessor.Configuration
{
    public class SwfPostProcessorRunConfigurationDefineBinaryTagVerifier : SwfPostProcessorRunConfigurationBase
    {
        public SwfPostProcessorRunConfigurationDefineBinaryTagVerifier()
        {
            ConfigurationFlags = new List<string>
            {
                "-vb",
                "-verifybinary"
            };
        }
        public override void ParseArgs(IList<string> args)
        {
            SetPathSwfFromArgs(args);
        }

        public override void Run()
        {
            PrintStart("VerifyBinary");
            var swf = OpenSwfFormat();
            // The instance is discarded; constructing it is the only call made.
            new DefineBinaryTagPrinter(swf);
        }
    }
}
