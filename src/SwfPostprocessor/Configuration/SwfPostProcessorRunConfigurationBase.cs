/*
 * Base for the run modes, plus the factory that picks one. GetFromArgs builds one instance of each
 * mode and asks each whether one of its flags appears in the arguments. It calls ParseArgs on the
 * first match and returns it, or returns a usage-only mode. The matched flag's index is kept so
 * the input path can be read from the next argument. Helpers parse the input movie and open the
 * output file, which falls back to the input path when no -o is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SwfLibrary;
using SwfLibrary.Types.Header;

namespace SwfPostprocessor.Configuration
{
    public class SwfPostProcessorRunConfigurationBase
    {
        /// <summary>
        /// Set only by GetFromArgs, to the mode list it built most recently.
        /// </summary>
        private static List<SwfPostProcessorRunConfigurationBase> _configurations;

        /// <summary>
        /// Creates a new SwfPostprocessorRunConfigurationBase object so
        /// that we don't have null problems.
        /// </summary>
        protected SwfPostProcessorRunConfigurationBase()
        {
            PathSwf = string.Empty;
            PathOutput = string.Empty;
        }

        /// <summary>
        /// Each mode sets these in its constructor; CheckArgsForConfigType reads them.
        /// </summary>
        protected IList<string> ConfigurationFlags;

        public int RunConfigFlagIndex { get; private set; }
        public string PathOutput { get; private set; }
        public string PathSwf { get; private set; }

        public virtual void ParseArgs(IList<string> args) { }
        public virtual void Run() { }

        protected bool CheckArgsForConfigType(IList<string> args)
        {
            // Flags are tried in the mode's own order and must match exactly; e.g. with -d and
            // -dasm and args "-dasm a.swf", the index 0 is recorded.
            foreach (var configurationFlag in ConfigurationFlags.Where(args.Contains))
            {
                RunConfigFlagIndex = args.IndexOf(configurationFlag);
                return true;
            }
            return false;
        }

        public void SetPathSwfFromArgs(IList<string> args)
        {
            // With nothing after the flag, PathSwf stays empty and OpenSwfFormat throws later.
            if (args.Count > RunConfigFlagIndex + 1)
                PathSwf = args[RunConfigFlagIndex + 1];
        }

        public void SetPathOutputFromArgs(IList<string> args)
        {
            for (var i = 0; i < args.Count; i++)
            {
                var arg = args[i];
                // Only the first -o or -output counts.
                if (arg != "-o" && arg != "-output")
                    continue;

                PathOutput = args[i + 1];
                return;
            }
            PathOutput = string.Empty;
        }

        protected SwfFormat OpenSwfFormat()
        {
            var swf = new SwfFormat();
            if (string.IsNullOrEmpty(PathSwf))
            {
                throw new ArgumentException("Invalid path to SWF : can't be null");
            }
            // The movie is parsed completely and the file closed before any output is opened, so a
            // mode may write over the same path.
            var input = File.Open(PathSwf, FileMode.Open, FileAccess.Read);
            try
            {
                swf.Read(input);
            }
            finally
            {
                input.Close();
                input.Dispose();
            }
            return swf;
        }

        public static SwfPostProcessorRunConfigurationBase GetFromArgs(IList<string> args)
        {
            var configurations = new List<SwfPostProcessorRunConfigurationBase>
            {
                new SwfPostProcessorRunConfigurationDasm(),
                new SwfPostProcessorRunConfigurationUDasm(),
                new SwfPostProcessorRunConfigurationEcho(),
                new SwfPostProcessorRunConfigurationPrintConstants(),
                new SwfPostProcessorRunConfigurationUpp(),
                new SwfPostProcessorRunConfigurationDefineBinaryTagVerifier()
            };
            _configurations = configurations;

            if (args.Count > 0)
            {
                // Modes are checked in list order, so when flags of two modes are both present,
                // the earlier one in the list wins; e.g. -d beats -upp.
                foreach (var runConfiguration in _configurations.Where(runConfiguration => runConfiguration.CheckArgsForConfigType(args)))
                {
                    runConfiguration.ParseArgs(args);
                    return runConfiguration;
                }
            }

            // Also returned for an empty argument list; its Run prints usage.
            return new SwfPostProcessorRunConfigurationNone();
        }
        #region Helpers
        protected FileStream GetFileOutput()
        {
            // FileMode.Create truncates an existing file, so without -o the input movie itself is
            // overwritten.
            var stream = File.Open(PathOutput != string.Empty
                    ? PathOutput
                    : PathSwf,
                FileMode.Create,
                FileAccess.Write);
            return stream;
        }

        protected void CloseFileOutput(FileStream fileOutput)
        {
            fileOutput.Close();
            fileOutput.Dispose();
        }

        protected void PrintStart(string modeName)
        {
            Console.WriteLine("Starting : {0}", modeName);
        }
        #endregion
    }
}
