/*
 * The exception markers that stand at one instruction address: where a try range starts (From),
 * where it ends (To) and where its handler begins (Target). Id is the exception entry's index.
 */
using System.Collections.Generic;

namespace SwfPostprocessor.UnityCompiler.InstructionList
{
    public enum AsExceptionInfoMarkerType
    {
        From,
        To,
        Target
    }

    public class AsExceptionMarker
    {
        public AsExceptionInfoMarkerType Type;
        public int Id;
        public bool Hit;
    }

    public class AsExceptionMarkerItem : InstructionListItem
    {
        public List<AsExceptionMarker> Markers;
    }
}
