/*
 * Catch-all converter: adds the command unchanged and claims it, so it has to stay last in
 * MethodBodyDisassembler's converter list or converters after it would never run.
 */
using System.Collections.Generic;
using SwfPostprocessor.Dissassembler.Utils;
using SwfPostprocessor.UnityCompiler.InstructionList;

namespace SwfPostprocessor.UnityCompiler.Disassembler.InstructionDisassembler
{
    internal class NoChangeDisassembler : InstructionDisassembler
    {
        public NoChangeDisassembler(MethodBodyDisassembler parser) : base(parser)
        {
        }

        public override bool CheckAndParse(uint addr, Avm2Command command, List<InstructionListItem> instructions,
                                           Dictionary<string, Label> labels, LabelUtil labelUtil)
        {
            instructions.Add(command);
            return true;
        }
    }
}
