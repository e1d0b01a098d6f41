/*
 * Builds an editable package definition from one group or one item of a project, then turns it
 * into an ItemPackage that can be written to a file or sent by email. The constructor re-reads the
 * project and saves a copy into a fresh temporary folder. It points SourceProjectPath at that copy
 * and fills the metadata either from an existing package with the same Id or from defaults. It
 * then works out the minimum firmware version. Entries carry per-item selection and encryption
 * flags, and changes to them surface as SelectAllEntries and EncryptAllEntries notifications.
 * CreatePackage gathers referenced globals, protects marked items and hands everything to the
 * package manager; disposing releases the package manager reference and deletes the temporary
 * folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.SharpZipLib.Zip;
using Pelrorix.Windows;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.XSD;
using Loc = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Implements IPackage and IPredefinedObject so the definition can be handled like a package,
    /// but the members that need built content throw instead of answering.
    /// </summary>
    public class ExportPackageContext : ProjectEncryptor, IPackage, IPredefinedObject
    {
        /// <summary>
        /// Usage token returned by BeginUse on the package manager; held for the lifetime of this
        /// object and released in OnDispose.
        /// </summary>
        private IDisposable _packageManagerReference;
        /// <summary>
        /// True means Id names a group and every item of that group is an entry; false means Id
        /// names a single item.
        /// </summary>
        private bool _sourceIsGroup = true;

        public ExportPackageContext(
            IMainWindow mainWindow,
            IProject project,
            string sourceId,
            string displayName,
            bool sourceIsGroup = true)
            : base(mainWindow)
        {
            // Assigned before Id because assigning Id calls FillEntries, and FillEntryFilter reads
            // this flag to decide which items belong.
            _sourceIsGroup = sourceIsGroup;
            if (string.IsNullOrEmpty(sourceId)) throw new ArgumentException("sourceId");
            Id = sourceId;

            if (project == null) throw new ArgumentException("project");

            EncryptionGroupMode = DataFieldMode.Editable;

            // re-read the project with updated data
            IProjectManager pm = MainWindow.ProjectManager;
            // The caller's project instance is replaced by a fresh read of the same file, so the
            // copy saved below reflects what is on disk.
            project = pm.ReadProject(project.FileName, ProjectComponent.ItemsContent);

            // A random folder name under the system temp path gives each context its own working
            // copy; OnDispose deletes it recursively.
            string tempRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string tempProjDir = tempRoot;
            Directory.CreateDirectory(tempProjDir);
            // Project.FileFromFolder yields the project file path inside the temporary folder,
            // which becomes the save target.
            string tempProjFile = Project.FileFromFolder(tempProjDir);
            pm.SaveProjectAs(project, tempProjFile, ProjectComponent.ProjectFile | ProjectComponent.ItemsContent,
                FolderCleanupMode.None, false, true);

            // The re-read instance is only needed to write the copy; from here on the work uses
            // SourceProjectPath.
            pm.DisposeProject(project);

            this.SourceProjectPath = tempProjFile;
            _tempProjDir = tempProjDir;

            // All entries
            RegisterProjectItemEventHandler(OnEntry_PropertyChanged);

            // The reference is taken before the lookup below and kept until disposal.
            _packageManagerReference = Singleton<ItemPackageManagerImpl>.Instance.BeginUse();

            // Get the package with this Id if available for editing
            ItemPackage package = Singleton<ItemPackageManagerImpl>.Instance.GetPackagesById(Id, true).FirstOrDefault();
            // A package with this Id already exists, so its metadata seeds the editor; the
            // defaults branch below is used only for new packages.
            if (package != null)
            {
                CopyData(package);
            }
            else
            {
                // New package defaults: the given display name, the current Windows user as
                // author, version "1.0". IconPath changes from null to empty, so its setter loads
                // the default icon.
                DisplayName = displayName;
                Author = Environment.UserName;
                LastKnownVersion = null;
                VersionString = "1.0";
                IconPath = string.Empty;
            }

            // When neither the existing package nor the defaults supply a minimum firmware
            // version, a controller connected in channel mode provides its own firmware version.
            if (!MinFwVersionForEditing.HasValue)
            {
                var controller = mainWindow.Controller;
                if (controller != null && controller.IsInChannelMode)
                {
                    MinFwVersionForEditing = controller.FirmwareVersion;
                }
            }

            // Finds the highest MinimumFirmwareVersionSupported among entries that are marked for
            // encryption and have an EncryptedType; entries without a value are skipped.
            double? minimumFirmwareVersionSupported = default(double?);
            foreach (var entry in Entries)
            {
                if (entry.MarkForEncryption && entry.EncryptedType != null)
                {
                    if (entry.EncryptedType.MinimumFirmwareVersionSupported.HasValue)
                    {
                        // A candidate is kept only if it compares higher than the current maximum.
                        // For example, values 2.1, 2.3 and 2.2 give 2.1, then 2.3, and 2.2 is
                        // skipped, leaving 2.3.
                        if (minimumFirmwareVersionSupported.HasValue && FeaturesHelper.CompareFirmwareVersions(minimumFirmwareVersionSupported.Value, entry.EncryptedType.MinimumFirmwareVersionSupported.Value) >= 0) { continue; }
                        minimumFirmwareVersionSupported = entry.EncryptedType.MinimumFirmwareVersionSupported;
                    }
                }
            }
            // Without any requirement from encrypted entries, MinFwVersion and SpecifyMinFwVersion
            // keep whatever CopyData or the defaults set.
            if (minimumFirmwareVersionSupported.HasValue)
            {
                // The minimum firmware version cannot be lower than the minimum.
                if (MinFwVersionForEditing.HasValue)
                {
                    // The larger of the editing value and the requirement wins on both sides.
                    // Editing 2.0 with a requirement of 2.3 raises editing to 2.3, while editing
                    // 2.5 keeps 2.5 for both. When the editing value is null, only MinFwVersion
                    // takes the requirement.
                    if (FeaturesHelper.CompareFirmwareVersions(MinFwVersionForEditing.Value, minimumFirmwareVersionSupported.Value) > 0)
                    {
                        minimumFirmwareVersionSupported = MinFwVersionForEditing;
                    }
                    else
                    {
                        MinFwVersionForEditing = minimumFirmwareVersionSupported;
                    }
                }

                MinFwVersion = minimumFirmwareVersionSupported;
                // A firmware requirement from encrypted content forces the minimum version to be
                // specified.
                SpecifyMinFwVersion = true;
            }
        }

        #region Editing
        /// <summary>
        /// Set while the bulk setters below change every entry, so OnEntry_PropertyChanged does not
        /// raise one aggregate notification per entry.
        /// </summary>
        private bool _disableNotificationFromEntries;
        /// <summary>
        /// Three-state summary of IsSelected: true when every entry is selected, null when only
        /// some are, false when none are. An empty Entries gives true, because All holds for no
        /// elements.
        /// </summary>
        public bool? SelectAllEntries
        {
            get
            {
                if (Entries.All(e => e.IsSelected)) return true;
                if (Entries.Any(e => e.IsSelected)) return null;
                return false;
            }
            set
            {
                // A null value carries no choice and leaves the entries unchanged.
                if (value.HasValue)
                {
                    try
                    {
                        this._disableNotificationFromEntries = true;
                        foreach (var entry in Entries)
                        {
                            entry.IsSelected = value.Value;
                        }
                    }
                    finally
                    {
                        // The finally block clears the flag even if an entry setter throws, so
                        // later entry changes are reported again.
                        this._disableNotificationFromEntries = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only entries that can be encrypted count. The result is true when all of them are
        /// marked, false when none are, and null when mixed. With no encryptable entries the first
        /// test already passes, so the result is true.
        /// </summary>
        public bool? EncryptAllEntries
        {
            get
            {
                if (Entries.All(e => !e.CanBeMarkedForEncryption || e.MarkForEncryption)) return true;
                if (Entries.All(e => !e.CanBeMarkedForEncryption || !e.MarkForEncryption)) return false;
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    try
                    {
                        this._disableNotificationFromEntries = true;
                        foreach (var entry in Entries)
                        {
                            // Entries that cannot be encrypted keep their flag, matching the
                            // getter, which ignores them.
                            if (entry.CanBeMarkedForEncryption)
                            {
                                entry.MarkForEncryption = value.Value;
                            }
                        }
                    }
                    finally
                    {
                        this._disableNotificationFromEntries = false;
                    }
                }
            }
        }

        private string _lastKnownVersion = null;
        /// <summary>
        /// Version of the existing package this editor started from; it is null for a new package
        /// and can only be set inside this class.
        /// </summary>
        public string LastKnownVersion { get { return _lastKnownVersion; } private set { if (this._lastKnownVersion != value) { this._lastKnownVersion = value; NotifyPropertyChanged("LastKnownVersion"); } } }
        private string _iconPath = null;
        /// <summary>
        /// Setting the path also loads the icon shown next to it and a status text explaining which
        /// image is used.
        /// </summary>
        public string IconPath
        {
            get { return this._iconPath; }
            set
            {
                // Nothing is reloaded when the same path is assigned again.
                if (this._iconPath != value)
                {
                    this._iconPath = value;
                    NotifyPropertyChanged("IconPath");

                    ImageSource icon = null;
                    try
                    {
                        // A null or empty path selects the built-in package icon, and the status
                        // says the default image will be used.
                        if (string.IsNullOrEmpty(_iconPath))
                        {
                            icon = ImageHelper.LoadCurrentImageFromResources(ItemPackage.s_PackageIconKey);
                            IconStatus = StringTable.StrADefaultImageWillBeUsed;
                        }
                        else
                        {
                            // A custom icon is loaded at 32 by 32, and the status shows the path
                            // itself.
                            icon = ImageTools.LoadImage(_iconPath, 32, 32);
                            IconStatus = _iconPath;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any load failure shows the warning icon and puts the exception message
                        // above the default-image note; the path stays stored as given.
                        icon = ImageHelper.LoadCurrentImageFromResources(IconSet.Warning_32);
                        IconStatus = string.Format("{0}\r\n{1}", ex.Message, StringTable.StrADefaultImageWillBeUsed);
                    }
                    Icon = icon;
                }
            }
        }

        private string _iconStatus;
        public string IconStatus { get { return this._iconStatus; } private set { if (this._iconStatus != value) { this._iconStatus = value; NotifyPropertyChanged("IconStatus"); } } }
        private bool _includeControllerType;
        public bool IncludeControllerType { get { return _includeControllerType; } set { if (_includeControllerType != value) { _includeControllerType = value; NotifyPropertyChanged("IncludeControllerType"); } } }

        private IEnumerable<int> _supportedProductIDsForEditing;
        /// <summary>
        /// Compared by reference, so assigning a new sequence with equal contents still raises a
        /// notification.
        /// </summary>
        public IEnumerable<int> SupportedProductIDsForEditing { get { return _supportedProductIDsForEditing; } set { if (!object.ReferenceEquals(_supportedProductIDsForEditing, value)) { _supportedProductIDsForEditing = value; NotifyPropertyChanged("SupportedProductIDsForEditing"); } } }

        private bool _specifyMinFwVersion;
        public bool SpecifyMinFwVersion { get { return _specifyMinFwVersion; } set { if (_specifyMinFwVersion != value) { _specifyMinFwVersion = value; NotifyPropertyChanged("SpecifyMinFwVersion"); } } }

        string IPackage.EncryptingAuthority
        {
            // The package's encrypting authority is the encryption group inherited from the base
            // class.
            get { return this.EncryptionGroup; }
        }

        private double? _minFwVersionForEditing;
        public double? MinFwVersionForEditing { get { return _minFwVersionForEditing; } set { if (_minFwVersionForEditing != value) { _minFwVersionForEditing = value; NotifyPropertyChanged("MinFwVersionForEditing"); } } }

        /// <summary>
        /// Copies metadata from an existing package into the editing properties. The package's
        /// VersionString goes to LastKnownVersion, and VersionString itself is not assigned here.
        /// </summary>
        private void CopyData(IPackage other)
        {
            DisplayName = other.DisplayName;
            Author = other.Author;
            LastKnownVersion = other.VersionString;
            Description = other.Description;
            EncryptionGroup = other.EncryptingAuthority;

            IconPath = other.IconPath;
            if (!string.IsNullOrEmpty(other.HelpFile))
            {
                // The stored help file name is relative, so it is joined with the package Location
                // to give a full path.
                HelpFile = Path.Combine(other.Location, other.HelpFile);
            }

            // The editing list and the effective list are given the same sequence reference from
            // the source package.
            this.SupportedProductIDsForEditing = SupportedProductIDs = other.SupportedProductIDs;
            // The controller-type option is on only when the package lists at least one product
            // ID.
            this.IncludeControllerType = other.SupportedProductIDs != null && other.SupportedProductIDs.Any();
            MinFwVersionForEditing = MinFwVersion = other.MinFwVersion;
            // SpecifyMinFwVersion mirrors whether the package had a minimum firmware version.
            SpecifyMinFwVersion = other.MinFwVersion.HasValue;
            // Tags are copied into a new list, not shared with the source package.
            Tags = other.Tags != null ? other.Tags.ToList() : null;
            Order = other.Order;
        }

        private IEnumerable<string> _tags;
        public IEnumerable<string> Tags { get { return _tags; } set { if (!object.ReferenceEquals(_tags, value)) { _tags = value; NotifyPropertyChanged("Tags"); } } }
        private int _order;
        public int Order { get { return _order; } set { if (_order != value) { _order = value; NotifyPropertyChanged("Order"); } } }
        private static int[] _displayOrderValues;
        /// <summary>
        /// The two-value array is static, so it is created on the first read and then shared by
        /// every instance.
        /// </summary>
        public IEnumerable<int> DisplayOrderValues { get { return _displayOrderValues ?? (_displayOrderValues = new[] { 1073741823, 0 }); } }
        #endregion

        private string _id = null;
        public string Id
        {
            get { return this._id; }
            set
            {
                if (this._id != value)
                {
                    this._id = value;
                    NotifyPropertyChanged("Id");
                    // Every change of Id rebuilds the entries, and FillEntries resets their
                    // selection and encryption flags.
                    FillEntries();
                }
            }
        }

        IEnumerable<IItemPackageEntry> IPackage.Entries
        {
            // Callers must use the public Entries of the base class; the interface view of entries
            // exists only on a built package.
            get { throw new NotSupportedException(); }
        }

        void IPackage.ExtractContentsToFolder(string targetDir)
        {
            // Nothing has been packed at this stage, so there is no content to extract.
            throw new InvalidOperationException("Content not created yet");
        }

        /// <summary>
        /// Temporary folder holding the project copy; OnDispose deletes it and sets this to null.
        /// </summary>
        private string _tempProjDir;

        private string _displayName = null;
        /// <summary>
        /// LocalizedName returns the same field, so both names are notified; Description and
        /// HelpFile follow the same pattern.
        /// </summary>
        public string DisplayName { get { return _displayName; } set { if (_displayName != value) { _displayName = value; NotifyPropertyChanged("DisplayName"); NotifyPropertyChanged("LocalizedName"); } } }
        private string _author = null;
        public string Author { get { return _author; } set { if (_author != value) { _author = value; NotifyPropertyChanged("Author"); } } }
        private string _description = null;
        public string Description { get { return _description; } set { if (_description != value) { _description = value; NotifyPropertyChanged("Description"); NotifyPropertyChanged("LocalizedDescription"); } } }
        private ImageSource _icon = null;
        public ImageSource Icon { get { return _icon; } private set { if (!object.ReferenceEquals(_icon, value)) { _icon = value; NotifyPropertyChanged("Icon"); } } }
        private IEnumerable<int> _supportedProductIDs;
        public IEnumerable<int> SupportedProductIDs { get { return _supportedProductIDs; } set { if (!object.ReferenceEquals(_supportedProductIDs, value)) { _supportedProductIDs = value; NotifyPropertyChanged("SupportedProductIDs"); } } }
        private double? _minFwVersion;
        public double? MinFwVersion { get { return _minFwVersion; } set { if (_minFwVersion != value) { _minFwVersion = value; NotifyPropertyChanged("MinFwVersion"); } } }
        private string _versionString = null;
        public string VersionString { get { return _versionString; } set { if (_versionString != value) { _versionString = value; NotifyPropertyChanged("VersionString"); } } }
        private string _helpFile = null;
        public string HelpFile { get { return _helpFile; } set { if (_helpFile != value) { _helpFile = value; NotifyPropertyChanged("HelpFile"); NotifyPropertyChanged("LocalizedHelpFile"); } } }

        /// <summary>
        /// The interface view returns the same field as the public SupportedProductIDs.
        /// </summary>
        IEnumerable<int> IPredefinedObject.SupportedProductIDs
        {
            get { return _supportedProductIDs; }
        }

        string IPredefinedObject.CopyTo(string targetFolder)
        {
            throw new InvalidOperationException();
        }

        bool IPredefinedObject.IsUserObject
        {
            // Always reported as a user object, with no Location and no CopyTo, because it exists
            // only in memory.
            get { return true; }
        }

        string IPredefinedObject.Location
        {
            get { return null; }
        }

        /// <summary>
        /// The localized properties return the raw values unchanged.
        /// </summary>
        public string LocalizedName
        {
            get { return _displayName; }
        }

        public string LocalizedDescription
        {
            get { return _description; }
        }

        public string LocalizedHelpFile
        {
            get { return _helpFile; }
        }

        protected override bool FillEntryFilter(IProjectItem item)
        {
            if (_sourceIsGroup)
            {
                // Group mode takes items whose group Id equals Id; items without a group are
                // excluded.
                return item.Group != null && item.Group.Id == this.Id;
            }
            else
            {
                return item.Id == this.Id;
            }
        }

        /// <summary>
        /// Registered in the constructor for every entry, it turns entry-level flag changes into
        /// aggregate notifications unless a bulk setter is running.
        /// </summary>
        void OnEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this._disableNotificationFromEntries)
            {
                if (e.PropertyName == "MarkForEncryption") this.NotifyPropertyChanged("EncryptAllEntries");
                if (e.PropertyName == "IsSelected") this.NotifyPropertyChanged("SelectAllEntries");
            }
        }

        protected override void FillEntries()
        {
            // After the base fill, each encryptable entry starts selected and marked for
            // encryption, and every other entry starts unselected and unmarked.
            base.FillEntries();
            foreach (var entry in Entries)
            {
                if (entry.CanBeMarkedForEncryption)
                {
                    entry.IsSelected = true;
                    entry.MarkForEncryption = true;
                }
                else
                {
                    entry.IsSelected = false;
                    entry.MarkForEncryption = false;
                }
            }
        }

        protected override void OnDispose(bool isDisposing)
        {
            // The base class is cleaned up first, then the package manager reference is released
            // and the temporary folder is removed. Both fields are set to null, so a second call
            // skips them.
            base.OnDispose(isDisposing);
            if (_packageManagerReference != null)
            {
                _packageManagerReference.Dispose();
                _packageManagerReference = null;
            }
            if (!string.IsNullOrEmpty(_tempProjDir))
            {
                Directory.Delete(_tempProjDir, true);
                _tempProjDir = null;
            }
        }

        /// <summary>
        /// Returns null when there is no SourceProject; otherwise the package manager builds the
        /// package from it.
        /// </summary>
        public ItemPackage CreatePackage()
        {
            ItemPackage package = null;
            var project = SourceProject;
            if (project != null)
            {
                // Sets are used so a global referred to by several entries is recorded once.
                var globalVars = new HashSet<Variable>();
                var globalTypes = new HashSet<string>();
                foreach (var entry in Entries)
                {
                    if (project.GlobalData != null)
                    {
                        // Only entry programs that implement IGlobalsInfoService report the
                        // globals they refer to.
                        var gis = entry.Program as IGlobalsInfoService;
                        if (gis != null) gis.EnumerateReferredGlobals(project.GlobalData, v => { globalVars.Add(v); globalTypes.Add(v.Type); return true; });
                    }

                }
                // Exports only the G items found above and passes null when no globals were
                // referenced.
                global_t globals = globalVars.Count > 0 ? project.GlobalData.ExportGlobalData(
                    (v, ct) => (ct == itemsChoiceType_t.G) ? globalVars.Contains(v) : false, null) : null;

                // An encryption service is built only when at least one encryptable entry is
                // marked.
                if (Entries.Any(e => e.CanBeMarkedForEncryption && e.MarkForEncryption))
                {
                    var encryptionService = new SharedLibrary.FileEncryptionService(this)
                                                {
                                                    Overwrite = true,
                                                    Password = Password,
                                                    EncryptionGroup = EncryptionGroup
                                                };
                    var controller = MPSingletons.Controller;
                    // With a controller in channel mode whose key registry knows the encryption
                    // group, the service is told the group is on the controller unless that key
                    // requires confirmation.
                    if (controller != null && controller.IsInChannelMode)
                    {
                        var registry = new ProjectKeyRegistry(controller);
                        var encryptionGroup = registry.GetKey(EncryptionGroup);
                        if (encryptionGroup != null)
                        {
                            encryptionService.IsEncryptionGroupOnController = !encryptionGroup.RequireConfirmation;
                        }
                    }

                    // Marked programs are protected in SourceProject before the package is created
                    // from it, so the package is built from the protected items.
                    foreach (var entry in Entries)
                    {
                        if (entry.MarkForEncryption)
                            project.ProtectItem(entry.Program, encryptionService);
                    }
                }

                package = Singleton<ItemPackageManagerImpl>.Instance.CreatePackageFromProjectGroup(project, Id, _sourceIsGroup, EncryptionGroup, DisplayName, IconPath, Description,
                    Author, VersionString, HelpFile, SupportedProductIDs, MinFwVersion, Tags, Order, PackageItemFilter, globals);
            }
            return package;
        }

        /// <summary>
        /// Filter passed to the package manager. An item matches an entry either by the same object
        /// or by the same ItemName, and it is accepted only when that entry is encryptable and
        /// marked.
        /// </summary>
        private bool PackageItemFilter(IProjectItem item)
        {
            var entry = Entries.FirstOrDefault(e => e.Program == item || e.Program.ItemName == item.ItemName);
            return entry != null && entry.CanBeMarkedForEncryption && entry.MarkForEncryption;
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog and the write succeeds. With
        /// rawContentsOnly the dialog offers ZIP files and the package's export name with a .zip
        /// extension.
        /// </summary>
        public static bool ExportToFile(IMainWindow mw, ItemPackage package, bool rawContentsOnly = false)
        {
            try
            {
                var sfd = new Jalvador.SharedLibrary.FileSaveDialog(Loc.StrExport)
                {
                    Filter = rawContentsOnly
                    ? string.Format(global::Jalvador.MotionPerfect.LocalResources.StringTable.FilterZIPArchiveFiles)
                    : string.Format(global::Jalvador.MotionPerfect.LocalResources.StringTable.Filter_0_1_Files, global::Jalvador.MotionPerfect.LocalResources.StringTable.StrPackage, ".pkg"),
                    FileName = rawContentsOnly ? Path.ChangeExtension(package.ExportFileName, "zip") : package.ExportFileName
                };
                if (sfd.ShowDialog() == true)
                {
                    package.ExportToFile(sfd.FileName, rawContentsOnly);
                    // After a successful write the containing folder is opened with the new file
                    // selected.
                    mw.Window.OpenFolderSelectFile(sfd.FileName, StringTable.StrPackageZipped, StringTable.StrPackageZippedDetails);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A cancellation returns false without an error report; any other exception is
                // reported to the user.
                if (!ex.IsCancel())
                {
                    MPErrorReport.ReportError(mw.Window, Loc.StrError, ex);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes the package to a temporary file, mails it through MAPI and then deletes the file;
        /// any failure shows a generic error and returns false.
        /// </summary>
        public static bool ExportViaEmail(IMainWindow mw, ItemPackage package, ExportPackageContext context = null)
        {
            try
            {
                string filename = package.ExportFileName;
                // The temporary folder keeps the package's own export file name, so the attachment
                // carries that name.
                string tempFile = Path.Combine(TempFolderHelper.Create("mp_"), filename);
                package.ExportToFile(tempFile, false);

                MAPIMessage mapiMessage = new MAPIMessage();
                mapiMessage.Subject = "Motion Perfect Package \"" + filename + "\"";
                mapiMessage.Body = "This mail was generated by Motion Perfect.\r\n" +
                                   "Sending package : " + filename + "\r\n";
                // With a context given, the mail body adds the load key and, for the three key
                // types handled here, which security code the key was generated from.
                if (context != null)
                {
                    var keyNotes = string.Format("Package Load Key : {0} – This key will be needed to load this encrypted package\r\n", context.ProjectKey);
                    switch (context.ProjectKeyType)
                    {
                        case PROJECT_ENCRYPTION.KeyType_t.ControllerKey: // Controller
                            keyNotes += string.Format("(This key has been generated from a controller security code {0} so will need to be re-generated for other controller serial numbers)\r\n",
                                                      context.ControllerSecurityCode);
                            break;
                        case PROJECT_ENCRYPTION.KeyType_t.OemKey: // OEM
                            keyNotes += string.Format("(This key has been generated from OEM security code {0} so this OEM security code will need to have been installed by Jalvador in each controller that uses this package)\r\n",
                                                      context.OemSecurityCode);
                            break;
                        case PROJECT_ENCRYPTION.KeyType_t.UserKey: // User
                            keyNotes += string.Format("(This key has been generated from user security code {0} so this user security code will need to be installed in each controller that uses this package)\r\n",
                                                      context.UserSecurityCode);
                            break;
                    }
                    mapiMessage.Body += keyNotes;
                }
                mapiMessage.AddAttachment(tempFile);
                mapiMessage.Send();
                // A failed delete is ignored, because the mail has already been sent.
                try
                {
                    File.Delete(tempFile);
                }
                catch
                {
                }
                MPMessageBox.Show(MPMessageBox.Outlook.Information, mw, Loc.StrSuccess, Loc.StrSendEmailPrepared, true);
                return true;
            }
            catch (Exception)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, mw, Loc.StrError, Loc.StrSendTLRFEmailError,
                    TaskDialogButton.OK, TaskDialogResult.OK, true);
                return false;
            }
        }
    }
}
