/*
 * Holds one named, indexed line of the 3D splicing line graph with its brush, plus a data-point
 * array whose length is fixed by the constructor and whose slots start out null for callers to
 * fill.
 */
using System;
using System.Windows.Media;
using TACResources.Table;

namespace TACViewerLibrary.AltSplice.Splicing3DLineGraph
{
    public class LineData
    {
        public string Name { get; private set; }

        public LineDataPoint[] DataPoints { get; private set; }

        public int Index { get; private set; }

        public Brush Brush { get; private set; }

        public LineData(string name, int index, int capacity, Brush brush)
        {
            this.Name = name;
            this.Index = index;
            this.DataPoints = new LineDataPoint[capacity];
            this.Brush = brush;
        }
    }
}
