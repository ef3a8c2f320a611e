/*
 * Checks that SwfFormat reading and writing preserve a movie. Each compression gives back its
 * signature, the version and the tag codes, and the movie rewrites to identical uncompressed
 * bytes. A plain movie rewrites to its original bytes except for one flag bit, and editing one max
 * stack changes exactly one byte.
 */
using System.IO;
using System.Linq;
using SwfLibrary;
using SwfLibrary.Types.Header;
using SwfLibrary.Types.Tags;
using Xunit;

namespace SwfPostprocessor.Tests
{
    public class SwfFormatTests
    {
        /// <summary>
        /// Returns the whole serialized movie so that two writes can be compared by value with
        /// Assert.Equal.
        /// </summary>
        private static byte[] Write(SwfFormat swf, SwfCompression compression)
        {
            var output = new MemoryStream();
            swf.Write(output, compression);
            return output.ToArray();
        }

        [Theory]
        [InlineData(SwfCompression.Zlib, "CWS")]
        [InlineData(SwfCompression.Lzma, "ZWS")]
        [InlineData(SwfCompression.None, "FWS")]
        public void MovieKeepsVersionTagsAndBodiesThroughEachCompression(SwfCompression compression, string signature)
        {
            var swf = TestMovies.Load(TestMovies.Movie);
            var plain = Write(swf, SwfCompression.None);

            var again = new SwfFormat();
            again.Read(new MemoryStream(Write(swf, compression)));

            Assert.Equal(signature, again.Header.Signature);
            Assert.Equal(compression, again.Compression);
            Assert.Equal(15, again.Version);
            // The expected tag codes are FileAttributes 69, SetBackgroundColor 9, DoABC 82,
            // SymbolClass 76, two DefineBinaryData 87, ShowFrame 1 and End 0.
            Assert.Equal(new[] {69, 9, 82, 76, 87, 87, 1, 0}, again.Tags.Select(t => (int) t.Header.Code));
            // Comparing uncompressed rewrites shows nothing was lost through the compressed form,
            // whatever bytes the compressor itself produced.
            Assert.Equal(plain, Write(again, SwfCompression.None));
        }

        [Fact]
        public void PlainMovieRoundTripsByteForByteButTheDirectBlitBit()
        {
            var original = File.ReadAllBytes(TestMovies.Movie);
            var swf = TestMovies.Load(TestMovies.Movie);
            Assert.Equal("frame1", ((DoAbc) swf.Tags[2].Body).Name);

            var written = Write(swf, SwfCompression.None);

            // FileAttributes is the first tag, its flags byte right after the 21-byte frame header
            // and the 2-byte tag header; the direct-blit bit is 0x40.
            Assert.Equal(0x08, original[23]);
            // Writing sets the direct-blit bit, so it is patched into the original before the
            // comparison, turning 0x08 into 0x48.
            original[23] |= 0x40;
            Assert.Equal(original, written);
        }

        [Fact]
        public void ChangedMaxStackIsTheOnlyChangeWritten()
        {
            var swf = TestMovies.Load(TestMovies.Movie);
            var before = Write(swf, SwfCompression.None);
            var run = TestMovies.FirstAbc(swf).MethodBodies[3];
            Assert.Equal(1u, run.MaxStack);

            run.MaxStack = 9;
            var after = Write(swf, SwfCompression.None);

            // ABC stores max stack as a variable-length u30, and both 1 and 9 fit in one byte, so
            // the length stays equal.
            Assert.Equal(before.Length, after.Length);
            Assert.Single(Enumerable.Range(0, before.Length), i => before[i] != after[i]);
            var again = new SwfFormat();
            again.Read(new MemoryStream(after));
            Assert.Equal(9u, TestMovies.FirstAbc(again).MethodBodies[3].MaxStack);
        }
    }
}
