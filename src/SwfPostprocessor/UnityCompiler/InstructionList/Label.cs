/*
 * A branch target in the instruction list, named by the id LabelUtil gives its address.
 */
namespace SwfPostprocessor.UnityCompiler.InstructionList
{
    public class Label : InstructionListItem
    {
        public Label(string id)
        {
            Identifier = id;
        }

        public string Identifier { get; private set; }
    }
}
