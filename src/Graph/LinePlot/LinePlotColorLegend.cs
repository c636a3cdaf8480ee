/*
 * Holds the data for a line plot's colour legend: a legend is a list of groups, and each group has
 * a name, a colour, the lines drawn in that colour and a separate point count.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace TACViewerLibrary.Graph.LinePlot
{
    public class LinePlotColorLegend
    {
        public List<LinePlotColorGroup> Groups { get; private set; }

        public LinePlotColorLegend()
        {
            Groups = new List<LinePlotColorGroup>();
        }
    }
    public class LinePlotColorGroup
    {
        /// <summary>
        /// Cached brush for _color; null means it must be rebuilt on the next Brush read.
        /// </summary>
        private Color _color;
        private Brush _brush;

        public string Name { get; set; }
        public List<LineVM> Lines { get; private set; }
        
        public Color Color
        {
            get { return _color; }
            set
            {
                // Changing the colour drops the cached brush, so the next Brush read builds one
                // from the new colour.
                _color = value;
                _brush = null;
            }
        }

        /// <summary>
        /// Its lines, or, for a colour group of a transposed graph (whose lines are columns), the
        /// samples whose points take its colour (PointCount).
        /// </summary>
        public int Count
        {
            get
            {
                return Lines.Count + PointCount;
            }
        }

        /// <summary>
        /// PointCount defaults to 0, so Count equals Lines.Count unless a caller sets it.
        /// </summary>
        public int PointCount { get; set; }


        public LinePlotColorGroup(string name, Color color)
        {
            Name = name;
            Lines = new List<LineVM>();
            // The field is set directly, so the brush stays null until Brush is first read.
            _color = color;
        }

        /// <summary>
        /// Built lazily and frozen; a frozen WPF brush cannot be changed and can be shared across
        /// threads, which is why a colour change makes a new brush rather than editing this one.
        /// </summary>
        public Brush Brush
        {
            get
            {
                if (_brush == null)
                {
                    _brush = new SolidColorBrush(Color);
                    _brush.Freeze();
                }
                return _brush;
            }
        }
    }

}
