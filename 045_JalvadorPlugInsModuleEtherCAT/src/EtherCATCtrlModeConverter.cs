using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Converts a ctrl mode value to its text.
    /// </summary>
    public class EtherCATCtrlModeConverter : FunctionConverter
    {
        public EtherCATCtrlModeConverter()
        {
            Forward = (object value, object param) =>
            {
                // Non-integer or null values yield UnsetValue so the binding falls back to its
                // default.
                if (value == null || !(value is int))
                {
                    return DependencyProperty.UnsetValue;
                }
                int mode = (int)value;
                return ModeToString(mode);
            };
            Reverse = (object value, object param) =>
            {
                // The conversion is one-way; edits never write back to the source.
                return System.Windows.Data.Binding.DoNothing;
            };
        }

        /// <summary>
        /// Converts ctrl mode in integer to a string representation.  If no string is available, it just simply converts to an integer.
        /// </summary>
        public static string ModeToString(int mode)
        {
            // Falls back to the number itself when no text exists, so mode 7 without text shows
            // "7".
            var modeText = EtherCATDeviceProfileBase.ATYPE_to_CTRL_MODE_Text(mode);
            return string.IsNullOrEmpty(modeText) ? mode.ToString() : modeText;
        }
    }
}
