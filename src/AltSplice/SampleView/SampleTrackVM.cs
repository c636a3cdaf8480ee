/*
 * Per-sample state for the sample line plot: the sample's table row, its index into the signal
 * arrays, an array of per-PSR items and its group and gene-level values. Setting Color also builds
 * the GDI+ pen that the plot uses for this sample's line and dots.
 */
using TACLibrary;
using TACResources;
using TACResources.ViewModels;
using TACResources.Table;

using DColor = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using System.Windows.Media;

namespace TACViewerLibrary.AltSplice.SampleView
{
    public class SampleTrackVM : BaseVM
    {
        public SampleTrackVM(RowVM sampleRow, int sampleIndex, int psrCount, int groupIndex, float geneLevelSignal)
        {
            SampleRow = sampleRow;
            SampleIndex = sampleIndex;
            // The constructor only allocates psrCount empty slots; it does not fill them.
            PSRs = new SampleDataVM[psrCount];
            GroupIndex = groupIndex;
            GeneLevelSignal = geneLevelSignal;
        }

        /// <summary>
        /// Black is set on the field, bypassing the setter, so Pen stays null until Color is
        /// assigned.
        /// </summary>
        private Color _color = Colors.Black;

        public RowVM SampleRow { get; private set; }
        public int SampleIndex { get; private set; }
        public SampleDataVM[] PSRs { get; private set; }
        public int GroupIndex { get; private set; }
        public float GeneLevelSignal { get; private set; }

        public Color Color
        {
            get { return _color; }
            set
            {
                this._color = value;
                // Each colour change creates a new pen, 1.51 wide like the plot's gray pen for
                // filtered-out samples.
                this.Pen = new Pen(value.ToDrawingColor(), 1.51f);
            }
        }

        public Pen Pen { get; private set; }
    }
}
