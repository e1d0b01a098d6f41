/*
 * Keeps one set of page and polling parameters that is stored as an XML file with a TGV root
 * element. LoadFromFile resets the values, then reads the root's IsDefault attribute and its known
 * child elements; SaveToFile writes the same layout back. TGVRepository's static constructor loads
 * every *.TGV file from a "TGV" folder next to an assembly, skips files that fail to load, and
 * puts default entries first. GetDefaultTGV then returns a default entry, the first entry, or
 * null. SetDesignParameters copies the page size into an HMIDesign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Responsible for storing ToolGroup virtual related parameters
    /// </summary>
    public class TGV
    {
        /// <summary>
        /// A field rather than an auto-property, because Serializers.TryParseSize writes into it by
        /// ref.
        /// </summary>
        private System.Drawing.Size _pageSize;

        #region --- private constants ---
        private const string _keyTGV = "TGV";

        private const string _keyConfigName = "ConfigName";
        private const string _keyPlatform = "Platform";
        private const string _keyPageSize = "PageSize";
        private const string _keyPollGranularity = "PollGranularity";
        private const string _keyPollBase = "PollBase";
        private const string _keyIsDefault = "IsDefault";
        #endregion

        #region --- public properties ---
        public string ConfingName { get; private set; }
        public System.Drawing.Size PageSize
        {
            get
            {
                return _pageSize;
            }
            private set
            {
                _pageSize = value;
            } 
        }
        public uint PollGranularity { get; private set; }
        public uint PollBase { get; private set; }
        public bool IsDefault { get; private set; }
        #endregion

        #region --- private methods ---

        #region --- load ---

        /// <summary>
        /// Clears the name, size and poll values; IsDefault keeps its value.
        /// </summary>
        public void Reset()
        {
            ConfingName = string.Empty;
            _pageSize.Width = _pageSize.Height = 0;
            PollBase = PollGranularity = 0;
        }

        


        /// <summary>
        /// Loads itself from an xml file
        /// </summary>
        /// <param name="xml"></param>
        private void LoadFromXml(XmlElement xml)
        {
            // With any other root name, nothing is read and the values keep what Reset gave them.
            if (string.Compare( xml.Name, _keyTGV)!= 0)
                return;
            string isDefault = xml.GetAttribute(_keyIsDefault);
            if(!string.IsNullOrEmpty(isDefault))
                IsDefault = bool.Parse(xml.GetAttribute(_keyIsDefault));


            // Unknown child elements are ignored; if an element appears more than once, the last
            // one wins.
            foreach (XmlNode current in xml.ChildNodes)
            {
                switch (current.Name)
                {
                    case _keyConfigName:
                        ConfingName = current.InnerText;
                        break;
                    case _keyPageSize:
                        // A page size that cannot be parsed stops the load with a localized
                        // FormatException.
                        if (!Serializers.TryParseSize(current.InnerText, ref _pageSize))
                            throw new FormatException(Localizable.MsgSizeCannotBeParsed);
                        break;
                    case _keyPollGranularity:
                        // uint.Parse throws on text that is negative, not numeric, or too large,
                        // so one bad value fails the whole file.
                        PollGranularity = uint.Parse(current.InnerText);
                        break;
                    case _keyPollBase:
                        PollBase = uint.Parse(current.InnerText);
                        break;
                }
            }
        }
        public void LoadFromFile(string fileName)
        {
            // Resetting first stops values from an earlier load from staying when an element is
            // missing from this file.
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
        /// Creates or updates an xml file containing ToolGroup virtual information.
        /// </summary>
        /// <param name="fileName">name of the file to be created or updated</param>
        public  void SaveToFile(string fileName)
        {
            // FileMode.Create replaces the contents of an existing file.
            using (FileStream fStr = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(fStr, Encoding.UTF8))
                {                    
                    xmlWriter.Formatting = Formatting.Indented;
                    xmlWriter.Indentation = 4;
                    xmlWriter.WriteStartDocument();

                    SaveToXml(xmlWriter);

                    xmlWriter.WriteEndDocument();
                }
            }
        }

        private void SaveToXml(XmlWriter xml)
        {
            xml.WriteStartElement(_keyTGV);
            xml.WriteAttributeString(_keyIsDefault, this.IsDefault.ToString());
            xml.WriteStartElement(_keyConfigName);
            xml.WriteValue(ConfingName);
            xml.WriteEndElement();
            xml.WriteStartElement(_keyPageSize);
            // Written with a ',' separator, in the form Serializers.TryParseSize reads back on
            // load.
            xml.WriteValue(Serializers.SerializeSize(PageSize, ','));
            xml.WriteEndElement();
            xml.WriteStartElement(_keyPollGranularity);
            // XmlWriter.WriteValue has no uint overload; long holds every uint value, so the cast
            // loses nothing.
            xml.WriteValue((long)PollGranularity);
            xml.WriteEndElement();
            xml.WriteStartElement(_keyPollBase);
            xml.WriteValue((long)PollBase);
            xml.WriteEndElement();

            xml.WriteEndElement();
        }

        #endregion

        #endregion

        /// <summary>
        /// Imports TGV static members from associated TGV object
        /// </summary>
        /// <param name="target"></param>
        public void SetDesignParameters(HMIDesign target)
        {
            target.ScreenSize = PageSize;
        }
    }

    public static class TGVRepository
    {
        private static List<TGV> _items = new List<TGV>();
        static TGVRepository()
        {
            // The folder is found relative to the location of the assembly that contains
            // TGTRepository.
            string root = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(TGTRepository).Assembly.Location), "TGV");
            if (System.IO.Directory.Exists(root))
            {
                foreach (string str in System.IO.Directory.GetFiles(root, "*.TGV"))
                {
                    TGV tgv = new TGV();
                    // A file that throws while loading is skipped and not added, so one bad file
                    // does not block the rest.
                    try
                    {
                        tgv.LoadFromFile(str);
                        _items.Add(tgv);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Puts entries with IsDefault first. List.Sort is not stable, so the order among
                // entries with the same flag is not guaranteed.
                Items.Sort((l, r) => l.IsDefault == r.IsDefault ? 0 : l.IsDefault && !r.IsDefault ? -1 : 1);
            }
        }
        public static List<TGV> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Returns the first entry marked default, otherwise the first entry, or null when the
        /// folder was missing or every file failed.
        /// </summary>
        public static TGV GetDefaultTGV()
        {
            TGV result = _items.FirstOrDefault(x=>x.IsDefault);
            if (result == null && Items.Count > 0)
                result = Items[0];
            return result;
        }
    }
}
