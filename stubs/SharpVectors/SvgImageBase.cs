// Stands in for SharpVectors' SvgImageBase (SharpVectors.Converters): the base of markup extensions that turn
// an SVG source into a WPF image.
using System;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media;

namespace SharpVectors.Converters
{
    public abstract class SvgImageBase : MarkupExtension
    {
        protected bool _includeRuntime;
        protected bool _textAsGeometry;
        protected bool _optimizePath = true;
        protected CultureInfo _culture;

        /// <summary>
        /// The drawing of the SVG at svgSource as a frozen image, or null when there is none.
        /// </summary>
        protected ImageSource GetImage(Uri svgSource)
        {
            DrawingGroup drawing = GetDrawing(svgSource);
            if (drawing == null)
                return null;
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }

        protected abstract DrawingGroup GetDrawing(Uri svgSource);
    }
}
