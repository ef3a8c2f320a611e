/*
 * How CompilerUnity changes a movie; New is the one mode there is.
 */
namespace SwfPostprocessor.UnityCompiler
{
    public enum ModifierMode
    {
        New
    }
}
