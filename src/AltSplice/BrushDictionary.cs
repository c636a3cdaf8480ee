/*
 * Caches one frozen SolidColorBrush per color, so repeated drawing with the same color reuses one
 * brush instance. Clear empties the cache, and later requests then create fresh brushes.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace TACViewerLibrary.AltSplice
{
    static class BrushDictionary
    {
        static Dictionary<System.Windows.Media.Color, Brush> _dictionary = new Dictionary<System.Windows.Media.Color, Brush>();
        public static Brush GetBrush(System.Windows.Media.Color c)
        {
            Brush brush;
            if (!_dictionary.TryGetValue(c, out brush))
            {
                brush = new SolidColorBrush(c);
                brush.Freeze();
                _dictionary[c] = brush;
            }
            return brush;
        }

        public static void Clear()
        {
            _dictionary.Clear();
        }
    }
}
