/*
 * Disassembly mode chosen by -udasm. It takes the input path after the flag, reads the movie and
 * hands it to UnityDisassembler.DisassembleSwf; it parses no -o and opens no output file.
 */
using System.Collections.Generic;
using SwfLibrary;
using SwfPostprocessor.UnityPrintDisassembler;

namespace SwfPostprocessor.Configuration
{
    public class SwfPostProcessorRunConfigurationUDasm : SwfPostProcessorRunConfigurationBase
    {
        public SwfPostProcessorRunConfigurationUDasm()
        {
            ConfigurationFlags = new List<string>
            {
                "-udasm"
            };
        }

        public override void ParseArgs(IList<string> args)
        {
            SetPathSwfFromArgs(args);
        }

        public override void Run()
        {
            PrintStart("UDasm");
            var udasm = new UnityDisassembler();
            udasm.DisassembleSwf(OpenSwfFormat());
        }
    }
}
