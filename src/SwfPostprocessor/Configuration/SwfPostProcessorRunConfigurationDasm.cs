/*
 * Disassembly mode, chosen by -d or -dasm. It reads the movie and parses it with DisassemblerAs3C
 * using the options gathered from the arguments. The listing goes to the console, or to a file
 * when -o is given. The option fields keep their defaults unless ParseArgs sees -na, -nb or -cd.
 */
using System.Collections.Generic;
using SwfLibrary;
using SwfPostprocessor.Dissassembler;

namespace SwfPostprocessor.Configuration
{
    public class SwfPostProcessorRunConfigurationDasm : SwfPostProcessorRunConfigurationBase
    {
        public string ClassDef = string.Empty;
        public bool EmitBodyInfo = true;
        public bool EmitAddressInfo = true;

        public SwfPostProcessorRunConfigurationDasm()
        {
            ConfigurationFlags = new List<string>
            {
                "-d",
                "-dasm"
            };
        }
        public override void Run()
        {
            PrintStart("Dasm");
            var swf = OpenSwfFormat();
            var dasm = new DisassemblerAs3C();
            dasm.Parse(swf, ClassDef, EmitBodyInfo, EmitAddressInfo);

            // PathOutput is empty unless -o or -output was given, so the input-path fallback in
            // GetFileOutput is never reached here.
            if (string.Empty == PathOutput)
            {
                dasm.EmitToConsole();
            }
            else
            {
                var output = GetFileOutput();
                dasm.EmitToStream(output);
                CloseFileOutput(output);
            }
        }

        public override void ParseArgs(IList<string> args)
        {
            SetPathSwfFromArgs(args);
            SetPathOutputFromArgs(args);
            // The loop also visits the input path and the -o value; they match no case and are
            // ignored.
            for (var i = 0; i < args.Count; i++)
            {
                var arg = args[i];
                switch (arg)
                {
                    case "-na":
                        EmitAddressInfo = false;
                        break;
                    case "-cd":
                        // Takes the next argument as the class definition and skips past it.
                        ClassDef = args[++i];
                        break;
                    case "-nb":
                        EmitBodyInfo = false;
                        break;
                }
            }
        }
    }
}
