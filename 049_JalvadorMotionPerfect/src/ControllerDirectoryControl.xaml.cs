using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerDirectoryControl.xaml
    /// </summary>
    public partial class ControllerDirectoryControl : UserControl, IToolControl, IHelp, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Options to display the directory of files
        /// </summary>
        public enum DisplayFiles
        {
            /// <summary>
            /// Values are bit flags and are saved as an int, so combinations count: All is 3
            /// (Internal 1 | SD card 2), and All plus Hidden is 7. Hidden (4) on its own shows
            /// nothing, because each row also needs its storage bit.
            /// </summary>
            DisplayInternal = 1,
            DisplaySDCard = 2,
            DisplayAll = DisplayInternal | DisplaySDCard,
            DisplayHidden = 4,
        }
        /// <summary>
        /// Tool factory to create instances of the controller directory tool
        /// </summary>
        public class ControllerDirectoryToolFactory : ToolFactory<ControllerDirectoryControl>
        {
            /// <summary>
            /// Create a new tool factory object
            /// </summary>
            /// <param name="defaultPosition"></param>
            public ControllerDirectoryToolFactory(ToolPositionSettings defaultPosition) : base(defaultPosition)
            {
                RegisterFunctionality(CreateToolName(), StringTable.TitleControllerDirectory, StringTable.TitleControllerDirectory, null, FunctionalityPath.Controller);
            }

            /// <summary>
            /// Once the settings have been loaded, insall the UI
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                // Without stored settings for this key, no menu item is installed.
                Tuple<IFunctionalityConfiguration, FunctionalityItemBase> settings = GetFunctionalitySettings(key);
                if (settings != null)
                {
                    InstallUIComponets(settings.Item1, settings.Item2);
                }
            }

            /// <summary>
            /// Create a functionality item that describes the tool
            /// </summary>
            /// <returns></returns>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                // Create the item that describes this tool
                FunctionalityItem retVal = new FunctionalityItem();
                // The menu item comes from the shared resource dictionary under "miDirectory" and
                // is placed in the Controller menu.
                retVal.AddUIComponent(MenuControllerKey, null, MyResources[MenuItemResourceKey] as System.Windows.Controls.MenuItem,
                    "MainWindow.Menu.Controller", null, true);
                return retVal;
            }
        }

        /// <summary>
        /// The key that we advertise
        /// </summary>
        private const string MenuControllerKey = "MainWindow.Menu.Controller.ControllerDirectory";
        /// <summary>
        /// The display filtering
        /// </summary>
        private DisplayFiles _displayFiles = DisplayFiles.DisplayAll;
        /// <summary>
        /// Describe the programs in each display line
        /// </summary>
        public class DirectoryItem : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Create a display item for a program
            /// </summary>
            /// <param name="rsb"></param>
            public DirectoryItem(RemoteStateBase rsb)
            {
                RemoteState = rsb;
            }

            /// <summary>
            /// Get/Set the remote state of the item
            /// </summary>
            public RemoteStateBase RemoteState
            {
                get { return _rsb; }
                set
                {
                    // Unsubscribing from the old state keeps it from raising change notices on
                    // this row after replacement.
                    if (_rsb != value)
                    {
                        // Unsubscribe from the current 'RemoteState'
                        if (_rsb != null)
                        {
                            _rsb.PropertyChanged -= _rsb_PropertyChanged;
                        }
                        // Record the new value
                        _rsb = value;
                        // Subscribe to the new 'RemoteState'
                        if (_rsb != null)
                        {
                            _rsb.PropertyChanged += _rsb_PropertyChanged;
                        }
                    }
                }
            }

            public string ItemName
            {
                get { return (_rsb == null) ? string.Empty : _rsb.ItemName; }
            }

            public string DisplayName
            {
                get { return (_rsb == null) ? string.Empty : _rsb.DisplayName; }
            }
            /// <summary>
            /// Get the item descriptor
            /// </summary>
            public IProjectItemDescriptor Descriptor
            {
                get { return (_rsb == null) ? null : _rsb.Descriptor; }
            }
            /// <summary>
            /// Get the storage medium
            /// </summary>
            public ProgramStorage_t? Storage
            {
                // A row without a state counts as Internal storage.
                get { return (_rsb != null) ? _rsb.Storage : ProgramStorage_t.Internal; }
            }
            /// <summary>
            /// Get the "code size" value. Only valid for programs
            /// </summary>
            public int CodeSize
            {
                // Non-program states and empty rows show 0.
                get { return ((_rsb == null) || !(_rsb is ProgramRemoteState)) ? 0 : (_rsb as ProgramRemoteState).CodeSize; }
            }
            /// <summary>
            /// Get the "compiled size" value. Only valid for programs
            /// </summary>
            public int CompiledSize
            {
                get { return ((_rsb == null) || !(_rsb is ProgramRemoteState)) ? 0 : (_rsb as ProgramRemoteState).CompiledSize; }
            }
            /// <summary>
            /// Get the compiled state of the program.
            /// </summary>
            public bool IsCompiled
            {
                get { return ((_rsb == null) || !(_rsb is ProgramRemoteState)) ? false : (_rsb as ProgramRemoteState).IsCompiled; }
            }

            /// <summary>
            /// Get the auto run state of the item
            /// </summary>
            public bool IsAutorun
            {
                get { return (_rsb == null) ? false : _rsb.IsAutorun; }
            }

            /// <summary>
            /// Process the item is running on (0 = not running)
            /// </summary>
            public int AutorunProcess
            {
                get { return (_rsb == null) ? 0 : _rsb.AutorunProcess; }
            }

            /// <summary>
            /// Is this item running?
            /// </summary>
            public bool IsRunning
            {
                get { return (_rsb == null) ? false : _rsb.IsRunning; }
            }

            /// <summary>
            /// Is this item an executable type?
            /// </summary>
            public bool IsExecutableType
            {
                get { return (_rsb == null) ? false : _rsb.IsExecutableType; }
            }
            /// <summary>
            /// Is this item a runnable type?
            /// </summary>
            public bool IsRunnableType
            {
                get { return (_rsb == null) ? false : _rsb.IsRunnableType; }
            }

            /// <summary>
            /// Is this item editable
            /// </summary>
            public bool IsEditable
            {
                get { return (_rsb == null) ? false : _rsb.IsEditable; }
            }
            /// <summary>
            /// Is the item hidden from view?
            /// </summary>
            public bool IsHidden
            {
                // A row without a state counts as hidden.
                get { return (_rsb == null) ? true : _rsb.IsHidden; }
            }

            /// <summary>
            /// Property changed handler for the RemoteState object
            /// </summary>
            private void _rsb_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Forwards the state's property name unchanged. Only row bindings whose names
                // match RemoteStateBase properties (such as IsAutorun or CodeSize) refresh.
                NotifyPropertyChanged(e.PropertyName);
            }

            private RemoteStateBase _rsb;
        }
        /// <summary>
        /// Local tool implementation
        /// </summary>
        class MyTool : ToolWithPeriodicUpdate<ControllerDirectoryControl>
        {
            /// <summary>
            /// Create a directory viewer tool
            /// </summary>
            /// <param name="control"></param>
            internal MyTool(ControllerDirectoryControl control) : base(control, ControllerDirectoryControl.Factory)
            {
                Title = StringTable.TitleControllerDirectory;
            }

            /// <summary>
            /// Do the communications to fetch the directory listing.
            /// </summary>
            /// <param name="fullUpdate"></param>
            public override void AsyncUpdate(bool fullUpdate)
            {
                AsyncHelper.AddAction((oc) =>
                {
                    Controller tc = Controller as Controller;
                    // Items found in the directory listing
                    List<RemoteStateBase> dirResponceItems = new List<RemoteStateBase>();
                    // Get the list of programs
                    string dirResponse = null;
                    // Two passes are made. The extended listing runs first, then the hidden
                    // listing if the controller supports it. A file found in both passes is added
                    // twice to dirResponceItems; RefreshDisplay collapses the duplicates.
                    DIR.DirMode mode = DIR.Extended;
                    // A failed DIR throws before RefreshDisplay is called, so the rows shown stay
                    // as they were.
                    if (!DIR.Execute(tc.CommandQueue, mode, out dirResponse, oc))
                    {
                        throw new ApplicationException(string.Format(StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
                    }
                    tc.ParseDirResponse(dirResponse, (name, type, codeSize, compiledSize, autorunProcess, isEditable, isAutorun) =>
                    {
                        // Search the known programs
                        RemoteStateBase remoteProgram = tc.RemoteStates.FirstOrDefault(prs_ => prs_.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                        if (remoteProgram != null)
                        {
                            // Update the known item
                            remoteProgram.AutorunProcess = autorunProcess;
                            if (remoteProgram is ProgramRemoteState)
                            {
                                (remoteProgram as ProgramRemoteState).CodeSize = codeSize;
                                (remoteProgram as ProgramRemoteState).CompiledSize = compiledSize;
                                (remoteProgram as ProgramRemoteState).IsEditable = isEditable;
                            }
                        }
                        else
                        {
                            // The program isn't alread known, check the directory item list
                            lock (_control.AllPrograms)
                            {
                                foreach (DirectoryItem di in _control.AllPrograms)
                                {
                                    if (di.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        remoteProgram = di.RemoteState;
                                        break;
                                    }
                                }
                            }
                            // The program was not found either in the known list or the directory item list, add it to the item list
                            if (remoteProgram == null)
                            {
                                // Create the project description to associate with this program
                                try
                                {
                                    // New states are always described as Internal storage,
                                    // whatever medium the file is on. If no descriptor can be
                                    // built, the file is left out of this response. RefreshDisplay
                                    // may then remove its row unless the controller knows it.
                                    IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.FindDescriptor(name, type, ProgramStorage_t.Internal)
                                        ?? UnknownProjectItemDescriptor.Instance(type);
                                    if (descriptor != null)
                                    {
                                        remoteProgram = new ProgramRemoteState(tc, name, descriptor);
                                    }
                                }
                                // Exception thrown when trying to make a project item descriptor. Not sure why.
                                catch (Exception)
                                {
                                    remoteProgram = null;
                                }
                            }
                            // If a new program item descriptor was created, initialize the properties
                            if (remoteProgram != null)
                            {
                                remoteProgram.AutorunProcess = autorunProcess;
                                if (remoteProgram is ProgramRemoteState)
                                {
                                    (remoteProgram as ProgramRemoteState).CodeSize = codeSize;
                                    (remoteProgram as ProgramRemoteState).CompiledSize = compiledSize;
                                    (remoteProgram as ProgramRemoteState).IsEditable = isEditable;
                                }
                            }
                        }
                        if (remoteProgram != null)
                        {
                            dirResponceItems.Add(remoteProgram);
                        }
                    }, mode);
                    // Show the hidden directory contents if supported
                    if (Controller.SupportsFeature("DIR_Mode_Hidden"))
                    {
                        mode = DIR.Hidden;
                        if (!DIR.Execute(tc.CommandQueue, mode, out dirResponse, oc))
                        {
                            throw new ApplicationException(string.Format(StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
                        }
                        tc.ParseDirResponse(dirResponse, (name, type, codeSize, compiledSize, autorunProcess, isEditable, isAutorun) =>
                        {
                            // Search the known programs
                            RemoteStateBase remoteProgram = tc.RemoteStates.FirstOrDefault(prs_ => prs_.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                            if (remoteProgram != null)
                            {
                                // Update the known item
                                remoteProgram.AutorunProcess = autorunProcess;
                                if (remoteProgram is ProgramRemoteState)
                                {
                                    (remoteProgram as ProgramRemoteState).CodeSize = codeSize;
                                    (remoteProgram as ProgramRemoteState).CompiledSize = compiledSize;
                                    (remoteProgram as ProgramRemoteState).IsEditable = isEditable;
                                    (remoteProgram as ProgramRemoteState).IsHidden = true;
                                }
                            }
                            else
                            {
                                // The program isn't alread known, check the directory item list
                                lock (_control.AllPrograms)
                                {
                                    foreach (DirectoryItem di in _control.AllPrograms)
                                    {
                                        if (di.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            remoteProgram = di.RemoteState;
                                            break;
                                        }
                                    }
                                }
                                // The program was not found either in the known list or the directory item list, add it to the item list
                                if (remoteProgram == null)
                                {
                                    // Create the project description to associate with this program
                                    try
                                    {
                                        IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.FindDescriptor(name, type, ProgramStorage_t.Internal)
                                            ?? UnknownProjectItemDescriptor.Instance(type);
                                        if (descriptor != null)
                                        {
                                            remoteProgram = new ProgramRemoteState(tc, name, descriptor);
                                        }
                                    }
                                    // Exception thrown when trying to make a project item descriptor. Not sure why.
                                    catch (Exception)
                                    {
                                        remoteProgram = null;
                                    }
                                }
                                // If a new program item descriptor was created, initialize the properties
                                if (remoteProgram != null)
                                {
                                    remoteProgram.AutorunProcess = autorunProcess;
                                    if (remoteProgram is ProgramRemoteState)
                                    {
                                        (remoteProgram as ProgramRemoteState).CodeSize = codeSize;
                                        (remoteProgram as ProgramRemoteState).CompiledSize = compiledSize;
                                        (remoteProgram as ProgramRemoteState).IsEditable = isEditable;
                                        (remoteProgram as ProgramRemoteState).IsHidden = true;
                                    }
                                }
                            }
                            if (remoteProgram != null)
                            {
                                dirResponceItems.Add(remoteProgram);
                            }
                        }, mode);
                    }
                    // Hands the merged list to the UI thread; this method does not touch the rows
                    // itself.
                    _control.RefreshDisplay(dirResponceItems);
                });
            }

            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
                if (userSettings)
                {
                    // A missing attribute restores All (3). Any stored int is cast back without
                    // range checking.
                    _control.DisplayFilesType = (DisplayFiles)xeToolContent.GetAttributeValueOrDefault<int>(s_keyDisplay, (int)(DisplayFiles.DisplayAll));
                }
            }

            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool done = base.ToXml(xeContent, userSettings);
                if (userSettings)
                {
                    // Saved as the raw int, for example 7 for All plus Hidden.
                    xeContent.SetAttributeValue(s_keyDisplay, (int)_control.DisplayFilesType);
                    // Reports that content was written, so the user settings are returned as done
                    // even if the base wrote nothing.
                    done = true;
                }
                return done;
            }

            /// <summary>
            /// User preferences - Display
            /// </summary>
            const string s_keyDisplay = "Display";
        }
        public DisplayFiles DisplayFilesType
        {
            get { return _displayFiles; }
            set
            {
                if (_displayFiles != value)
                {
                    _displayFiles = value;
                    // Make sure the other related "display" properties are refreshed
                    NotifyPropertyChanged("DisplayFilesType");
                    NotifyPropertyChanged("DisplayInternalOnly");
                    NotifyPropertyChanged("DisplaySDCardOnly");
                    NotifyPropertyChanged("DisplayAllFiles");
                    NotifyPropertyChanged("DisplayHidden");
                    // Apply the filter to the view
                    if ((_programsSource != null) && (_programsSource.View != null))
                    {
                        _programsSource.View.Refresh();
                        ResizeToContent();
                    }
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Keep the "all files" option checked while all files are displayed
        /// </summary>
        private void __displayAll_Unchecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            // DisplayAllFiles' setter ignores false, so unchecking "All" leaves the flag set and
            // this puts the check mark back. Unchecking "All" can therefore never clear the
            // filter; only unchecking Internal or SD card narrows it.
            if ((menuItem != null) && !menuItem.IsChecked && DisplayAllFiles)
            {
                menuItem.IsChecked = true;
            }
        }

        /// <summary>
        /// Keep the "SD card" option checked while SD card files are displayed
        /// </summary>
        private void __displaySDCardOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            // The bound setter clears the SD card bit, so the getter is normally false by now and
            // the item stays unchecked. The check mark is restored only if the bit is still set.
            if ((menuItem != null) && !menuItem.IsChecked && DisplaySDCardOnly)
            {
                menuItem.IsChecked = true;
            }
        }

        /// <summary>
        /// Keep the "internal" option checked while internal files are displayed
        /// </summary>
        private void __displayInternalOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            // Restores the check only while the Internal bit remains set after the bound setter
            // has run.
            if ((menuItem != null) && !menuItem.IsChecked && DisplayInternalOnly)
            {
                menuItem.IsChecked = true;
            }
        }

        /// <summary>
        /// Keep the "hidden" option checked while hidden files are displayed
        /// </summary>
        private void __displayHidden_Unchecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            // Restores the check only while the Hidden bit remains set after the bound setter has
            // run.
            if ((menuItem != null) && !menuItem.IsChecked && DisplayHidden)
            {
                menuItem.IsChecked = true;
            }
        }

        public string HelpKeyword
        {
            get { return "MotionPerfect/Directory_Viewer"; }
        }
        public bool DisplayInternalOnly
        {
            // True whenever the Internal bit is set, including under All.
            get { return (DisplayFilesType & DisplayFiles.DisplayInternal) == DisplayFiles.DisplayInternal; }
            set
            {
                if (value)
                {
                    DisplayFilesType |= DisplayFiles.DisplayInternal;
                }
                else
                {
                    // Clearing both storage bits leaves 0 or 4, at which point no row passes the
                    // filter.
                    DisplayFilesType &= ~DisplayFiles.DisplayInternal;
                }
            }
        }
        public bool DisplaySDCardOnly
        {
            get { return (DisplayFilesType & DisplayFiles.DisplaySDCard) == DisplayFiles.DisplaySDCard; }
            set
            {
                if (value)
                {
                    DisplayFilesType |= DisplayFiles.DisplaySDCard;
                }
                else
                {
                    DisplayFilesType &= ~DisplayFiles.DisplaySDCard;
                }
            }
        }
        public bool DisplayAllFiles
        {
            // True only when both storage bits are set (value 3), whatever the Hidden bit is.
            get { return (DisplayFilesType & DisplayFiles.DisplayAll) == DisplayFiles.DisplayAll; }
            set
            {
                // False is ignored, so All is cleared only by unchecking Internal or SD card.
                if (value)
                {
                    DisplayFilesType |= DisplayFiles.DisplayAll;
                }
            }
        }

        public bool DisplayHidden
        {
            get { return (DisplayFilesType & DisplayFiles.DisplayHidden) == DisplayFiles.DisplayHidden; }
            set
            {
                if (value)
                {
                    DisplayFilesType |= DisplayFiles.DisplayHidden;
                }
                else
                {
                    DisplayFilesType &= ~DisplayFiles.DisplayHidden;
                }
            }
        }
        /// <summary>
        /// Holds the items to do with programs
        /// </summary>
        private ObservableCollection<DirectoryItem> _allPrograms = new ObservableCollection<DirectoryItem>();
        /// <summary>
        /// All program objects in the directory
        /// </summary>
        public ObservableCollection<DirectoryItem> AllPrograms
        {
            get { return _allPrograms; }
        }

        /// <summary>
        /// The collection used to navigate around the programs
        /// </summary>
        private CollectionViewSource _programsSource;
        /// <summary>
        /// The tool associated with this user control
        /// </summary>
        private MyTool _tool;
        /// <summary>
        /// Local access to the resource dictionary
        /// </summary>
        private static ResourceDictionary MyResources
        {
            get { return ControllerDirectoryResourceDictionary.Instance; }
        }
        /// <summary>
        /// Get the tool associated with this user control
        /// </summary>
        public ITool Tool
        {
            get { return _tool; }
        }

        /// <summary>
        /// Default position of the tool window
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.WidthAndHeight);
        /// <summary>
        /// Get the factory object.
        /// </summary>
        public static ControllerDirectoryToolFactory Factory { get; } = new ControllerDirectoryToolFactory(_defaultPosition);
        /// <summary>
        /// Get the default focused element for this tool
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        /// <summary>
        /// Create an instance of the control
        /// </summary>
        public ControllerDirectoryControl()
        {
            // Create the 'Tool' object
            _tool = new MyTool(this);
            // Set the data context for the controller object so that we can display the data in the list
            DataContext = Tool.Controller;
            // Load the standard stuff
            InitializeComponent();
            // Create the data source objects
            _programsSource = new CollectionViewSource() { Source = AllPrograms };
            // Attach a handler to apply filtering
            _programsSource.Filter += ProgramsSourceFilter;
            // Create the view for this data
            System.ComponentModel.ICollectionView programsView = _programsSource.View;
            // And bind the display grid to the view of the data
            __dgPrograms.ItemsSource = programsView;
            // Make sure bindings on the display update to reflect the local flags
            ContextMenu.DataContext = this;
            // Defer a resize to content until all of the content has been established
            _deferredResize = true;
            // Schedule a refresh of the program stuff
            RefreshDisplay(null);
        }

        /// <summary>
        /// Request that the window resizes itself to the content on next dispatcher loop
        /// </summary>
        internal void DeferredResizeToContent()
        {
            // Schedule the resize on the next dispatcher loop
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ResizeToContent));
        }

        /// <summary>
        /// Resize the window to fit the current content
        /// </summary>
        private void ResizeToContent()
        {
            _tool.MainWindow.AdjustFloatingWindowSizeToToolContent(this);
        }

        /// <summary>
        /// Filter function for the data source in the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgramsSourceFilter(object sender, FilterEventArgs e)
        {
            DirectoryItem progItem = e.Item as DirectoryItem;
            e.Accepted = (progItem != null) && ToDisplay(progItem);
        }

        /// <summary>
        /// Determine if the passed program should be displayed
        /// </summary>
        /// <param name="progItem"></param>
        /// <returns></returns>
        private bool ToDisplay(DirectoryItem progItem)
        {
            // A row with no storage value is never shown, whatever the filter. A row without a
            // state reports Internal storage and IsHidden true, so it shows only when Hidden and
            // Internal are both selected.
            if (!progItem.Storage.HasValue)
            {
                return false;
            }
            switch (progItem.Storage.Value)
            {
                case ProgramStorage_t.Internal:
                    {
                        // The hidden check comes before the storage bit. For example, 5 (Internal
                        // | Hidden) shows all internal files, hidden ones included, and no SD card
                        // files.
                        if (progItem.IsHidden && !DisplayHidden)
                        {
                            return false;
                        }
                        return ((DisplayFilesType & DisplayFiles.DisplayInternal) != 0);
                    }
                case ProgramStorage_t.sdcardStorage:
                    {
                        if (progItem.IsHidden && !DisplayHidden)
                        {
                            return false;
                        }
                        return ((DisplayFilesType & DisplayFiles.DisplaySDCard) != 0);
                    }
                default:
                    {
                        return false;
                    }
            }
        }
        /// <summary>
        /// Update the display
        /// </summary>
        public void RefreshDisplay(List<RemoteStateBase> dirResponceItems)
        {
            // Runs on the dispatcher because AllPrograms feeds the grid's view and must change on
            // the UI thread. The lock is shared with the row lookup in AsyncUpdate.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Null (from the constructor) skips the merge and only performs any pending
                // resize.
                if (dirResponceItems != null)
                {
                    lock (AllPrograms)
                    {
                        // Find any new files
                        RemoteStateBase[] diItems = dirResponceItems.ToArray();
                        foreach (RemoteStateBase di in diItems)
                        {
                            // Rows are keyed by DisplayName using a case-sensitive, culture-aware
                            // compare, while AsyncUpdate matched names by ItemName ignoring case.
                            // Because of this dedupe, a state that appears in both DIR passes
                            // still gets only one row.
                            if (AllPrograms.FirstOrDefault(i => string.Compare(i.DisplayName, di.DisplayName) == 0) == null)
                            {
                                AllPrograms.Add(new DirectoryItem(di));
                                _deferredResize = true;
                            }
                        }
                        // Get the controller holding the known programs
                        Controller tc = Tool.Controller as Controller;
                        // Add any known programs missing from the directory list
                        foreach (RemoteStateBase prog in tc.RemoteStates)
                        {
                            // Programs the controller already knows stay listed even when the DIR
                            // listing omits them.
                            if (AllPrograms.FirstOrDefault(i => string.Compare(i.DisplayName, prog.DisplayName) == 0) == null)
                            {
                                AllPrograms.Add(new DirectoryItem(prog));
                                _deferredResize = true;
                            }
                        }

                        // Clear all items in the directory list where the real program no longer exists or is not in the imported list
                        foreach (DirectoryItem di in AllPrograms.ToArray())
                        {
                            if (tc.RemoteStates.FirstOrDefault(i => string.Compare(i.DisplayName, di.DisplayName) == 0) == null)
                            {
                                // Not a known program, check the import list
                                if (dirResponceItems.FirstOrDefault(i => string.Compare(i.DisplayName, di.DisplayName) == 0) == null)
                                {
                                    // Item not in the list of items collected
                                    AllPrograms.Remove(di);
                                    _deferredResize = true;
                                }
                            }
                        }
                    }
                }
                // All row changes from the passes above are gathered into a single resize.
                if (_deferredResize)
                {
                    _deferredResize = false;
                    ResizeToContent();
                }
            }));
        }
        /// <summary>
        /// Perform any UI installations here
        /// </summary>
        private static void InstallUIComponets(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            // Install the standard menu items
            Factory.AddUICreator("MainWindow.Menu.Controller", MenuControllerKey, () =>
            {
                // Returns the same dictionary entry each time the creator runs.
                return MyResources[MenuItemResourceKey];
            }, fConfiguration, settings);
        }
        /// <summary>
        /// Controls if the window needs a resize post the execution of the displayed runnable
        /// </summary>
        private bool _deferredResize;
        /// <summary>
        /// Key used to locate the menu item in the resource dictionary
        /// </summary>
        private const string MenuItemResourceKey = "miDirectory";
    }
    /// <summary>
    /// Converter that calculates the content for the run cell
    /// </summary>
    public class RunCellConverter : Singleton<RunCellConverter>, System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Convert the program source items into text for the cell
        /// </summary>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only values[0] is read. The IsAutorun and AutorunProcess bindings are there so the
            // cell re-evaluates when either changes.
            RemoteStateBase rsb = values[0] as RemoteStateBase;
            if(rsb != null)
            {
                if (!rsb.IsAutorun)
                {
                    return StringTable.StrManual;
                }
                return string.Format(StringTable.StrAutoFormat, rsb.AutorunProcess);
            }
            // With no state, the cell keeps its current text.
            return Binding.DoNothing;
        }

        /// <summary>
        /// Not needed
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is OneWay, so this is not called.
            return null;
        }
    }
}
