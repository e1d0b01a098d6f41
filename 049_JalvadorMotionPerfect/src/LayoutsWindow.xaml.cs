/*
 * Dialog that lists saved desktop layouts, each kept as a zip archive in the layouts folder, and
 * lets the user create, load, overwrite, rename and delete them. Load, save and rename either
 * unpack an archive into a temporary folder of the same name or fill that folder; they work on the
 * files there and then remove it. Writing and applying the layout itself is left to the owning
 * MainWindow through DesktopSave and LoadLayoutAndToolConfigurationQuestion. Each file operation
 * runs inside the main window's RunTryCatchBlock, which is given an error title and a cancel
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;
using ICSharpCode.SharpZipLib.Zip;

namespace Jalvador.MotionPerfect
{
    public partial class LayoutsWindow : TWindow, IHelp
    {
        /// <summary>
        /// The three item commands take their text from the string table; their Execute handlers
        /// find the target layout through the DataContext of the Button that raised them.
        /// </summary>
        public static RoutedUICommand Cmd_ItemRename = new RoutedUICommand(StringTable.StrRenameLayout, "Cmd_ItemRename", typeof(LayoutsWindow));
        public static RoutedUICommand Cmd_ItemSave = new RoutedUICommand(StringTable.StrOverwriteLayout, "Cmd_ItemSave", typeof(LayoutsWindow));
        public static RoutedUICommand Cmd_ItemDelete = new RoutedUICommand(StringTable.StrDeleteLayout, "Cmd_ItemDelete", typeof(LayoutsWindow));

        /// <summary>
        /// Every path is derived from the current name on each read, so setting Name retargets all
        /// of them at once; for the name Layout 2 they are Layout 2.mpv4lout and the folder Layout
        /// 2 in the layouts folder, plus Layout 2\Layout 2.mpv3dlt inside that folder.
        /// </summary>
        public class LayoutDir : NotifyPropertyChangedBase
        {
            private string _name;
            public String Name
            {
                get { return _name; }
                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        NotifyPropertyChanged(nameof(Name));
                    }
                }
            }

            /// <summary>
            /// Temporary folder that an archive is extracted into or packed from; the handlers
            /// below delete it when they finish.
            /// </summary>
            public String DirPath
            {
                get { return Path.Combine(AppFolders.s_LayoutsAbsFolder, _name); }
            }

            public String FileName
            {
                get { return Path.Combine(AppFolders.s_LayoutsAbsFolder, _name + ".mpv4lout"); }
            }

            public String FileNameLayout
            {
                get
                {
                    return Path.Combine(DirPath, _name + ".mpv3dlt");
                }
            }

            public LayoutDir(String name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// SelectedItem is set from the list selection and read by LoadSelectedLayout.
        /// </summary>
        public class LayoutsWindowViewModel: NotifyPropertyChangedBase
        {
            private ObservableCollection<LayoutDir> _layoutDirs = new ObservableCollection<LayoutDir>();
            public IList<LayoutDir> LayoutDirs
            { get { return _layoutDirs; } }

            private LayoutDir _selectedItem = null;
            public LayoutDir SelectedItem
            {
                get { return _selectedItem; }
                set
                {
                    if (_selectedItem != value)
                    {
                        _selectedItem = value;
                        NotifyPropertyChanged(nameof(SelectedItem));
                    }
                }
            }
        }

        public string HelpKeyword
        {
            get { return "MotionPerfect"; }
        }

        public LayoutsWindowViewModel ViewModel { get; set; }

        private MainWindow _mainWindow;

        /// <summary>
        /// Fills the list with one entry per .mpv4lout file in the layouts folder, named without
        /// its extension; the extension test is an exact, case-sensitive match, and a missing
        /// folder leaves the list empty.
        /// </summary>
        public LayoutsWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            this.Loaded += (sender, args)=> { HideMinimizeButton(); };
            InitializeComponent();
            ViewModel = new MotionPerfect.LayoutsWindow.LayoutsWindowViewModel();
            this.DataContext = ViewModel;

            _mainWindow.RunTryCatchBlock(() =>
            {
                ViewModel.LayoutDirs.Clear();
                if (Directory.Exists(AppFolders.s_LayoutsAbsFolder))
                {
                    foreach (var dir in Directory.GetFiles(AppFolders.s_LayoutsAbsFolder)
                                                 .Where(file => Path.GetExtension(file) == ".mpv4lout")
                                                 .Select(file => Path.GetFileNameWithoutExtension(file)))
                    {
                        ViewModel.LayoutDirs.Add(new LayoutDir(dir));
                    }
                }
            }, true, Localizable.StrError, ex => ex.IsCancel());
        }

        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {     
            LoadSelectedLayout();
        }

        private void Cmd_ItemRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Renames by unpacking the archive, deleting it, moving the four inner files (.mpv3dlt,
        /// .mpv3ic, .user, .mpv3rc) to the new base name in a folder of the new name, and
        /// repacking; File.Move throws if any of the four is absent from the archive.
        /// </summary>
        private void Cmd_ItemRename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var layoutToRename = (e.OriginalSource as Button)?.DataContext as LayoutDir;
            if (layoutToRename == null)
                return;

            _mainWindow.RunTryCatchBlock(() =>
            {
                var newName = RenameDlg.ShowRenameDlg(this, layoutToRename.Name, Layout_CheckName);
                if (newName == layoutToRename.Name) return;

                // Rename the zip, inner layout and user file

                //--------------------------------------------------
                // Unpackage existing file 
                //--------------------------------------------------      
                FastZip fastZip = new FastZip();
                fastZip.ExtractZip(layoutToRename.FileName, layoutToRename.DirPath, FastZip.Overwrite.Always, null, null, null, true);
                File.Delete(layoutToRename.FileName);
                //--------------------------------------------------
                // Rename needed files
                //--------------------------------------------------  
                var oldDir = layoutToRename.DirPath;
                // The old paths are captured before Name changes because every path property is
                // computed from the current name.
                var oldFileLayout = layoutToRename.FileNameLayout;
                layoutToRename.Name = newName;
                if (!Directory.Exists(layoutToRename.DirPath))
                    Directory.CreateDirectory(layoutToRename.DirPath);

                File.Move(oldFileLayout, layoutToRename.FileNameLayout);
                File.Move(Path.ChangeExtension(oldFileLayout, ".mpv3ic"), Path.ChangeExtension(layoutToRename.FileNameLayout, ".mpv3ic"));
                File.Move(Path.ChangeExtension(oldFileLayout, ".user"), Path.ChangeExtension(layoutToRename.FileNameLayout, ".user"));
                File.Move(Path.ChangeExtension(oldFileLayout, ".mpv3rc"), Path.ChangeExtension(layoutToRename.FileNameLayout, ".mpv3rc"));
                Directory.Delete(oldDir, true);
                //--------------------------------------------------
                // Package layout file 
                //--------------------------------------------------
                fastZip.CreateZip(layoutToRename.FileName, layoutToRename.DirPath, false, null, (string)null);
                // CreateZip ran non-recursively on the new folder, so only its top-level files
                // were packed; the folder is not needed after that.
                Directory.Delete(layoutToRename.DirPath, true);

            }, true, Localizable.StrError, ex => ex.IsCancel());
        }

        private void Cmd_ItemSave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Overwrites the chosen layout's archive with a fresh snapshot of the current desktop
        /// under the same name.
        /// </summary>
        private void Cmd_ItemSave_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var layoutToSave = (e.OriginalSource as Button)?.DataContext as LayoutDir;
            if (layoutToSave == null) return;

            _mainWindow.RunTryCatchBlock(() =>
            {
                SaveCurrentLayout(layoutToSave.DirPath, layoutToSave.FileName, layoutToSave.FileNameLayout);
            }, true, Localizable.StrError, ex => ex.IsCancel());

            MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrOverwriteLayout,
                string.Format(StringTable.StrSuccessfullyOverwriteLayout, layoutToSave.Name));
        }

        private void Cmd_ItemDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Asks for confirmation first; answering No leaves both the archive and the list entry
        /// untouched.
        /// </summary>
        private void Cmd_ItemDelete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var layoutToDelete = (e.OriginalSource as Button)?.DataContext as LayoutDir;
            if (layoutToDelete == null) return;

            if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.StrDeleteLayout,
                                     string.Format(StringTable.StrWarningDeleteLayout, layoutToDelete.Name),
                                     TaskDialogButton.YesNo) == TaskDialogResult.No)
            {
                return;
            }

            _mainWindow.RunTryCatchBlock(() =>
            {
                File.Delete(layoutToDelete.FileName);
                ViewModel.LayoutDirs.Remove(layoutToDelete);

            }, true, Localizable.StrError, ex => ex.IsCancel());
        }

        private void OnMouseLeftButtonDown_Item(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a double click loads a layout; a single click just selects it.
            if (e.ClickCount < 2)
                return;

            LoadSelectedLayout();
        }

        /// <summary>
        /// Index 0 acts as a new-layout entry. Choosing it asks for a name, prefilled with the next
        /// free default, saves the current desktop under that name and appends it to the list,
        /// rather than selecting it.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;

            if (__listViewLout.SelectedIndex == 0)
            {
                _mainWindow.RunTryCatchBlock(() =>
                {
                    var defaultName = GetNextDefaultName();

                    var nameDialog = new NameDialog(StringTable.MsgEnterNameForNewLayout, NameDialog_NameChecker)
                    {
                        Title = StringTable.mhNewLayout,
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ItemName = defaultName,
                        CharacterCasing = CharacterCasing.Normal,
                    };
                    if (!nameDialog.ShowDialog().GetValueOrDefault())
                    {
                        return;
                    }

                    var layoutDir = new LayoutDir(nameDialog.ItemName);
                    SaveCurrentLayout(layoutDir.DirPath, layoutDir.FileName, layoutDir.FileNameLayout);
                    ViewModel.LayoutDirs.Add(layoutDir);
                }, true, Localizable.StrError, ex => ex.IsCancel());
                // Clearing the selection lets index 0 be chosen again; the SelectionChanged this
                // raises has no added items and exits at the first check.
                __listViewLout.SelectedIndex = -1;
            }
            else
            {
                ViewModel.SelectedItem = e.AddedItems[0] as LayoutDir;
            }
        }

        /// <summary>
        /// RenameDlg name check: rejects empty names and any name that equals an existing one after
        /// trimming, ignoring case, so " layout 1 " clashes with "Layout 1"; the tooltip is shown
        /// only when a dialog is passed.
        /// </summary>
        private bool Layout_CheckName(RenameDlg sender, string name)
        {
            if (!RenameDlg.CheckNameEmpty(sender, name)) return false;

            if (ViewModel.LayoutDirs.Any(pr => pr.Name.Trim().Equals(name.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                if (sender != null)
                {
                    sender.ShowNameProblemTooltip(StringTable.StrLayoutNameExist);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same rule for NameDialog but reports through the return value: an error
        /// text, or null when the name is acceptable.
        /// </summary>
        private string NameDialog_NameChecker(object sender, string name)
        {
            if (String.IsNullOrEmpty(name.Trim()))
            {
                return Localizable.ErrEmptyName;
            }

            if (ViewModel.LayoutDirs.Any(pr => pr.Name.Trim().Equals(name.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                return StringTable.StrLayoutNameExist;
            }

            return null;
        }

        /// <summary>
        /// Unpacks the selected archive into its temp folder, hands the inner layout file to the
        /// main window and then removes the folder; this window closes only when the main window
        /// returns true.
        /// </summary>
        private void LoadSelectedLayout()
        {
            if (ViewModel.SelectedItem == null) return;

            _mainWindow.RunTryCatchBlock(() =>
            {
                var fastZip = new FastZip();
                fastZip.ExtractZip(ViewModel.SelectedItem.FileName, ViewModel.SelectedItem.DirPath, FastZip.Overwrite.Always,
                                    null, null, null, true);

                var closeWindowsOfProjects = _mainWindow.LoadLayoutAndToolConfigurationQuestion(ViewModel.SelectedItem.FileNameLayout);

                Directory.Delete(ViewModel.SelectedItem.DirPath, true);

                if (closeWindowsOfProjects)
                    this.Close();
            }, true, Localizable.StrError, ex => ex.IsCancel());
        }

        /// <summary>
        /// Ensures the temp folder exists, deletes any old archive, lets the main window write the
        /// layout to fileNameLayout, zips the folder's top-level files into fileName and removes
        /// the folder; fileNameLayout must lie directly in dirPath for the zip to include it.
        /// </summary>
        private void SaveCurrentLayout(string dirPath, string fileName, string fileNameLayout)
        {
            //--------------------------------------------------
            // Create temp dir for zip package
            //--------------------------------------------------
            if (File.Exists(dirPath))
                Directory.Delete(dirPath);
            Directory.CreateDirectory(dirPath);

            //--------------------------------------------------
            // Delete existing file, if exists
            //--------------------------------------------------
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            //--------------------------------------------------
            // Save current layout
            //--------------------------------------------------
            this._mainWindow.DesktopSave(fileNameLayout);

            var fastZip = new FastZip();
            fastZip.CreateZip(fileName, dirPath, false, null, (string)null);

            Directory.Delete(dirPath, true);
        }

        /// <summary>
        /// Returns one more than the highest number among names of the form "Layout " followed by
        /// digits, so Layout 0, Layout 3 and Layout x give Layout 4; with no such names it returns
        /// Layout 0.
        /// </summary>
        private string GetNextDefaultName()
        {
            var layouts = from ld in ViewModel.LayoutDirs
                          let name = ld.Name
                          where name.StartsWith("Layout ") && name.Substring("Layout ".Length).All(Char.IsDigit)
                          select Int32.Parse(name.Substring("Layout ".Length));

            int maxLayer = layouts.Any() ? layouts.Max() + 1 : 0;
            return "Layout " + maxLayer;
        }
    }
}
