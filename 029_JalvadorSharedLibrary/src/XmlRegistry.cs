using System;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Supports XML persistence in a non-standard XML file format.
    /// </summary>
    public class XmlRegistry
    {
        /// <summary>
        /// The name of the Contents element.
        /// </summary>
        private const string _keyContents = @"Contents";
        /// <summary>
        /// The name of the Content element.
        /// </summary>
        private const string _keyContent = @"Content";
        /// <summary>
        /// The name of the Name attribute of an element.
        /// </summary>
        private const string _keyName = @"Name";
        /// <summary>
        /// The name of the Version attribute of an element.
        /// </summary>
        private const string _keyVersion = @"Version";
            
        #region Instance items
        /// <summary>
        /// A CRC of the configuration data.
        /// </summary>
        private int XmlRegistryCRC { get; set;}

        /// <summary>
        /// The main Content property used for persisting non-standard XML content.
        /// </summary>
        private System.Xml.Linq.XElement _XMLContents =
            new System.Xml.Linq.XElement(_keyContents);
            
        /// <summary>
        /// Locker object used for sharing access across app threads.
        /// </summary>
        private readonly object _XMLContentsLock = new object();
        #endregion
        
        /// <summary>
        /// Sets the content for the specified Xml item name.
        /// </summary>
        public void SetXmlContent(string itemName, System.Xml.Linq.XElement content) 
        {
            // The wrapper is built outside the lock so only the swap into the tree holds it.
            System.Xml.Linq.XElement externalContent = CreateXmlContent(itemName);
            externalContent.Add(content);
        
            lock (_XMLContentsLock)
            {
                // FindXmlContent re-enters the same lock, which is allowed because Monitor locks
                // are reentrant on one thread.
                System.Xml.Linq.XElement existingContent = FindXmlContent(itemName);
                // Replacing keeps the item at its old position, so a changed item does not move to
                // the end of the file.
                if (existingContent != null) existingContent.ReplaceWith(externalContent);
                else                         _XMLContents.Add(externalContent);
            }
        }

        /// <summary>
        /// Retrieves the content with the specified name.
        /// </summary>
        public System.Xml.Linq.XElement GetXmlContent(string itemName) 
        {
            lock (_XMLContentsLock)
            {
                // A missing item is created and attached here, so reading marks the registry as
                // changed and the next Save writes an empty named entry.
                System.Xml.Linq.XElement externalContent = FindXmlContent(itemName);
                if (externalContent == null)
                {
                    externalContent = CreateXmlContent(itemName);
                    _XMLContents.Add(externalContent);
                }
                return externalContent;
            }
        }

        /// <summary>
        /// Removes content with the specified name from the contents property.
        /// </summary>
        public bool RemoveXmlContent(string itemName) 
        {
            lock (_XMLContentsLock)
            {
                System.Xml.Linq.XElement externalContent = FindXmlContent(itemName);
                if (externalContent == null) return false;
                externalContent.Remove();
                return true;
            }
        }

        /// <summary>
        /// Finds the content with the specified name.
        /// </summary>
        public System.Xml.Linq.XElement FindXmlContent(string itemName) 
        {
            lock (_XMLContentsLock)
            {
                // SingleOrDefault throws if two Content elements share a name, which a hand-edited
                // or merged file could produce; SetXmlContent itself never adds a duplicate.
                return _XMLContents.Elements(_keyContent)
                                   .SingleOrDefault(xe => xe.GetAttributeValueOrDefault(_keyName, string.Empty) == itemName);
            }
        }

        /// <summary>
        /// Enumerates the names of the available content.
        /// </summary>
        public string[] GetContentNames()
        {
            lock (_XMLContentsLock)
            {
                // Content elements without a Name attribute are skipped rather than reported with
                // an empty name.
                return _XMLContents.Elements()
                                   .Select(xe => new {xe, xaName = xe.Attribute(_keyName)})
                                   .Where(a => a.xe.Name == _keyContent
                                            && a.xaName != null)
                                   .Select(a => a.xaName.Value)
                                   .ToArray();
            }
        }

        /// <summary>
        /// Gets the revision number of the contents property.
        /// </summary>
        public string GetContentsVersion()
        {
            // Returns null when the Version attribute is absent, which UpdateXMLContentsVersion
            // treats as a first save.
            return _XMLContents.GetAttributeValueOrDefault<string>(_keyVersion, null);
        }

        /// <summary>
        /// Saves content to the file with the specified name name.
        /// </summary>
        public void Save(string fileName, bool force = false)
        {
            lock (_XMLContentsLock)
            {
                try
                {
                    // The checksum is compared against the one taken at the last Load or Save, so
                    // unchanged contents are not rewritten and the version is not bumped.
                    int crc = UpdateXmlContentsCRC();
                    if (crc != XmlRegistryCRC)
                    {
                        // The version is bumped before writing so the saved file carries the new
                        // number; the checksum is then taken again because the attribute change
                        // alters the text.
                        UpdateXMLContentsVersion();
                        _XMLContents.Save(fileName);
                        XmlRegistryCRC = UpdateXmlContentsCRC();
                    }
                    else if (force)
                    {
                        _XMLContents.Save(fileName);
                        XmlRegistryCRC = UpdateXmlContentsCRC();
                    }
                }
                catch(Exception ex)
                {
                    // Failures are logged and swallowed, so callers cannot tell whether the file
                    // was written.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }
        
        public void WriteTo(System.Xml.XmlWriter xmlWriter)
        {
            lock (_XMLContentsLock)
            {
                try
                {
                    _XMLContents.WriteTo(xmlWriter);
                }
                catch(Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }
        
        /// <summary>
        /// Loads content from the file with the specified name.
        /// </summary>
        public void Load(string fileName)
        {
            lock (_XMLContentsLock)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(fileName) && System.IO.File.Exists(fileName))
                        _XMLContents = System.Xml.Linq.XElement.Load(fileName);
                    else
                        Reset();

                    // The baseline checksum is taken right after loading so a Save with no edits
                    // is a no-op.
                    XmlRegistryCRC = UpdateXmlContentsCRC();
                }
                catch (Exception ex)
                {
                    // A load failure leaves an empty registry instead of partial contents.
                    Reset();
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }
        
        public void ReadFrom(System.Xml.XmlReader xmlReader)
        {
            lock (_XMLContentsLock)
            {
                try
                {
                    // The reader must be positioned on a Contents start element; anything else
                    // clears the registry. The checksum baseline is not updated here.
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == _keyContents)
                        _XMLContents = System.Xml.Linq.XNode.ReadFrom(xmlReader) as System.Xml.Linq.XElement;
                    else
                        Reset();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (_XMLContentsLock)
                {
                    return _XMLContents.IsEmpty;
                }
            }
        }

        /// <summary>
        /// Clears all content.
        /// </summary>
        public void Reset()
        {
            lock (_XMLContentsLock)
            {
                _XMLContents = new System.Xml.Linq.XElement(_keyContents);
            }
        }

        /// <summary>
        /// Creates empty content with the specified name.
        /// </summary>
        private System.Xml.Linq.XElement CreateXmlContent(string itemName)
        {
            return new System.Xml.Linq.XElement(_keyContent, 
                                                new System.Xml.Linq.XAttribute(_keyName, itemName));
        }
        
        /// <summary>
        /// Calculates the current CRC of the internal configuration data.
        /// </summary>
        private int UpdateXmlContentsCRC()
        {
            try
            {
                var crc16 = new CommunicationsLibrary.CRC16(CommunicationsLibrary.CRC16.DefaultPolynomial);
                crc16.Initialize();
                var bytes = crc16.ComputeHash(_XMLContents.ToString());
                // Only the low two bytes of the hash are used, so the value is 0..65535 and
                // different contents can collide, skipping a save.
                return bytes == null ? 0 : System.BitConverter.ToUInt16(bytes, 0);
            }
            catch(Exception ex)
            {
                throw new ApplicationException(Properties.Localizable.StrCRCCalculationFailed, ex);
            }
        }
        
        /// <summary>
        /// Increments the contents version stored by the version attribute of the contents element.
        /// </summary>
        private void UpdateXMLContentsVersion()
        {
            string currentVersion = GetContentsVersion();
            int iversion;
            // A non-numeric version such as "abc" is not replaced; Add would throw because the
            // attribute already exists.
            if (currentVersion != null && int.TryParse(currentVersion, out iversion))
            {
                // For example a stored Version of "4" becomes 5.
                _XMLContents.SetAttributeValue(_keyVersion, iversion + 1);
            }
            else
            {
                _XMLContents.Add(new System.Xml.Linq.XAttribute(_keyVersion, 1));
            }
        }
    }
}
