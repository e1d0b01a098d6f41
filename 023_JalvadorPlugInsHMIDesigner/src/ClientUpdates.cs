/*
 * Finds the Uniplay/HMI client executables and update scripts stored under the Client folder
 * beside this plug-in, reads a version from each one and looks them up by platform folder name,
 * major version and platform-update flag. The static constructor scans the folder once, fills the
 * shared update list and picks the desktop clients of major versions 1 and 2.
 * LoadHMIClientAssembly turns a chosen client into a loaded assembly. For major 2 and above it
 * goes through one process-wide U2C_Context built from U2N.dll, and the image-cache methods also
 * use that context. For older clients it loads the exe directly. CheckAndWarnUserAboutOldMPVersion
 * compares a version with the installed clients and reuses an open warning dialog instead of
 * opening a second one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xaml;
using Jalvador.HMIComponents.Editor;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.MPMessageBox;
using Jalvador.U2C;

namespace Jalvador.PlugIns.HMIDesigner
{
    public static class ClientUpdates
    {
        static U2C_Context _u2c_Context;
        /// <summary>
        /// Provides access to the U2C_Context which manages the uniplay 2 widget element implementations.
        /// </summary>
        public static U2C_Context U2C_Context => _u2c_Context;

        /// <summary>
        /// Updates the cached image in the active uniplay 2 widget host.
        /// </summary>
        /// <param name="imageFileName">Relative name of the image to update.</param>
        public static void UpdateCachedImage(string imageFileName)
        {
            // The context is assigned only in LoadHMIClientAssembly, so before a version 2+ client
            // has been loaded there is no cache to update and the call does nothing.
            if (_u2c_Context != null)
            {
                if (_u2c_Context.IsUpdateCachedImageSupported)
                {
                    _u2c_Context.UpdateCachedImage(imageFileName);
                    // The return skips the fallback. When the context can't update a single image,
                    // the whole cache is cleared so no stale copy of the image remains.
                    return;
                }
                _u2c_Context.ClearImageCache();
            }
        }

        /// <summary>
        /// Removes the cached images in the U2 context.
        /// </summary>
        public static void ClearUniplayImageCache()
        {
            if (_u2c_Context != null)
            {
                _u2c_Context.ClearImageCache();
            }
        }

        /// <summary>
        /// The static constructor checks these patterns in each subfolder, and only the first
        /// matching file for each pattern is taken.
        /// </summary>
        internal const string HmiSearchPatternExe =         "HMIClient*.exe";
        internal const string Uniplay2SearchPatternExe =    "Uniplay2Client*.exe";
        internal const string Uniplay2SearchPatternScript = "Uniplay2Client*.sh";
        internal const string PlatformSearchPatternScript = "Platform*.sh";

        /// <summary>
        /// These names are stored as _updateName according to the file kind, whatever the actual
        /// name of the file found.
        /// </summary>
        const string DefaultUpdateExe =                     "HMIClientCE.exe";
        const string DefaultUpdateScript =                  "Uniplay2ClientUpdate.sh";
        /// <summary>
        /// This folder sits next to this plug-in's assembly and holds one subfolder per platform.
        /// </summary>
        const string _repositoryFolder =                    "Client";
        const string DefaultHMIClientAssembly =             "HMIClient";
        
        /// <summary>
        /// Represents a Uniplay client executable or update script found in a directory
        /// of the update repository.
        /// </summary>
        public class Update
        {
            const string _SH_CLIENT_VERSION = "CLIENT_VERSION=";
            const string _SH_QT_VERSION = "QT_VERSION=";

            const string _SH_TGZ_FOLLOWS = "__TGZ_FOLLOWS__";

            /// <summary>
            /// Location and id come from the path. For ".../Client/LinuxE1/Uniplay2Client.sh",
            /// _location is the LinuxE1 folder and _id is "LinuxE1", which Find compares with
            /// GetPlatformName. Scripts are scanned for a version line and executables use their
            /// file version resource. If neither gives a version, the result is 0.0.
            /// </summary>
            public Update( string exeFileAndPath)
            {
                _exe = exeFileAndPath;
                _isScript = string.Equals(".sh", Path.GetExtension(exeFileAndPath), StringComparison.OrdinalIgnoreCase) ;

                _location = Path.GetDirectoryName(_exe);
                _id = Path.GetFileName(_location);
                _version = null;

                if (_isScript)
                {
                    _updateName = DefaultUpdateScript;
                    try
                    {
                        // Only the script header is read: lines up to an exact, untrimmed
                        // "__TGZ_FOLLOWS__" line, so nothing after that marker is scanned.
                        foreach (var line in File.ReadLines(exeFileAndPath))
                        {
                            if (line == _SH_TGZ_FOLLOWS)
                            {
                                break;
                            }

                            // "CLIENT_VERSION=2.1.0" parses to 2.1.0 and ends the scan. A value
                            // that Version.TryParse rejects, such as a bare "2", is logged and the
                            // scan continues with later lines.
                            if (line.Trim().StartsWith(_SH_CLIENT_VERSION))
                            {
                                if (Version.TryParse(line.Substring(_SH_CLIENT_VERSION.Length).Trim(), out _version))
                                {
                                    break;
                                }
                                Logger.LogMessage(LogMessageType.Warning, string.Format(Properties.Localizable.StrFailedToParseVersionInfoInScript_0_1_, _exe, line), LogMessageSystemInfo.None);
                            }


                            // A QT_VERSION line marks the script as a platform update and its
                            // value becomes the version. Whichever of the two keys parses first
                            // wins.
                            if (line.Trim().StartsWith(_SH_QT_VERSION))
                            {
                                if (Version.TryParse(line.Substring(_SH_QT_VERSION.Length).Trim(), out _version))
                                {
                                    _isPatformUpdate = true;
                                    break;
                                }
                                Logger.LogMessage(LogMessageType.Warning, string.Format(Properties.Localizable.StrFailedToParseVersionInfoInScript_0_1_, _exe, line), LogMessageSystemInfo.None);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Warning, string.Format(Properties.Localizable.StrExceptionOccurredWhileReadingForVersionInfo_0_, _exe), ex, LogMessageSystemInfo.None);
                    }
                }
                else
                {
                    _updateName = DefaultUpdateExe;
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(_exe);
                    // FileVersion is tried first and ProductVersion second. If both fail, _version
                    // stays null and the fallback below sets it.
                    if (!Version.TryParse(fvi.FileVersion, out _version) && !Version.TryParse(fvi.ProductVersion, out _version))
                    {
                        Logger.LogMessage(LogMessageType.Warning, string.Format(Properties.Localizable.StrNoVersionInfoFoundInHMIClientUpdateFile_0_, _exe), LogMessageSystemInfo.None);
                    }
                }

                // Keeps _version non-null so callers can read Major and compare versions without
                // null checks. Version 0.0 never matches a requested major of 1 or 2.
                if (_version == null)
                {
                    _version = new Version();
                }
            }


            /// <summary>
            /// Returns the assembly whose controls the designer uses. It returns null when a
            /// version 2+ client has no U2N.dll in its folder or when any exception occurs.
            /// exportTGD is false on every path.
            /// </summary>
            public Assembly LoadHMIClientAssembly(out bool exportTGD)
            {
                try
                {
                    exportTGD = false;
                    // Reset first so that a version 1 load or a failed load keeps no widget base
                    // type from an earlier call.
                    Jalvador.TGDLib.Serializers.ControlBaseType = default;
                    // Major 2 and above use the U2N.dll in the client's own folder, while majors 0
                    // and 1 load the client file itself.
                    if (_version.Major > 1)
                    {
                        string exePath = Path.Combine(Path.GetDirectoryName(_exe), "U2N.dll");
                        if (File.Exists(exePath))
                        {
                            // The context is created once per process. A later request for a
                            // U2N.dll in another folder logs a warning and keeps using the first
                            // one.
                            if (_u2c_Context == null)
                            {
                                _u2c_Context = new U2C_Context(exePath);
                            }
                            else if (!string.Equals(_u2c_Context.DllPath, exePath, StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.LogMessage(LogMessageType.Warning, string.Format(Properties.Localizable.StrLoadingDifferentVersionsOfUniplayDesignerCoreComponentNotSupported_UsingPreviouslyLoadedVersion_0_, _u2c_Context.DllVersion), LogMessageSystemInfo.None);
                            }

                            Jalvador.TGDLib.Serializers.ControlBaseType = _u2c_Context.WidgetBaseType;
                            TGDLib.LoadedAssembly.RegisterLoadedAssembly(_u2c_Context.DynAssembly, exportTGD, "System.Windows.Forms", "HMIComponents");
                            return _u2c_Context.DynAssembly;
                        }
                    }
                    else
                    {
                        // The Windows Forms and HMIComponents assemblies are registered before the
                        // client assembly itself.
                        Jalvador.TGDLib.LoadedAssembly.RegisterLoadedAssembly(typeof(System.Windows.Forms.Control).Assembly);
                        Jalvador.TGDLib.LoadedAssembly.RegisterLoadedAssembly(typeof(HMIEditor).Assembly);
                        var assembly = System.Reflection.Assembly.LoadFrom(_exe);
                        Jalvador.TGDLib.LoadedAssembly.RegisterLoadedAssembly(assembly);
                        return assembly;
                    }
                }
                catch (Exception)
                { 
                }

                exportTGD = false;
                return null;
            }

            public string _location;
            public readonly string _exe;            // exe or sh script
            public readonly string _updateName;     // HMIClientCE.exe or Uniplay2ClientUpdate.sh
            public readonly System.Version _version;
            public readonly string _id;             // should be platform folder name and source archive file name
            public readonly bool _isScript;         // helper
            public readonly bool _isPatformUpdate;  // helper
        }

        /// <summary>
        /// The returned names must equal the platform folder names under Client, because Find
        /// compares them ordinally (case-sensitively) with Update._id. Any unlisted value gives
        /// "Unknown".
        /// </summary>
        public static string GetPlatformName(int platform)
        {
            switch ((Jalvador.TGDLib.ComponentPlatform)platform)
            {
            case TGDLib.ComponentPlatform.WindowsDesktop:
                return "WindowsDesktop";
            case TGDLib.ComponentPlatform.WindowsCE:
                return "WindowsCE";
            case TGDLib.ComponentPlatform.LinuxD:
                return "LinuxD";
            case TGDLib.ComponentPlatform.LinuxF1:
                return "LinuxF1";
            case TGDLib.ComponentPlatform.LinuxH:
                return "LinuxH";
            case TGDLib.ComponentPlatform.LinuxE1:
                return "LinuxE1";
            case TGDLib.ComponentPlatform.LinuxE2:
                return "LinuxE2";
            case TGDLib.ComponentPlatform.LinuxE3:
                return "LinuxE3";
            case TGDLib.ComponentPlatform.LinuxF2:
                return "LinuxF2";
            }
            return "Unknown";
        }

        /// <summary>
        /// Returns true if the given platform type refers to a device (normal MT4300CE, X70 unit or Linux target like wopc).
        /// Something that needs to be sandboxed and has to run MP3/4/5.
        /// </summary>
        /// <param name="platform">enum ComponentPlatform as number</param>
        public static bool IsDevicePlatform(int platform)
        {
            // Every value other than WindowsDesktop and LinuxD counts as a device, including
            // values outside the enum.
            return platform != (int) TGDLib.ComponentPlatform.WindowsDesktop &&
                   platform != (int) TGDLib.ComponentPlatform.LinuxD;
        }

        /// <summary>
        /// Returns true for the listed Linux embedded targets and false for the Windows platforms
        /// and LinuxD. Any other value gives null, the default of bool?.
        /// </summary>
        public static bool? IsScriptPlatform(int platform)
        {
            switch ((TGDLib.ComponentPlatform) platform)
            {
            case TGDLib.ComponentPlatform.WindowsDesktop:
            case TGDLib.ComponentPlatform.WindowsCE:
            case TGDLib.ComponentPlatform.LinuxD:
                return false;
                
            case TGDLib.ComponentPlatform.LinuxE1:
            case TGDLib.ComponentPlatform.LinuxE2:
            case TGDLib.ComponentPlatform.LinuxE3:
            case TGDLib.ComponentPlatform.LinuxF1:
            case TGDLib.ComponentPlatform.LinuxF2:
            case TGDLib.ComponentPlatform.LinuxH:
                return true;
            }
            return default;
        }

        /// <summary>
        /// Filled once by the static constructor. Its order is directory enumeration order, then
        /// pattern order within a folder, and Find returns the first match in that order.
        /// </summary>
        static List<Update> _updates = new List<Update>();

        /// <summary>
        /// Find a script or update executable for the given platform. When platformUpdate is false we look for the default uniplay 
        /// client script or exe. Otherwise we want to find the script or exe that will update the platform, 
        /// e.g. update the device OS to the correct version for uniplay client. 
        /// </summary>
        /// <param name="platform">Integer representing the target platform</param>
        /// <param name="versionMajor">if defined, the client must match this major version</param>
        /// <param name="platformUpdate">if true, we look for a file to update the platform rather than the client itself</param>
        /// <returns></returns>
        public static Update Find(int platform, int? versionMajor = null, bool platformUpdate = false)
        {
            // For example, Find(WindowsDesktop, 2) returns the first non-platform-update entry
            // whose folder is named "WindowsDesktop" and whose version major is 2. Without
            // versionMajor, any major matches.
            var afort = GetPlatformName(platform);
            Update hmi = _updates.FirstOrDefault(u => u._isPatformUpdate == platformUpdate && String.CompareOrdinal(afort, u._id) == 0 && (!versionMajor.HasValue || versionMajor.Value == u._version.Major));

            if (!string.IsNullOrEmpty(hmi?._exe))
                return hmi;
            return null;
        }

        /// <summary>
        /// Returns all HMI clients and client update scripts present in the repository,
        /// each wrapped in an Update structure.
        /// </summary>
        public static IEnumerable<Update> All => _updates;
        
        static ClientUpdates()
        {
            _updates.Clear();
            // The Client folder must exist beside this plug-in's assembly, because GetDirectories
            // throws otherwise. Subfolders at any depth are scanned, but files placed directly in
            // Client are not.
            DirectoryInfo di = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(typeof(ClientUpdates).Assembly.Location), _repositoryFolder));
            foreach (DirectoryInfo sub in di.GetDirectories("*", SearchOption.AllDirectories))
            {
                var fi = sub.GetFiles(HmiSearchPatternExe);
                if (fi.Length > 0)
                {
                    // One folder can add up to four entries, one for each pattern.
                    _updates.Add(new ClientUpdates.Update(fi[0].FullName));
                }

                fi = sub.GetFiles(Uniplay2SearchPatternScript);
                if (fi.Length > 0)
                {
                    _updates.Add(new ClientUpdates.Update(fi[0].FullName));
                }

                fi = sub.GetFiles(Uniplay2SearchPatternExe);
                if (fi.Length > 0)
                {
                    _updates.Add(new ClientUpdates.Update(fi[0].FullName));
                }

                fi = sub.GetFiles(PlatformSearchPatternScript);
                if (fi.Length > 0)
                {
                    _updates.Add(new ClientUpdates.Update(fi[0].FullName));
                }
            }

            // Pick the installed desktop clients of major version 1 and 2.
            _uniplay1ClientAssembly = ClientUpdates.Find((int)TGDLib.ComponentPlatform.WindowsDesktop, 1);
            _uniplay2ClientExecutable = ClientUpdates.Find((int)TGDLib.ComponentPlatform.WindowsDesktop, 2);
        }

        static Update _uniplay1ClientAssembly;
        /// <summary>
        /// The installed Uniplay 1 client
        /// </summary>
        public static Update InstalledUniplay1Client => _uniplay1ClientAssembly;

        static Update _uniplay2ClientExecutable;
        /// <summary>
        /// The installed Uniplay 2 client
        /// </summary>
        public static Update InstalledUniplay2Client => _uniplay2ClientExecutable;

        /// <summary>
        /// Recommended client for editing/simulating based on Default.Settings file.
        /// </summary>
        public static Update UniplayClientForDesigner
        {
            get
            {
                // Either field is null when no desktop client of that major version was found, so
                // callers get null in that case.
                return Properties.Settings.Default.UseNewUniplayClientForEditor ? _uniplay2ClientExecutable : _uniplay1ClientAssembly;
            }
        }

        // some GUI stuff for version numbers to suggest an update.

        static TaskDialog _tdWarning = null;
        static Version _verWarning = null;

        /// <summary>
        /// Called when the designer version is changed to older. Warns the user once about an update being needed.
        /// </summary>
        public static void CheckAndWarnUserAboutOldMPVersion(Version version)
        {
            // Nothing happens at all once the user has turned suggestions off.
            if(Properties.Settings.Default.SuggestMPUpgrades)
            {
                // Major 1 and 2 are compared against the matching installed client; no warning
                // is given when no client of that major version is installed. Any major above 2
                // always warns.
                if (version.Major == 1 && InstalledUniplay1Client != null && InstalledUniplay1Client._version < version ||
                    version.Major == 2 && InstalledUniplay2Client != null && InstalledUniplay2Client._version < version ||
                    version.Major > 2)
                {
                    var mw = (Window)MPSingletons.MainWindow.Window;
                    // All dialog work, including the shared _tdWarning and _verWarning fields,
                    // runs inside the main window's UI context.
                    mw.ExecuteInUIContext(delegate
                    {
                        // With no dialog open, a new one is shown, and the shared fields are
                        // cleared after Show returns.
                        if (_tdWarning == null)
                        {
                            try
                            {
                                // The setting is captured here so it is saved only if the checkbox
                                // changed it.
                                var orig = Properties.Settings.Default.SuggestMPUpgrades;

                                MPMessageBox.Show(mw, delegate (Initializer i)
                                {
                                    // Setting these fields lets a call that arrives while this
                                    // dialog is open update its text instead of opening another
                                    // dialog.
                                    _verWarning = version;
                                    _tdWarning = i.dlg;
                                    i.outlook = Outlook.Window;
                                    i.header = Properties.Localizable.StrUpdateMayBeNeeded;
                                    var panel = new System.Windows.Controls.StackPanel() {Orientation = System.Windows.Controls.Orientation.Vertical };
                                    panel.Children.Add(new System.Windows.Controls.TextBlock
                                    {
                                        Text = string.Format(Properties.Localizable.StrUpdateNeededDueHmiClient, version.ToString(4)),
                                        TextWrapping = TextWrapping.Wrap
                                    });
                                    System.Windows.Controls.CheckBox ckb;
                                    panel.Children.Add(ckb = new System.Windows.Controls.CheckBox() { Content = Properties.Localizable.StrDoNotSuggestUpdates, ToolTip = Properties.Localizable.StrDoNotSuggestUpdatesOptionTT, IsChecked = !Properties.Settings.Default.SuggestMPUpgrades, Margin=new Thickness(0,12,0,4) });
                                    // Checking the box turns suggestions off, but unchecking it
                                    // does not turn them back on.
                                    ckb.Checked += (s,e) => { Properties.Settings.Default.SuggestMPUpgrades = false; };
                                    panel.Children.Add(new System.Windows.Controls.TextBlock
                                    {
                                        Text = Properties.Localizable.StrReEnableFromOptions,
                                        Opacity=0.5,
                                        TextWrapping = TextWrapping.Wrap,
                                        Margin = new Thickness(12,0,0,0)
                                    });
                                    i.content = panel;
                                    i.footerIcon = TaskDialogIcon.None;
                                    i.button = TaskDialogButton.OK;
                                    i.defaultResult = TaskDialogResult.OK;
                                    i.closeOnDisconnect = true;
                                });
                                if(orig != Properties.Settings.Default.SuggestMPUpgrades)
                                {
                                    Properties.Settings.Default.Save();
                                
                                }
                            }
                            finally
                            {
                                // The fields are cleared in finally so a failing Show does not
                                // block later warnings.
                                _tdWarning = null;
                                _verWarning = null;
                            }
                        }
                        else if (_verWarning == null || _verWarning < version)
                        {
                            // A dialog is already open. Its text is replaced only when the new
                            // version is higher than the one shown: for example, 2.5 replaces 2.3
                            // but 2.1 does not.
                            _verWarning = version;
                            _tdWarning.Content = string.Format(Properties.Localizable.StrUpdateNeededDueHmiClient, version.ToString(4));
                        }
                    });
                }
            }
        }
    }
}
