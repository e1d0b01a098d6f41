/*
 * Lets the user choose a remote device gateway factory and edit that gateway's configuration, and
 * converts the choice to and from a settings dictionary. Changing Factory disposes any previous
 * gateway and creates a new one with a configuration object. It then either reapplies the old
 * configuration text when the factory id is unchanged or loads the configuration from the gateway.
 * LoadSettings and TrySetSettings set Factory first and then parse the stored configuration into
 * it, while TryGetSettings builds settings from the factory id, the Configuration text and
 * UserDescription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using System.Runtime.CompilerServices;
using Jalvador.RemoteDeviceLib.Models;
using Jalvador.RemoteDeviceLib.ViewModels;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageConnectionExternal.xaml
    /// </summary>
    public partial class PageConnectionExternal : UserControl, IPageConnectionSettings, INotifyPropertyChanged
    {
        private IRemoteDeviceGatewayFactory _factory;
        /// <summary>
        /// Created by the current factory and disposed here when the factory changes;
        /// _configuration belongs to this gateway.
        /// </summary>
        private IRemoteDeviceGateway _gateway;
        private IGatewayConfiguration _configuration;
        private Tools.RemoteDevices.ConfigureGatewayViewFactory _viewFactory;
        private string _userDescription;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public PageConnectionExternal()
        {
            // Set before InitializeComponent so the bindings in the markup resolve against this
            // page.
            DataContext = this;
            InitializeComponent();

            _viewFactory = new Tools.RemoteDevices.ConfigureGatewayViewFactory(Resources);

            // Create defaults
            var defaultSettings = new ConnectionSettingsExternal();
            LoadSettings(defaultSettings);
        }

        public void LoadSettings(ConnectionSettingsExternal s)
        {
            // Factory must be set first, because its setter creates the configuration that the
            // stored text is then parsed into. If no factory is found for the type, _configuration
            // stays null and the text is ignored.
            this.Factory = RemoteDeviceGatewayManager.FindFactory(s.Type);
            if (_configuration != null)
            {
                try
                {
                    _configuration.FromString(s.Configuration);
                }
                catch (Exception ex)
                {
                    // A configuration that fails to parse is only logged, so the description below
                    // is still applied.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
            this.UserDescription = s.UserDescription;
        }

        public IRemoteDeviceGatewayFactory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if (_factory != value)
                {
                    // The old id and configuration text are captured now because the gateway and
                    // configuration are cleared just below, after which Configuration returns an
                    // empty string.
                    string factoryId = _factory != null ? RemoteDeviceGatewayManager.GetFactoryId(_factory) : string.Empty;
                    string configuration = Configuration;
                    if (_gateway != null)
                    {
                        _gateway.Dispose();
                        _gateway = null;
                    }
                    _configuration = null;
                    _factory = value;
                    NotifyPropertyChanged("Factory");
                    NotifyPropertyChanged("IsDefined");

                    if (__view != null)
                    {
                        __view.DataContext = null;
                        __view.Content = null;
                    }
                    if (_factory != null)
                    {
                        try
                        {
                            _gateway = _factory.Create(null);
                            if (_gateway != null)
                            {
                                _configuration = GatewayConfigurationFactory.CreateConfiguration(_gateway);
                                // When the new factory has the same id as the old one, the saved
                                // text is reapplied to the new gateway. Otherwise, including the
                                // first selection when the old id is empty, the configuration is
                                // read from the gateway.
                                if (!string.IsNullOrEmpty(factoryId)
                                    && factoryId == RemoteDeviceGatewayManager.GetFactoryId(_factory))
                                {
                                    _configuration.FromString(configuration);

                                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                                        oc => _configuration.Apply(_gateway, oc),
                                        new SimpleCommunicationsContext(), 500);
                                }
                                else
                                {
                                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                                        oc => _configuration.Load(_gateway, oc),
                                        new SimpleCommunicationsContext(), 500);
                                }
                            }

                            // The view is rebuilt only when the gateway setup did not throw; on an
                            // exception the view stays empty while the new factory remains
                            // selected.
                            if (__view != null)
                            {
                                __view.DataContext = _configuration;
                                __view.Content = _viewFactory.CreateView(_gateway);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }

                    // The configuration view can cause a loss of focus to Motion Perfect.  This just restores focus.
                    Window win = Window.GetWindow(this);
                    if (win != null)
                    {
                        bool wasTopmost = win.Topmost;
                        // Briefly making the window topmost brings it to the front; Topmost is set
                        // back to false only if the window was not topmost before.
                        win.Topmost = true;
                        if (!wasTopmost)
                            win.Topmost = false;
                        win.Activate();
                    }

                    // Raised again because the first notification came while _configuration was
                    // still null, when IsDefined could only read false.
                    NotifyPropertyChanged("IsDefined");
                }
            }
        }

        public IEnumerable<IRemoteDeviceGatewayFactory> Factories
        {
            get
            {
                return RemoteDeviceGatewayManager.Factories;
            }
        }

        public string Configuration
        {
            get
            {
                if (_configuration == null)
                    return string.Empty;
                return _configuration.ToString();
            }
        }

        public string UserDescription
        {
            get
            {
                return _userDescription;
            }
            set
            {
                if (_userDescription != value)
                {
                    _userDescription = value;
                    NotifyPropertyChanged("UserDescription");
                }
            }
        }

        public bool TryGetSettings(out Dictionary<string, string> settings)
        {
            try
            {
                // A missing factory gives an empty id. Only ApplicationException is turned into a
                // false result; any other exception propagates.
                var s = ConnectionSettingsExternal.CreateFromParams(
                    Factory != null ? RemoteDeviceGatewayManager.GetFactoryId(Factory) : string.Empty,
                    Configuration,
                    UserDescription);
                settings = s.ToDictionary();
            }
            catch (ApplicationException)
            {
                settings = null;
                return false;
            }
            return true;
        }

        public bool TrySetSettings(Dictionary<string, string> settings)
        {
            try
            {
                // Any exception, including a dictionary that CreateFrom rejects, returns false;
                // configuration parse errors inside LoadSettings are logged there and still count
                // as success.
                var s = ConnectionSettingsExternal.CreateFrom(settings);
                LoadSettings(s);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsDefined
        {
            get
            {
                // Defined only when a factory is chosen and its configuration serialises to
                // non-empty text.
                return Factory != null && !string.IsNullOrEmpty(Configuration);
            }
        }

        /// <summary>
        /// This connection type never names a comms port.
        /// </summary>
        public bool DefinesCommsPort => false;
    }
}
