/*
 * Claims every conditional and unconditional branch command, swaps its byte offset for the label
 * id of the target address and adds it to the list. ControlFlowGraph later reads that id from
 * Parameters[0] to find the target Label.
 */
using System.Collections.Generic;
using SwfLibrary.Types;
using SwfPostprocessor.Dissassembler.Utils;
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Translation;

namespace SwfPostprocessor.UnityCompiler.Disassembler.InstructionDisassembler
{
    public class JumpDisassembler : InstructionDisassembler
    {
        public JumpDisassembler(MethodBodyDisassembler parser) : base(parser)
        {
        }

        public override bool CheckAndParse(uint addr, Avm2Command command, List<InstructionListItem> instructions,
                                           Dictionary<string, Label> labels, LabelUtil labelUtil)
        {
            if (!ShouldConvertToJump(command))
            {
                return false;
            }

            ConvertToJumpInstruction(command, addr, instructions, labelUtil);

            return true;
        }

        private static bool ShouldConvertToJump(Avm2Command command)
        {
            switch (command.OpCodeAsEnum)
            {
                case Op.IfNotLowerThan:
                case Op.IfNotLowerEqual:
                case Op.IfNotGreaterThan:
                case Op.IfNotGreaterEqual:
                case Op.Jump:
                case Op.IfTrue:
                case Op.IfFalse:
                case Op.IfEqual:
                case Op.IfNotEqual:
                case Op.IfLowerThan:
                case Op.IfLessEqual:
                case Op.IfGreaterThan:
                case Op.IfGreaterEqual:
                case Op.IfStrictEqual:
                case Op.IfStrictNotEqual:
                    return true;
            }
            return false;
        }

        private static void ConvertToJumpInstruction(Avm2Command command, uint addr,
                                                     ICollection<InstructionListItem> instructions,
                                                     LabelUtil labelUtil)
        {
            // The offset counts from the end of the instruction, one opcode byte plus the
            // operand's Length; e.g. a jump at 20 with Length 3 and offset 7 targets 20 + 1 + 3 +
            // 7 = 31, and a negative offset gives an earlier address.
            var targetOffset = (S24) command.Parameters[0];
            var labelId = labelUtil.GetLabelIdString((uint) (addr + 1 + targetOffset.Length + targetOffset.Value));

            // The command is changed in place: its first parameter is now a string, no longer an
            // S24.
            command.Parameters[0] = labelId;
            instructions.Add(command);
        }
    }
}
