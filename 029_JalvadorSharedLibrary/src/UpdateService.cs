/*
 * Keeps a list of update components, asks each of them to check for updates, and passes their
 * property changes on as an UpdatesAvailable event and a HasUpdates notification. The two flags
 * are not stored; each read scans the current list, so both are false while it is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class UpdateService : Singleton<UpdateService>, INotifyPropertyChanged
    {
        private ObservableCollection<IUpdateComponent> _updateActions = new ObservableCollection<IUpdateComponent>();
        /// <summary>
        /// True when at least one registered component has auto-check turned on.
        /// </summary>
        public bool AutoCheckForUpdates => UpdateActions.FirstOrDefault(a => a.AutoCheckForUpdates) != null;
        public bool HasUpdates => UpdateActions.FirstOrDefault(a => a.NeedsUpdate) != null;
        public IEnumerable<IUpdateComponent> UpdateActions { get => _updateActions; }

        public UpdateService()
        {
        }

        public void RegisterUpdateComponent(IUpdateComponent updateAction)
        {
            _updateActions.Add(updateAction);
            // Registering the same component twice adds it twice and subscribes twice, so its
            // change raises both events twice.
            updateAction.PropertyChanged += OnUpdateAvailable;
        }

        private void OnUpdateAvailable(object sender, EventArgs e)
        {
            IUpdateComponent updateComponent = sender as IUpdateComponent;
            // Any property change lands here, but the events fire only while the sender reports
            // NeedsUpdate.
            if (updateComponent != null && updateComponent.NeedsUpdate)
            {
                if(UpdatesAvailable != null)
                    UpdatesAvailable(this, EventArgs.Empty);
                NotifyPropertyChanged("HasUpdates");
            }
        }

        public event EventHandler UpdatesAvailable;

        public void CheckForUpdates(bool force)
        {
            // Runs through the components in the order they were registered, passing force on
            // unchanged.
            foreach(var appDater in UpdateActions)
            {
                appDater.CheckForUpdates(force);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
