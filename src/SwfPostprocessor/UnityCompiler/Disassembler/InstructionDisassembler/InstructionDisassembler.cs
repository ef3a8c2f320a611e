/*
 * Base for the converters MethodBodyDisassembler tries on each decoded command; an override
 * returns true once it has added the command's list items, so no later converter sees it.
 */
using System.Collections.Generic;
using SwfPostprocessor.Dissassembler.Utils;
using SwfPostprocessor.UnityCompiler.InstructionList;

namespace SwfPostprocessor.UnityCompiler.Disassembler.InstructionDisassembler
{
    public class InstructionDisassembler
    {
        protected MethodBodyDisassembler Parser;

        public InstructionDisassembler(MethodBodyDisassembler parser)
        {
            Parser = parser;
        }

        public virtual bool CheckAndParse(uint addr, Avm2Command command, List<InstructionListItem> instructions,
                                          Dictionary<string, Label> labels, LabelUtil labelUtil)
        {
            return false;
        }
    }
}
