/*
 * Keeps a per-user working copy of the IEC 61131-3 HWDef folder in step with two sources: the copy
 * installed beside the plug-in, and a zip archive stored on the connected controller. The
 * constructor derives every folder path and subscribes to connection and desktop-load events, so
 * that a check runs after each new connection. CheckForUpdate compares the working CRC.xml with
 * the controller firmware and archive CRC. DownloadUpdate fetches and verifies the archive and
 * stages it in the HWDef_Update folder. InstallUpdate later applies that staged folder over the
 * working folder, with a backup. Every state change is published through property notifications
 * for a bound update view.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.XSD;
using IOPath = System.IO.Path;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    /// <summary>
    /// Implements the update-component contract; CurrentState is the single value from which
    /// Status, IsCheckingForUpdates and the four action texts are computed.
    /// </summary>
    public class HWDefUpdater : NotifyPropertyChangedBase, IUpdateComponent
    {
        /// <summary>
        /// Installed reference folder under the plug-in folder; its CRC.xml is what NeedsSystemCopy
        /// compares the working copy against.
        /// </summary>
        readonly string INSTALL_PATH;
        readonly string INSTALL_CRC_PATH;
        /// <summary>
        /// Working HWDef folder under the data path; its CRC.xml (USER_CRC_PATH) feeds Version,
        /// NeedsSystemCopy and CheckForUpdate.
        /// </summary>
        readonly string SYSTEM_PATH;
        readonly string USER_CRC_PATH;

        /// <summary>
        /// The suffixes are appended to the folder string rather than combined, so for
        /// &lt;data&gt;\HWDef the staging root is &lt;data&gt;\HWDef_Update, the staged content is
        /// &lt;data&gt;\HWDef_Update\HWDef and the backup is &lt;data&gt;\HWDef_Backup, all
        /// siblings of the working folder.
        /// </summary>
        readonly string SYSTEM_UPDATE_PATH_ROOT;
        readonly string SYSTEM_UPDATE_PATH;
        readonly string SYSTEM_UPDATE_CRC_PATH;
        readonly string SYSTEM_BACKUP_PATH;

        const string HWDEF = "HWDef";
        const string CRC_XML = "CRC.xml";
        const string UPDATE_SUFFIX = "_Update";
        const string BACKUP_SUFFIX = "_Backup";
        const string FILTER_FILE_NAME = "FunctionBlocksFilter.xml";

        /// <summary>
        /// Program name of the archive on the controller, used both to read its CRC and to transfer
        /// it.
        /// </summary>
        const string HWDEF_ZIP = "HWDEF_ZIP";
        /// <summary>
        /// Element and attribute names shared by ReadSystemVersion and the CRC.xml that
        /// PrepareSystemUpdate writes, so the two formats stay matched.
        /// </summary>
        const string s_keySystemInfo = "SystemInfo";
        const string s_keyCRC = "CRC";
        const string s_keyVersion = "Version";
        const string s_keyTranslation = "Translation";

        public readonly string ExternalFunctionsFilterPath;
        public readonly string TranslationFolderPath;
        /// <summary>
        /// Set when a connection comes up and consumed on the next desktop load, so each new
        /// connection triggers one automatic check.
        /// </summary>
        private bool _checkForUpdates = false;
        private string _availableVersion = string.Empty;
        private State _currentState;
        private bool _needsUpdate = false;
        private bool _updateIgnored = false;
        private string _updateErrorMessage = string.Empty;
        private bool _isRegistered = false;

        public HWDefUpdater()
        {
            // These two subscriptions together schedule the automatic check: the connection event
            // arms it, the desktop-load event runs it.
            ServiceManager.GetService<ApplicationEventsSink>().ControllerStateChanged += OnControllerStateChanged;
            ServiceManager.GetService<ApplicationEventsSink>().DesktopLoaded += OnMainWindowDesktopLoaded;

            string pluginPath = ServiceManager.GetService<PluginFolderLocator>().Path;
            INSTALL_PATH = IOPath.Combine(pluginPath, HWDEF);
            INSTALL_CRC_PATH = IOPath.Combine(INSTALL_PATH, CRC_XML);

            string userPath = NativeAPI.K5IniHelper.GetDataPath();
            userPath = userPath + @"\";
            SYSTEM_PATH = IOPath.Combine(userPath, HWDEF);
            USER_CRC_PATH = IOPath.Combine(SYSTEM_PATH, CRC_XML);

            SYSTEM_UPDATE_PATH_ROOT = SYSTEM_PATH + UPDATE_SUFFIX;
            SYSTEM_UPDATE_PATH = IOPath.Combine(SYSTEM_UPDATE_PATH_ROOT, HWDEF);
            SYSTEM_UPDATE_CRC_PATH = IOPath.Combine(SYSTEM_UPDATE_PATH, CRC_XML);
            SYSTEM_BACKUP_PATH = SYSTEM_PATH + BACKUP_SUFFIX;

            // The filter file lives inside the working HWDef folder, so it sits in the tree that
            // updates copy over.
            ExternalFunctionsFilterPath = IOPath.Combine(SYSTEM_PATH, FILTER_FILE_NAME);
            TranslationFolderPath = IOPath.Combine(pluginPath, s_keyTranslation);
        }

        #region Properties
        #region IUpdateComponent

        public ResourceKey IconKey => IconSet.ProgramIEC;
        public string DisplayName => Localizable.StrFunctionBlocks;
        public string Description => "IEC 61131-3 function blocks.";
        /// <summary>
        /// Reads the working CRC.xml on every get; an unreadable file yields the localized
        /// not-available text, otherwise the version is formatted with the current culture.
        /// </summary>
        public string Version
        {
            get
            {
                ushort crc = 0;
                double version = 0;
                if (!ReadSystemVersion(out crc, out version, USER_CRC_PATH))
                {
                    return Jalvador.SharedLibrary.Properties.Localizable.StrNA;
                }

                return version.ToString();
            }
        }
        #endregion
        public string AvailableVersion
        {
            get { return _availableVersion; }
            private set
            {
                if (_availableVersion != value)
                {
                    _availableVersion = value;
                    NotifyPropertyChanged("AvailableVersion");
                }
            }
        }
        /// <summary>
        /// Only a real change notifies, and it also notifies every property derived from the state,
        /// because those have no backing fields of their own.
        /// </summary>
        public State CurrentState
        {
            get { return _currentState; }
            private set
            {
                if (_currentState != value)
                {
                    _currentState = value;

                    NotifyPropertyChanged("CurrentState");
                    NotifyPropertyChanged("Status");
                    NotifyPropertyChanged("IsCheckingForUpdates");

                    NotifyPropertyChanged("UpdateDisplayName");
                    NotifyPropertyChanged("UpdateDescription");
                    
                    NotifyPropertyChanged("DownloadDisplayName");
                    NotifyPropertyChanged("DownloadDescription");
                }
            }
        }
        /// <summary>
        /// The state picks the base text, and any error message is appended after a space, e.g. the
        /// failed text followed by "Controller not in channel mode.".
        /// </summary>
        public string Status
        {
            get
            {
                string status = string.Empty;
                switch (CurrentState)
                {
                    case State.UpToDate: status = Localizable.StrNoUpdatesAvailable_; break;
                    case State.NeedUpdate: status = Localizable.StrUpdatesAvailable_; break;
                    case State.UpdateIgnored: status = Localizable.StrUpdateIgnored_; break;
                    case State.Updating: status = Localizable.StrUpdateInProgress_; break;
                    case State.UpdateCheck: status = Localizable.StrCheckingForUpdates_; break;
                    case State.UpdateFailed: status = Localizable.StrUpdateFailed_; break;
                    case State.UpdatePending: status = Localizable.StrUpdateIsReadyToBeInstalled_; break;
                }

                if (!string.IsNullOrEmpty(UpdateErrorMessage))
                {
                    return string.Format("{0} {1}", status, UpdateErrorMessage);
                }

                return status;
            }
        }
        /// <summary>
        /// Both the check phase and the download phase count as busy.
        /// </summary>
        public bool IsCheckingForUpdates { get { return CurrentState == State.UpdateCheck || CurrentState == State.Updating; } }
        public bool UpdateError { get { return !string.IsNullOrEmpty(_updateErrorMessage); } }
        public string UpdateErrorMessage
        {
            get { return _updateErrorMessage; }
            private set
            {
                if (_updateErrorMessage != value)
                {
                    _updateErrorMessage = value;
                    NotifyPropertyChanged("UpdateErrorMessage");
                    NotifyPropertyChanged("UpdateError");
                }
            }
        }
        /// <summary>
        /// Setting true also moves the state to NeedUpdate; setting false leaves the state alone,
        /// so callers set the final state themselves afterwards.
        /// </summary>
        public bool NeedsUpdate
        {
            get { return _needsUpdate; }
            private set
            {
                if (_needsUpdate != value)
                {
                    _needsUpdate = value;
                    NotifyPropertyChanged("NeedsUpdate");
                    if (value) CurrentState = State.NeedUpdate;
                }
            }
        }
        /// <summary>
        /// Same pattern as NeedsUpdate: true forces the UpdateIgnored state, false changes only the
        /// flag.
        /// </summary>
        public bool UpdateIgnored
        {
            get { return _updateIgnored; }
            private set
            {
                if (_updateIgnored != value)
                {
                    _updateIgnored = value;
                    NotifyPropertyChanged("UpdateIgnored");
                    if (value) CurrentState = State.UpdateIgnored;
                }
            }
        }
        public bool AutoCheckForUpdates { get { return true; } }
        public System.Windows.UIElement ReleaseNotes { get { return null; } }

        #endregion
        #region EventHandlers

        /// <summary>
        /// Runs the deferred check only if a connection came up since the last run and the
        /// controller is still connected. The flag is cleared before checking, so a failing check
        /// is not retried at every desktop load. force is true, so a staged update does not
        /// short-circuit the comparison.
        /// </summary>
        private void OnMainWindowDesktopLoaded(object sender, EventArgs e)
        {
            var controller = MPSingletons.Controller;
            if (controller != null && controller.ConnectionState == ConnectionState.Connected && _checkForUpdates)
            {
                _checkForUpdates = false;
                try
                {
                    CheckForUpdate(controller, true);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.UnexpectedError, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Only a transition into Connected arms the check; repeated Connected notifications with
        /// an old state of Connected do not.
        /// </summary>
        private void OnControllerStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            if (e.NewState == ConnectionState.Connected && e.OldState != ConnectionState.Connected)
            {
                _checkForUpdates = true;
            }
        }
        #endregion
        #region SystemHWDef Helpers
        /// <summary>
        /// Returns true when the working CRC.xml is unreadable, or when the CRCs differ and
        /// CompareFirmwareVersions ranks the installed version above the working one. For example,
        /// working 2.0/CRC 100 against installed 2.1/CRC 200 gives true, while equal CRCs give
        /// false whatever the versions. An unreadable installed CRC.xml throws.
        /// </summary>
        private bool NeedsSystemCopy()
        {
            ushort userMainCrc = 0;
            double userMainVersion = 0;
            if (!ReadSystemVersion(out userMainCrc, out userMainVersion, USER_CRC_PATH))
            {
                return true;
            }

            ushort serverCrc = 0;
            double serverVersion = 0;
            if (!ReadSystemVersion(out serverCrc, out serverVersion, INSTALL_CRC_PATH))
            {
                throw new ApplicationException(Localizable.StrMPInstallationIsDamaged);
            }

            return userMainCrc != serverCrc && FeaturesHelper.CompareFirmwareVersions(serverVersion, userMainVersion) > 0; ;
        }
        /// <summary>
        /// Copies the installed folder over the working folder; a failure is logged and reported as
        /// false, which InstallUpdate does not inspect.
        /// </summary>
        private bool InstallSystemCopy()
        {
            try
            {
                Windows.Native.DirectoryCopy.CopyDirectory(INSTALL_PATH, SYSTEM_PATH);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.UnexpectedError, ex.Message, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether the controller's archive should replace the working copy and sets the
        /// state accordingly; every exception ends in UpdateFailed with its message rather than
        /// leaving this method.
        /// </summary>
        private void CheckForUpdate(IController controller, bool force)
        {
            double fwVersion = 0;
            try
            {
                if (!controller.IsInChannelMode) throw new ApplicationException("Controller not in channel mode.");

                // The flags are reset before UpdateCheck is set; resetting them to false does not
                // change the state, so UpdateCheck is the state that is shown.
                NeedsUpdate = false;
                UpdateIgnored = false;
                UpdateErrorMessage = string.Empty;
                AvailableVersion = string.Empty;
                CurrentState = State.UpdateCheck;

                if (!controller.SupportsFeature("IEC_HWDef_On_Controller")) throw new ApplicationException("Controller does not support automatic updates.");

                // Read before any early return, so the finally block reports the real firmware; if
                // an exception comes first, AvailableVersion becomes "0".
                fwVersion = controller.FirmwareVersion;
                // Without force, an already staged update ends the check as UpdatePending;
                // NeedsUpdate is set first because its setter would otherwise overwrite the
                // pending state.
                if (!force && HasPendingUpdate())
                {
                    NeedsUpdate = true;
                    CurrentState = State.UpdatePending;
                    return;
                }

                // The stored version is parsed invariantly; when CompareFirmwareVersions does not
                // rank the controller firmware above it, the check stops as ignored. A missing or
                // unparsable setting lets the check continue.
                var fwVersionSubmittedForDisablingAutoUpdate = Settings.Default.DoNotUpdateHwDefsFwVersion;
                double fw;
                if (fwVersionSubmittedForDisablingAutoUpdate != null && 
                    double.TryParse(fwVersionSubmittedForDisablingAutoUpdate, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out fw) && 
                    FeaturesHelper.CompareFirmwareVersions(fwVersion, fw) <= 0)
                {
                    UpdateIgnored = true;
                    return;
                }

                ushort userMainCrc = 0;
                double userMainVersion = 0;
                // A working copy without a readable CRC.xml always needs the update, and the state
                // shows an explanatory message appended.
                if (!ReadSystemVersion(out userMainCrc, out userMainVersion, USER_CRC_PATH))
                {
                    NeedsUpdate = true;
                    UpdateErrorMessage = Localizable.StrMissingSystemInfo_;
                    return;
                }

                ushort serverCrc = 0;
                if (!controller.GetProgramCRC(HWDEF_ZIP, out serverCrc))
                {
                    throw new ApplicationException(Localizable.StrFailedToReadUpadteFileCRC);
                }

                // An update is needed only when the working version is not ranked above the
                // controller firmware and the CRCs differ, e.g. working 2.1/CRC 100, firmware 2.1,
                // archive CRC 200 gives NeedUpdate.
                if (FeaturesHelper.CompareFirmwareVersions(userMainVersion, fwVersion) <= 0 && userMainCrc != serverCrc)
                {
                    NeedsUpdate = true;
                }

                if (!NeedsUpdate) CurrentState = State.UpToDate;
            }
            catch (Exception ex)
            {
                UpdateErrorMessage = ex.Message;
                CurrentState = State.UpdateFailed;
            }
            finally
            {
                // Runs on every exit path, including the early returns.
                AvailableVersion = fwVersion.ToString();
            }
        }

        /// <summary>
        /// Fixed temp file name; DownloadUpdate deletes it before and after each use.
        /// </summary>
        private string UpdateFileDownloadName { get { return IOPath.Combine(IOPath.GetTempPath(), "IEC61131_Update"); } }
        public bool IsRegistered
        {
            get { return _isRegistered; }
        }
        /// <summary>
        /// Transfers the controller archive, checks it against the controller's CRC and stages it
        /// as a pending update. On failure it restores the ignored flag, records the error and
        /// rethrows.
        /// </summary>
        private void DownloadUpdate(IController controller)
        {
            // A staged update is never downloaded again; the caller just sees UpdatePending.
            if (HasPendingUpdate())
            {
                CurrentState = State.UpdatePending;
                return;
            }

            var localName = UpdateFileDownloadName;
            if (File.Exists(localName)) File.Delete(localName);

            // Kept so a failed download can restore the ignored state that is cleared below.
            var updatePostponed = UpdateIgnored;
            try
            {
                UpdateErrorMessage = string.Empty;
                UpdateIgnored = false;
                CurrentState = State.Updating;

                CancelableOperation.ExecuteInThread((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrTransferringUpdateFile___);
                    controller.TransferFromController(localName, HWDEF_ZIP, ProgramType_t.LANGUAGE_HWDEF, ProgramStorage_t.DEFAULT);
                }, new SimpleCommunicationsContext());

                ushort serverCrc = 0;
                // The CRC16 of the downloaded bytes must equal the CRC the controller reports for
                // the archive; a mismatch aborts before anything is staged.
                if (!controller.GetProgramCRC(HWDEF_ZIP, out serverCrc))
                {
                    throw new ApplicationException(Localizable.StrFailedToReadUpadteFileCRC);
                }

                using (var file = File.OpenRead(localName))
                {
                    if (CRC16.Compute(file) != serverCrc) throw new ApplicationException(Localizable.StrDataIntegrityCheckFailed_);
                }

                // The controller's full version string becomes the Version recorded in the staged
                // CRC.xml.
                PrepareSystemUpdate(localName, serverCrc, controller.FullVersionString);

                CurrentState = State.UpdatePending;
            }
            catch (Exception ex)
            {
                if (updatePostponed) UpdateIgnored = true;
                UpdateErrorMessage = ex.Message;

                CurrentState = State.UpdateFailed;

                // Rethrown with its stack preserved, so Update and Download stop before showing
                // their completion dialogs.
                throw ex.PreserveStack();
            }
            finally
            {
                // The temp archive is removed whether or not staging succeeded; by then its
                // contents are already extracted.
                if (File.Exists(localName)) File.Delete(localName);
            }
        }

        /// <summary>
        /// First refreshes the working copy from the installed folder when NeedsSystemCopy says so,
        /// then applies any staged update on top. Failures are shown in a warning box and logged,
        /// never rethrown.
        /// </summary>
        public void InstallUpdate()
        {
            try
            {
                if (NeedsSystemCopy()) InstallSystemCopy();
                if (HasPendingUpdate()) InstallSystemUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Localizable.StrFailedToInstallIECUpdate_0_, ex.Message), Localizable.TitleHWDefUpdateFailed, MessageBoxButton.OK, MessageBoxImage.Warning);
                Logger.LogMessage(LogMessageType.UnexpectedError, ex.Message, ex);
            }
        }
        /// <summary>
        /// Persists the controller's full version as the ignore marker that CheckForUpdate compares
        /// against, propagates the settings, and then switches to UpdateIgnored with no error text.
        /// </summary>
        private void DisableUpdateForThatFwVersion()
        {
            var currentFw = MPSingletons.Controller.FullVersionString;
            Settings.Default.DoNotUpdateHwDefsFwVersion = currentFw;
            Settings.Default.Save();

            MPSingletons.App.PropagateSettingsChangesCrossDomains<Settings>();

            UpdateErrorMessage = string.Empty;
            UpdateIgnored = true;
        }

        /// <summary>
        /// Scans only top-level elements for one named SystemInfo, matched case-insensitively. Both
        /// the CRC and Version attributes must parse, e.g. CRC="513" Version="2.5" gives 513 and
        /// 2.5. A load or parse failure returns false. If no SystemInfo element exists, it returns
        /// true with both values left at 0.
        /// </summary>
        private bool ReadSystemVersion(out ushort crc, out double version, string fileName)
        {
            crc = 0;
            version = 0;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);

                foreach (var node in doc.ChildNodes.OfType<XmlElement>())
                {
                    if (string.Compare(s_keySystemInfo, node.Name, true) != 0) continue;

                    var attribute = node.GetAttribute(s_keyCRC);
                    if (string.IsNullOrEmpty(attribute) || !ushort.TryParse(attribute, out crc)) return false;

                    attribute = node.GetAttribute(s_keyVersion);
                    if (string.IsNullOrEmpty(attribute) || !double.TryParse(attribute, NumberStyles.Float, CultureInfo.InvariantCulture, out version)) return false;

                    break;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// A pending update means the staging root exists and holds at least one file or subfolder;
        /// an empty root counts as none.
        /// </summary>
        private bool HasPendingUpdate()
        {
            return Directory.Exists(SYSTEM_UPDATE_PATH_ROOT) && (Directory.EnumerateFiles(SYSTEM_UPDATE_PATH_ROOT).FirstOrDefault() != null || Directory.EnumerateDirectories(SYSTEM_UPDATE_PATH_ROOT).FirstOrDefault() != null);
        }
        /// <summary>
        /// Backs up the working folder, copies the staged content over it, then deletes the backup.
        /// The finally block always discards the staged update and restores from any remaining
        /// backup, which exists only when the copy or the delete failed. Copy exceptions still
        /// propagate to InstallUpdate.
        /// </summary>
        private void InstallSystemUpdate()
        {
            try
            {
                PrepareBackup();
                Windows.Native.DirectoryCopy.CopyDirectory(SYSTEM_UPDATE_PATH, SYSTEM_PATH);
                DeleteBackup();
            }
            finally
            {
                RemoveUpdate();
                RevertBackup();
            }
        }
        /// <summary>
        /// Any stale backup is removed first; errors are only logged, so installation proceeds even
        /// without a backup.
        /// </summary>
        private void PrepareBackup()
        {
            try
            {
                DeleteBackup();
                if (Directory.Exists(SYSTEM_PATH))
                {
                    Windows.Native.DirectoryCopy.CopyDirectory(SYSTEM_PATH, SYSTEM_BACKUP_PATH);
                }
                
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.UnexpectedError, ex.Message, ex);
            }
        }
        private void DeleteBackup()
        {
            try
            {
                Windows.Native.DirectoryCopy.DeleteDirectoryRecursive(SYSTEM_BACKUP_PATH);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.UnexpectedError, ex.Message, ex);
            }
        }
        /// <summary>
        /// Restores only when a backup folder is still present; copy errors are logged.
        /// </summary>
        private void RevertBackup()
        {
            if (Directory.Exists(SYSTEM_BACKUP_PATH))
            {
                try
                {
                    Windows.Native.DirectoryCopy.CopyDirectory(SYSTEM_BACKUP_PATH, SYSTEM_PATH);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.UnexpectedError, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Replaces any previous staged tree with the extracted archive and then writes a CRC.xml
        /// beside the staged content. The CRC.xml path is HWDef_Update\HWDef, so the archive must
        /// create that HWDef folder for the FileStream to open.
        /// </summary>
        private void PrepareSystemUpdate(string updateFilePath, ushort crc, string fullFirmwareVersion)
        {
            RemoveUpdate();
            try
            {
                using (var fs = new FileStream(updateFilePath, FileMode.Open, FileAccess.Read))
                {
                    var zip = new ICSharpCode.SharpZipLib.Zip.FastZip();
                    // Extraction targets the staging root and overwrites existing entries.
                    zip.ExtractZip(fs, SYSTEM_UPDATE_PATH_ROOT, ICSharpCode.SharpZipLib.Zip.FastZip.Overwrite.Always, null, null, null, false, false);
                }
            }
            catch (ICSharpCode.SharpZipLib.Zip.ZipException ex)
            {
                // Zip archive is corrupted.
                var msg = new HwDefUpdateFailureMessage();
                // The report dialog carries a postpone checkbox; when ticked, this firmware
                // version is marked as ignored before the download is aborted.
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.TitleHWDefUpdateDownloadFailed, ex, msg);

                // Disable updates for that fw version if checked
                if (msg.cbPostpone.IsChecked.GetValueOrDefault()) 
                    DisableUpdateForThatFwVersion();

                // Wrapped so the exception reaches DownloadUpdate's catch, which records the
                // failure.
                throw new CancelableOperationException(ex);
            }

            // FileMode.Create truncates any existing file; the element and attributes written here
            // are exactly those ReadSystemVersion expects.
            using (var fs = new FileStream(SYSTEM_UPDATE_CRC_PATH, FileMode.Create, FileAccess.ReadWrite))
            {
                using (var writer = new XmlTextWriter(fs, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;

                    writer.WriteStartDocument();
                    writer.WriteStartElement(s_keySystemInfo);
                    writer.WriteAttributeString(s_keyCRC, crc.ToString());
                    writer.WriteAttributeString(s_keyVersion, fullFirmwareVersion);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                }
            }
        }
        /// <summary>
        /// Errors are logged only, so a locked staging folder can leave a pending update in place.
        /// </summary>
        private void RemoveUpdate()
        {
            try
            {
                Windows.Native.DirectoryCopy.DeleteDirectoryRecursive(SYSTEM_UPDATE_PATH_ROOT);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.UnexpectedError, ex.Message, ex);
            }
        }
        #endregion

        #region IUpdateComponent API
        /// <summary>
        /// Does nothing when no controller is present.
        /// </summary>
        public void CheckForUpdates(bool force)
        {
            var controller = MPSingletons.Controller;
            if (controller != null)
            {
                CheckForUpdate(controller, force);
            }
        }

        /// <summary>
        /// Downloads and stages the update, then offers a restart that passes the current process
        /// id as the parent argument. Cancelling re-runs the check without force, which reports the
        /// staged update as UpdatePending.
        /// </summary>
        public void Update(Window parent)
        {
            var controller = MPSingletons.Controller;
            if (controller != null)
            {
                DownloadUpdate(controller);
                var dr = MPMessageBox.Show(parent,
                    Localizable.StrRestartMotionPerfect,
                    Localizable.StrTransferCompletedPressOKToRestart,
                    Pelrorix.Windows.Controls.TaskDialogButton.OKCancel, Pelrorix.Windows.Controls.TaskDialogResult.OK, true);
                if (dr == Pelrorix.Windows.Controls.TaskDialogResult.OK)
                {
                    MPSingletons.App.RequestRestart(string.Format("/parent={0}", System.Diagnostics.Process.GetCurrentProcess().Id.ToString()));
                }
                else
                {
                    CheckForUpdates(false);
                }
            }
        }
        /// <summary>
        /// The action texts switch to install wording once an update is staged, since downloading
        /// is then already done.
        /// </summary>
        public string UpdateDisplayName { get { return CurrentState == State.UpdatePending ? Localizable.StrInstallNow : Localizable.StrDownloadAndInstallNow; } }
        public string UpdateDescription { get { return CurrentState == State.UpdatePending ? Localizable.StrRestartMotionPerfectToCompleteTheUpdate_ : Localizable.StrDownloadAndInstallNowDetails; } }

        public string DownloadDisplayName { get { return CurrentState == State.UpdatePending ? Localizable.StrInstallLater : Localizable.StrDownloadAndInstallLater; } }
        public string DownloadDescription { get { return CurrentState == State.UpdatePending ? Localizable.StrUpdatesWillBeInstalledAutomaticallyNextTimeYouStartMotionPerfect_ : Localizable.StrDownloadAndInstallLaterDetails; } }

        /// <summary>
        /// Stages the update and only informs the user that installation happens later; download
        /// errors propagate before the message appears.
        /// </summary>
        public void Download(string title, Window parent)
        {
            var controller = MPSingletons.Controller;
            if (controller != null)
            {
                DownloadUpdate(controller);
                MPMessageBox.Show(parent, Localizable.StrTransferCompleted, Localizable.StrTheUpdateWillBeInstalledLater);
            }
        }

        public void OpenDownloadPage()
        {
        }
        public void IgnoreUpdate()
        {
            DisableUpdateForThatFwVersion();
        }
        #endregion
        /// <summary>
        /// Guards against registering the same component twice with the update service.
        /// </summary>
        public void Register()
        {
            if (!IsRegistered)
            {
                Singleton<UpdateService>.Instance.RegisterUpdateComponent(this);
                _isRegistered = true;
            }
        }

        public void Unregister()
        {
        }

        /// <summary>
        /// UpdateCheck and Updating are the two states that IsCheckingForUpdates treats as busy.
        /// </summary>
        public enum State
        {
            UpToDate = 0,
            NeedUpdate = 1,
            UpdateIgnored = 2,
            UpdateFailed = 3,
            UpdatePending = 4,
            UpdateCheck = 5,
            Updating = 6,
        }
    }
}
