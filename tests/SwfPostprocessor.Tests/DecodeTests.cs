using System.Collections.Generic;
using System.Linq;
using SwfLibrary.Abc;
using SwfPostprocessor.UnityCompiler.cfg;
using SwfPostprocessor.UnityCompiler.Disassembler;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Translation;
using Xunit;

namespace SwfPostprocessor.Tests
{
    /// <summary>
    /// Main.run of the test movie: a backward branch to a label op (loop), a forward iffalse, a
    /// lookupswitch with two cases, a try range ending at a jump, and its catch handler.
    /// </summary>
    public class DecodeTests
    {
        private static DisassembledMethodBody DecodeRun()
        {
            Program.InitUtils();
            var abc = TestMovies.FirstAbc(TestMovies.Load(TestMovies.Movie));
            return new MethodBodyDisassembler().Disassemble(abc.MethodBodies[3], abc);
        }

        [Fact]
        public void BranchesBecomeLabelsAndExceptionEntriesBecomeMarkers()
        {
            var items = DecodeRun().InstructionListItems;

            Assert.Equal(new[] {"L5", "L45", "L47", "L49", "L54"},
                         items.OfType<Label>().Select(l => l.Identifier));
            var jumps = items.OfType<Avm2Command>().Where(c => c.IsBranchInstruction() && !c.IsReturn());
            Assert.Equal(new object[] {"L5", "L49", "L54"}, jumps.Select(c => c.Parameters[0]));

            var lookupSwitch = items.OfType<LookupSwitchMarkerItem>().Single();
            Assert.Equal("L49", lookupSwitch.DefaultLabelId);
            Assert.Equal(new[] {"L45", "L47"}, lookupSwitch.Labels);

            var markers = items.OfType<AsExceptionMarkerItem>().Select(m => m.Markers.Single()).ToList();
            Assert.Equal(new[] {AsExceptionInfoMarkerType.From, AsExceptionInfoMarkerType.To,
                                AsExceptionInfoMarkerType.Target}, markers.Select(m => m.Type));
            Assert.All(markers, m => Assert.Equal(0, m.Id));
            // The To marker stands after the Label of the same address, before the jump.
            var to = items.FindIndex(i => i is AsExceptionMarkerItem && ((AsExceptionMarkerItem) i).Markers[0].Type == AsExceptionInfoMarkerType.To);
            Assert.Equal("L49", ((Label) items[to - 1]).Identifier);
            Assert.Equal(Op.Jump, ((Avm2Command) items[to + 1]).OpCodeAsEnum);
        }

        [Fact]
        public void ControlFlowGraphHasTheBlocksEdgesAndStackFigure()
        {
            var cfg = new ControlFlowGraph(DecodeRun());

            var entry = cfg.EntryBlock;
            Assert.Equal(3, entry.Length);
            var loop = entry.Succs.Single();
            Assert.Equal(4, loop.StartIndex);
            // The loop's own back edge, iffalse to after, then the switch cases and default.
            Assert.Equal(new[] {4, 27, 21, 24, 27}, loop.Succs.Select(b => b.StartIndex));
            var after = loop.Succs[1];
            // The try range's end leads to its handler, the jump to the end block.
            Assert.Equal(new[] {30, 32}, after.Succs.Select(b => b.StartIndex));
            Assert.Empty(after.Succs[1].Succs);

            Assert.Equal(5, cfg.AnalyzeStackDepth());
        }

        [Fact]
        public void StackFigureCountsTheLastItemOfABlock()
        {
            Program.InitUtils();
            // pushbyte 1; label; pushbyte 2; add; returnvalue: the first block ends on its push.
            var body = new MethodBodyInfo
            {
                Code = new byte[] {0x24, 0x01, 0x09, 0x24, 0x02, 0xA0, 0x48},
                Exceptions = new List<ExceptionInfo>()
            };
            var cfg = new ControlFlowGraph(new MethodBodyDisassembler().Disassemble(body, null));

            Assert.Equal(2, cfg.AnalyzeStackDepth());
        }

        [Fact]
        public void BlockEndsBeforeALabelRightAfterAConditionalBranch()
        {
            Program.InitUtils();
            // pushtrue; iffalse +0; label; pushbyte 1; returnvalue: the entry block ends on the branch.
            var body = new MethodBodyInfo
            {
                Code = new byte[] {0x26, 0x12, 0x00, 0x00, 0x00, 0x24, 0x01, 0x48},
                Exceptions = new List<ExceptionInfo>()
            };
            var entry = new ControlFlowGraph(new MethodBodyDisassembler().Disassemble(body, null)).EntryBlock;

            Assert.Equal(1, entry.Length);
            Assert.All(entry.Succs, succ => Assert.Equal(2, succ.StartIndex));
        }

        [Fact]
        public void StackDeltaCountsArgumentsAndUnknownOpcodesAreRefused()
        {
            Program.InitUtils();
            var call = Translator.ToCommand((byte) Op.CallPropVoid);
            call.ReadParameters(new byte[] {0x4F, 0x05, 0x02}, 1);
            Assert.Equal(-3, call.GetStackDelta());
            var newObject = Translator.ToCommand((byte) Op.NewObject);
            newObject.ReadParameters(new byte[] {0x55, 0x02}, 1);
            Assert.Equal(-3, newObject.GetStackDelta());

            Assert.Null(Translator.ToCommand(0xFF));
            var decoder = new MethodBodyDisassembler {CurrentCode = new byte[] {0xFF}};
            Assert.Throws<System.Exception>(() => decoder.MoveToNextCommand());
        }
    }
}
