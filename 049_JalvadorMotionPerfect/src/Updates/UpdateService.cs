/*
 * Groups three update components behind one shared instance and hands each the same callback, so
 * that a report from any component raises UpdatesAvailable and a HasUpdates change notice.
 * CheckForUpdates asks each component to check, in the order they were added. The summary
 * properties ask the components again on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

// This class manages the three components of this update service singleton
namespace Jalvador.MotionPerfect.Updates
{
    class UpdateService : Singleton<UpdateService>, System.ComponentModel.INotifyPropertyChanged
    {
        public event EventHandler UpdatesAvailable;

        public UpdateService()
        {
            // Initialise the update components
            var actionList = new List<IUpdateComponent>();

            // Add in the three update components
            actionList.Add(new SoftwareUpdateAction(OnUpdateAvailable));
            actionList.Add(new PackageUpdateAction(OnUpdateAvailable));
            actionList.Add(new ProjectTemplatesUpdateAction(OnUpdateAvailable));

            UpdateActions = actionList;
        }

        public void CheckForUpdates()
        {
            foreach (var update in UpdateActions)
            {
                update.CheckForUpdates();
            }
        }

        /// <summary>
        /// The component's sender is dropped, so observers always receive this service as the
        /// sender.
        /// </summary>
        private void OnUpdateAvailable(object sender, EventArgs e)
        {
            // Notify observers
            if (UpdatesAvailable != null)
            {
                UpdatesAvailable(this, EventArgs.Empty);
            }
            NotifyPropertyChanged("HasUpdates");
        }

        public bool AutoCheckForUpdates
        {
            // True when at least one component has automatic checking turned on.
            get { return UpdateActions.FirstOrDefault(a => a.AutoCheckForUpdates) != null; }
        }

        public bool HasUpdates
        {
            // Recomputed on each read, so the HasUpdates notice above makes bound observers fetch
            // the new value.
            get { return UpdateActions.FirstOrDefault(a => a.NeedsUpdate) != null; }
        }

        public IEnumerable<IUpdateComponent> UpdateActions { get; private set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
