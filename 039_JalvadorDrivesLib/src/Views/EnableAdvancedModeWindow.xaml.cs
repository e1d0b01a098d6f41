/*
 * Dialog that takes a password and a chosen authority level and asks the AdvancedViewModel passed
 * in to enter high authority mode with them. The view model becomes the DataContext before
 * InitializeComponent. The enable button stays enabled only while the password box holds text. A
 * successful call closes the dialog by setting DialogResult to true. A false result or an
 * exception leaves the dialog open for another try, and exceptions are reported as errors.
 */
using System;
using System.Windows;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for EnableAdvancedModeWindow.xaml
    /// </summary>
    public partial class EnableAdvancedModeWindow : Jalvador.Themes.TWindow, SharedLibrary.IHelp
    {
        public string HelpKeyword => "MotionPerfect/EtherCAT_Device_Info";
        public EnableAdvancedModeWindow(ViewModels.AdvancedViewModel viewModel) {
            DataContext = viewModel;
            InitializeComponent();
            RefreshEnableButton();
        }

        private ViewModels.AdvancedViewModel ViewModel => DataContext as ViewModels.AdvancedViewModel;
        /// <summary>
        /// Blocks a second attempt while one is running, and is set back to true after every failed
        /// attempt so the user can try again.
        /// </summary>
        private bool _canExecute = true;

        private void ButtonOk_Click(object sender, RoutedEventArgs e) {
            if(_canExecute) {
                lock(this) {
                    // The flag is checked again inside the lock, so only one click that passes the
                    // outer check starts an attempt.
                    if(_canExecute) {
                        _canExecute = false;
                        try {
                            var AuthorityLevel = cbLevels.SelectedValue as Models.Component_Advanced.HighAuthorityDescriptor;
                            // A missing selection becomes an exception, so it is reported through
                            // the same catch block as a failed entry.
                            if(AuthorityLevel == null)
                                throw new ApplicationException("Please select authentication level.");

                            bool isOpen = ViewModel.EnterHighAuthorityMode(pbAuthentication.Password, AuthorityLevel.Name);
                            if(isOpen)
                                DialogResult = true;
                            else {
                                _canExecute = true;
                            }
                        } catch(Exception ex) {
                            SharedLibrary.MPErrorReport.ReportError(sender, SharedLibrary.Properties.Localizable.StrError, ex.Message);
                            _canExecute = true;
                        }
                    }
                }
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            RefreshEnableButton();
        }

        private void RefreshEnableButton() {
            btnEnable.IsEnabled = pbAuthentication.Password.Length > 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            pbAuthentication.Focus();
        }
    }
}
