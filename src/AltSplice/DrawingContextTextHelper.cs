/*
 * Draws short labels centred in rectangles in Tahoma at size 10, using the font's glyph advance
 * widths to decide what fits. The static constructor loads the glyph typeface, throwing if none is
 * found, and measures the ellipsis used by both draw methods. Per-character glyph indexes and
 * widths are cached on first use. DrawText draws the whole text if it fits and otherwise a lone
 * centred ellipsis. DrawLeftTrimmedText keeps as many trailing characters as fit after an
 * ellipsis, and formatted texts of up to three characters are cached for reuse.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace TACViewerLibrary.AltSplice
{
    static class DrawingContextTextHelper
    {
        public const string FontName = @"Tahoma";

        /// <summary>
        /// The glyph baseline scaled to size 10 and rounded up; it is set here but read only
        /// outside this class.
        /// </summary>
        public static readonly double FontHeightOffset;

        public static readonly Typeface FontTypeface;

        public static readonly GlyphTypeface FontGlyph;

        private const string _ellipse = "...";

        private static readonly ushort _dotIndex;

        private static readonly double _dotWidth;

        private static readonly ushort[] _ellipseIndexArray;

        private static readonly double[] _ellipseWidthArray;

        /// <summary>
        /// The measured width of the formatted ellipsis, and the threshold both draw methods
        /// compare available width against.
        /// </summary>
        private static readonly double _ellipseWidth;

        private static readonly FormattedText _ellipseFormattedText;

        static DrawingContextTextHelper()
        {
            FontTypeface = new Typeface(new FontFamily(FontName), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);

            if (!FontTypeface.TryGetGlyphTypeface(out FontGlyph))
            {
                throw new Exception("Glypth Not Found");
            }

            _ellipseFormattedText = new FormattedText(_ellipse, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, FontTypeface, 10, Brushes.Black, null, TextFormattingMode.Display);
            _ellipseFormattedText.Trimming = System.Windows.TextTrimming.None;
            _dotIndex = FontGlyph.CharacterToGlyphMap['.'];
            // Advance widths are in em units, so multiplying by the font size 10 gives
            // device-independent pixels.
            _dotWidth = Math.Ceiling(FontGlyph.AdvanceWidths[_dotIndex] * 10d);

            _ellipseIndexArray = new ushort[] { _dotIndex, _dotIndex, _dotIndex };
            _ellipseWidthArray = new double[] { _dotWidth, _dotWidth, _dotWidth };

            _ellipseWidth = _ellipseFormattedText.Width;

            FontHeightOffset = Math.Ceiling(FontGlyph.Baseline * 10d);
        }

        private struct FontGlypthInfo
        {
            public readonly double Width;

            public readonly ushort Index;

            public FontGlypthInfo(ushort index, double width)
            {
                Index = index;
                Width = width;
            }
        }

        /// <summary>
        /// Filled lazily per character and never trimmed. A character missing from the font's glyph
        /// map makes the indexer throw inside GetFontIndexAndWidth.
        /// </summary>
        static Dictionary<char, FontGlypthInfo> _cachedFonts = new Dictionary<char, FontGlypthInfo>();
        private static FontGlypthInfo GetFontIndexAndWidth(char c)
        {
            FontGlypthInfo info;
            if (!_cachedFonts.TryGetValue(c, out info))
            {
                var glyptIndex = FontGlyph.CharacterToGlyphMap[c];
                var glyptWidth = FontGlyph.AdvanceWidths[glyptIndex] * 10d;
                info = new FontGlypthInfo(glyptIndex, glyptWidth);
                _cachedFonts[c] = info;
            }
            return info;
        }

        /// <summary>
        /// The available width is the rectangle width minus 5. Glyph widths are summed until the
        /// running total exceeds it. For a width-40 box (35 available) with 8-wide characters, four
        /// characters (32) are drawn whole, while a fifth (40) switches to the ellipsis. The
        /// ellipsis is drawn only if its width is at most the available width plus 3; otherwise
        /// nothing is drawn.
        /// </summary>
        public static void DrawText(DrawingContext drawingContext, Rect location, string text)
        {
            if (text == null) return;
            // The ellipsis height is used as the vertical reference instead of the text's own
            // height, so every label in a row shares the same top.
            double height = location.Y + location.Height / 2 - _ellipseFormattedText.Height / 2;
            double width = location.Width - 5;

            double textWidth = 0;

            ushort[] fullTextIndexArray = new ushort[text.Length];
            double[] fullTextWidthArray = new double[text.Length];

            for (int i = 0; i < text.Length; i++)
            {
                FontGlypthInfo info = GetFontIndexAndWidth(text[i]);
                textWidth += info.Width;

                fullTextIndexArray[i] = info.Index;
                fullTextWidthArray[i] = info.Width;

                if (textWidth > width)
                {
                    break;
                }
            }

            if (textWidth > width)
            {
                if (_ellipseWidth <= width + 3)
                {
                    // The ellipsis is shifted one extra pixel left compared with whole text.
                    drawingContext.DrawText(_ellipseFormattedText, new Point(Math.Round(location.X + location.Width / 2 - _ellipseFormattedText.Width / 2 - 1), height));
                }
            }
            else
            {
                var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, FontTypeface, 10, Brushes.Black, null, TextFormattingMode.Display);
                formattedText.Trimming = System.Windows.TextTrimming.None;
                drawingContext.DrawText(formattedText, new Point(Math.Round(location.X + location.Width / 2 - formattedText.Width / 2), height));
            }
        }

        #region Trimmed Text Caching (We will use this during ListBox Scrolling)
        private static Dictionary<string, FormattedText> _cachedFormattedTexts = new Dictionary<string, FormattedText>();
        /// <summary>
        /// Texts of up to three characters are cached by their string value; longer texts get a new
        /// FormattedText on each call.
        /// </summary>
        private static FormattedText GetFormattedText(string text)
        {
            if (text.Length <= 3)
            {
                FormattedText cachedFormattedText;
                if (!_cachedFormattedTexts.TryGetValue(text, out cachedFormattedText))
                {
                    cachedFormattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, FontTypeface, 10, Brushes.Black);
                    _cachedFormattedTexts[text] = cachedFormattedText;
                }
                return cachedFormattedText;
            }

            return new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, FontTypeface, 10, Brushes.Black);
        }
        #endregion

        /// <summary>
        /// Keeps the end of the text and replaces the beginning with "...". When the box is
        /// narrower than the ellipsis, only the first character is drawn, and only if it fits.
        /// </summary>
        public static void DrawLeftTrimmedText(DrawingContext drawingContext, Rect location, string text)
        {
            if (text == null) return;
            // Placed one pixel higher than DrawText places its text.
            double height = location.Y + location.Height / 2 - _ellipseFormattedText.Height / 2 - 1;

            GlyphRun glyphRun = null;
            FormattedText formattedText = null;
            double width = location.Width - 5;
            // When the box cannot hold an ellipsis, the first character is tested against the
            // available width with the same 3-pixel tolerance that DrawText gives the ellipsis.
            if (width < _ellipseWidth)
            {
                if (text.Length > 0 && GetFontIndexAndWidth(text[0]).Width <= width + 3)
                {
                    formattedText = GetFormattedText(text[0].ToString());
                    drawingContext.DrawText(formattedText, new Point(Math.Round(location.X + location.Width / 2 - formattedText.Width / 2), height));
                }
                return;
            }
            else
            {
                double remainingWidth = width;
                double fullWidth = 0;

                double textWidth = 0;

                bool exceedWidth = false;

                List<ushort> glyphIndexes = new List<ushort>(text.Length);
                List<double> glyphWidths = new List<double>(text.Length);

                // Walks from the last character backwards, subtracting each width from the
                // available width. Once the remainder would drop below the ellipsis width,
                // collection stops, but fullWidth keeps summing so the whole text's width is
                // known. With 40 available, a 12-wide ellipsis and 8-wide characters, the
                // remainders are 32, 24 and 16 (kept) and then 8 (stop), so three characters are
                // kept.
                for (int i = text.Length - 1; i >= 0; i--)
                {
                    var info = GetFontIndexAndWidth(text[i]);

                    remainingWidth -= info.Width;
                    fullWidth += info.Width;

                    if (!exceedWidth)
                    {
                        if (remainingWidth < _ellipseWidth)
                        {
                            exceedWidth = true;
                            continue;
                        }
                        else
                        {
                            glyphIndexes.Add(info.Index);
                            glyphWidths.Add(info.Width);
                            textWidth += info.Width;
                        }
                    }
                }
                // No character was kept even though an ellipsis fits, so only the first character
                // is drawn.
                if (glyphIndexes.Count <= 0 && text.Length > 0)
                {
                    formattedText = GetFormattedText(text[0].ToString());
                }
                else if (fullWidth <= width || glyphIndexes.Count >= text.Length)
                {
                    formattedText = GetFormattedText(text);
                }
                else
                {
                    // Otherwise the ellipsis is followed by the kept trailing characters; a
                    // six-character text in the example becomes "..." plus its last three
                    // characters.
                    text = _ellipse + new string(System.Linq.Enumerable.ToArray<char>(System.Linq.Enumerable.Skip<char>(text, text.Length - glyphIndexes.Count)));
                    formattedText = GetFormattedText(text); ;
                }
            }

            drawingContext.DrawText(formattedText, new Point(Math.Round(location.X + location.Width / 2 - formattedText.Width / 2), height));
        }
    }
}
