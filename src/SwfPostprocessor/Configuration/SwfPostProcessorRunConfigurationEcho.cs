/*
 * Echo mode, chosen by -e or -echo: it prints a start line and then the argument that follows the
 * flag, without opening any movie.
 */
using System;
using System.Collections.Generic;

namespace SwfPostprocessor.Configuration
{
    public class SwfPostProcessorRunConfigurationEcho : SwfPostProcessorRunConfigurationBase
    {
        private string _echoString;

        public SwfPostProcessorRunConfigurationEcho()
        {
            ConfigurationFlags = new List<string>
            {
                "-e",
                "-echo"
            };
        }

        public override void Run()
        {
            PrintStart("Echo");
            Console.WriteLine(_echoString);
        }

        public override void ParseArgs(IList<string> args)
        {
            // The argument right after the matched flag; e.g. "-e hello" prints hello.
            _echoString = args[RunConfigFlagIndex + 1];
        }
    }
}
