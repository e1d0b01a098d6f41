/*
 * Asks the user to choose web or file licence requesting inside a task dialog that hosts this
 * control. Each button's handler stores its mode in a captured local and sets the dialog result.
 * ShowDialog returns that local after Show returns. If the window closes without a button click,
 * the result stays Cancel.
 */
using Pelrorix.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for LicenceRequestSelectionControl.xaml
    /// </summary>
    public partial class LicenceRequestSelectionControl : System.Windows.Controls.UserControl
    {
        public enum LicensingMode { Web, File, Cancel }

        /// <summary>
        /// Protected, so outside code gets the control only through ShowDialog.
        /// </summary>
        protected LicenceRequestSelectionControl()
        {
            InitializeComponent();
        }

        public static LicensingMode ShowDialog(System.Windows.Window parent)
        {
            TaskDialog dialog = new TaskDialog();

            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Metro);
            dialog.Header = Localizable.StrSelectLicensingMode;
            // Parents the dialog to the given WPF window both by native handle and as its Owner.
            dialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(parent).Handle;
            dialog.TaskDialogButton = TaskDialogButton.None;
            dialog.TaskDialogWindow.Owner = parent;
            dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
            LicenceRequestSelectionControl content = new LicenceRequestSelectionControl();
            dialog.Content = content;

            LicensingMode result = LicensingMode.Cancel;

            content.__btnWebRequest.Click += (object o, RoutedEventArgs e) =>
            {
                result = LicensingMode.Web;
                dialog.TaskDialogWindow.DialogResult = true;
            };

            content.__btnFileRequest.Click += (object o, RoutedEventArgs e) =>
            {
                result = LicensingMode.File;
                dialog.TaskDialogWindow.DialogResult = true;
            };

            content.__buttonCancel.Click += (object o, RoutedEventArgs e) =>
            {
                result = LicensingMode.Cancel;
                dialog.TaskDialogWindow.DialogResult = false;
            };

            dialog.Show();
            return result;
        }
    }
}
