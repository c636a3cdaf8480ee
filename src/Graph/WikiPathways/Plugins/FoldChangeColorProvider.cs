/*
 * Turns fold-change values into colors through the current color map of a FloatColorScaleVM. The
 * scale's ColorScaleChanged notification is re-raised as ColorChanged, so listeners know
 * previously computed colors are out of date. Dispose detaches from the scale and drops the
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TACResources.ColorScale;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    public class FoldChangeColorProvider : IDisposable
    {
        private FloatColorScaleVM _colorScale;

        public FoldChangeColorProvider(FloatColorScaleVM colorScale)
        {
            _colorScale = colorScale;
            _colorScale.ColorScaleChanged += _colorScale_ColorScaleChanged;
        }

        private void _colorScale_ColorScaleChanged()
        {
            if (ColorChanged != null)
            {
                ColorChanged(this, EventArgs.Empty);
            }
        }

        public List<FoldChangeColor> GetColors(IEnumerable<float> foldChanges)
        {
            // The map is read once per call and reused for every value in the batch.
            var colorMap = _colorScale.ColorMap;
            // Keeps input order, with one FoldChangeColor per value.
            return foldChanges.Select(fc => new FoldChangeColor(fc, colorMap.GetColor(fc))).ToList();
        }

        public event EventHandler ColorChanged;

        public void Dispose()
        {
            // The null check turns a second Dispose into a no-op.
            if (_colorScale != null)
            {
                _colorScale.ColorScaleChanged -= _colorScale_ColorScaleChanged;
                _colorScale = null;
            }
        }
    }

    public class FoldChangeColor
    {
        /// <summary>
        /// Stored as a double, widened from the float passed to the constructor.
        /// </summary>
        public double FoldChange { get; }
        public Color Color { get; }

        public FoldChangeColor(float foldChange, Color color)
        {
            FoldChange = foldChange;
            Color = color;
        }
    }
}
