/*
 * Holds line plot data: each LineVM is one series with its colour, name, points and per-point
 * colours, and a fixed Index set at construction. Each LineDataVM is one point that links back to
 * its line.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Media;
using TACLibrary;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph.LinePlot
{
    public class LineVM : BaseVM
    {
        public Color Color { get; set; }
        public LineDataVM[] Data { get; set; }
        public string Name { get; set; }
        public int Index { get; private set; }
        public bool FilteredOut { get; set; }

        public Color[] DataColor { get; set; }

        public LineVM(int index)
        {
            Index = index;
        }
    }
    public class LineDataVM
    {
        public LineVM Line { get; set; }
        public float Value { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
    }
}
