/*
 * Inserts a Label item ahead of the instruction at an address that labelUtil has marked, unless
 * that id is already registered. It always returns false, so the same command still reaches the
 * regular converters.
 */
using System.Collections.Generic;
using SwfPostprocessor.Dissassembler.Utils;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Translation;

namespace SwfPostprocessor.UnityCompiler.Disassembler.InstructionDisassembler
{
    public class ExistingLabelDisassembler : InstructionDisassembler
    {
        public ExistingLabelDisassembler(MethodBodyDisassembler parser) : base(parser)
        {
        }

        public override bool CheckAndParse(uint addr, Avm2Command command, List<InstructionListItem> instructions,
                                           Dictionary<string, Label> labels, LabelUtil labelUtil)
        {
            if (!ShouldConvertToLabel(addr, labels, labelUtil))
            {
                return false;
            }

            var labelId = labelUtil.GetLabelIdString(addr);
            var label = new Label(labelId);

            labels.Add(labelId, label);
            instructions.Add(label);

            return false;
        }

        private static bool ShouldConvertToLabel(uint addr, IDictionary<string, Label> labels, LabelUtil labelUtil)
        {
            // The dictionary check also keeps labels.Add from throwing on an id that is already
            // present.
            return labelUtil.IsMarked(addr) && !labels.ContainsKey(labelUtil.GetLabelIdString(addr));
        }
    }
}
