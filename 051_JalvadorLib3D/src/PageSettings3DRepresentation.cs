using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using Jalvador.BaseLib;
using Jalvador.Lib3D.Properties;
using Jalvador.SharedLibrary;
using System.Windows.Markup;
using System.ComponentModel;
using Jalvador.Lib3D.Render;
namespace Jalvador.Lib3D
{
    public partial class PageSettings3DRepresentation : PageSettingsBase
    {
        /// <summary>
        /// A bool indicating if the tool must be restarted for some settings to be taken into account (e.g. the d3dLib related settings)
        /// </summary>
        public static readonly DependencyProperty ToolRestartNeededProperty =
                           DependencyProperty.Register("ToolRestartNeeded", typeof(bool), typeof(PageSettings3DRepresentation), new PropertyMetadata(BoxedBool.False));
        #region construction / destruction
        /// <summary>
        /// The baseline is captured before the bindings exist, so the first comparison matches the
        /// stored settings and no restart is flagged.
        /// </summary>
        public PageSettings3DRepresentation()
        {
            UpdateOriginalRenderingValues();
            TreePath = Localizable.TreePathGeneral3DRepresentation;
            DataContext = Settings.Default;
            // register Settings.Default.Property.PropertyChanged that include all properties that are depending from restart
            Loaded += (s, e) =>
                        {
                            // Removed before adding because Loaded can fire more than once (for
                            // example when the page is re-shown), which would otherwise subscribe
                            // twice.
                            Settings.Default.PropertyChanged -= OnSettingPropertyChanged;
                            Settings.Default.PropertyChanged += OnSettingPropertyChanged;
                        };
            // unregister Settings.Default.Property.PropertyChanged that include all properties that are depending from restart
            Unloaded += (s, e) =>
            {
                Settings.Default.PropertyChanged -= OnSettingPropertyChanged;
            };
            InitializeComponent();
        }
        #endregion

        #region Public properties
        public bool ToolRestartNeeded
        {
            get { return (bool)GetValue(ToolRestartNeededProperty); }
            set { SetValue(ToolRestartNeededProperty, value); }
        }
        #endregion

        #region Public Methods
        public override void SaveValues()
        {
            Settings.Default.Save();
            // The baseline is kept: the running renderer goes on using the values it was started
            // with, so saved values that differ from them still require a restart.
            UpdateToolRestartNeeded();
        }
        public override void ReloadValues()
        {
            Settings.Default.Reload();
            UpdateToolRestartNeeded();
        }
        public override void ResetValues()
        {
            // The baseline is kept on reset: reset values that differ from what the running
            // renderer uses still require a restart.
            Settings.Default.Reset();
            UpdateToolRestartNeeded();
        }
        #endregion
        #region user controls events
        private void OnUserRotateMode_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase radioButton = (ButtonBase)sender;
            Settings.Default.UserRotationMode = (InteractiveRotationMode)radioButton.CommandParameter;
        }
        #endregion
        #region Private implementation
        // method called to know if the Rendering values has been changed and so tool restart is needed.
        void UpdateToolRestartNeeded()
        {
            // Deferred to the dispatcher so the comparison reads the settings after the change
            // that raised it has been fully applied.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only these rendering values need a restart; any other setting takes effect
                // without one.
                bool needed = _originalRenderSettings.CreateMode != Settings.Default.RenderingDirectXRuntime ||
                                _originalRenderSettings.FrameSkipCount != Settings.Default.RenderingFrameSkipCount ||
                                _originalRenderSettings.MultiSampleCount != Settings.Default.RenderingMSAACount ||
                                _originalRenderSettings.MultiSampleQuality != Settings.Default.RenderingMSAAQuality ||
                                _originalRenderSettings.UseSRgb != Settings.Default.RenderingUseSRgb;
                // Set only on a real change to avoid needless property-change notifications.
                if (needed != ToolRestartNeeded)
                    ToolRestartNeeded = needed;
            }));
        }

        void UpdateOriginalRenderingValues()
        {
            _originalRenderSettings.CreateMode = Settings.Default.RenderingDirectXRuntime;
            _originalRenderSettings.FrameSkipCount = Settings.Default.RenderingFrameSkipCount;
            _originalRenderSettings.MultiSampleCount = Settings.Default.RenderingMSAACount;
            _originalRenderSettings.MultiSampleQuality = Settings.Default.RenderingMSAAQuality;
            _originalRenderSettings.UseSRgb = Settings.Default.RenderingUseSRgb;
        }
        void OnSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateToolRestartNeeded();
        }
        /// <summary>
        /// Holds the values the running renderer was started with; a struct copy, so later changes
        /// to Settings.Default do not alter it.
        /// </summary>
        RenderDevice.Settings _originalRenderSettings;
        #endregion
    }
}
