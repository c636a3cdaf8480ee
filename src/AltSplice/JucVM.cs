/*
 * Represents a junction probe set between a left and a right PSR, with a vertical slot index. Its
 * ID comes from the table row when the row has data, and otherwise from the junction.
 */
using TACLibrary;
using TACResources.Table;

namespace TACViewerLibrary.AltSplice
{
    public class JucVM : ProbesetVM
    {
        private readonly PsrVM _leftPsr;
        private readonly PsrVM _rightPsr;
        public PsrVM LeftPsr { get { return _leftPsr; } }
        public PsrVM RightPsr { get { return _rightPsr; } }

        public int YIndex { get; set; }

        public JucVM(Junction j, int yIndex, TACResources.Table.RowVM row, PsrVM leftPsr, PsrVM rightPsr)
            :base(row)
        {
            ID = (HasData ? row.ID : j.ID);
            _leftPsr = leftPsr;
            _rightPsr = rightPsr;
            YIndex = yIndex;
        }
    }
}
