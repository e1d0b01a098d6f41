using System;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Xsl;
using System.IO;

namespace Jalvador.SharedLibrary {
    /// <summary>
    /// Provides extension methods on <see cref="XmlReader"/> 
    /// to transform an input xml stream with a Xslt. The Xslts can be files, resources or streams.
    /// </summary>
    public static class XlstExtensions {

        /// <summary>
        /// Transforms an input xml stream (<see cref="XmlReader"/>) with a Xslt. The Xslt must be file path.
        /// </summary>
        /// <param name="xmlReader"><see cref="XmlReader"/> with input xml content</param>
        /// <param name="fileNameXslt">Xslt file path</param>
        /// <param name="arguments">Optional parameters to pass in the xslt</param>
        /// <returns>Output string as a result of the transformation</returns>
        public static string TransformUsingXsltFromFile(this XmlReader xmlReader, string fileNameXslt, XsltArgumentList arguments = null) {
            // Throws if the file is missing. The file stays open until the transform returns.
            using (FileStream streamXslt = new FileStream(fileNameXslt, FileMode.Open, FileAccess.Read)) {
                return xmlReader.TransformUsingXsltFromStream(streamXslt, arguments);
            }
        }

        /// <summary>
        /// Transforms an input xml stream (<see cref="XmlReader"/>) with a Xslt. The Xslt must be an embedded resource.
        /// </summary>
        /// <param name="xmlReader"><see cref="XmlReader"/> with input xml content</param>
        /// <param name="urlXslt">Xslt embedded resource</param>
        /// <param name="arguments">Optional parameters to pass in the xslt</param>
        /// <returns>Output string as a result of the transformation</returns>
        public static string TransformUsingXsltFromResource(this XmlReader xmlReader, string urlXslt, XsltArgumentList arguments = null) {
            // urlXslt must be a relative URI, resolved against the application's resources; an
            // absolute string makes the Uri constructor throw UriFormatException.
            using (Stream streamXslt = System.Windows.Application.GetResourceStream(new Uri(urlXslt, UriKind.Relative)).Stream) {
                return xmlReader.TransformUsingXsltFromStream(streamXslt, arguments);
            }
        }

        /// <summary>
        /// Transforms an input xml stream (<see cref="XmlReader"/>) with a Xslt (<see cref="Stream"/>).
        /// </summary>
        /// <param name="xmlReader"><see cref="XmlReader"/> with input xml content</param>
        /// <param name="streamXslt">Xslt <see cref="Stream"/></param>
        /// <param name="arguments">Optional parameters to pass in the xslt</param>
        /// <returns>Output string as a result of the transformation</returns>
        public static string TransformUsingXsltFromStream(this XmlReader xmlReader, Stream streamXslt, XsltArgumentList arguments = null) {
            // The stylesheet is compiled again on every call; nothing is cached. Load(XmlReader)
            // uses the default XsltSettings, so the document() function and embedded script are
            // off.
            XslCompiledTransform xslct = new XslCompiledTransform();
            // With default settings the reader leaves streamXslt open, so the caller keeps
            // ownership of it. DTDs in the stylesheet are prohibited.
            using (XmlReader readerXslt = XmlReader.Create(streamXslt)) {
                xslct.Load(readerXslt);
            }

            // StringWriter reports UTF-16, so any XML declaration in the output names utf-16
            // whatever xsl:output says.
            StringBuilder sb = new StringBuilder();
            using (StringWriter outputStream = new StringWriter(sb)) {
                // This reads through xmlReader but does not close it; the caller owns it.
                xslct.Transform(xmlReader, arguments, outputStream);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Transforms an input xml stream (<see cref="XmlReader"/>) with a Xslt. The Xslt must be file path.
        /// </summary>
        /// <param name="xmlReader"><see cref="XmlReader"/> with input xml content</param>
        /// <param name="fileNameXslt">Xslt file path</param>
        /// <param name="result"><see cref="Stream"/> where to write the output</param>
        /// <param name="arguments">Optional parameters to pass in the xslt</param>
        public static void TransformUsingXsltFromFile(this XmlReader xmlReader, string fileNameXslt, Stream result, XsltArgumentList arguments = null) {
            // Same rules as the string overload, except the output goes to result.
            using (FileStream streamXslt = new FileStream(fileNameXslt, FileMode.Open, FileAccess.Read)) {
                xmlReader.TransformUsingXsltFromStream(streamXslt, result, arguments);
            }
        }

        /// <summary>
        /// Transforms an input xml stream (<see cref="XmlReader"/>) with a Xslt. The Xslt must be an embedded resource.
        /// </summary>
        /// <param name="xmlReader"><see cref="XmlReader"/> with input xml content</param>
        /// <param name="urlXslt">Xslt embedded resource</param>
        /// <param name="result"><see cref="Stream"/> where to write the output</param>
        /// <param name="arguments">Optional parameters to pass in the xslt</param>
        public static void TransformUsingXsltFromResource(this XmlReader xmlReader, string urlXslt, Stream result, XsltArgumentList arguments = null) {
            // urlXslt must be a relative URI, as in the string overload.
            using (Stream streamXslt = System.Windows.Application.GetResourceStream(new Uri(urlXslt, UriKind.Relative)).Stream) {
                xmlReader.TransformUsingXsltFromStream(streamXslt, result, arguments);
            }
        }

        /// <summary>
        /// Transforms an input xml stream (<see cref="XmlReader"/>) with a Xslt (<see cref="Stream"/>).
        /// </summary>
        /// <param name="xmlReader"><see cref="XmlReader"/> with input xml content</param>
        /// <param name="streamXslt">Xslt <see cref="Stream"/></param>
        /// <param name="result"><see cref="Stream"/> where to write the output</param>
        /// <param name="arguments">Optional parameters to pass in the xslt</param>        
        public static void TransformUsingXsltFromStream(this XmlReader xmlReader, Stream streamXslt, Stream result, XsltArgumentList arguments = null) {
            XslCompiledTransform xslct = new XslCompiledTransform();
            using (XmlReader readerXslt = XmlReader.Create(streamXslt)) {
                xslct.Load(readerXslt);
            }

            // Output encoding comes from the stylesheet's xsl:output settings. The result stream
            // is left open for the caller.
            xslct.Transform(xmlReader, arguments, result);
        }

    }

}
