/*
 * Gives each instruction address of a method body one label id, and remembers the addresses asked
 * for, so that the decoder can put a Label in front of an instruction that a branch targets.
 */
using System.Collections.Generic;

namespace SwfPostprocessor.Dissassembler.Utils
{
    public class LabelUtil
    {
        private readonly HashSet<uint> _marked = new HashSet<uint>();

        public string GetLabelIdString(uint addr)
        {
            _marked.Add(addr);
            return "L" + addr;
        }

        public bool IsMarked(uint addr)
        {
            return _marked.Contains(addr);
        }

        public void Clear()
        {
            _marked.Clear();
        }
    }
}
