using System;
using System.Windows;

using Jalvador.BaseLib;

using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    /// <summary> Interactive and UAS World Defaults page in Tools option dialog.    </summary>
    public partial class PageSettings3DRepresentation : PageSettingsBase
    {
        /// <summary>	Gets the keyword of the help page associated with the content in this control.   </summary>
        public override string HelpKeyword
        {
            get { return "MotionPerfect/Options_General_3D_Representation"; }
        }

        /// <summary>	Constructor.    </summary>
        public PageSettings3DRepresentation()
        {
            // The baseline is taken at construction, so restart detection compares against the
            // values in effect when the page opened.
            UpdateOriginalRenderingValues();
            TreePath = Properties.Localizable.TreePathGeneral3DRepresentation;
            DataContext = Properties.Settings.Default;
            Loaded += (s, e) =>
            {
                // need to listen to property changed event for rendering values, which require restart, in order to notice changes to UI
                Properties.Settings.Default.PropertyChanged -= OnSettingPropertyChanged;
                Properties.Settings.Default.PropertyChanged += OnSettingPropertyChanged;
            };
            Unloaded += (s, e) =>
            {
                Properties.Settings.Default.PropertyChanged -= OnSettingPropertyChanged;
            };
            InitializeComponent();
        }

        // Stores the current user option values. The baseline is kept, as the running renderer
        // goes on using the values it was started with until the tool restarts.
        public override void SaveValues()
        {
            Properties.Settings.Default.Save();
            UpdateToolRestartNeeded();
        }

        // Reloads the option values and reverts all UI changes back to the original values.
        public override void ReloadValues()
        {
            Properties.Settings.Default.Reload();
            UpdateToolRestartNeeded();
        }

        // Sets all options to the factory defaults. If that will not take place (section state
        // is TakeEffectAfterSaveAndToolsRestart), this will set the UI fields to factory defaults.
        // This will also indicate if the user should restart the tool due the changes.
        public override void ResetValues()
        {
            // The baseline is not updated, so the flag shows a restart whenever the defaults
            // differ from the saved values.
            Properties.Settings.Default.Reset();
            UpdateToolRestartNeeded();
        }

        private RenderDevice.Settings _originalRenderSettings;

        private void UpdateOriginalRenderingValues()
        {
            // Assigned field by field, so RenderDevice.Settings must be a value type. A class
            // field would still be null here.
            _originalRenderSettings.CreateMode = Properties.Settings.Default.RenderingDirectXRuntime;
            _originalRenderSettings.FrameSkipCount = Properties.Settings.Default.RenderingFrameSkipCount;
            _originalRenderSettings.MultiSampleCount = Properties.Settings.Default.RenderingMSAACount;
            _originalRenderSettings.MultiSampleQuality = Properties.Settings.Default.RenderingMSAAQuality;
            _originalRenderSettings.UseSRgb = Properties.Settings.Default.RenderingUseSRgb;
        }

        private void UpdateToolRestartNeeded()
        {
            // Queued on the dispatcher so the check runs after the current settings operation,
            // such as Reset raising several PropertyChanged events, has finished.
            Dispatcher.BeginInvoke(new Action(()=> 
            {
                bool restartNeeded = _originalRenderSettings.CreateMode != Properties.Settings.Default.RenderingDirectXRuntime ||
                        _originalRenderSettings.FrameSkipCount != Properties.Settings.Default.RenderingFrameSkipCount ||
                        _originalRenderSettings.MultiSampleCount != Properties.Settings.Default.RenderingMSAACount ||
                        _originalRenderSettings.MultiSampleQuality != Properties.Settings.Default.RenderingMSAAQuality ||
                        _originalRenderSettings.UseSRgb != Properties.Settings.Default.RenderingUseSRgb;
                if (restartNeeded != ToolRestartNeeded)
                {
                    ToolRestartNeeded = restartNeeded;
                }
            }));
        }

        private void OnSettingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateToolRestartNeeded();
        }

        /// <summary> Dependency property to indicate if original and current rendering is different.    </summary>
        public static readonly DependencyProperty ToolRestartNeededProperty = DependencyProperty.Register("ToolRestartNeeded", typeof(bool), typeof(PageSettings3DRepresentation), new PropertyMetadata(BoxedBool.False));

        /// <summary> Property wrapper to get/set if original and current rendering is different. </summary>
        public bool ToolRestartNeeded
        {
            get { return (bool)GetValue(ToolRestartNeededProperty); }
            set { SetValue(ToolRestartNeededProperty, value); }
        }

        private void OnUserRotateMode_Click(object sender, RoutedEventArgs e)
        {
            var control = (System.Windows.Controls.Primitives.ButtonBase)(sender);
            // Every button wired to this handler must carry an InteractiveRotationMode in
            // CommandParameter, or the cast throws.
            Properties.Settings.Default.UserRotationMode = (InteractiveRotationMode)control.CommandParameter;
        }
    }
}
