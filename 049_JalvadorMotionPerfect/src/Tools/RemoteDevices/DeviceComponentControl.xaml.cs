/*
 * Defines a dockable tool that shows the view of one remote device component, identified by a path
 * string that is saved with the tool layout. MyTool does the work. On wake-up it subscribes to the
 * remote device manager, its gateway collection and each gateway, opens the remote device tree
 * window and resolves the component by path. On hibernate it undoes these subscriptions and drops
 * the component. Gateway initialization changes attach or detach the component. The view is built
 * lazily from the component and the manager's page host, and is discarded whenever the component
 * or page host goes away.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.MotionPerfect.Tools.RemoteDevices
{
    /// <summary>
    /// Interaction logic for DeviceComponentControl.xaml
    /// </summary>
    public partial class DeviceComponentControl : UserControl, IToolControl, IHelp
    {
        public class MyTool : Tool<DeviceComponentControl>
        {
            /// <summary>
            /// Component found for _path. It is null until found, after hibernation, or after it
            /// can no longer be located.
            /// </summary>
            private IRemoteDeviceComponent _component;
            private UIElement _view;
            private string _path;
            /// <summary>
            /// Exact list of gateways whose PropertyChanged this tool handles. It is kept so
            /// unsubscription reaches the same objects even after the manager's gateway collection
            /// has changed.
            /// </summary>
            private List<IRemoteDeviceGateway> _subscribedGateways = new List<IRemoteDeviceGateway>();

            public IRemoteDeviceManager RemoteDeviceManager
            {
                get
                {
                    // Null when MPSingletons.App is null.
                    return MPSingletons.App?.RemoteDeviceManager;
                }
            }
            
            /// <summary>
            /// Searches gateways, then their devices, then their components, and returns the first
            /// component whose Path equals the argument by ordinal string comparison. It returns
            /// null when the manager is unavailable or nothing matches.
            /// </summary>
            public IRemoteDeviceComponent FindComponent(string path)
            {
                if (RemoteDeviceManager == null)
                {
                    return null;
                }

                foreach(IRemoteDeviceGateway gateway in RemoteDeviceManager.Gateways)
                {
                    foreach(IRemoteDevice device in gateway.Devices)
                    {
                        foreach(IRemoteDeviceComponent component in device.Components)
                        {
                            if (component.Path == path)
                                return component;
                        }
                    }
                }
                return null;
            }
                        
            internal MyTool(DeviceComponentControl control, string path)
                : base(control, DeviceComponentControl.Factory, DeviceComponentControl.Factory.CreateRefName(path))
            {
                _path = path;
            }

            public IRemoteDeviceComponent Component
            {
                get
                {
                    return _component;
                }
                private set
                {
                    // Any change discards the old view. Title and the View notification follow
                    // only for a non-null component, and the next read of View then builds a fresh
                    // view.
                    if (_component != value)
                    {
                        _component = value;
                        DestroyView();
                        NotifyPropertyChanged("Component");
                        if (_component != null)
                        {
                            Title = _component.DisplayName;
                            NotifyPropertyChanged("View");
                        }
                    }
                }
            }

            private void DestroyView()
            {
                // Disposal, clearing and the View notification run through
                // CancelableOperation.ExecuteInUIContext, so the view is released in the UI
                // context.
                CancelableOperation.ExecuteInUIContext((oc) =>
                {
                    (_view as IDisposable)?.Dispose();
                    _view = null;
                    NotifyPropertyChanged("View");
                }, 500);

            }
            private void OnRemoteDeviceManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Reacts only to PageHost. Losing it discards the view; gaining it prompts
                // bindings to read View again, which then creates the view.
                if (e.PropertyName == "PageHost")
                {
                    if (RemoteDeviceManager.PageHost == null && _view != null)
                        DestroyView();
                    else if (RemoteDeviceManager.PageHost != null && _view == null)
                        NotifyPropertyChanged("View");
                }
            }

            /// <summary>
            /// Hooks every gateway present now and records it, so it can later be unhooked.
            /// </summary>
            private void SubscribeForGatewayEvents()
            {
                foreach(IRemoteDeviceGateway gw in RemoteDeviceManager.Gateways)
                {
                    gw.PropertyChanged += OnGatewayPropertyChanged;
                    _subscribedGateways.Add(gw);
                }

            }

            private void UnsubscribeForGatewayEvents()
            {
                foreach (IRemoteDeviceGateway gw in _subscribedGateways)
                {
                    gw.PropertyChanged -= OnGatewayPropertyChanged;
                }
                _subscribedGateways.Clear();
            }

            private void OnGatewayPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only IsInitialized matters. An initialized gateway may now provide the missing
                // component. A gateway going down clears the component only if the path can no
                // longer be found through any gateway.
                if (e.PropertyName == nameof(IBaseModule.IsInitialized))
                {
                    if (((sender as IRemoteDeviceGateway)?.IsInitialized).GetValueOrDefault())
                    {
                        if (Component == null)
                            Component = FindComponent(_path);
                    }
                    else if (Component != null)
                    {
                        if (FindComponent(_path) == null)
                            Component = null;
                    }
                }
            }

            private void OnGatewaysChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Resubscribes from scratch, so gateways added to or removed from the collection
                // are tracked without duplicate handlers.
                UnsubscribeForGatewayEvents();
                SubscribeForGatewayEvents();
            }

            /// <summary>
            /// Each subscription made here is undone in OnHibernate. The Gateways collection is
            /// hooked only if it raises collection-change notifications.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                var notifyCollectionChanged = RemoteDeviceManager.Gateways as System.Collections.Specialized.INotifyCollectionChanged;
                if (notifyCollectionChanged != null)
                    notifyCollectionChanged.CollectionChanged += OnGatewaysChanged;

                RemoteDeviceManager.PropertyChanged += OnRemoteDeviceManagerPropertyChanged;

                MainWindow.OpenToolWindow(RemoteDeviceTreeControl.Factory,false);
                Component = FindComponent(_path);
                SubscribeForGatewayEvents();
            }

            /// <summary>
            /// OnWakeUp subscribes to gateway events, and this method unsubscribes from them.
            /// </summary>
            protected override void OnHibernate()
            {
                RemoteDeviceManager.PropertyChanged -= OnRemoteDeviceManagerPropertyChanged;

                var notifyCollectionChanged = RemoteDeviceManager.Gateways as System.Collections.Specialized.INotifyCollectionChanged;
                if (notifyCollectionChanged != null)
                    notifyCollectionChanged.CollectionChanged -= OnGatewaysChanged;

                UnsubscribeForGatewayEvents();

                // Clearing the component also discards the view, so a hibernated tool holds no
                // view.
                Component = null;

                base.OnHibernate();
            }
            protected override void Dispose()
            {
                base.Dispose();
            }
                        
            public UIElement View
            {
                get
                {
                    // Cached after first creation. It stays null while the page host or component
                    // is missing, so later reads retry.
                    if (_view != null)
                        return _view;
                    IDevicePageHostControl pageHost = RemoteDeviceManager.PageHost;
                    if (pageHost != null && Component != null)
                    {
                        _view = Component.CreateView(pageHost);
                    }
                    return _view;
                }
            }

            protected override bool ToXml(System.Xml.Linq.XElement xeContent, bool userSettings)
            {
                bool ret = base.ToXml(xeContent, userSettings);
                // The path is stored only when saving non-user settings, and ret is then forced to
                // true.
                if (userSettings == false)
                {
                    xeContent.Add(new XAttribute(s_keyPath, _path));
                    ret = true;
                }
                return ret;
            }

            protected override void FromXML(System.Xml.Linq.XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
                if (userSettings == false)
                {
                    // Keeps the current path when the attribute is absent.
                    _path = xeToolContent.GetAttributeValueOrDefault(s_keyPath, _path);
                }
            }
        }

        private const string s_keyPath = "Path";
        
        private DeviceComponentControl.MyTool _tool;

        public ITool Tool
        {
            get 
            {
                return _tool;
            }
        }

        public IInputElement DefaultFocusedElement
        {
            get
            {
                return null;
            }
        }

        private const string _cHelpKeyword = "MotionPerfect/Intelligent_Drives";
        public string HelpKeyword
        {
            get
            {
                return _cHelpKeyword;
            }
        }

        public DeviceComponentControl(string path)
        {
            // The tool is created before InitializeComponent and keeps a reference back to this
            // control.
            _tool = new DeviceComponentControl.MyTool(this, path);
            InitializeComponent();
        }
        
        /// <summary>
        /// Tools of this kind dock at the bottom by default.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);
        public static DeviceComponentControlFactory Factory { get; } = new DeviceComponentControlFactory(_defaultPosition);
        
        public class DeviceComponentControlFactory : ToolFactoryWithParam<DeviceComponentControl, string>
        {
            /// <summary>
            /// Each created control takes its path from the factory's string parameter.
            /// </summary>
            public DeviceComponentControlFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, ConnectionState.Disconnected, (s) => new DeviceComponentControl(s), SharedLibrary.Functionalities.KnownFunctionalities.None)
            {
            }
        }
    }
}
