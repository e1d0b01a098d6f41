/*
 * Holds the state for the wizard that turns a project file into a user template. Setting
 * SourceProjectPath loads that project through the main window's project manager and rebuilds
 * Items: top-level ProgramEntry objects for ungrouped programs and one GroupEntry per group. Each
 * entry's IsSelected change rebuilds the controller-type and firmware constraints that selected
 * package groups force, then raises SelectionChanged. The constructor fills in the metadata from a
 * user template with the same display name, or from the Windows user name and registered
 * organization. CreateTemplate asks before replacing a template with the same name, validates the
 * forced settings and passes everything, including ProgramFilter, to the template manager. Dispose
 * gives the loaded project back and ends the template manager usage taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.PredefinedObjects;
using Jalvador.RemoteDeviceLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.MotionPerfect.Templates
{
    /// <summary>
    ///  This class provides bindable properties for <see cref="ExportProjectTemplateWizard"/>
    /// </summary>
    public class ExportProjectTemplateContext : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Occurs when program selection changes
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Gets the page host
        /// </summary>
        public IMainWindow MainWindow
        {
            get
            {
                return _mw;
            }
        }

        /// <summary>
        /// Gets collection of items
        /// </summary>
        public ObservableCollection<ProgramEntry> Items
        {
            get
            {
                return _items;
            }
        }

        /// <summary>
        /// Gets or sets project
        /// </summary>
        public IProject Project
        {
            get
            {
                return _project;
            }
            private set
            {
                if (_project != value)
                {
                    _project = value;
                    NotifyPropertyChanged("Project");

                    // Each project change rebuilds the entry tree; setting null leaves Items
                    // empty, because UpdateItems only fills the list when a project exists.
                    UpdateItems();
                }
            }
        }

        /// <summary>
        /// Gets or sets source project path, i.e. original file name
        /// </summary>
        public string SourceProjectPath
        {
            get
            {
                return _sourceProjectPath;
            }
            set
            {
                if (_sourceProjectPath != value)
                {
                    _sourceProjectPath = value;
                    NotifyPropertyChanged("SourceProjectPath");

                    // Each new path reloads the project, and LoadProject disposes the previous one
                    // first. The field starts as an empty string, so assigning empty or the same
                    // path again does not reload.
                    LoadProject();
                }
            }
        }

        /// <summary>
        /// Gets source project load error
        /// </summary>
        public string SourceProjectLoadError
        {
            get
            {
                return _sourceProjectLoadError;
            }
            private set
            {
                if (_sourceProjectLoadError != value)
                {
                    _sourceProjectLoadError = value;
                    NotifyPropertyChanged("SourceProjectLoadError");
                }
            }
        }

        /// <summary>
        /// Gets or sets the display name
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Gets or sets an author
        /// </summary>
        public string Author
        {
            get
            {
                return _author;
            }
            set
            {
                if (_author != value)
                {
                    _author = value;
                    NotifyPropertyChanged("Author");
                }
            }
        }

        /// <summary>
        /// Gets last known version
        /// </summary>
        public string LastKnownVersion
        {
            get
            {
                return _lastKnownVersion;
            }
            private set
            {
                if (_lastKnownVersion != value)
                {
                    _lastKnownVersion = value;
                    NotifyPropertyChanged("LastKnownVersion");
                }
            }
        }

        /// <summary>
        /// Gets or sets a version
        /// </summary>
        public string VersionString
        {
            get
            {
                return _versionString;
            }
            set
            {
                if (_versionString != value)
                {
                    _versionString = value;
                    NotifyPropertyChanged("VersionString");
                }
            }
        }

        /// <summary>
        /// Gets or sets a description
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Gets or sets a help file
        /// </summary>
        public string HelpFile
        {
            get
            {
                return _helpFile;
            }
            set
            {
                if (_helpFile != value)
                {
                    _helpFile = value;
                    NotifyPropertyChanged("HelpFile");
                }
            }
        }

        /// <summary>
        /// Gets or sets an icon path
        /// </summary>
        public string IconPath
        {
            get
            {
                return _iconPath;
            }
            set
            {
                if (_iconPath != value)
                {
                    _iconPath = value;
                    NotifyPropertyChanged("IconPath");

                    ImageSource icon = null;

                    // With a null or empty path, the default template icon and a 'default image
                    // will be used' status are used. Otherwise the file is loaded at 32x32 and the
                    // status shows the path. An exception in either branch falls back to the
                    // warning icon, with the exception message and the default-image note on two
                    // lines.
                    try
                    {
                        if (string.IsNullOrEmpty(_iconPath))
                        {
                            icon = ImageHelper.LoadCurrentImageFromResources(ProjectTemplate.DEFAULT_ICON_KEY, null);
                            IconStatus = StringTable.StrADefaultImageWillBeUsed;
                        }
                        else
                        {
                            icon = ImageTools.LoadImage(_iconPath, 32, 32);
                            IconStatus = _iconPath;
                        }
                    }
                    catch (Exception ex)
                    {
                        icon = ImageHelper.LoadCurrentImageFromResources(IconSet.Warning_32, null);
                        IconStatus = string.Format("{0}\r\n{1}", ex.Message, StringTable.StrADefaultImageWillBeUsed);
                    }

                    // Icon is assigned once, after whichever branch ran, so bindings see a single
                    // change per new path.
                    Icon = icon;
                }
            }
        }

        /// <summary>
        /// Gets icon status
        /// </summary>
        public string IconStatus
        {
            get
            {
                return _iconStatus;
            }
            private set
            {
                if (_iconStatus != value)
                {
                    _iconStatus = value;
                    NotifyPropertyChanged("IconStatus");
                }
            }
        }

        /// <summary>
        /// Gets loaded icon
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                return _icon;
            }
            private set
            {
                if (_icon != value)
                {
                    _icon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        /// <summary>
        /// Gets or sets 'IncludeLayout' flag
        /// </summary>
        public bool IncludeLayout
        {
            get
            {
                return _includeLayout;
            }
            set
            {
                if (_includeLayout != value)
                {
                    _includeLayout = value;
                    NotifyPropertyChanged("IncludeLayout");
                }
            }
        }

        /// <summary>
        /// Gets or sets 'IncludeToolSettings' flag
        /// </summary>
        public bool IncludeToolSettings
        {
            get
            {
                return _includeToolSettings;
            }
            set
            {
                if (_includeToolSettings != value)
                {
                    _includeToolSettings = value;
                    NotifyPropertyChanged("IncludeToolSettings");
                }
            }
        }

        /// <summary>
        /// Gets or sets 'IncludeProjectData' flag
        /// </summary>
        public bool IncludeProjectData
        {
            get
            {
                return _includeProjectData;
            }
            set
            {
                if (_includeProjectData != value)
                {
                    _includeProjectData = value;
                    NotifyPropertyChanged("IncludeProjectData");
                }
            }
        }

        /// <summary>
        /// Gets or sets 'IncludeControllerType' flag
        /// </summary>
        public bool IncludeControllerType
        {
            get
            {
                return _includeControllerType;
            }
            set
            {
                if (_includeControllerType != value)
                {
                    _includeControllerType = value;
                    NotifyPropertyChanged("IncludeControllerType");
                }
            }
        }

        /// <summary>
        /// Gets 'ForceIncludeControllerType' flag
        /// </summary>
        public bool ForceIncludeControllerType
        {
            get
            {
                return _forceIncludeControllerType;
            }
            private set
            {
                if (_forceIncludeControllerType != value)
                {
                    _forceIncludeControllerType = value;
                    NotifyPropertyChanged("ForceIncludeControllerType");
                }
            }
        }

        /// <summary>
        /// Gets or sets 'SpecifyMinFwVersion' flag
        /// </summary>
        public bool SpecifyMinFwVersion
        {
            get
            {
                return _specifyMinFwVersion;
            }
            set
            {
                if (_specifyMinFwVersion != value)
                {
                    _specifyMinFwVersion = value;
                    NotifyPropertyChanged("SpecifyMinFwVersion");
                }
            }
        }

        /// <summary>
        /// Gets 'ForceSpecifyMinFwVersion' flag
        /// </summary>
        public bool ForceSpecifyMinFwVersion
        {
            get
            {
                return _forceSpecifyMinFwVersion;
            }
            private set
            {
                if (_forceSpecifyMinFwVersion != value)
                {
                    _forceSpecifyMinFwVersion = value;
                    NotifyPropertyChanged("ForceSpecifyMinFwVersion");
                }
            }
        }

        /// <summary>
        /// Gets or sets a minimum firmware version id
        /// </summary>
        public double? MinFwVersion
        {
            get
            {
                return _minFwVersion;
            }
            set
            {
                if (_minFwVersion != value)
                {
                    _minFwVersion = value;
                    NotifyPropertyChanged("MinFwVersion");
                }
            }
        }

        /// <summary>
        /// Gets or sets a list of supported target controller ids specified as <see cref="ProductId"/> values
        /// </summary>
        public List<int> SupportedProductIDs
        {
            get
            {
                return _supportedProductIDs;
            }
            set
            {
                // Assignment to the read-only property may be done basically, but this action will have no effect.
                if (SupportedProductIDsEditable && (_supportedProductIDs != value))
                {
                    // The caller's list reference is stored as given; other code in this class
                    // only replaces this field and never adds to or removes from the list.
                    _supportedProductIDs = value;
                    NotifyPropertyChanged("SupportedProductIDs");
                }
            }
        }

        /// <summary>
        /// Gets property which indicates that the <see cref="SupportedProductIDs"/> property may be edited
        /// it will be read-only when one of the selected items has its own <see cref="SupportedProductIDs"/>.in that case that list of ids
        /// will have a priority.
        /// </summary>
        public bool SupportedProductIDsEditable
        {
            get
            {
                return _supportedProductIDsEditable;
            }
            private set
            {
                if (_supportedProductIDsEditable != value)
                {
                    _supportedProductIDsEditable = value;
                    NotifyPropertyChanged("SupportedProductIDsEditable");
                }
            }
        }

        /// <summary>
        /// Gets project template tags
        /// </summary>
        public List<string> Tags
        {
            get
            {
                return _tags;
            }
        }

        /// <summary>
        /// Gets or sets the display order
        /// </summary>
        public int Order
        {
            get { return _order; }
            set
            {
                if (_order != value)
                {
                    _order = value;
                    NotifyPropertyChanged("Order");
                }
            }
        }

        /// <summary>
        /// Gets an enumeration of display order values
        /// </summary>
        public IEnumerable<int> DisplayOrderValues
        {
            get
            {
                if (_displayOrderValues == null)
                {
                    // The array is built on first read and kept in a static field, so every
                    // instance returns the same array.
                    _displayOrderValues = new int[]
                    {
                        1073741823,
                        0
                    };
                }

                return _displayOrderValues;
            }
        }

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="mw">Page host</param>
        public ExportProjectTemplateContext(MainWindow mw)
        {
            _mw = mw;
            // BeginUse returns a handle kept in _projectManagerReference until Dispose; the same
            // singleton manager is later used to look up, delete and save templates.
            _projectManagerReference = Singleton<ProjectTemplateManagerImpl>.Instance.BeginUse();

            // The host's project is taken only when it is a real project (IsProject); assigning
            // SourceProjectPath reads it again from its file through LoadProject, and its file
            // name without extension becomes the proposed DisplayName.
            if (_mw.Project != null && _mw.Project.IsProject)
            {
                SourceProjectPath = _mw.Project.FileName;
                DisplayName = System.IO.Path.GetFileNameWithoutExtension(_mw.Project.FileName);
            }

            // The lookup is case-sensitive under the current culture. When no project was taken,
            // DisplayName is still null and only a template whose name is also null would match.
            ProjectTemplate template = Singleton<ProjectTemplateManagerImpl>.Instance.GetTemplates(PredefinedObject.PredefinedObjectType.USER, false).FirstOrDefault(
                delegate(ProjectTemplate t) { return (string.Compare(t.DisplayName, DisplayName, StringComparison.CurrentCulture) == 0); });

            if (template != null)
            {
                Author = template.Author;
                // For a known template, VersionString is left empty and its old version is shown
                // through LastKnownVersion instead.
                VersionString = string.Empty;
                IconPath = template.IconPath;
                Description = template.Description;
                LastKnownVersion = template.VersionString;

                // Firmware and controller restrictions are switched on only if the template had
                // them; a product id list that is empty counts as none.
                if (template.MinFwVersion.HasValue)
                {
                    SpecifyMinFwVersion = true;
                    MinFwVersion = template.MinFwVersion;
                }

                if (template.SupportedProductIDs != null && template.SupportedProductIDs.Any())
                {
                    IncludeControllerType = true;
                    // This assignment works only because _supportedProductIDsEditable starts true.
                    // A new list is built, so this context never holds the template's own list
                    // object.
                    SupportedProductIDs = new List<int>(template.SupportedProductIDs);
                }
            }
            else
            {
                LastKnownVersion = string.Empty;

                // Author becomes the user name alone, or 'user,organization' when
                // RegisteredOrganization has a value; for example, user 'op1' and organization
                // 'Lab' give 'op1,Lab'.
                if (!string.IsNullOrEmpty(Environment.UserName))
                {
                    string organization = string.Empty;

                    try
                    {
                        // Registry.GetValue yields null for a missing key and the "" default for a
                        // missing value, and IsNullOrEmpty covers both. A failed read or a
                        // non-string value throws, is logged, and leaves organization empty.
                        string value = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion", "RegisteredOrganization", "");

                        if (!string.IsNullOrEmpty(value))
                        {
                            organization = value;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }

                    Author = string.IsNullOrEmpty(organization) ? Environment.UserName : string.Format("{0},{1}", Environment.UserName, organization);
                }

                VersionString = "1.0";
                // _iconPath starts as null, so setting empty counts as a change and runs the
                // setter, which loads the default icon and status.
                IconPath = string.Empty;
            }

            // This second rebuild runs after the template values are set, so OnSelectionChanged
            // works with them. When a controller is connected in channel mode, it also overwrites
            // MinFwVersion with the controller's firmware version, replacing any value taken from
            // the template.
            UpdateItems();
        }

        /// <summary>
        /// Walks the tree depth first, detaching the handler from every entry and disposing each
        /// group after its children. Removing a new delegate works because delegates to the same
        /// method on the same instance compare equal.
        /// </summary>
        private void UnsubscribeList(IEnumerable<ProgramEntry> list)
        {
            foreach (var entry in list)
            {
                entry.PropertyChanged -= new PropertyChangedEventHandler(OnEntryPropertyChanged);

                if (entry is GroupEntry)
                {
                    UnsubscribeList((entry as GroupEntry).Items);
                    (entry as GroupEntry).Dispose();
                }
            }
        }

        /// <summary>
        /// Mirror of UnsubscribeList: every entry at every depth gets the handler, so selecting any
        /// program or group reaches OnSelectionChanged.
        /// </summary>
        private void SubscribeList(IEnumerable<ProgramEntry> list)
        {
            foreach (var entry in list)
            {
                entry.PropertyChanged += new PropertyChangedEventHandler(OnEntryPropertyChanged);

                if (entry is GroupEntry)
                {
                    SubscribeList((entry as GroupEntry).Items);
                }
            }
        }

        private void OnEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes matter; other property changes of an entry are ignored.
            if (e.PropertyName == "IsSelected")
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch: old entries are detached and their groups disposed
        /// before Clear, so no handler remains on an entry that is no longer listed.
        /// </summary>
        private void UpdateItems()
        {
            UnsubscribeList(_items);
            _items.Clear();

            // Only a connected controller in channel mode supplies a firmware version; this runs
            // on every rebuild, even when there is no project.
            if (_mw.Controller.IsConnected && _mw.Controller.IsInChannelMode)
            {
                MinFwVersion = _mw.Controller.FirmwareVersion;
            }

            if (_project != null)
            {
                // Adding programs and programs without group
                foreach (IProjectItem item in _project.Items)
                {
                    // Ungrouped programs come first, in project order, with true as the second
                    // ProgramEntry argument; grouped ones pass their group's CanBeModified value
                    // instead.
                    if (item.Group == null)
                    {
                        _items.Add(new ProgramEntry(item, true));
                    }
                }

                // Adding groups
                foreach (IItemGroup gr in _project.Groups)
                {
                    // A program belongs to a group when its Group is that same group object (==
                    // comparison); each group gets its GroupEntry even if no program matches.
                    _items.Add(new GroupEntry(gr, _project.Items.Where(delegate(IProjectItem pe) { return pe.Group == gr; }).Select(delegate(IProjectItem pe) { return new ProgramEntry(pe, gr.CanBeModified); })));
                }

                // The handler is attached only after the list is complete; with no project the
                // list stays empty and nothing is attached.
                SubscribeList(_items);
            }

            // Always called, even with an empty list, so forced flags are reset and
            // SelectionChanged listeners hear about the rebuild.
            OnSelectionChanged();
        }

        private void DisposeProject()
        {
            // Does nothing when no project is loaded. Setting Project to null goes through its
            // setter, which also empties Items.
            if (Project != null && MainWindow != null)
            {
                MainWindow.ProjectManager.DisposeProject(Project);
                Project = null;
            }
        }

        private void LoadProject()
        {
            DisposeProject();
            // The 'no project selected' message is set first, so it stays when the path is empty
            // or MainWindow is null.
            SourceProjectLoadError = StringTable.StrNoProjectSelected;

            if (MainWindow != null && !string.IsNullOrEmpty(SourceProjectPath))
            {
                try
                {
                    // On success the Project setter rebuilds Items before the error is cleared.
                    Project = MainWindow.ProjectManager.ReadProject(SourceProjectPath, ProjectComponent.ProjectFile);
                    SourceProjectLoadError = string.Empty;
                }
                catch (Exception ex)
                {
                    SourceProjectLoadError = ex.Message;
                    // Disposes the project only if it had already been assigned before the
                    // exception, for instance when the rebuild in the setter threw.
                    DisposeProject();
                }
            }
        }

        /// <summary>
        /// Rebuilds the constraints on every call: forced flags go back to false and the id list
        /// becomes editable, then each selected ItemGroupPackage narrows the ids and raises the
        /// firmware minimum. MinFwVersion, IncludeControllerType and SpecifyMinFwVersion are never
        /// reset here. So with no package selected they keep their earlier values, and deselecting
        /// a package leaves the higher minimum in place.
        /// </summary>
        private void OnSelectionChanged()
        {
            ForceIncludeControllerType = false;
            ForceSpecifyMinFwVersion = false;
            SupportedProductIDsEditable = true;

            // Handling of package properties 
            foreach (GroupEntry groupEntry in _items.OfType<GroupEntry>())
            {
                if (groupEntry.IsSelected)
                {
                    IItemGroup group = groupEntry.Group;

                    if (group is ItemGroupPackage)
                    {
                        ItemGroupPackage package = group as ItemGroupPackage;

                        if (package.SupportedProductIDs != null)
                        {
                            ForceIncludeControllerType = true;
                            IncludeControllerType = true;

                            // The first package with ids in a pass drops the current list, so it
                            // starts from that package's ids instead of intersecting with a list
                            // the user picked.
                            if (SupportedProductIDsEditable)
                            {
                                SupportedProductIDsEditable = false;
                                _supportedProductIDs = null;
                                NotifyPropertyChanged("SupportedProductIDs");
                            }

                            if (_supportedProductIDs == null)
                            {
                                _supportedProductIDs = new List<int>(package.SupportedProductIDs);
                                NotifyPropertyChanged("SupportedProductIDs");
                            }
                            else
                            {
                                // Intersect keeps the package's order and drops duplicates.
                                // Example: packages with {1,2,3} then {2,3,4} go {1,2,3} then
                                // {2,3}.
                                var ids = package.SupportedProductIDs.Intersect(SupportedProductIDs).ToList();
                                // An empty intersection becomes null; for example, {1} and then
                                // {2} give null, which ValidateForceElements later rejects.
                                _supportedProductIDs = ids.Any() ? ids : null;
                                NotifyPropertyChanged("SupportedProductIDs");
                            }
                        }

                        if (package.MinFwVersion.HasValue)
                        {
                            ForceSpecifyMinFwVersion = true;
                            SpecifyMinFwVersion = true;

                            if (MinFwVersion.HasValue)
                            {
                                // The highest minimum wins. Example: packages needing 2.1 and 3.0
                                // with no earlier value give 2.1, then 3.0.
                                MinFwVersion = Math.Max(package.MinFwVersion.Value, MinFwVersion.Value);
                            }
                            else
                            {
                                MinFwVersion = package.MinFwVersion.Value;
                            }
                        }
                    }
                }
            }

            // Notifying subscribers
            RaiseSelectionChanged();
        }

        private void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                // Listeners receive this context as sender with empty args.
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Decides from the current selection whether a project item goes into the template;
        /// CreateTemplate hands it to SaveProjectAsTemplate.
        /// </summary>
        private bool ProgramFilter(IProject project, IProjectItem item)
        {
            if (item.Group != null)
            {
                // Groups are matched by Id here, not by object identity as in UpdateItems. A
                // grouped program is kept only when its group entry and its own entry are both
                // selected.
                GroupEntry entry = _items.FirstOrDefault<ProgramEntry>(delegate(ProgramEntry i) { return i is GroupEntry && (i as GroupEntry).Group.Id == item.Group.Id; }) as GroupEntry;

                if (entry == null || !entry.IsSelected)
                {
                    return false;
                }

                // Inside the group, programs are matched by ItemName; no match means the item is
                // left out.
                ProgramEntry programEntry = entry.Items.FirstOrDefault(delegate(ProgramEntry i) { return i.Program.ItemName == item.ItemName; });
                return (programEntry != null && programEntry.IsSelected);
            }
            else
            {
                // Ungrouped programs are matched by ItemName among top-level entries that have a
                // Program; an unknown name gives false.
                ProgramEntry entry = _items.FirstOrDefault(delegate(ProgramEntry i) { return i.Program != null && i.Program.ItemName == item.ItemName; });
                return (entry != null && entry.IsSelected);
            }
        }

        /// <summary>
        /// Validates elements that were forced (by items) to have specific values
        /// </summary>
        public void ValidateForceElements()
        {
            // Checks for package properties 
            foreach (GroupEntry groupEntry in _items.OfType<GroupEntry>())
            {
                // Rechecks each selected package against the values as they stand now, which the
                // user may have edited after OnSelectionChanged set them. The first failing
                // package throws ApplicationException with a formatted message and stops the
                // check.
                if (groupEntry.IsSelected)
                {
                    IItemGroup group = groupEntry.Group;

                    if (group is ItemGroupPackage)
                    {
                        ItemGroupPackage package = group as ItemGroupPackage;

                        if (package.SupportedProductIDs != null)
                        {
                            // Fails when the list is null or shares no id with the package; for
                            // example, list {5} against package {1,2} throws.
                            if (SupportedProductIDs == null || !SupportedProductIDs.Intersect(package.SupportedProductIDs).Any())
                            {
                                throw new ApplicationException(string.Format(StringTable.StrPackage_0_HasBeenDesignedForAControllerType_1_, package.DecoratedDisplayName, EnumerableToStringFormatter.Format(package.SupportedProductIDs, ", ")));
                            }
                        }

                        if (package.MinFwVersion.HasValue)
                        {
                            // Equal versions pass; for example, package 3.0 with MinFwVersion 2.5
                            // throws and with 3.0 does not.
                            if (!MinFwVersion.HasValue || MinFwVersion.Value < package.MinFwVersion.Value)
                            {
                                throw new ApplicationException(string.Format(StringTable.StrPackage_0_RequiresFirmwareVersionAtLeast_0_, package.DecoratedDisplayName, package.MinFwVersion.Value));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a template from the selected project
        /// </summary>
        public void CreateTemplate()
        {
            // Check if template with same display name exists and ask to replace it.
            IEnumerable<ProjectTemplate> templates = Singleton<ProjectTemplateManagerImpl>.Instance.GetTemplates(PredefinedObject.PredefinedObjectType.USER, true);
            // Stays null unless the user agrees to replace a template with the same name.
            ProjectTemplate replacedTemplate = null;

            if (templates != null)
            {
                // This match ignores case, unlike the constructor's lookup, so 'Demo' and 'demo'
                // count as the same template here.
                ProjectTemplate template = templates.FirstOrDefault(delegate(ProjectTemplate t) { return (string.Compare(t.DisplayName, DisplayName, true) == 0); });

                if (template != null)
                {
                    // Any answer but Yes throws OperationCanceledException; callers must treat it
                    // as a cancel, and nothing has been deleted or saved at that point.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Question, MainWindow.Window, StringTable.StrReplace, StringTable.StrTemplateWithThisNameExists, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
                    {
                        throw new OperationCanceledException();
                    }

                    // The old template is deleted only after validation, just before saving.
                    replacedTemplate = template;
                }
            }

            // Components
            ProjectComponent components = ProjectComponent.ProjectFile | ProjectComponent.ItemsContent;

            // ProjectFile and ItemsContent are always present; each flag adds one component. For
            // example, only IncludeLayout set gives ProjectFile|ItemsContent|DesktopLayoutFile.
            if (IncludeLayout)
            {
                components |= ProjectComponent.DesktopLayoutFile;
            }

            if (IncludeToolSettings)
            {
                components |= ProjectComponent.ItemContentsFile;
            }

            if (IncludeProjectData)
            {
                components |= ProjectComponent.RemoteContentsFile;
            }

            // Runs after the replace question, so a confirmed replacement can still end in
            // ApplicationException, with the old template kept.
            ValidateForceElements();

            IEnumerable<int> productIds = null;

            // If includeControllerType then take supportedProductIDs of the selected controller type
            if (IncludeControllerType)
            {
                // Stays null when the flag is off; when it is on, the list passed on can itself be
                // null.
                productIds = SupportedProductIDs;
            }

            double? minFwVersion = null;

            if (SpecifyMinFwVersion)
            {
                // Null unless SpecifyMinFwVersion is set, even if MinFwVersion has a value.
                minFwVersion = MinFwVersion;
            }

            if (replacedTemplate != null)
            {
                // Reached only after the user confirmed and validation passed.
                Singleton<ProjectTemplateManagerImpl>.Instance.DeleteCustomTemplate(replacedTemplate);
            }

            // Notify Templatemanager to create a template
            Singleton<ProjectTemplateManagerImpl>.Instance.SaveProjectAsTemplate(MainWindow.ProjectManager, _project, components, DisplayName, IconPath, Description, Author, VersionString, HelpFile, productIds, minFwVersion, Tags, Order, false, ProgramFilter);
        }

        #region IDisposable Members

        /// <summary>
        /// Releases resources
        /// </summary>
        public void Dispose()
        {
            // The project is given back first, then the template manager handle; setting the
            // handle to null makes a second Dispose skip it, and DisposeProject skips when Project
            // is already null.
            DisposeProject();

            if (_projectManagerReference != null)
            {
                _projectManagerReference.Dispose();
                _projectManagerReference = null;
            }
        }

        #endregion

        private IProject _project;
        private string _displayName;
        private string _description;
        private string _helpFile;
        private ImageSource _icon;
        private string _iconPath;
        private string _iconStatus;
        private string _author;
        private string _versionString;
        private bool _includeLayout;
        private bool _includeProjectData;
        private bool _includeToolSettings;
        private bool _includeControllerType;
        private bool _forceIncludeControllerType;
        /// <summary>
        /// Null means no ids; OnSelectionChanged replaces this reference without going through the
        /// setter, so the editability check does not block it.
        /// </summary>
        private List<int> _supportedProductIDs;
        private bool _specifyMinFwVersion;
        private bool _forceSpecifyMinFwVersion;
        /// <summary>
        /// Null means no minimum firmware version is set.
        /// </summary>
        private double? _minFwVersion;
        private IMainWindow _mw;
        /// <summary>
        /// Handle from BeginUse, released in Dispose.
        /// </summary>
        private IDisposable _projectManagerReference;
        private int _order;
        private string _lastKnownVersion;
        /// <summary>
        /// Static, so it is built once and shared by every instance.
        /// </summary>
        private static int[] _displayOrderValues;
        /// <summary>
        /// Starts true so the constructor can copy ids from an existing template through the
        /// SupportedProductIDs setter.
        /// </summary>
        private bool _supportedProductIDsEditable = true;
        private string _sourceProjectLoadError = string.Empty;
        /// <summary>
        /// Starts empty, so assigning an empty path never triggers LoadProject.
        /// </summary>
        private string _sourceProjectPath = string.Empty;
        private List<string> _tags = new List<string>();
        /// <summary>
        /// Holds only top-level entries; grouped programs are reached through each GroupEntry's
        /// Items.
        /// </summary>
        private ObservableCollection<ProgramEntry> _items = new ObservableCollection<ProgramEntry>();
    }
}
