/*
 * The -udasm listing: for every method body of every bytecode tag, its name, the stored max stack
 * beside the figure the control-flow graph computes, the graph's blocks and any coverage gaps.
 */
using System;
using SwfLibrary;
using SwfPostprocessor.UnityCompiler.cfg;
using SwfPostprocessor.UnityCompiler.Disassembler;
using SwfPostprocessor.UnityCompiler.Util;

namespace SwfPostprocessor.UnityPrintDisassembler
{
    public class UnityDisassembler
    {
        public void DisassembleSwf(SwfFormat swf)
        {
            foreach (var abc in swf.AbcBlocks)
            {
                foreach (var body in abc.MethodBodies)
                {
                    var dmb = new MethodBodyDisassembler().Disassemble(body, abc);
                    Console.WriteLine("Method body : {0}", MethodBodyUtil.GetMethodBodyName(dmb));
                    var cfg = new ControlFlowGraph(dmb);
                    Console.WriteLine("Max stack : stored {0} computed {1}", body.MaxStack, cfg.AnalyzeStackDepth());
                    cfg.PrintBasicBlocks();
                    cfg.CheckCoverage();
                    dmb.Dispose();
                }
            }
        }
    }
}
