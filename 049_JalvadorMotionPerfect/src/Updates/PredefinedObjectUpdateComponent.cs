/*
 * Tracks update state for one set of predefined objects held by a manager. CheckForUpdates resets
 * the status fields and passes the check URL to a SystemUpdater built over the same manager. One
 * of its three callbacks (available, error, not found) then settles the fields. Update asks the
 * user, runs the download and install as a cancelable operation, and then raises change
 * notifications for Version and ReleaseNotes. Every direct read of the manager here happens inside
 * BeginUse, and subclasses decide which versions the user has chosen to ignore.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect.Updates
{
    public abstract class PredefinedObjectUpdateComponent<T> : ComponentUpdaterBase where T : Jalvador.SharedLibrary.IPredefinedObject
    {
        /// <summary>
        /// Sentinel compared in Version: System.Version overloads == for value equality, so a
        /// manager reporting 0.0 is shown as unknown rather than as "0.0".
        /// </summary>
        private static readonly System.Version UnknownVersion = new System.Version(0, 0);

        private SystemUpdater<T> _updater;
        private Jalvador.SharedLibrary.IPredefinedObjectsManager<T> _manager;

        public PredefinedObjectUpdateComponent(Jalvador.SharedLibrary.IPredefinedObjectsManager<T> manager, string urlCheck, string urlDownload, string urlPage)
            : base(urlCheck, urlDownload, urlPage)
        {
            _manager = manager;
            // The updater is built over the same manager instance as _manager, so checking,
            // installing and reading Version or ReleaseNotes all act on one object set.
            _updater = new SystemUpdater<T>(manager);
        }

        /// <summary>
        /// Receives the version already passed through UpdateVersionFormatter, so implementations
        /// compare against that formatted text, not a raw System.Version.
        /// </summary>
        protected abstract bool IsIgnoredVersion(string version);

        public override void CheckForUpdates(bool force)
        {
            // Blocks a second check while one is pending; each of the three callbacks below clears
            // IsCheckingForUpdates again.
            if (!this.IsCheckingForUpdates)
            {
                this.IsCheckingForUpdates = true;
                this.UpdateError = false;
                this.UpdateErrorMessage = String.Empty;
                this.Status = LocalResources.StringTable.StrCheckingForUpdates_;
                this.UpdateIgnored = false;
                this.NeedsUpdate = false;
                this.AvailableVersion = String.Empty;
                // Only the check URL is supplied; the empty strings and null fill the remaining
                // arguments. The outcome arrives through OnUpdateAvailable, OnUpdateError or
                // OnUpdatesNotFound rather than as a return value.
                _updater.CheckForUpdate(String.Empty, String.Empty, this._urlCheck, String.Empty, OnUpdateAvailable, OnUpdateError, OnUpdatesNotFound, null);
            }
        }

        private void OnUpdateAvailable(object sender, Jalvador.MotionPerfect.Updates.SystemUpdater<T>.UpdateEventArgs e )
        {
            string avail = Jalvador.MotionPerfect.Updates.UpdateVersionFormatter.FormatUpdateVersion(e.NewVersion);
            // An ignored version sets UpdateIgnored but leaves NeedsUpdate false. With
            // ShowOnlyUpdates on, the list control then shows it only while ignored updates are
            // displayed.
            if (IsIgnoredVersion(avail))
            {
                this.UpdateIgnored = true;
                this.UpdateError = false;
                this.UpdateErrorMessage = String.Empty;
                this.IsCheckingForUpdates = false;
                this.NeedsUpdate = false;
                this.AvailableVersion = Jalvador.MotionPerfect.Updates.UpdateVersionFormatter.FormatUpdateVersion(e.NewVersion);
                this.Status = String.Format(LocalResources.StringTable.StrUpdateVersion_0_IsIgnored, this.AvailableVersion);
            }
            else
            {
                this.UpdateError = false;
                this.UpdateErrorMessage = String.Empty;
                this.IsCheckingForUpdates = false;
                this.NeedsUpdate = true;
                this.Status = String.Format(LocalResources.StringTable.StrVersion_0_IsAvailableForDownload, avail);
                this.AvailableVersion = Jalvador.MotionPerfect.Updates.UpdateVersionFormatter.FormatUpdateVersion(e.NewVersion);
            }
        }

        /// <summary>
        /// NeedsUpdate, UpdateIgnored and AvailableVersion keep the cleared values set by
        /// CheckForUpdates, so an error never leaves an update offered.
        /// </summary>
        private void OnUpdateError(object sender, Jalvador.BaseLib.StringEventArgs error)
        {
            this.IsCheckingForUpdates = false;
            this.Status = LocalResources.StringTable.StrFailedToGetUpdateInformation;
            this.UpdateErrorMessage = error.Value;
            this.UpdateError = true;
        }

        /// <summary>
        /// NeedsUpdate and AvailableVersion stay as CheckForUpdates reset them (false and empty),
        /// so only the status text changes here.
        /// </summary>
        private void OnUpdatesNotFound(object sender, EventArgs e)
        {
            this.UpdateError = false;
            this.UpdateErrorMessage = String.Empty;
            this.IsCheckingForUpdates = false;
            this.Status = LocalResources.StringTable.StrYouHaveTheLatestVersionInstalled;
        }

        public override void Update(Window parent)
        {
            // The manager stays in use for the whole prompt, download and install, not just for
            // the install step.
            using (_manager.BeginUse())
            {
                if (_updater.PromptToInstall(LocalResources.StringTable.StrDownloadAndInstallLatestUpdates_, parent))
                {
                    try
                    {
                        // The lambda runs with a fresh communications context. If it throws,
                        // including on cancel, the catch below records the message and rethrows,
                        // and the status fields below are reset only on success.
                        Jalvador.SharedLibrary.CancelableOperation.ExecuteInThread<Jalvador.CommunicationsLibrary.SimpleCommunicationsContext>((oc) =>
                        {
                            Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrDownloadingOnlineUpdates_);
                            _updater.DownloadAndInstall(_urlDownload);
                        }, new Jalvador.CommunicationsLibrary.SimpleCommunicationsContext(), 500);
                        this.Status = LocalResources.StringTable.StrYouHaveTheLatestVersionInstalled;
                        this.UpdateIgnored = false;
                        this.NeedsUpdate = false;
                        this.AvailableVersion = String.Empty;
                        // Version and ReleaseNotes are read from the manager on every get, so
                        // these notifications make bindings pick up the newly installed data.
                        this.NotifyPropertyChanged("Version");
                        this.NotifyPropertyChanged("ReleaseNotes");
                    }
                    catch (Exception ex)
                    {
                        this.UpdateErrorMessage = ex.Message;
                        this.UpdateError = true;
                        throw;
                    }
                }
            }
        }
               
        public override string Version
        {
            get
            {
                System.Version version = null;
                try
                {
                    using (_manager.BeginUse())
                    {
                        version = _manager.Version;
                    }
                }
                catch (Exception)
                {
                    // do not bother about exceptions since this is used only for display purpose
                }
                // A null version covers both a manager that threw above and one that returned
                // null.
                if (version == null || version == UnknownVersion)
                    return Jalvador.SharedLibrary.Properties.Localizable.StrUnknown;
                return Jalvador.MotionPerfect.Updates.UpdateVersionFormatter.FormatUpdateVersion(version);
            }
        }

        public override bool AutoCheckForUpdates
        {
            get
            {
                return Jalvador.MotionPerfect.Properties.Settings.Default.CheckForPackageUpdates;
            }
        }

        public override UIElement ReleaseNotes
        {
            get
            {
                // The control comes from the singleton resource dictionary. Its DataContext is
                // reassigned to this manager's release notes on every read.
                System.Windows.FrameworkElement control = Jalvador.BaseLib.Singleton<UpdatesResourceDictionary>.Instance.ReleaseNotesTextBoxControl;
                using (_manager.BeginUse())
                {
                    control.DataContext = _manager.ReleaseNotes;
                }
                return control;
            }
        }
    }
}
