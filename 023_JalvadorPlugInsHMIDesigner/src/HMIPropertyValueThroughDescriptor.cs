/*
 * Reads and writes component properties through PropertyDescriptors, with special handling for the
 * Visible property of Windows Forms controls. Reading Visible checks the WS_VISIBLE bit of the
 * native window style instead of the property. Writing Visible goes through the base setter, then
 * may call the control's non-public On<Name>Changed method by reflection. Before any write,
 * strings are converted with the descriptor's TypeConverter, and key hook lists are serialized
 * when the target property has another type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jalvador.BaseLib;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    class HMIPropertyValueThroughDescriptor : PropertyValueThroughDescriptor
    {
        static public PropertyValueThroughDescriptor Instance => Singleton<HMIPropertyValueThroughDescriptor>.Instance;

        /// <summary>
        /// Looks up a non-public instance method named after the property, for example
        /// "OnVisibleChanged", only when setValue reports true. FirstOrDefault takes the first
        /// overload with that name, and it is called with EventArgs.Empty.
        /// </summary>
        void SetValueAndInvokePropertyChanged(object value, object instance, PropertyDescriptor descriptor, Func<object, object, PropertyDescriptor, bool> setValue)
        {
            if (setValue(instance, value, descriptor))
            {
                // invoke On*Changed handlers (internal on some controls)
                MethodInfo[] methods = instance.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
                string onMethodName = string.Format("On{0}Changed", descriptor.Name);
                MethodInfo onHandler = methods.FirstOrDefault(m => m.Name == onMethodName);
                if (onHandler != null)
                    onHandler.Invoke(instance, new object[] { EventArgs.Empty });
            }
        }
        /// <summary>
        /// Returns true only when the style bit shows visible, the Visible property reads false and
        /// the new value is false. A null value counts as false in that test but is passed to the
        /// base setter unchanged.
        /// </summary>
        private  bool ModifyWindowVisibility(object instance, object value, PropertyDescriptor descriptor)
        {
            bool oldStyleValue = (bool)GetValue(instance, descriptor);
            bool newStyleValue = value != null && (bool)value;
            bool oldWinValue = (bool)descriptor.GetValue(instance);
            base.SetValue(instance, value, descriptor);

            return oldStyleValue && !oldWinValue && !newStyleValue;
        }

        /// <summary>
        /// A true value and a false value pass WS_DISABLED in opposite argument positions of
        /// ModifyWindowStyle. The method reports whether the requested value differs from what
        /// GetValue returned before the change.
        /// </summary>
        private bool ModifyWindowStyle_WS_DISABLED(object instance, object value, PropertyDescriptor descriptor)
        {
            bool oldStyleValue = (bool)GetValue(instance, descriptor);
            bool newStyleValue = value != null && (bool)value;
            if (newStyleValue)
                Windows.Native.HelperMethods.ModifyWindowStyle(((Control)instance).Handle, 0, (int)Windows.Native.SetWindowLongParam.WS_DISABLED);
            else
                Windows.Native.HelperMethods.ModifyWindowStyle(((Control)instance).Handle, (int)Windows.Native.SetWindowLongParam.WS_DISABLED, 0);

            return oldStyleValue != newStyleValue;
        }
        override public object GetValue(object instance, PropertyDescriptor descriptor)
        {
            if (descriptor.Name == "Visible" && instance is Control)
            {
                // The result comes from the native style bits of the control's Handle rather than
                // the Visible property.
                return BoxedBool.Box((Windows.Native.HelperMethods.GetWindowStyle(((Control)instance).Handle) & (long)Windows.Native.SetWindowLongParam.WS_VISIBLE) != 0);
            }
            else
            {
                return base.GetValue(instance, descriptor);
            }
        }
        public override void SetValue(object instance, object value, PropertyDescriptor descriptor)
        {
            // A string written to a non-string property is parsed first; for example, "True"
            // becomes true for a bool property.
            if (value is string && descriptor.PropertyType != typeof(string))
                value = descriptor.Converter.ConvertFromString((string)value);

            if (descriptor.Name == "Visible" && instance is Control)
            {
                SetValueAndInvokePropertyChanged(value, instance, descriptor, ModifyWindowVisibility);
            }
            else
            {
                TGDData.KeyHookList @kl;

                // A KeyHookList is stored in serialized form whenever the property's type is not
                // exactly KeyHookList.
                if ((kl = value as TGDData.KeyHookList) != null && descriptor.PropertyType != value.GetType())
                    value = Serializers.SerializeValueHolder(kl);
                
                base.SetValue(instance, value, descriptor);
            }
        }

    }


}
