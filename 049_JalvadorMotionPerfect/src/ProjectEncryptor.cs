/*
 * Holds everything needed to turn a loaded project into an encrypted copy: the three security
 * codes, password, key type, encryption group, source and destination paths, and one ProgramEntry
 * per project item. Changing a security code, the password or the key type regenerates ProjectKey
 * through GenerateProjectKey and GenerateKeyCore, unless LockProjectKey has frozen it. Setting
 * SourceProjectPath releases the previous project, reads the new one through the main window's
 * project manager, rebuilds Entries, reattaches registered item handlers and revalidates the
 * group. EncryptProject saves to the destination, protects marked entries, drops unselected ones,
 * saves again, then reloads the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Owns the project read from SourceProjectPath and releases it through the project manager in
    /// Dispose or the finalizer. Registered PropertyChanged handlers follow Entries across every
    /// rebuild.
    /// </summary>
    public class ProjectEncryptor : NotifyPropertyChangedBase, IEncryptionContext, IDisposable
    {
            #region Construction and destruction

            /// <summary>
            /// Fails fast on a null main window, because nearly every member goes through it.
            /// </summary>
            public ProjectEncryptor(IMainWindow mw)
            {
                if (mw == null)
                    throw new ArgumentNullException("MainWindow");

                _mw = mw;

                // Every backing field already starts empty, so these setters see no change and
                // neither validate nor notify.
                ControllerSecurityCode = UserSecurityCode = OemSecurityCode = Password = string.Empty;

                DataFieldMode groupMode = DataFieldMode.Disabled;

                // Only a connected controller can supply its own security code or a built-in
                // group; otherwise the controller code stays empty and no key can be generated.
                if (_mw.Controller.ConnectionState != ConnectionState.Disconnected)
                {
                    ControllerSecurityCode = _mw.Controller.GetSecurityCode();

                    // Check if the connected controller supports a built-in encryption group.
                    ProjectKeyRegistry regy = new ProjectKeyRegistry(_mw.Controller);

                    ProjectKeyRegistry.ProjectKey? builtInPair = regy.GetKey(@"JALVADOR");

                    // The built-in group is adopted only when the controller reports that key
                    // without requiring confirmation. The group field then becomes read-only,
                    // because the group is fixed.
                    if (builtInPair != null && !builtInPair.RequireConfirmation)
                    {
                        groupMode = DataFieldMode.ReadOnly;

                        _builtInGroup = @"JALVADOR";
                        _builtInPassword = @"<built-in-password>";
                    }
                }

                // The multi-password setting wins over the built-in case and makes the group field
                // editable.
                if (Settings.Default.EnableMultiPasswordEncryption)
                    groupMode = DataFieldMode.Editable;

                // The setter revalidates the group message under the new mode.
                EncryptionGroupMode = groupMode;

                // The project open in the main window is preselected and loaded by the
                // SourceProjectPath setter. The empty branch changes nothing, so the load error
                // keeps its initial text.
                if (_mw.Project.IsProject)
                    SourceProjectPath = _mw.Project.FileName;
                else
                    SourceProjectPath = string.Empty;

                DestinationProjectPath = string.Empty;
                // Set last, so that when the type changes, the key is generated from the
                // controller code read above.
                ProjectKeyType = PROJECT_ENCRYPTION.KeyType_t.ControllerKey;
            }

            #endregion

            #region Attributes

            private ObservableCollection<ProgramEntry> _items = new ObservableCollection<ProgramEntry>();
            private IMainWindow _mw;
            private string _projectKey = string.Empty;
            private PROJECT_ENCRYPTION.KeyType_t _projectKeyType;
            private string _controllerSecurityCode = string.Empty;
            private string _controllerSecurityCodeError = string.Empty;
            private string _oemSecurityCode = string.Empty;
            private string _oemSecurityCodeError = string.Empty;
            private string _userSecurityCode = string.Empty;
            private string _userSecurityCodeError = string.Empty;
            private string _encryptionGroup = string.Empty;
            private DataFieldMode _encryptionGroupMode;
            private EncryptionGroupSeverity _encryptionGroupMessageSeverity;
            private string _encryptionGroupMessage = string.Empty;
            private string _password = string.Empty;
            private string _featureEnableCode = string.Empty;
            private string _sourceProjectPath = string.Empty;
            private string _destinationProjectPath = string.Empty;
            /// <summary>
            /// Starts with the "no project selected" text, so the UI shows a reason before any path
            /// is chosen. An empty value means the last load succeeded.
            /// </summary>
            private string _sourceProjectLoadError = StringTable.StrNoProjectSelected;
            private Jalvador.SharedLibrary.IProject? _sourceProject;
            private FolderCleanupMode _folderCleanupMode = FolderCleanupMode.WipeOut;
            /// <summary>
            /// Both stay empty unless the constructor finds the built-in key.
            /// SupportsBuiltInEncryptionGroup requires both to be non-empty.
            /// </summary>
            private string? _builtInPassword = string.Empty;
            private string? _builtInGroup = string.Empty;
            private bool _useBuiltInEncryptionGroup;
            private bool _cacheKey;
            /// <summary>
            /// While true, the ProjectKey setter drops every write, so regeneration still updates
            /// error texts but not the key.
            /// </summary>
            private bool _projectKeyLock;
            /// <summary>
            /// Handlers attached to each entry's PropertyChanged. Kept here so they can be
            /// reattached after FillEntries replaces the entries.
            /// </summary>
            private List<PropertyChangedEventHandler> _itemHandlers = new List<PropertyChangedEventHandler>();

            #endregion

            #region Methods

            #region Private helpers
            
            /// <summary>
            /// Sets ProjectKey and returns an error text for the code. An empty code clears the key
            /// without an error. A key is requested only when the code validates and the password
            /// has at least MinPasswordLength (4) characters. With password "abc" the key becomes
            /// empty and the returned error is empty, so a short password is not reported here. A
            /// generator failure yields generalErrorMessage and an empty key.
            /// </summary>
            private string GenerateKeyCore(string? password,
                                           string? securityCode,
                                           FileEncryptor.GetProjectKeyDelegate generateKeyProc,
                                           string generalErrorMessage
                                          )
            {
                if (string.IsNullOrEmpty(securityCode))
                {
                    ProjectKey = string.Empty;
                    return string.Empty;
                }

                string error = ValidateSecurityCode(securityCode);
                string key = string.Empty;

                if (string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(password) && password.Length >= MinPasswordLength && !string.IsNullOrEmpty(securityCode))
                {
                    // The builder's capacity of 250 is passed to the generator as the buffer size
                    // it may fill.
                    StringBuilder hashedKey = new StringBuilder(250);
                    if (generateKeyProc(hashedKey, (uint)hashedKey.Capacity, securityCode!, password))
                        key = hashedKey.ToString();
                    else
                        error = generalErrorMessage;
                }

                // Written on every path, so a key from earlier inputs never outlives a change to
                // them, except while the key is locked.
                ProjectKey = key;
                return error;
            }

            /// <summary>
            /// The result replaces the error text the ControllerSecurityCode setter wrote, so a
            /// generator failure can show instead of a validation result.
            /// </summary>
            private void GenerateControllerKey()
            {
                ControllerSecurityCodeError = GenerateKeyCore(Password,
                                                              ControllerSecurityCode,
                                                              FileEncryptor.GetControllerKey,
                                                              StringTable.StrInvalidControllerSecurityCode);
            }

            /// <summary>
            /// Same as the controller case, but with the OEM code, the OEM key function and the OEM
            /// error text.
            /// </summary>
            private void GenerateOemKey()
            {
                OemSecurityCodeError = GenerateKeyCore(Password,
                                                       OemSecurityCode,
                                                       FileEncryptor.GetOemKey,
                                                       StringTable.StrInvalidOEMSecurityCode);
            }

            /// <summary>
            /// Same again for the user code, user key function and user error text.
            /// </summary>
            private void GenerateUserKey()
            {
                UserSecurityCodeError = GenerateKeyCore(Password,
                                                        UserSecurityCode,
                                                        FileEncryptor.GetUserKey,
                                                        StringTable.StrInvalidUserSecurityCode);
            }

            /// <summary>
            /// Only the code matching the selected key type feeds the key. Editing another code
            /// still lands here but regenerates from the selected one. A type outside the three
            /// cases leaves the key and errors untouched.
            /// </summary>
            private void GenerateProjectKey()
            {
                switch (ProjectKeyType)
                {
                    case PROJECT_ENCRYPTION.KeyType_t.ControllerKey:
                        GenerateControllerKey();
                        break;

                    case PROJECT_ENCRYPTION.KeyType_t.OemKey:
                        GenerateOemKey();
                        break;

                    case PROJECT_ENCRYPTION.KeyType_t.UserKey:
                        GenerateUserKey();
                        break;
                }
            }

            /// <summary>
            /// Returns an empty string for a code that passes, and for a null or empty code, which
            /// counts as not entered. Checks run in order: blank, leading whitespace, trailing
            /// whitespace, then line breaks. So "   " gets the blank message, " abc" the leading
            /// one and "abc " the trailing one. Inner spaces, as in "a b", pass.
            /// </summary>
            private string ValidateSecurityCode(string? securityCode)
            {
                #region Don't allow starting, trailing, or leading/embedded white spaces

                string validString;

                if (string.IsNullOrEmpty(securityCode))
                    return string.Empty;

                validString = securityCode!.Trim();

                if (string.IsNullOrEmpty(validString))
                    return StringTable.ErrSecurityCodeCanNotBeWhiteSpaces;

                // Make sure there are no leading spaces.

                validString = securityCode.TrimStart();
                // A non-zero compare means TrimStart removed something, so the code began with
                // whitespace.
                if (string.Compare(validString, securityCode) != 0)
                    return StringTable.ErrSecurityCodeWhiteSpacesStart;

                // Make sure there are no trailing spaces.

                validString = validString.TrimEnd();
                // validString now equals the code trimmed at both ends, so a mismatch here can
                // only come from trailing whitespace.
                if (string.Compare(validString, securityCode) != 0)
                    return StringTable.ErrSecurityCodeWhiteSpacesEnd;

                #endregion

                #region Prohibit any embedded control characters

                // Both ends were already checked, so this catches only carriage returns or line
                // feeds inside the code.
                if (validString.IndexOfAny(new[] { '\r', '\n' }) != -1)
                    return StringTable.ErrSecurityCodeCanNotContainLF;

                #endregion

                // All good.
                return string.Empty;
            }
            #endregion
            #region Properties
            #region IEncryptionContext

            /// <summary>
            /// This is a minimum password length which may be enforced by the encryption type employed.
            /// </summary>

            public int MinPasswordLength
            {
                // Fixed at 4 characters. GenerateKeyCore produces no key from a shorter password.
                get { return 4; }
            }

            #endregion

            /// <summary>
            /// The list of project items.
            /// </summary>

            public IEnumerable<ProgramEntry> Entries
            {
                // Exposes the backing collection of the current source project's entries;
                // FillEntries clears and refills it.
                get { return _items; }
            }

            /// <summary>
            /// A main window reference.
            /// </summary>

            public IMainWindow MainWindow
            {
                get { return _mw; }
            }

            /// <summary>
            /// The type of key used to encrypt the project.
            /// </summary>

            public PROJECT_ENCRYPTION.KeyType_t ProjectKeyType
            {
                get { return _projectKeyType; }

                set
                {
                    // The key is regenerated before the type notification, so ProjectKey listeners
                    // hear about the new key first.
                    if (value != _projectKeyType)
                    {
                        _projectKeyType = value;

                        GenerateProjectKey();
                        NotifyPropertyChanged("ProjectKeyType");
                    }
                }
            }

            /// <summary>
            /// A key for an encoded project, obtained using the controller's kernel.
            /// </summary>

            public string ProjectKey
            {
                get { return _projectKey; }

                private set
                {
                    // Locked writes are dropped silently, so LockProjectKey has to write the field
                    // directly.
                    if (ProjectKeyLock)
                        return;

                    if (_projectKey != value)
                    {
                        _projectKey = value;
                        NotifyPropertyChanged("ProjectKey");
                    }
                }
            }

            /// <summary>
            /// Whether to cache the generated project key or not for the Live Encryption dialog.
            /// </summary>

            public bool CacheKey
            {
                get { return _cacheKey; }

                set
                {
                    if (_cacheKey != value)
                    {
                        _cacheKey = value;
                        NotifyPropertyChanged("CacheKey");
                    }
                }
            }

            /// <summary>
            /// Private; changed only by LockProjectKey and UnlockProjectKey.
            /// </summary>
            private bool ProjectKeyLock
            {
                get { return _projectKeyLock; }

                set
                {
                    if (_projectKeyLock != value)
                    {
                        _projectKeyLock = value;
                        NotifyPropertyChanged("ProjectKeyLock");
                    }
                }
            }

            /// <summary>
            /// A controller security code.
            /// </summary>

            public string ControllerSecurityCode
            {
                get { return _controllerSecurityCode; }

                set
                {
                    // Validation sets the error first. When the controller key type is selected,
                    // GenerateProjectKey then rewrites the same error with the generation outcome.
                    if (_controllerSecurityCode != value)
                    {
                        _controllerSecurityCode = value;

                        // Check that the security code conforms to the requirements.

                        ControllerSecurityCodeError = ValidateSecurityCode(_controllerSecurityCode);

                        GenerateProjectKey();

                        NotifyPropertyChanged("ControllerSecurityCode");
                    }
                }
            }

            /// <summary>
            /// Controller security code error.
            /// </summary>

            public string? ControllerSecurityCodeError
            {
                get { return _controllerSecurityCodeError; }

                private set
                {
                    if (_controllerSecurityCodeError != value)
                    {
                        _controllerSecurityCodeError = value!;
                        NotifyPropertyChanged("ControllerSecurityCodeError");
                    }
                }
            }

            /// <summary>
            /// OEM security code.
            /// </summary>

            public string OemSecurityCode
            {
                get { return _oemSecurityCode; }

                set
                {
                    // Validates the OEM code. The key changes from this code only when the OEM key
                    // type is selected.
                    if (_oemSecurityCode != value)
                    {
                        _oemSecurityCode = value;

                        // Check that the security code conforms to the requirements.

                        OemSecurityCodeError = ValidateSecurityCode(_oemSecurityCode);

                        GenerateProjectKey();

                        NotifyPropertyChanged("OemSecurityCode");
                    }
                }
            }

            /// <summary>
            /// OEM security code error.
            /// </summary>

            public string? OemSecurityCodeError
            {
                get { return _oemSecurityCodeError; }

                private set
                {
                    if (_oemSecurityCodeError != value)
                    {
                        _oemSecurityCodeError = value!;
                        NotifyPropertyChanged("OemSecurityCodeError");
                    }
                }
            }

            /// <summary>
            /// User Security Code.
            /// </summary>

            public string UserSecurityCode
            {
                get { return _userSecurityCode; }

                set
                {
                    // Same flow for the user code, which drives the key only under the user key
                    // type.
                    if (_userSecurityCode != value)
                    {
                        _userSecurityCode = value;

                        // Check that the security code conforms to the requirements.

                        UserSecurityCodeError = ValidateSecurityCode(_userSecurityCode);

                        GenerateProjectKey();

                        NotifyPropertyChanged("UserSecurityCode");
                    }
                }
            }

            /// <summary>
            /// Security code error.
            /// </summary>

            public string? UserSecurityCodeError
            {
                get { return _userSecurityCodeError; }

                private set
                {
                    if (_userSecurityCodeError != value)
                    {
                        _userSecurityCodeError = value!;
                        NotifyPropertyChanged("UserSecurityCodeError");
                    }
                }
            }

            /// <summary>
            /// A (master) password to go with the security code
            /// </summary>

            public string Password
            {
                get { return _password; }

                set
                {
                    // The password feeds whichever key type is selected, so any change regenerates
                    // the key.
                    if (_password != value)
                    {
                        _password = value;
                        GenerateProjectKey();

                        NotifyPropertyChanged("Password");
                    }
                }
            }

            /// <summary>
            /// User ID for the encryption-group model. This option is available only if the mixed multi-password model is enabled.
            /// </summary>

            public string? EncryptionGroup
            {
                get { return _encryptionGroup; }

                set
                {
                    // A new group can clash with a group already used in the source project, so
                    // the message is recomputed.
                    if (_encryptionGroup != value)
                    {
                        _encryptionGroup = value!;
                        ValidateEncryptionGroup();
                        NotifyPropertyChanged("EncryptionGroup");
                    }
                }
            }

            /// <summary>
            /// A way of encoding files in an encryption group. It either grays out the encryption-group-related
            /// fields, or enables them, or makes the value mandatory.
            /// </summary>

            public DataFieldMode EncryptionGroupMode
            {
                get { return _encryptionGroupMode; }

                set
                {
                    // The mode decides whether group checks run at all, so the message is
                    // recomputed after the change is announced.
                    if (_encryptionGroupMode != value)
                    {
                        _encryptionGroupMode = value;
                        NotifyPropertyChanged("EncryptionGroupMode");
                        // Trigger re-validation
                        ValidateEncryptionGroup();
                    }
                }
            }

            /// <summary>
            /// An encryption group-related message which may be rendered to the user.
            /// </summary>

            public string EncryptionGroupMessage
            {
                get { return _encryptionGroupMessage; }

                private set
                {
                    if (_encryptionGroupMessage != value)
                    {
                        _encryptionGroupMessage = value;
                        NotifyPropertyChanged("EncryptionGroupMessage");
                    }
                }
            }

            /// <summary>
            /// A severity of the message to the user.
            /// </summary>

            public EncryptionGroupSeverity EncryptionGroupMessageSeverity
            {
                get { return _encryptionGroupMessageSeverity; }

                private set
                {
                    if (_encryptionGroupMessageSeverity != value)
                    {
                        _encryptionGroupMessageSeverity = value;
                        NotifyPropertyChanged("EncryptionGroupMessageSeverity");
                    }
                }
            }

            /// <summary>
            /// A flag indicating whether the package produced by Tools targets a controller that supports
            /// the built-in encryption group function and it has been enabled.
            /// </summary>

            public bool SupportsBuiltInEncryptionGroup
            {
                // True only when the constructor found the built-in key on a connected controller.
                get { return !string.IsNullOrEmpty(_builtInGroup) && !string.IsNullOrEmpty(_builtInPassword); }
            }

            /// <summary>
            /// A flag indicating whether to use the built-in encryption should be
            /// enabled in the UI.
            /// </summary>

            public bool UseBuiltInEncryptionGroup
            {
                // Combined with support on read, so the stored flag can never report true on a
                // controller without the built-in group.
                get { return SupportsBuiltInEncryptionGroup && _useBuiltInEncryptionGroup; }

                set
                {
                    // A request to turn it on is quietly turned down when unsupported, and then
                    // counts as "off".
                    if (value && !SupportsBuiltInEncryptionGroup)
                        value = false;

                    if (_useBuiltInEncryptionGroup != value)
                    {
                        _useBuiltInEncryptionGroup = value;
                        NotifyPropertyChanged("UseBuiltInEncryptionGroup");

                        // Turning on copies the built-in password and group into the editable
                        // properties, which regenerates the key and revalidates the group. Turning
                        // off clears both, discarding what the user had typed earlier.
                        if (value)
                        {
                            Password = _builtInPassword!;
                            EncryptionGroup = _builtInGroup;
                        }
                        else
                        {
                            Password = string.Empty;
                            EncryptionGroup = string.Empty;
                        }
                    }
                }
            }

            /// <summary>
            /// A feature enable code.
            /// </summary>

            public string FeatureEnableCode
            {
                get { return _featureEnableCode; }

                set
                {
                    if (_featureEnableCode != value)
                    {
                        _featureEnableCode = value;
                        NotifyPropertyChanged("FeatureEnableCode");
                    }
                }
            }

            /// <summary>
            /// The error which occurred on attempt to load the project overa the <see cref="SourceProjectPath"/> property.
            /// </summary>

            public string SourceProjectLoadError
            {
                get { return _sourceProjectLoadError; }
                private set
                {
                    if (_sourceProjectLoadError != value)
                    {
                        _sourceProjectLoadError = value;
                        NotifyPropertyChanged(nameof(SourceProjectLoadError));
                    }
                }
            }

            /// <summary>
            /// A path to the project file which is to be encoded.
            /// </summary>

            public string SourceProjectPath
            {
                get { return _sourceProjectPath; }

                set
                {
                    // The old project is always released before the path changes, so only one
                    // loaded project is held at a time.
                    if (_sourceProjectPath != value)
                    {
                        DisposeProject();

                        _sourceProjectPath = value;
                        // Reset first, so an empty path leaves "no project selected" as the error.
                        SourceProjectLoadError = StringTable.StrNoProjectSelected;

                        if (MainWindow != null && !string.IsNullOrEmpty(_sourceProjectPath))
                        {
                            try
                            {
                                SourceProject = MainWindow.ProjectManager.ReadProject(_sourceProjectPath, ProjectComponent.READ_CONTENTS);

                                // Below Editable mode, a project that already has encrypted items
                                // is rejected. It is released, and the thrown message is caught
                                // just below, so SourceProject ends up null and the error names
                                // the cause.
                                if (SourceProject != null
                                    && ProjectHasProtectedItems(SourceProject))
                                {
                                    DisposeProject();
                                    throw new ApplicationException(StringTable.StrProjectHasAlreadyProtectedItems);
                                }

                                SourceProjectLoadError = string.Empty;
                            }
                            catch (Exception ex)
                            {
                                // Any read or rejection failure becomes the load error instead of
                                // escaping the setter.
                                SourceProjectLoadError = ex.Message;
                            }
                        }

                        NotifyPropertyChanged("SourceProjectPath");

                        // Entries and the group message are rebuilt from whatever project is now
                        // loaded, which may be none.
                        FillEntries();

                        ValidateEncryptionGroup();
                    }
                }
            }

            /// <summary>
            /// The project loaded from the SourceProjectPath property.
            /// </summary>
            
            public IProject? SourceProject
            {
                get { return _sourceProject; }
                // Reference comparison, so only swapping in a different project object notifies
                // listeners.
                protected set 
                {
                    if (!ReferenceEquals(_sourceProject, value))
                    {
                        _sourceProject = value;
                        NotifyPropertyChanged(nameof(SourceProject));
                    }
                }
            }

            /// <summary>
            /// Does nothing when no project is loaded. Otherwise it returns the project to the
            /// manager and clears the reference.
            /// </summary>
            private void DisposeProject()
            {
                if (SourceProject != null && MainWindow != null)
                {
                    MainWindow.ProjectManager.DisposeProject(SourceProject);
                    SourceProject = null;
                }
            }

            /// <summary>
            /// Writes the field directly because the setter ignores writes while locked, so a new
            /// key can be set even when a lock is already in place. The key then stays fixed until
            /// UnlockProjectKey.
            /// </summary>
            public void LockProjectKey(string projectKey)
            {
                _projectKey = projectKey;
                ProjectKeyLock = true;
                NotifyPropertyChanged(nameof(ProjectKey));
            }

            /// <summary>
            /// Regenerates right away, so the key again reflects the current code, password and key
            /// type.
            /// </summary>
            public void UnlockProjectKey()
            {
                ProjectKeyLock = false;
                GenerateProjectKey();
            }

            /// <summary>
            /// A path to the file which is to receive encoded data.
            /// </summary>

            public string DestinationProjectPath
            {
                get { return _destinationProjectPath; }

                set
                {
                    if (_destinationProjectPath != value)
                    {
                        _destinationProjectPath = value;
                        NotifyPropertyChanged("DestinationProjectPath");
                    }
                }
            }

            /// <summary>
            /// Whether the target project expansion directory needs to be cleaned up.
            /// </summary>

            public FolderCleanupMode FolderCleanupMode
            {
                get { return _folderCleanupMode; }

                set
                {
                    if (_folderCleanupMode != value)
                    {
                        _folderCleanupMode = value;
                        NotifyPropertyChanged("FolderCleanupMode");
                    }
                }
            }


            /// <summary>
            /// Checks whether the specified project contains items encrypted with the same keys,
            /// but only if the mixed multi-password scenario is implemented.
            /// </summary>

            private bool CheckForSameEncryptionGroups(IProject project)
            {
                // This relies on the mode order: modes below Editable never allow encrypted items,
                // so there is nothing to compare.
                if (EncryptionGroupMode < DataFieldMode.Editable)
                    return false;

                if (!string.IsNullOrWhiteSpace(EncryptionGroup))
                {
                    foreach (IProjectItem item in project.Items)
                    {
                        if (item.IsItemEncrypted && string.Compare(item.EncryptionGroup, EncryptionGroup, ignoreCase: true) == 0)
                            return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Determines whether the project has already protected files.
            /// </summary>

            private bool ProjectHasProtectedItems(IProject project)
            {
                // In Editable or Required mode, already encrypted items are allowed, so projects
                // can hold several groups.
                if (EncryptionGroupMode >= DataFieldMode.Editable)
                    return false;

                // Reached only below Editable mode. A single encrypted item is enough to refuse
                // the project.
                foreach (IProjectItem item in project.Items)
                {
                    if (item.IsItemEncrypted)
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Validates the project to see if it is good to be encrypted.
            /// </summary>
            /// <returns>Error message or an empty string if no errros were encountered.</returns>

            public string ValidateProject(IProject project)
            {
                // Runs the checks without the duplicate-group check.
                return ValidateProject(project, false);
            }

            /// <summary>
            /// Sets EncryptionGroupMessage and its severity, which are cleared to None and empty
            /// when no rule applies or the mode is below Editable. The Required-but-blank error and
            /// the duplicate-group warning cannot both fire, because the duplicate check needs a
            /// non-blank group.
            /// </summary>
            public void ValidateEncryptionGroup()
            {
                string message = string.Empty;
                EncryptionGroupSeverity severity = EncryptionGroupSeverity.None;

                if (EncryptionGroupMode >= DataFieldMode.Editable)
                {
                    if (EncryptionGroupMode >= DataFieldMode.Required 
                        && !UseBuiltInEncryptionGroup
                        && string.IsNullOrWhiteSpace(EncryptionGroup))
                    {
                        message = StringTable.StrEncryptionAuthorityCannotBeEmpty;
                        severity = EncryptionGroupSeverity.Error;
                    }

                    if (SourceProject != null && CheckForSameEncryptionGroups(SourceProject))
                    {
                        message = StringTable.ErrGroupNameAlreadyExistsUseSamePassword;
                        severity = EncryptionGroupSeverity.Warning;
                    }
                }

                // Severity is set before the message, so a listener reacting to the message
                // already sees the matching severity.
                EncryptionGroupMessageSeverity = severity;
                EncryptionGroupMessage = message;
            }

            /// <summary>
            /// Validates the project to see if it is good to be encrypted.
            /// </summary>
            /// <returns>Error message or an empty string if no errros were encountered.</returns>

            public string ValidateProject(IProject project, bool checkForSameUserID)
            {
                // Don't let encrypt an already protected project.

                if (ProjectHasProtectedItems(project))
                    return StringTable.StrProjectHasAlreadyProtectedItems;

                // The duplicate-group check is opt-in. EncryptProject enables it; the one-argument
                // overload does not.
                if (checkForSameUserID)
                {
                    // Don't let encrypt if any of the project items already have a User ID tag.
                    // in the selected items.

                    if (CheckForSameEncryptionGroups(project))
                        return StringTable.ErrGroupNameAlreadyExists;
                }

                // If we are encrypting in-place, then no additional validation is neeeded.
                // Because the source path already has been checked to validly contain a project.

                if (string.Compare(project.FileName, DestinationProjectPath, true) == 0)
                    return StringTable.StrSelectDifferentSourceProject;

                // An empty string means the project passed every check.
                return string.Empty;
            }

            /// <summary>
            /// Removes the items and saves the project under a different name (Save As)
            /// </summary>

            public void EncryptProject()
            {
                // The whole body runs through CancelableOperation in the UI context. Without a
                // destination path or a loaded project, nothing is done.
                CancelableOperation.ExecuteInUIContext((ICommunicationsContext oc) =>
                {
                    if (!string.IsNullOrEmpty(DestinationProjectPath)
                        && SourceProject != null
                        && SourceProject.IsProject)
                    {
                        // Verify the source project

                        string error = ValidateProject(SourceProject, checkForSameUserID: true);

                        // Validation failures are raised as exceptions, so nothing is written when
                        // a check fails.
                        if (!string.IsNullOrEmpty(error))
                            throw new ApplicationException(error);

                        // Refuses a destination that is the project open in the main window,
                        // comparing paths without case.
                        if (MainWindow.Project.IsProject && string.Compare(DestinationProjectPath, MainWindow.Project.FileName, true) == 0)
                            throw new ApplicationException(StringTable.StrNotPossibleToOverwriteProject);

                        try
                        {
                            const ProjectComponent projectDepth = ProjectComponent.READ_CONTENTS;

                            // The unchanged project is written to the destination first.
                            // Protection and removal then work on that saved project, which is
                            // saved again at the end.
                            MainWindow.ProjectManager.SaveProjectAs(SourceProject, DestinationProjectPath, projectDepth, 
                                                                    FolderCleanupMode.None, 
                                                                    true, 
                                                                    true);

                            // Protect the items which were requested to be encrypted,
                            FileEncryptionService service = new FileEncryptionService(null) { Overwrite = true };

                            // Built-in credentials come straight from the fields. Otherwise the
                            // user's Password and EncryptionGroup are used.
                            if (UseBuiltInEncryptionGroup)
                            {
                                service.Password = _builtInPassword;
                                service.EncryptionGroup = _builtInGroup;
                            }
                            else
                            {
                                service.Password = Password;
                                service.EncryptionGroup = EncryptionGroup;
                            }

                            // The protection pass runs over all entries before any are removed. An
                            // entry marked for encryption but not selected is protected and then
                            // removed.
                            foreach (ProgramEntry entry in Entries)
                            {
                                if (entry.MarkForEncryption)
                                    SourceProject.ProtectItem(entry.Program, service);
                            }
                            // remove items which were not selected
                            foreach (ProgramEntry entry in Entries)
                            {
                                if (!entry.IsSelected)
                                    SourceProject.RemoveItem(entry.Program, true);
                            }

                            MainWindow.ProjectManager.SaveProject(SourceProject, projectDepth, true, true);
                        }
                        finally
                        {
                            // In case something failed, we want the source project to be repopulated.
                            string path = SourceProjectPath;
                            // Clearing the field makes the setter treat the same path as new, so
                            // the source project is read again and Entries rebuilt, even after a
                            // failure.
                            _sourceProjectPath = string.Empty;
                            SourceProjectPath = path;
                        }
                    }
                });
            }

            private void SubscribeHandlers(ProgramEntry item)
            {
                foreach (PropertyChangedEventHandler h in _itemHandlers)
                    item.PropertyChanged += h;
            }

            /// <summary>
            /// Detaches first, so a handler is never attached twice to the same entry. It attaches
            /// only when a project is loaded.
            /// </summary>
            private void SubscribeHandlers()
            {
                UnsubscribeHandlers();

                if (SourceProject != null)
                {
                    foreach (ProgramEntry item in Entries)
                        SubscribeHandlers(item);
                }
            }

            private void UnsubscribeHandlers(ProgramEntry item)
            {
                foreach (PropertyChangedEventHandler h in _itemHandlers)
                    item.PropertyChanged -= h;
            }

            /// <summary>
            /// Works on the current entries, so it must run before _items is cleared, as
            /// FillEntries does.
            /// </summary>
            private void UnsubscribeHandlers()
            {
                foreach (ProgramEntry item in Entries)
                    UnsubscribeHandlers(item);
            }

            /// <summary>
            /// Order matters: detach handlers from the old entries, clear, add one entry per item
            /// that FillEntryFilter accepts, then attach handlers to the new entries.
            /// </summary>
            protected virtual void FillEntries()
            {
                UnsubscribeHandlers();

                _items.Clear();
                
                if (SourceProject != null)
                {
                    foreach (IProjectItem? item in SourceProject.Items)
                    {
                        if (FillEntryFilter(item!))
                        {
                            ProgramEntry entry = new ProgramEntry(item!);
                            _items.Add(entry);
                        }
                    }
                }

                SubscribeHandlers();
            }

            /// <summary>
            /// The default accepts every item. Subclasses override it to limit which items become
            /// entries.
            /// </summary>
            protected virtual bool FillEntryFilter(IProjectItem item)
            {
                return true;
            }

            /// <summary>
            /// Both Dispose and the finalizer route here, and both release the loaded project if
            /// one is still held.
            /// </summary>
            protected virtual void OnDispose(bool isDisposing)
            {
                if (_sourceProject != null)
                {
                    MainWindow.ProjectManager.DisposeProject(_sourceProject);
                    _sourceProject = null;
                }
            }
            
            /// <summary>
            /// A handler already registered is ignored. A new one is attached to every current
            /// entry through a full resubscribe.
            /// </summary>
            public void RegisterProjectItemEventHandler(PropertyChangedEventHandler handler)
            {
                if (!_itemHandlers.Contains(handler))
                {
                    _itemHandlers.Add(handler);
                    SubscribeHandlers();
                }
            }
            
            /// <summary>
            /// Detaches everything, drops the handler, then reattaches the rest. An unknown handler
            /// just leaves the subscriptions as they were.
            /// </summary>
            public void UnregisterProjectItemEventHandler(PropertyChangedEventHandler handler)
            {
                UnsubscribeHandlers();
                _itemHandlers.Remove(handler);
                SubscribeHandlers();
            }

            public void Dispose()
            {
                OnDispose(true);
                // Stops the finalizer from running OnDispose a second time.
                GC.SuppressFinalize(this);
            }

            #endregion
            #endregion
            #region Destruction
            
            ~ProjectEncryptor()
            {
                OnDispose(false);
            }

            #endregion
    }

    /// <summary>
    /// Maps arbitrary keys to item encryptors. Lookups search the values, not the keys.
    /// </summary>
    public class ProjectEncrytionRegistry : Dictionary<object, IProjectItemEncryptor>
    {
        /// <summary>
        /// Scans the values in dictionary order and returns the first whose InputType equals the
        /// item's descriptor by ==. It returns null when none match.
        /// </summary>
        public IProjectItemEncryptor? FindEncryptorFor(IProjectItem item)
        {
            // Look for a suitable encryptor.
            foreach (IProjectItemEncryptor encoder in Values)
            {
                if (encoder.InputType == item.Descriptor)
                {
                    return encoder;
                }
            }

            return null;
        }
    }
}
