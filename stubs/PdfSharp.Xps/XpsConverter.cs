// Stand-in for PdfSharp.Xps's XpsConverter (not served): the XPS to PDF renderer is not part of this
// stand-in, so Convert reports that and writes no file.
using System;
using PdfSharp.Xps.XpsModel;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        public static void Convert(XpsDocument xpsDocument, string pdfFilename, int docIndex, Action<int> progressCallback)
        {
            if (xpsDocument == null)
                throw new ArgumentNullException("xpsDocument");
            if (pdfFilename == null)
                throw new ArgumentNullException("pdfFilename");
            throw new NotSupportedException("XPS to PDF conversion is not available in the PdfSharp.Xps stand-in.");
        }
    }
}
