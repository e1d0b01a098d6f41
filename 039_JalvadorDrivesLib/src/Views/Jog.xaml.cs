/*
 * Hosts the jog panel for one drive, with the given Component_Jog as its DataContext. It listens
 * to the drive's PropertyChanged so that a drive error turns jogging off. It places a parameter
 * editor, built from the component's editor data, in the panel. The enable-motor command toggles
 * jogging, and any failure is shown in a message box. Dispose stops jogging, disposes the editor
 * and removes the drive subscription, so it must be called before the view is dropped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for Jog.xaml
    /// </summary>
    public partial class Jog : UserControl, IDisposable
	{
        #region Global variables
        private Component_Jog _jog;
        #endregion

        #region Constructors
        public Jog(Component_Jog jog)
        {
            // Initialize control
            DataContext = _jog = jog;

            // The drive holds a reference to this view through the handler until Dispose removes
            // it.
            _jog.Module.Drive.PropertyChanged += OnDrivePropertyChanged;

            InitializeComponent();

            // Create parameter editor
            ParameterEditor editor = new ParameterEditor(jog.ParameterEditor, null)
            {
                HiddenColumns = "DisplayNO",
                DescriptionVisibility = Visibility.Collapsed,
                AlwaysShowAdvancedParameters = true,
            };

            // Add editor for fast motion parameters
            __parameterEditor.Content = editor;
        }
        #endregion

        private void OnDrivePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reads the field once, so the null check and DisableJog use the same component even
            // if Dispose clears the field.
            Component_Jog component = _jog;
            // Acts only when HasError has changed to true; clearing an error does not restart
            // jogging.
            if (e.PropertyName == "HasError" && component?.Module.Drive.HasError == true)
            {
                component.DisableJog();
            }
        }

        #region Jog methods
        public static RoutedUICommand Cmd_EnableMotor = new RoutedUICommand(Localizable.StrMotorEnable, "Cmd_EnableMotor", typeof(Jog));
        private void Cmd_EnableMotor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Failures are shown to the user rather than propagated.
                _jog.ToggleJog();
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.DARK_LARGE, this, SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
            }
        }
        #endregion
        
        #region IDisposable Members

        public void Dispose()
        {
            // Stops jogging before teardown, so the drive is not left jogging once the view is
            // gone.
            if (_jog != null && _jog.IsJogOn) _jog.DisableJog();

            // Destroy editor for fast motion parameters, if any
            IDisposable editor = __parameterEditor.Content as IDisposable;
            if (editor != null) editor.Dispose();
            __parameterEditor.Content = null;

            // The guards allow Dispose to run a second time after the field has been cleared.
            if (_jog != null)
            {
                // Disable events within the component
                if (_jog.Module != null && _jog.Module.Drive != null)
                    _jog.Module.Drive.PropertyChanged -= OnDrivePropertyChanged;
                _jog = null;
            }

            DataContext = null;
        }
        #endregion

        private void OnMoreInfoHyperlinkClick(object sender, RoutedEventArgs e)
        {
            HelpRegistry.Instance.LaunchHelp(_jog.HelpKeyword);
        }
    }
}
