/*
 * Manages the per-user settings store of the application. It copies the user config file out and
 * back in, reloads and upgrades every registered settings object and those supplied by plug-ins,
 * and carries settings and data folders forward from earlier installed versions. Version folders
 * are found by scanning the application data root for application folders, then for subfolders
 * whose names parse as four-part versions with _regexVersion. The start-up import calls
 * SettingsNeedImportFromPreviousVersion to choose a source and a target, TargetFolderNameForImport
 * to name the copy, and DirectoryCopy to copy without overwriting. CanReadUserConfigCrossDomain
 * probes the user config in a separate application domain and can fall back to RemoveAllSettings,
 * and the nested SettingsReader reads single values from old user.config files for ExtractValues.
 */
using System;
using System.IO;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.Windows;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Provides helper methods to handle settings export and import, restore or similar functionality.
    /// </summary>    
    internal static class SettingsHelper
    {
        #region Export Settings

        /// <summary>
        /// Export (save) the user settings in to a user backup file
        /// </summary>
        public static void ExportSettings(string fileName)
        {
            // The per-user roaming-and-local level resolves to the user config file that settings
            // are saved to, and an existing file at fileName is overwritten;
            // ImportPreviousVersionSettings copies such a file back over this same path.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            File.Copy(config.FilePath, fileName, true);
        }

        /// <summary>
        /// A null or empty typeName, or the full name of ApplicationSettingsBase itself, matches
        /// every settings object; any other name matches only the exact runtime type of settings,
        /// so naming an intermediate base class matches nothing derived from it.
        /// </summary>
        private static bool IsSettingsMatching(ApplicationSettingsBase settings, string typeName)
        {
            return string.IsNullOrEmpty(typeName) ||
                    typeName == typeof(ApplicationSettingsBase).FullName ||
                    typeName == settings.GetType().FullName;
        }

        /// <summary>
        /// Reload known settings from disk.
        /// </summary>
        public static void ReloadSettings(IEnumerable<IPlugInInfo> plugInInfos, string typeName)
        {
            // Known settings are reloaded first, in the array's order; with an empty typeName
            // every entry is reloaded.
            foreach (var knownSettings in _KnownSettingsDefaults)
            {
                if (IsSettingsMatching(knownSettings, typeName))
                {
                    knownSettings.Reload();
                }
            }

            // The colour scheme is reloaded only when the editor settings fall within the filter,
            // and the change event is raised after the reload, so handlers see the reloaded
            // scheme.
            if (IsSettingsMatching(SharedLib_SettingsProxy.EditorSettingsInstance, typeName))
            {
                EditorColorScheme.Instance.ReloadScheme();
                EditorColorScheme.Instance.RaiseSchemeChanged(null);
            }

            foreach (var pii in plugInInfos)
            {
                // Plug-ins whose SettingsDefaults is null are skipped.
                IEnumerable<ApplicationSettingsBase> accessors = pii.SettingsDefaults;
                if (accessors != null)
                {
                    foreach (var applicationSettingsBase in accessors)
                    {
                        if (IsSettingsMatching(applicationSettingsBase, typeName))
                        {                            
                            applicationSettingsBase.Reload();
                            // Only plug-in settings implementing ISettingsEvents are notified, and
                            // only after their Reload has returned.
                            if (applicationSettingsBase is ISettingsEvents events_)
                            {
                                events_.OnSettingsReloaded();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upgrades the main application settings and the shared library settings, then each entry
        /// of _KnownSettingsDefaults; plug-in settings are handled separately by
        /// UpgradePlugInSettings.
        /// </summary>
        public static void UpgradeKnownSettings()
        {
            Properties.ApplicationSettings.Default.Upgrade();
            SharedLibrary.Properties.SharedLibrarySettingsExposer.Default.Upgrade();

            foreach (var knownSetting in _KnownSettingsDefaults)
            {
                knownSetting.Upgrade();
            }
        }

        /// <summary>
        /// Each plug-in's settings objects are upgraded in enumeration order; a null
        /// SettingsDefaults is skipped, and an exception from Upgrade reaches the caller.
        /// </summary>
        public static void UpgradePlugInSettings(IEnumerable<IPlugInInfo> plugInInfos)
        {
            foreach (var pii in plugInInfos)
            {
                IEnumerable<ApplicationSettingsBase> accessors = pii.SettingsDefaults;
                if (accessors != null)
                {
                    foreach (var applicationSettingsBase in accessors)
                    {
                        applicationSettingsBase.Upgrade();
                    }
                }
            }
        }

        /// <summary>
        /// Root folder under local application data that holds the per-version settings folders. It
        /// is named after the executing assembly's company attribute with spaces turned into
        /// underscores, so a company value of "A B" gives the folder "A_B"; the hard-coded name is
        /// used only when the attribute is absent.
        /// </summary>
        private static string RootApplicationDataFolder
        {
            get
            {
                string folder = "BellaDex_Technology";
                AssemblyCompanyAttribute? attr = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute), false) as AssemblyCompanyAttribute;
                if (attr != null)
                {
                    folder = attr.Company.Replace(' ', '_');
                }
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folder);
            }
        }

        /// <summary>
        /// Are we allowed to copied the earlier settings to here?
        /// </summary>
        private static bool PromptUserForImport(Version mostRecentPreviousVersion)
        {
            // Yes is the default button, and the method returns true only when the result is Yes;
            // any other result gives false.
            return MessageBox.Show(
              string.Format(LocalResources.StringTable.StrMotionPerfectDetectedPreviousVersion_0_Settings,
                            mostRecentPreviousVersion.ToString()),
              LocalResources.StringTable.TitleImportSettingsCaption,
              MessageBoxButton.YesNo,
              MessageBoxImage.Question,
              MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Returns true only when an upgrade is flagged, a previous version folder no newer than
        /// the current version exists, the import is allowed, and a current-version folder written
        /// within the last day is found. The out values carry the chosen previous version folder,
        /// the application folder holding the current version, and whether the major and minor
        /// numbers match the current version; any exception yields false.
        /// </summary>
        private static bool SettingsNeedImportFromPreviousVersion(out string mostRecentUserConfig, out string currentUserConfig, 
                                                                  out bool sameMajorVersion, out bool sameMinorVersion)
        {
            currentUserConfig = string.Empty;
            mostRecentUserConfig = string.Empty;
            sameMajorVersion = false;
            sameMinorVersion = false;
            try
            {
                // SettingsNeedUpgrade gates the whole scan; every non-exception path below clears
                // and saves it, so the scan runs once.
                if (!Properties.ApplicationSettings.Default.SettingsNeedUpgrade)
                {
                    return false;
                }

                // Version folders are compared against this fixed version value, and folders with
                // a higher version are ignored.
                Version currentVersion = new("5.6.1.32404");

                Version? mostRecentVersion = null;
                DateTime mostRecentTimeStamp = DateTime.Now;

                string settingsRoot = RootApplicationDataFolder;
                // With no settings root there is nothing to import, so the flag is cleared and
                // saved to stop later scans.
                if (!Directory.Exists(settingsRoot))
                {
                    Properties.ApplicationSettings.Default.SettingsNeedUpgrade = false;
                    Properties.ApplicationSettings.Default.Save();
                    return false;
                }

                // Must have initial configuration to actually copy from
                var applicationsPaths = Directory.EnumerateDirectories(settingsRoot, "MotionPerfect*");
                // No application folder under the root also clears and saves the flag.
                if (applicationsPaths == null || applicationsPaths.Count() == 0)
                {
                    Properties.ApplicationSettings.Default.SettingsNeedUpgrade = false;
                    Properties.ApplicationSettings.Default.Save();
                    return false;
                }

                // enumerate all version directories
                foreach (var applicationPath in applicationsPaths)
                {
                    var allVersions = Directory.EnumerateDirectories(applicationPath);
                    foreach (var versionPath in allVersions)
                    {
                        DirectoryInfo di = new(versionPath);
                        string fileName = di.Name;
                        var match = _regexVersion.Match(fileName);
                        if (match.Success)
                        {
                            Version found_ver = new(fileName);

                            // Candidates must not be newer than the current version. Among them
                            // the highest version wins, and an equal version found in another
                            // application folder replaces the earlier one only when its folder was
                            // written later.
                            if (found_ver <= currentVersion)
                            {
                                // Is it later version, or the same version but later date - how possible could that be?
                                if ((mostRecentVersion == null) || (mostRecentVersion < found_ver) ||
                                     ((mostRecentVersion == found_ver) && (mostRecentTimeStamp < di.LastWriteTimeUtc)))
                                {
                                    mostRecentVersion = found_ver;
                                    mostRecentUserConfig = versionPath;
                                    mostRecentTimeStamp = di.LastWriteTimeUtc;
                                    // These flags are recorded for the winning candidate and
                                    // decide both whether a prompt is needed and how the target
                                    // folder is named.
                                    sameMajorVersion = found_ver.Major == currentVersion.Major;
                                    sameMinorVersion = found_ver.Minor == currentVersion.Minor;
                                }
                            }
                        }
                    }
                }

                // The flag is cleared before the prompt, so declining the import, or finding no
                // candidate, still stops the check on later starts.
                Properties.ApplicationSettings.Default.SettingsNeedUpgrade = false;
                Properties.ApplicationSettings.Default.Save();

                if (!string.IsNullOrEmpty(mostRecentUserConfig))
                {
                    // A previous folder with the same major and minor version is imported without
                    // asking, otherwise the user is asked; mostRecentVersion is set whenever
                    // mostRecentUserConfig is non-empty.
                    bool allowedToUpgrade = (sameMajorVersion && sameMinorVersion) || PromptUserForImport(mostRecentVersion!);

                    if (allowedToUpgrade)
                    {
                        // Only a current-version folder written within the last day qualifies as
                        // the target, and the latest such folder wins; currentUserConfig receives
                        // its parent application folder, not the version folder itself.
                        DateTime oldTimeStamp = DateTime.UtcNow - TimeSpan.FromDays(1.0);

                        foreach (var applicationPath in applicationsPaths)
                        {
                            var allVersions = Directory.EnumerateDirectories(applicationPath);
                            foreach (var versionPath in allVersions)
                            {
                                DirectoryInfo di = new(versionPath);
                                string fileName = di.Name;
                                var match = _regexVersion.Match(fileName);
                                if (match.Success)
                                {
                                    Version found_ver = new(fileName);
                                    if (found_ver == currentVersion)
                                    {
                                        if (oldTimeStamp < di.LastWriteTimeUtc)
                                        {
                                            currentUserConfig = applicationPath;
                                            oldTimeStamp = di.LastWriteTimeUtc;
                                        }
                                    }
                                }
                            }
                        }
                        // Without a recent current-version folder there is no target to copy into,
                        // so no import is reported.
                        return !string.IsNullOrEmpty(currentUserConfig);
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing directory, or one with neither files nor subdirectories, counts as empty.
        /// </summary>
        private static bool DirectoryExistsAndIsNotEmpty(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return false;
            }

            if (Directory.GetDirectories(directory).Length == 0 && Directory.GetFiles(directory).Length == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies a directory tree recursively. When filter is given, it maps each file and
        /// subdirectory name to its target name, for example Transform_MPv3_Names. Existing target
        /// files are kept because CopyTo is called without overwrite, and failures to create the
        /// target or copy a file are ignored, so the copy may be partial.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, Func<string, string> filter)
        {
            DirectoryInfo di = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] subdirectories = di.GetDirectories();

            // Create destination
            if (!Directory.Exists(destDirName))
            {
                try
                {
                    Directory.CreateDirectory(destDirName);
                }
                catch (Exception)
                {
                    // Not crucial - simply that we cannot create destination
                }
            }

            // Copy all files
            var files = di.GetFiles();
            foreach (FileInfo file in files)
            {
                // The filter applies only to the entry name, never to the destination root passed
                // in.
                string destFile = System.IO.Path.Combine(destDirName, filter != null ? filter(file.Name) : file.Name);
                try
                {
                    file.CopyTo(destFile, false);
                }
                catch (Exception) { } 
            }

            // Copy sub-directories recursively
            foreach (DirectoryInfo subdir in subdirectories)
            {
                string destSubDir = System.IO.Path.Combine(destDirName, filter != null ? filter(subdir.Name) : subdir.Name);
                // Each subdirectory recurses with the same filter, so renaming applies at every
                // depth.
                DirectoryCopy(subdir.FullName, destSubDir, filter);
            }
        }

        /// <summary>
        /// Builds the folder to copy previous settings into: the current application folder plus a
        /// version folder name. With the same major and minor version the previous folder name is
        /// kept unchanged. Otherwise the revision is kept and the first three parts are replaced,
        /// so a source folder "5.4.0.1200" gives "5.6.1.1200" under currentUserConfig.
        /// </summary>
        private static string TargetFolderNameForImport(string currentUserConfig, string mostRecentUserConfig,
                                                        bool sameMajorVersion, bool sameMinorVersion)
        {
            string foundFolder = new DirectoryInfo(mostRecentUserConfig).Name; // Version number
            if (!(sameMajorVersion && sameMinorVersion))
            {
                string slnFolder = new DirectoryInfo(mostRecentUserConfig).Name;
                var match = _regexVersion.Match(slnFolder);
                if (match.Success)
                {
                    // Keep Revision number, but make generic conversion v5.6.1.X
                    foundFolder = string.Format("{0}.{1}.{2}.{3}", 5, 6, 1, match.Groups["Revision"]);
                }
            }
            return System.IO.Path.Combine(currentUserConfig, foundFolder);
        }

        /// <summary>
        /// Scans root for folders matching the data folder pattern, skipping current. It returns
        /// the folder with the highest major number and, within that major, the highest minor part,
        /// or null when none matches; for example, sibling folders ending in V3 and V4.2 give the
        /// V4.2 folder in either enumeration order.
        /// </summary>
        private static string? FindLatestMotionPerfectDataFolder(string root, string current)
        {
            string? highestBellaDexDataFolder = null;

            int majorVer = -1;
            int minorVer = -1;

            foreach (var aBellaDexDataFolder in Directory.EnumerateDirectories(root, "MotionPerfectV*"))
            {
                // The comparison is on the full path and ignores case, so the current folder
                // itself is never chosen.
                if (string.Compare(aBellaDexDataFolder, current, ignoreCase: true) != 0)
                {
                    // The pattern needs at least one character before the name part, which a full
                    // path supplies; the minor group captures a single character after one
                    // optional separator.
                    var match = _regexMPVersionAppendix.Match(aBellaDexDataFolder);
                    if (match.Success)
                    {
                        var majorGroup = match.Groups["major_version"];
                        if (majorGroup.Success)
                        {
                            int group_majorVer = -1;
                            if (int.TryParse(majorGroup.Value, out group_majorVer))
                            {
                                // A higher major number takes over the result and resets minorVer,
                                // so the minor check below then records this folder's minor part.
                                if (majorVer <= 0 || majorVer < group_majorVer)
                                {
                                    majorVer = group_majorVer;
                                    highestBellaDexDataFolder = aBellaDexDataFolder;
                                    minorVer = -1;
                                }
                            }

                            var minorGroup = match.Groups["minor_version"];
                            if (minorGroup.Success)
                            {
                                int group_minorVer = -1;
                                if (int.TryParse(minorGroup.Value, out group_minorVer))
                                {
                                    // A minor number counts only for the major version currently
                                    // held, so a higher minor under a lower major cannot replace
                                    // the result.
                                    if (group_majorVer == majorVer && (minorVer <= 0 || minorVer < group_minorVer))
                                    {
                                        minorVer = group_minorVer;
                                        highestBellaDexDataFolder = aBellaDexDataFolder;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return highestBellaDexDataFolder;
        }

        /// <summary>
        /// Runs at start-up. With the import_settings and file command-line parameters, the named
        /// file is copied over the user config and the method returns false. Otherwise it runs the
        /// automatic version import and returns true whenever that import is found to be needed,
        /// even if nothing was copied; any exception yields false.
        /// </summary>
        public static bool ImportPreviousVersionSettings()
        {
            try
            {
                bool alreadyCopied = false;

                if (AppMain.GetCommandLineParameter("import_settings") != null)
                {
                    string? newSettingsPath = AppMain.GetCommandLineParameter("file");
                    if (newSettingsPath != null)
                    {
                        // The raw parameter is reduced to its value and surrounding quotes are
                        // removed, so a quoted path containing spaces can be given.
                        string cleanedSettingsPath = AppMain.GetCommandLineParameterValue(newSettingsPath);
                        cleanedSettingsPath = cleanedSettingsPath.Trim('"');
                        // A missing file is reported and alreadyCopied stays false, so the
                        // automatic import below still runs.
                        if (!File.Exists(cleanedSettingsPath))
                        {
                            MessageBox.Show(SharedLibrary.Properties.Localizable.StrMissingFile_ + cleanedSettingsPath,
                                            SharedLibrary.Properties.Localizable.StrError,
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Error);
                        }
                        else
                        {
                            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                            // The file replaces the user config in place; the settings objects are
                            // not reloaded in this method.
                            File.Copy(cleanedSettingsPath, config.FilePath, true);
                            alreadyCopied = true;
                        }
                    }
                }

                if (!alreadyCopied)
                {
                    string mostRecentUserConfig = string.Empty;
                    string currentUserConfig = string.Empty;
                    bool sameMajorVersion = false;
                    bool sameMinorVersion = false;
                    if (SettingsNeedImportFromPreviousVersion(out mostRecentUserConfig, out currentUserConfig, out sameMajorVersion, out sameMinorVersion))
                    {
                        string target_folder = TargetFolderNameForImport(currentUserConfig, mostRecentUserConfig, sameMajorVersion, sameMinorVersion);
                        // When the target resolves to the source folder itself, the copy is
                        // skipped.
                        if (string.Compare(target_folder, mostRecentUserConfig, ignoreCase: true) != 0)
                        {
                            DirectoryCopy(mostRecentUserConfig, target_folder, null);
                        }

                        // Emptiness of the data folder is checked before anything is copied into
                        // it, and decides whether an older data folder is needed even for the same
                        // version.
                        bool alreadyCopiedConfig = DirectoryExistsAndIsNotEmpty(AppFolders.s_AppDataAbsFolder);

                        // The search root is a separate folder under local application data, not
                        // RootApplicationDataFolder.
                        string previousExpanderConfigPath = FindLatestMotionPerfectDataFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"BellaDex\"), AppFolders.s_AppDataAbsFolder);

                        // Data is carried over on any major or minor change, or, for the same
                        // version, when the current data folder is still empty and a distinct
                        // older folder exists; the inner test also requires that older folder to
                        // be non-empty.
                        if (!sameMajorVersion || !sameMinorVersion || (!alreadyCopiedConfig && !string.IsNullOrEmpty(previousExpanderConfigPath) && string.Compare(previousExpanderConfigPath, AppFolders.s_AppDataAbsFolder, true) != 0))
                        {
                            if (!string.IsNullOrEmpty(previousExpanderConfigPath) &&
                                 DirectoryExistsAndIsNotEmpty(previousExpanderConfigPath) &&
                                 string.Compare(previousExpanderConfigPath, AppFolders.s_AppDataAbsFolder, true) != 0)
                            {
                                // Copied entries are renamed by Transform_MPv3_Names, and files
                                // already in the data folder are kept.
                                DirectoryCopy(previousExpanderConfigPath, AppFolders.s_AppDataAbsFolder, Transform_MPv3_Names);
                            }
                        }

                        // Let us do it only once in the life of the app.
                        return true;
                    }
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Returns the version number and given property value
        /// </summary>
        public static IEnumerable<KeyValuePair<Version, string>>? ExtractValues(string propertyName)
        {
            // For each previous version folder whose user.config holds a non-empty value for
            // propertyName in the Properties.Settings section, collects a pair of that folder's
            // version and the raw string value. Returns null when the root or application folders
            // are missing or the scan fails, and the failure is logged; unreadable files are
            // skipped, so an empty list is possible.
            try
            {
                Version currentVersion = new("5.6.1.32404");

                string settingsRoot = RootApplicationDataFolder;
                if (!Directory.Exists(settingsRoot))
                {
                    return null;
                }

                // Must have initial configuration to actually copy from
                var applicationsPaths = Directory.EnumerateDirectories(settingsRoot, "MotionPerfect.exe*");
                // This scan uses a narrower application folder pattern than the import and removal
                // code. Versions newer than the current one are included, and pairs follow
                // directory enumeration order.
                if (applicationsPaths == null || applicationsPaths.Count() == 0)
                {
                    return null;
                }

                List<KeyValuePair<Version, string>> listOfValues = new();

                // enumerate all version directories
                foreach (var applicationPath in applicationsPaths)
                {
                    var allVersions = Directory.EnumerateDirectories(applicationPath);
                    foreach (var versionPath in allVersions)
                    {
                        DirectoryInfo di = new(versionPath);
                        string fileName = di.Name;
                        var match = _regexVersion.Match(fileName);
                        if (match.Success)
                        {
                            Version found_ver = new(fileName);

                            try
                            {
                                // SettingsReader throws when the file is missing or lacks a
                                // configuration root with userSettings; the catch below drops only
                                // this folder.
                                SettingsReader reader = new(Path.Combine(versionPath, "user.config"));
                                string value = reader.ReadSetting(propertyName, typeof(Properties.Settings));
                                if (!string.IsNullOrEmpty(value))
                                {
                                    listOfValues.Add(new KeyValuePair<Version, string>(found_ver, value));
                                }

                            }
                            catch (Exception) { }
                        }
                    }
                }
                return listOfValues;
            }
            catch (Exception ex)
            {
                AppLog.LogException("Failed to read previous version solution settings", ex);
                return null;
            }
        }

        /// <summary>
        /// Remove all settings directories
        /// </summary>
        public static void RemoveAllSettings()
        {
            // Deletes the application data folder and every 5.6 version folder under the settings
            // root, then each application folder left without subfolders; each failed delete is
            // swallowed so the rest continues.
            try
            {
                if (Directory.Exists(AppFolders.s_AppDataAbsFolder))
                {
                    try
                    {
                        Directory.Delete(AppFolders.s_AppDataAbsFolder, true);
                    }
                    catch (Exception) { }
                }

                string settingsRoot = RootApplicationDataFolder;
                if (Directory.Exists(settingsRoot))
                {
                    var applicationsPaths = Directory.EnumerateDirectories(settingsRoot, "MotionPerfect*");
                    if (applicationsPaths != null && applicationsPaths.Count() > 0)
                    {
                        foreach (var applicationPath in applicationsPaths)
                        {
                            var allVersions = Directory.EnumerateDirectories(applicationPath);
                            foreach (var versionPath in allVersions)
                            {
                                DirectoryInfo di = new(versionPath);
                                string fileName = di.Name;
                                var match = _regexVersion.Match(fileName);
                                if (match.Success)
                                {
                                    Version found_ver = new(fileName);
                                    // Only versions with major 5 and minor 6 are removed; folders
                                    // of other versions remain.
                                    if (found_ver.Major == 5 && found_ver.Minor == 6)
                                    {
                                        // Cannot delete file which is used ?!
                                        try
                                        {
                                            Directory.Delete(versionPath, true);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }

                            // Additional attempt to delete application folder if there are no any more version folders
                            if (Directory.EnumerateDirectories(applicationPath).Count() == 0)
                            {
                                try
                                {
                                    // The non-recursive delete fails while files remain in the
                                    // application folder, and that failure is ignored.
                                    Directory.Delete(applicationPath);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Replaces every occurrence of the first literal with the second, which differs only by
        /// lacking the V3 suffix; names without it pass unchanged.
        /// </summary>
        private static string Transform_MPv3_Names(string name)
        {
            return name.Replace("MotionPerfectV3", "MotionPerfect");
        }

        /// <summary>
        /// Returns false only when the user config cannot be loaded and the user declines removal.
        /// Otherwise it returns true, after removing all settings and reloading when the user
        /// agrees.
        /// </summary>
        public static bool CanReadUserConfigCrossDomain()
        {
            // The probe runs in a new domain, so its load of the settings, and any failure, happen
            // in that domain's own copies of the static settings objects.
            AppDomain newFriendlyDomain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName);

            newFriendlyDomain.DoCallBack(delegate ()
            {
                AppDomain ad = AppDomain.CurrentDomain;

                try
                {
                    // Reading any setting forces the user config to load, and a malformed file
                    // surfaces here as ConfigurationException.
                    bool dummy = Properties.ApplicationSettings.Default.SettingsNeedUpgrade;    // Loading SettingsNeedUpgrade from user config - it should fail if corrupted
                    ad.SetData("user_config_OK", BaseLib.BoxedBool.True);
                }
                catch (System.Configuration.ConfigurationException ex)
                {
                    // The file name may sit on an inner exception instead; the loop walks the
                    // chain until a ConfigurationException with a non-empty Filename is found or
                    // the chain ends.
                    string? userConfigPath = ex.Filename;
                    if (string.IsNullOrEmpty(userConfigPath))
                    {
                        for (var iex = ex.InnerException; iex != null && string.IsNullOrEmpty(userConfigPath); iex = iex.InnerException)
                        {
                            if (iex is ConfigurationException cex)
                            {
                                userConfigPath = cex.Filename;
                            }
                        }
                    }

                    // Results cross the domain boundary through SetData and are read back with
                    // GetData after DoCallBack returns.
                    ad.SetData("user_config_OK", BaseLib.BoxedBool.False);
                    ad.SetData("user_config_path", userConfigPath);
                }
            });

            // On success user_config_path is never set, so GetData gives null and the path stays
            // null.
            bool configOK = (bool)newFriendlyDomain.GetData("user_config_OK");
            string? userConfigPath = newFriendlyDomain.GetData("user_config_path") as string;

            try
            {
                // An unload failure is ignored because the results were already read.
                AppDomain.Unload(newFriendlyDomain);
            }
            catch (CannotUnloadAppDomainException) { }

            if (!configOK)
            {
                string message = LocalResources.StringTable.StrUserConfigMessagePart1;
                if (!string.IsNullOrEmpty(userConfigPath))
                {
                    // The path part is added only when a file name was found.
                    message += "\n\n" + LocalResources.StringTable.StrUserConfigMessagePart2 + userConfigPath;
                }
                message += "\n\n" + LocalResources.StringTable.StrUserConfigMessagePart3;
                message += "\n\n" + LocalResources.StringTable.StrUserConfigMessagePart4;
                MessageBoxResult res = MessageBox.Show(message, LocalResources.StringTable.StrCorruptUserSettings, MessageBoxButton.YesNo, MessageBoxImage.Error);
                if (res == MessageBoxResult.Yes)   // Drop user config and continue
                {
                    // Removing all settings and then reloading lets start-up continue with default
                    // values.
                    RemoveAllSettings();

                    Properties.ApplicationSettings.Default.Reload();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Settings objects reloaded and upgraded as a group; ReloadSettings filters them by type
        /// name, and UpgradeKnownSettings upgrades each of them.
        /// </summary>
        private static ApplicationSettingsBase[] _KnownSettingsDefaults = new ApplicationSettingsBase[] {
            Properties.Settings.Default,
            SharedLib_SettingsProxy.EditorSettingsInstance,
            Properties.DiagnosticSettings.Default,
            Properties.TerminalSettings.Default,
            Properties.ProjectBackupSettings.Default,
            SharedLib_SettingsProxy.SharedLibSettingsInstance,
            Lib3D.Properties.Lib3DSettingsExposer.Default
        };

        /// <summary>
        /// Matches folder names of exactly four dot-separated decimal numbers, with a named
        /// Revision group that TargetFolderNameForImport keeps.
        /// </summary>
        private static readonly Regex _regexVersion = new Regex(@"^(?<Major>[0-9]+)\.(?<Minor>[0-9]+)\.(?<Build>[0-9]+)\.(?<Revision>[0-9]+)\z",
                                                               RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        /// <summary>
        /// Extracts a major number and an optional single-character minor part from a data folder
        /// path; it is not anchored, so it can match anywhere after the path's first character.
        /// </summary>
        private static readonly Regex _regexMPVersionAppendix = new Regex(@"(.)+MotionPerfectV(?<major_version>[\d]+)(.)?(?<minor_version>[\d+])?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        
        #endregion // Export Settings

        #region Solution settings reader

        /// <summary>
        /// Reader of settings stored in XML files
        /// </summary>
        private class SettingsReader
        {
            #region Constructor

            /// <summary>
            /// Construct with document file
            /// </summary>
            public SettingsReader(string fileName)
            {
                // Load throws when the file is missing or is not well-formed XML. The checks below
                // reject a root other than configuration, or a root without a userSettings child,
                // so a constructed reader always has _userSettings set.
                _document = new XmlDocument();
                _document.Load(fileName);

                if (_document.DocumentElement == null || string.Compare(_document.DocumentElement.Name, "configuration", ignoreCase: true) != 0)
                {
                    throw new ApplicationException(SharedLibrary.Properties.Localizable.ErrUnexpectedXmlContent);
                }

                _userSettings = FindChildElement(_document.DocumentElement, "userSettings");
                if (_userSettings == null)
                {
                    throw new ApplicationException(SharedLibrary.Properties.Localizable.ErrUnexpectedXmlContent);
                }
            }

            #endregion // Constructor

            #region Public methods

            /// <summary>
            /// Finds the section named by the settings type's full name, then returns the inner
            /// text of the value element under the first property element with an attribute whose
            /// value equals name. For example, a setting element with name "X" and value "Y" gives
            /// "Y". Any attribute's value is compared, not only a name attribute, and all
            /// comparisons ignore case; a missing section, property or value gives an empty string.
            /// </summary>
            public string ReadSetting(string name, Type typeofSettings)
            {
                XmlElement? settings = FindChildElement(_userSettings, typeofSettings.FullName!);
                if (settings == null)
                {
                    return string.Empty;
                }

                foreach (XmlElement property in settings.ChildNodes.OfType<XmlElement>())
                {
                    if (CheckForAttribute(property, name))
                    {
                        XmlElement? value = FindChildElement(property, "value");
                        if (value != null)
                        {
                            return value.InnerText;
                        }
                    }
                }
                return string.Empty;
            }

            #endregion // Public methods

            #region Private methods

            /// <summary>
            /// Looks only at direct child elements and returns the first whose name matches,
            /// ignoring case; a namespace prefix is part of the compared name.
            /// </summary>
            private XmlElement? FindChildElement(XmlElement parent, string name)
            {
                foreach (XmlElement child in parent.ChildNodes.OfType<XmlElement>())
                {
                    if (string.Compare(child.Name, name, ignoreCase: true) == 0)
                    {
                        return child;
                    }
                }
                return null;
            }

            /// <summary>
            /// True when any attribute of element has a value equal to attributeName, ignoring
            /// case; attribute names themselves are not checked.
            /// </summary>
            private bool CheckForAttribute(XmlElement element, string attributeName)
            {
                foreach (XmlAttribute attr in element.Attributes.OfType<XmlAttribute>())
                {
                    if (string.Compare(attr.Value, attributeName, ignoreCase: true) == 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            #endregion // Private methods

            #region Private data members

            /// <summary>
            /// The loaded document is kept for the reader's lifetime; _userSettings points into it
            /// and is non-null after construction.
            /// </summary>
            private XmlDocument _document;
            private XmlElement? _userSettings;

            #endregion // Private data members
        }
        #endregion // Solution settings reader
    }
}
