using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary.Properties {

    /// <summary>
    /// Display settings that views bind to through their Value, so a change shows at once.
    /// </summary>
    public static class SettingsHelper {

        /// <summary>
        /// Whether the import previews show the icon before each entry (shown by default).
        /// </summary>
        public static readonly VisibilitySetting PreviewIcons = new VisibilitySetting(Visibility.Visible);

        public sealed class VisibilitySetting : NotifyPropertyChangedBase {

            private Visibility _value;

            public VisibilitySetting(Visibility value) {
                _value = value;
            }

            public Visibility Value {
                get { return _value; }
                set {
                    if (_value != value) {
                        _value = value;
                        NotifyPropertyChanged(nameof(Value));
                    }
                }
            }
        }
    }
}
