/*
 * Replaces a lookupswitch command with a marker item that keeps the command and resolves its
 * default and case offsets to label ids. ControlFlowGraph treats the marker as a block end whose
 * successors are the case labels plus the default.
 */
using System.Collections.Generic;
using SwfLibrary.Types;
using SwfPostprocessor.Dissassembler.Utils;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Translation;

namespace SwfPostprocessor.UnityCompiler.Disassembler.InstructionDisassembler
{
    internal class LookupSwitchDisassembler : InstructionDisassembler
    {
        public LookupSwitchDisassembler(MethodBodyDisassembler parser) : base(parser)
        {
        }

        public override bool CheckAndParse(uint addr, Avm2Command command, List<InstructionListItem> instructions,
                                           Dictionary<string, Label> labels, LabelUtil labelUtil)
        {
            if (command.OpCodeAsEnum != Op.LookupSwitch)
            {
                return false;
            }

            // Count keeps the raw operand, so it is one less than the number of entries in Labels.
            instructions.Add(new LookupSwitchMarkerItem
                                 {
                                     Address = addr,
                                     DefaultLabelId = GetDefaultLabelIdString(addr, command, labelUtil),
                                     Count = GetCaseCountFromCommand(command),
                                     Command = command,
                                     Labels = GetCaseLabelIdStrings(command, addr, labelUtil)
                                 });
            return true;
        }

        private static uint GetCaseCountFromCommand(Avm2Command command)
        {
            return ((U30) command.Parameters[1]).Value;
        }

        private List<string> GetCaseLabelIdStrings(Avm2Command command, uint addr, LabelUtil labelUtil)
        {
            // One is added because the operand is one fewer than the offsets that follow it; e.g.
            // an operand of 2 reads Parameters[2], [3] and [4].
            var caseCount = GetCaseCountFromCommand(command) + 1;
            var labelIds = new List<string>();

            for (var i = 0; i < caseCount; i++)
            {
                var targetOffset = (S24) command.Parameters[2 + i];
                // Switch offsets count from the switch instruction's own address, unlike jump
                // offsets; e.g. address 40 with offset 12 targets 52.
                var labelId = labelUtil.GetLabelIdString((uint) (addr + targetOffset.Value));
                labelIds.Add(labelId);
            }

            return labelIds;
        }

        private string GetDefaultLabelIdString(uint addr, Avm2Command command, LabelUtil labelUtil)
        {
            var targetOffset = (S24) command.Parameters[0];
            return labelUtil.GetLabelIdString((uint) (addr + targetOffset.Value));
        }
    }
}
