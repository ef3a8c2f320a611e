/*
 * The exception markers of one method body, by instruction address: entry i of the body's
 * exception table gives a From, a To and a Target marker with Id i.
 */
using System.Collections.Generic;
using SwfLibrary.Abc;
using SwfPostprocessor.UnityCompiler.InstructionList;

namespace SwfPostprocessor.UnityCompiler.Util
{
    public class AsExceptionUtil
    {
        private readonly Dictionary<uint, List<AsExceptionMarker>> _markers =
            new Dictionary<uint, List<AsExceptionMarker>>();

        public bool HasExceptions
        {
            get { return _markers.Count > 0; }
        }

        public void AddMarkersForBody(MethodBodyInfo body)
        {
            for (var i = 0; i < body.Exceptions.Count; i++)
            {
                var exception = body.Exceptions[i];
                AddMarker(exception.From, AsExceptionInfoMarkerType.From, i);
                AddMarker(exception.To, AsExceptionInfoMarkerType.To, i);
                AddMarker(exception.Target, AsExceptionInfoMarkerType.Target, i);
            }
        }

        /// <summary>
        /// The markers at an address, or null when there are none.
        /// </summary>
        public List<AsExceptionMarker> GetMarkersFor(uint address)
        {
            List<AsExceptionMarker> markers;
            return _markers.TryGetValue(address, out markers) ? markers : null;
        }

        public void Clear()
        {
            _markers.Clear();
        }

        private void AddMarker(uint address, AsExceptionInfoMarkerType type, int id)
        {
            if (!_markers.ContainsKey(address))
            {
                _markers[address] = new List<AsExceptionMarker>();
            }
            _markers[address].Add(new AsExceptionMarker {Type = type, Id = id});
        }
    }
}
