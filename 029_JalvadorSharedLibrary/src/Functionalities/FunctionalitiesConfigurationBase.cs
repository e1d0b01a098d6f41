/*
 * Provides shared XML helpers for configuration objects. SerializeCollection writes a list under a
 * root element, choosing for each item between a settings-only form, the item's own XML, or plain
 * content. The DeserializeCollection overloads read such a list back into new objects or strings.
 * Derived classes implement the three abstract XML members and call these helpers for their
 * collections.
 */
#region using

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;

#endregion

namespace Jalvador.SharedLibrary.Functionalities
{
    public abstract class FunctionalitiesConfigurationBase : NotifyPropertyChangedBase, IXmlSerializable
    {
        #region Serialization

        /// <summary>
        /// A null item becomes an empty itemsName element, and an empty sequence gives an empty
        /// root element. When a nested item's ToXml returns null, Add ignores it and no element is
        /// written for that item.
        /// </summary>
        protected static XElement SerializeCollection(string rootName, string itemsName, IEnumerable<object> items, bool onlySettings = false)
        {
            var result = new XElement(rootName);

            foreach (object item in items)
            {
                if (onlySettings && item is FunctionalitiesConfigurationBase fItem)
                {
                    result.Add(fItem.ToXml(itemsName, onlySettings));
                }
                else
                {
                    var iSer = item as IXmlSerializable;
                    if (iSer != null)
                        result.Add(iSer.ToXml(itemsName));
                    else
                        result.Add(new XElement(itemsName, item));
                }
            }

            return result;
        }

        /// <summary>
        /// Only the first direct child named rootName is read, and only its direct children named
        /// itemsName, in document order. A missing root gives an empty list.
        /// </summary>
        protected static IEnumerable<T> DeserializeCollection<T>(string rootName, string itemsName, XElement element)
            where T : IXmlSerializable, new()
        {
            var result = new List<T>();

            XElement funcElement = element.Elements().FirstOrDefault(e => e.Name == rootName);
            if (funcElement != null)
                funcElement.Elements().Where(e => e.Name == itemsName).ToList().ForEach(e =>
                {
                    var value = new T();
                    value.FromXml(e);
                    result.Add(value);
                });

            return result;
        }

        /// <summary>
        /// Uses the same lookup but keeps the text Value of each item element.
        /// </summary>
        protected static IEnumerable<string> DeserializeCollection(string rootName, string itemsName, XElement element)
        {
            var result = new List<string>();

            XElement funcElement = element.Elements().FirstOrDefault(e => e.Name == rootName);
            if (funcElement != null)
                funcElement.Elements().Where(e => e.Name == itemsName).ToList().ForEach(e => { result.Add(e.Value); });

            return result;
        }

        #endregion

        #region IXmlSerializable

        public abstract void FromXml(XElement element);
        public abstract XElement ToXml(string elementName);
        public abstract XElement ToXml(string elementName, bool onlySettings);

        #endregion
    }
}
