/*
 * One value on a LineData line, tied to a table row. IsSelected reads the row's selection on each
 * access, so the point follows row selection without keeping any state of its own.
 */
using System;
using TACResources.Table;

namespace TACViewerLibrary.AltSplice.Splicing3DLineGraph
{
    public class LineDataPoint
    {
        public double Value { get; set; }

        public LineData Line { get; private set; }

        public RowVM Row { get; private set; }

        public int Index { get; private set; }

        public bool IsSelected { get { return this.Row.IsSelected; } }

        public LineDataPoint(RowVM row, double value, LineData line, int index)
        {
            this.Row = row;
            this.Value = value;
            this.Line = line;
            this.Index = index;
        }
    }
}
