// Stands in for SharpVectors' WpfDrawingSettings (SharpVectors.Renderers.Wpf): the options of an SVG-to-WPF
// conversion; it keeps what it is given.
using System.Globalization;

namespace SharpVectors.Renderers.Wpf
{
    public sealed class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }

        public bool TextAsGeometry { get; set; }

        public bool OptimizePath { get; set; } = true;

        public bool EnsureViewboxSize { get; set; }

        public CultureInfo CultureInfo { get; set; } = CultureInfo.InvariantCulture;
    }
}
