/*
 * A window for inspecting a project file the user picks. Setting Path reads the file through
 * ProjectIO.DbgReadContent, fills the ExcludeSource and IsCompiled flags, keeps the raw bytes in
 * _content and shows them as a hex dump in ZipContent. The window is its own DataContext, so the
 * XAML binds to these properties and refreshes through PropertyChanged. The loaded bytes can then
 * be exported as a raw .zip or repacked through ProjectIO.DbgPackContent, or the hex dump can be
 * saved as text. Errors while reading or writing are shown in an error message box and are not
 * rethrown.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Known;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for IECItemBrowserWindow.xaml
    /// </summary>
    public partial class IECItemBrowserWindow : TWindow, INotifyPropertyChanged, IHelp
    {
        #region IHelp Members

        /// <summary>
        /// Returns the help keyword.
        /// </summary>
        /// <value>The help topic.</value>
        public string HelpKeyword
        { get { return $"IEC/{IECHelpKeyword.GeneralIECTopic}"; } }
        #endregion

        #region Private Members

        string _path = String.Empty;
        string _zipContent = String.Empty;
        bool _excludeSources;
        bool _isCompiled;
        /// <summary>
        /// Raw bytes of the last file read; the export and text-save handlers return at once while
        /// this is null or empty.
        /// </summary>
        byte[] _content;
        #endregion

        #region Constructor

        public IECItemBrowserWindow()
        {
            // Set before InitializeComponent so that bindings declared in the XAML resolve against
            // this window's own properties.
            DataContext = this;

            InitializeComponent();
        }
        #endregion

        #region Public Interface

        public string Path
        {
            get
            {
                return _path;
            }
            // Only code in this class can change the path, and assigning an unchanged value skips
            // both the notification and the reload.
            private set
            {
                if (_path != value)
                {
                    _path = value;
                    NotifyPropertyChanged();

                    // Runs after the change notification, and Path already holds the new value
                    // when Load reads it.
                    Load();
                }
            }
        }

        public bool ExcludeSource
        {
            get
            {
                return _excludeSources;
            }
            set
            {
                if (_excludeSources != value)
                {
                    _excludeSources = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsCompiled
        {
            get
            {
                return _isCompiled;
            }
            set
            {
                if (_isCompiled != value)
                {
                    _isCompiled = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string ZipContent
        {
            get
            {
                return _zipContent;
            }
            private set
            {
                if (_zipContent != value)
                {
                    _zipContent = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
        #region Private implementation

        private void Load()
        {
            // With no path, the stored bytes are dropped, so export and text-save become no-ops.
            if (String.IsNullOrEmpty(Path))
            {
                Content = String.Empty;
                _content = null;
                return;
            }
            bool excludeSource = false;
            bool isCompiled = false;
            try
            {
                // The byte array is written straight into _content through the out parameter; the
                // two flags go through locals and then through the property setters so that
                // bindings are notified.
                ProjectIO.DbgReadContent(Path, out excludeSource, out isCompiled, out _content);
                
                ExcludeSource = excludeSource;
                IsCompiled = isCompiled;
                if (_content != null && _content.Length > 0)
                {
                    var sb = new StringBuilder(_content.Length * 2);
                    foreach (var b in _content)
                    {
                        // Each byte becomes two lowercase hex digits and a space; for example,
                        // bytes 0x1F and 0xA0 give "1f a0 " with a trailing space.
                        sb.AppendFormat("{0:x2} ", b);
                    }
                    ZipContent = sb.ToString();
                }
                else
                {
                    // Clears any hex dump left over from a previously loaded file.
                    ZipContent = String.Empty;
                }
            }
            catch (Exception e)
            {
                // If the read itself throws, the flags and ZipContent keep the values they had
                // before.
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, e.Message, true);
            }            
        }

        private void __btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            FileOpenDialog openDlg = new FileOpenDialog("Export");
            openDlg.Filter = $"{Localizable.StrIECFiles}|*.IEC|{Localizable.StrZippedProjects}|*.zip";
            // GetValueOrDefault treats a null result like a cancel, so the path changes only when
            // the user confirms a file.
            if (openDlg.ShowDialog().GetValueOrDefault())
            {
                Path = openDlg.FileName;
            }
        }
        private void __btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (_content == null || _content.Length == 0)
                return;
            FileSaveDialog saveDlg = new FileSaveDialog("Export");
            saveDlg.Filter = $"{Localizable.StrZippedProjects}|*.zip|{Localizable.StrIECFiles}|*.IEC";
            if (saveDlg.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    var path = saveDlg.FileName;
                    string ext = System.IO.Path.GetExtension(path);
                    // The choice follows the extension of the chosen name: one ending in zip gets
                    // the raw bytes unchanged, and any other name, including .IEC, is written by
                    // DbgPackContent.
                    if (ext.EndsWith("ZIP",StringComparison.InvariantCultureIgnoreCase))
                    {
                        using (var outFileStream = new FileStream(saveDlg.FileName, FileMode.Create))
                        {
                            outFileStream.Write(_content, 0, _content.Length);
                        }
                    }
                    else
                    {
                        ProjectIO.DbgPackContent(path, _content);
                    }
                }
                catch( Exception ex)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error,this, Localizable.StrError, ex.Message, true);
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void __btnSaveText_Click(object sender, RoutedEventArgs e)
        {
            if (_content == null || _content.Length == 0)
                return;
            FileSaveDialog saveDlg = new FileSaveDialog("Export");
            saveDlg.Filter = $"{Jalvador.SharedLibrary.Properties.Localizable.StrTextFiles}|*.txt";
            if (saveDlg.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    using (var outFileStream = new FileStream(saveDlg.FileName, FileMode.Create))
                    {
                        using (TextWriter writer = new StreamWriter(outFileStream))
                        {
                            // The hex dump is written in lines of 48 characters, which is 16 bytes
                            // at three characters each; a 40-byte dump of 120 characters gives
                            // lines of 48, 48 and 24.
                            var length = _zipContent.Length;
                            int index = 0;
                            while (length > 0)
                            {
                                // Math.Min keeps the last Substring inside the string when fewer
                                // than 48 characters remain.
                                writer.WriteLine(_zipContent.Substring(index, Math.Min(length, 48)));
                                length -= 48;
                                index += 48;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
                }
            }
        }
        #endregion
    }
}
