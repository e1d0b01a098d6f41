/*
 * Multi-binding converter that picks a 16-pixel status light icon for a device. The device comes
 * from values[0] as an IIntelligentDevice or an IRemoteDeviceModule. Its state flags are read from
 * the device, or from values[1] to values[4] when it has no parent or children list. The device's
 * position among its siblings picks the icon variant: index 0 gives the A icons and any other
 * index, including -1 for not found, gives the B icons. The icon follows a fixed priority: visual
 * identification, enabled with warning, enabled, error, warning, then off.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary.Modules.Views
{
    public class LightStateImageConverter : DependencyObject, IMultiValueConverter
    {
        /// <summary>
        /// Shared instance that bindings can reference without creating a converter each time.
        /// </summary>
        public static LightStateImageConverter Instance = new LightStateImageConverter();

        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // With no values, no icon is produced.
            if (values == null || values.Length < 1)
                return null;

            IRemoteDeviceModule remoteDevice = values[0] as IRemoteDeviceModule;
            IIntelligentDevice intelligentDevice = values[0] as IIntelligentDevice;
            // At least one cast must succeed, so values[0] has to implement one of the interfaces;
            // otherwise no icon is produced.
            if (remoteDevice == null && intelligentDevice == null)
                return null;

            int index = 0;
            bool isVisualIdOn = false;
            bool motorEnabled = false;
            bool hasWarn = false;
            bool isInError = false;

            if (intelligentDevice != null)
            {
                isVisualIdOn = intelligentDevice.IsVisualIdentificationOn;
                motorEnabled = intelligentDevice.MotorEnabled;
                hasWarn = intelligentDevice.HasWarning;
                isInError = intelligentDevice.IsInError;

                // Without a sibling list, the flags come from the bindings in this order: visual
                // identification, motor enabled, error, warning. Any non-bool value yields no
                // icon.
                if (intelligentDevice.Parent == null || intelligentDevice.Parent.Children == null)
                {
                    if (!(values[1] is bool) || !(values[2] is bool) || !(values[3] is bool) || !(values[4] is bool))
                        return null;

                    // The is-bool check above guarantees a value, so GetValueOrDefault just
                    // unboxes it.
                    isVisualIdOn = ((bool?) values[1]).GetValueOrDefault();
                    motorEnabled = ((bool?) values[2]).GetValueOrDefault();
                    isInError = ((bool?) values[3]).GetValueOrDefault();
                    hasWarn = ((bool?) values[4]).GetValueOrDefault();
                }
                else
                {
                    // IndexOf returns -1 when the device is not in the list, which selects the B
                    // variants.
                    index = intelligentDevice.Parent.Children.ToList().IndexOf((IModuleControl) intelligentDevice);
                }
            }

            // A value that implements both interfaces is read here last, so the remote-module
            // state and index replace the intelligent-device ones.
            if (remoteDevice != null)
            {
                isVisualIdOn = remoteDevice.IsVisualIdentificationOn;
                motorEnabled = remoteDevice.MotorEnabled;
                hasWarn = remoteDevice.HasWarning;
                isInError = remoteDevice.IsInError;

                if (remoteDevice.Children == null)
                {
                    if (!(values[1] is bool) || !(values[2] is bool) || !(values[3] is bool) || !(values[4] is bool))
                        return null;

                    isVisualIdOn = ((bool?) values[1]).GetValueOrDefault();
                    motorEnabled = ((bool?) values[2]).GetValueOrDefault();
                    isInError = ((bool?) values[3]).GetValueOrDefault();
                    hasWarn = ((bool?) values[4]).GetValueOrDefault();
                }
                else
                {
                    // The module is searched for among its own Children; when it is not there, -1
                    // selects the B variants.
                    index = remoteDevice.Children.ToList().IndexOf(remoteDevice);
                }
            }

            // Order sets priority; for example, an enabled motor that is also in error shows an
            // enable icon, because isInError is checked only after motorEnabled.
            if (isVisualIdOn)
            {
                return index == 0 ? IconSet.BlinkA_16 : IconSet.BlinkB_16;
            }

            if (motorEnabled && hasWarn)
            {
                return index == 0 ? IconSet.EnableWithWarningA_16 : IconSet.EnableWithWarningB_16;
            }

            if (motorEnabled)
            {
                return index == 0 ? IconSet.EnableA_16 : IconSet.EnableB_16;
            }
            if (isInError)
            {
                return index == 0 ? IconSet.LightAError_16 : IconSet.LightBError_16;
            }
            if (hasWarn)
            {
                return index == 0 ? IconSet.LightAWarning_16 : IconSet.LightBWarning_16;
            }

            return index == 0 ? IconSet.LightAOff_16 : IconSet.LightBOff_16;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back yields nothing.
            return null;
        }
    }
}
