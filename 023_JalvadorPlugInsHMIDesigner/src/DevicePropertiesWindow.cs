/*
 * Backs a modal dialog that edits a design's device screen size, rotation and legacy text box
 * mode, with the window as its own binding source. The constructor copies the device values, and
 * then SelectMatchedTemplate picks the repository template whose page size matches in either
 * orientation. Choosing a template through LoadTGV takes the template's page size unrotated.
 * Toggling Rotated after setup swaps width and height. The _initialized flag is cleared while
 * sizes are assigned directly, so that setting Rotated then does not swap them a second time.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.Themes;
using Jalvador.SharedLibrary;
using Size = System.Drawing.Size;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class DevicePropertiesWindow : TWindow, INotifyPropertyChanged, IHelp
    {
        #region IHelp Members
        public string HelpKeyword => "HMI/HMI_Design_Properties_Dialog";
        #endregion IHelp Members

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this without
        /// arguments.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members

        /// <summary>
        /// While false, the Rotated setter only records the flag and leaves ScreenSize untouched.
        /// </summary>
        private bool _initialized;

        public DevicePropertiesWindow(DesignItem device, bool newDesign)
        {
            // Encrypted items open read-only.
            IsDataEditable = !device.IsItemEncrypted;
            _screenSize = device.Device.ScreenSize;
            _legacyTextBoxMode = device.Device.LegacyTextBoxMode;
            // Bindings in the markup resolve against this window's own properties.
            DataContext = this;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            InitializeComponent();
            __deviceName.Text = device.DisplayName;
            // This runs while _initialized is still false, so a rotated match sets Rotated without
            // swapping the size that was copied from the device.
            SelectMatchedTemplate();
            // This is assigned after template matching and overrides any modified flag that
            // matching raised, so an existing design starts unmodified and a new design starts
            // modified.
            IsDataModified = newDesign;
            _initialized = true;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // A zero dimension keeps the dialog open. Setting DialogResult is what closes it and
            // reports acceptance.
            if (ScreenSize.Width == 0 || ScreenSize.Height == 0)
                return;
            DialogResult = true;
        }

        Size _screenSize;
        public Size ScreenSize
        {
            get => _screenSize;
            set
            {
                if (value != _screenSize)
                {
                    _screenSize = value;
                    NotifyPropertyChanged();
                }
            }
        }

        bool _rotated;
        public bool Rotated
        {
            get => _rotated;
            set
            {
                if (_rotated != value)
                {
                    _rotated = value;
                    NotifyPropertyChanged();
                    IsDataModified = true;
                    if (_initialized)
                        ScreenSize = new Size(ScreenSize.Height, ScreenSize.Width);
                }
            }
        }

        bool _legacyTextBoxMode;
        public bool LegacyTextBoxMode
        {
            get => _legacyTextBoxMode;
            set
            {
                if (_legacyTextBoxMode != value)
                {
                    _legacyTextBoxMode = value;
                    NotifyPropertyChanged();
                    IsDataModified = true;
                }
            }
        }

        bool _dataModified;
        public bool IsDataModified
        {
            get => _dataModified;
            set
            {
                if (_dataModified != value)
                {
                    _dataModified = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Searches the repository in order and stops at the first template that matches. For each
        /// template the exact orientation is tested before the swapped one. With a screen of
        /// 480x800 and a template page of 800x480, that template is chosen and Rotated becomes
        /// true. If nothing matches, the selection is cleared to null.
        /// </summary>
        void SelectMatchedTemplate()
        {
            var size = ScreenSize;
            var rotated = false;
            TGV matchedConfig = null;
            foreach (var config in TGVRepository.Items)
            {
                if (config.PageSize.Width == size.Width && config.PageSize.Height == size.Height)
                {
                    matchedConfig = config;
                    break;
                }
                if (config.PageSize.Height == size.Width && config.PageSize.Width == size.Height)
                {
                    matchedConfig = config;
                    rotated = true;
                    break;
                }
            }

            // The cast forces a reference comparison. The check is skipped when the combo does not
            // exist, and it leaves state alone when the match is already selected.
            if (__comboConfigs != null && (object)matchedConfig != __comboConfigs.SelectedItem)
            {
                __comboConfigs.SelectedItem = matchedConfig;
                IsDataModified = true;
                Rotated = rotated;
            }
        }

        private void KnownDeviceTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo != null)
            {
                LoadTGV(combo.SelectedItem as TGV);
            }
        }

        private void Platform_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
                SelectMatchedTemplate();
        }

        void LoadTGV(TGV tgv)
        {
            if (tgv != null)
            {
                try
                {
                    // The try/finally restores _initialized even if a setter throws. Without the
                    // reset, Rotated = false could swap the template's page size.
                    _initialized = false;
                    ScreenSize = tgv.PageSize;
                    Rotated = false;
                    IsDataModified = true;
                }
                finally
                {
                    _initialized = true;
                }
            }
        }

        public bool IsDataEditable { get; set; }
    }
}
