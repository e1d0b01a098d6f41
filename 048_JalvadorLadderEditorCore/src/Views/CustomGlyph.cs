/*
 * Lays out a string as glyph indexes and scaled advance widths for one font. It measures the total
 * width and the tallest glyph height once, at construction, so that CreateGlyphRun can later build
 * a WPF GlyphRun to draw the text at a point.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.LadderEditorCore.Views
{
    internal class CustomGlyph
    {
        private GlyphTypeface _glyphTypeface;
        private Dictionary<ushort, double> _glyphWidths = new Dictionary<ushort, double>();
        private ushort[] _glyphIndexes;
        private double[] _advanceWidths;
        private double _size;

        internal double Width { get; }

        internal double Height { get; }

        public CustomGlyph(string text, double size, string typeFaceName)
        {
            _size = size;

            // _glyphTypeface is always null at this point in construction, so this only tries to
            // get the font's glyph typeface and throws when none exists.
            if (_glyphTypeface == null && new Typeface(typeFaceName).TryGetGlyphTypeface(out _glyphTypeface) == false)
            {
                throw new System.InvalidOperationException("No glyphtypeface found");
            }

            _glyphIndexes = new ushort[text.Length];
            _advanceWidths = new double[text.Length];

            double totalWidth = 0.0;
            double maxHeight = 0.0;

            for (int n = 0; n < text.Length; n++)
            {
                // Characters the font cannot map fall back to glyph index 0.
                ushort glyphIndex = 0;

                if (_glyphTypeface.CharacterToGlyphMap.ContainsKey(text[n]))
                {
                    glyphIndex = _glyphTypeface.CharacterToGlyphMap[text[n]];
                }

                _glyphIndexes[n] = glyphIndex;

                // Widths are cached per glyph index, so repeated characters are looked up only
                // once; for example, two identical glyphs with advance 0.6 at size 10 give 6 each
                // and a Width of 12.
                if (!_glyphWidths.TryGetValue(glyphIndex, out var width))
                {
                    width = _glyphTypeface.AdvanceWidths[glyphIndex] * size;
                    _glyphWidths.Add(glyphIndex, width);
                }

                // Height is the glyph's advance height minus its top and bottom side bearings,
                // scaled by size, and Height keeps the largest value found.
                double height = (_glyphTypeface.AdvanceHeights[glyphIndex] - _glyphTypeface.TopSideBearings[glyphIndex] - _glyphTypeface.BottomSideBearings[glyphIndex]) * size;

                if (height > maxHeight)
                {
                    maxHeight = height;
                }

                _advanceWidths[n] = width;

                totalWidth += width;
            }

            Width = totalWidth;
            Height = maxHeight;
        }

        internal GlyphRun CreateGlyphRun(Point position, NetworkView networkView)
        {
            // Empty text yields no run, so callers must handle a null result.
            if (_glyphIndexes == null || _glyphIndexes.Length == 0)
            {
                return null;
            }

            float pixelsPerDip = (float)VisualTreeHelper.GetDpi(networkView).PixelsPerDip;

            return new GlyphRun(_glyphTypeface, 0, false, _size, pixelsPerDip, _glyphIndexes, position, _advanceWidths, null, null, null, null, null, null);
        }
    }
}
