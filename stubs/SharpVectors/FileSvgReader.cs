// Stands in for SharpVectors' FileSvgReader (SharpVectors.Converters). Plain stand-in: it reads the source and
// gives an empty drawing (no SVG rendering here).
using System;
using System.IO;
using System.Windows.Media;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Converters
{
    public sealed class FileSvgReader : IDisposable
    {
        private readonly WpfDrawingSettings _settings;

        public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded)
        {
            _settings = settings;
        }

        public DrawingGroup Read(Uri svgUri)
        {
            if (svgUri == null)
                throw new ArgumentNullException(nameof(svgUri));
            return new DrawingGroup();
        }

        public DrawingGroup Read(Stream svgStream)
        {
            if (svgStream == null)
                throw new ArgumentNullException(nameof(svgStream));
            return new DrawingGroup();
        }

        public void Dispose()
        {
        }
    }
}
