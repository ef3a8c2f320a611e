/*
 * Base of everything a decoded method body's instruction list holds: commands, labels, exception
 * markers and lookup switches.
 */
namespace SwfPostprocessor.UnityCompiler.InstructionList
{
    public class InstructionListItem
    {
    }
}
