/*
 * Holds an authority string with device and body byte arrays, and reads and writes them as an XML
 * element with authority, device and body children, the two arrays in Base64. Files sit in a
 * database folder, one per authority, named from the hex of the authority's UTF-8 bytes. FromFile,
 * FromString and FromXmlReader read that layout; WriteTo and WriteTLF write the same layout.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;

namespace Jalvador.HMI.Support
{
    /// <summary>Jalvador Licence File</summary>
    public class TLF
    {
        private const string s_keyTLF = "TLF";
        private const string s_keyAuthority = "authority";
        private const string s_keyDevice = "device";
        private const string s_keyBody = "body";

        public readonly string Authority;
        public readonly byte[] Device;
        public readonly byte[] Body;

        /// <summary>
        /// Copies the first count bytes into a new array, so later changes to the caller's buffer
        /// do not reach this object. Null stays null, and a count larger than the array makes
        /// Array.Copy throw.
        /// </summary>
        private static byte[] SubArray(byte[] arr, int count)
        {
            if (arr == null)
            {
                return null;
            }
            byte[] subArr = null;
            subArr = new byte[count];
            Array.Copy(arr, subArr, count);
            return subArr;
        }

        public TLF(string authority, byte[] device, int deviceLen, byte[] body, int bodyLen)
            : this(authority, SubArray(device, deviceLen), SubArray(body, bodyLen))
        { ; }

        protected TLF(string authority, byte[] device, byte[] body)
        {
            Authority = authority;
            Device = device;
            Body = body;
        }

        public static string FileNameForAuthority(string authority)
        {
            byte[] authorityBytes = Encoding.UTF8.GetBytes(authority);
            // Two hex digits per byte plus four characters for the extension. For example,
            // authority AB gives bytes 0x41 0x42 and the name 4142.TLF.
            StringBuilder sb = new StringBuilder(authorityBytes.Length * 2 + 4);
            foreach (byte b in authorityBytes)
            {
                sb.Append(b.ToString("X2"));
            }
            sb.Append(".TLF");
            return sb.ToString();
        }

        public static TLF FromAuthority(string authority, string databasePath)
        {
            // A null or empty authority, or no file for it, gives null rather than an exception.
            if (string.IsNullOrEmpty(authority))
            {
                return null;
            }
            string filePath = Path.Combine(databasePath, FileNameForAuthority(authority));
            if (!File.Exists(filePath))
            {
                return null;
            }
            return FromFile(filePath);
        }

        public static TLF FromFile(string file)
        {
            using (IJalvadorXmlReader reader = new XmlTGDReader(file))
            {
                try
                {
                    return FromXmlReader(reader);
                }
                catch (Exception e)
                {
                    // Only the original exception's message is kept, prefixed with the file path.
                    throw new ApplicationException(string.Format("Error in {0}: {1}", file, e.Message));
                }
            }
        }

        public static TLF FromString(string content)
        {
            using (StringReader stringReader = new StringReader(content))
            {
                using (IJalvadorXmlReader reader = new XmlTGDReader(stringReader))
                {
                    return FromXmlReader(reader);
                }
            }
        }

        public static TLF FromXmlReader(IJalvadorXmlReader reader)
        {
            // The reader must already be on the TLF element. The name check is ordinal, so the
            // case must match.
            if (reader.Name.Equals(s_keyTLF, StringComparison.Ordinal))
            {
                string authority = null;
                byte[] device = null;
                byte[] body = null;
                // The delegate stores each known child and reports any other as Unknown. A
                // repeated child overwrites the earlier value, and invalid Base64 makes
                // Convert.FromBase64String throw FormatException.
                reader.ReadXmlNode(null, delegate(IJalvadorXmlReader r)
                {
                    switch (r.Name)
                    {
                        case s_keyAuthority:
                            authority = reader.ReadString();
                            break;
                        case s_keyDevice:
                            device = Convert.FromBase64String(reader.ReadString());
                            break;
                        case s_keyBody:
                            body = Convert.FromBase64String(reader.ReadString());
                            break;
                        default:
                            TelteRix.WriteLine("TLF: <{0}> is unknown", r.Name);
                            return XmlNodeReadResult.Unknown;
                    }
                    return XmlNodeReadResult.Parsed;
                }, null);
                // All three parts are required; an empty authority counts as missing.
                if (device == null || body == null || string.IsNullOrEmpty(authority))
                {
                    throw new ApplicationException(string.Format("Incomplete TLF data"));
                }
                return new TLF(authority, device, body);
            }
            else
            {
                throw new ApplicationException(string.Format("Expected {0} tag missing", s_keyTLF));
            }
        }

        public void WriteTo(string databasePath)
        {
            string destFile = Path.Combine(databasePath, FileNameForAuthority(Authority));
            // FileMode.Create overwrites any existing file for the same authority.
            using (FileStream stream = new FileStream(destFile, FileMode.Create, FileAccess.ReadWrite))
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, Encoding.UTF8))
                {
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xmlTextWriter.Indentation = 4;
                    xmlTextWriter.WriteStartDocument();
                    WriteTLF(xmlTextWriter);
                    xmlTextWriter.WriteEndDocument();
                }
            }
        }

        public void WriteTLF(XmlTextWriter sw)
        {
            // Writes the children with the names and order that FromXmlReader accepts. Device and
            // Body must not be null.
            sw.WriteStartElement(s_keyTLF);
            sw.WriteStartElement(s_keyAuthority);
            sw.WriteString(Authority);
            sw.WriteEndElement();
            sw.WriteStartElement(s_keyDevice);
            sw.WriteBase64(Device, 0, Device.Length);
            sw.WriteEndElement();
            sw.WriteStartElement(s_keyBody);
            sw.WriteBase64(Body, 0, Body.Length);
            sw.WriteEndElement();
            sw.WriteEndElement();
        }
    }

}
