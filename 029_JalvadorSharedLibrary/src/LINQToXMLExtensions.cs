/*
 * Reads typed values from XML elements and attributes, and returns a default chosen by the caller
 * when the node is absent or its text can't be converted. Conversion reuses the explicit cast
 * operators that XElement and XAttribute declare. These are found once by reflection and picked by
 * exact return type. Enums are parsed by name instead. All failures are swallowed into null, which
 * the generic wrappers turn into the default.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;


namespace Jalvador.SharedLibrary
{
    public static class LINQtoXMLExtensions 
    {
        #region Constants
        
        private static readonly Type _typeXElement = typeof(XElement);
        private static readonly Type _typeXAttribute = typeof(XAttribute);

        private const string _explicitConvertorName = "op_Explicit";

        /// <summary>
        /// Holds every public static op_Explicit on XElement, one for each supported target type,
        /// such as int, int?, DateTime or string.
        /// </summary>
        private static MethodInfo[] _xElementConvertors = (from mi in
                                                _typeXElement.GetMethods(BindingFlags.Static | BindingFlags.Public)
                                               where mi.Name == _explicitConvertorName
                                               select mi).ToArray();

        private static MethodInfo[] _xAttributeConvertors = (from mi in
                                               _typeXAttribute.GetMethods(BindingFlags.Static | BindingFlags.Public)
                                              where mi.Name == _explicitConvertorName
                                              select mi).ToArray();

        #endregion Constants
        
        #region XML to Attribute

        /// <summary>
        /// A missing element or attribute gives defaultValue; a present attribute goes through the
        /// XAttribute conversion.
        /// </summary>
        public static T GetAttributeValueOrDefault<T>(this XElement element, XName name, T defaultValue = default(T))
        {
            if(null != element)
            {
                var attribute = element.Attribute(name);
                if(null != attribute)
                {
                    return attribute.GetValueOrDefault<T>(defaultValue);
                }
            }

            return defaultValue;
        }

        public static T GetValueOrDefault<T>(this XElement element, XName name, T defaultValue)
        {
            // If the element is null or the child element is missing, the null-conditional chain
            // gives null, and so defaultValue is returned.
            object obj = element?.Element(name)?.GetValueOrNull(typeof(T));

            if (null == obj)
            {
                return defaultValue;
            }

            // obj was produced by the operator whose return type is T, so the cast to T succeeds.
            return (T)obj;
        }

        public static T GetValueOrDefault<T>(this XElement element, T defaultValue)
        {
            object obj = element.GetValueOrNull(typeof(T));

            if(null == obj)
            {
                return defaultValue;
            }

            return (T)obj;
        }

        public static object GetValueOrNull(this XElement element, Type type)
        {
            if(null != element)
            {
                try
                {
                    if (type.IsEnum)
                    {
                        // Enum.IsDefined with a string checks member names case-sensitively.
                        // Numeric text such as "2", or a name in different case, therefore gives
                        // null.
                        if (Enum.IsDefined(type, element.Value))
                        {
                            return Enum.Parse(type, element.Value);
                        }
                    }
                    else
                    {
                        // When no operator returns the requested type, FirstOrDefault gives null
                        // and Invoke throws; the catch below turns that into a null result.
                        // Malformed text comes out as TargetInvocationException and ends the same
                        // way.
                        return (from mi in _xElementConvertors
                                where mi.ReturnType == type
                                select mi).FirstOrDefault().Invoke(null, new object[] { element });
                    }
                }
                catch(TargetInvocationException) { }
                catch(Exception) { }
            }

            return null;
        }

        #endregion XML to Attribute
 
        #region Attribute to XML
        public static T GetValueOrDefault<T>(this XAttribute attribute, T defaultValue)
        {
            object obj = attribute.GetValueOrNull(typeof(T));

            if(null == obj)
            {
                return defaultValue;
            }

            return (T)obj;
        }

        /// <summary>
        /// Mirrors the XElement version, converting the attribute's value with XAttribute's own
        /// operators.
        /// </summary>
        public static object GetValueOrNull(this XAttribute attribute, Type type)
        {
            if(null != attribute)
            {
                try
                {
                    if(type.IsEnum)
                    {
                        if(Enum.IsDefined(type, attribute.Value))
                        {
                            return Enum.Parse(type, attribute.Value ?? string.Empty);
                        }
                    }
                    else
                    {
                        return (from mi in _xAttributeConvertors
                                where mi.ReturnType == type
                                select mi).FirstOrDefault().Invoke(null, new object[] { attribute });
                    }
                }
                catch(TargetInvocationException) { }
                catch(Exception) { }
            }
        
            return null;
        }
        
        #endregion Attribute to XML
    }
}
