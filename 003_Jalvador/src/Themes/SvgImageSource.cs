/*
 * A markup extension, built on the SharpVectors image base, that renders SVG content into a WPF
 * drawing. GetDrawing picks a reader by URI scheme. File and web URIs go straight to
 * FileSvgReader. Pack URIs are read from application resources or the site of origin, with .svgz
 * files gunzipped. Data URIs carrying base64 SVG are decoded and, when compressed, gunzipped.
 * Every branch uses one WpfDrawingSettings built first from the extension's rendering options, and
 * FromUri offers a code path that returns null on any failure.
 */
namespace Jalvador.Themes
{
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using SharpVectors.Runtime;

    public class SvgImageSource : SvgImageBase
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Any exception, whether from a malformed URI string or from loading, is swallowed and
        /// reported as null.
        /// </summary>
        public ImageSource FromUri(string uri)
        {
            try
            {
                return GetImage(new Uri(uri, UriKind.RelativeOrAbsolute));
            }
            catch
            {
            }

            return null;
        }

        protected override DrawingGroup GetDrawing(Uri svgSource)
        {
            string scheme = null;
            // Reading Scheme on a relative URI throws, so in the designer relative URIs are routed
            // to the pack branch and read from resources.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()) &&
                !svgSource.IsAbsoluteUri)
            {
                scheme = "pack";
            }
            else
            {
                scheme = svgSource.Scheme;
            }
            if (string.IsNullOrWhiteSpace(scheme))
            {
                return null;
            }

            // The drawing options are copied from the base's fields, and EnsureViewboxSize is
            // switched on for every source.
            var settings        = new WpfDrawingSettings();
            settings.IncludeRuntime = _includeRuntime;
            settings.TextAsGeometry = _textAsGeometry;
            settings.OptimizePath   = _optimizePath;
            settings.EnsureViewboxSize = true;
            // The culture is only overridden when one is set; otherwise the settings keep their
            // default.
            if (_culture != null)
            {
                settings.CultureInfo  = _culture;
            }

            switch (scheme)
            {
                case "file":
                case "https":
                case "http":
                    // FileSvgReader loads the URI itself, and a null drawing falls through to the
                    // final null return.
                    using (var reader = new FileSvgReader(settings, false))
                    {
                        var drawing = reader.Read(svgSource);
                        if (drawing != null)
                        {
                            return drawing;
                        }
                    }
                    break;
                case "pack": // for designtime on Visual Studio.
                    StreamResourceInfo info = null;
                    // Pack URIs naming siteoforigin refer to loose files beside the application
                    // and are opened with GetRemoteStream; all other pack URIs are compiled
                    // resources.
                    if (svgSource.ToString().IndexOf("siteoforigin",
                        System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        info   = Application.GetRemoteStream(svgSource);
                    }
                    else
                    {
                        info   = Application.GetResourceStream(svgSource);
                    }
                    Stream stream = info?.Stream;
                    if (stream != null)
                    {
                        // The format is chosen by extension alone: .svgz, in any letter case, is
                        // decompressed through GZipStream before parsing.
                        var fileExt = Path.GetExtension(svgSource.ToString());
                        if (!string.IsNullOrWhiteSpace(fileExt) &&
                            string.Equals(fileExt, ".svgz",
                            System.StringComparison.OrdinalIgnoreCase))
                        {
                            // On both paths the resource stream is disposed once the reader has
                            // finished.
                            using (stream)
                            {
                                using (var gzipStream = new GZipStream(stream,
                                    CompressionMode.Decompress))
                                {
                                    using (var reader = new FileSvgReader(settings, false))
                                    {
                                        return reader.Read(gzipStream);
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (stream)
                            {
                                using (var reader = new FileSvgReader(settings, false))
                                {
                                    return reader.Read(stream);
                                }
                            }
                        }
                    }
                    break;
                case "data": // embedded resources
                    // Spaces are stripped before splitting, so "data: image/svg+xml;
                    // base64,<payload>" parses the same as the compact form.
                    string svgText = svgSource.OriginalString.Replace(" ", "");
                    int colonIndex = svgText.IndexOf(":",
                        System.StringComparison.OrdinalIgnoreCase);
                    int semicIndex = svgText.IndexOf(";",
                        System.StringComparison.OrdinalIgnoreCase);
                    int commaIndex = svgText.IndexOf(",",
                        System.StringComparison.OrdinalIgnoreCase);

                    // The media type lies between the first colon and the first semicolon, and the
                    // encoding lies between that semicolon and the first comma. For example,
                    // "data:image/svg+xml;base64,<payload>" yields "image/svg+xml" and "base64".
                    string dataType = svgText.Substring(colonIndex + 1, semicIndex - colonIndex - 1);
                    string encoding = svgText.Substring(semicIndex + 1, commaIndex - semicIndex - 1);
                    // Only base64 SVG data is handled; other media types or encodings fall through
                    // to the null result.
                    if (string.Equals(dataType.Trim(), "image/svg+xml",
                        System.StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(encoding.Trim(), "base64",
                        System.StringComparison.OrdinalIgnoreCase))
                    {
                        string textValue = svgText.Substring(commaIndex + 1);
                        // Other whitespace, such as line breaks, is removed before the text is
                        // decoded.
                        textValue        = SvgObject.RemoveWhitespace(textValue);
                        byte[] streamCode = Convert.FromBase64CharArray(textValue.ToCharArray(),
                            0, textValue.Length);

                        // The test is on the encoded text. A payload starting with this prefix is
                        // treated as gzip-compressed and decompressed before parsing, and anything
                        // else is parsed as plain SVG bytes.
                        if (!textValue.StartsWith("H4sI", StringComparison.Ordinal))
                        {
                            using (var memStream = new MemoryStream(streamCode))
                            {
                                using (var reader = new FileSvgReader(settings, false))
                                {
                                    var drawing = reader.Read(memStream);
                                    if (drawing != null)
                                    {
                                        return drawing;
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (var memStream = new MemoryStream(streamCode))
                            {
                                using (var gzipStream = new GZipStream(memStream,
                                    CompressionMode.Decompress))
                                {
                                    using (var reader = new FileSvgReader(settings, false))
                                    {
                                        var drawing = reader.Read(gzipStream);
                                        if (drawing != null)
                                        {
                                            return drawing;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            // This is reached for unknown schemes and for branches that produced no drawing.
            return null;
        }
    }
}
