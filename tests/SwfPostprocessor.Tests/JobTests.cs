/*
 * Runs several command-line modes of the postprocessor end to end. TestMovies.Run or RunProgram
 * executes the mode the arguments pick and returns everything it printed. Each test then checks
 * that text, or reloads the movies the mode wrote with TestMovies.Load and inspects them. Output
 * files always go to fresh temporary paths, so tests never read each other's results, and the
 * committed movies are copied before any run that overwrites its input.
 */
using System.IO;
using System.Linq;
using SwfLibrary;
using SwfLibrary.Types.Header;
using SwfLibrary.Types.Tags;
using Xunit;

namespace SwfPostprocessor.Tests
{
    public class JobTests
    {
        [Fact]
        public void UDasmPrintsEachBodyWithItsStackFiguresAndBlocks()
        {
            var output = TestMovies.Run("-udasm", TestMovies.Movie);

            Assert.StartsWith("Starting : UDasm", output);
            // Carriage returns are stripped so the three-line match holds whether the console
            // wrote \r\n or \n. "stored 1 computed 5" shows the listing gives both the figure read
            // from the movie and the one the tool works out.
            Assert.Contains("Method body : Main/run\nMax stack : stored 1 computed 5\nBegin cfg", output.Replace("\r", ""));
            Assert.Contains("###Basic Block : 1:4 : stack : 4", output);
            Assert.Contains("    callpropvoid trace 1", output);
            Assert.Contains("Method body : Helper/work", output);
        }

        [Fact]
        public void DasmListsClassesAndHonoursItsOptions()
        {
            var all = TestMovies.Run("-d", TestMovies.Movie);
            Assert.Contains("class Main", all);
            Assert.Contains("class Helper", all);
            Assert.Contains("script 0", all);
            Assert.Contains("  maxstack 1 locals 2 initscope 0 maxscope 2", all);
            Assert.Contains("    22:    pushstring \"hello\"", all);

            // Filtered to class Main with -na and -nb, the listing must lack Helper and every
            // maxstack line. Each instruction follows a line break with only indentation, without
            // the "22:" offset seen in the full listing.
            var main = TestMovies.Run("-dasm", TestMovies.Movie, "-cd", "Main", "-na", "-nb");
            Assert.Contains("class Main", main);
            Assert.DoesNotContain("Helper", main);
            Assert.DoesNotContain("maxstack", main);
            Assert.Contains("\n    pushstring \"hello\"", main);

            var path = TestMovies.TempPath();
            // With -o the listing goes to the file and the console shows no class lines. The file
            // must equal the full console listing from class Main onward, so any text before the
            // first class stays on the console.
            Assert.DoesNotContain("class", TestMovies.Run("-d", TestMovies.Movie, "-o", path));
            Assert.Equal(all.Substring(all.IndexOf("class Main")), File.ReadAllText(path));
        }

        [Fact]
        public void UppRaisesMaxStackAndWritesTheChosenCompressionToTheOutput()
        {
            var input = TestMovies.TempPath();
            // Copied first because the later run without -o overwrites its input, and the
            // committed movie must stay intact for the other tests.
            File.Copy(TestMovies.Movie, input);
            var output = TestMovies.TempPath();

            TestMovies.Run("-upp", input, "-o", output, "-clzma");

            // With -o given, the input file keeps every byte.
            Assert.Equal(File.ReadAllBytes(TestMovies.Movie), File.ReadAllBytes(input));
            var swf = TestMovies.Load(output);
            Assert.Equal(SwfCompression.Lzma, swf.Compression);
            Assert.Equal(15, swf.Version);
            var bodies = TestMovies.FirstAbc(swf).MethodBodies;
            // Body 3 is Main/run, which stored 1 while the -udasm listing computed 5, so the pass
            // raises it to 5.
            Assert.Equal(5u, bodies[3].MaxStack);
            // A stored figure above the computed one stays.
            Assert.Equal(2u, bodies[6].MaxStack);

            // Without -o the input is overwritten, in zlib when no -c flag is given.
            TestMovies.Run("-unity-postpro", input);
            // Reloading the overwritten input shows zlib is the compression used when no -c flag
            // is given.
            Assert.Equal(SwfCompression.Zlib, TestMovies.Load(input).Compression);
        }

        [Fact]
        public void UppCompilesTheMovieEmbeddedInDefineBinaryData()
        {
            var output = TestMovies.TempPath();
            TestMovies.Run("-upp", TestMovies.Movie, "-o", output);

            // The movie holds two DefineBinaryData tags: the first carries a movie, the second
            // plain text.
            var binaries = TestMovies.Load(output).Tags.Select(t => t.Body).OfType<DefineBinaryData>().ToList();
            var inner = new SwfFormat();
            // Only binaries[0] is parsed as a movie; binaries[1] is checked as raw ASCII below,
            // and it must come through unchanged.
            inner.Read(new MemoryStream(binaries[0].Data));
            Assert.Equal(SwfCompression.None, inner.Compression);
            // The embedded movie comes back uncompressed, with its own body 3 raised to 2.
            Assert.Equal(2u, TestMovies.FirstAbc(inner).MethodBodies[3].MaxStack);
            Assert.Equal("plain data, not a movie", System.Text.Encoding.ASCII.GetString(binaries[1].Data));
        }

