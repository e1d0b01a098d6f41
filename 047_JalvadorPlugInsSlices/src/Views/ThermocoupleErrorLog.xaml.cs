/*
 * Shows a component's alarm log, filtered to alarms that are set. Whenever the control becomes
 * visible, or the update button is clicked, it asks the model to refresh alarm state and then
 * refreshes the list's collection view. Dispose unhooks the visibility handler and disposes the
 * view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.PlugIns.Slices.Views {
    public partial class ThermocoupleErrorLog : System.Windows.Controls.UserControl, IDisposable {
        /// <summary>
        /// Wraps the alarm component for binding. Dispose drops the model so that later Update
        /// calls do nothing.
        /// </summary>
        public class ThermocoupleErrorLogViewModel : NotifyPropertyChangedBase, IDisposable {
            private Component_Alarms _model;

            public ThermocoupleErrorLogViewModel(Component_Alarms model) {
                _model = model;
            }

            public System.Collections.Generic.IEnumerable<Alarm> ErrorLog {
                get {
                    return _model.AlarmLog;
                }
            }


            /// <summary>
            /// Requests an update of all alarm types, and is skipped once disposed.
            /// </summary>
            public void Update() {
                if (_model != null) {
                    _model.AsyncUpdateAlarmState(true, Component_Alarms.AlarmMask.All);
                }
            }

            public void Dispose() {
                _model = null;
            }
        }

        public ThermocoupleErrorLog(Component_Alarms model, IDevicePageHostControl host) {
            DataContext = new ThermocoupleErrorLogViewModel(model);
            this.IsVisibleChanged += OnIsVisibleChanged;
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is cleared before the view model is disposed, so bindings detach from it
        /// first.
        /// </summary>
        public void Dispose() {
            this.IsVisibleChanged -= OnIsVisibleChanged;
            IDisposable disposable = DataContext as IDisposable;
            DataContext = null;
            if (disposable != null) {
                disposable.Dispose();
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // The update is deferred through the dispatcher, and IsVisible is checked when it
            // runs. If the control is hidden again first, the update is skipped.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                if (this.IsVisible) {
                    UpdateCore(this);
                }
            }));
        }

        private void UpdateCore(object sender) {
            try {
                ThermocoupleErrorLogViewModel wrapper = DataContext as ThermocoupleErrorLogViewModel;
                if (wrapper != null) {
                    wrapper.Update();
                    // Refreshing the default view re-runs ErrorLogFilter over the items.
                    ICollectionView view = CollectionViewSource.GetDefaultView(__errorLog.ItemsSource);
                    view?.Refresh();
                }
            } catch (Exception ex) {
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        private void OnUpdateClick(object sender, RoutedEventArgs e) {
            UpdateCore(sender);
        }

        private void ErrorLogFilter(object sender, FilterEventArgs e) {
            // Hides non-Alarm items and alarms that are not set.
            e.Accepted = e.Item is Alarm && (e.Item as Alarm).IsSet;
        }
    }
}
