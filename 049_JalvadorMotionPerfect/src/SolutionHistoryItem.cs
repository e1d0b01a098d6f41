/*
 * Holds one solution history entry: a file path, or the default solution when the file name is
 * null or empty. The entry is written to and read from a "Solution" XML element. Default entries
 * are stored with an IsDefault attribute and all others with a FileName attribute.
 */
using System;
using System.IO;
using System.Xml;

namespace Jalvador.MotionPerfect
{
    public class SolutionHistoryItem
    {
        internal const string _keySolution = "Solution";
        internal const string _keyIsDefault = "IsDefault";
        internal const string _keyFileName = "FileName";
        
        public SolutionHistoryItem(string fileName)
        {
            _fileName = fileName;
        }

        public bool IsDefault
        {
            get
            {
                return string.IsNullOrEmpty(FileName);
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
        }

        public bool IsSame(SolutionHistoryItem other)
        {
            if (other == null)
            {
                return false;
            }
            // Two default entries are always the same. Otherwise the file names are compared
            // case-insensitively with the invariant culture, so "C:\A.sln" and "c:\a.SLN" are the
            // same.
            return ((IsDefault && other.IsDefault) || string.Compare(FileName, other.FileName, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        internal void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keySolution);
            if (IsDefault)
            {
                sw.WriteAttributeString(_keyIsDefault, IsDefault.ToString());
            }
            else
            {
                sw.WriteAttributeString(_keyFileName, FileName);
            }
            sw.WriteEndElement();
            sw.Flush();
        }

        internal bool LoadFromXml(XmlElement element)
        {
            // The IsDefault attribute is read into _fileName for the moment. If it is absent,
            // cannot be parsed or is false, the FileName attribute is read instead.
            _fileName = element.GetAttribute(_keyIsDefault);
            bool def = false;
            if (string.IsNullOrEmpty(_fileName) || !bool.TryParse(_fileName, out def) || !def)
            {
                _fileName = element.GetAttribute(_keyFileName);
            }
            else
            {
                _fileName = string.Empty;
            }
            // Returns false when a non-default entry names a file that no longer exists. _fileName
            // is still set in that case.
            return IsDefault || File.Exists(FileName);
        }

        private string _fileName;
    }
}
