/*
 * Settings page for the HMI designer that copies application settings into bindable properties and
 * writes them back. The constructor builds the compatibility choices from the TGT repository and
 * then loads values. ReloadValues and ResetValues refresh Settings.Default and copy it into the
 * properties through LoadFromSettings, and SaveValues writes each property back and saves once.
 * The public setters raise change notification only when the value differs. The compatibility
 * choice is stored as a four-part version string, and an empty string stands for the
 * ultimateCompatibility entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Color = System.Windows.Media.Color;
using ListBox = System.Windows.Controls.ListBox;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>Interaction logic for PageSettingsEditor.xaml</summary>
    public partial class PageSettingsEditor : PageSettingsBase
    {
        /// <summary>
        /// Index 0 holds the ultimateCompatibility entry and the rest hold repository versions,
        /// newest first; this array feeds the combo box, and LoadFromSettings accepts a stored
        /// version only if it matches one of these keys.
        /// </summary>
        private KeyValuePair<System.Version, string>[] _compatibilityItems;

        /// <summary>
        /// Sentinel with every part set to 10000; it is the upper bound of the repository query and
        /// is saved as an empty string.
        /// </summary>
        private System.Version ultimateCompatibility = new System.Version(10000, 10000, 10000, 10000);

        //! Initialize TGT repo
        static PageSettingsEditor()
        {
            // Runs once before the first instance is built, so the repository is ready when the
            // constructor queries its versions.
            TGTRepository.Initialize(ClientUpdates.UniplayClientForDesigner._version, ClientUpdates.UniplayClientForDesigner._location);
        }

        public override string HelpKeyword => "MotionPerfect/Options_HMI_Designer_General";

        #region M:.ctor
        public PageSettingsEditor()
        {
            TreePath = Localizable.TreePathHMISettings_General;

            // construct compatibility items
            var compatibilities = TGTRepository.GetVersionsBetween(new System.Version(), ultimateCompatibility);
            // Compares y to x to sort in descending order; for example 1.5, 2.1 and 1.10 become
            // 2.1, 1.10, 1.5, because Version compares its fields numerically.
            Array.Sort<System.Version>(compatibilities, (x, y) => { return y.CompareTo(x); });

            // One extra slot for the sentinel entry, so an empty repository result still leaves a
            // single choice.
            _compatibilityItems = new KeyValuePair<System.Version, string>[compatibilities.Length + 1];

            // add "Ultimate compatibility"
            _compatibilityItems[0] = new KeyValuePair<System.Version, string>(ultimateCompatibility, Properties.Localizable.StrUltimateCompatibility);

            // Repository versions are shifted by one to follow the sentinel entry, and each is
            // labelled with all four version fields.
            for (int i = 0; i < compatibilities.Length; i++)
            {
                // add others
                _compatibilityItems[i + 1] = new KeyValuePair<System.Version, string>(compatibilities[i], compatibilities[i].ToString(4));
            }

            // Creates the named controls, which must exist before the combo box is given its
            // items.
            InitializeComponent();

            // The array is complete at this point, which LoadFromSettings relies on for its
            // membership check.
            __cbHMICompatibility.ItemsSource = _compatibilityItems;

            // Copies the saved values into the properties, replacing what the field initializers
            // read.
            ReloadValues();

            // Bindings resolve against this instance once the values are loaded.
            DataContext = this;

        }
        #endregion




        #region P:SettingGridSize

        private uint _gridSize;

        public uint SettingGridSize
        {
            get { return _gridSize; }
            // SaveValues copies this value to EditorGridSize.
            set
            {
                if (_gridSize != value)
                {
                    _gridSize = value;
                    NotifyPropertyChanged(nameof(SettingGridSize));
                }
            }
        }

        #endregion

        #region P:SettingHoverControlEffect

        private bool _hoverControlEffect;

        public bool SettingHoverControlEffect
        {
            get { return _hoverControlEffect; }
            set
            {
                if (_hoverControlEffect != value)
                {
                    _hoverControlEffect = value;
                    NotifyPropertyChanged(nameof(SettingHoverControlEffect));
                }
            }
        }

        #endregion

        #region P:SettingSuggestMPUpgrades

        private bool _suggestMPUpgrades;

        public bool SettingSuggestMPUpgrades
        {
            get { return _suggestMPUpgrades; }
            set
            {
                if (_suggestMPUpgrades != value)
                {
                    _suggestMPUpgrades = value;
                    NotifyPropertyChanged(nameof(SettingSuggestMPUpgrades));
                }
            }
        }

        #endregion

        #region P:SettingIsEnabledDeviceEventUIMessages

        private bool _isEnableDeviceEventUIMessages;

        public bool SettingEnableDeviceEventUIMessages
        {
            get { return _isEnableDeviceEventUIMessages; }
            set
            {
                if (_isEnableDeviceEventUIMessages != value)
                {
                    _isEnableDeviceEventUIMessages = value;
                    NotifyPropertyChanged(nameof(SettingEnableDeviceEventUIMessages));
                }
            }
        }

        #endregion

        #region P:SelectionThemeColor

        private System.Windows.Media.Color _selectionThemeColor;

        public System.Windows.Media.Color SelectionThemeColor
        {
            get { return _selectionThemeColor; }
            set
            {
                // Color is a struct, so Equals compares the channel values.
                if (!_selectionThemeColor.Equals(value))
                {
                    _selectionThemeColor = value;
                    NotifyPropertyChanged(nameof(SelectionThemeColor));
                }
            }
        }

        #endregion

        #region P:SettingIsExendedHMIVersionCheck

        /// <summary>
        /// Backed by a raw field count: the checkbox is on only when the count is 4, and any other
        /// stored value, such as 3, reads as off.
        /// </summary>
        public bool SettingIsExendedHMIVersionCheck
        {
            get { return _hmiClientVersionFieldCheck == 4; }
            set
            {
                // Compares against the getter rather than the field; with a stored count of 5,
                // setting false matches the getter and leaves 5 in place.
                if (SettingIsExendedHMIVersionCheck != value)
                {
                    // Checked stores 4 and unchecked stores 3.
                    _hmiClientVersionFieldCheck = value ? 4 : 3;
                    NotifyPropertyChanged(nameof(SettingIsExendedHMIVersionCheck));
                }
            }
        }

        /// <summary>
        /// LoadFromSettings overwrites this initial value through the private setter.
        /// </summary>
        private int _hmiClientVersionFieldCheck = Settings.Default.VersionFieldCheck;

        /// <summary>
        /// Write-only and without a change check, so the checkbox binding is refreshed on every
        /// reload, even when the count is unchanged.
        /// </summary>
        private int HmiClientVersionFieldCheck
        {
            set
            {
                this._hmiClientVersionFieldCheck = value;
                // Notifies the property the checkbox is bound to, so it is updated on reload.
                NotifyPropertyChanged(nameof(SettingIsExendedHMIVersionCheck));
            }
        }

        #endregion

        #region P:HMICompatibility

        private System.Version _hmiCompatibility;

        public System.Version HMICompatibility
        {
            get { return _hmiCompatibility; }
            set
            {
                // Version overloads these operators to compare field values, so an equal version
                // parsed again doesn't raise a notification.
                if (_hmiCompatibility != value)
                {
                    _hmiCompatibility = value;

                    NotifyPropertyChanged(nameof(HMICompatibility));
                }
            }
        }

        #endregion

        #region P:SettingValidateDesignOnUpload

        private bool _validateDesignOnUpload = Settings.Default.ValidateDesignOnUpload;

        public bool SettingValidateDesignOnUpload
        {
            get { return _validateDesignOnUpload; }
            set
            {
                if (_validateDesignOnUpload != value)
                {
                    _validateDesignOnUpload = value;
                    NotifyPropertyChanged(nameof(SettingValidateDesignOnUpload));
                }
            }
        }

        #endregion

        #region P:SettingECDOptions

        private string _ecdOptions = Settings.Default.EncryptionOptions;

        public string EcdOptions
        {
            get { return _ecdOptions; }
            set
            {
                if (_ecdOptions != value)
                {
                    _ecdOptions = value;
                    NotifyPropertyChanged(nameof(EcdOptions));
                }
            }
        }

        #endregion

        #region P:SettingUseOldUniplayClient

        private bool _useOldUniplayClient= Settings.Default.UseOldUniplayClient;

        public bool SettingUseOldUniplayClient
        {
            get { return _useOldUniplayClient; }
            set
            {
                if (_useOldUniplayClient != value)
                {
                    _useOldUniplayClient = value;
                    NotifyPropertyChanged(nameof(SettingUseOldUniplayClient));
                }
            }
        }

        #endregion

        #region P:SettingUseNewUniplayClientForEditor

        private bool _useNewUniplayClientForEditor = Settings.Default.UseNewUniplayClientForEditor;

        public bool SettingUseNewUniplayClientForEditor
        {
            get { return _useNewUniplayClientForEditor; }
            set
            {
                if (_useNewUniplayClientForEditor != value)
                {
                    _useNewUniplayClientForEditor = value;
                    NotifyPropertyChanged(nameof(SettingUseNewUniplayClientForEditor));
                    // Only an actual change sets the flag. LoadFromSettings also goes through this
                    // setter, so a reload or reset that brings back a different stored value sets
                    // it as well.
                    this.NeedsRestart = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Saves changed to the settings..
        /// </summary>
        public override void SaveValues()
        {
            // Each property is copied into Settings.Default, and Save at the end persists them
            // together.
            Settings.Default.EditorGridSize = SettingGridSize;
            Settings.Default.EditorHoverEffect = SettingHoverControlEffect;
            Settings.Default.EnableDeviceEventUIMessages = SettingEnableDeviceEventUIMessages;
            Settings.Default.SuggestMPUpgrades = SettingSuggestMPUpgrades;
            Settings.Default.SelectionThemeColor = SelectionThemeColor;
            // Saves the raw count, so a stored value other than 3 or 4 survives a save unless the
            // checkbox was toggled.
            Settings.Default.VersionFieldCheck = _hmiClientVersionFieldCheck;
            Settings.Default.Compatibility_Client_Version = HMICompatibility == ultimateCompatibility ? string.Empty : HMICompatibility.ToString(4);
            Settings.Default.ValidateDesignOnUpload = SettingValidateDesignOnUpload;
            Settings.Default.EncryptionOptions = EcdOptions;
            Settings.Default.UseOldUniplayClient = SettingUseOldUniplayClient;
            Settings.Default.UseNewUniplayClientForEditor = SettingUseNewUniplayClientForEditor;

            Settings.Default.Save();
        }

        /// <summary>
        /// Reloads the last saved value
        /// </summary>
        public override void ReloadValues()
        {
            // Discards unsaved in-memory changes to Settings.Default before the properties are
            // refreshed from it.
            Settings.Default.Reload();
            LoadFromSettings();
        }

        /// <summary>
        /// Resets all settings to default value
        /// </summary>
        public override void ResetValues()
        {
            // Restores default values in Settings.Default, then pushes them into the properties
            // the same way a reload does.
            Settings.Default.Reset();
            LoadFromSettings();
        }

        #region M:LoadFromSettings

        private void LoadFromSettings()
        {
            SettingGridSize = Settings.Default.EditorGridSize;
            SettingHoverControlEffect = Settings.Default.EditorHoverEffect;
            SettingEnableDeviceEventUIMessages = Settings.Default.EnableDeviceEventUIMessages;
            SettingSuggestMPUpgrades = Settings.Default.SuggestMPUpgrades;
            SelectionThemeColor = Settings.Default.SelectionThemeColor;
            // Goes through the private setter so the checkbox always refreshes.
            HmiClientVersionFieldCheck = Settings.Default.VersionFieldCheck;

            // A stored version is kept only if it parses and is one of the list keys. An empty or
            // malformed string, or a version no longer offered by the repository, falls back to
            // the sentinel.
            if (System.Version.TryParse(Settings.Default.Compatibility_Client_Version, out var compatibility))
            {
                // check if there all tgts with equal compatibility version
                if (_compatibilityItems.Any(x => x.Key == compatibility))
                {
                    HMICompatibility = compatibility;
                }
                else
                {
                    // The string parsed, but no compatibility entry has that version, so the first
                    // list entry is selected instead.
                    HMICompatibility = ultimateCompatibility;
                }
            }
            else
            {
                // Parsing failed, which includes the empty string that SaveValues writes for the
                // sentinel.
                HMICompatibility = ultimateCompatibility;
            }

            SettingValidateDesignOnUpload = Settings.Default.ValidateDesignOnUpload;
            EcdOptions = Settings.Default.EncryptionOptions;
            SettingUseOldUniplayClient = Settings.Default.UseOldUniplayClient;
            // Through the public setter, so a stored value that differs from the current one sets
            // NeedsRestart.
            SettingUseNewUniplayClientForEditor = Settings.Default.UseNewUniplayClientForEditor;
        }

        #endregion

        #region M:OnShowBeta

        void OnShowBeta(object sender, RoutedEventArgs e)
        {
            // Any sender that isn't a toggle button is ignored.
            var toggle = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (toggle != null)
            {
                // Both elements share one visibility: visible only when IsChecked is true, and
                // collapsed when it is false or null, since ?? binds tighter than the conditional.
                __ecd.Visibility = 
                __b.Visibility = (toggle.IsChecked ?? false ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        #endregion
    }
}
