/*
 * Runs the tool: it initialises OpCodeUtils and Translator, picks a run mode from the arguments
 * and runs it, then prints the elapsed time. An I/O failure prints only its message, while any
 * other exception also prints its stack trace. The timing line is written either way.
 */
using System;
using System.IO;
using SwfPostprocessor.Configuration;
using SwfPostprocessor.UnityCompiler.Translation;
using SwfPostprocessor.UnityCompiler.Util;

namespace SwfPostprocessor
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var startTime = DateTime.Now;
            InitUtils();
            try
            {
                var run = SwfPostProcessorRunConfigurationBase.GetFromArgs(args);
                run.Run();
            }
            catch (IOException ioe)
            {
                Console.Error.WriteLine("Error: {0}", ioe.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Unexpected error: {0}", e.Message);
                Console.Error.WriteLine("Stacktrace: {0}", e.StackTrace);
            }

            var stopTime = DateTime.Now;
            var totalTime = stopTime - startTime;

            Console.WriteLine("Done : Total: {0}sec {1}ms", (int)totalTime.TotalSeconds, totalTime.Milliseconds);
        }

        public static void InitUtils()
        {
            OpCodeUtils.Init();
            Translator.Init();
        }
    }
}