        /// <summary>
        /// Helper.work of mops.swf holds li8; its stored max stack is set to 0, below the 1 it needs.
        /// </summary>
        private static string MopsMovieWithLowMaxStack()
        {
            var swf = TestMovies.Load(TestMovies.Mops);
            // Giving body 6 a figure below its need leaves the compile pass something to raise, so
            // a run that skipped the body shows up as a leftover 0.
            TestMovies.FirstAbc(swf).MethodBodies[6].MaxStack = 0;
            var path = TestMovies.TempPath();
            using (var output = File.Create(path))
            {
                swf.Write(output, SwfCompression.None);
            }
            return path;
        }

        [Fact]
        public void NativeSkipLeavesMopsBodiesAsRead()
        {
            var input = MopsMovieWithLowMaxStack();
            var skipped = TestMovies.TempPath();
            var compiled = TestMovies.TempPath();

            // Both runs read the same altered input and differ only in -nativeskip.
            TestMovies.Run("-upp", input, "-o", skipped, "-nativeskip");
            TestMovies.Run("-upp", input, "-o", compiled);

            var skippedBodies = TestMovies.FirstAbc(TestMovies.Load(skipped)).MethodBodies;
            // Under -nativeskip body 6 keeps its 0, while body 3 is still raised to 5, so the skip
            // reaches body 6 but not body 3.
            Assert.Equal(0u, skippedBodies[6].MaxStack);
            Assert.Equal(5u, skippedBodies[3].MaxStack);
            Assert.Equal(1u, TestMovies.FirstAbc(TestMovies.Load(compiled)).MethodBodies[6].MaxStack);
        }

        [Fact]
        public void MopsWorkaroundWritesVersion14Unless11Dot2()
        {
            var workaround = TestMovies.TempPath();
            var flash11Dot2 = TestMovies.TempPath();
            var noMops = TestMovies.TempPath();

            TestMovies.Run("-upp", TestMovies.Mops, "-o", workaround);
            TestMovies.Run("-upp", TestMovies.Mops, "-o", flash11Dot2, "-11dot2");
            TestMovies.Run("-upp", TestMovies.Movie, "-o", noMops);

            // mops.swf comes out at version 14 by default. With -11dot2, or for movie.swf, which
            // the test treats as having no mops, the version stays 15.
            Assert.Equal(14, TestMovies.Load(workaround).Version);
            Assert.Equal(15, TestMovies.Load(flash11Dot2).Version);
            Assert.Equal(15, TestMovies.Load(noMops).Version);
        }

        [Fact]
        public void ConstantPrinterWritesEveryStringConstant()
        {
            var path = TestMovies.TempPath();
            TestMovies.Run("-cpr", TestMovies.Movie, "-o", path);

            // The lines expected follow the movie's string constants in order, one per line.
            Assert.Equal(new[] {"", "Main", "Helper", "run", "work", "trace", "Object", "count", "hello", "Main/run",
                                "Helper/work", "Meta", "key", "value"}, File.ReadAllLines(path));

            // Without -o the listing goes to the console and the movie is left as it was.
            File.Copy(TestMovies.Movie, path, true);
            TestMovies.Run("-cpr", path);
            // Printing constants without -o must leave the movie's bytes as they were, unlike -upp
            // without -o.
            Assert.Equal(File.ReadAllBytes(TestMovies.Movie), File.ReadAllBytes(path));
        }

        [Fact]
        public void VerifyBinaryReportsEmbeddedMovieAndPlainData()
        {
            var output = TestMovies.Run("-vb", TestMovies.Movie).Replace("\r", "");

            // Tag indices are zero-based: the two DefineBinaryData tags sit at 4 and 5, with 193
            // and 23 bytes. Only the first parses as a movie, reported with its FWS signature,
            // version 10 and 4 tags.
            Assert.Contains("DefineBinaryData at tag 4 : 193 bytes\n  movie : FWS version 10, 4 tags\n" +
                            "DefineBinaryData at tag 5 : 23 bytes\n", output);
        }

        [Fact]
        public void EchoUsageAndErrors()
        {
            // Echo prints its banner and then its argument. No arguments and an unknown mode both
            // fall back to the usage text.
            Assert.Equal("Starting : Echo\nhello\n", TestMovies.Run("-e", "hello").Replace("\r", ""));
            Assert.StartsWith("Usage : -upp", TestMovies.Run());
            Assert.StartsWith("Usage : -upp", TestMovies.Run("-unknown", "a.swf"));

            // RunProgram goes through Program.Main, so failures come out as printed text rather
            // than exceptions. A missing file prints an error and still reaches the Done total,
            // and -udasm with no path is reported as an unexpected error.
            var missing = TestMovies.RunProgram("-vb", "no-such-movie.swf");
            Assert.Contains("Error: Could not find file", missing);
            Assert.Contains("Done : Total:", missing);
            Assert.Contains("Unexpected error: Invalid path to SWF : can't be null", TestMovies.RunProgram("-udasm"));
        }
    }
}
