/*
 * Shared by the tests: the committed test movies (written by shared/make_swf.py: Data/movie.swf
 * as it comes, Data/mops.swf with --mops), temporary paths, reading a movie and running a mode
 * with the console captured. Tests run one at a time since they share the console.
 */
using System;
using System.IO;
using System.Linq;
using SwfLibrary;
using SwfLibrary.Abc;
using SwfPostprocessor;
using SwfPostprocessor.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwfPostprocessor.Tests
{
    public static class TestMovies
    {
        public static string Movie
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data", "movie.swf"); }
        }

        public static string Mops
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data", "mops.swf"); }
        }

        public static string TempPath()
        {
            return Path.Combine(Path.GetTempPath(), "swfpp-" + Guid.NewGuid() + ".swf");
        }

        public static SwfFormat Load(string path)
        {
            var swf = new SwfFormat();
            using (var input = File.OpenRead(path))
            {
                swf.Read(input);
            }
            return swf;
        }

        public static Abc46 FirstAbc(SwfFormat swf)
        {
            return swf.AbcBlocks.First();
        }

        /// <summary>
        /// Runs the mode the arguments pick, as Program does, and gives what it printed.
        /// </summary>
        public static string Run(params string[] args)
        {
            return Capture(() => SwfPostProcessorRunConfigurationBase.GetFromArgs(args).Run());
        }

        public static string RunProgram(params string[] args)
        {
            return Capture(() => Program.Main(args));
        }

        private static string Capture(Action action)
        {
            Program.InitUtils();
            var output = new StringWriter();
            var standardOut = Console.Out;
            var standardError = Console.Error;
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(standardOut);
                Console.SetError(standardError);
            }
            return output.ToString();
        }
    }
}
