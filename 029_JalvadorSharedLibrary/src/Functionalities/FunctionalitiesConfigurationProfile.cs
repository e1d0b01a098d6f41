/*
 * Holds a named list of functionality configurations that can be cloned and round-tripped through
 * XML. ToXml writes the Name attribute and a Functionalities element; FromXml replaces the whole
 * list from that element.
 */
#region using

using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;

#endregion

namespace Jalvador.SharedLibrary.Functionalities
{
    [DebuggerDisplay("Profile {Name},{Functionalities.Count}")]
    public class FunctionalitiesConfigurationProfile : FunctionalitiesConfigurationBase, System.ICloneable
    {
        #region Fields

        private const string XmlAttribute_Name = "Name";
        private const string XmlName_Functionality = "Functionality";
        private const string XmlName_Functionalities = "Functionalities";

        /// <summary>
        /// Exposed as an ICollection through Functionalities, so callers can add and remove entries
        /// directly.
        /// </summary>
        private List<FunctionalityConfiguration> _functionalities = new List<FunctionalityConfiguration>();

        #endregion

        #region Public

        public string Name { get; set; }

        public ICollection<FunctionalityConfiguration> Functionalities => _functionalities;

        /// <summary>
        /// The list instance is new, and each non-null configuration is replaced by the result of
        /// its own Clone, cast to FunctionalityConfiguration. Null entries are skipped.
        /// </summary>
        public FunctionalitiesConfigurationProfile Clone()
        {
            var result = new FunctionalitiesConfigurationProfile();
            result.Name = Name;

            foreach (System.ICloneable item in _functionalities)
            {
                if (item != null)
                    result._functionalities.Add(item.Clone() as FunctionalityConfiguration);
            }

            return result;
        }


        #endregion

        #region ICloneable

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        #region FunctionalitiesConfigurationBase

        /// <summary>
        /// A missing Name attribute gives an empty string. The list is cleared first, so
        /// configurations absent from the XML are not kept.
        /// </summary>
        public override void FromXml(XElement element)
        {
            Name = element.GetAttributeValueOrDefault(XmlAttribute_Name, string.Empty);
            _functionalities.Clear();
            _functionalities.AddRange(DeserializeCollection<FunctionalityConfiguration>(XmlName_Functionalities, XmlName_Functionality,
                                                                                        element));
        }

        public override XElement ToXml(string elementName)
        {
            return ToXml(elementName, false);
        }

        public override XElement ToXml(string elementName, bool onlySettings)
        {
            // A null Name writes no attribute, because XElement ignores null content; reading that
            // XML back yields an empty Name, not null.
            var result = new XElement(elementName, Name != null ? new XAttribute(XmlAttribute_Name, Name) : null,
                                      SerializeCollection(XmlName_Functionalities, XmlName_Functionality, Functionalities, onlySettings)
            );

            return result;
        }

        #endregion
    }
}
