/*
 * One decoded AVM2 instruction: its opcode, its operands in Parameters (S24 for branch offsets,
 * U30 for indices and counts, a byte for byte operands) and its format, which gives the operand
 * layout and the stack effect.
 */
using System.Collections.Generic;
using SwfLibrary.Types;
using SwfPostprocessor.UnityCompiler.Translation;

namespace SwfPostprocessor.UnityCompiler.InstructionList
{
    public class Avm2Command : InstructionListItem
    {
        public Avm2Command(Op op, OpCodeAttribute format)
        {
            OpCodeAsEnum = op;
            Format = format;
            Parameters = new List<object>();
        }

        public Op OpCodeAsEnum { get; private set; }

        public OpCodeAttribute Format { get; private set; }

        public List<object> Parameters;

        /// <summary>
        /// Reads the operands that follow the opcode at addr and returns how many bytes they took.
        /// </summary>
        public uint ReadParameters(byte[] code, uint addr)
        {
            var start = addr;
            foreach (var operand in Format.Operands)
            {
                switch (operand)
                {
                    case 'b':
                        Parameters.Add(code[addr++]);
                        break;
                    case 'j':
                        Parameters.Add(S24.Read(code, addr));
                        addr += 3;
                        break;
                    case 'L':
                        Parameters.Add(S24.Read(code, addr));
                        addr += 3;
                        var count = U30.Read(code, addr);
                        Parameters.Add(count);
                        addr += count.Length;
                        for (var i = 0; i <= count.Value; i++)
                        {
                            Parameters.Add(S24.Read(code, addr));
                            addr += 3;
                        }
                        break;
                    default:
                        var value = U30.Read(code, addr);
                        Parameters.Add(value);
                        addr += value.Length;
                        break;
                }
            }
            return addr - start;
        }

        public bool IsReturn()
        {
            return OpCodeAsEnum == Op.ReturnVoid || OpCodeAsEnum == Op.ReturnValue;
        }

        /// <summary>
        /// True for the jumps, the conditional branches and the returns.
        /// </summary>
        public bool IsBranchInstruction()
        {
            return IsReturn() || Format.Operands == "j";
        }

        /// <summary>
        /// The values this instruction pushes less those it pops.
        /// </summary>
        public int GetStackDelta()
        {
            if (Format.StackPerArgument == 0)
            {
                return Format.StackDelta;
            }
            var argumentCount = (U30) Parameters[Parameters.Count - 1];
            return Format.StackDelta + Format.StackPerArgument * (int) argumentCount.Value;
        }
    }
}
