/*
 * Wraps a reader handle obtained from ECD_Helper.__btgd_alloc behind IJalvadorXmlReader, so
 * callers can walk a file as if it were XML. Each navigation call and property forwards to a
 * matching ECD_Helper function using _handle. Name and Value turn the string pointers returned by
 * the helper into Unicode strings, and keep the last string with its handle so they convert again
 * only when the handle changes. Close or Dispose releases the handle and resets the cached
 * strings.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace Jalvador.HMI.Support {
    class BinTGDReader : IJalvadorXmlReader, IDisposable {
        public BinTGDReader(string file, int context) {
            // _handle is set by the out parameter before the status is checked. An ECD_ERROR_CRYPT
            // status becomes a decrypt error, and any other status besides ECD_OK becomes an
            // access or data error. Both messages name only the file, not its directory.
            ECD_Status status = ECD_Helper.__btgd_alloc(out _handle, file, context);

            switch (status) {
                case ECD_Status.ECD_ERROR_CRYPT:
                    throw new System.ApplicationException("File decrypt error: " + Path.GetFileName(file));
                case ECD_Status.ECD_OK:
                    break;
                default:
                    throw new System.ApplicationException("File access or data error: " + Path.GetFileName(file));
            }            
        }

        public bool MoveToFirstAttribute() {
            return ECD_Helper.__btgd_mtfa(_handle);
        }

        public bool MoveToNextAttribute() {
            return ECD_Helper.__btgd_mtna(_handle);
        }

        public XmlNodeType MoveToContent() {
            int r = ECD_Helper.__btgd_mtc(_handle);
            // The int from __btgd_mtc is cast straight to XmlNodeType, so its values must line up
            // with that enum.
            return (XmlNodeType)r;
        }

        public bool Read() {
            // This has to be read before advancing, because IsEmptyElement and NodeType describe
            // the current node.
            bool wasEmptyElement = IsEmptyElement && NodeType == XmlNodeType.Element;

            bool r = ECD_Helper.__btgd_rd(_handle);

            if (wasEmptyElement) {
                // After an empty element, __btgd_rd is called a second time and only that call's
                // result is returned.
                r = ECD_Helper.__btgd_rd(_handle);
            }

            return r;
        }

        public bool IsEmptyElement {
            get {
                return ECD_Helper.__btgd_iee(_handle);
            }
        }

        public string Name {
            get {
                int nh = ECD_Helper.__btgd_n(_handle);
                if (nh < 0) { _name = string.Empty; _lastNameHandle = -1; }
                else if (nh != _lastNameHandle) {
                    var ptr = ECD_Helper.__btgd_getn(_handle, nh);
                    _name = Marshal.PtrToStringUni(ptr);
                    _lastNameHandle = nh;
                }

                return _name;
            }
        }

        public string Value {
            get {
                int nv = ECD_Helper.__btgd_v(_handle);
                if (nv < 0) { _value = string.Empty; _lastValueHandle = -1; }
                else if (nv != _lastValueHandle) {
                    var ptr = ECD_Helper.__btgd_getv(_handle, nv);
                    _value = Marshal.PtrToStringUni(ptr);
                    _lastValueHandle = nv;
                }

                return _value;
            }
        }

        public XmlNodeType NodeType {
            get {
                return (XmlNodeType)ECD_Helper.__btgd_nt(_handle);
            }
        }

        public string ReadString() {
            var ptr = ECD_Helper.__btgd_rs(_handle);
            return Marshal.PtrToStringUni(ptr);
        }

        public void Skip() {
            ECD_Helper.__btgd_skip(_handle);
        }

        public bool MoveToAttribute(string name) {
            return ECD_Helper.__btgd_mta(_handle, name);
        }

        public int Depth {
            get {
                return ECD_Helper.__btgd_depth(_handle);
            }
        }

        public void Close() {
            // Setting _handle to -1 makes a second Close, or a Dispose after Close, do nothing.
            if (_handle >= 0) {
                ECD_Helper.__btgd_release(_handle);
                _handle = -1;
                _name = _value = string.Empty;
                _lastNameHandle = _lastValueHandle = -1;
            }
        }

        public void Dispose() {
            Close();
        }

        private int _handle = -1;
        private int _lastNameHandle = -1;
        private string _name = string.Empty;
        private int _lastValueHandle = -1;
        private string _value = string.Empty;
    }

}
