using System.Windows;
using System.Windows.Forms;
using Windows.Native;

using NFB = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Class that wraps FolderBrowserDialog
    /// </summary>
    public class FolderBrowserDialog
    {
        /// <summary>
        /// The wrapped Windows Forms dialog holds the path and description; this class adds per-key
        /// persistence and WPF-style results.
        /// </summary>
        private NFB _dialog;
        private readonly string _keyFolder;
        private FileDialogConfiguration _fdc = new FileDialogConfiguration();
        public FolderBrowserDialog(string keyFolder)
        {
            _dialog = new NFB();
            _keyFolder = keyFolder;
            // Restores the folder last saved under the same key, so each purpose reopens where it
            // was left.
            LoadSelectedPath();
        }

        private void LoadSelectedPath()
        {
            // A null or empty key disables persistence entirely, and an unknown key keeps the
            // dialog's default path.
            if (!string.IsNullOrEmpty(_keyFolder)
                && _fdc.ContainsFolder(_keyFolder))
            {
                SelectedPath = _fdc.GetFolder(_keyFolder);
            }
        }

        private void SaveSelectedPath()
        {
            // Only a non-empty path under a non-empty key is stored, so an empty selection never
            // overwrites a remembered folder.
            if (!string.IsNullOrEmpty(_keyFolder)
                && !string.IsNullOrEmpty(SelectedPath))
            {
                _fdc.SetFolder(_keyFolder, SelectedPath);
            }
        }

        /// <summary>
        /// Maps to the WPF convention: true for OK, false for Cancel, null for any other result.
        /// </summary>
        private bool? ConvertDialogResult(DialogResult res)
        {
            switch (res)
            {
                case DialogResult.Cancel:
                    return false;
                case DialogResult.OK:
                    // The path is saved only on OK, so a cancelled dialog leaves the remembered
                    // folder unchanged.
                    SaveSelectedPath();
                    return true;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets or sets the selected path for the folder blowser dialog
        /// </summary>
        public string SelectedPath
        {
            get { return _dialog.SelectedPath; }
            set { _dialog.SelectedPath = value; }
        }

        /// <summary>
        /// Gets or sets the discription for the folder browser dialog
        /// </summary>
        public string Description
        {
            get { return _dialog.Description; }
            set { _dialog.Description = value; }
        }

        /// <summary>
        /// Shows the dialog
        /// </summary>
        public bool? ShowDialog()
        {
            var res = _dialog.ShowDialog();
            return ConvertDialogResult(res);
        }

        /// <summary>
        /// Shows the dialog for a given windows
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            // Wraps the WPF window as a Windows Forms owner so the dialog stays modal to it.
            var helper = new FormsInteropHelper(owner);
            var res = _dialog.ShowDialog(helper);
            return ConvertDialogResult(res);
        }

        /// <summary>
        /// Shows the dialog for a given object
        /// </summary>
        public bool? ShowDialog(DependencyObject obj)
        {
            var helper = new FormsInteropHelper(obj);
            var res = _dialog.ShowDialog(helper);
            return ConvertDialogResult(res);
        }
    }
}
