/*
 * Wraps the WinForms open and save dialogs for use from WPF. It remembers, per key, the folder of
 * the last chosen file and the selected filter index across sessions. FileDialogConfiguration
 * keeps both maps in one application setting string and rewrites that string on every change.
 * FileDialog<T> reads the setting in its constructor to preset InitialDirectory and FilterIndex,
 * and writes back only when ShowDialog ends with OK. The owner overloads of ShowDialog hand a WPF
 * window to WinForms through FormsInteropHelper, which exposes the window's handle as an
 * IWin32Window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows;
using System.IO;


namespace Jalvador.SharedLibrary
{
    #region FileDialogConfiguration

    /// <summary>
    /// Provides configuration for file dialog
    /// </summary>
    internal class FileDialogConfiguration
    {
        /// <summary>
        /// Separates the parts of each stored line, which has the form key|folder|filterIndex.
        /// </summary>
        private const char separator = '|';
        
        /// <summary>
        /// Maps each key to the last folder used.
        /// </summary>
        private Dictionary<string, string> _mapFolders;
        
        /// <summary>
        /// Maps each key to the filter index, stored as text; a key need not have one.
        /// </summary>
        private Dictionary<string, string> _mapFilters;

        internal FileDialogConfiguration()
        {
            _mapFolders = new Dictionary<string, string>();
            _mapFilters = new Dictionary<string, string>();

            // Reloads first so that values saved by other instances since startup are seen.
            Properties.Settings.Default.Reload();
            string config = Properties.Settings.Default.FileDialogConfiguration;

            // Text with no newline at all is ignored. Save ends every entry with '\n', so text
            // that Save wrote always passes this check.
            if(!string.IsNullOrEmpty(config) && config.Contains('\n'))
            {
                string[] _configEntries = config.Split('\n');
                if(_configEntries.Length != 0)
                {
                    foreach(var _configEntry in _configEntries)
                    {
                        if(!string.IsNullOrEmpty(_configEntry) && _configEntry.Contains('|'))
                        {
                            // For example, "Images|C:\Pics|2" gives folder "C:\Pics" and filter
                            // "2" for key "Images". "Images|C:\Pics" sets only the folder, and any
                            // parts after the third are dropped.
                            string[] map = _configEntry.Split('|');

                            if(map.Length >= 2)
                            {
                                string key = map[0];
                                string value = map[1];
                                _mapFolders[key] = value;

                                if (map.Length > 2)
                                {
                                    value = map[2];
                                    _mapFilters[key] = value;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void Save()
        {
            // Only keys that have a folder are written. A filter whose key has no folder entry
            // stays in memory and is not stored.
            if(_mapFolders.Keys.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach(var item in _mapFolders)
                {
                    sb.Append(item.Key);
                    sb.Append(separator);
                    sb.Append(item.Value);

                    if (_mapFilters.Keys.Contains(item.Key))
                    {
                        sb.Append(separator);
                        sb.Append(_mapFilters[item.Key]);
                    }
                    sb.Append('\n');
                }

                Properties.Settings.Default.FileDialogConfiguration = sb.ToString();
            }
            else
            {
                // When there are no folders at all, the stored text is cleared.
                Properties.Settings.Default.FileDialogConfiguration = string.Empty;
            }

            // Persists the user settings right away; each SetFolder and SetFilter call ends here.
            Properties.Settings.Default.Save();
        }

        public bool ContainsFolder(string key)
        {
            return _mapFolders.Keys.Contains(key);
        }

        public string GetFolder(string key)
        {
            // Throws KeyNotFoundException for an unknown key, so call ContainsFolder first.
            return _mapFolders[key];
        }

        public void SetFolder(string key, string value)
        {
            _mapFolders[key] = value;
            Save();
        }

        public bool ContainsFilter(string key)
        {
            return _mapFilters.Keys.Contains(key);
        }

        public string GetFilter(string key)
        {
            // Like GetFolder, this throws for an unknown key; call ContainsFilter first.
            return _mapFilters[key];
        }

        public void SetFilter(string key, string value)
        {
            _mapFilters[key] = value;
            Save();
        }
    }

    #endregion FileDialogConfiguration

    #region FileDialog

    /// <summary>
    /// Base class for the open and save wrappers, where T is the concrete WinForms dialog. A null
    /// or empty keyFolder turns off both loading and saving of the folder and filter.
    /// </summary>
    public class FileDialog<T> where T : FileDialog
    {
        protected T _dialog;
        private readonly string _keyFolder;
        /// <summary>
        /// Each wrapper loads its own copy of the stored settings when it is created.
        /// </summary>
        private FileDialogConfiguration _fdc = new FileDialogConfiguration();

        protected FileDialog(T dialog, string keyFolder)
        {
            _dialog = dialog;
            _keyFolder = keyFolder;
            // With RestoreDirectory on, the process's current directory is put back after the
            // dialog closes.
            RestoreDirectory = true;
            LoadInitialDirectoryAndFilter();
        }

        private void LoadInitialDirectoryAndFilter()
        {
            if (!string.IsNullOrEmpty(_keyFolder))
            {
                if (_fdc.ContainsFolder(_keyFolder))
                {
                    InitialDirectory = _fdc.GetFolder(_keyFolder);
                }
                else
                {
                    // A key seen for the first time opens at this fixed shell location instead of
                    // the dialog's default.
                    InitialDirectory = @"::{450d8fba-ad25-11d0-98a8-0800361b1103}";
                }

                // Filter is optional
                if (_fdc.ContainsFilter(_keyFolder))
                {
                    // TryParse overwrites index either way, and FilterIndex changes only when the
                    // stored text parses. For example, "2" selects the second filter.
                    int index = FilterIndex;
                    if(Int32.TryParse(_fdc.GetFilter(_keyFolder), out index))
                    {
                        FilterIndex = index;
                    }
                }
            }
        }

        private void SaveInitialDirectoryAndFilter()
        {
            if (!string.IsNullOrEmpty(_keyFolder))
            {
                if (!string.IsNullOrEmpty(FileName))
                {
                    // Stores the folder of FileName, which is the first selected file when several
                    // are chosen. An empty FileName keeps the old folder.
                    _fdc.SetFolder(_keyFolder, Path.GetDirectoryName(FileName));
                }
            }

            if (!string.IsNullOrEmpty(_keyFolder))
            {
                // The filter index is stored whenever a key is set. This causes a second full
                // settings write after the folder one.
                _fdc.SetFilter(_keyFolder, FilterIndex.ToString());
            }
        }

        public bool? ShowDialog()
        {
            DialogResult res = _dialog.ShowDialog();
            return ConvertDialogResult(res);
        }

        public bool? ShowDialog(Window owner)
        {
            // Passing the WPF window as an IWin32Window makes it the owner of the dialog.
            FormsInteropHelper ih = new FormsInteropHelper(owner);
            DialogResult res = _dialog.ShowDialog(ih);

            return ConvertDialogResult(res);
        }

        public bool? ShowDialog(DependencyObject obj)
        {
            // The window that hosts obj, found by Window.GetWindow, becomes the owner.
            FormsInteropHelper ih = new FormsInteropHelper(obj);
            DialogResult res = _dialog.ShowDialog(ih);
            return ConvertDialogResult(res);
        }

        public string InitialDirectory
        {
            get { return _dialog.InitialDirectory; }
            set { _dialog.InitialDirectory = value; }

        }

        public string Title
        {
            get
            {
                return _dialog.Title;
            }
            set
            {
                _dialog.Title = value;
            }
        }

        public string DefaultExt
        {
            get
            {
                return _dialog.DefaultExt;
            }
            set
            {
                _dialog.DefaultExt = value;
            }
        }

        public string FileName
        {
            get
            {
                return _dialog.FileName;
            }
            set
            {
                _dialog.FileName = value;
            }
        }

        public string[] FileNames
        {
            get
            {
                return _dialog.FileNames;
            }
        }

        public string Filter
        {
            get
            {
                return _dialog.Filter;
            }
            set
            {
                _dialog.Filter = value;
            }
        }

        public int FilterIndex
        {
            get
            {
                return _dialog.FilterIndex;
            }
            set
            {
                _dialog.FilterIndex = value;
            }
        }

        public bool RestoreDirectory
        {
            get
            {
                return _dialog.RestoreDirectory;
            }
            set
            {
                _dialog.RestoreDirectory = value;
            }
        }

        public bool ValidateNames
        {
            get
            {
                return _dialog.ValidateNames;
            }
            set
            {
                _dialog.ValidateNames = value;
            }
        }

        public bool CheckFileExists
        {
            get
            {
                return _dialog.CheckFileExists;
            }
            set
            {
                _dialog.CheckFileExists = value;
            }
        }

        public bool CheckPathExists
        {
            get
            {
                return _dialog.CheckPathExists;
            }
            set
            {
                _dialog.CheckPathExists = value;
            }
        }

        public bool ShowHelp
        {
            get
            {
                return _dialog.ShowHelp;
            }
            set
            {
                _dialog.ShowHelp = value;
            }
        }

        public bool AddExtension
        {
            get
            {
                return _dialog.AddExtension;
            }
            set
            {
                _dialog.AddExtension = value;
            }
        }

        public object Tag
        {
            get
            {
                return _dialog.Tag;
            }
            set
            {
                _dialog.Tag = value;
            }
        }

        #region Helpers

        /// <summary>
        /// OK gives true and is the only result that saves the folder and filter. Cancel gives
        /// false, and any other result gives null.
        /// </summary>
        private bool? ConvertDialogResult(DialogResult result)
        {
            switch (result)
            {
                case DialogResult.OK:
                    SaveInitialDirectoryAndFilter();
                    return true;

                case DialogResult.Cancel:
                    return false;

                default: return null;
            }
        }

        #endregion Helpers
    }

    #endregion FileDialog

    #region FileOpenDialog

    public class FileOpenDialog : FileDialog<OpenFileDialog>
    {
        /// <summary>
        /// Uses a new OpenFileDialog; keyFolder selects the remembered folder and filter.
        /// </summary>
        public FileOpenDialog(string keyFolder) : 
            base(new OpenFileDialog(), keyFolder)
        {}

        public bool Multiselect
        {
            get
            {
                return _dialog.Multiselect;
            }
            set
            {
                _dialog.Multiselect = value;
            }
        }

        public bool ShowReadOnly
        {
            get
            {
                return _dialog.ShowReadOnly;
            }
            set
            {
                _dialog.ShowReadOnly = value;
            }
        }

        public bool ReadOnlyChecked
        {
            get
            {
                return _dialog.ReadOnlyChecked;
            }
            set
            {
                _dialog.ReadOnlyChecked = value;
            }
        }
    }

    #endregion FileOpenDialog

    #region FileSaveDialog

    public class FileSaveDialog : FileDialog<SaveFileDialog>
    {
        /// <summary>
        /// Uses a new SaveFileDialog; keyFolder selects the remembered folder and filter.
        /// </summary>
        public FileSaveDialog(string keyFolder) : 
            base(new SaveFileDialog(), keyFolder)
        {}

        public bool CreatePrompt
        {
            get
            {
                return _dialog.CreatePrompt;
            }
            set
            {
                _dialog.CreatePrompt = value;
            }
        }

        public bool OverwritePrompt
        {
            get
            {
                return _dialog.OverwritePrompt;
            }
            set
            {
                _dialog.OverwritePrompt = value;
            }
        }
    }

    #endregion FileSaveDialog

    #region FormsInteropHelper

    /// <summary>
    /// Lets a WPF Window act as a WinForms owner by exposing its native handle.
    /// </summary>
    public class FormsInteropHelper : IWin32Window
    {
        private System.Windows.Interop.WindowInteropHelper wih;

        #region Constructor
        /// <summary>
        /// Construct - Pass DependancyObject for window calculation
        /// </summary>
        /// <param name="obj"></param>
        public FormsInteropHelper(DependencyObject obj) :
            this(Window.GetWindow(obj))
        { }
        /// <summary>
        /// Construct - Pass Window
        /// </summary>
        /// <param name="window"></param>
        public FormsInteropHelper(Window window)
        {
            wih = new System.Windows.Interop.WindowInteropHelper(window);
        }
        #endregion

        #region Public Property
        /// <summary>
        /// This is IntPtr.Zero until the window's native handle has been created.
        /// </summary>
        public IntPtr Handle                // Handle
        { get { return wih.Handle; } }
        #endregion Public Prperty
    }
    #endregion FormsInteropHelper
}
