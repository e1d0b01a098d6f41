/*
 * Shows the controller's memory card as a folder tree in a WPF window and runs card operations
 * through the main window's controller: listing, creating and deleting folders and files, loading
 * card files into the project, saving project files or the whole project to the card, loading a
 * project from the card and formatting the card. Folder, File and MemoryCard form the view model,
 * and each folder's size is summed from its loaded files and subfolders and climbs to the root
 * through PropertyChanged events; the root may instead ask the controller for total and free
 * space. Most commands change the controller's working directory with mcChDir under a
 * Controller.mcLocker, and RememberCurrentDirectory records the original directory once so that
 * OnClosed can restore it. Folder contents come from parsing the text returned by mcDir, read
 * lazily when a node expands and eagerly at idle after construction. Failures set ControllerError
 * and are reported or logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;
using ProgramEntry = Jalvador.CommunicationsLibrary.ProgramProtocol.ProgramEntry;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UI;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for MemoryCardManagerWindow.xaml
    /// </summary>
    public partial class MemoryCardManagerWindow : Jalvador.Themes.TWindow, INotifyPropertyChanged, IHelp
    {
        #region Nested Types
        /// <summary>
        /// Folder
        /// </summary>
        public class Folder : INotifyPropertyChanged
        {
            #region Fields
            /// <summary>
            /// Backs IsCurrent; it is changed only through the property so that a change raises
            /// PropertyChanged, and ExpandFolderTreeTo is where it is set to true for the last
            /// folder of a path.
            /// </summary>
            bool _isCurrent;

            /// <summary>
            /// Both collections stay null until the first AddFolder or AddFile creates them, so
            /// every reader checks for null; IsEmpty and CalculateSize treat a null collection as
            /// holding no items.
            /// </summary>
            ObservableCollection<Folder> _folders;
            ObservableCollection<File> _files;

            /// <summary>
            /// Whether sizes are displayed. A new child copies its parent's value in the
            /// constructor, AddFile copies it onto each file, and later changes are pushed down the
            /// tree by PropagateShowSize.
            /// </summary>
            bool _showSize = false;
            #endregion // Fields

            #region Properties

            /// <summary>
            /// Name
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Is it in sync with the controller?
            /// </summary>
            public bool IsSynchronized { get; set; }

            /// <summary>
            /// Parent
            /// </summary>
            public Folder Parent { get; private set; }

            /// <summary>
            /// Is this a dedicated folder?
            /// </summary>
            public bool IsDedicatedFolder
            {
                get
                {
                    // True only for a direct child of the root (its parent has no parent) named
                    // MC_FILES in any letter case. DeleteFolder, NewFolder, SaveFile and
                    // SaveProject exclude it through CanExecuteIfFolderSelected, LoadFile excludes
                    // it directly, and DeleteFile allows it.
                    return Parent != null && Parent.Parent == null && "MC_FILES".Equals(Name, StringComparison.InvariantCultureIgnoreCase);
                }
            }

            /// <summary>
            /// Is this the current folder on the controller?
            /// </summary>
            public bool IsCurrent
            {
                get
                {
                    return _isCurrent;
                }
                set
                {
                    // Notifies only on a real change, so assigning the same value again sends
                    // nothing to the tree.
                    if (value != _isCurrent)
                    {
                        _isCurrent = value;
                        NotifyPropertyChanged("IsCurrent");
                    }
                }
            }

            /// <summary>
            /// Folders
            /// </summary>
            public ObservableCollection<Folder> Folders
            {
                get
                {
                    return _folders;
                }
                private set
                {
                    // The CollectionChanged handler moves from the old collection to the new one,
                    // so the folder never keeps listening to a collection it no longer owns; the
                    // size is recomputed because the new collection may hold different items.
                    if (value != _folders)
                    {
                        if (_folders != null)
                            _folders.CollectionChanged -= StorageChange_CollectionChanged;

                        _folders = value;
                        NotifyPropertyChanged("Folders");

                        if (_folders != null)
                            _folders.CollectionChanged += StorageChange_CollectionChanged;

                        RefreshSize();
                    }
                }
            }

            /// <summary>
            /// Files
            /// </summary>
            public ObservableCollection<File> Files
            {
                get
                {
                    return _files;
                }
                private set
                {
                    if (value != _files)
                    {
                        if (_files != null)
                            _files.CollectionChanged -= StorageChange_CollectionChanged;

                        _files = value;
                        NotifyPropertyChanged("Files");

                        if (_files != null)
                            _files.CollectionChanged += StorageChange_CollectionChanged;

                        RefreshSize();
                    }
                }
            }
            /// <summary>
            /// Runs for both the Folders and the Files collection. Only for subfolders does it
            /// attach a Size listener on Add and detach it on Remove; other actions, such as the
            /// Reset raised by Clear, attach or detach nothing. Any change, to files or folders,
            /// then recomputes this folder's Size.
            /// </summary>
            private void StorageChange_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // If it's folders collection - listen for size changes
                if (sender == _folders)
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        foreach (Folder f in e.NewItems)
                            f.PropertyChanged += Folder_PropertyChanged;
                    }
                    else if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        foreach (Folder f in e.OldItems)
                            f.PropertyChanged -= Folder_PropertyChanged;
                    }
                }
                // On any collection change - refresh size
                RefreshSize();
            }
            /// <summary>
            /// Reacts only to Size notifications from a subfolder, so a size change climbs one
            /// level per event: a file added in \\A\\B changes B's Size, which makes A recompute,
            /// which makes the root recompute.
            /// </summary>
            private void Folder_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Size")
                    RefreshSize();
            }
            /// <summary>
            /// The size starts at -1, meaning not yet computed; FormatSize turns any negative value
            /// into an empty string, and MemoryCard.LoadSpaceInfo asks the controller for the card
            /// size only while it is still -1. The space text is kept in step by RefreshSpaceInfo.
            /// </summary>
            long _size = -1;
            string _spaceInfo = string.Empty;

            #endregion // Properties

            #region Constructors
            /// <summary>
            /// Constructor
            /// </summary>
            public Folder(string name, Folder parent)
            {
                Name = name;
                Parent = parent;
                // A child takes the parent's ShowSize at construction, so folders created after
                // sizes were turned on display them too; the root, with a null parent, keeps the
                // default false.
                if (parent != null)
                    ShowSize = parent.ShowSize;
            }

            /// <summary>
            /// Default constructor
            /// </summary>
            public Folder()
            {
            }
            #endregion // Constructors

            /// <summary>
            /// Size
            /// </summary>
            public long Size
            {
                get
                {
                    return _size;
                }
                protected set
                {
                    // Notifies and refreshes SpaceInfo only when the value changes, which also
                    // ends the upward chain of recalculations once a folder's total stays the
                    // same.
                    if (_size != value)
                    {
                        _size = value;
                        NotifyPropertyChanged("Size");
                        RefreshSpaceInfo();
                    }
                }
            }

            /// <summary>
            /// ShowSize
            /// </summary>
            internal bool ShowSize
            {
                get
                {
                    return _showSize;
                }
                // A change pushes the new value to every loaded file and subfolder, each of which
                // passes it further down, and then rebuilds this folder's own SpaceInfo text.
                set
                {
                    if (_showSize != value)
                    {
                        _showSize = value;
                        NotifyPropertyChanged("ShowSize");

                        PropagateShowSize();
                        RefreshSpaceInfo();
                    }
                }
            }
            private void PropagateShowSize()
            {
                if (_files != null && _files.Count > 0)
                    foreach (File file in _files)
                        file.ShowSize = _showSize;

                if (_folders != null && _folders.Count > 0)
                    foreach (Folder folder in _folders)
                        folder.ShowSize = _showSize;
            }

            /// <summary>
            /// Space info
            /// </summary>
            protected virtual void RefreshSize()
            {
                // Virtual so that MemoryCard can replace the summing with a query of the card's
                // real size and free space.
                Size = CalculateSize();
            }
            /// <summary>
            /// Calculate folder size
            /// </summary>
            /// <returns></returns>
            protected long CalculateSize()
            {
                // Sums the Size of every loaded subfolder and file; null collections add nothing,
                // so a folder with nothing loaded yields 0. Files of 100 and 200 bytes plus a
                // subfolder totalling 1000 give 1300.
                long size = 0;
                if (_folders != null)
                    size = _folders.Sum(item => item.Size);
                if (_files != null)
                    size += _files.Sum(item => item.Size);

                return size;
            }

            /// <summary>
            /// Space info
            /// </summary>
            public string SpaceInfo
            {
                get
                {
                    return _spaceInfo;
                }
                set
                {
                    if (_spaceInfo != value)
                    {
                        _spaceInfo = value;
                        NotifyPropertyChanged("SpaceInfo");
                    }
                }
            }
            /// <summary>
            /// Refresh space info
            /// </summary>
            protected virtual void RefreshSpaceInfo()
            {
                // With ShowSize off the text is set empty rather than hidden, so bound views show
                // nothing; a negative Size also formats to an empty string.
                if (ShowSize)
                    SpaceInfo = FormatSize(Size);
                else
                    SpaceInfo = string.Empty;
            }
            /// <summary>
            /// Divides by 1024 while the value is above 1024 and counts the steps to pick the
            /// suffix. For 1536: 1536 is above 1024, giving 1.5 and index 1, formatted with N3 as
            /// 1.500 KB in a culture that uses a period. Exactly 1024 is not above 1024, so it
            /// stays in bytes. Byte values use N and larger units three decimals, both in the
            /// current culture. Negative sizes return an empty string.
            /// </summary>
            internal static string FormatSize(long size)
            {
                if (size < 0)
                    return string.Empty;

                double readable = size;
                int suffixI = 0;
                while (readable > 1024)
                {
                    readable /= 1024;
                    ++suffixI;
                }

                return string.Format("{0} {1}", readable.ToString(suffixI == 0 ? "N" : "N3"), MemoryCardManagerWindow.Folder.suffixes[suffixI]);
            }
            /// <summary>
            /// Suffixes indexed by the number of divisions by 1024, with the byte entry padded to
            /// two characters like the others. A long cannot go past the exabyte range, so the
            /// index never passes the last entry.
            /// </summary>
            static readonly string[] suffixes = new string[] { " B", "KB", "MB", "GB", "TB", "PB", "EB" };

            /// <summary>
            /// Is it empty?
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    // Looks only at what has been read into the model, so a folder whose content
                    // was never loaded from the controller reports itself as empty.
                    return (_folders == null || _folders.Count == 0) && (Files == null || Files.Count == 0);
                }
            }

            /// <summary>
            /// Get absolute controller path
            /// </summary>
            /// <returns></returns>
            public string GetAbsolutePath()
            {
                // The root returns the two-backslash separator alone. For any other folder the
                // loop prepends the name and then the separator for each ancestor below the root,
                // so root, A, B yields \\A\\B; ExpandFolderTreeTo splits on the same separator.
                if (Parent == null)
                    return @"\\";

                StringBuilder sb = new StringBuilder(256);
                for (Folder p = this; p != null && p.Parent != null; p = p.Parent)
                {
                    sb.Insert(0, p.Name);
                    sb.Insert(0, @"\\");
                }
                return sb.ToString();
            }

            #region INotifyPropertyChanged Implementation
            public event PropertyChangedEventHandler PropertyChanged;
            protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion // INotifyPropertyChanged Implementation

            /// <summary>
            /// Add folder
            /// </summary>
            /// <param name="name"></param>
            /// <returns></returns>
            public Folder AddFolder(string name)
            {
                // Creates the child with this folder as parent and adds it, creating Folders on
                // first use; the Add event then subscribes to the child's Size changes and
                // recomputes this folder's size.
                Folder f = new Folder(name, this);
                if (Folders == null)
                    Folders = new ObservableCollection<Folder>();
                Folders.Add(f);
                return f;
            }
            /// <summary>
            /// Called with folders taken from Folders, so the collection exists; the Remove event
            /// detaches the size listener and recomputes the size.
            /// </summary>
            public void RemoveFolder(Folder f)
            {
                Folders.Remove(f);
            }

            /// <summary>
            /// Add file
            /// </summary>
            /// <param name="file"></param>
            public void AddFile(File file)
            {
                if (Files == null)
                    Files = new ObservableCollection<File>();
                // The file takes the folder's ShowSize before it is added, so its FormattedSize is
                // already right when the Files change reaches the view; adding it also recomputes
                // the folder size.
                file.ShowSize = ShowSize;
                Files.Add(file);
            }
        } // End Folder

        /// <summary>
        /// File
        /// </summary>
        public class File : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Size is an int, matching the int.Parse in ReadFolder and the int size in
            /// ProgramEntryEx; FormatSize receives it widened to long.
            /// </summary>
            private int _size;
            private bool _showSize;

            /// <summary>
            /// Name
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Size
            /// </summary>
            public int Size
            {
                get
                {
                    return _size;

                }
                set
                {
                    if (_size != value)
                    {
                        _size = value;
                        NotifyPropertyChanged("Size");
                        // FormattedSize is computed, so each input to it, Size here and ShowSize
                        // below, raises its name as well. The owning folder does not listen to
                        // file properties, so its total changes only when files are added or
                        // removed.
                        NotifyPropertyChanged("FormattedSize");
                    }
                }
            }

            public bool ShowSize
            {
                get
                {
                    return _showSize;
                }
                set
                {
                    if (_showSize != value)
                    {
                        _showSize = value;
                        NotifyPropertyChanged("ShowSize");
                        NotifyPropertyChanged("FormattedSize");
                    }
                }
            }

            public string FormattedSize
            {
                get
                {
                    // Empty while sizes are hidden; otherwise the same formatting as folders.
                    if (!_showSize)
                        return string.Empty;

                    return MemoryCardManagerWindow.Folder.FormatSize(Size);
                }
            }

            /// <summary>
            /// Date
            /// </summary>
            public DateTime Time { get; set; }
        } // End File

        /// <summary>
        /// File with additional load information attached
        /// </summary>
        private class ProgramEntryEx : ProgramEntry
        {
            /// <summary>
            /// Controller-reported size
            /// </summary>
            public int Size { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="fileName"></param>
            /// <param name="programName"></param>
            /// <param name="programType"></param>
            /// <param name="size"></param>
            public ProgramEntryEx(string fileName, string programName, ProgramType_t programType , int size) : 
                base(fileName, programName, programType )
            {
                // Keeps the size from the card listing alongside the base entry's file name,
                // program name and type; Cmd_LoadFile_Execute builds these entries and hands the
                // list to TransferFromController.
                Size = size;
            }
        } // End ProgramEntryEx

        /// <summary>
        /// MemoryCard
        /// </summary>
        public class MemoryCard : Folder
        {
            #region Fields
            /// <summary>
            /// Fixed at construction from the controller's SD_CARD_SizeAndSpace feature, this flag
            /// decides whether Size is the card capacity reported by the controller or the sum of
            /// loaded files. Free space stays -1 until the controller reports it.
            /// </summary>
            bool _canReadCardSize;
            IController _controller;
            long _freeSpace = -1;
            #endregion // Fields

            #region Constructors
            /// <summary>
            /// Constructor
            /// </summary>
            public MemoryCard(string name, IController controller) : base(name, null)
            {
                _controller = controller;
                // The controller is kept for the later DISK_SIZE and DISK_FREE queries sent
                // through its command queue.
                _canReadCardSize = _controller.SupportsFeature("SD_CARD_SizeAndSpace");
            }
            #endregion // Constructors

            /// <summary>
            /// Free space
            /// </summary>
            public long FreeSpace
            {
                get
                {
                    return _freeSpace;
                }
                set
                {
                    if (_freeSpace != value)
                    {
                        _freeSpace = value;
                        NotifyPropertyChanged("FreeSpace");
                        // Free space feeds the SpaceInfo text, so the text is rebuilt on every
                        // change.
                        RefreshSpaceInfo();
                    }
                }
            }

            /// <summary>
            /// Space info
            /// </summary>
            protected override void RefreshSpaceInfo()
            {
                // Three cases: without the feature, the summed size gives a used-space text; with
                // it, both card size and free space must be known, that is non-negative, to show
                // free of total; otherwise the text is empty, for instance while the queries have
                // not answered. ShowSize plays no part here, unlike in the base class.
                if (!_canReadCardSize && Size >= 0)
                    SpaceInfo = string.Format(StringTable.StrUsed_, Folder.FormatSize(Size));
                else if (_canReadCardSize && Size >= 0 && FreeSpace >= 0)
                    SpaceInfo = string.Format(StringTable.StrSpace_FreeOf_, Folder.FormatSize(FreeSpace), Folder.FormatSize(Size));
                else
                    SpaceInfo = string.Empty;
            }
            /// <summary>
            /// Raise Size
            /// </summary>
            protected override void RefreshSize()
            {
                // With the feature, collection changes do not sum the content; each one starts a
                // new controller query instead, so the displayed figures come from the card.
                if (_canReadCardSize)
                {
                    LoadSpaceInfo();
                }
                else
                    base.RefreshSize();
            }
            /// <summary>
            /// Load space info
            /// </summary>
            internal void LoadSpaceInfo()
            {
                // Runs the queries through CancelableOperation.ExecuteInThread with a fresh
                // communications context. The card size is asked for only while Size is -1, so it
                // is read once; free space is read on every call. A failed query keeps the old
                // value, and exceptions are logged rather than thrown, so a card that cannot
                // answer shows an empty space text.
                if (_canReadCardSize)
                    CancelableOperation.ExecuteInThread((oc) =>
                    {
                        try
                        {
                            CommandQueue cmd = _controller.CommandQueue;
                            long size;
                            // Setting Size here goes through the protected setter, which refreshes
                            // SpaceInfo but does not call RefreshSize, so no further query starts.
                            if (Size == -1 && FILE.ExecuteDISK_SIZE(cmd, out size, oc))
                                Size = size;
                            long freeSpace;
                            if (FILE.ExecuteDISK_FREE(cmd, out freeSpace, oc))
                                FreeSpace = freeSpace;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }, new SimpleCommunicationsContext(), 500);
            }
        } // End MemoryCard
        #endregion Nested Types

        #region MemoryCard Commands
        //
        // Memory card commands
        //
        /// <summary>
        /// Command.DeleteFolder
        /// </summary>
        public static RoutedCommand Cmd_DeleteFolder = new RoutedCommand();
        /// <summary>
        /// Command.DeleteFile
        /// </summary>
        public static RoutedCommand Cmd_DeleteFile = new RoutedCommand();
        /// <summary>
        /// Command.NewFolder
        /// </summary>
        public static RoutedCommand Cmd_NewFolder = new RoutedCommand();
        /// <summary>
        /// Command.LoadFile
        /// </summary>
        public static RoutedCommand Cmd_LoadFile = new RoutedCommand();
        /// <summary>
        /// Command.SaveFile
        /// </summary>
        public static RoutedCommand Cmd_SaveFile = new RoutedCommand();
        /// <summary>
        /// Command.LoadProject
        /// </summary>
        public static RoutedCommand Cmd_LoadProject = new RoutedCommand();
        /// <summary>
        /// Command.SaveProject
        /// </summary>
        public static RoutedCommand Cmd_SaveProject = new RoutedCommand();
        /// <summary>
        /// Command.FormatCard
        /// </summary>
        public static RoutedCommand Cmd_FormatCard = new RoutedCommand();
        #endregion MemoryCard Commands

        #region Fields
        /// <summary>
        /// The owning main window supplies the controller, the project and the project manager used
        /// by every command.
        /// </summary>
        private readonly MainWindow _mainWindow;

        /// <summary>
        /// The root is the tree's only top-level node and the starting point of ExpandFolderTreeTo
        /// and ReadAllFoldersAndFiles. The current-folder field holds the controller's working
        /// directory from before this window's first change, or null until then.
        /// </summary>
        MemoryCard _rootFolder = null;
        string _currentFolder = null;

        /// <summary>
        /// File list item regular expression.
        /// </summary>
        private static Regex s_regexItem = new Regex(@"(\d+\/\w+\/\d+\s+\d+:\d+)\s+(<DIR>|\d+)\s+(\S+)\s+([^\r\n]+)",
            RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Culture for parsing listing time stamps, whose month part is an English abbreviation
        /// read by the MMM pattern.
        /// </summary>
        CultureInfo _enUS = new CultureInfo("en-US");

        /// <summary>
        /// Error flag - used for sanity checks
        /// </summary>
        bool _controllerError;
        #endregion // Fields

        #region Properties

        /// <summary>
        /// Returned through IHelp to pick the help topic for this window.
        /// </summary>
        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect/Memory_Card_Manager";
            }
        }

        /// <summary>
        /// Did the user request anything that requires an update of memory card manager status ( i.e. the project or so? )
        /// </summary>
        public bool UpdateNeeded { get; private set; }

        #endregion // Properties

        #region Command Event Handlers

        /// <summary>
        /// Can't be removed or moved alone (either selected item is a file - or it's not empty..)
        /// Can't be root.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteIfFolderSelected( CanExecuteRoutedEventArgs e , bool includeDedicated )
        {
            // Enabled when a Folder is selected in the tree, with includeDedicated deciding
            // whether the MC_FILES folder counts; before the tree exists the command stays
            // disabled.
            if (__viewFolders != null)
            {
                Folder f = __viewFolders.SelectedValue as Folder;
                e.CanExecute = f != null && ( includeDedicated || !f.IsDedicatedFolder );
            }
            else
                e.CanExecute = false;
        }

        private void Cmd_DeleteFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The root can be selected here; DeleteFolderInternal then empties it but does not
            // remove it.
            CanExecuteIfFolderSelected(e, false);
        }
        private void Cmd_DeleteFolder_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Folder folder = __viewFolders.SelectedValue as Folder;
            if (folder != null)
            {
                // Confirmation is asked only when the model shows content; the dialog defaults to
                // Cancel, and anything but OK stops the deletion.
                if (!folder.IsEmpty && 
                    MPMessageBox.Show(MPMessageBox.Outlook.Default, this, StringTable.TitleDirectoryIsNotEmpty, string.Format(StringTable.StrTheDirectory_0_IsNotEmptyAllOfItsContentWillBeLost, folder.Name), 
                        Pelrorix.Windows.Controls.TaskDialogButton.OK | Pelrorix.Windows.Controls.TaskDialogButton.Cancel, Pelrorix.Windows.Controls.TaskDialogResult.Cancel, true) 
                    != Pelrorix.Windows.Controls.TaskDialogResult.OK)
                    return;

                DeleteFolder(folder);
            }

            // Cancel the routing...
            e.Handled = true;
        }

        private void Cmd_DeleteFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteIfFolderSelected(e, true);
            // Also requires at least one File in the list selection; unlike folder commands, the
            // dedicated folder is allowed.
            e.CanExecute &= __viewFiles != null && __viewFiles.SelectedItems.OfType<File>().Count() > 0;
        }
        private void Cmd_DeleteFile_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Only deletions in the dedicated folder mark the project for an update afterwards.
            Controller c = _mainWindow.Controller;

            Folder folder = __viewFolders.SelectedValue as Folder;
            if (folder != null)
            {
                if (MPMessageBox.Show(MPMessageBox.Outlook.Default, this, StringTable.TitleDeleteFiles, StringTable.StrDoYouWantToDeleteSelectedFiles, Pelrorix.Windows.Controls.TaskDialogButton.Yes
                    | Pelrorix.Windows.Controls.TaskDialogButton.No, Pelrorix.Windows.Controls.TaskDialogResult.No, true) == Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                {
                    // The selection is copied first because removing each file from folder.Files
                    // changes the list the selection belongs to.
                    List<File> toDelete = new List<File>(__viewFiles.SelectedItems.OfType<File>());

                    using (new Controller.mcLocker(c))
                    {
                        foreach (File f in toDelete)
                        {
                            try
                            {
                                // The directory is recorded and set again for every file, so each
                                // deletion runs in the selected folder. A failure on one file is
                                // logged, sets ControllerError and moves on to the next, and that
                                // file stays in the list.
                                RememberCurrentDirectory(c);
                                c.mcChDir(folder.GetAbsolutePath());

                                c.mcRmFile(f.Name);
                                folder.Files.Remove(f);
                            }
                            catch ( Exception ex )
                            {
                                ControllerError = true;
                                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                            }
                        }
                    }

                    // Mark project as changed
                    UpdateNeeded |= folder.IsDedicatedFolder;
                }
            }

            // Cancel the routing...
            e.Handled = true;
        }


        /// <summary>
        /// Captures the controller's working directory once, before the first mcChDir made by this
        /// window; later calls keep the first value, which OnClosed restores.
        /// </summary>
        private void RememberCurrentDirectory(Controller c)
        {
            if ( _currentFolder == null )
                _currentFolder = c.mcPwDir();
        }

        private void Cmd_NewFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteIfFolderSelected(e, false);
        }
        private void Cmd_NewFolder_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Folder folder = __viewFolders.SelectedValue as Folder;
            if (folder != null)
            {
                //
                // Prompt for new folder name
                //
                NameDialog d = new NameDialog(StringTable.StrEnterANameForTheNewDirectory, (obj, name) =>
                {
                    // Validation callback for the name dialog: it returns an error text to show,
                    // or null to accept. The name is trimmed, must be non-empty and may not match,
                    // case-insensitively through SameNames, any loaded subfolder or file of the
                    // parent.
                    name = (name == null ? string.Empty : name.Trim());
                    if (name.Length == 0)
                        return Localizable.ErrEmptyName;  // Empty name not allowed
                    if (folder.Folders != null && folder.Folders.Any(f => SameNames(f.Name, name)))
                        return StringTable.StrAFolderWithSuchNameAlreadyExists;  // Folder with a given name already exists
                    if (folder.Files != null && folder.Files.Any(f => SameNames(f.Name, name)))
                        return StringTable.StrAFileWithSuchNameAlreadyExists;  // File with a given name already exists
                    return null;
                });
                d.Title = StringTable.TitleCreateDirectory;
                d.Icon = this.Icon;
                d.Owner = this;
                d.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (d.ShowDialog().GetValueOrDefault())
                {
                    // The accepted name is trimmed and upper-cased before it goes to the
                    // controller, so typing new creates NEW.
                    string newFolder = d.ItemName.Trim().ToUpper();

                    // Create folder
                    Folder f = CreateSubFolder(folder, newFolder);

                    // Expand the new folder
                    if (f != null)
                    {
                        // Expansion is queued at background priority so the tree can create
                        // containers for the new node first; ExpandFolderTreeTo gives up quietly
                        // if a container is missing.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            ExpandFolderTreeTo(f.GetAbsolutePath());
                        }), DispatcherPriority.Background);
                    }
                }
            }

            // Cancel the routing...
            e.Handled = true;
        }

        private void Cmd_LoadFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Folder c = __viewFolders.SelectedValue as Folder;
            // Needs a non-dedicated folder, a selected file and a connection state at or past
            // Connected.
            e.CanExecute = c != null && !c.IsDedicatedFolder && __viewFiles.SelectedValue != null && _mainWindow.Controller.ConnectionState >= ConnectionState.Connected;
        }

        private void Cmd_LoadFile_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller c = _mainWindow.Controller;

            //
            // Check whether any items that we're going to load already exist in the project
            // and if they do - prompt for overwrite confirmation.
            //
            //  Note: don't need anything special for encrypted, because they execute 
            // the same way.
            // 
            bool errors = false;

            // First pass: for each selected file, the base name without extension is looked up
            // through the controller; matches are listed for an overwrite prompt and kept in
            // existingItems for the compile-error reset after the transfer.
            StringBuilder sb = new StringBuilder(256);
            List<IProjectItem> existingItems = new List<IProjectItem>();
            foreach (File i in __viewFiles.SelectedItems)
            {
                string name = Path.GetFileNameWithoutExtension(i.Name);

                IProjectItem item = c.FindItemByName<IProjectItem>(name);
                if (item != null)
                {
                    existingItems.Add(item);

                    sb.Append(item.ItemName);
                    sb.Append('\n');
                }
            }
            // Length - 1 drops the trailing newline. Only an explicit Cancel aborts; when nothing
            // matched, no dialog is shown.
            if (sb.Length > 0)
            {
                ContentStringList content = new ContentStringList(
                    StringTable.StrTheFollowingFilesAlreadyExistOnTheController,
                    sb.ToString(0, sb.Length - 1),
                    StringTable.StrPleaseConfirmYouWantToOverwriteTheseItems);

                if (MPMessageBox.Show(
                    MPMessageBox.Outlook.Default,
                    this,
                    StringTable.TitleOverwriteExistingFiles,
                    content,
                    null, null,
                    Pelrorix.Windows.Controls.TaskDialogIcon.None,
                    Pelrorix.Windows.Controls.TaskDialogButton.OK | Pelrorix.Windows.Controls.TaskDialogButton.Cancel,
                    Pelrorix.Windows.Controls.TaskDialogResult.Cancel, 
                    true) == Pelrorix.Windows.Controls.TaskDialogResult.Cancel)
                    return;
            }

            Folder folder = __viewFolders.SelectedValue as Folder;
            if (folder == null)
                return;

            List<ProgramEntryEx> toTransfer = new List<ProgramEntryEx>();

            // The whole load runs inside a transfer scope over SD card storage. The lock covers
            // the directory change and the per-file loads, while TransferFromController runs after
            // the lock is released but still inside the transfer scope.
            using (c.BeginTransfer(null, true, StorageMask.sdcardStorage ))
            { 
                using (new Controller.mcLocker(c))
                {
                    // Set current directory
                    try
                    {
                        // If the directory cannot be set, nothing is loaded: the error is logged
                        // and the method returns before the transfer list is built, leaving
                        // UpdateNeeded unchanged.
                        RememberCurrentDirectory(c);
                        c.mcChDir(folder.GetAbsolutePath());
                    }
                    catch (Exception ex)
                    {
                        ControllerError = true;
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        return;
                    }

                    //
                    // Iterate and check file extensions
                    //
                    sb.Length = 0;
                    // Unsupported extensions only produce a warning; the loop below still tries
                    // every selected file.
                    foreach (File file in __viewFiles.SelectedItems)
                    {
                        if (!Path.GetExtension(file.Name).IsSupportedFileExtension())
                        {
                            // Unsupported - warn and add to warning list
                            sb.Append(file.Name);
                            sb.Append('\n');
                        }
                    }
                    if (sb.Length > 0)
                    {
                        ContentStringList content = new ContentStringList(StringTable.StrTheFollowingFilesAreNotSupportedByTheController,
                            sb.ToString(0, sb.Length - 1),
                            StringTable.StrThoseFilesMayNotBeLoaded);

                        MPMessageBox.Show(MPMessageBox.Outlook.Default, this, StringTable.TitleUnsupportedFiles, 
                            content, null, null, Pelrorix.Windows.Controls.TaskDialogIcon.None, Pelrorix.Windows.Controls.TaskDialogButton.OK,
                            Pelrorix.Windows.Controls.TaskDialogResult.OK, true);
                    }

                    //
                    // Load files (read to transfer list)
                    //
                    foreach (File f in __viewFiles.SelectedItems)
                    {
                        try
                        {
                            // The program type comes from the descriptor registered for the
                            // extension when there is one, otherwise from the extension mapping
                            // itself. Only valid, supported types get a transfer entry; other
                            // files are still loaded onto the controller below but never
                            // transferred back.
                            string fileExt = Path.GetExtension(f.Name);

                            // Get item descriptor first
                            IProjectItemDescriptor description = RegistryProjectItemDescriptors.GetDescriptorByExtension(fileExt) as IProjectItemDescriptor;

                            // Which program type is this?
                            ProgramType_t programType = description != null ? description.Type : fileExt.GetProgramTypeFromExtension();

                            // What's the program name?
                            string programName = Path.GetFileNameWithoutExtension(f.Name);

                            // Determine whether the project contains an item with a given name
                            // and with a different type - remove the one in the project
                            ProgramEntryEx ex = null;
                            if (programType != ProgramType_t.invalid && programType.IsSupportedType())
                            {
                                ex = new ProgramEntryEx(
                                    _mainWindow.Project.GetProgramFullPath(
                                        description != null ?
                                        description.GetFileName(programName) :
                                        f.Name),
                                    programName,
                                    programType,
                                    f.Size);

                                // With a project open, an item of the same name is dealt with
                                // first: a non-Program item has its editors closed and is
                                // disposed, and an item of a different type loses its remote
                                // state, is removed from the project and is dropped from
                                // existingItems.
                                if (_mainWindow.Project.IsProject)
                                {
                                    IProjectItem existing = _mainWindow.Project.FindItemByName<IProjectItem>(ex.programName);
                                    if (existing != null)
                                    {
                                        if (!(existing is Program))
                                        {
                                            existing.CloseOpenedContentEditors(null);
                                            ((IDisposable)existing).Dispose();
                                        }
                                        if (existing.Descriptor.Type != programType)
                                        {
                                            existing.RemoteState = null; // Forget remote state
                                            // It will become unknown type after transfer, so remove it right here...
                                            _mainWindow.Project.RemoveItem(existing, true);
                                            existingItems.Remove(existing);
                                        }
                                    }
                                }
                            }


                            // 
                            // Encrypted type
                            // Note: by obtaining the project key now - we will also be able
                            // to set the correct encryption CRC after the item has been loaded...
                            //
                            if (programType.IsEncrypted())
                            {
                                IProjectItem item = description.CreateProjectItem(_mainWindow.Project, ex.programName, ProgramStorage_t.internalStorage);

                                ProjectKeyRegistry keyRegistry = _mainWindow.PromptForProjectKey(new IProjectItem[] { item }, new string[] { string.Empty }, DataFieldMode.NewKeyAgainstOldKey);
                                // Cancelling the key prompt throws CancelableOperationException,
                                // which the catch below reports as an error, so this file is
                                // neither loaded nor transferred.
                                if (keyRegistry == null)
                                    throw new CancelableOperationException();
                                keyRegistry.ApplyProjectKey(string.Empty);
                            }

                            //
                            // Load the file
                            //
                            c.mcLoadFile(f.Name);
                            // Only files that got a transfer entry are pulled back into the
                            // project later; the rest stay on the controller only.
                            if (ex != null)
                                toTransfer.Add(ex);

                            //
                            // Here we'll try to determine whether the loaded item was
                            // one of the well-known items.
                            //
                            description = description ?? RegistryProjectItemDescriptors.GetDescriptorByProgramType(programType, programName);
                            // When the descriptor is a known project item type whose item name
                            // differs from the file's base name, the program is renamed on the
                            // controller and its transfer entry is replaced by one under the new
                            // name and file path. A failed rename is only logged as a warning, and
                            // the old entry stays.
                            if (description != null && description.IsProjectItemType())
                            {
                                string newName = description.GetItemName(programName);
                                if (newName != programName)
                                {
                                    // Controller assigned different name
                                    // Reflect that...
                                    CancelableOperation.ExecuteInThread((oc) =>
                                        {
                                            if (!RENAME.Execute(c.CommandQueue, programName, newName, oc))
                                            {
                                                Logger.LogMessage(LogMessageType.Warning, oc.Error.ErrorString);
                                            }
                                            else
                                            {
                                                // The lambda assigns the captured ex, so the entry
                                                // built above is swapped in the list for one
                                                // carrying the new name.
                                                toTransfer.Remove(ex);

                                                ex = new ProgramEntryEx(
                                                     _mainWindow.Project.GetProgramFullPath(description.GetFileName(newName)),
                                                     newName,
                                                     programType,
                                                     f.Size);
                                                toTransfer.Add(ex);
                                            }
                                        }, new SimpleCommunicationsContext(), 0);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure on one file, a cancelled key prompt included, sets both
                            // the window error flag and the summary warning, then the loop goes on
                            // with the next file.
                            ControllerError = true;
                            errors = true;
                            MPErrorReport.ReportError(this, Localizable.StrError, ex);
                        }
                    }
                }

                //
                // If anything was loaded - pull the files from the controller now
                //
                if (toTransfer.Count > 0)
                {
                    try
                    {
                        // A false result only adds to the summary warning; the program list cache
                        // and project items are still updated.
                        if (!c.TransferFromController(toTransfer))
                            errors = true;

                        //
                        // Make sure to refresh FTP cache...
                        //
                        c.UpdateControllerProgramList();

                        //
                        // Make sure project has been updated as well...
                        //
                        List<IProjectItem> projectItems = new List<IProjectItem>();
                        if (_mainWindow.Project.IsProject)
                        {
                            foreach (var entry in toTransfer)
                            {
                                // Entries without a matching descriptor fall back to the unknown
                                // descriptor for the invalid type, and only project item types
                                // give a project item. A missing item is created without storage
                                // or group registry; its content is then read and its metadata
                                // taken from the controller, and projectItems collects these items
                                // for the encryption step.
                                IProjectItemDescriptor description = RegistryProjectItemDescriptors.GetDescriptorByProgramType(entry.programType, entry.programName, entry.programStorage);
                                if( description == null )
                                    description = UnknownProjectItemDescriptor.Instance(ProgramType_t.invalid); /* Make sure that we'll get proper name change */

                                if (description.IsProjectItemType())
                                {
                                    // Try to see whether the project already contains an item of a given name...
                                    IProjectItem item = _mainWindow.Project.FindItemByName<IProjectItem>(entry.programName);

                                    // If it doesn't - create it...
                                    if (item == null)
                                        item = _mainWindow.Project.CreateAndAddItem(
                                            entry.programName,
                                            entry.programType,
                                            null, // don't specify storage
                                            null, // no need for select group registry at this point
                                            false,
                                            true);

                                    // Finally - update the metadata...
                                    if (item != null)
                                    {
                                        // Read the code
                                        item.LoadContent();
                                        
                                        // Synchorinize the item
                                        item.SynchronizeMetadata(c, ProjectItemSyncAction.GetMetadataFromController);
                                        
                                        // Add it to the sync list
                                        projectItems.Add(item);
                                    }
                                }
                            }
                        }

                        // Remove remote status from older item descriptions
                        foreach (Program p in existingItems.OfType<Program>())
                        {
                            // Items that existed before lose their compile error and raise a
                            // code-file change, so views showing them refresh to the newly loaded
                            // code.
                            ProgramRemoteState state = p.RemoteState as ProgramRemoteState;
                            if (state != null)
                                state.CompileError = null;
                            p.RaiseCodeFileChanged(this);
                        }

                        //
                        // Update encryption keys for loaded items (if needed)
                        //
                        List<ProgramUploadCheck.CompareEntry> failedEncryptedItems = new List<ProgramUploadCheck.CompareEntry>();

                        // For every encrypted entry with a project item, the program CRC is read
                        // from the controller. A failed read or a CRC of 0 puts the item on a list
                        // resolved afterwards by ProgramUploadCheck; a good CRC is stored as the
                        // item's EncryptionCRC.
                        CancelableOperation.ExecuteInThread((oc) =>
                        {
                            foreach (ProgramEntryEx p in toTransfer)
                                if (p.programType.IsEncrypted())
                                {
                                    IProjectItem item = projectItems.FirstOrDefault(i => i.ItemName == p.programName);
                                    if (item != null)
                                    {
                                        var fi = new FileInfo(item.FileNameAndPath);
                                        ushort crc;
                                        if (!c.GetProgramCRC(p.programName, out crc, oc) || crc == 0)
                                        {
                                            failedEncryptedItems.Add(new ProgramUploadCheck.CompareEntry(item));
                                        }
                                        else
                                            item.EncryptionCRC = crc;
                                    }
                                }
                        }, new SimpleCommunicationsContext(), 500);

                        if (failedEncryptedItems.Count > 0)
                            ProgramUploadCheck.ResolveDiscardFromControllerInternal(c, this, failedEncryptedItems, new FileCleanupList(true ) );

                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        errors = true;
                    }
                }	// End if()
            }	// End using()

            if (errors)
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.TitleCompletedWithErrors, StringTable.StrSomeOfRequestedOperationsHaveFailed, true);

            // Reached after any attempt that got past the prompts, with or without errors; the
            // early returns for a cancelled prompt, a missing folder or a failed directory change
            // leave UpdateNeeded as it was.
            UpdateNeeded = true;

            // Cancel the routing...
            e.Handled = true;
        }


        private void Cmd_SaveFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteIfFolderSelected(e, false);
            // Saving needs a non-dedicated folder and a connection state at or past Connected.
            e.CanExecute &= _mainWindow.Controller.ConnectionState >= ConnectionState.Connected;
        }
        private void Cmd_SaveFile_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller c = _mainWindow.Controller;

            Folder folder = __viewFolders.SelectedValue as Folder;
            if (folder != null)
            {
                // Set current directory
                using (new Controller.mcLocker(c))
                {
                    try
                    {
                        // The directory is set before the user picks files, so the saves below
                        // write into the selected folder; if it cannot be set, the selection
                        // dialog never opens.
                        RememberCurrentDirectory(c);
                        c.mcChDir(folder.GetAbsolutePath());
                    }
                    catch (Exception ex)
                    {
                        ControllerError = true;
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        return;
                    }
                }

                //
                // Have the user select project files
                //
                MemoryCardSaveProjectFilesWindow saveWindow = new MemoryCardSaveProjectFilesWindow(_mainWindow.Project);
                saveWindow.Owner = this;
                saveWindow.Icon = this.Icon;
                saveWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (saveWindow.ShowDialog().GetValueOrDefault())
                {
                    // Check for overwrite
                    bool checkOverwrite = false;
                    // The collision check compares each chosen item's FileName with the loaded
                    // files, case-insensitively, and one match is enough to ask once for all.
                    // Saves are sent by ItemName, and afterwards only the folder's files are
                    // reread, leaving its subfolders as they were.
                    if (folder.Files != null && folder.Files.Count > 0)
                        //
                        // Iterate and check collisions
                        //
                        foreach (IProjectItem i in saveWindow.__viewFiles.SelectedItems)
                        {
                            // Have the files collide?
                            string fileName = i.FileName;
                            if (folder.Files.Any(f => SameNames(f.Name, fileName)))
                            {
                                // We do have potential writes...
                                checkOverwrite = true;
                                break;
                            }
                        }

                    // With no collision the prompt is skipped and the else branch runs directly; a
                    // failing save is reported and the remaining items are still sent.
                    if (checkOverwrite
                        && MPMessageBox.Show(MPMessageBox.Outlook.Default, this, StringTable.TitleOverwriteFiles, StringTable.StrSomeOfTheFilesAlreadyExistAndWillGetOverwritten, 
                            Pelrorix.Windows.Controls.TaskDialogButton.OK | Pelrorix.Windows.Controls.TaskDialogButton.Cancel, 
                            Pelrorix.Windows.Controls.TaskDialogResult.Cancel, true) != Pelrorix.Windows.Controls.TaskDialogResult.OK)
                    {
                        // Cancel
                        return;
                    }
                    else
                    {
                        // Send files
                        using (new Controller.mcLocker(c))
                        {
                            foreach (IProjectItem i in saveWindow.__viewFiles.SelectedItems)
                            {
                                try
                                {
                                    c.mcSaveFile(i.ItemName);
                                }
                                catch (Exception ex)
                                {
                                    ControllerError = true;
                                    MPErrorReport.ReportError(this, Localizable.StrError, ex);
                                }
                            }
                        }

                        // Refresh the folder
                        ReadFolder(folder, FolderUpdate.Files);
                    }

                }	// End if()
            }

            // Cancel the routing...
            e.Handled = true;
        }

        private void Cmd_LoadProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only for exactly one selected file while connected, in a folder other than
            // the root, and only when the project manager supports the file's extension. Routing
            // stops in every case, so no outer handler decides instead.
            if (__viewFiles != null && __viewFiles.SelectedItems.Count == 1 && _mainWindow.Controller.IsConnected )
            {
                Folder c = __viewFolders.SelectedItem as Folder;
                File f = __viewFiles.SelectedValue as File;

                // Cannot load project from the root folder
                if (f != null && c.Parent != null)
                {
                    string fileExt = Path.GetExtension(f.Name);
                    e.CanExecute = _mainWindow.ProjectManager.IsSupportedFormat(fileExt);
                    e.ContinueRouting = false;
                    return;
                }
            }

            e.ContinueRouting = false;
            e.CanExecute = false;
        }
        private void Cmd_LoadProject_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller c = _mainWindow.Controller;

            File f = __viewFiles.SelectedValue as File;
            if (f != null)
            {
                try
                {
                    //
                    // Determine the project name
                    //
                    string projectName = Path.GetFileNameWithoutExtension(f.Name);

                    // Names need to be the same - controller will only change the extension...
                    Folder currentFolder = __viewFolders.SelectedItem as Folder;
                    // The project file's base name must equal the containing folder's name,
                    // compared case-insensitively; otherwise a warning is shown and nothing
                    // changes.
                    if (!SameNames(currentFolder.Name, projectName))
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.TitleNameMismatch, StringTable.StrProjectFileNameNeedsToMatchContainingFolderName, true);
                        return;
                    }

                    //
                    // Check if there are any encrypted items and if so
                    // ask user for encryption key
                    //
                    List<IProjectItem> items = new List<IProjectItem>();
                    // Every encrypted file in the folder gets a temporary project item so one key
                    // prompt covers them all; cancelling it ends the load before the controller is
                    // touched.
                    foreach (File i in currentFolder.Files)
                    {
                        // Is the file encrypted?
                        string fileExt = Path.GetExtension(i.Name);
                        IProjectItemDescriptor description = RegistryProjectItemDescriptors.GetDescriptorByExtension(fileExt) as IProjectItemDescriptor;
                        ProgramType_t programType = description != null ? description.Type : fileExt.GetProgramTypeFromExtension();
                        
                        if (programType.IsEncrypted())
                        {
                            string iName = Path.GetFileNameWithoutExtension(i.Name);
                            IProjectItem item = description.CreateProjectItem(_mainWindow.Project, iName, ProgramStorage_t.internalStorage);
                            if (item != null)
                                items.Add(item);
                        }
                    }
                    if( items.Count > 0)
                    {
                        ProjectKeyRegistry keyRegistry = _mainWindow.PromptForProjectKey(items, new string[] { string.Empty }, DataFieldMode.NewKeyAgainstOldKey);
                        if (keyRegistry == null)
                            return;
                        keyRegistry.ApplyProjectKey(string.Empty);
                    }

                    //
                    // Prompt user if he really wants to reload the project
                    //
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Default, this, StringTable.TitleEraseControllerContent, StringTable.StrProgramsOnTheControllerWillBeLost,
                        Pelrorix.Windows.Controls.TaskDialogButton.OK | Pelrorix.Windows.Controls.TaskDialogButton.Cancel,
                        Pelrorix.Windows.Controls.TaskDialogResult.Cancel, true) != Pelrorix.Windows.Controls.TaskDialogResult.OK)
                        return;

                    //
                    // Load files
                    //
                    using (c.BeginTransfer(null, true, StorageMask.sdcardStorage ))
                    {
                        // Inside a transfer scope over SD card storage and under the lock, the
                        // controller changes to the project folder's parent and loads the project
                        // by name.
                        using (new Controller.mcLocker(c))
                        {
                            RememberCurrentDirectory(c);

                            //
                            // Make sure the topmost folder is selected
                            //
                            c.mcChDir(currentFolder.Parent.GetAbsolutePath());
                            c.mcLoadProject(projectName);
                        }
                    }

                    // Reload the project manager...
                    try
                    {
                        // The project is then rebuilt from the controller's content. If that
                        // fails, the half-built project is closed and the exception is rethrown
                        // with its stack, and the outer catch hands it to ResyncProject with the
                        // load-error text.
                        _mainWindow.ProjectCreate(ProjectCreateMethod.CreateFromController);
                    }
                    catch (Exception ex)
                    {
                        _mainWindow.ProjectClose(false);
                        throw ex.PreserveStack();
                    }

                }
                catch (Exception ex)
                {
                    _mainWindow.ResyncProject(StringTable.StrProjectLoadError, ex);
                }
            }

            // Cancel the routing...
            e.Handled = true;
        }

        private void Cmd_SaveProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any folder selected and connected state
            CanExecuteIfFolderSelected(e, false);
            // Saving the project needs a selected non-dedicated folder and a live connection.
            e.CanExecute &= _mainWindow.Controller.IsConnected;
        }
        private void Cmd_SaveProject_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller c = _mainWindow.Controller;

            Folder folder = __viewFolders.SelectedValue as Folder;
            if (folder != null)
            {
                //
                // Check for encrypted items
                //
                IProjectItem encryptedItem = _mainWindow.Project.Items.FirstOrDefault(p => p.Type.IsEncrypted());
                // Any encrypted item in the project brings a warning first; the dialog defaults to
                // OK, and anything else cancels.
                if (encryptedItem != null)
                {
                    // The controller doesn't yet allow decrypting project, so warn the user that will will loose access to the encrypted item...
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Default, this, StringTable.TitleEncryptedContent, StringTable.StrThereAreEncryptedProgramsOnTheController,
                        Pelrorix.Windows.Controls.TaskDialogButton.OK | Pelrorix.Windows.Controls.TaskDialogButton.Cancel,
                        Pelrorix.Windows.Controls.TaskDialogResult.OK, true) != Pelrorix.Windows.Controls.TaskDialogResult.OK)
                       return;
                }
                //
                // Prompt for new folder name
                //
                NameDialog d = new NameDialog(StringTable.StrEnterANameForTheProjectANewFolderWillBeCreated, (obj, name) =>
                {
                    name = (name == null ? string.Empty : name.Trim());
                    if (name.Length == 0)
                        return Localizable.ErrEmptyName;  // Empty name not allowed
                    // A name equal to an existing file is refused, while an existing folder is
                    // allowed here and confirmed later. MC_FILES is refused only when saving into
                    // the root, the one place where it would become the dedicated folder.
                    if (folder.Files != null && folder.Files.Any(f => SameNames(f.Name, name)))
                        return StringTable.StrAFileWithSuchNameAlreadyExists;  // File with a given name already exists
                    if (folder.Parent == null && "MC_FILES".Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        return StringTable.StrDedicatedFolderName;  // MC_FILES name is reserved...
                    return null;
                });
                d.Title = StringTable.TitleSaveProject;
                d.Icon = this.Icon;
                d.Owner = this;
                d.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The dialog starts with the project file's base name; the result is trimmed and
                // upper-cased like new folder names.
                d.ItemName = Path.GetFileNameWithoutExtension( _mainWindow.Project.FileName);
                if (d.ShowDialog().GetValueOrDefault())
                {
                    Folder f = null;

                    string folderName = d.ItemName.Trim().ToUpper();

                    //
                    // Check whether specified folder exists already
                    // Then ask for confirmation...
                    if (folder.Folders != null)
                    {
                        // An existing folder of the same name is reused after a Yes; any other
                        // answer saves nothing.
                        f = folder.Folders.FirstOrDefault(i => SameNames(i.Name, folderName));
                        if (f != null
                            && MPMessageBox.Show(MPMessageBox.Outlook.Default, this, StringTable.TitleFolderExists, StringTable.StrAFolderWithSuchNameAlreadyExists, 
                                Pelrorix.Windows.Controls.TaskDialogButton.Yes | Pelrorix.Windows.Controls.TaskDialogButton.No,
                            Pelrorix.Windows.Controls.TaskDialogResult.No, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                            return;
                    }

                    try
                    {
                        // mcSaveProject receives the folder name inside the selected folder. A
                        // tree node is added only when none existed; either way it is marked
                        // unsynchronized so its content is read again, then the tree is expanded
                        // to it and it becomes the current folder.
                        using (new Controller.mcLocker(c))
                        {
                            RememberCurrentDirectory(c);
                            // Select folder
                            c.mcChDir(folder.GetAbsolutePath());
                            // Save project
                            c.mcSaveProject(folderName);
                        }

                        // Make sure the folder structure is refreshed
                        if (f == null)
                            f = folder.AddFolder(folderName);

                        // Folder content will need to be reloaded later on...
                        f.IsSynchronized = false;

                        // Expand the tree to the specified folder
                        ExpandFolderTreeTo(f.GetAbsolutePath());
                    }
                    catch (Exception ex)
                    {
                        ControllerError = true;
                        MPErrorReport.ReportError(this, Localizable.StrError, ex);
                    }
                }
            }

            // Cancel the routing...
            e.Handled = true;
        }

        private void Cmd_FormatCard_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller c = _mainWindow.Controller;

            // Make sure feature is supported
            if (!c.SupportsFeature("FORMAT_SD_CARD") )
            {
                // When the controller lacks the FORMAT_SD_CARD feature, the message names the
                // minimum of the first version range listed for this product, or 0 when none is
                // listed, and nothing is formatted.
                versionRange_t[] ranges = FeaturesHelper.GetFeatureVersionRanges("FORMAT_SD_CARD", c.ProductId);
                string message = string.Format(Localizable.StrFeatureNotAvailableInVersionX, ranges == null || ranges.Length == 0 ? 0.0000m : ranges[0].Min );

                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Localizable.StrFeatureNotAvailable, message, true);
                return;
            }

            // Promppt user
            if (MPMessageBox.Show(MPMessageBox.Outlook.Default, this, StringTable.StrFormatSDCard, StringTable.StrFormatSDCardWarning,
                Pelrorix.Windows.Controls.TaskDialogButton.OK | Pelrorix.Windows.Controls.TaskDialogButton.Cancel, Pelrorix.Windows.Controls.TaskDialogResult.Cancel, true)
                == Pelrorix.Windows.Controls.TaskDialogResult.Cancel)
                return;

            //
            // Format the card
            FormatCard("mcCard");

            // Cancel the routing...
            e.Handled = true;
        }
        #endregion // Command Event Handlers

        #region Indicators
        /// <summary>
        /// Did the controller return an error?
        /// </summary>
        internal bool ControllerError
        {
            get
            {
                return _controllerError;
            }
            private set
            {
                // Notifies only on a change; every assignment in this file sets it to true after a
                // controller call fails.
                if( value != _controllerError )
                {
                    _controllerError = value;
                    NotifyPropertyChanged("ControllerError");
                }
            }
        }
        #endregion // Indicators

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged Implementation

        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public MemoryCardManagerWindow(global::Jalvador.MotionPerfect.MainWindow mw)
        {
            _mainWindow = mw;

            // The window binds to itself. The MemoryCard root is created before
            // InitializeComponent so that anything reading ShowFilesAndFoldersSize during it finds
            // a root, and the root listing is then read synchronously so the tree has content when
            // first shown.
            this.DataContext = this;

            //
            // Build an empty root node
            //
            _rootFolder = new MemoryCard(@"\", _mainWindow.Controller);

            //
            // Build tree
            //
            InitializeComponent();

            //
            // Populate
            //
            __viewFolders.ItemsSource = new List<Folder>() { _rootFolder };

            //
            // Load root folder content
            //
            ReadFolder(_rootFolder);

            //
            // Expand path
            //
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Expanding and selecting the root is queued on the dispatcher because
                // ContainerFromItem returns a container only after the tree has generated one.
                TreeViewItem item = (TreeViewItem)__viewFolders.ItemContainerGenerator.ContainerFromItem(_rootFolder);
                item.IsExpanded = true;
                item.IsSelected = true;
            }));

            //
            // Try loading space info...
            //
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                // Space info loads at background priority and the full recursive read at
                // application-idle priority, so both run after the window has had a chance to
                // appear, the full read last.
                _rootFolder.LoadSpaceInfo();
            }));

            //
            // Load the content of all folders
            //
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {
                ReadAllFoldersAndFiles(_rootFolder);
            }));
        }
        #endregion // Construction

        #region Destruction
        protected override void OnClosed(EventArgs e)
        {
            // After closing, the controller goes back to the directory captured before this
            // window's first change, and a failure is only logged as a warning; nothing is
            // restored if no command ever changed directory.
            base.OnClosed(e);

            //
            // Restore current working directory
            //
            if (!string.IsNullOrEmpty(_currentFolder))
                try
                {
                    _mainWindow.Controller.mcChDir(_currentFolder);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }
        }
        #endregion // Destruction

        #region Size

        /// <summary>
        /// Forwards to the root's ShowSize, which pushes the value to every loaded folder and file;
        /// folders added later copy it from their parent.
        /// </summary>
        public bool ShowFilesAndFoldersSize
        {
            get
            {
                return _rootFolder.ShowSize;
            }
            set
            {
                if (_rootFolder != null)
                    _rootFolder.ShowSize = value;
            }
        }
        #endregion // Size

        #region File Operations

        /// <summary>
        /// Flags
        /// </summary>
        [Flags]
        enum FolderUpdate
        {
            /// <summary>
            /// Bit flags choosing what ReadFolder refreshes; All combines both and is the only
            /// value that marks a folder synchronized.
            /// </summary>
            Folders = (1 << 0),
            Files = (1 << 1),
            All = Folders | Files,
        }
        /// <summary>
        /// Read all contents
        /// </summary>
        private void ReadAllFoldersAndFiles(Folder parent)
        {
            // Depth first: an unsynchronized folder is read in full, which rebuilds its subfolder
            // list, then each subfolder is visited the same way, so the whole card ends up read.
            // Folders already synchronized keep their content but are still descended into.
            if (!parent.IsSynchronized)
                ReadFolder(parent, FolderUpdate.All);

            if (parent.Folders != null && parent.Folders.Count > 0)
                foreach (Folder f in parent.Folders)
                {
                    ReadAllFoldersAndFiles(f);
                }
        }
        /// <summary>
        /// Create new subfolter
        /// </summary>
        /// <param name="folder"></param>
        private Folder CreateSubFolder(Folder parent, string newFolder)
        {
            Controller c = _mainWindow.Controller;
            try
            {
                // Remember folder path...
                string currentPath = parent.GetAbsolutePath();
                // The directory change and the mkdir run under one lock, and the node is added to
                // the model only when both succeed. On failure the error is reported and null is
                // returned, so the caller skips expanding.
                using (new Controller.mcLocker(c))
                {
                    RememberCurrentDirectory(c);

                    // Change current folder
                    c.mcChDir(currentPath);

                    // Create folder
                    c.mcMkDir(newFolder);
                }

                // Add folder node to the list (before we reload the contents...)
                return parent.AddFolder(newFolder);
            }
            catch (Exception ex)
            {
                ControllerError = true;
                MPErrorReport.ReportError(this, Localizable.StrError, ex);
                return null;
            }
        }
        /// <summary>
        /// Delete folder content
        /// </summary>
        /// <param name="folder"></param>
        private void DeleteFolder(Folder folder)
        {
            try
            {
                // An error stops the deletion where it happens; whatever was already removed on
                // the card and in the model stays removed.
                DeleteFolderInternal(folder);
            }
            catch (Exception ex)
            {
                ControllerError = true;
                MPErrorReport.ReportError(this, Localizable.StrError, ex);
            }
        }
        /// <summary>
        /// Delete folder content
        /// </summary>
        /// <param name="folder"></param>
        private void DeleteFolderInternal(Folder folder)
        {
            Controller c = _mainWindow.Controller;
            // Deletes bottom up: each subfolder is deleted whole first, always taking index 0
            // because RemoveFolder shrinks the list; then each file is removed on the controller
            // and from the model; finally the folder itself is removed from its parent directory.
            // For the root, Parent is null, so only its content goes.
            using (new Controller.mcLocker(c))
            {
                // Recursively delete entire folder content and subfolders
                if (folder.Folders != null)
                    while (folder.Folders.Count > 0)
                        DeleteFolderInternal(folder.Folders[0]);

                // Delete content of this folder
                if (folder.Files != null)
                {
                    // mcRmFile and mcRmDir receive bare names, so the directory is set to the
                    // folder before its files are removed and to its parent before the folder
                    // itself is removed.
                    RememberCurrentDirectory(c);

                    string currentPath = folder.GetAbsolutePath();
                    c.mcChDir(currentPath);
                    while (folder.Files.Count > 0)
                    {
                        File f = folder.Files[0];
                        c.mcRmFile(f.Name);
                        folder.Files.Remove(f);
                    }
                }

                // Finally - delete this very folder
                if (folder.Parent != null)
                {
                    RememberCurrentDirectory(c);

                    string currentPath = folder.Parent.GetAbsolutePath();
                    c.mcChDir(currentPath);
                    c.mcRmDir(folder.Name);

                    // Remove it from the folder list...
                    folder.Parent.RemoveFolder(folder);
                }
            }
        }
        /// <summary>
        /// Read folder content from the controller
        /// </summary>
        /// <param name="folder"></param>
        private void ReadFolder(Folder folder)
        {
            ReadFolder(folder, FolderUpdate.All);
        }
        /// <summary>
        /// The chosen collections are cleared before the controller is asked, so after a failure
        /// the folder shows them empty. New Folder objects replace the old ones, so subfolders lose
        /// their synchronized state and content and are read again later.
        /// </summary>
        private void ReadFolder(Folder folder, FolderUpdate update)
        {
            if ((update & FolderUpdate.Folders) != 0 && folder.Folders != null)
                folder.Folders.Clear();
            if ((update & FolderUpdate.Files) != 0 && folder.Files != null)
                folder.Files.Clear();

            Controller c = _mainWindow.Controller;
            try
            {
                // Remember folder path...
                string currentPath = folder.GetAbsolutePath();

                string folderContents;
                using (new Controller.mcLocker(c))
                {
                    RememberCurrentDirectory(c);

                    // Change current folder
                    c.mcChDir(currentPath);

                    // Get folder contents
                    folderContents = c.mcDir();
                }

                // Scan and parse results
                for (Match match = s_regexItem.Match(folderContents); match.Success; match = match.NextMatch())
                {
                    // Each listing line matched by s_regexItem gives four groups: a day/month/year
                    // hour:minute stamp, either <DIR> or a decimal size, one token not used here,
                    // and the name running to the end of the line. Text that doesn't match is
                    // skipped, as are the . and .. entries, and each kind of entry is added only
                    // when its flag is set.
                    string itemName = match.Groups[4].Value;

                    // Is it a directory?
                    if (string.Equals(match.Groups[2].Value, "<DIR>", StringComparison.OrdinalIgnoreCase))
                    {
                        // This folder - skip
                        if ((update & FolderUpdate.Folders) != 0 && itemName != "." && itemName != "..")
                            folder.AddFolder(itemName);
                    }
                    else if ((update & FolderUpdate.Files) != 0)
                    {
                        // Good, a program file
                        File file = new File();

                        file.Name = itemName;
                        // The size is parsed as an int; a value too large for int throws, and the
                        // catch below ends the read for the remaining lines.
                        file.Size = int.Parse(match.Groups[2].Value);
                        // The stamp is parsed exactly with the d/MMM/yyyy H:m pattern in en-US,
                        // leading blanks allowed; a stamp that doesn't fit throws and ends the
                        // read the same way.
                        file.Time = DateTime.ParseExact(match.Groups[1].Value, "d/MMM/yyyy H:m", _enUS, System.Globalization.DateTimeStyles.AllowLeadingWhite);

                        // Add it
                        folder.AddFile(file);
                    }
                }

                // Only a complete read marks the folder synchronized; the Files-only refresh after
                // SaveFile leaves the flag as it was.
                if (update == FolderUpdate.All)
                    folder.IsSynchronized = true;
            }
            catch (Exception ex)
            {
                ControllerError = true;
                MPErrorReport.ReportError(this, Localizable.StrError, ex);
            }
        }
        #endregion // File Operations

        #region Folder Tree
        private void FolderTreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                // On expansion the folder itself and each direct subfolder are read if
                // unsynchronized, so the children's own subfolders are known before they are
                // expanded in turn.
                Folder folder = (sender as FrameworkElement).DataContext as Folder;

                //
                // If not synchronized - load content from the controller
                //
                if (folder != null && !folder.IsSynchronized)
                    ReadFolder(folder);
                if (folder.Folders != null)
                    foreach (Folder f in folder.Folders)
                        if (!f.IsSynchronized)
                            ReadFolder(f);
            }
        }
        /// <summary>
        /// Expand the tree to a given folder path
        /// </summary>
        /// <param name="path"></param>
        private void ExpandFolderTreeTo(string path)
        {
            // Splits on the two-backslash separator produced by GetAbsolutePath: \\A\\B gives an
            // empty first element, then A and B, so the walk starts at index 1 under the root's
            // container.
            string[] Path = path.Split(new string[] { @"\\" }, StringSplitOptions.None);

            ItemsControl current = (TreeViewItem)__viewFolders.ItemContainerGenerator.ContainerFromIndex(0);
            TreeViewItem found = null;

            IEnumerable<Folder> folders = _rootFolder.Folders;
            // Determine item child container
            for (int i = 1; i < Path.Length; ++i)
            {
                // Each step finds the child by exact, case-sensitive name and reads it if needed.
                // The last element is marked current without being expanded; earlier ones are
                // expanded so the next level's containers can be looked up. A missing folder or
                // container ends the walk quietly.
                Folder f = folders.FirstOrDefault(fl => fl.Name == Path[i]);
                if (f == null)
                    // Not found
                    return;

                if (!f.IsSynchronized)
                    ReadFolder(f);

                if (i == Path.Length - 1)
                {
                    //
                    // This is the last element to expand
                    // Mark it as current and stop
                    f.IsCurrent = true;
                    break;
                }

                // Expand container...
                found = (TreeViewItem)current.ItemContainerGenerator.ContainerFromItem(f);
                if (found == null)
                    return;

                if (!found.IsExpanded)
                    found.IsExpanded = true;
                current = found;

                folders = f.Folders;
            }
        }
        #endregion // Folder Tree

        /// <summary>
        /// File names are case-insensitive on the controller... Dunno, if they're case insensitive on the disk..
        /// </summary>
        /// <param name="name1"></param>
        /// <param name="name2"></param>
        /// <returns></returns>
        private static bool SameNames(string name1, string name2)
        {
            // Case-insensitive comparison with the invariant culture, used by the duplicate-name
            // checks and the project name match.
            return string.Compare(name1, name2, true, CultureInfo.InvariantCulture) == 0;
        }

        #region Card Operations

        /// <summary>
        /// Perform actual volume formatting
        /// </summary>
        /// <param name="volumeName"></param>
        private void FormatCard(string volumeName)
        {
            // The format runs from the progress window's Loaded event, posted to the dispatcher so
            // the window can paint before the blocking call; the ShowDialog at the end keeps this
            // method waiting until the window closes.
            Controller c = _mainWindow.Controller;

            //
            // Create progress window
            ProgressWindow progress = new ProgressWindow();

            progress.Owner = this;
            progress.Title = StringTable.StrFormatSDCard;
            progress.Header = StringTable.StrFormatSDCardProgress;
            progress.Progress.IsIndeterminate = true;
            progress.Progress.IsVisible = true;

            //
            // Execute format when window is shown...
            progress.Loaded += (s, e) =>
                {
                    // Dispatch to next the processing loop, so that the window can actually paint itself ;)
                    progress.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            AsyncControllerEventMessageHandler progressHandler = (ctrl, eventMsg) =>
{
    // Progress arrives as asynchronous controller messages starting with %[FORMAT PROGRESS],
    // matched case-insensitively, and the first one switches the bar to determinate. The number
    // lies between offset 18, the length of that prefix, and the next percent sign: %[FORMAT
    // PROGRESS]42% gives sep 20 and the value 42. Text that doesn't parse leaves the bar
    // unchanged.
    if (eventMsg.StartsWith("%[FORMAT PROGRESS]", StringComparison.OrdinalIgnoreCase))
    {
        // Parse status
        progress.Progress.IsIndeterminate = false;
        int sep = eventMsg.IndexOf('%', 18);
        int progressVal;
        if (sep > 0 && int.TryParse(eventMsg.Substring(18, sep - 18), out progressVal))
            progress.Progress.Percentage = progressVal;
    }
};
                            try
                            {
                                // The handler is attached just before mcFormat and always detached
                                // in finally. On success the window is closed and the root reread;
                                // on failure the error is reported and finally closes the window
                                // if it is still visible.
                                c.AsyncMessage += progressHandler;

                                //
                                // Format the volume
                                c.mcFormat(volumeName, progress, progress.Progress);

                                //
                                // Close the progress window
                                progress.Close();

                                //
                                // Refresh root contents...
                                ReadFolder(_rootFolder);
                            }
                            catch (Exception ex)
                            {
                                ControllerError = true;
                                MPErrorReport.ReportError(this, Localizable.StrError, ex);
                            }
                            finally
                            {
                                c.AsyncMessage -= progressHandler;
                                if (progress != null && progress.IsVisible)
                                    // Just in case of an error - let the user close the window..
                                    progress.Close();
                            }
                        }));
                };

            //
            // Show modal
            progress.ShowDialog();
        }
        #endregion // Card Operations

        private void CheckForUnsupportedItems(IEnumerable<string> fileNames)
        {
        }

    }

}
