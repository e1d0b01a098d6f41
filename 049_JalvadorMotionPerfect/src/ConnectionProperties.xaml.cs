namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The connection settings of a controller: the connection type and the settings of that type.
    /// The simulator and external connections have pages of their own; the other types are edited
    /// as their list of settings (name and value).
    /// </summary>
    public partial class ConnectionProperties : UserControl
    {
        /// <summary>
        /// One setting of a type without a page.
        /// </summary>
        public class SettingEntry
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }

        private const string _keyConnectionType = "ConnectionType";
        private readonly ObservableCollection<SettingEntry> _entries = new ObservableCollection<SettingEntry>();
        private IPageConnectionSettings _page;
        private bool _isLoading;
        private int _timeoutConnect;
        private int _timeoutData;
        private int _timeoutCommand;

        public ConnectionProperties()
        {
            InitializeComponent();
            __cmbConnectionType.ItemsSource = Enum.GetValues(typeof(ConnectionType));
            __gridSettings.ItemsSource = _entries;
        }

        /// <summary>
        /// The selected connection type.
        /// </summary>
        private ConnectionType SelectedType
        {
            get { return (__cmbConnectionType.SelectedItem is ConnectionType) ? (ConnectionType)__cmbConnectionType.SelectedItem : ConnectionType.Type; }
        }

        /// <summary>
        /// Shows the settings; null shows no connection.
        /// </summary>
        public void LoadSettings(ConnectionSettings cs)
        {
            cs = cs ?? ConnectionSettingsVoid.Instance;
            ShowSettings(cs);
            // The timeouts stay the connection's when its type changes.
            _timeoutConnect = cs.TimeoutConnect;
            _timeoutData = cs.TimeoutData;
            _timeoutCommand = cs.TimeoutCommand;
        }

        /// <summary>
        /// The settings as entered; the settings of no connection when the input is not valid.
        /// </summary>
        public ConnectionSettings GetSettings()
        {
            ConnectionSettings cs;
            string error;
            if (TryBuildSettings(out cs, out error))
            {
                // The settings of no connection are shared and hold the defaults that
                // TimeoutSettings' Default reads, so they keep theirs.
                if (SelectedType != ConnectionType.Type)
                {
                    cs.TimeoutConnect = _timeoutConnect;
                    cs.TimeoutData = _timeoutData;
                    cs.TimeoutCommand = _timeoutCommand;
                }
                return cs;
            }
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(Window.GetWindow(this), error);
            }
            return ConnectionSettingsVoid.Instance;
        }

        /// <summary>
        /// True when a connection type is chosen and its settings are valid.
        /// </summary>
        public bool HasConnectionSettings
        {
            get
            {
                ConnectionSettings cs;
                string error;
                return (SelectedType != ConnectionType.Type) && TryBuildSettings(out cs, out error);
            }
        }

        /// <summary>
        /// True when the chosen settings must define a comms port.
        /// </summary>
        public bool DefinesCommsPort
        {
            get { return (_page != null) ? _page.DefinesCommsPort : (SelectedType != ConnectionType.Type); }
        }

        /// <summary>
        /// The most recent direct connection of the type in the work history, or null.
        /// </summary>
        public static ConnectionSettings FindRecentSettings(ConnectionType type)
        {
            foreach (WorkHistoryEntry entry in WorkHistory.DcItems)
            {
                try
                {
                    ConnectionSettings cs = ConnectionSettings.CreateFromString(entry.Path);
                    if ((cs != null) && (cs.ConnectionType == type))
                    {
                        return cs;
                    }
                }
                catch (ApplicationException)
                {
                    // an entry that is no settings is skipped
                }
            }
            return null;
        }

        private void OnTimeoutsClick(object sender, RoutedEventArgs e)
        {
            TimeoutSettings dlg = new TimeoutSettings();
            dlg.Owner = Window.GetWindow(this);
            dlg.ConnectTimeout = _timeoutConnect;
            dlg.DataTimeout = _timeoutData;
            dlg.CommandTimeout = _timeoutCommand;
            if (dlg.ShowDialog() == true)
            {
                _timeoutConnect = dlg.ConnectTimeout;
                _timeoutData = dlg.DataTimeout;
                _timeoutCommand = dlg.CommandTimeout;
            }
        }

        private void OnConnectionTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isLoading)
            {
                ShowSettings(CreateDefaultSettings(SelectedType));
            }
        }

        private static ConnectionSettings CreateDefaultSettings(ConnectionType type)
        {
            switch (type)
            {
                case ConnectionType.Serial:
                    return new ConnectionSettingsSerial();
                case ConnectionType.Ethernet:
                    return new ConnectionSettingsEthernet();
                case ConnectionType.USB:
                    return new ConnectionSettingsUSB();
                case ConnectionType.PCI:
                    return new ConnectionSettingsPCI();
                case ConnectionType.FINS:
                    return new ConnectionSettingsFINS();
                case ConnectionType.Simulator:
                    return new ConnectionSettingsSimulator();
                case ConnectionType.External:
                    return new ConnectionSettingsExternal();
                default:
                    return ConnectionSettingsVoid.Instance;
            }
        }

        private void ShowSettings(ConnectionSettings cs)
        {
            _isLoading = true;
            try
            {
                __cmbConnectionType.SelectedItem = cs.ConnectionType;
            }
            finally
            {
                _isLoading = false;
            }

            _entries.Clear();
            switch (cs.ConnectionType)
            {
                case ConnectionType.Simulator:
                    _page = new PageConnectionSimulator();
                    break;
                case ConnectionType.External:
                    _page = new PageConnectionExternal();
                    break;
                default:
                    _page = null;
                    break;
            }

            Dictionary<string, string> dict = cs.ToDictionary();
            if (_page != null)
            {
                _page.TrySetSettings(dict);
            }
            else
            {
                foreach (KeyValuePair<string, string> kv in dict.Where(kv => kv.Key != _keyConnectionType))
                {
                    _entries.Add(new SettingEntry { Key = kv.Key, Value = kv.Value });
                }
            }
            __pageHost.Content = _page;
            __gridSettings.Visibility = (_page == null && cs.ConnectionType != ConnectionType.Type) ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool TryBuildSettings(out ConnectionSettings cs, out string error)
        {
            cs = null;
            error = null;
            Dictionary<string, string> dict;
            if (_page != null)
            {
                if (!_page.IsDefined || !_page.TryGetSettings(out dict) || (dict == null))
                {
                    return false;
                }
            }
            else
            {
                dict = _entries.ToDictionary(en => en.Key, en => en.Value ?? string.Empty);
            }
            dict[_keyConnectionType] = SelectedType.ToString();
            try
            {
                cs = ConnectionSettings.CreateFrom(dict);
                return true;
            }
            catch (ApplicationException ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
