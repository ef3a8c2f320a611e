/*
 * Main rewrite mode, chosen by -upp or -unity-postpro. Run reads the movie and compiles it with
 * CompilerUnity using the options from the arguments. It then replaces binary-data tags with
 * DefineBinaryTagReplacer and writes the result with the chosen compression to the -o path or over
 * the input. Both rewrites change the same in-memory swf before it is written, and the output is
 * opened only after the input is fully read.
 */
using System.Collections.Generic;
using SwfLibrary;
using SwfLibrary.Types.Header;
using SwfPostprocessor.UnityCompiler;

namespace SwfPostprocessor.Configuration
{
    public class SwfPostProcessorRunConfigurationUpp : SwfPostProcessorRunConfigurationBase
    {
        public ModifierMode ModifierMode = ModifierMode.New;
        public bool NativeSkip = false;
        public bool RemoveMopsWorkaround = false;
        /// <summary>
        /// Without a -c flag this keeps the enum's default value.
        /// </summary>
        public SwfCompression Compression;

        public SwfPostProcessorRunConfigurationUpp()
        {
            ConfigurationFlags = new List<string>
            {
                "-upp",
                "-unity-postpro",
            };
        }

        public override void Run()
        {
            PrintStart("UPP");
            var swf = OpenSwfFormat();
            var unityCompiler = new CompilerUnity(swf, ModifierMode, NativeSkip, RemoveMopsWorkaround);
            unityCompiler.Compile();
            var tagReplacer = new DefineBinaryTagReplacer(swf);
            tagReplacer.Replace();
            var output = GetFileOutput();
            swf.Write(output, Compression);
            CloseFileOutput(output);
        }

        public override void ParseArgs(IList<string> args)
        {
            SetPathSwfFromArgs(args);
            SetPathOutputFromArgs(args);
            // Every argument is scanned, so a later compression flag overrides an earlier one;
            // e.g. -czlib -cnone gives None.
            foreach (var arg in args)
            {
                switch (arg)
                {
                    case "-czlib":
                        Compression = SwfCompression.Zlib;
                        break;
                    case "-clzma":
                        Compression = SwfCompression.Lzma;
                        break;
                    case "-cnone":
                        Compression = SwfCompression.None;
                        break;
                    // This is also the field's initial value, so -mnew alone changes nothing.
                    case "-mnew":
                        ModifierMode = ModifierMode.New;
                        break;
                    case "-11dot2":
                        RemoveMopsWorkaround = true;
                        break;
                    case "-nativeskip":
                        NativeSkip = true;
                        break;
                }
            }
        }
    }
}
