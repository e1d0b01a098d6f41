/*
 * Reads and writes a version description stored as an XML file with a UniplayVersionData root,
 * holding platform, Windows version, canvas size, Qt and client versions and several text fields.
 * Two of these values are stored as one integer that packs two 16-bit halves, and the nested
 * MajorMinor struct unpacks them on load. SaveToFile shifts and ORs them back into one integer.
 * LoadFromFile resets first, so values missing from the file keep their reset state.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Responsible for storing Uniplay version related parameters
    /// </summary>
    public class UniplayVersionFile
    {
        /// <summary>
        /// A field rather than an auto-property, because the loader sets Width and Height on it
        /// directly; a struct returned by a property would be a copy.
        /// </summary>
        System.Drawing.Size _canvasSize;

        public const string DefaultFileName = "Uniplay.dat";
        #region --- private constants ---
        private const string _keyUniplayVersionData = "UniplayVersionData";

        private const string _keyWindowsVersion = "windows_version";
        private const string _keyPlatform = "platform";
        private const string _keyCanvasSize = "canvas_size";
        private const string _keyQtVersion = "qt_version";
        private const string _keyEngineVersion = "engine_version";
        private const string _keyClientVersion = "executable_version";
        private const string _keyTECPVersion = "tecp_version";
        private const string _keyDeviceType = "device_type";
        private const string _keyID = "id";
        private const string _keySignature = "signature";

        #endregion

        #region --- public properties ---
        public string WindowsVersion { get; private set; }
        public int Platform { get; private set; }
        public System.Drawing.Size CanvasSize
        {
            get
            {
                return _canvasSize;
            }
            private set
            {
                _canvasSize = value;
            }
        }
        public System.Version QtVersion { get; private set; }
        public System.Version ClientVersion { get; private set; }
        public string TECPVersion { get; private set; }
        public string DevType { get; private set; } 
        public string ID { get; private set; }
        public string Signature { get; private set; }
        #endregion

        #region --- private methods ---

        #region --- load ---

        /// <summary>
        /// Clears the version strings, sets empty Version objects and zeroes the platform and
        /// canvas size; the remaining text properties keep their values.
        /// </summary>
        public void Reset()
        {
            WindowsVersion =  string.Empty;
            TECPVersion = string.Empty;
            this.QtVersion = new Version();
            ClientVersion = new Version();
            Platform = 0;
            _canvasSize.Width = _canvasSize.Height = 0;
        }

        /// <summary>
        /// Splits one int into a high 16-bit half (Major) and a low 16-bit half (Minor).
        /// </summary>
        struct MajorMinor
        {
            public static MajorMinor FromSingleValueString(string val)
            {
                int res;
                // Non-numeric text stops the load with a localized FormatException that includes
                // the text.
                if (!int.TryParse(val, out res))
                    throw new FormatException(string.Format(Localizable.MsgValue0CannotBeParsed, val));
                // For example, 393217 is 6 << 16 | 1, giving Major 6 and Minor 1.
                return new MajorMinor() { Minor = (ushort)(res & 0xFFFF), Major = (ushort)(res >> 16) };
            }

            public string ToSingleValueString()
            {
                return string.Format("{0}.{1}", this.Major, this.Minor);
            }
            public ushort Minor;
            public ushort Major;
        }


        /// <summary>
        /// Loads itself from an xml file
        /// </summary>
        /// <param name="xml"></param>
        private void LoadFromXml(XmlElement xml)
        {
            // With any other root element, nothing is read.
            if (string.Compare(xml.Name, _keyUniplayVersionData) != 0)
                return;
            foreach (XmlNode current in xml.ChildNodes)
            {
                switch (current.Name)
                {
                    case _keyPlatform:
                        Platform = int.Parse(current.InnerText);
                        break;
                    case _keyWindowsVersion:
                        // Turns a packed number into "Major.Minor" text; 393217 becomes "6.1".
                        this.WindowsVersion = MajorMinor.FromSingleValueString(current.InnerText).ToSingleValueString();
                        break;
                    case _keyCanvasSize:
                        {
                            // The width is the high half and the height is the low half. For
                            // example, 83886880 is 1280 << 16 | 800, which gives 1280 by 800.
                            MajorMinor wh = MajorMinor.FromSingleValueString(current.InnerText);
                            _canvasSize.Width = wh.Major;
                            _canvasSize.Height = wh.Minor;
                        }
                        break;
                    case _keyQtVersion:
                        // The Version constructor throws on text that is not a valid version,
                        // which stops the load.
                        this.QtVersion = new Version(current.InnerText);
                        break;
                    case _keyEngineVersion:
                    // Both element names fill ClientVersion; if both are present, the one that
                    // comes later in the file wins.
                    case _keyClientVersion:
                        ClientVersion = new Version(current.InnerText);
                        break;
                    case _keyTECPVersion:
                        TECPVersion = current.InnerText;
                        break;
                    case _keyDeviceType:
                        DevType = current.InnerText;
                        break;
                    case _keyID:
                        ID = current.InnerText;
                        break;
                    case _keySignature:
                        Signature = current.InnerText;
                        break;
                    default:
                        break;
                }
            }
        }
        public void LoadFromFile(string fileName)
        {
            // Values not present in the file keep what Reset set.
            Reset();
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            XmlElement root = doc.DocumentElement;
            if (root != null)
                LoadFromXml(root);
        }
        #endregion

        #region --- save ---

        /// <summary>
        /// Creates or updates an xml file containing UniplayVersion data.
        /// </summary>
        /// <param name="fileName">name of the file to be created or updated</param>
        public void SaveToFile(string fileName)
        {
            // FileMode.Create replaces the contents of an existing file.
            using (FileStream fStr = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(fStr, System.Text.Encoding.UTF8))
                {
                    xmlWriter.Formatting = System.Xml.Formatting.Indented;
                    xmlWriter.Indentation = 4;
                    xmlWriter.WriteStartDocument();

                    SaveToXml(xmlWriter);

                    xmlWriter.WriteEndDocument();
                }
            }
        }

        private void SaveToXml(XmlWriter xml)
        {
            xml.WriteStartElement(_keyUniplayVersionData);
            xml.WriteStartElement(_keyPlatform);
            // Written as decimal text, which int.Parse reads back on load.
            xml.WriteString(this.Platform.ToString());
            xml.WriteEndElement();
            xml.WriteStartElement(_keyWindowsVersion);
            // Written packed, as LoadFromXml reads it: "Major.Minor" text as Major << 16 | Minor.
            Version windowsVersion;
            // Text that Version.TryParse cannot read, such as an empty string, is written as 0.
            xml.WriteValue(Version.TryParse(this.WindowsVersion, out windowsVersion) ? (windowsVersion.Major << 16) | windowsVersion.Minor : 0);
            xml.WriteEndElement();
            xml.WriteStartElement(_keyCanvasSize);
            // Packed the same way the loader splits it: width in the high 16 bits and height in
            // the low 16 bits.
            xml.WriteValue((this.CanvasSize.Width << 16) | (_canvasSize.Height));
            xml.WriteEndElement();
            // The same ClientVersion is written under both element names, so either one restores
            // it on load.
            xml.WriteStartElement(_keyEngineVersion);
            xml.WriteValue(this.ClientVersion.ToString());
            xml.WriteEndElement();
            xml.WriteStartElement(_keyClientVersion);
            xml.WriteValue(this.ClientVersion.ToString());
            xml.WriteEndElement();
            xml.WriteStartElement(_keyTECPVersion);
            xml.WriteValue(TECPVersion);
            xml.WriteEndElement();
            xml.WriteStartElement(_keyDeviceType);
            xml.WriteValue(DevType);
            xml.WriteEndElement();
            xml.WriteStartElement(_keyID);
            xml.WriteValue(ID);
            xml.WriteEndElement();
            xml.WriteStartElement(_keySignature);
            xml.WriteValue(Signature);
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        #endregion

        #endregion
    }
}
