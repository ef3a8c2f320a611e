/*
 * A lookupswitch in the instruction list, with its default and case targets as label ids.
 */
using System.Collections.Generic;

namespace SwfPostprocessor.UnityCompiler.InstructionList
{
    public class LookupSwitchMarkerItem : InstructionListItem
    {
        public uint Address;
        public string DefaultLabelId;
        public uint Count;
        public Avm2Command Command;
        public List<string> Labels;
    }
}
