/*
 * Startup options page that holds the sync-mode-disabled choice in a local property until
 * SaveValues copies it to Settings.Default. ReloadValues and ResetValues run the base step first
 * and then read the stored setting back. When the check box turns the option on, the user must
 * confirm in a question dialog, and any answer other than OK turns it off again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.Properties;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.BaseLib;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettingsGeneral_Startup.xaml
    /// </summary>
    public partial class PageSettingsGeneral_Startup : PageSettingsBase
    {
        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect/Options_General_Startup";
            }
        }

        #region Construction

        public PageSettingsGeneral_Startup()
        {
            InitializeComponent();

            TreePath = StringTable.TitleGeneral_Startup;

            // Loads the stored setting after InitializeComponent, so the property starts from the
            // saved value.
            ReloadValues();

        }

        #endregion Construction

        #region Public Properties
        #region SyncModeDisabled

        private bool _syncModeDisabled;

        public bool SyncModeDisabled
        {
            get
            {
                return _syncModeDisabled;
            }
            set
            {
                // Notifies only on real changes, so assigning the same value raises no event.
                if (_syncModeDisabled != value)
                {
                    _syncModeDisabled = value;
                    NotifyPropertyChanged("SyncModeDisabled");
                }
            }
        }

        #endregion SyncModeDisabled
        #endregion Public Properties

        #region ReloadValues/ResetValues/SaveValues

        public override void ReloadValues()
        {
            base.ReloadValues();

            SyncModeDisabled = Settings.Default.SyncModeDisabled;
        }
        public override void ResetValues()
        {
            base.ResetValues();

            SyncModeDisabled = Settings.Default.SyncModeDisabled;
        }

        public override void SaveValues()
        {
            // Assigned before base.SaveValues, so the new value is already in Settings.Default
            // when the base step runs.
            Settings.Default.SyncModeDisabled = SyncModeDisabled;
            base.SaveValues();
        }

        #endregion ReloadValues/ResetValues/SaveValues


        #region 'EventHandler'
        private void OnDisableSyncModeChecked(object sender, RoutedEventArgs e)
        {
            // Only turning the option on needs confirmation; unchecking goes through without a
            // prompt.
            if (SyncModeDisabled)
            {
                TaskDialogResult res = MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), StringTable.TitleDisableSyncMode, StringTable.StrContentDisableSyncMode, TaskDialogButton.Cancel, TaskDialogResult.OK, true);

                if (res != TaskDialogResult.OK)
                {
                    // Reverting through the property raises the change notification, so bound
                    // controls show the rollback.
                    SyncModeDisabled = false;
                    return;
                }
            }
        }

        #endregion 'EventHandler'
    }
}
