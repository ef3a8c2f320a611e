/*
 * One basic block of a control-flow graph: a run of instruction-list items from StartIndex, Length
 * being the offset of its last item, with its stack figure and its links.
 */
using System.Collections.Generic;

namespace SwfPostprocessor.UnityCompiler.cfg
{
    public class BasicBlock
    {
        public BasicBlock(int startIndex)
        {
            StartIndex = startIndex;
            Preds = new List<BasicBlock>();
            Succs = new List<BasicBlock>();
        }

        public int StartIndex { get; private set; }
        public int Length;
        public int MaxStack;
        public List<BasicBlock> Preds;
        public List<BasicBlock> Succs;
    }
}
