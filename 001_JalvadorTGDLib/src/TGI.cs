/*
 * Loads and saves a small XML network configuration made of client address, gateway, server
 * address, locale and a list of keyboard locales. LoadFromFile first resets every field from the
 * static Default instance, then overwrites only the fields whose elements appear under the root.
 * SaveToFile writes the fields back in a fixed order. When PreserveUnknownElements is set,
 * elements the loader does not recognize are kept as raw XML and written back between two marker
 * comments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib {
    /// <summary>
    /// Manipulates the <c>TGI</c> configuration file
    /// </summary>
	public class TGI {
        /// <summary>
        /// Holds the OuterXml of each child element LoadFromXml did not recognize, in document
        /// order. It is filled only while PreserveUnknownElements is true and stays null until the
        /// first such element is found.
        /// </summary>
        private List<string> _unknownElements;

        /// <summary>
        /// The IP address of the PC
        /// </summary>
        public String ClientIP;

        /// <summary>
        /// The IP address of the client's network gateway
        /// </summary>
        public String ClientGateway;

        /// <summary>
        /// The IP address of the server
        /// </summary>
        public String ServerIP;

        /// <summary>The locale that the client should debug in</summary>
        public String Locale;

        /// <summary>The optional keyboard locales that the client should debug in</summary>
        public String[] KbdLocales;

		/// <summary>
		/// Name of the root element; LoadFromXml throws for any other root name, and the comparison
		/// is case-sensitive.
		/// </summary>
		private const String _keyTGI = "JalvadorEngineConfig";
		private const String _keyClientIP = "LocalAddress";
        private const String _keyClientGateway = "Gateway";
        private const String _keyServerIP = "MCAddress";
        private const String _keyServerPort = "Port";
        private const String _keyLocale = "Locale";
        private const String _keyExtraKbdLocales = "ExtraKbdLocales";
        /// <summary>
        /// Separator for the KbdLocales list: SaveToXml joins with its first character, and
        /// LoadFromXml splits on it.
        /// </summary>
        private readonly char[] s_LocaleSeparator = new[] { ';' };

        /// <summary>
        /// Loads defaults values
        /// </summary>
        public void LoadDefaults() {
			// The values are copied from the static Default instance; KbdLocales copies the array
			// reference, not its contents.
			this.ClientIP = Default.ClientIP;
			this.ServerIP = Default.ServerIP;
			this.ClientGateway = Default.ClientGateway;
            this.Locale = Default.Locale;
            this.KbdLocales = Default.KbdLocales;
            // Clearing stops elements kept from an earlier load from being written out again after
            // a reload. The null check is needed because the list is created only when the first
            // unknown element is seen.
            this._unknownElements?.Clear();
        }

        /// <summary>
        /// Saves the current configuration to the specified file
        /// </summary>
        /// <param name="fileName">Path to the file</param>
		public void SaveToFile(String fileName) {
			// FileMode.Create truncates an existing file, so a failure part-way through leaves an
			// incomplete file.
			using(var fs = new FileStream(fileName,FileMode.Create,FileAccess.ReadWrite)) {
				using(var writer = new XmlTextWriter(fs,Encoding.UTF8) {
					Formatting = Formatting.Indented,
					Indentation = 4
				}) {
					// SaveToXml writes only the root element, so the document start and end have
					// to wrap it here.
					writer.WriteStartDocument();
					this.SaveToXml(writer);
					writer.WriteEndDocument();
				}
			}
		}

		/// <summary>
		/// Serializes the current configuration to XML
		/// </summary>
		/// <param name="xml">Ref to <c>XmlTextWritter</c> instance</param>
		private void SaveToXml(XmlTextWriter xml) {
			xml.WriteStartElement(_keyTGI);
			xml.WriteElementString(_keyServerIP,this.ServerIP);
			xml.WriteElementString(_keyClientIP,this.ClientIP);
            xml.WriteElementString(_keyClientGateway, this.ClientGateway);
            // A null or empty Locale writes no element; on the next load Locale then keeps the
            // value LoadDefaults put there.
            if (!String.IsNullOrEmpty(this.Locale)) {
                xml.WriteElementString(_keyLocale, this.Locale);
            }

            // Empty entries are skipped, and the separator goes only between kept entries, so
            // {"en-US", "", "fr-FR"} becomes "en-US;fr-FR". A null array writes no element. An
            // array with only empty entries writes an empty element, which LoadFromXml turns back
            // into null.
            var kbdLocales = this.KbdLocales;
            if (kbdLocales != null) {
                var str = new StringBuilder(32);

                for (int ndx = 0; ndx < kbdLocales.Length; ndx++) {
                    if (!String.IsNullOrEmpty(kbdLocales[ndx])) {
                        if (str.Length > 0) { str.Append(s_LocaleSeparator[0]); }
                        str.Append(kbdLocales[ndx]);
                    }
                }
                xml.WriteElementString(_keyExtraKbdLocales, str.ToString());
            }

            if (this.PreserveUnknownElements && this._unknownElements != null && this._unknownElements.Count > 0) {
                // WriteRaw bypasses the writer's own indentation, so one indent level is built by
                // hand. With Indentation 4 and a space IndentChar this gives four spaces.
                var indentString = string.Empty;
                if (xml.Formatting == Formatting.Indented) {
                    var builder = new StringBuilder(xml.Indentation);
                    builder.Append(xml.IndentChar, xml.Indentation);
                    indentString = builder.ToString();
                }

                // The marker comments bracket the preserved elements. LoadFromXml skips comment
                // nodes, so the markers are not collected as unknown elements on the next load.
                xml.WriteComment("Unrecognized by editor:");
                xml.WriteWhitespace("\n");
                foreach (var element in this._unknownElements) {
                    if (xml.Formatting == Formatting.Indented) {
                        xml.WriteRaw(indentString);
                    }
                    // The stored OuterXml is written unchanged and without escaping, which
                    // reproduces the element exactly as it was read.
                    xml.WriteRaw(element);
                    xml.WriteWhitespace("\n");
                }
                if (xml.Formatting == Formatting.Indented) {
                    xml.WriteRaw(indentString);
                }
                xml.WriteComment(":Unrecognized by editor");
                xml.WriteWhitespace("\n");
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Throws ApplicationException when the root name is not the expected one. Each recognized
        /// child overwrites its field, so if an element repeats, the last one wins.
        /// </summary>
        private void LoadFromXml(XmlElement xml) {
            if ( String.Compare(xml.Name, TGI._keyTGI) != 0 ) { 
                throw new ApplicationException(Localizable.StrMissingXMLContent + TGI._keyTGI);
            }

            foreach (XmlNode node in xml.ChildNodes) {
                if (node.NodeType == XmlNodeType.Comment) {
                    continue;
                }

                switch (node.Name) {
                    case _keyClientIP:
                        this.ClientIP = node.InnerText;
                        break;

                    case _keyClientGateway:
                        this.ClientGateway = node.InnerText;
                        break;

                    case _keyServerIP:
                        this.ServerIP = node.InnerText;
                        break;

                    case _keyLocale:
                        // Only trailing whitespace is removed; leading whitespace stays in the
                        // value.
                        this.Locale = node.InnerText.TrimEnd();
                        break;

                    case _keyExtraKbdLocales:     // string containing character separated list of locales
                        var localeString = node.InnerText.TrimEnd();
                        // RemoveEmptyEntries drops empty pieces, so "en-US;;de-DE;" yields
                        // ["en-US", "de-DE"]. An empty result becomes null, which matches the case
                        // SaveToXml skips.
                        this.KbdLocales = localeString.Split(s_LocaleSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (this.KbdLocales.Length == 0)
                            this.KbdLocales = null;
                        break;

                    default:
                        // Unrecognized elements are kept only if PreserveUnknownElements was set
                        // before loading; otherwise they are dropped silently.
                        if (this.PreserveUnknownElements)  { 
                            if (this._unknownElements == null) {
                                this._unknownElements = new List<string>();
                            }
                            this._unknownElements.Add(node.OuterXml);
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Load a configuration from file
        /// </summary>
        /// <param name="fileName">The path to the file to load</param>
        public void LoadFromFile(string fileName) {
            // move the default values into place first
            this.LoadDefaults();
            // XmlDocument.Load throws on a missing file or malformed XML; by then the fields
            // already hold the defaults.
            var doc = new XmlDocument();
            doc.Load(fileName);
            var root = doc.DocumentElement;
            if (root != null) {
                LoadFromXml(root);
            }
        }

        /// <summary>
        /// Must be true before LoadFromFile for unknown elements to be captured, and true at
        /// SaveToFile for them to be written back.
        /// </summary>
        public bool PreserveUnknownElements { get; set; }

        /// <summary>
        /// Default network configuration.
        /// </summary>
        public static readonly TGI Default = new TGI {
			ClientIP = "192.168.0.251",
			ServerIP = "192.168.0.250",
			ClientGateway = "192.168.0.1",
            Locale = "en-US",
            KbdLocales = null
        };
	}
}
