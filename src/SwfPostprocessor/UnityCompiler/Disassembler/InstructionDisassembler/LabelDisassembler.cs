/*
 * Turns a label opcode into a Label item whose id comes from its own address, claiming the command
 * so it is not also added as an instruction.
 */
using System.Collections.Generic;
using SwfPostprocessor.Dissassembler.Utils;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Translation;

namespace SwfPostprocessor.UnityCompiler.Disassembler.InstructionDisassembler
{
    public class LabelDisassembler : InstructionDisassembler
    {
        public LabelDisassembler(MethodBodyDisassembler parser) : base(parser)
        {
        }

        public override bool CheckAndParse(uint addr, Avm2Command command, List<InstructionListItem> instructions,
                                           Dictionary<string, Label> labels, LabelUtil labelUtil)
        {
            if (command.OpCodeAsEnum != Op.Label)
            {
                return false;
            }

            var labelId = labelUtil.GetLabelIdString(addr);
            var label = new Label(labelId);

            // If the id is already registered the dictionary keeps the earlier Label, but this
            // item is still added to the list.
            if (!labels.ContainsKey(labelId))
            {
                labels.Add(labelId, label);
            }

            instructions.Add(label);
            return true;
        }
    }
}
