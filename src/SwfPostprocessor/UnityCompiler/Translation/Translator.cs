/*
 * Turns an opcode byte into a new, operand-less Avm2Command. Init fills the opcode table once
 * from OpCodeUtils' formats, so OpCodeUtils.Init runs first, as Program.InitUtils orders them.
 */
using SwfPostprocessor.UnityCompiler.InstructionList;
using SwfPostprocessor.UnityCompiler.Util;

namespace SwfPostprocessor.UnityCompiler.Translation
{
    public static class Translator
    {
        private static OpCodeAttribute[] _formats;

        public static void Init()
        {
            if (_formats != null)
            {
                return;
            }

            var formats = new OpCodeAttribute[256];
            foreach (var format in OpCodeUtils.Formats)
            {
                formats[(byte) format.Key] = format.Value;
            }
            _formats = formats;
        }

        /// <summary>
        /// A new command for a known opcode, null for an unknown one.
        /// </summary>
        public static Avm2Command ToCommand(byte opCode)
        {
            var format = _formats[opCode];
            return format == null ? null : new Avm2Command((Op) opCode, format);
        }
    }
}
