/*
 * Popup editor for simulator connection settings. RunPopup keeps one shared instance: it creates
 * it on first use, re-initialises it through InitWith on every call, and opens it at the mouse
 * point. InitWith loads the given settings into the bound _settings object and fills Versions from
 * the installed simulators. UpdateAvailableInstallations then limits the image-path list to the
 * chosen version. Enter or ApplyAndClose check the IP and the caller's validation handler, then
 * pass _settings to the apply handler. Picking or double-clicking a running simulator reloads the
 * form from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Jalvador.MotionPerfect.Simulator;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using System.Net;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    public partial class SimulatorProperties : EditorPopup, INotifyPropertyChanged
    {
        public delegate void ApplyConnectionSettingsHandler(ConnectionSettingsSimulator settings);
        public delegate string ValidateConnectionSettingsHandler(ConnectionSettingsSimulator settings);

        ValidateConnectionSettingsHandler _validateHandler;
        ApplyConnectionSettingsHandler _applyHandler;
        IEnumerable<object> _instances;
        SimulatorManager _sm;

        /// <summary>
        /// Can be called again on an open popup. The handler is removed first so repeated calls
        /// never stack subscriptions and the CopyFrom below does not trigger a refresh mid-load.
        /// DataContext is cleared and set again so bindings re-read the new values.
        /// </summary>
        private void InitWith(ApplyConnectionSettingsHandler applyHandler, ValidateConnectionSettingsHandler validateHandler, ConnectionSettingsSimulator currentSettings,
                                IEnumerable<object> instances, SimulatorManager sm, bool isConnectionSettingsMode)
        {
            _settings.PropertyChanged -= _settings_PropertyChanged;
            Versions.Clear();
            DataContext = null;

            _instances = instances;
            _sm = sm;
            _applyHandler = applyHandler;
            _validateHandler = validateHandler;
            // With no settings given, the form starts from a default ConnectionSettingsSimulator.
            if (currentSettings == null)
                currentSettings = new ConnectionSettingsSimulator();

            // The form edits its own _settings object; currentSettings is never bound or handed to
            // the apply handler.
            _settings.CopyFrom(currentSettings);
            _settings.PropertyChanged += _settings_PropertyChanged;

            // The first entry is the "not set" text, followed by one entry per installed
            // simulator, so a version shared by two installations appears twice.
            Versions.Add(StringTable.StrNotSet);
            foreach (var inst in _sm.InstalledSimulators)
                Versions.Add(inst.Version);

            DataContext = _settings;

            IsConnectionSettingsMode = isConnectionSettingsMode;
            UpdateAvailableInstallations();
            // RunningSimulators depends on _sm, which may have just changed.
            NotifyPropertyChanged("RunningSimulators");
            NotifyPropertyChanged("IsConnectionSettingsMode");
        }

        ConnectionSettingsSimulator _settings = new ConnectionSettingsSimulator();
        ObservableCollection<string> _versions = new ObservableCollection<string>();
        ObservableCollection<string> _installedSimulators = new ObservableCollection<string>();

        private SimulatorProperties(ApplyConnectionSettingsHandler applyHandler, ValidateConnectionSettingsHandler validateHandler, ConnectionSettingsSimulator currentSettings,
            IEnumerable<object> instances, SimulatorManager sm, bool isConnectionSettingsMode)
        {
            InitializeComponent();
            InitWith(applyHandler, validateHandler, currentSettings, instances, sm, isConnectionSettingsMode);
        }

        /// <summary>
        /// Only a Version change affects which image paths are offered.
        /// </summary>
        void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "Version") == 0)
                UpdateAvailableInstallations();
        }

        /// <summary>
        /// Rebuilds the path list with "not set" first, then the image path of each installation
        /// whose version matches; an empty Version matches all of them. The combo keeps the current
        /// path if it is still listed, otherwise it falls back to index 0. For example, with
        /// installations of versions 1 and 2 and Version "2", the list is the "not set" text plus
        /// the version-2 path.
        /// </summary>
        private void UpdateAvailableInstallations()
        {
            string pathToImage = _settings.PathToImage;
            InstalledSimulators.Clear();
            bool pathToImageIsSet = false;
            InstalledSimulators.Add(LocalResources.StringTable.StrNotSet);
            foreach (var inst in _sm.InstalledSimulators)
            {
                if (string.IsNullOrEmpty(_settings.Version) || string.Compare(_settings.Version, inst.Version) == 0)
                {
                    InstalledSimulators.Add(inst.PathToImage);
                    if (!pathToImageIsSet && string.Compare(pathToImage, inst.PathToImage) == 0)
                        pathToImageIsSet = true;
                }
            }

            // When __path is null, only the list is rebuilt.
            if (__path != null)
            {
                if (!pathToImageIsSet)
                    __path.SelectedIndex = 0;
                else
                    __path.SelectedIndex = _installedSimulators.IndexOf(pathToImage);
            }
        }

        public bool IsConnectionSettingsMode { get; set; }

        public ObservableCollection<string> Versions { get { return _versions; } }

        public ObservableCollection<string> InstalledSimulators { get { return _installedSimulators; } }

        /// <summary>
        /// Null when no manager has been given.
        /// </summary>
        public IEnumerable RunningSimulators { get { return _sm == null ? null : _sm.RunningSimulators; } }

        /// <summary>
        /// IPAddress.Parse throws on text that is not an address. A non-empty message from the
        /// caller's handler is turned into an exception, so both kinds of failure show in the
        /// header tooltip and return false.
        /// </summary>
        bool Validate()
        {
            try
            {
                IPAddress.Parse(_settings.IP);       // Check if valid
                if (_validateHandler != null)
                {
                    var serr = _validateHandler(_settings);
                    if (!string.IsNullOrEmpty(serr))
                        throw new ApplicationException(serr);
                }
                return true;
            }
            catch (Exception ex)
            {
                __content.Header.ShowErrorToolTip(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The one shared popup; it is reset to null on close so the next RunPopup builds a new
        /// one.
        /// </summary>
        private static SimulatorProperties _popup = null;
        public static void RunPopup(ApplyConnectionSettingsHandler applyHandler, ValidateConnectionSettingsHandler validateHandler,
                                    ConnectionSettingsSimulator currentSettings, IEnumerable<object> instances, SimulatorManager sm, UIElement relativeTo, bool isConnectionSettingsMode)
        {
            if (_popup == null)
            {
                _popup = new SimulatorProperties(applyHandler, validateHandler, currentSettings, instances, sm, isConnectionSettingsMode);
                _popup.Closed += (s, a) =>
                {
                    _popup.DataContext = null;
                    _popup = null;
                };
            }
            // If closing raises Closed, that handler sets _popup to null; the local copy puts the
            // same instance back before it is re-initialised.
            var popup = _popup;
            popup.IsOpen = false;
            _popup = popup;
            _popup.InitWith(applyHandler, validateHandler, currentSettings, instances, sm, isConnectionSettingsMode);

            _popup.PlacementTarget = relativeTo;
            _popup.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            _popup.IsOpen = true;
        }

        /// <summary>
        /// Enter behaves like the apply action.
        /// </summary>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            ApplyAndClose();
        }

        /// <summary>
        /// Stays open when validation fails, so the error tooltip remains visible.
        /// </summary>
        public override void ApplyAndClose()
        {
            if (!Validate())
                return;

            if (_applyHandler != null)
                _applyHandler(_settings);

            IsOpen = false;
            return;
        }

        /// <summary>
        /// Null until the content and its header exist.
        /// </summary>
        public override IInputElement FocusTarget { get { return __content != null && __content.Header != null ? __content.Header.FocusTarget : null; } }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _popup = null;
        }

        /// <summary>
        /// Selecting a running simulator replaces the form's values with settings built from it,
        /// keeping the current handlers and mode.
        /// </summary>
        private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SimulatorProxy item = __listRunning.SelectedItem as SimulatorProxy;
            if (item != null)
                InitWith(_applyHandler, _validateHandler, ConnectionSettingsSimulator.CreateFromSimulator(item, false, false), _instances, _sm, IsConnectionSettingsMode);
        }

        /// <summary>
        /// Handles only double clicks; the event is marked handled, then the form is loaded from
        /// the clicked simulator and applied at once.
        /// </summary>
        private void OnSimulatorItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                e.Handled = true;
                //the click type: double click
                var pbl = sender as FrameworkElement;
                if (pbl != null)
                {
                    var sim = pbl.DataContext as SimulatorProxy;
                    if (sim != null)
                    {
                        InitWith(_applyHandler, _validateHandler, ConnectionSettingsSimulator.CreateFromSimulator(sim, false, false), _instances, _sm, IsConnectionSettingsMode);
                        ApplyAndClose();
                    }
                }
            }
        }

        /// <summary>
        /// Stops the simulator bound to the clicked row through CancelableOperation; any exception
        /// is reported against the main window.
        /// </summary>
        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            var pbl = sender as FrameworkElement;
            if (pbl != null)
            {
                var runningSim = pbl.DataContext as SimulatorProxy;
                if (runningSim != null)
                {
                    try
                    {
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                        {
                            runningSim.StopSimulator();
                        }, new SimpleCommunicationsContext(), 1000);
                    }
                    catch (Exception ex)
                    {
                        MPErrorReport.ReportError(MainWindow.Instance, Localizable.StrError, ex);
                    }
                }
            }
        }
    }
}
