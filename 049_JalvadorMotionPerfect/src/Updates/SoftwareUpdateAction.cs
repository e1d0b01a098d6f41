/*
 * Handles updates of the main application. A check runs on a thread-pool thread: it fetches a
 * version string from the update-check URL and parses it. The revision is then tested against a
 * fixed threshold and the ignored-versions setting, and the status properties are set from the
 * result. Update downloads the package into a temporary file registered with a cleanup list and
 * verifies it against a CRC URL when one is configured. It then extracts it into a random
 * temporary folder. Finally it either starts the setup program and exits the app after
 * confirmation, or opens the extracted folder.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

using ICSharpCode.SharpZipLib.Zip;

using Pelrorix.Windows.Controls;

using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Updates
{
    class SoftwareUpdateAction : Jalvador.MotionPerfect.Updates.ComponentUpdaterBase
    {
        public static void Register()
        {
            // The constructor is private, so Register creates the only instances, and each call
            // registers a new one.
            Jalvador.BaseLib.Singleton<Jalvador.SharedLibrary.UpdateService>.Instance.RegisterUpdateComponent(new SoftwareUpdateAction());
        }

        private SoftwareUpdateAction() : base(Settings.Default.URLUpdateCheck, Settings.Default.URLDownload, Settings.Default.URLDownloadPage)
        {
        }

        public override void Update(System.Windows.Window parent)
        {
            using (WebClient client = new WebClient())
            {
                using (var fileCleanup = new Jalvador.SharedLibrary.FileCleanupList(true))
                {
                    // GetTempFileName creates an empty file. It is registered before the download,
                    // so the registration is in place even if DownloadCore throws.
                    string fileName = Path.GetTempFileName();
                    fileCleanup.Add(fileName);

                    bool isCanceled;
                    DownloadCore(client, this.DisplayName, _urlDownload, fileName, out isCanceled);

                    // The CRC check is skipped entirely when the URLCheckCRC setting is empty.
                    if (!String.IsNullOrEmpty(Jalvador.MotionPerfect.Properties.Settings.Default.URLCheckCRC))
                        CrcCheck(Jalvador.MotionPerfect.Properties.Settings.Default.URLCheckCRC, fileName);

                    // GetRandomFileName only builds a name and creates nothing. The checks below
                    // remove any file or folder already at that path, so extraction starts in a
                    // fresh folder.
                    string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    if (File.Exists(tempDir))
                        File.Delete(tempDir);
                    if (Directory.Exists(tempDir))
                        Directory.Delete(tempDir, true);

                    using (Stream stream = File.OpenRead(fileName))
                    {
                        FastZip zip = new FastZip();
                        try
                        {
                            // Any extraction failure is rethrown as an ApplicationException with a
                            // localized message, keeping the original exception as the inner one.
                            zip.ExtractZip(stream, tempDir, FastZip.Overwrite.Always, null, null, null, false, false);
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException(String.Format(LocalResources.StringTable.StrDownloadedFileIsCorruptedAndCanNotBeExtracted_0_, ex.Message), ex);
                        }

                        // Only a setup executable at the root of the archive triggers the install
                        // path; otherwise the files are just shown to the user.
                        string setupExe = Path.Combine(tempDir, "MotionPerfectSetup.exe");
                        if (File.Exists(setupExe))
                        {
                            // Any result other than OK returns without running setup and leaves
                            // the extracted files in the temporary folder.
                            if (MPMessageBox.Show(default(MPMessageBox.Outlook), parent, LocalResources.StringTable.StrShutdownMotionPerfect, LocalResources.StringTable.StrMotionPerfectNeedsToShutDown___, TaskDialogButton.Ok | TaskDialogButton.Cancel, TaskDialogResult.Ok, true) != TaskDialogResult.Ok)
                            {
                                return;
                            }
                            // Setup is started before the application is asked to exit.
                            System.Diagnostics.Process.Start(setupExe);
                            MotionPerfect.Solution.Instance.ExitApp();
                        }
                        else
                        {
                            // Without a setup executable, the user is shown the extracted folder.
                            parent.OpenFolderSelectFile(tempDir, this.DisplayName, string.Format(LocalResources.StringTable.Str_0_DownloadedTo_0_, DisplayName));
                        }
                    }
                }
            }
        }

        public override void CheckForUpdates(bool force)
        {
            if (!this.IsCheckingForUpdates)
            {
                this.UpdateError = false;
                this.UpdateErrorMessage = String.Empty;
                this.IsCheckingForUpdates = true;
                this.NeedsUpdate = false;
                this.AvailableVersion = String.Empty;
                this.UpdateIgnored = false;
                this.Status = LocalResources.StringTable.StrCheckingForUpdates_;
                // IsCheckingForUpdates is cleared on the worker once CheckForUpdatesCore returns,
                // which catches its own connection and parse errors. All status properties are
                // therefore set from a pool thread.
                ThreadPool.QueueUserWorkItem(delegate(object _)
                {
                    CheckForUpdatesCore();
                    this.IsCheckingForUpdates = false;
                });
            }
        }

        private void CheckForUpdatesCore()
        {
            // newRevision decides the outcome. For example, "5.6.1.40000" gives revision 40000 and
            // offers an update. "5.6.1" parses with revision -1, which falls to 0 and reports the
            // latest version installed.
            int newRevision = 0;
            System.Version newVersion = null;
            try
            {
                WebResponse response = null;
                try
                {
                    // The as-cast yields null for a non-HTTP URL. Then no request is sent,
                    // response stays null, and the check ends as "latest version installed".
                    HttpWebRequest requestWord = WebRequest.Create(Settings.Default.URLUpdateCheck) as HttpWebRequest;
                    if (requestWord != null)
                    {
                        requestWord.AllowAutoRedirect = true;
                        requestWord.Method = "GET";
                        requestWord.Accept = "image/gif, image/jpeg, image/pjpeg, image/pjpeg, application/x-shockwave-flash, application/xaml+xml, application/vnd.ms-xpsdocument, application/x-ms-xbap, application/x-ms-application, application/msword, */*";
                        requestWord.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; Trident/4.0; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.30; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729; .NET4.0C; .NET4.0E)";
                        requestWord.ContentLength = 0;
                        response = requestWord.GetResponse();
                    }
                }
                catch (Exception ex)
                {
                    // Connection failures are rewrapped with a localized message; the outer catch
                    // turns them into the error status.
                    throw new ApplicationException(String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToConnectToUpdateServer_X, ex.Message));
                }

                if (response != null)
                {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        // The whole response body must parse as a System.Version, otherwise the
                        // check fails with a wrong-data error.
                        if (!System.Version.TryParse(reader.ReadToEnd(), out newVersion))
                        {
                            throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrWrongUpdateDataReceived);
                        }
                        newRevision = newVersion.Revision;
                        // Revisions at or below this threshold count as no update; only higher
                        // revisions are checked against the IgnoreSoftwareUpdates list.
                        if (newRevision <= 32404)
                            newRevision = 0;
                        else if (IsIgnoredVersion(UpdateVersionFormatter.FormatUpdateVersion(newVersion), Jalvador.MotionPerfect.Properties.Settings.Default.IgnoreSoftwareUpdates))
                        {
                            // This is the only place UpdateIgnored becomes true; CheckForUpdates
                            // reset it to false before queuing the work.
                            this.UpdateIgnored = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // NeedsUpdate and AvailableVersion keep the cleared values set in CheckForUpdates.
                this.Status = LocalResources.StringTable.StrFailedToGetUpdateInformation;
                this.UpdateErrorMessage = ex.Message;
                this.UpdateError = true;
                return;
            }

            // An ignored version still publishes AvailableVersion, so the status and the "not
            // interested" prompt can name it, but NeedsUpdate stays false.
            if (newRevision > 0)
            {
                this.UpdateError = false;
                this.AvailableVersion = UpdateVersionFormatter.FormatUpdateVersion(newVersion);
                if (!this.UpdateIgnored)
                {
                    this.Status = LocalResources.StringTable.StrANewerVersionIsAvailableForDownload;
                    this.NeedsUpdate = true;
                }
                else
                {
                    this.Status = String.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrUpdateVersion_0_IsIgnored, this.AvailableVersion);
                }
                this.UpdateErrorMessage = String.Empty;
            }
            else
            {
                this.UpdateError = false;
                this.NeedsUpdate = false;
                this.AvailableVersion = String.Empty;
                this.Status = LocalResources.StringTable.StrYouHaveTheLatestVersionInstalled;
                this.UpdateErrorMessage = String.Empty;
            }
        }

        private static readonly System.Windows.ResourceKey _iconApplication = Jalvador.MotionPerfect.Themes.IconSet.Application;
        public override System.Windows.ResourceKey IconKey
        {
            get
            {
                return _iconApplication;
            }
        }

        public override string DisplayName
        {
            get
            {
                return "Motion Perfect";
            }
        }

        public override string Description
        {
            get
            {
                return LocalResources.StringTable.StrApplicationMainModule;
            }
        }

        public override string Version
        {
            get
            {
                return "5.6.1";
            }
        }

        public override bool AutoCheckForUpdates
        {
            get
            {
                return Jalvador.MotionPerfect.Properties.Settings.Default.CheckForUpdates;
            }
        }

        public override System.Windows.UIElement ReleaseNotes
        {
            get
            {
                return Jalvador.BaseLib.Singleton<UpdatesResourceDictionary>.Instance.AppReleaseNotesControl;
            }
        }

        protected override string IgnoreUpdateSettingName
        {
            get 
            {
                // Names the same setting that CheckForUpdatesCore reads its ignore list from.
                return "IgnoreSoftwareUpdates";
            }
        }
    }
}
