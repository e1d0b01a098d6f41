/*
 * Shows a monitor component's value groups. Monitoring starts while the control is visible and
 * stops when it is hidden. The view model's flag keeps each BeginMonitoring matched by one
 * StopMonitoring.
 */
using System;
using Jalvador.DrivesLib.Models;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Slices.Views {
    public partial class ThermocoupleMonitors : System.Windows.Controls.UserControl {
        public class ThermocoupleMonitorsViewModel {
            private Component_Monitor _model;
            /// <summary>
            /// Guards against starting twice or stopping when not started.
            /// </summary>
            private bool _isMonitoring;

            public ThermocoupleMonitorsViewModel(Component_Monitor model) {
                _model = model;
            }

            public System.Collections.Generic.IEnumerable<DriveValueGroup> Groups {
                get {
                    return _model.Groups;
                }
            }

            /// <summary>
            /// Turns on all monitors and resets their settings before monitoring begins. The view
            /// model itself is passed to both Begin and Stop.
            /// </summary>
            public void StartUpdating() {
                if (!_isMonitoring) {
                    _model.ShowAllMonitors = true;
                    _model.ResetMonitorsSettings();
                    _model.BeginMonitoring(this);
                    _isMonitoring = true;
                }
            }

            public void StopUpdating() {
                if (_isMonitoring) {
                    _model.StopMonitoring(this);
                    _isMonitoring = false;
                }
            }
        }

        public ThermocoupleMonitors(Component_Monitor model) {
            DataContext = new ThermocoupleMonitorsViewModel(model);
            this.IsVisibleChanged += OnMonitorIsVisibleChanged;
            InitializeComponent();
        }

        private void OnMonitorIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {

            // Deferred via the dispatcher. IsVisible is read when the action runs, so the last
            // visibility state decides whether monitoring starts or stops. Errors are logged as
            // warnings.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                try {
                    var wrapper = DataContext as ThermocoupleMonitorsViewModel;
                    if (wrapper != null) {
                        if (this.IsVisible) {
                            wrapper.StartUpdating();
                        } else {
                            wrapper.StopUpdating();
                        }
                    }
                } catch (Exception ex) {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }
            }));
        }
    }
}
