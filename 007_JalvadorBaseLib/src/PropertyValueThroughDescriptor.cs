using System;
using System.ComponentModel;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// A simple singleton interface to perform GetValue and SetValue operations using a PropertyDescriptor.
    /// These operations may be wrapped in try blocks.
    /// </summary>
    public class PropertyValueThroughDescriptor
    {
        public static PropertyValueThroughDescriptor Instance
        {
            // Always an instance of the base type, so overrides apply only to instances created
            // separately.
            get { return Singleton<PropertyValueThroughDescriptor>.Instance; }
        }

        /// <summary>
        /// Retrieve a value from a property using a property descriptor.
        /// </summary>
        /// <param name="instance">Instance of the property owner.</param>
        /// <param name="descriptor">Property descriptor referring to the property.</param>
        /// <returns>Property value</returns>
        public virtual object GetValue(object instance, PropertyDescriptor descriptor)
        {
            return descriptor.GetValue(instance);
        }

        /// <summary>
        /// Sets a property value using a property descriptor. Supports both typed and untyped (string represented) values.
        /// </summary>
        /// <param name="instance">Instance of th property owner.</param>
        /// <param name="value">Value to be set</param>
        /// <param name="descriptor">Property descriptor referring to the property.</param>
        public virtual void SetValue(object instance, object value, PropertyDescriptor descriptor)
        {
            // Strings are converted with the property's TypeConverter unless the property is
            // itself a string; the current culture applies, and an unreadable string throws before
            // anything is set.
            if (value is string && descriptor.PropertyType != typeof(string))
            {
                value = descriptor.Converter.ConvertFromString((string)value);
            }
            descriptor.SetValue(instance, value);
        }

    }
}
