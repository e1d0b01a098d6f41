/*
 * Provides the WPF control that shows one MSBus device, created by its factory from a combined bus
 * address. The constructor builds the MyTool and the status view, which share the same tool. When
 * the tool finishes an initialization attempt, OnDeviceInitialized rebuilds the page host with a
 * single configuration page and restores the saved tab and collapsed pages. The page host reports
 * selection and collapsing back through SetSelectedItem and UpdatePages, so the tool can save
 * them. Navigation is passed on to the page host, and a change of the tool's Device is raised
 * again as BaseDevice.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.JalraZo
{
    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.MS_BUS;
    using Jalvador.SharedLibrary.Functionalities;
    using Jalvador.SharedLibrary.Modules.Views;
    using System.Collections.Generic;
    using System.Windows;


    #region UserControl
    /// <summary>
    /// Display information for a MP IO device connected over a communications bus (EtherCAT, mint, ...)
    /// </summary>
    public partial class MSBusDeviceControl : IToolControl, IHelp, IDeviceControlHost, System.ComponentModel.INotifyPropertyChanged, INavigator<string>
    {
        #region tool factory
        /// <summary>
        /// Factory that creates instances of a <see cref="MSBusDeviceControl"/>
        /// </summary>
        public class MyToolFactory : ToolFactoryWithParam<MSBusDeviceControl, uint>
        {
            /// <summary>
            /// The factory parameter is the uint combined address; each value builds its own
            /// control, and the tool is available only while online.
            /// </summary>
            public MyToolFactory()
                : base(
                    _defaultPosition,
                    ConnectionState.Online,
                    (combinedAddress) => new MSBusDeviceControl(combinedAddress),
                    KnownFunctionalities.DeviceCommunicationEM)
            {
                // Registers the tool under the intelligent drives group of the Tools functionality
                // path.
                var loadPath = FunctionalityPath.Tools.Clone(new FunctionalityPath(Jalvador.SharedLibrary.Properties.Localizable.FunctionalityPathIntelligentDrives, null));

                RegisterFunctionality(
                    CreateToolName(),
                    JalraZo.Properties.Localizable.StrMSBusDevices,
                    JalraZo.Properties.Localizable.StrMSBusDevices,
                    null,
                    loadPath);
            }
        }
        #endregion tool factory

        private static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 400, fheight = 300 };
        /// <summary>
        /// This single static instance also gives MyTool its reference names and settings keys.
        /// </summary>
        public static MyToolFactory Factory { get; } = new MyToolFactory()
        {
            CanOpenOnLayoutRestore = false, // Opened when the drive starts to communicate
        };

        private MyTool _tool;
        private MSBusDeviceControl_Status _viewStatus;

        #region IToolControl
        /// <inheritdoc />
        public ITool Tool => _tool;
        public IInputElement DefaultFocusedElement => null;
        #endregion IToolControl

        public string HelpKeyword => "MotionPerfect/Intelligent_Drives_RTEX";

        /// <summary>
        /// The tool must exist before the status view, which receives it. InitializeComponent runs
        /// last, so the page host exists before any tool callback uses it.
        /// </summary>
        public MSBusDeviceControl(uint combinedAddress)
        {
            var address = new MSBusDeviceAddress(combinedAddress);
            _tool = new MyTool(this, address);
            _tool.PropertyChanged += _tool_PropertyChanged;
            _viewStatus = new MSBusDeviceControl_Status(_tool);
            InitializeComponent();
        }

        /// <summary>
        /// Visibility of some elements depending on <see cref="MyTool.DisplayChangedValuesOnly"/>.
        /// </summary>
        private void UpdateValuesVisibility()
        {
            if (_tool.SelectedPage != null)
            {
                _tool.SelectedPage.UpdateValuesVisibility();
            }
        }

        /// <summary>
        /// Get <see cref="IBaseDevice"/> class
        /// </summary>
        public IBaseDevice BaseDevice => _tool.Device;

        private void _tool_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Raising BaseDevice lets bindings on the IDeviceControlHost side follow the device
            // that the tool resolved or cleared.
            if (e.PropertyName == nameof(_tool.Device)) { NotifyPropertyChanged(nameof(BaseDevice)); }
        }

        /// <summary>
        /// Runs on the UI thread after each initialization attempt; Device may be null when the
        /// attempt failed.
        /// </summary>
        private void OnDeviceInitialized()
        {
            __pageHost.ResetPages();

            // A single page for the device, driven by the status view's update and visibility
            // callbacks.
            __pageHost.AddConfigPage(
                new IntelligentDeviceIconAndName(_tool.Device),
                _tool.Device,
                _viewStatus,
                _viewStatus.UpdateStatus,
                _viewStatus.UpdateValuesVisibility,
                null,
                HelpKeyword);

            //get selected tabpage and collapsed pages from the _tool here
            __pageHost.DelayedActivatePage(_tool.SelectedTabIndex, _tool.CollapsedTabIndeces);
        }

        public void SetSelectedItem(ConfigPageItem newSelectedItem, int index)
        {
            // Any change of page turns auto update off again.
            _tool.StopAutoUpdate = true;
            _tool.SelectedPage = newSelectedItem;
            // Clearing the selection keeps the last tab index, so the saved tab survives a
            // deselection.
            if (newSelectedItem != null)
            {
                _tool.SelectedTabIndex = index;
            }
        }

        public void UpdatePages(IEnumerable<int> collapsedPagesIndeces)
        {
            _tool.CollapsedTabIndeces.Clear();
            // A null argument leaves the list empty.
            if (collapsedPagesIndeces != null)
            {
                _tool.CollapsedTabIndeces.AddRange(collapsedPagesIndeces);
            }
        }

        public void InitializeDevice(bool remote, bool force)
        {
            _tool.InitDeviceInfo(remote, force);
        }

        #region IDeviceControlHost
        /// <inheritdoc />
        public IDevicePageHostControl Host => __pageHost;

        #region INavigator
        /// <inheritdoc />
        public bool IsTarget(object container, string target)
        {
            // Navigation is handled entirely by the page host.
            return ((INavigator<string>)__pageHost).IsTarget(container, target);
        }

        /// <inheritdoc />
        public bool NavigateTo(string target)
        {
            return ((INavigator<string>)__pageHost).NavigateTo(target);
        }

        /// <inheritdoc />
        public bool NavigateTo(string target, object parameter)
        {
            return ((INavigator<string>)__pageHost).NavigateTo(target, parameter);
        }
        #endregion INavigator
        #endregion IDeviceControlHost

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        #endregion INotifyPropertyChanged
    }
    #endregion UserControl
}
