/*
 * Wraps a SolutionItem behind an object derived from MarshalByRefObjectWithInfiniteLeasing,
 * flattening its project and controller state into properties and forwarding its operations. The
 * item's change events are translated into PropertyChanged notifications under the wrapper's own
 * property names. Most properties and forwarders fall back to defaults or do nothing once the item
 * is gone. Dispose detaches every handler, removes the wrapper from its solution and disposes the
 * item; the finalizer calls Dispose when that was not done explicitly.
 */
using System;
using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class SolutionItemWrapper : MarshalByRefObjectWithInfiniteLeasing, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private Solution _solution;
        private SolutionItem _item;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Null after Dispose; the other properties check for this before reading the item.
        /// </summary>
        public SolutionItem Item => _item;

        public string Item_ProjectPath => _item?.ProjectPath;

        public bool Item_HasMainWindow => _item != null && _item.HasMainWindow;

        public string Project_FriendlyName => _item?.ProjectFriendlyName;

        public bool Project_IsProject => _item != null && _item.ProjectIsProject;

        /// <summary>
        /// After disposal this yields the enum's zero value.
        /// </summary>
        public ConnectionState Controller_ConnectionState => _item != null ? _item.ControllerConnectionState : default(ConnectionState);

        public string Controller_ConnectionInfo => _item?.ControllerConnectionInfo;

        public int Controller_ProductId => _item != null ? _item.ControllerProductId : 0;

        public bool Controller_IsConnected => _item != null && _item.ControllerIsConnected;

        public bool Controller_IsInChannelMode => _item?.ControllerIsInChannelMode ?? false;

        #endregion Properties

        #region Construction

        /// <summary>
        /// The item must be non-null: its events are subscribed here without a check, and Dispose
        /// later undoes exactly these five subscriptions.
        /// </summary>
        public SolutionItemWrapper(Solution solution, SolutionItem item)
        {
            _solution = solution;
            _item = item;
            _item.ControllerConnectionStateChanged += OnControllerConnectionStateChanged;
            _item.ControllerConnectionInfoChanged += OnControllerConnectionInfoChanged;
            _item.ControllerProductIdChanged += OnControllerProductIdChanged;
            _item.ProjectPathChanged += OnProjectPathChanged;
            _item.ItemNeedsSave += OnItemNeedsSave;
        }

        /// <summary>
        /// Runs Dispose when the wrapper was never disposed explicitly; an explicit Dispose calls
        /// SuppressFinalize, so this does not run a second time.
        /// </summary>
        ~SolutionItemWrapper()
        {
            Dispose();
        }

        #endregion Construction

        #region Public

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing after Dispose.
        /// </summary>
        public void Project_SaveContentToFolder(string folderName, ProjectComponent components, FolderCleanupMode cleanupMode)
        {
            _item?.ProjectSaveContentToFolder(folderName, components, cleanupMode);
        }

        public void Controller_DownloadContents(string destinationFolder, bool downloadPrograms, bool downloadHidenContent)
        {
            _item.ControllerDownloadContents(destinationFolder, downloadPrograms, downloadHidenContent);
        }

        public void SaveSessionLog(string file, LogMessageSystemInfo sysInfo)
        {
            _item?.SaveSessionLog(file, sysInfo);
        }

        /// <summary>
        /// Taking the item and nulling the field first makes every later call, including one from
        /// the finalizer, a no-op.
        /// </summary>
        public void Dispose()
        {
            var item = _item;
            _item = null;

            if (item != null)
            {
                GC.SuppressFinalize(this);
                // The solution drops this wrapper before the item's handlers are detached and the
                // item itself is disposed.
                _solution.RemoveItem(this);

                item.ItemNeedsSave -= OnItemNeedsSave;
                item.ProjectPathChanged -= OnProjectPathChanged;
                item.ControllerProductIdChanged -= OnControllerProductIdChanged;
                item.ControllerConnectionInfoChanged -= OnControllerConnectionInfoChanged;
                item.ControllerConnectionStateChanged -= OnControllerConnectionStateChanged;
                // The wrapper owns the item: disposing the wrapper disposes the item too.
                item.Dispose();
            }
        }

        #endregion Public

        #region Private

        private void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private void OnProjectPathChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("Item_ProjectPath");
            NotifyPropertyChanged("Project_FriendlyName");
        }

        private void OnControllerConnectionStateChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("Controller_ConnectionState");
            // The friendly name is re-announced with the connection state so bindings re-read it
            // whenever the state changes.
            NotifyPropertyChanged("Project_FriendlyName");
        }

        private void OnControllerConnectionInfoChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("Controller_ConnectionInfo");
        }

        private void OnControllerProductIdChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("Controller_ProductId");
        }

        private void OnItemNeedsSave(object sender, EventArgs e)
        {
            // ItemNeedsSave is not a property of this wrapper; listeners receive the name as a
            // signal that the item has unsaved changes.
            NotifyPropertyChanged("ItemNeedsSave");
        }

        #endregion Private

        #region Internal

        /// <summary>
        /// The settings travel as a string, null when settings is null, and ExecuteInMyContext
        /// hands the item and that string to the lambda, which applies them through
        /// SetConnectionSettingsFromString.
        /// </summary>
        internal void ApplyConnectionSettings(ConnectionSettings settings)
        {
            _item.ExecuteInMyContext<string>((si, str) => si.SetConnectionSettingsFromString(str), settings?.ToString());
        }

        #endregion Internal
    }
}
