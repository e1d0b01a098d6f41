/*
 * Saves chosen dependency-property values of named controls under a WPF root into XML, and
 * restores them later. Each Info names a child, found with FrameworkElement.FindName, and lists
 * its properties. Each child becomes an Element node with a Name attribute and one attribute per
 * property. Values are converted to text with the property type's TypeConverter in the invariant
 * culture. Saving runs inside the root's ExecuteWithResultInUIContext helper and restoring inside
 * ExecuteInUIContext, and restoring matches saved nodes to children by name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows;
using System.ComponentModel;


namespace Jalvador.SharedLibrary
{
    public static class UIStateSerialize
    {
        /// <summary>
        /// Pairs the name of a child control with the dependency properties to save for it.
        /// </summary>
        public class Info
        {
            public string ChildName
            {
                get; private set;
            }

            public DependencyProperty[] Properties
            {
                get; private set;
            }

            public Info(string childName, params DependencyProperty[] properties)
            {
                if(null == childName)
                {
                    new ArgumentNullException("childName");
                }

                if(!_nameCheck.IsMatch(childName))
                {
                    new ArgumentException(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidXAMLNameProvided,
                        "childName");
                }

                if(null == properties)
                {
                    new ArgumentNullException("dp");
                }

                if(properties.Length == 0 || 
                    properties.Any(p => null == p))
                {
                    new ArgumentException(Jalvador.SharedLibrary.Properties.Localizable.StrNoPropertiesProvided,
                        "childNames");
                }

                ChildName = childName;
                Properties = properties;
            }
        }

        /// <summary>
        /// The default name of the container element; GetUIStateElements also uses it to find saved
        /// state.
        /// </summary>
        public const string _keyUIState = "UIState";
        private const string _keyElement = "Element";
        private const string _keyName = "Name";

        public static XElement UIStateToXML(
            this FrameworkElement root, params Info[] infos)
        {
            return root.UIStateToXML(_keyUIState, infos);
        }

        public static XElement UIStateToXML(this FrameworkElement root, 
            string name, params Info[] infos)
        {
            if(null == root)
            {
                new ArgumentNullException("root");
            }

            if(null == infos)
            {
                new ArgumentNullException("infos");
            }

            if(infos.Length == 0 ||
                infos.Any(i => null == i))
            {
                new ArgumentException(Properties.Localizable.StrIncorrectUIInfoForSerialization,
                        "infos");
            }

            // The result is a container element named name, holding one Element child per Info in
            // argument order.
            return root.ExecuteWithResultInUIContext(() =>
            {
                XElement xeRoot = new XElement(name);

                foreach(Info info in infos)
                {
                    string childName = info.ChildName;
                    // FindName searches the root's name scope. An unknown name aborts the whole
                    // save with an ApplicationException.
                    DependencyObject child = root.FindName(childName) as DependencyObject;

                    if(null == child)
                    {
                        throw new ApplicationException(
                            string.Format(Properties.Localizable.Str_0_NotFoundInLogicalTreeOfTheRoot,
                            childName));
                    }

                    xeRoot.Add(UIObjectStateToXML(child, childName, info.Properties));
                }

                return xeRoot;
            });
        }

        public static XElement UIObjectStateToXML(DependencyObject obj, 
            string name, DependencyProperty[] properties)
        {
            XElement xeChild = new XElement(_keyElement);
            xeChild.SetAttributeValue(_keyName, name);

            foreach(DependencyProperty dp in properties)
            {
                // Uses the converter for the property's declared type. For example, a double Width
                // of 120.5 is written as "120.5" whatever the current culture is.
                TypeConverter converter = TypeDescriptor.GetConverter(dp.PropertyType);
                object value = obj.GetValue(dp);
                string strValue = converter.ConvertToInvariantString(value);

                // The attribute is named after dp.Name, so two properties with the same name in
                // one Info overwrite each other.
                xeChild.SetAttributeValue(dp.Name, strValue);
            }

            return xeChild;
        }

        public static void UIStateFromXML(this FrameworkElement root, 
            XElement xeElement, params Info[] infos)
        {
            if(null == root)
            {
                new ArgumentNullException("root");
            }

            if(null == infos)
            {
                new ArgumentNullException("infos");
            }

            if(infos.Length == 0 ||
                infos.Any(i => null == i))
            {
                new ArgumentException(Properties.Localizable.StrIncorrectUIInfoForSerialization,
                        "infos");
            }

            // If there is no XML, or no saved Element nodes, the UI is left untouched.
            if(null == xeElement)
            {
                return;
            }

            // xeElements is a lazy query: Count() enumerates it, and so does each
            // GetElementByNameValue call.
            var xeElements = GetUIStateElements(xeElement);

            if(xeElements.Count() == 0)
            {
                return;
            }

            root.ExecuteInUIContext(() =>
            {
                foreach(Info info in infos)
                {
                    string childName = info.ChildName;
                    // A missing child throws even when the XML holds no entry for it. Properties
                    // restored for children earlier in the loop stay applied.
                    DependencyObject child = root.FindName(childName) as DependencyObject;

                    if(null == child)
                    {
                        throw new ApplicationException(
                            string.Format(Properties.Localizable.Str_0_NotFoundInLogicalTreeOfTheRoot,
                            childName));
                    }

                    // Children that have no matching Element keep their current values.
                    XElement xeChild = GetElementByNameValue(xeElements, childName);

                    if(null != xeChild)
                    {
                        UIObjectStateFromXML(child, childName, xeChild, info.Properties);
                    }
                }
            });
        }

        public static IEnumerable<XElement> GetUIStateElements(XElement xeElement)
        {
            XElement xeTest = null;

            // is this already UIState?
            if(xeElement.Name == _keyUIState)
            {
                xeTest = xeElement;
            }
            else
            {
                // Looks first for a direct UIState child, then for the first UIState anywhere
                // below.
                xeTest = xeElement.Element(_keyUIState) ??
                        xeElement.Descendants(_keyUIState).FirstOrDefault();
            }

            // When no UIState element exists, the Element children of xeElement itself are used.
            return (xeTest ?? xeElement).Elements(_keyElement);
        }

        public static XElement GetElementByNameValue(IEnumerable<XElement> xeElements, 
            string name)
        {
            return xeElements.FirstOrDefault(xe => 
            {
                var attName = xe.Attribute(_keyName);
                // Names are matched ignoring case; when names repeat, the first matching Element
                // wins.
                return null != attName && 
                    string.Equals(attName.Value, name, StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// An identifier pattern: a letter or underscore first, then letters, digits, underscores
        /// or combining marks.
        /// </summary>
        private static Regex _nameCheck = new Regex(
            @"^[_\p{Lu}\p{Ll}\p{Lo}\p{Lt}\p{Nl}][_\p{Lu}\p{Ll}\p{Lo}\p{Lt}\p{Nl}\p{Nd}\p{Mn}\p{Mc}]*$",
            RegexOptions.Compiled | RegexOptions.Singleline);
        
        public static void UIObjectStateFromXML(DependencyObject obj,
            string name, XElement xeChild, DependencyProperty[] properties)
        {
            foreach(DependencyProperty dp in properties)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(dp.PropertyType);
                // Only properties present as attributes are restored; a missing attribute leaves
                // that property unchanged. Text the converter cannot parse throws out of the
                // restore.
                XAttribute attribute = xeChild.Attribute(dp.Name);

                if(null != attribute)
                {
                    object value = converter.ConvertFromInvariantString(attribute.Value);
                    obj.SetValue(dp, value);
                }
            }
        }
    }
}
