/*
 * Names a method body for the listings: the name its method info gives, or "method N".
 */
using SwfPostprocessor.UnityCompiler.Disassembler;

namespace SwfPostprocessor.UnityCompiler.Util
{
    public static class MethodBodyUtil
    {
        public static string GetMethodBodyName(DisassembledMethodBody dmb)
        {
            var index = dmb.Body.Method;
            var methods = dmb.Abc.Methods;
            var name = index < methods.Count ? dmb.Abc.GetString(methods[(int) index].Name) : null;
            return string.IsNullOrEmpty(name) ? "method " + index : name;
        }
    }
}
