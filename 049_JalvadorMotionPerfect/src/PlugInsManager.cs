/*
 * Finds, loads and tracks plug-in assemblies from a system folder beside the main assembly and
 * from a per-user app-data folder, and keeps their state as an XML string in application settings.
 * The constructor works in a fixed order: it reads the saved XML, applies the pending install,
 * update and remove actions recorded there to the folders on disk, and empties the staging folder.
 * It then scans both roots, loads the highest file version of each same-named dll, and writes the
 * refreshed XML back. LoadPlugin unpacks a zip into the staging folder and probes it in a separate
 * AppDomain. AddPlugin, RemovePlugin and RestorePlugin only mark pending actions on PlugInInfo
 * entries, which CreateXmlConfig serializes so the next start carries them out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Windows.Native;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using System.Collections.Specialized;
using System.ComponentModel;
using Jalvador.BaseLib;

#nullable enable

namespace Jalvador.MotionPerfect
{
    // Holds all loaded plug-ins
    internal class PlugInsManager : IEnumerable<PlugInsManager.PlugInInfo>, INotifyCollectionChanged
    {
        /// <summary>
        /// Relative Location values in the saved XML are resolved against one of these two roots,
        /// chosen by the plug-in's system flag; the constructor scans both.
        /// </summary>
        private static readonly string s_MPUserPlugInsSubFolder = Path.Combine(AppFolders.s_AppDataAbsFolder, "PlugIns");
        private static readonly string s_MPSystemPlugInsSubFolder = Path.Combine(AppFolders.s_MainAssemblyFolder, "PlugIns");
        /// <summary>
        /// The trailing backslash makes each Uri a directory base, so MakeRelativeUri gives a path
        /// inside it. For example, root ...\PlugIns\ and file ...\PlugIns\Vendor\A.dll give
        /// "Vendor/A.dll" rather than a path starting at "PlugIns/".
        /// </summary>
        private static readonly Uri uriSystemPlugInsSubFolder = new Uri(s_MPSystemPlugInsSubFolder + "\\");
        private static readonly Uri uriUserPlugInsSubFolder = new Uri(s_MPUserPlugInsSubFolder + "\\");

        /// <summary>
        /// These names are written as XML elements and attributes by CreateXmlConfig and matched
        /// when reading the setting back, so renaming any of them leaves the earlier saved entries
        /// unmatched. Several are also used as PropertyChanged names.
        /// </summary>
        public const string _keyPlugInsConfig = "PlugInsConfig";
        public const string _keyPlugIn = "PlugIn";
        public const string _keyClass = "Class";
        public const string _keyLocation = "Location";
        public const string _keyIsSystem = "IsSystem";
        public const string _keyIsUsed = "IsUsed";
        public const string _keyInstallAction = "InstallAction";
        public const string _keyInstallPath = "InstallPath";
        public const string _keyIsIcompatible = "IsIncompatible";

        private const string s_PlugInsFolderName = "PlugIns";
        private const string s_PlugInUpdatesFolderName = "PlugInUpdates";
        /// <summary>
        /// LoadPlugin unpacks each archive into its own random subfolder here, and the constructor
        /// deletes this whole folder on start.
        /// </summary>
        private static readonly string s_MPUserPlugInsUpdateSubFolder = Path.Combine(AppFolders.s_AppDataAbsFolder, s_PlugInUpdatesFolderName);

        // Just a date holder when doing reflection
        // because we can't pass external types when 
        // we try to create an instance in another AppDomain 
        private class PluginModule
        {
            public bool IsSystem { get; private set; }
            public string Path { get; private set; }
            public Version FileVersion { get; private set; }

            public PluginModule(bool isSystem, string path)
            {
                IsSystem = isSystem;
                Path = path;
                try
                {
                    var name = FileVersionInfo.GetVersionInfo(Path).FileVersion;

                    FileVersion = new Version(name);
                }
                catch (Exception)
                {
                    FileVersion = new Version(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// One entry per plug-in type that was loaded or staged. It carries the assembly and type
        /// identity, display texts, the user's IsUsed choice and any pending install action, and it
        /// raises PropertyChanged only when a value actually changes.
        /// </summary>
        internal class PlugInInfo : MarshalByRefObjectWithInfiniteLeasing, INotifyPropertyChanged
        {
            private string _relativePath = string.Empty;

            public string RelativePath
            {
                get
                {
                    // Derived lazily from AssemblyLocation against the system or user root and
                    // then cached. Staged entries get it from the constructor instead, because
                    // their dll lies in the staging folder, where this derivation would return the
                    // full path.
                    if (string.IsNullOrEmpty(_relativePath))
                    {
                        _relativePath = GetRelativePath(AssemblyLocation, IsSystem);
                    }
                    return _relativePath;
                }
            }

            public string AssemblyLocation { get; private set; }
            public string AssemblyFileName { get; private set; }

            private string? _assemblyFileVersion = string.Empty;

            public string AssemblyFileVersion
            {
                get
                {
                    // A non-empty version is cached after the first read; a null or empty version
                    // is read again on each call. On failure the error is logged and the localized
                    // unknown text is cached and shown instead.
                    if (!string.IsNullOrEmpty(_assemblyFileVersion)) { return _assemblyFileVersion; }

                    try
                    {
                        _assemblyFileVersion = FileVersionInfo.GetVersionInfo(AssemblyLocation).FileVersion;
                    }
                    catch (Exception exc)
                    {
                        Logger.LogMessage(LogMessageType.Error, exc.Message, exc);

                        _assemblyFileVersion = StringTable.Str_unknown;
                    }

                    return _assemblyFileVersion;
                }
            }

            public IEnumerable<AssemblyInfo> DependantAssemblies { get; private set; }
            public string InfoTypeName { get; private set; }
            public string FriendlyName { get; private set; }
            public string Description { get; private set; }
            public IPlugInInfo? Instance { get; private set; }

            private bool _isUsed;
            public bool IsUsed
            {
                get => _isUsed;
                set
                {
                    if (_isUsed != value)
                    {
                        // An incompatible plug-in can't be switched on. For example, with
                        // IsIncompatible true, setting true on a false value stores false, yet
                        // still raises the notification because the requested value differed.
                        _isUsed = value && !IsIncompatible;
                        NotifyPropertyChanged(_keyIsUsed);
                    }
                }
            }

            private bool _isLoaded;
            /// <summary>
            /// Set only once, from IsUsed at construction, so it records whether the plug-in was
            /// active in this session even after the user toggles IsUsed.
            /// </summary>
            public bool IsLoaded { get => _isLoaded; }

            private bool _isSystem = true;

            public bool IsSystem
            {
                get => _isSystem;
                private set
                {
                    if (_isSystem != value)
                    {
                        _isSystem = value;
                        NotifyPropertyChanged(_keyIsSystem);
                    }
                }
            }

            private InstallAction _action;

            public InstallAction Action
            {
                get => _action;
                set
                {
                    if (_action != value)
                    {
                        _action = value;
                        NotifyPropertyChanged(nameof(Action));
                    }
                }
            }

            string? _installPath = string.Empty;

            public string? InstallPath
            {
                get => _installPath;
                set
                {
                    if (_installPath != value)
                    {
                        _installPath = value;
                        NotifyPropertyChanged(_keyInstallPath);
                    }
                }
            }

            string? _installSource = string.Empty;
            public string? InstallSource
            {
                get => _installSource;
                set
                {
                    if (_installSource != value)
                    {
                        _installSource = value;
                        NotifyPropertyChanged(nameof(InstallSource));
                    }
                }
            }

            private bool _isIncompatible;

            public bool IsIncompatible
            {
                get => _isIncompatible;
                private set
                {
                    if (_isIncompatible != value)
                    {
                        _isIncompatible = value;
                        NotifyPropertyChanged(_keyIsIcompatible);
                    }
                }
            }

            private List<ExceptionInfo> _loadExceptions = new List<ExceptionInfo>();
            public IEnumerable<ExceptionInfo> LoadExceptions { get => _loadExceptions; }

            /// <summary>
            /// A null exception is not stored, but markIncompatible still takes effect. Nothing in
            /// this class clears IsIncompatible once it is set.
            /// </summary>
            public void AddLoadException(ExceptionInfo? ex, bool markIncompatible)
            {
                if (ex != null)
                {
                    _loadExceptions.Add(ex);
                }

                if (markIncompatible)
                {
                    IsIncompatible = true;
                }
            }

            // For plugIns that are loaded
            public PlugInInfo(IPlugInInfo instance, bool isUsed,
                                        bool isSystem, bool isIncompatible,
                                        ExceptionInfo? loadException) :
                this(instance.GetType().Assembly.Location,
                     instance.GetType().FullName!,
                     instance.DependantAssemblies,
                     instance.FriendlyName,
                     instance.Description,
                     instance, isUsed, isSystem, isIncompatible, string.Empty, loadException)
            {

            }

            // For plugIns that can't be loaded
            public PlugInInfo(string assemblyLocation,
                                string pluginInfoType,
                                string friendlyName,
                                string description,
                                string relativePath,
                                ExceptionInfo? loadExcetion) :
                this(assemblyLocation, pluginInfoType, null, friendlyName, description, null, true, false, false, relativePath, loadExcetion)
            {

            }

            /// <summary>
            /// Both public constructors end here. IsIncompatible is assigned first so that the
            /// IsUsed setter sees it, and the instance is dropped for incompatible types. The
            /// staged-plug-in constructor passes isUsed true and isSystem false, so a staged entry
            /// counts as a used user plug-in.
            /// </summary>
            private PlugInInfo(string assemblyLocation,
                               string pluginInfoType,
                               IEnumerable<AssemblyInfo>? dependentAssemblies,
                               string friendlyName,
                               string description,
                               IPlugInInfo? instance,
                               bool isUsed,
                               bool isSystem,
                               bool isIncompatible,
                               string relativePath,
                               ExceptionInfo? loadException)
            {
                IsIncompatible = isIncompatible;
                Instance = isIncompatible ? null : instance;
                FriendlyName = friendlyName;
                Description = description;
                AssemblyLocation = assemblyLocation;
                AssemblyFileName = Path.GetFileName(AssemblyLocation);
                InfoTypeName = pluginInfoType;
                // Null for staged plug-ins, which have no instance to ask.
                DependantAssemblies = dependentAssemblies!;
                // Masked here as well as in the setter. Because the field starts false, isUsed
                // false causes no assignment and no notification.
                IsUsed = isUsed && !isIncompatible;
                IsSystem = isSystem;
                _relativePath = relativePath;
                // Copies the already masked IsUsed, so incompatible entries are never reported as
                // loaded.
                _isLoaded = IsUsed;

                // Passing IsIncompatible sets it again, which is already true at this point and so
                // raises no second notification.
                AddLoadException(loadException, IsIncompatible);
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            private void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Entries added while the constructor runs raise no CollectionChanged, since no handler
        /// can be attached yet. The later AddPlugin, RemovePlugin and ClearPendingInstallActions
        /// raise it with the item and its index.
        /// </summary>
        private List<PlugInInfo> _plugIns = new List<PlugInInfo>();   // Is created just ones.

        #region Ctor
        public PlugInsManager()
        {
            // User plugIns are in user/application folder
            DirectoryInfo sysPluginDirRoot = new DirectoryInfo(s_MPSystemPlugInsSubFolder);
            DirectoryInfo usrPluginDirRoot = new DirectoryInfo(s_MPUserPlugInsSubFolder);

            // Materialized into a list so ApplyInstallActions can drop entries from it, and
            // LoadModules then matches only what is left.
            var lxePlugins = ParseXmlConfig().ToList();

            // Must run before the scan, so copied-in updates and deleted plug-in folders are
            // reflected in what gets loaded.
            ApplyInstallActions(lxePlugins);

            //try to remove temporary files if someone didn't wanted to restart MP
            try
            {
                // Discards extractions from LoadPlugin calls whose pending action was never
                // applied or was already applied. A failure to delete is ignored so that startup
                // goes on.
                DirectoryCopy.DeleteDirectoryRecursive(s_MPUserPlugInsUpdateSubFolder);
            }
            catch (Exception)
            {
            }

            // Keyed by dll file name, so copies of the same file in the user root, the system root
            // or different subfolders compete, and LoadModules keeps one of them.
            var modules = new Dictionary<string, List<PluginModule>>();

            if (usrPluginDirRoot.Exists)
            {
                // The user root is added first, which decides ties in LoadModules' version
                // comparison in favour of the user copy.
                TraverseDirectory(usrPluginDirRoot, false, modules);
            }

            if (sysPluginDirRoot.Exists)
            {
                TraverseDirectory(sysPluginDirRoot, true, modules);
            }

            // Load
            LoadModules(modules, lxePlugins);

            // Create Xml configuration
            var newSettings = CreateXmlConfig().ToString();
            // Settings are saved only when the XML differs. The new XML lists only the entries
            // loaded in this session, so saved entries whose dll is gone are dropped.
            if (Properties.Settings.Default.PlugInsConfig != newSettings)
            {
                Properties.Settings.Default.PlugInsConfig = newSettings;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Returns true with sameFileFound at once when a pending Install or Update entry already
        /// uses this archive path as its source, so the same archive isn't unpacked twice.
        /// Otherwise it unpacks the archive, probes candidate dlls and reports the first accepted
        /// one through the out values. The unpacked files stay in the staging folder for AddPlugin
        /// to reference.
        /// </summary>
        public bool LoadPlugin(string path,
                               out bool sameFileFound,
                               out PlugInInfo? existingPlugin,
                               out string assemblyLocation,
                               out string relativeLocation,
                               out string pluginTypeName,
                               out string friendlyName,
                               out string description)
        {
            sameFileFound = false;
            existingPlugin = null;
            assemblyLocation = relativeLocation = pluginTypeName = friendlyName = description = string.Empty;

            // first done slowly to check if same file already loaded to prevent extracting same file 
            foreach (var plugin in _plugIns)
            {
                if (plugin.Action == PlugInsManager.InstallAction.Install || plugin.Action == PlugInsManager.InstallAction.Update)
                {
                    if (plugin.InstallSource == path)
                    {
                        sameFileFound = true;
                        return true;
                    }
                }
            }

            // variables need to be reseted inside outer method,because multiple calls of this method with different file can happen
            string relativeLocationArg = string.Empty;
            string pluginTypeNameArg = string.Empty;
            string friendlyNameArg = string.Empty;
            string descriptionArg = string.Empty;
            string assemblyLocationArg = string.Empty;
            PlugInsManager.PlugInInfo? existingPluginArg = null;

            // The lambda's true or false becomes success. Everything inside runs through
            // CancelableOperation with a fresh communications context.
            bool success = CancelableOperation.ExecuteWithResultInThread((SimpleCommunicationsContext oc) =>
            {
                // The progress state pushed here is popped in the finally, so the caller's
                // progress display comes back even when unpacking or probing throws.
                var progressState = CancelableOperation.Progress.PushState();
                try
                {
                    CancelableOperation.Progress.Percentage = 0;
                    CancelableOperation.Progress.IsIndeterminate = false;
                    CancelableOperation.Progress.IsVisible = true;
                    CancelableOperation.Progress.LogMessage(StringTable.TitleExtractingPlugin);
                    if (!Directory.Exists(s_MPUserPlugInsUpdateSubFolder))
                    {
                        Directory.CreateDirectory(s_MPUserPlugInsUpdateSubFolder);
                    }

                    //extract zip
                    var tempPath = Path.Combine(s_MPUserPlugInsUpdateSubFolder, Path.GetRandomFileName());
                    // Each progress event from the zip library sets the progress bar to its
                    // percent complete.
                    var zipFE = new FastZip(new FastZipEvents()
                    {
                        
                        Progress = new ProgressHandler((pSender, pArgs) =>
                        {
                            CancelableOperation.Progress.Percentage = (double)pArgs.PercentComplete;
                        })
                    });
                    // Extracts everything, overwriting existing files, with no confirm delegate,
                    // no file or directory filter, and without restoring timestamps.
                    zipFE.ExtractZip(path, tempPath, FastZip.Overwrite.Always, null, null, null, false);

                    //check if plugins are in that zip
                    var diContent = Directory.GetDirectories(tempPath);
                    foreach (var subDir in diContent)
                    {
                        var dllPaths = Directory.GetFiles(subDir, "*.MPPlugIn.dll");

                        foreach (var dllPath in dllPaths)
                        {
                            // Relative to the extraction folder, tempPath\Vendor\X.dll gives
                            // "Vendor\X.dll". This matches the RelativePath form of installed
                            // plug-ins, so a hit identifies an update of an existing plug-in.
                            relativeLocationArg = GetRelativePath(dllPath, tempPath);

                            //found dll type which is already our plugin, terminate loop
                            foreach (var plugInInfo in _plugIns)
                            {
                                // The break leaves only this search; the dll is still probed
                                // below.
                                if (plugInInfo.RelativePath == relativeLocationArg)
                                {
                                    existingPluginArg = plugInInfo;
                                    break;
                                }
                            }

                            AppDomain? appDomain = null;
                            try
                            {
                                // The candidate is probed in a separate AppDomain, so its assembly
                                // is not loaded into the main domain and is released by Unload.
                                // The loader type is created from its own assembly file and used
                                // through the unwrapped proxy.
                                appDomain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName);

                                var proxy = appDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(AssemblyTypeLoader)).Location,
                                                                                 typeof(AssemblyTypeLoader).FullName) as AssemblyTypeLoader;
                                // The first dll the loader accepts ends the whole search with
                                // true, and later dlls in the archive are not examined.
                                if ((proxy != null) && (proxy.LoadAssembly(dllPath, out pluginTypeNameArg, out friendlyNameArg, out descriptionArg)))
                                {
                                    assemblyLocationArg = dllPath;
                                    return true;
                                }
                            }
                            finally
                            {
                                try
                                {
                                    // Runs on every path out of the try, including the early
                                    // return true.
                                    AppDomain.Unload(appDomain);
                                }
                                catch (Exception exc)
                                {
                                    Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    CancelableOperation.Progress.PopState(progressState);
                }

                // Reached when no dll in the archive was accepted.
                return false;
            }, new SimpleCommunicationsContext(), 500);

            // set piped args to out before release
            relativeLocation = relativeLocationArg;
            pluginTypeName = pluginTypeNameArg;
            friendlyName = friendlyNameArg;
            description = descriptionArg;
            assemblyLocation = assemblyLocationArg;
            existingPlugin = existingPluginArg;

            return success;
        }

        /// <summary>
        /// Takes the values LoadPlugin returned. A new plug-in gets a fresh entry marked Install.
        /// An existing entry at a different location is either marked Update with the staged dll
        /// or, when it is itself a pending install, replaced by a new install entry. An existing
        /// entry at the same location is left as it is.
        /// </summary>
        public void AddPlugin(string installSource, PlugInInfo? existingPlugin, string assemblyLocation, string relativeLocation, string pluginTypeName, string friendlyName, string description)
        {
            if (existingPlugin != null)
            {
                if (existingPlugin.AssemblyLocation != assemblyLocation)
                {
                    // Installed plug-ins keep their entry and only point at the staged files,
                    // which the next start copies over their folder.
                    if (existingPlugin.Action != InstallAction.Install)
                    {
                        existingPlugin.Action = InstallAction.Update;
                        existingPlugin.InstallPath = assemblyLocation;
                        existingPlugin.InstallSource = installSource;
                    }
                    else
                    {
                        // RemovePlugin drops a pending-Install entry from the list outright. The
                        // recursive call passes null, so it always takes the new-entry branch and
                        // can't recurse again.
                        RemovePlugin(existingPlugin);
                        AddPlugin(installSource, null, assemblyLocation, relativeLocation, pluginTypeName, friendlyName, description);
                    }
                    return;
                }
            }
            else
            {
                // Uses the staged-plug-in constructor, so the entry has no instance, is used, and
                // is not a system plug-in.
                var loadedSystemPlugIn = new PlugInInfo(assemblyLocation, pluginTypeName, friendlyName, description, relativeLocation, null);
                loadedSystemPlugIn.Action = InstallAction.Install;
                loadedSystemPlugIn.InstallPath = assemblyLocation;
                loadedSystemPlugIn.InstallSource = installSource;
                _plugIns.Add(loadedSystemPlugIn);

                if (CollectionChanged != null)
                {
                    // The index is looked up after Add, so it is the position of the new last
                    // element.
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, loadedSystemPlugIn, _plugIns.IndexOf(loadedSystemPlugIn)));
                }
            }
        }

        /// <summary>
        /// System plug-ins are never touched. User plug-ins that are installed or waiting for an
        /// update are only marked Remove, so their folder is deleted at the next start. Entries
        /// with any other action, such as a pending Install, are taken out of the list at once,
        /// with the index captured before removal.
        /// </summary>
        public void RemovePlugin(PlugInInfo plugin)
        {
            if (!plugin.IsSystem)
            {
                switch (plugin.Action)
                {
                    case InstallAction.None:
                    case InstallAction.Update:
                        plugin.Action = InstallAction.Remove;
                        break;
                    default:
                        var index = _plugIns.IndexOf(plugin);
                        _plugIns.Remove(plugin);
                        if (CollectionChanged != null)
                        {
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, plugin, index));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reverts a pending Update or Remove to None and clears the staged paths. Pending installs
        /// are left as they are and are withdrawn through RemovePlugin instead.
        /// </summary>
        public void RestorePlugin(PlugInInfo plugin)
        {
            switch (plugin.Action)
            {
                case InstallAction.Update:
                case InstallAction.Remove:
                    plugin.Action = InstallAction.None;
                    plugin.InstallPath = string.Empty;
                    plugin.InstallSource = string.Empty;
                    break;
            }
        }

        #region Modifying plugins

        /// <summary>
        /// Loops over a copy because entries are removed from lxePlugins inside the loop. An entry
        /// whose action throws is dropped, so LoadModules finds no saved IsUsed for that plug-in
        /// and uses its default.
        /// </summary>
        private void ApplyInstallActions(IList<XElement> lxePlugins)
        {
            foreach (var xeP in lxePlugins.ToList())
            {
                try
                {
                    // A missing attribute counts as None.
                    var installAction = xeP.GetAttributeValueOrDefault<InstallAction>(_keyInstallAction, InstallAction.None);

                    if (installAction == InstallAction.Install)
                    {
                        PluginInstall(xeP);
                    }
                    else if (installAction == InstallAction.Update)
                    {
                        PluginUpdate(xeP);
                    }
                    else if (installAction == InstallAction.Remove)
                    {
                        PluginRemove(xeP);
                        // Dropped so LoadModules finds no saved entry for the deleted plug-in.
                        lxePlugins.Remove(xeP);
                    }
                }
                catch (Exception)
                {
                    lxePlugins.Remove(xeP);
                    continue;
                }
            }
        }

        /// <summary>
        /// InstallPath holds the staged dll, so its directory, for example staging\random\Vendor,
        /// is copied into the directory of Location and then deleted. The XML attributes are then
        /// reset so the element no longer carries the action.
        /// </summary>
        private void PluginInstall(XElement plugin)
        {
            string install_path = Path.GetDirectoryName(plugin.GetAttributeValueOrDefault<string>(_keyInstallPath, string.Empty)!)!;
            // Location is always resolved against the user root, whatever IsSystem says.
            string plugin_location = Path.GetDirectoryName(GetAbsolutePath(plugin.GetAttributeValueOrDefault<string>(_keyLocation, string.Empty)!, false))!;

            if (string.IsNullOrEmpty(install_path) || string.IsNullOrEmpty(plugin_location))
            {
                // The exception makes ApplyInstallActions drop this entry instead of copying to or
                // deleting a wrong folder.
                throw new ArgumentException();
            }
            DirectoryCopy.CopyDirectory(install_path, plugin_location);
            DirectoryCopy.DeleteDirectoryRecursive(install_path);

            plugin.SetAttributeValue(_keyInstallPath, string.Empty);
            plugin.SetAttributeValue(_keyInstallAction, InstallAction.None);
            plugin.SetAttributeValue(_keyIsSystem, false);
        }

        private void PluginUpdate(XElement plugin)
        {
            string install_path = Path.GetDirectoryName(plugin.GetAttributeValueOrDefault<string>(_keyInstallPath, string.Empty)!)!;
            string plugin_location = Path.GetDirectoryName(GetAbsolutePath(plugin.GetAttributeValueOrDefault<string>(_keyLocation, string.Empty)!, false))!;

            if (string.IsNullOrEmpty(install_path) || string.IsNullOrEmpty(plugin_location))
            {
                throw new ArgumentException();
            }
            // Unlike an install, the old plug-in folder is deleted first, so files that the new
            // version no longer ships don't linger.
            if (Directory.Exists(plugin_location))
            {
                Directory.Delete(plugin_location, true);
            }
            DirectoryCopy.CopyDirectory(install_path, plugin_location);
            DirectoryCopy.DeleteDirectoryRecursive(install_path);

            plugin.SetAttributeValue(_keyInstallPath, string.Empty);
            plugin.SetAttributeValue(_keyInstallAction, InstallAction.None);
            plugin.SetAttributeValue(_keyIsSystem, false);
        }

        /// <summary>
        /// Deletes the whole folder holding the dll, including any other files in it.
        /// </summary>
        private void PluginRemove(XElement plugin)
        {
            string plugin_location = GetAbsolutePath(plugin.GetAttributeValueOrDefault<string>(_keyLocation, string.Empty)!, false);

            if (string.IsNullOrEmpty(plugin_location))
            {
                throw new ArgumentException();
            }

            var dll_path = Path.GetDirectoryName(plugin_location)!;

            if (Directory.Exists(dll_path))
            {
                Directory.Delete(dll_path, true);
            }
        }
        #endregion
        #region Directory traverse and load dll
        private static void AddPluginModule(string moduleName, Dictionary<string, List<PluginModule>> modules, PluginModule module)
        {
            List<PluginModule>? list = null;
            if (!modules.TryGetValue(moduleName, out list))
            {
                list = new List<PluginModule>();
                modules[moduleName] = list;
            }

            list.Add(module);
        }

        /// <summary>
        /// Only dlls directly inside first-level subfolders are collected; files in the root itself
        /// or deeper are not scanned.
        /// </summary>
        private void TraverseDirectory(DirectoryInfo directory, bool system, Dictionary<string, List<PluginModule>> modules)
        {
            //First folder levels are based on plugin developer
            foreach (var subFolder in directory.GetDirectories())
            {
                foreach (var fileToLoad in subFolder.GetFiles("*.MPPlugIn.dll"))
                {
                    AddPluginModule(fileToLoad.Name, modules, new PluginModule(system, fileToLoad.FullName));
                }
            }
        }

        /// <summary>
        /// For each file name one module is chosen and loaded into the current domain. Each
        /// non-abstract IPlugInInfo implementation in it is created with its parameterless
        /// constructor. Its IsUsed is restored from the saved entry with the same type full name
        /// and relative location, or is true when no such entry exists.
        /// </summary>
        private void LoadModules(Dictionary<string, List<PluginModule>> modules, IEnumerable<XElement> lxePlugIns)
        {
            foreach (var key in modules.Keys)
            {
                List<PluginModule>? foundModules = null;
                PluginModule? module = null;
                if (modules.TryGetValue(key, out foundModules))
                {
                    if (foundModules.Count == 0)
                    {
                        continue;
                    }
                    else if (foundModules.Count == 1)
                    {
                        module = foundModules[0];
                    }
                    else
                    {
                        PluginModule? maxModule = null;
                        foreach (var fm in foundModules)
                        {
                            if (maxModule == null)
                            {
                                maxModule = fm;
                            }
                            if (maxModule.FileVersion < fm.FileVersion)
                            {
                                maxModule = fm;
                            }
                        }
                        module = maxModule;
                    }
                }

                Assembly? assembly = null;
                try
                {
                    // Load
                    assembly = Assembly.LoadFrom(module!.Path);

                    IEnumerable<Type>? types = null;
                    ReflectionTypeLoadException? re = null;
                    try
                    {
                        // Where is lazy, so the filter is evaluated during the foreach below.
                        types = assembly.GetTypes().Where((type) => !type.IsAbstract && type.GetInterfaces().Contains(typeof(IPlugInInfo)));
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // Here we are case the file can not be loaded
                        re = ex;

                        // On a partial load failure, Types holds null for the types that failed.
                        // The remaining plug-in types are still created, but as incompatible
                        // entries carrying the exception.
                        types = ex.Types.Where(
                            (t) => (t != null) && (!t.IsAbstract) && (t.GetInterfaces().Contains(typeof(IPlugInInfo))));
                    }

                    foreach (Type type in types!)
                    {
                        // An exception from the plug-in's constructor reaches the outer catch and
                        // skips the rest of this assembly.
                        var pluginInfo = Activator.CreateInstance(type) as IPlugInInfo;
                        if (pluginInfo != null)
                        {
                            // Load
                            var p = lxePlugIns.FirstOrDefault((xeP) =>
                                                        xeP.GetAttributeValueOrDefault<string>(_keyClass, string.Empty) == type.FullName &&
                                                        xeP.GetAttributeValueOrDefault<string>(_keyLocation, string.Empty) == GetRelativePath(module!.Path, module.IsSystem));
                            // Defaults to true, so a plug-in not yet in the settings starts
                            // enabled.
                            bool isUsed = true;
                            if (p != null)
                            {
                                isUsed = p.GetAttributeValueOrDefault<bool>(_keyIsUsed, true);
                            }
                            _plugIns.Add(new PlugInInfo(pluginInfo, isUsed, module.IsSystem, re != null, ExceptionInfo.FromException(re)));
                        }
                        // After a partial load failure, processing ends after the first candidate
                        // type: the rethrow is swallowed by the outer catch.
                        if (re != null)
                        {
                            throw (re).PreserveStack();
                        }
                    }
                }
                catch (Exception)
                {
                }

                if (assembly != null)
                {
                    var count = _plugIns.Count;
                }
            }
        }
        #endregion

        #region Xml Settings
        /// <summary>
        /// Returns an empty sequence when the setting is empty or unparsable, or when the root is
        /// not named PlugInsConfig. Otherwise it returns the PlugIn children as a list, so repeated
        /// enumeration doesn't parse again.
        /// </summary>
        private IEnumerable<XElement> ParseXmlConfig()
        {
            IEnumerable<XElement> plugins = Enumerable.Empty<XElement>();

            if (!string.IsNullOrEmpty(Properties.Settings.Default.PlugInsConfig))
            {
                try
                {
                    var xe = XElement.Parse(Properties.Settings.Default.PlugInsConfig);
                    if (xe.Name == _keyPlugInsConfig)
                    {
                        plugins = xe.Elements(_keyPlugIn).ToList();
                    }
                }
                catch (Exception)
                {
                }
            }

            return plugins;
        }

        /// <summary>
        /// Relative paths made by MakeRelativeUri are escaped, for example a space becomes %20, so
        /// they are unescaped before being combined with the chosen root. Rooted paths are returned
        /// unchanged.
        /// </summary>
        private static string GetAbsolutePath(string path, bool isSystem)
        {
            if (!Path.IsPathRooted(path))
            {
                return Path.Combine(isSystem ? s_MPSystemPlugInsSubFolder : s_MPUserPlugInsSubFolder, Uri.UnescapeDataString(path));
            }
            else
            {
                return path;
            }
        }

        private static string GetRelativePath(string path, bool isSystem)
        {
            return GetRelativePath(path, isSystem ? uriSystemPlugInsSubFolder : uriUserPlugInsSubFolder);
        }

        /// <summary>
        /// A result starting with '.' means the file lies outside the root, for example
        /// "../Other/A.dll", and the full path is returned instead. Otherwise the slashes become
        /// backslashes while escapes such as %20 stay, and GetAbsolutePath reverses them.
        /// </summary>
        private static string GetRelativePath(string path, Uri uri)
        {
            var reltative = uri.MakeRelativeUri(new Uri(path)).ToString();
            if (reltative[0] != '.')
            {
                return reltative.Replace('/', '\\');
            }
            return path;
        }

        private static string GetRelativePath(string path, string root)
        {
            // Adds the trailing backslash so the Uri is treated as a directory base.
            return GetRelativePath(path, new Uri(root.EndsWith(@"\") ? root : root + "\\"));
        }

        /// <summary>
        /// Writes one PlugIn element per entry. InstallAction appears only when it is not None, and
        /// InstallPath only for Install or Update with a non-empty path; the null attributes are
        /// skipped by XElement. The next constructor then acts on exactly these pending actions.
        /// </summary>
        internal XElement CreateXmlConfig()
        {
            return new XElement(_keyPlugInsConfig,
                from plugIn in _plugIns
                select new XElement(_keyPlugIn,
                    new XAttribute(_keyClass, plugIn.InfoTypeName),
                    new XAttribute(_keyLocation, plugIn.RelativePath),
                    new XAttribute(_keyIsUsed, plugIn.IsUsed),
                    new XAttribute(_keyIsSystem, plugIn.IsSystem),
                    plugIn.Action != InstallAction.None ? new XAttribute(_keyInstallAction, plugIn.Action) : null,
                    !string.IsNullOrEmpty(plugIn.InstallPath) && (plugIn.Action == InstallAction.Install || plugIn.Action == InstallAction.Update) ? new XAttribute(_keyInstallPath, plugIn.InstallPath!) : null
            )
           );
        }

        /// <summary>
        /// Reloads IsUsed from the saved settings, but only for entries with a matching class and
        /// location whose element has an IsUsed attribute. Other entries keep their current value,
        /// and the setter still masks incompatible ones.
        /// </summary>
        internal void UpdateIsUsedFlags()
        {
            var lxePlugIns = ParseXmlConfig();

            foreach (var plugIn in _plugIns)
            {
                var p = lxePlugIns.FirstOrDefault(
                    (xeP) => xeP.GetAttributeValueOrDefault<string>(_keyClass, string.Empty) == plugIn.InfoTypeName &&
                             xeP.GetAttributeValueOrDefault<string>(_keyLocation, string.Empty) == plugIn.RelativePath &&
                             xeP.Attribute(_keyIsUsed) != null);

                if (p != null)
                {
                    plugIn.IsUsed = p.GetAttributeValueOrDefault<bool>(_keyIsUsed, true);
                }
            }
        }

        /// <summary>
        /// Reverts each entry to the action and install path in its matching saved element. Entries
        /// that were pending Install in memory but are saved with no action are collected and then
        /// removed after the loop, because removing inside the foreach would break the enumeration.
        /// </summary>
        internal void ClearPendingInstallActions()
        {
            List<PlugInInfo> modifiedPlugIns = new List<PlugInInfo>();
            var lxePlugIns = ParseXmlConfig();

            // With no saved entries, nothing is reverted or removed.
            if (lxePlugIns.Any())
            {
                foreach (var plugIn in _plugIns)
                {
                    var p = lxePlugIns.FirstOrDefault(
                        (xeP) => xeP.GetAttributeValueOrDefault<string>(_keyClass, string.Empty) == plugIn.InfoTypeName &&
                                 xeP.GetAttributeValueOrDefault<string>(_keyLocation, string.Empty) == plugIn.RelativePath);

                    if (p != null)
                    {
                        bool wasInstaled = plugIn.Action == InstallAction.Install;

                        var action = p.GetAttributeValueOrDefault<InstallAction>(_keyInstallAction, InstallAction.None);
                        if (action != plugIn.Action)
                        {
                            plugIn.Action = action;
                        }

                        var installPath = p.GetAttributeValueOrDefault<string>(_keyInstallPath, string.Empty);
                        if (installPath != plugIn.InstallPath)
                        {
                            plugIn.InstallPath = installPath;
                        }

                        if (action == InstallAction.None && wasInstaled)
                        {
                            modifiedPlugIns.Add(plugIn);
                        }
                    }
                }
            }

            foreach (var plugIn in modifiedPlugIns)
            {
                var index = _plugIns.IndexOf(plugIn);
                _plugIns.Remove(plugIn);

                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, plugIn, index));
                }
            }
        }
        #endregion
        #endregion

        #region IEnumerator
        /// <summary>
        /// Enumerates the live list, so changing the manager while enumerating throws.
        /// </summary>
        public IEnumerator<PlugInInfo> GetEnumerator()
        {
            return _plugIns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// CreateXmlConfig writes the action into the XML attribute as its enum name, so renaming a
        /// member breaks matching with saved settings.
        /// </summary>
        public enum InstallAction
        {
            None,
            Install,
            Update,
            Remove
        }

        #region INotifyCollectionChanged Members
        /// <summary>
        /// Raised for single-item Add and Remove with the item and its index. No event is raised
        /// for entries loaded during construction.
        /// </summary>
        public event NotifyCollectionChangedEventHandler? CollectionChanged;
        #endregion
    }
}
