/*
 * Provides a base for generators that turn an XML element tree into text written to a
 * StreamWriter. Transform calls the begin hook on the template, then the per-item hook on each
 * child element, then the end hook, each with new lines enabled. Subclasses share the _indent
 * counter through Indent, Unindent and ApplyIndent, so each Indent needs a matching Unindent to
 * keep later output aligned. MemoryTextStream lets a subclass write into a buffer, then copy it
 * out or read it as a string.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using System.Linq;

using System.IO;
using System.Text;

namespace Jalvador.SharedLibrary
{
    public abstract class CodeGeneratorBase : IXmlTransform
    {
        /// <summary>
        /// Number of IndentString copies ApplyIndent writes; at zero or below, the loop writes
        /// nothing.
        /// </summary>
        protected int _indent;

        protected abstract void GenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines);

        protected abstract void BeginGenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines);

        protected abstract void EndGenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines);

        public abstract XElement Parse(IItemBase program);

        public abstract XElement Parse(string source);

        public abstract void Replace(IItemBase program, IEnumerable<XElement> existing, IEnumerable<XElement> replacement);

        public abstract bool CanReplace(IItemBase program, out string reason);

        protected static MemoryTextStream CreateMemoryTextStream()
        {
            return new MemoryTextStream();
        }

        #region IXmlTransform Members

        public virtual void Transform(XElement template, StreamWriter stream)
        {
            BeginGenerateCodeCore(template, stream, true);

            // Only direct child elements are visited; text, comments and deeper descendants are
            // left to GenerateCodeCore.
            foreach (XElement item in template.Nodes().OfType<XElement>())
            {
                GenerateCodeCore(item, stream, true);
            }

            EndGenerateCodeCore(template, stream, true);
        }

        #endregion IXmlTransform Members

        protected class MemoryTextStream : System.IDisposable
        {
            private MemoryStream _stream;
            private StreamWriter _writer;

            public MemoryTextStream()
            {
                _stream = new MemoryStream();
                _writer = new StreamWriter(_stream);
            }

            public StreamWriter Writer
            {
                get { return _writer; }
            }

            /// <summary>
            /// Writes everything buffered so far into other, then disposes this buffer, so Writer
            /// returns null afterwards and the instance cannot be written to again.
            /// </summary>
            public void CopyTo(StreamWriter other)
            {
                // Flushing moves buffered characters into the memory stream before rewinding;
                // without it, recently written text could be missing from the copy.
                _writer.Flush();
                _stream.Seek(0, SeekOrigin.Begin);

                using (var reader = new StreamReader(_stream))
                {
                    var content = reader.ReadToEnd();
                    other.Write(content);
                }

                Dispose();
            }

            /// <summary>
            /// Returns the contents of the text stream. Unlike <see cref="CopyTo"/>, this does not empty the
            /// stream, so more content can be written to the writer after calling <see cref="ToString"/>.
            /// </summary>
            /// <returns>A <see cref="string"/> containing the contents of the stream.</returns>
            public override string ToString()
            {
                _writer.Flush();
                long originalPosition = _stream.Position;
                _stream.Seek(0, SeekOrigin.Begin);
                // leaveOpen is true, so disposing the reader leaves the memory stream usable for
                // more writes.
                using (var reader = new StreamReader(_stream, Encoding.UTF8, true, 1024, true))
                {
                    var content = reader.ReadToEnd();
                    // Restoring the position makes later writes append at the end instead of
                    // overwriting from the start.
                    _stream.Seek(originalPosition, SeekOrigin.Begin);
                    return content;
                }
            }

            public void Dispose()
            {
                // The null checks make a second Dispose, such as the one CopyTo already performs,
                // do nothing.
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }

                if (_stream != null)
                {
                    _stream.Dispose();
                    _stream = null;
                }
            }
        }

        /// <summary>
        /// ApplyIndent writes this once per level; for example, an _indent of 3 gives three tabs.
        /// </summary>
        protected virtual string IndentString => "\t";

        protected void ApplyIndent(StreamWriter stream)
        {
            for (int i = 0; i < _indent; i++)
            {
                stream.Write(IndentString);
            }
        }

        protected void Indent()
        {
            _indent++;
        }

        protected void Unindent()
        {
            _indent--;
        }

        protected void NewLine(StreamWriter stream)
        {
            // Writes a carriage return and line feed on every platform.
            stream.Write("\r\n");
        }
    }
}
