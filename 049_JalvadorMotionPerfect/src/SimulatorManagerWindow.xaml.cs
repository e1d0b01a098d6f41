/*
 * Lists simulator instances and lets the user run, stop, delete, reconfigure or create them. Each
 * row is a SimulatorItem built either from a running SimulatorProxy or from connection settings
 * that Run can start. A SimulatorManager is created on first use and supplies the installed and
 * running simulators. Its RunningSimulators change events attach a proxy to the row whose settings
 * match, add a new row when none matches, and detach proxies that went away. Rows live in an
 * object-typed collection so that string placeholders can sit beside SimulatorItem entries, and
 * SimulatorItemStyleSelector styles the rows by that type. The button and command handlers report
 * exceptions through MPErrorReport.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.MotionPerfect.Simulator;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using WinForms = System.Windows.Forms;

namespace Jalvador.MotionPerfect
{
	public partial class SimulatorManagerWindow : Jalvador.Themes.TWindow, INotifyPropertyChanged, SharedLibrary.IHelp
	{
        /// <summary>
        /// Command for starting a new instance. Its CanExecute handler below always allows it, and
        /// its Execute handler creates settings for a new instance and starts it.
        /// </summary>
        public static RoutedUICommand Cmd_RunNewSimulator = new RoutedUICommand(StringTable.CmdRunNewInstance, "Cmd_RunNewSimulator", typeof(SimulatorManagerWindow));

        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect/Simulator_Manager";
            }
        }

        /// <summary>
        /// One row of the list. IsRunning depends only on whether RunningInstance is set.
        /// ConnectionSettings come from the constructor, or from the proxy the first time one
        /// attaches.
        /// </summary>
        public class SimulatorItem : BaseLib.NotifyPropertyChangedBase
        {
            SimulatorProxy _instance;
            ConnectionSettingsSimulator _settings;
            SimulatorManager _sm;

            public SimulatorItem(SimulatorProxy instance, SimulatorManager sm)
            {
                RunningInstance = instance;
                _sm = sm;
            }

            public SimulatorItem(ConnectionSettingsSimulator settings, SimulatorManager sm)
            {
                ConnectionSettings = settings;
                _sm = sm;
            }

            public SimulatorProxy RunningInstance
            {
                get
                {
                    return _instance;
                }
                set
                {
                    // Notifies both IsRunning and RunningInstance, because IsRunning is derived
                    // from this field. SettingsFromInstance then fills ConnectionSettings only if
                    // the row had none, so settings a row already has stay unchanged when a proxy
                    // attaches.
                    if (_instance != value)
                    {
                        _instance = value;
                        NotifyPropertyChanged("IsRunning");
                        NotifyPropertyChanged("RunningInstance");
                        SettingsFromInstance();
                    }
                }
            }

            public bool IsRunning
            {
                get
                {
                    return RunningInstance != null;
                }
            }

            public ConnectionSettingsSimulator ConnectionSettings
            {
                get
                {
                    return _settings;
                }
                set
                {
                    if (_settings != value)
                    {
                        _settings = value;
                        NotifyPropertyChanged("ConnectionSettings");
                    }
                }
            }

            void SettingsFromInstance()
            {
                if (ConnectionSettings == null && RunningInstance != null)
                {
                    // The two false flags are the same ones MatchInstance passes. This keeps
                    // settings derived here comparable with later matches.
                    ConnectionSettings = ConnectionSettingsSimulator.CreateFromSimulator(RunningInstance, false, false);
                }
            }

            public void Run()
            {
                // The row does not become running here. RunningInstance is set only when the
                // manager's RunningSimulators reports a proxy whose settings match this row.
                if (!IsRunning)
                {
                    string error = string.Empty;
                    _sm.RunSimulator(ConnectionSettings, ref error);
                }
            }

            public void Stop()
            {
                // RunningInstance stays set until a Remove change from RunningSimulators carries a
                // matching proxy.
                if (IsRunning)
                {
                    RunningInstance.StopSimulator();
                }
            }

            public void PopupProperties(SimulatorManager sm, IEnumerable<object> instances, UIElement relativeTo)
            {
                // Applying new settings stops a running instance, copies the values into the
                // existing ConnectionSettings object and starts it again. A row that was not
                // running stays stopped.
                SimulatorProperties.ApplyConnectionSettingsHandler appender = delegate (ConnectionSettingsSimulator settings)
                {
                    bool isRunning = IsRunning;
                    if (isRunning)
                    {
                        Stop();
                    }

                    ConnectionSettings.CopyFrom( settings );
                    if (isRunning)
                    {
                        Run();
                    }
                };

                // Rejects settings that match those of any other SimulatorItem in the list and
                // returns StrSpecifiedSettingsAreUsed. An empty string means the settings are
                // accepted. Example: editing row A to the settings of row B yields the message.
                SimulatorProperties.ValidateConnectionSettingsHandler validator = delegate (ConnectionSettingsSimulator settings)
                {
                    foreach (SimulatorManagerWindow.SimulatorItem item in instances.OfType<SimulatorManagerWindow.SimulatorItem>())
                    {
                        if (item!=this && settings.Match(item.ConnectionSettings))
                        {
                            return StringTable.StrSpecifiedSettingsAreUsed;
                        }
                    }
                    return string.Empty;
                };

                // The popup gets the two handlers, the row's current settings, and the installed
                // simulators copied to an array.
                SimulatorProperties.RunPopup(appender, validator, ConnectionSettings, sm.InstalledSimulators.ToArray(), sm, relativeTo, false);
            }

            public bool MatchInstance(SimulatorProxy instance)
            {
                // Builds settings from the proxy in the same way SettingsFromInstance does, so a
                // row created from this proxy matches it.
                ConnectionSettingsSimulator newSettings = ConnectionSettingsSimulator.CreateFromSimulator(instance, false, false);
                return MatchSettings(newSettings);
            }

            public bool MatchSettings(ConnectionSettingsSimulator settings)
            {
                return settings.Match( ConnectionSettings);
            }
        }


        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        SimulatorManager _sm;

        /// <summary>
        /// Creates the manager and fills the list from simulators that are already running before
        /// the window is used.
        /// </summary>
        public SimulatorManagerWindow()
        {
            InitializeComponent();
            UpdateRunningInstances();
        }

        
        /// <summary>
        /// Created once, so the CollectionChanged handler is attached only once.
        /// </summary>
        SimulatorManager EnsureSimulatorManager()
        {
            if (_sm == null)
            {
                _sm = new SimulatorManager();
                _sm.RunningSimulators.CollectionChanged += RunningSimulators_CollectionChanged;
            }
            return _sm;
        }

		SimulatorItem AddSimulatorItem(SimulatorProxy p, bool select)
		{
            EnsureSimulatorManager();
            // With no installed simulator, no row is added and null is returned. A proxy-based row
            // then never appears.
            if (_sm.InstalledSimulators.Count > 0)
            {
                SimulatorItem item = new SimulatorItem(p, _sm);
                // New rows go to the top of the list.
                SimulatorItems.Insert(0, item);
                if (select)
                {
                    __listItems.SelectedItem = item;
                }
                return item;
            }
            return null;
		}

        SimulatorItem AddSimulatorItem(ConnectionSettingsSimulator s, bool select)
        {
            EnsureSimulatorManager();
            if (_sm.InstalledSimulators.Count > 0)
            {
                SimulatorItem item = new SimulatorItem(s, _sm);
                SimulatorItems.Insert(0, item);
                // Rows created from settings are started at once. They turn into running rows when
                // the manager reports their proxy.
                item.Run();
                if (select)
                {
                    __listItems.SelectedItem = item;
                }
                return item;
            }
            return null;
        }

        void UpdateRunningInstances()
        {
            EnsureSimulatorManager();
            
            // String placeholder entries are copied to a separate list first and then removed.
            // Removing them while enumerating OfType over the same collection would invalidate the
            // enumeration.
            List<string> kill = new List<string>();
            kill.AddRange(SimulatorItems.OfType<string>());
            while (kill.Count > 0)
            {
                SimulatorItems.Remove(kill[0]);
                kill.RemoveAt(0);
            }

            if (_sm.InstalledSimulators.Count > 0)
            {
                // Each running proxy attaches to the first row whose settings match; otherwise a
                // new unselected row is added at the top. Rows whose proxy is not in the
                // collection are not changed here.
                foreach (SimulatorProxy p in _sm.RunningSimulators)
                {
                    bool processed = false;
                    foreach ( SimulatorItem s in SimulatorItems.OfType<SimulatorItem>() )
                    {
                        if (s.MatchInstance(p))
                        {
                            s.RunningInstance = p;
                            processed = true;
                            break;
                        }
                    }
                    if (!processed)
                    {
                        AddSimulatorItem(p, false);
                    }
                }
            }
        }

        void RunningSimulators_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // A Reset re-syncs from the whole RunningSimulators collection through
                // UpdateRunningInstances.
                case NotifyCollectionChangedAction.Reset:
                    UpdateRunningInstances();
                    break;
                case NotifyCollectionChangedAction.Add:
                    // Same matching as UpdateRunningInstances, but only for the proxies that were
                    // added.
                    foreach ( SimulatorProxy p in e.NewItems.OfType<SimulatorProxy>() )
                    {
                        bool found = false;
                        foreach (SimulatorItem s in SimulatorItems.OfType<SimulatorItem>() )
                        {
                            if ( s.MatchInstance( p ) )
                            {
                                found = true;
                                s.RunningInstance = p;
                                break;
                            }
                        }
                        if ( !found )
                        {
                            AddSimulatorItem(p, false);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Every row that matches a removed proxy is detached, not just the first one.
                    // Replace and Move actions fall through the switch with no change.
                    foreach ( SimulatorProxy p in e.OldItems )
                    {
                        foreach (SimulatorItem s in SimulatorItems.OfType<SimulatorItem>())
                        {
                            if (s.MatchInstance(p))
                            {
                                s.RunningInstance = null;
                            }
                        }
                    }
                    break;
            }
        }

        public ObservableCollection<object> SimulatorItems
        {
            get
            {
                return _simulatorItems;
            }
        }

        /// <summary>
        /// Typed as object so that string placeholders and SimulatorItem rows can share the list.
        /// The style selector tells them apart.
        /// </summary>
        private ObservableCollection<object> _simulatorItems = new ObservableCollection<object>();

        private void OnSimulatorStop(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                SimulatorItem item = fe.DataContext as SimulatorItem;
                if (item != null)
                {
                    item.Stop();
                    __listItems.Focus();
                }
            }
        }

        private void OnSimulatorDelete(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement fe = sender as FrameworkElement;
                if (fe != null)
                {
                    SimulatorItem item = fe.DataContext as SimulatorItem;
                    if (item != null)
                    {
                        // The instance is stopped before its row is removed from the list.
                        item.Stop();
                        SimulatorItems.Remove(item);
                        __listItems.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MainWindow.Instance, Localizable.StrError, ex);
            }
        }

        private void OnSimulatorRun(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement fe = sender as FrameworkElement;
                if (fe != null)
                {
                    SimulatorItem item = fe.DataContext as SimulatorItem;
                    if (item != null)
                    {
                        item.Run();
                        __listItems.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MainWindow.Instance, Localizable.StrError, ex);
            }
        }

        private void Cmd_RunNewSimulator_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Cmd_RunNewSimulator_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The constructor already creates the manager, so this mostly catches the case of
                // no installed simulator. The thrown exception is caught below and reported.
                if (_sm == null || _sm.InstalledSimulators.Count == 0)
                {
                    throw new ApplicationException(StringTable.StrNoSimulatorIsInstalled);
                }

                EnsureSimulatorManager();
                // The parameters of every existing row are passed with the latest installation to
                // CreateNewInstanceSettings. When it returns null, no row is added.
                List<SimulatorParameters> list = new List<SimulatorParameters>();
                foreach (SimulatorManagerWindow.SimulatorItem item in SimulatorItems.OfType<SimulatorManagerWindow.SimulatorItem>())
                {
                    list.Add(item.ConnectionSettings.CreateParameters());
                }
                ConnectionSettingsSimulator s = ConnectionSettingsSimulator.CreateNewInstanceSettings(list, _sm.LatestSimulatorInstallation, false, false, 3u, true);
                if (s != null)
                {
                    // The new row is added at the top, started and selected.
                    AddSimulatorItem(s, true);
                    __listItems.Focus();
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MainWindow.Instance, Localizable.StrError, ex);
            }
        }

        private void OnSimulatorProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement fe = sender as FrameworkElement;
                if (fe != null)
                {
                    SimulatorItem item = fe.DataContext as SimulatorItem;
                    if (item != null)
                    {
                        item.PopupProperties(EnsureSimulatorManager(), SimulatorItems, sender as UIElement );
                        __listItems.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MainWindow.Instance, Localizable.StrError, ex);
            }
        }

        private void __listItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to the first element whose exact
            // type is ListViewItem, stopping at the list itself. Clicks outside an item do
            // nothing.
            DependencyObject o = (DependencyObject)e.OriginalSource;
            while ((o!=null) && (o != __listItems))
            {
                if (o.GetType() == typeof(ListViewItem))
                {
                    FrameworkElement fe = o as FrameworkElement;
                    if (fe == null)
                    {
                        break;
                    }
                    SimulatorItem item = fe.DataContext as SimulatorItem;
                    // Properties open on double-click only for rows that are not running.
                    if (item == null || item.IsRunning)
                    {
                        break;
                    }
                    item.PopupProperties( EnsureSimulatorManager(), SimulatorItems, sender as UIElement );
                    __listItems.Focus();
                    return;
                }
                else
                {
                    o = VisualTreeHelper.GetParent(o);
                }
            }
        }
    }

    public class SimulatorItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Strings get StyleForNoSimulators and every SimulatorItem gets StyleForRunningSimulator,
        /// whether or not it runs. Any other item returns null, so the default style applies.
        /// </summary>
        public override System.Windows.Style SelectStyle(object item, DependencyObject container)
        {
            if (item is string)
            {
                return StyleForNoSimulators;
            }
            if (item is SimulatorManagerWindow.SimulatorItem)
            {
                return StyleForRunningSimulator;
            }
            return null;
        }

        public System.Windows.Style StyleForRunningSimulator { get; set; }
        public System.Windows.Style StyleForNoSimulators { get; set; }
    }
}
