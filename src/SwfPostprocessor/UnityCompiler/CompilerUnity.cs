/*
 * The -upp rewrite of one movie. Every method body of every bytecode tag is decoded, its
 * control-flow graph built and its stack depth analysed; the body keeps the larger of its stored
 * and the computed max stack. With nativeSkip a body holding domain-memory ("mops") opcodes is
 * natively compiled code and stays as read. Unless removeMopsWorkaround (-11dot2) is set, a movie
 * holding such opcodes with a version above 14 is written as version 14, the last before 11.2.
 */
using System;
using System.Linq;
using SwfLibrary;
using SwfPostprocessor.UnityCompiler.cfg;
using SwfPostprocessor.UnityCompiler.Disassembler;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Translation;

namespace SwfPostprocessor.UnityCompiler
{
    public class CompilerUnity
    {
        private const byte LastVersionBefore11Dot2 = 14;

        private readonly SwfFormat _swf;
        private readonly ModifierMode _modifierMode;
        private readonly bool _nativeSkip;
        private readonly bool _removeMopsWorkaround;

        public CompilerUnity(SwfFormat swf, ModifierMode modifierMode, bool nativeSkip, bool removeMopsWorkaround)
        {
            _swf = swf;
            _modifierMode = modifierMode;
            _nativeSkip = nativeSkip;
            _removeMopsWorkaround = removeMopsWorkaround;
        }

        public void Compile()
        {
            var hasMops = false;
            foreach (var abc in _swf.AbcBlocks)
            {
                foreach (var body in abc.MethodBodies)
                {
                    var dmb = new MethodBodyDisassembler().Disassemble(body, abc);
                    var bodyHasMops = dmb.InstructionListItems.OfType<Avm2Command>().Any(c => IsMops(c.OpCodeAsEnum));
                    hasMops |= bodyHasMops;

                    if (!(_nativeSkip && bodyHasMops))
                    {
                        var depth = new ControlFlowGraph(dmb).AnalyzeStackDepth();
                        body.MaxStack = Math.Max(body.MaxStack, (uint) depth);
                    }
                    dmb.Dispose();
                }
            }

            if (hasMops && !_removeMopsWorkaround && _swf.Version > LastVersionBefore11Dot2)
            {
                _swf.Version = LastVersionBefore11Dot2;
            }
        }

        /// <summary>
        /// The domain-memory loads and stores and the sign extends.
        /// </summary>
        private static bool IsMops(Op op)
        {
            return (op >= Op.LoadInt8 && op <= Op.StoreFloat64) || (op >= Op.SignExtend1 && op <= Op.SignExtend16);
        }
    }
}
