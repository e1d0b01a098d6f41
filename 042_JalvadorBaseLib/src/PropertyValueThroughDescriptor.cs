/*
 * Reads and writes a property through its PropertyDescriptor, converting string input to the
 * property's type with the descriptor's converter before setting it.
 */
using System;
using System.ComponentModel;

namespace Jalvador.BaseLib {
    public class PropertyValueThroughDescriptor {
        public static PropertyValueThroughDescriptor Instance { get { return Singleton<PropertyValueThroughDescriptor>.Instance; } }

        public virtual object GetValue(object instance, PropertyDescriptor descriptor) {
            return descriptor.GetValue(instance);
        }

        public virtual void SetValue(object instance, object value, PropertyDescriptor descriptor) {
            // String properties take text unchanged; an int property given "42" receives the
            // converted value 42.
            if ((value is string) && (descriptor.PropertyType != typeof(string))) {
                value = descriptor.Converter.ConvertFromString((string)value);
            }
            descriptor.SetValue(instance, value);
        }
    }
}
