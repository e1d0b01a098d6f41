// Stand-in for PdfSharp.Xps's XpsModel.XpsDocument (not served): an XPS file held open for XpsConverter.
using System;
using System.IO;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument : IDisposable
    {
        private FileStream _stream;

        private XpsDocument(string path)
        {
            Path = path;
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public string Path { get; private set; }

        public static XpsDocument Open(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            return new XpsDocument(path);
        }

        public void Close()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
