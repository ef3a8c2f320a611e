/*
 * The instruction formats read once from the attributes on Op: the mnemonics that the printers
 * show, and the operands and stack effects that Translator hands to each command.
 */
using System.Collections.Generic;
using System.Reflection;
using SwfPostprocessor.UnityCompiler.Translation;

namespace SwfPostprocessor.UnityCompiler.Util
{
    public static class OpCodeUtils
    {
        public static Dictionary<Op, OpCodeAttribute> Formats { get; private set; }

        public static void Init()
        {
            if (Formats != null)
            {
                return;
            }

            var formats = new Dictionary<Op, OpCodeAttribute>();
            foreach (var field in typeof(Op).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                formats[(Op) field.GetValue(null)] = field.GetCustomAttribute<OpCodeAttribute>();
            }
            Formats = formats;
        }

        public static string GetName(Op op)
        {
            return Formats[op].Name;
        }
    }
}
