/*
 * Adapts one Color entry of an application settings object into an editable property-grid item for
 * WPF. The constructor stores the settings object and key, then calls Reload, which copies the
 * stored System.Drawing.Color into a private SolidColorBrush and raises a change for Value. The
 * grid reads and writes Value as a WPF media color held only in that brush. Nothing reaches the
 * settings object until Apply copies the brush color back under the same key.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Color = System.Drawing.Color;
using Brush = System.Windows.Media.Brush;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class IECColorDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor
    {
        private System.Configuration.ApplicationSettingsBase _settings;
        /// <summary>
        /// Holds the edited color between Reload and Apply; its Color property is what Value
        /// returns.
        /// </summary>
        private SolidColorBrush _brush = new SolidColorBrush();
        private string _displayName   = string.Empty;
        private string _settingName = string.Empty;
        private string _settingGroup = string.Empty;

        /// <summary>
        /// Reload runs here, so settingName must already name an entry whose value is a
        /// System.Drawing.Color, or the cast in Reload fails.
        /// </summary>
        public IECColorDescriptor(System.Configuration.ApplicationSettingsBase settings, string displayName, string settingName, string settingGroup)
        {
            _settings = settings;
            _displayName = displayName;
            _settingName = settingName;
            _settingGroup = settingGroup;
            this.Reload();
        }

        public void Apply()
        {
            // Writes all four channels, so an alpha set through Value is stored even though Reload
            // discards alpha.
            _settings[_settingName]  = Color.FromArgb(_brush.Color.A, _brush.Color.R, _brush.Color.G, _brush.Color.B);
        }

        public void Reload()
        {
            // Synchronize control
            Color color = (Color)_settings[_settingName];
            // Alpha is forced to 255, so a stored color with A = 128 loads as fully opaque; only
            // R, G and B come from the setting.
            _brush.Color = System.Windows.Media.Color.FromArgb((byte)255, color.R, color.G, color.B); ;
            NotifyPropertyChanged("Value");
        }

        #region IPropertyItemDescriptor Members

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public object Value
        {
            get
            {
                return _brush.Color;
            }

            set
            {
                // A string such as "#FF0000" is parsed into a media color first; a value that is
                // neither a string nor a color, including null, leaves the brush unchanged.
                string setting = value as string;
                if (setting != null)
                {
                    value = ColorConverter.ConvertFromString(setting);
                }
                if (value is System.Windows.Media.Color)
                {
                    System.Windows.Media.Color val = (System.Windows.Media.Color)value;
                    // Setting the same color again raises no change notification.
                    if (_brush.Color != val)
                    {
                        _brush.Color = val;
                        NotifyPropertyChanged("Value");
                    }
                }
            }
        }

        public bool CanResetValue
        {
            get
            {
                return false;
            }
        }

        public void ResetValue()
        {
        }

        #endregion

        #region IMemberItemDescriptor Members

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public DataTemplate DisplayNameTemplate
        {
            get
            {
                return null;
            }
        }

        public string Description
        {
            get
            {
                return null;
            }
        }

        public string Category
        {
            get
            {
                return _settingGroup;
            }
        }

        public Type Type
        {
            get
            {
                return typeof(System.Windows.Media.Color);
            }
        }

        public DataTemplate EditorTemplate
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
