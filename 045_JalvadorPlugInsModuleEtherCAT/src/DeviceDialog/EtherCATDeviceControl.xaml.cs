using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// The tool window of one EtherCAT slave: its state and file access, the status of each of its
    /// axes, its CoE objects, its diagnostics and its profile. The window is made for a device
    /// address (slot, bus position), so each slave gets a window of its own.
    /// </summary>
    public partial class EtherCATDeviceControl : IToolControl, IHelp
    {
        #region tool factory

        /// <summary>
        /// Creates an <see cref="EtherCATDeviceControl"/> for a combined device address.
        /// </summary>
        public class MyToolFactory : ToolFactoryWithParam<EtherCATDeviceControl, uint>
        {
            public MyToolFactory()
                : base(
                    _defaultPosition,
                    ConnectionState.ConnTool,
                    (combinedAddress) => new EtherCATDeviceControl(combinedAddress),
                    KnownFunctionalities.DeviceCommunicationEM)
            {
                var loadPath = FunctionalityPath.Tools.Clone(new FunctionalityPath(SharedLibrary.Properties.Localizable.FunctionalityPathIntelligentDrives, null));

                RegisterFunctionality(
                    CreateToolName(),
                    Localizable.StrEtherCAT,
                    Localizable.StrEtherCAT,
                    null,
                    loadPath);
            }
        }

        private static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 500, fheight = 400 };

        /// <summary>
        /// The tool is not reopened when a saved layout is restored: the device it shows may not
        /// be on the bus then.
        /// </summary>
        public static MyToolFactory Factory { get; } = new MyToolFactory()
        {
            CanOpenOnLayoutRestore = false,
        };

        #endregion tool factory

        private MyTool _tool;

        public EtherCATDeviceControl(uint combinedAddress)
        {
            _tool = new MyTool(this, new EtherCATDeviceAddress(combinedAddress));
            InitializeComponent();
        }

        #region IToolControl

        public ITool Tool => _tool;

        public IInputElement DefaultFocusedElement => null;

        public string HelpKeyword => "MotionPerfect/EtherCAT_Device_Info";

        public bool SupportsHelp => true;

        #endregion IToolControl

        #region pages

        /// <summary>
        /// One tab per page; each entry keeps the page's update and activation calls.
        /// </summary>
        private readonly List<Tuple<Action<ICommunicationsContext, bool>, Action>> _pages = new List<Tuple<Action<ICommunicationsContext, bool>, Action>>();

        private void AddPage(string header, UIElement page, Action<ICommunicationsContext, bool> syncUpdate, Action activate)
        {
            __tabPages.Items.Add(new TabItem { Header = header, Content = page, Tag = _pages.Count });
            _pages.Add(Tuple.Create(syncUpdate, activate));
        }

        /// <summary>
        /// Rebuilds the tabs for the tool's device: its status, the status of each axis, its CoE
        /// objects, its diagnostics and its profile. No device leaves no page.
        /// </summary>
        private void OnDeviceChanged()
        {
            __tabPages.Items.Clear();
            _pages.Clear();
            if (_tool.Device == null) { return; }

            AddPage(Localizable.StrState, new EtherCATDeviceControl_Status(_tool), _tool.UpdateStatus, null);
            foreach (var axis in _tool.Axes)
            {
                var axisRef = axis;
                AddPage(string.Format("{0} {1}", SharedLibrary.Properties.Localizable.StrAxis, axisRef.AxisIndex), new EtherCATAxisControl_Status(axisRef),
                    (context, fullUpdate) => axisRef.UpdateBlockValues(context, fullUpdate), null);
            }
            var coe = new EtherCATDeviceControl_CoE(_tool);
            AddPage("CoE", coe, _tool.UpdateCoEValues, coe.Activate);
            AddPage("Diagnostics", new EtherCATDeviceControl_Diagnostics(_tool), null, null);
            AddPage(Localizable.StrProfileInfo, new EtherCATDeviceControl_ProfileInfo(_tool), null, null);
            __tabPages.SelectedIndex = 0;
        }

        /// <summary>
        /// Index of the selected tab in <see cref="_pages"/>, or -1.
        /// </summary>
        private int SelectedPageIndex => (__tabPages.SelectedItem as TabItem)?.Tag as int? ?? -1;

        /// <summary>
        /// Updates the selected page only; runs on the tool's worker thread.
        /// </summary>
        private void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
        {
            var index = Dispatcher.Invoke(() => SelectedPageIndex);
            if (index >= 0 && index < _pages.Count && _pages[index].Item1 != null) { _pages[index].Item1(context, fullUpdate); }
        }

        private void Pages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == __tabPages)
            {
                var index = SelectedPageIndex;
                if (index >= 0 && index < _pages.Count) { _pages[index].Item2?.Invoke(); }
                _tool.AsyncUpdate(true);
            }
        }

        #endregion pages
    }
}
