/*
 * Fixes a display-mode index at construction and uses it to fetch each probe set's value string.
 */
using TACResources.Table;

namespace TACViewerLibrary.AltSplice
{
    public class ProbeSetValueTextSelector
    {
        private readonly int _displayModeIndex;
        public ProbeSetValueTextSelector(int displayModeIndex)
        {
            _displayModeIndex = displayModeIndex;
        }

        public string GetValueString(ProbesetVM p)
        {
            return p.GetValueString(_displayModeIndex);
        }
    }
}
