/*
 * Checks a web address for a newer version of the objects held by an IPredefinedObjectsManager,
 * and installs that version. CheckForUpdate either runs the check on a thread-pool thread and
 * reports through callbacks, or runs it under a cancelable progress operation, asks the user, then
 * downloads and installs. The current and server versions stay in fields between the check and
 * PromptToInstall, so the prompt shows both numbers only after a check has run.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect.Updates
{
    public class SystemUpdater<T> where T : IPredefinedObject
    {
        /// <summary>
        /// Carries both the server and the current version to an update-available callback.
        /// </summary>
        public class UpdateEventArgs : EventArgs
        {
            private Version _newVersion;
            private Version _currentVersion;

            public UpdateEventArgs(Version newVersion, Version currentVersion)
            {
                _newVersion = newVersion;
                _currentVersion = currentVersion;
            }

            public Version NewVersion
            {
                get
                {
                    return _newVersion;
                }
            }

            public Version CurrentVersion
            {
                get
                {
                    return _currentVersion;
                }
            }
        }

        private IPredefinedObjectsManager<T> _manager;
        private Version _currentVersion;
        private Version _serverVersion;

        public SystemUpdater(IPredefinedObjectsManager<T> manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// With an OnUpdateAvailable callback, the check runs in the background and true is
        /// returned at once; the callbacks then run on the pool thread, not the UI thread. Without
        /// one, the call blocks and returns true only when a newer version was found, the user
        /// agreed, and download and install finished. A declined prompt returns false, and an
        /// up-to-date result first shows defaultMessage.
        /// </summary>
        public bool CheckForUpdate(string title, string defaultMessage, string urlCheck, string urlDownload, EventHandler<UpdateEventArgs> OnUpdateAvailable, EventHandler<StringEventArgs> OnUpdateError, EventHandler OnUpdatesNotFound, Window parent)
        {
            _currentVersion = _manager.Version;
            _serverVersion = null;

            if (OnUpdateAvailable != null)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        _serverVersion = GetVersionOnServer(urlCheck);
                        // Versions compare component by component: for example, server 2.1.0
                        // against current 2.0.9 counts as newer.
                        if (_serverVersion > _currentVersion)
                        {
                            if (OnUpdateAvailable != null)
                                OnUpdateAvailable(this, new UpdateEventArgs(_serverVersion, _currentVersion));
                        }
                        else
                        {
                            if (OnUpdatesNotFound != null)
                                OnUpdatesNotFound(this, EventArgs.Empty);
                        }
                    }
                    catch (Exception x)
                    {
                        // Every failure, including the rewrapped connection errors from
                        // GetVersionOnServer, reaches OnUpdateError as its message text.
                        if (OnUpdateError != null)
                            OnUpdateError(this, new StringEventArgs(x.Message));
                    }
                });
                return true;
            }

            // Only the network request runs inside the cancelable operation; the comparison and
            // the prompt follow on the calling thread.
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                CancelableOperation.Progress.LogMessage(StringTable.StrCheckingForOnlineUpdates_);
                _serverVersion = GetVersionOnServer(urlCheck);
            }, 
            new SimpleCommunicationsContext(), 500);

            if (_serverVersion > _currentVersion)
            {
                if (PromptToInstall(title, parent))
                {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                    {
                        CancelableOperation.Progress.LogMessage(StringTable.StrDownloadingOnlineUpdates_);
                        DownloadAndInstall(urlDownload);
                    },
                    new SimpleCommunicationsContext(), 500);
                    return true;
                }
            }
            else
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Information, parent, StringTable.StrNoUpdatesFound, defaultMessage);
            }

            return false;
        }

        private Version GetVersionOnServer(string urlCheck)
        {
            WebResponse response = null;
            try
            {
                HttpWebRequest request = WebRequest.Create(urlCheck) as HttpWebRequest;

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

            if (response != null)
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    Version ver = null;
                    if (!Version.TryParse(sr.ReadToEnd(), out ver))
                        throw new ApplicationException(Localizable.StrWrongUpdateDataReceived);

                    return ver;
                }
            }
            else
            {
                throw new ApplicationException(string.Format(Localizable.StrFailedToConnectToUpdateServer_X, StringTable.StrInvalidURLSpecified));
            }
        }

        /// <summary>
        /// Prompt the user to install the available updates
        /// </summary>
        /// <returns>True if the user wants to install updates</returns>
        public bool PromptToInstall(string title, Window parent)
        {
            TaskDialog dialog = new TaskDialog();
            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Question);
            dialog.Header = title;
            dialog.ParentWindow = parent;
            dialog.TaskDialogWindow.Owner = parent;
            dialog.TaskDialogButton = TaskDialogButton.YesNo;
            // With the close button disabled, Yes and No are the only answers.
            dialog.TaskDialogWindow.IsCloseButtonEnabled = false;

            // Both versions come from the most recent CheckForUpdate call.
            string body = string.Format(StringTable.StrLatestVersionAvailableForDownload_0___, UpdateVersionFormatter.FormatUpdateVersion(_serverVersion), UpdateVersionFormatter.FormatUpdateVersion(_currentVersion));

            dialog.Content = body;
            return dialog.Show() == TaskDialogResult.Yes;
        }

        /// <summary>
        /// Downloads to a new temporary file and passes its path to the manager's InstallUpdate on
        /// the UI context. The file joins the cleanup list before the download starts. Installation
        /// runs inside the using block, before the list is disposed. Only WebException is
        /// rewrapped; other errors propagate unchanged.
        /// </summary>
        public void DownloadAndInstall(string urlDownload)
        {
            using (FileCleanupList fc = new FileCleanupList(true))
            {
                string path = Path.GetTempFileName();
                fc.Add(path);
                try
                {
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.DownloadFile(urlDownload, path);
                    }
                }
                catch (WebException wx)
                {
                    throw new ApplicationException(string.Format(Localizable.StrFailedToConnectToUpdateServer_X, wx.Message));
                }

                CancelableOperation.ExecuteInUIContext(oc =>
                {
                    _manager.InstallUpdate(path);
                }, 500);
            }
        }
    }
}
