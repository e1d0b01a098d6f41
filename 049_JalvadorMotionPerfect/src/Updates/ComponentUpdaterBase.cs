/*
 * Holds the state and shared plumbing that the concrete update components build on. It keeps three
 * URLs fixed at construction, change-notifying status properties for binding, and static helpers
 * that fetch, checksum and download update files. Subclasses supply the check and update logic and
 * the name of the setting that stores ignored versions. Download resolves the server's final
 * download address on a worker thread, asks where to save, then hands the WebClient to
 * DownloadCore, which polls the asynchronous transfer so progress and cancel work. IgnoreUpdate
 * adds the available version to a '|'-separated setting, which IsIgnoredVersion later reads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.Properties;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Windows.Native;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect.Updates
{
    public abstract class ComponentUpdaterBase : NotifyPropertyChangedBase, IUpdateComponent
    {
        /// <summary>
        /// The URLs are fixed at construction. _urlPage feeds OpenDownloadPage and URLDownloadPage,
        /// _urlDownload is requested by Download, and _urlCheck is only stored here.
        /// </summary>
        protected readonly string _urlPage;
        protected readonly string _urlDownload;
        protected readonly string _urlCheck;

        private bool _isCheckingForUpdates;
        private bool _needsUpdate;
        private bool _updateError;
        private bool _updateIgnored;
        private string _updateErrorMessage;
        private string _status;
        private string _availableVersion;

        public abstract void CheckForUpdates(bool force);
        public abstract void Update(Window parent);

        /// <summary>
        /// Key into Settings.Default under which IgnoreUpdate stores the '|'-separated ignored
        /// versions. If the value there is not a string, it reads as null and so as an empty set.
        /// </summary>
        protected abstract string IgnoreUpdateSettingName { get; }

        protected ComponentUpdaterBase(string urlCheck, string urlDownload, string urlPage)
        {
            _urlCheck = urlCheck;
            _urlDownload = urlDownload;
            _urlPage = urlPage;
        }

        public string UpdateDisplayName
        {
            get
            {
                return StringTable.StrDownloadAndInstall;
            }
        }

        public string UpdateDescription
        {
            get
            {
                return StringTable.StrDownloadAndInstallTheLatestUpdatesAutomatically;
            }
        }

        public string DownloadDisplayName
        {
            get
            {
                return StringTable.StrDownloadToFile_;
            }
        }

        public string DownloadDescription
        {
            get
            {
                return StringTable.StrDownloadTheLatestUpdatesToAFileOnYourPC;
            }
        }

        /// <summary>
        /// Downloads the latest update to a file the user picks. A GET to _urlDownload follows
        /// redirects, so the response's final URI names the real file, and its last path segment
        /// becomes the suggested name. Errors other than cancellation are shown in a message box
        /// rather than thrown, and any file already written is deleted.
        /// </summary>
        public virtual void Download(string title, Window parent)
        {
            // Created outside the try so the error handler can still cancel its transfer. It is
            // disposed only after DownloadCore and the handler have finished.
            using (WebClient client = new WebClient())
            {
                string fileName = String.Empty;
                bool operationCanceled = false;
                try
                {                    
                    // Set by the worker lambda below and read once ExecuteInThread has returned;
                    // it stays empty if no response came back.
                    string downloadUrl = string.Empty;

                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(context =>
                    {
                        WebResponse response = null;
                        try
                        {
                            HttpWebRequest request = WebRequest.Create(_urlDownload) as HttpWebRequest;

                            if (request != null)
                            {
                                request.AllowAutoRedirect = true;
                                request.Method = "GET";
                                // Browser-like Accept and User-Agent headers are sent; the same
                                // values are repeated in CrcCheck and in
                                // SystemUpdater.GetVersionOnServer.
                                request.Accept = "image/gif, image/jpeg, image/pjpeg, image/pjpeg, application/x-shockwave-flash, application/xaml+xml, application/vnd.ms-xpsdocument, application/x-ms-xbap, application/x-ms-application, application/msword, */*";
                                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; Trident/4.0; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.30; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729; .NET4.0C; .NET4.0E)";
                                request.ContentLength = 0;
                                response = request.GetResponse();
                            }
                        }
                        catch (Exception x)
                        {
                            // Any connection failure is rewrapped with a localized message, which
                            // the outer handler then shows.
                            throw new ApplicationException(string.Format(Localizable.StrFailedToConnectToUpdateServer_X, x.Message));
                        }
 
                        if (response != null)
                        {
                            // ResponseUri is the address after all redirects, which can differ
                            // from _urlDownload itself.
                            downloadUrl = response.ResponseUri.ToString();
                        }
                    }, new SimpleCommunicationsContext(), 500);

                    if (string.IsNullOrEmpty(downloadUrl))
                        throw new ApplicationException(StringTable.StrInvalidResponseReturnedByUpdateServer);

                    // The file name is whatever follows the last slash: for example
                    // '.../files/setup.exe' gives 'setup.exe'. A URL ending in '/', or with no
                    // slash after index 0, is rejected as an invalid response.
                    int i = downloadUrl.LastIndexOf('/');
                    if (i <= 0 || i + 1 >= downloadUrl.Length)
                        throw new ApplicationException(StringTable.StrInvalidResponseReturnedByUpdateServer);
                    
                    fileName = downloadUrl.Substring(i + 1);

                    // Cancelling the dialog throws OperationCanceledException, which lands in the
                    // catch below like any other failure.
                    FileSaveDialog dlg = new FileSaveDialog("Updates");
                    dlg.FileName = fileName;
                    
                    if (!dlg.ShowDialog().GetValueOrDefault())
                        throw new OperationCanceledException();
                    
                    fileName = dlg.FileName;

                    //Now download
                    DownloadCore(client, title, downloadUrl, fileName, out operationCanceled);
                    // Reached only after a successful download; the saved path and localized
                    // captions are passed to the parent window's OpenFolderSelectFile.
                    parent.OpenFolderSelectFile(fileName, string.Format(StringTable.Str_0_Downloaded, title), string.Format(StringTable.Str_0_DownloadedTo_0_, title));
                }
                catch (Exception x)
                {
                    // operationCanceled is true when DownloadCore has already cancelled the
                    // transfer itself. For any other exception that IsCancel reports as a cancel,
                    // the client is told to cancel here.
                    if (x.IsCancel() && !operationCanceled)
                    {
                        client.CancelAsync();
                    }

                    // Removes whatever was written, swallowing delete failures so the original
                    // error is still the one reported.
                    try
                    {
                        if(System.IO.File.Exists(fileName))
                            System.IO.File.Delete(fileName);
                    }
                    catch (Exception)
                    {
                    }

                    // Cancellations end silently; other errors are shown to the user and not
                    // rethrown.
                    if (!x.IsCancel())
                        MessageBox.Show(x.Message, title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Parses the ignored-versions setting. For example, '1.2 | 1.3' gives {'1.2', '1.3'} after
        /// trimming. Null or empty gives an empty set, and duplicate entries collapse into one.
        /// </summary>
        protected static HashSet<string> SplitIgnoredVersions(string setting)
        {
            HashSet<string> ignoredVersions = new HashSet<string>();

            if (!String.IsNullOrEmpty(setting))
            {
                foreach (string version in setting.Split(new char[] { '|' }))
                {
                    ignoredVersions.Add(version.Trim());
                }
            }
                
            return ignoredVersions;
        }

        /// <summary>
        /// Compares against each stored entry ignoring case, so 'V1.2' matches a stored 'v1.2'. The
        /// set is rebuilt from the setting string on every call.
        /// </summary>
        protected static bool IsIgnoredVersion(string version, string setting)
        {
            foreach(string s in SplitIgnoredVersions(setting))
            {
                if (String.Compare(version, s, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks a downloaded file against a checksum published at crcUrl; an empty crcUrl skips
        /// the check entirely. The response body must parse as an unsigned 16-bit number, for
        /// example '51234', and is compared with CRC16.Compute over the whole file. A mismatch, an
        /// unparsable body or a missing response each throw ApplicationException.
        /// </summary>
        protected static void CrcCheck(string crcUrl, string downloadedFile)
        {
            if (!string.IsNullOrEmpty(crcUrl))
            {
                WebResponse response = null;
                try
                {
                    HttpWebRequest request = WebRequest.Create(crcUrl) as HttpWebRequest;

                    if (request != null)
                    {
                        request.AllowAutoRedirect = true;
                        request.Method = "GET";
                        request.Accept = "image/gif, image/jpeg, image/pjpeg, image/pjpeg, application/x-shockwave-flash, application/xaml+xml, application/vnd.ms-xpsdocument, application/x-ms-xbap, application/x-ms-application, application/msword, */*";
                        request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; Trident/4.0; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.30; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729; .NET4.0C; .NET4.0E)";
                        request.ContentLength = 0;
                        response = request.GetResponse();
                    }
                }
                catch (Exception x)
                {
                    throw new ApplicationException(string.Format(Localizable.StrFailedToConnectToUpdateServer_X, x.Message));
                }

                // response stays null when the URL does not produce an HttpWebRequest, for example
                // a non-HTTP scheme.
                if (response != null)
                {
                    using (System.IO.StreamReader programs = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        string crcValue = programs.ReadToEnd();
                        ushort crc = 0;
                        if (UInt16.TryParse(crcValue, out crc))
                        {
                            if (CRC16.Compute(System.IO.File.ReadAllBytes(downloadedFile)) != crc)
                                throw new ApplicationException("CRC of downloaded file is different than the one on the download site.");
                        }
                        else
                        {
                            throw new ApplicationException(Localizable.StrWrongUpdateDataReceived);
                        }
                    }
                }
                else
                {
                    throw new ApplicationException("No response from server.");
                }
            }
        }

        /// <summary>
        /// Starts the asynchronous WebClient download, then blocks on a cancelable worker that
        /// polls it every 100 ms and copies the latest percentage to the progress indicator.
        /// Completion is signalled through captured locals set by DownloadFileCompleted. A user
        /// cancel calls CancelAsync and throws, while a transfer error is rethrown as
        /// ApplicationException. operationCanceled tells the caller that the transfer was already
        /// cancelled here.
        /// </summary>
        protected static void DownloadCore(WebClient client, string title, string downloadUrl, string destinationFileName, out bool operationCanceled)
        {
            operationCanceled = false;
            bool downloading = true;
            Exception downloadError = null;

            // Attached before DownloadFileAsync is called, because the polling loop below only
            // ends once this handler sets downloading to false.
            client.DownloadFileCompleted += (o, e) =>
            {
                downloadError = e.Error;
                downloading = false;
            };

            client.DownloadFileAsync(new Uri(downloadUrl, UriKind.Absolute), destinationFileName);
            int totalPercentage = 0;
            client.DownloadProgressChanged += (o, e) =>
            {
                totalPercentage = e.ProgressPercentage;
            };

            IProgressIndicator progress = CancelableOperation.Progress;
            using (new SimpleProgressHelper(progress, true, false, 0))
            {
                try
                {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(context =>
                    {
                        CancelableOperation.Progress.LogMessage(String.Format(StringTable.StrDownloading_0_, title));
                        CancelableOperation.Progress.IsIndeterminate = false;
                        CancelableOperation.Progress.Percentage = 0;
                        // Polls instead of waiting on a signal: for example, a transfer at 45%
                        // shows 45 on the indicator within about 100 ms.
                        while (downloading)
                        {
                            Thread.Sleep(100);
                            progress.Percentage = totalPercentage;

                            // When the user asks to cancel, the transfer is stopped before the
                            // exception unwinds the worker.
                            if (context.Cancel)
                            {
                                client.CancelAsync();
                                throw new CancelableOperationException();
                            }
                        }

                        if (downloadError != null)
                            throw new ApplicationException(downloadError.Message, downloadError);
                    }, new SimpleCommunicationsContext(), 500);
                }
                catch (Exception x)
                {
                    // Flags the cancel before rethrowing, so Download's handler does not cancel
                    // the client a second time.
                    if (x.IsCancel())
                        operationCanceled = true;
                    
                    throw x.PreserveStack();
                }
            }
        }

        /// <summary>
        /// Opens _urlPage through the shell's 'open' verb in a normal window.
        /// </summary>
        public virtual void OpenDownloadPage()
        {
            ShellAPI.ShellExecute(IntPtr.Zero, "open", _urlPage, String.Empty, String.Empty, ShellAPI.ShowCommands.SW_SHOWNORMAL);
        }

        /// <summary>
        /// Does nothing unless an update is pending and its version is known. Otherwise the version
        /// joins the ignored set, which is written back joined by '|', saved, and propagated to
        /// other application domains. The state then flips from needing an update to ignored.
        /// </summary>
        public virtual void IgnoreUpdate()
        {
            if (NeedsUpdate && !String.IsNullOrEmpty(AvailableVersion))
            {
                HashSet<string> hs = SplitIgnoredVersions(Settings.Default[IgnoreUpdateSettingName] as string);
                hs.Add(AvailableVersion);
                Settings.Default[IgnoreUpdateSettingName] = hs.Format("|");
                Settings.Default.Save();
                Solution.PropagateSettingsChangesCrossDomains<Settings>();
                Status = string.Format(StringTable.StrUpdateVersion_0_IsIgnored, AvailableVersion);
                UpdateIgnored = true;
                NeedsUpdate = false;
            }
        }

        public virtual bool UpdateIgnored
        {
            get
            {
                return _updateIgnored;
            }
            protected set
            {
                // Like the other setters here, this raises a change notification only on an actual
                // change, so assigning the same value again raises no event.
                if (_updateIgnored != value)
                {
                    _updateIgnored = value;
                    NotifyPropertyChanged("UpdateIgnored");
                }
            }
        }

        public abstract System.Windows.ResourceKey IconKey { get; }
        public abstract string DisplayName { get; }
        public abstract string Description { get; }
        public abstract string Version { get; }

        public string URLDownloadPage
        {
            get
            {
                return _urlPage;
            }
        }

        public virtual string Status
        {
            get
            {
                return _status;
            }
            protected set
            {
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        public string AvailableVersion
        {
            get
            {
                return _availableVersion;
            }
            protected set
            {
                if (_availableVersion != value)
                {
                    _availableVersion = value;
                    NotifyPropertyChanged("AvailableVersion");
                }
            }
        }

        public abstract bool AutoCheckForUpdates { get;}

        public virtual bool IsCheckingForUpdates
        {
            get
            {
                return _isCheckingForUpdates;
            }
            protected set
            {
                if (_isCheckingForUpdates != value)
                {
                    _isCheckingForUpdates = value;
                    NotifyPropertyChanged("IsCheckingForUpdates");

                    // Starting a new check clears the version found by the previous one.
                    if (_isCheckingForUpdates)
                        AvailableVersion = String.Empty;
                }
            }
        }

        public virtual bool NeedsUpdate
        {
            get
            {
                return _needsUpdate;
            }
            protected set
            {
                if (_needsUpdate != value)
                {
                    _needsUpdate = value;
                    NotifyPropertyChanged("NeedsUpdate");
                }
            }
        }

        public virtual bool UpdateError
        {
            get
            {
                return _updateError;
            }
            protected set
            {
                if (_updateError != value)
                {
                    _updateError = value;
                    NotifyPropertyChanged("UpdateError");

                    // An error also clears the available version, so IgnoreUpdate has nothing to
                    // record afterwards.
                    if (_updateError)
                        AvailableVersion = String.Empty;
                }
            }
        }

        public virtual string UpdateErrorMessage
        {
            get
            {
                return _updateErrorMessage;
            }
            protected set
            {
                if (_updateErrorMessage != value)
                {
                    _updateErrorMessage = value;
                    NotifyPropertyChanged("UpdateErrorMessage");
                }
            }
        }

        public abstract UIElement ReleaseNotes { get; }
    }
}
