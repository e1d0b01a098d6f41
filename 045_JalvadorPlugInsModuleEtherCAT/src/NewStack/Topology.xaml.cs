/*
 * Shows an EtherCAT network as a tree of device nodes on a grid, and lets the user add devices and
 * edit per-device values through popups. The nested TopologyViewModel reads the config's slave
 * list in order and builds node view models, adding placeholder nodes for ports that are used but
 * not linked. It gives each node an integer column (its depth) and row (its branch lane), then
 * raises TopologyRebuilt. The control follows its DataContext to subscribe to that event and
 * queues a single dispatcher update that repaints the connection-lines adorner and remeasures. A
 * value converter builds each node's configuration menu entries, which open the matching editor
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Linq;
using System.Windows.Threading;

using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.ESI.Views;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.CustomControlsLib;
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.EtherCATLib.Models;
using ICSharpCode.SharpZipLib.Zip;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class Topology : UserControl
    {
        /// <summary>
        /// Size of one node cell. These are static readonly rather than const, so referencing code
        /// reads the value at run time.
        /// </summary>
        public static readonly double NODE_WIDTH = 112;
        public static readonly double NODE_HEIGHT = 256;

        /// <summary>
        /// Static routed commands with Topology as owner type, so markup can bind them by name.
        /// </summary>
        public static RoutedCommand Cmd_Delete = new RoutedUICommand("Delete", "Cmd_Delete", typeof(Topology));
        public static RoutedCommand Cmd_Configure = new RoutedUICommand("Configure...", "Cmd_Configure", typeof(Topology));

        /// <summary>
        /// The adorner layer and the lines adorner exist only while the control is visible; both
        /// are null otherwise.
        /// </summary>
        private AdornerLayer _adornerLayer = null;
        private TopologyLinesAdorner _adorner = null;
        /// <summary>
        /// Kept so the TopologyRebuilt subscription can be removed when the DataContext changes.
        /// </summary>
        private TopologyViewModel _viewModel = null;
        /// <summary>
        /// Pending dispatcher update; while it is non-null, further update requests are dropped
        /// instead of queued again.
        /// </summary>
        private DispatcherOperation _delayedUpdate = null;

        public Topology()
        {
            // Subscribed before InitializeComponent, so a DataContext set while the markup loads
            // is already caught.
            IsVisibleChanged += Topology_IsVisibleChanged;
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }

        /// <summary>
        /// Detaches from the previous view model first; otherwise its event would keep a reference
        /// to this control and keep redrawing it.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.TopologyRebuilt -= OnTopologyRebuilt;
                _viewModel = null;
            }

            // Any other DataContext type gives null, and the control then stays unsubscribed.
            _viewModel = DataContext as TopologyViewModel;
            if (_viewModel != null)
            {
                _viewModel.TopologyRebuilt += OnTopologyRebuilt;
            }
        }

        /// <summary>
        /// A rebuild changes how many nodes there are and where they sit, so the update also
        /// remeasures instead of only repainting.
        /// </summary>
        private void OnTopologyRebuilt(object sender, EventArgs e)
        {
            DelayedUpdateDiagram(true);
        }

        /// <summary>
        /// The adorner is created when the control becomes visible and removed when it is hidden.
        /// GetAdornerLayer returns null when no adorner decorator is above the control; nothing is
        /// drawn until the next visibility change.
        /// </summary>
        private void Topology_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (_adorner == null)
                {
                    _adornerLayer = AdornerLayer.GetAdornerLayer(this);
                    if (_adornerLayer == null)
                    {
                        return;
                    }

                    _adorner = new TopologyLinesAdorner(this);
                    _adornerLayer.Add(_adorner);
                }
            }
            else if (_adorner != null)
            {
                // Both references are dropped, so the next show looks up the layer again.
                _adornerLayer.Remove(_adorner);
                _adorner = null;
                _adornerLayer = null;
            }
        }

        /// <summary>
        /// Node positions may move on every arrange pass, so the lines are repainted. False is
        /// passed so that arrange does not start another measure pass and loop.
        /// </summary>
        protected override Size ArrangeOverride(Size constraint)
        {
            DelayedUpdateDiagram(false);
            return base.ArrangeOverride(constraint);
        }

        /// <summary>
        /// Coalesces requests: while one operation is pending, later calls are ignored along with
        /// their flag. For example, a pending request with false is not upgraded by a later call
        /// with true.
        /// </summary>
        private void DelayedUpdateDiagram(bool invalidateMeasure)
        {
            if (_delayedUpdate == null)
            {
                // Runs later on the UI thread, after the current handler or layout pass returns.
                _delayedUpdate = Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Cleared before doing the work, so an arrange pass caused by
                    // InvalidateMeasure can queue a fresh update.
                    _delayedUpdate = null;
                    // When hidden there is no adorner, and nothing is repainted or remeasured.
                    if (_adorner != null)
                    {
                        _adorner.InvalidateVisual();
                        if (invalidateMeasure)
                        {
                            InvalidateMeasure();
                        }
                    }
                }));
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Handles the add button on a node, usually a placeholder. The node's slot in its parent
        /// gives the port letter: branchPort1 is B, branchPort2 is C, branchPort3 is D.
        /// </summary>
        private void OnAddDeviceClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement el = sender as FrameworkElement;
            if (el == null)
            {
                return;
            }

            TopologyNodeViewModel vm = el.DataContext as TopologyNodeViewModel;
            if (vm == null)
            {
                return;
            }

            TopologyNode<Slave> parent = vm.parent;
            char availablePort = ' ';
            if (parent != null)
            {
                // Example: the placeholder for an unlinked port C sits in branchPort2, so
                // availablePort becomes 'C'.
                if (parent.branchPort1 == vm) { availablePort = 'B'; }
                else if (parent.branchPort2 == vm) { availablePort = 'C'; }
                else if (parent.branchPort3 == vm) { availablePort = 'D'; }
            }
            else
            {
                // Without a parent this is the empty-network placeholder; 'B' only marks the
                // request as valid, because the first device takes no port.
                availablePort = 'B';
            }

            // The node was not found in any of its parent's slots, so no port can be given to the
            // wizard.
            if (availablePort == ' ')
            {
                return;
            }

            // The wizard context is disposed when the block ends, whether the user confirms or
            // cancels.
            using (ENIGuidedEditorControl.ENIGenerateContext ctx = new ENIGuidedEditorControl.ENIGenerateContext(_viewModel.Project, _viewModel.Config))
            {
                if (parent != null)
                {
                    ctx.Target = parent.device;
                    ctx.Port = availablePort.ToString();
                }
                else
                {
                    ctx.FirstDevice = true;
                }
                WizardDialog eniWizard = ESIImportWizard.CreateWizard_ENI(ctx, Window.GetWindow(this), false);
                // ShowChildDialog gives a nullable result; only an explicit true together with a
                // chosen device adds slaves.
                if (_viewModel.Project.MainWindow.ShowChildDialog(this, eniWizard, true, WindowLocation.Center) == true && (ctx.Device != null))
                {
                    if (ctx.FirstDevice == true)
                    {
                        // The first device is attached to nothing, with a blank port and a count
                        // of one.
                        _viewModel.Config.AddSlave(ctx.Device, null, ' ', 1);
                    }
                    else
                    {
                        // Uses only the first character of the wizard's port string, or a blank
                        // when the port string is empty, together with the number of devices
                        // chosen in the wizard.
                        _viewModel.Config.AddSlave(ctx.Device, ctx.Target, String.IsNullOrEmpty(ctx.Port) ? ' ' : ctx.Port[0], ctx.NumDevices);
                    }

                    // Asks for a redraw with remeasure; if an update is already queued, this
                    // request is coalesced into it.
                    DelayedUpdateDiagram(true);
                }
            }
        }

        /// <summary>
        /// The sender is a content element such as an inline inside text. A popup's PlacementTarget
        /// must be a UIElement, so the element's parent is used as the anchor.
        /// </summary>
        private void OnPhysAddressClick(object sender, RoutedEventArgs e)
        {
            FrameworkContentElement el = sender as FrameworkContentElement;
            if (el == null) return;
            var vm = el.DataContext as TopologyNodeViewModel;
            if (vm == null) return;
            // The popup calls ApplyPhysicalAddress with the model when the user applies the value.
            var popup = new ValueEditorPopup(Localizable.StrPhysicalAddress, new PhysAddressValueModel(vm), ApplyPhysicalAddress, ValuePresenterMask.Button, ValuePresenterMask.Button);
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            popup.PlacementTarget = el.Parent as FrameworkElement;
            popup.IsOpen = true;
        }

        private void OnSerialNoClick(object sender, RoutedEventArgs e)
        {
            FrameworkContentElement el = sender as FrameworkContentElement;
            if (el == null) return;
            var vm = el.DataContext as TopologyNodeViewModel;
            if (vm == null) return;
            var popup = new ValueEditorPopup(Localizable.StrSerial__, new SerialNoValueModel(vm), ApplySerialNo, 
                ValuePresenterMask.Button, ValuePresenterMask.Button | ValuePresenterMask.ComboBox);
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            popup.PlacementTarget = el.Parent as FrameworkElement;
            popup.IsOpen = true;
        }

        /// <summary>
        /// The type pattern ignores any other model kind the popup might pass back.
        /// </summary>
        private void ApplySerialNo(IRawValueModel model)
        {
            if (model is SerialNoValueModel val)
                val.ApplyValue();
        }

        private void ApplyPhysicalAddress(IRawValueModel model)
        {
            if (model is PhysAddressValueModel val)
                val.ApplyValue();
        }

        public static int Zero
        {
            get { return 0; }
        }

        /// <summary>
        /// Tree node extended with layout data. MaxBranch is set only on root nodes, by the
        /// traversal callback. TopologyPosition holds grid units (column, row), not pixels. A
        /// placeholder has no device and stands for a free port or an empty network;
        /// ConnectionPortName is its label.
        /// </summary>
        internal class TopologyNodeViewModel : TopologyNode<Slave>
        {
            public int MaxBranch { get; set; }
            public Point TopologyPosition { get; set; }
            public bool IsConnectionPlaceholder { get; set; }
            public string ConnectionPortName { get; set; }

            public TopologyNodeViewModel(Slave device, TopologyNodeViewModel parent) : base(device, parent)
            {
            }
        }

        /// <summary>
        /// Rebuilds the whole node tree from scratch on every change to the slave collection; no
        /// incremental updates are made.
        /// </summary>
        public class TopologyViewModel : NotifyPropertyChangedBase
        {
            private Config _config = null;
            private int _totalBranches = 0;
            private int _maxDepth = 0;
            private IProject _project = null; 

            public event EventHandler TopologyRebuilt;

            public IProject Project { get => _project; }
            public Config Config { get => _config; }

            private void OnTopologyRebuilt()
            {
                TopologyRebuilt?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// One root per chain that starts at a device with no previous device; RootNodes
            /// exposes them.
            /// </summary>
            ObservableCollection<TopologyNodeViewModel> _rootNodes = new ObservableCollection<TopologyNodeViewModel>();
            public IEnumerable<TopologyNode<Slave>> RootNodes
            {
                get { return _rootNodes; }
            }

            /// <summary>
            /// Flat list of every node, including placeholders, exposed for binding as Nodes.
            /// </summary>
            ObservableCollection<TopologyNodeViewModel> _nodes = new ObservableCollection<TopologyNodeViewModel>();
            public IEnumerable<object> Nodes
            {
                get { return _nodes; }
            }

            public int TotalBranches
            {
                get { return _totalBranches; }
            }

            public int MaxDepth
            {
                get { return _maxDepth; }
            }

            public TopologyViewModel(Config config, IProject project)
            {
                _config = config;
                _project = project;
                // Subscribes only when the collection raises change notifications; otherwise the
                // topology is built once here.
                if (_config.SlaveConfigs is INotifyCollectionChanged observable)
                {
                    observable.CollectionChanged += OnDevicesChanged;
                }
                BuildTopology();
            }

            private void OnDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                BuildTopology();
            }

            /// <summary>
            /// TraversePorts consumes the same enumerator, looking at each device's ports in the
            /// order C, B, D. When it returns, the enumerator rests on the last device of that
            /// subtree, and the outer MoveNext continues from there. The enumeration must therefore
            /// list each subtree in that order.
            /// </summary>
            private void BuildTopology()
            {
                _nodes.Clear();
                _rootNodes.Clear();
                _totalBranches = _maxDepth = 0;

                List<TopologyNodeViewModel> allNodes = new List<TopologyNodeViewModel>();
                using (IEnumerator<Slave> devices = _config.Topology.GetEnumerator())
                {
                    while (devices.MoveNext())
                    {
                        Slave s = devices.Current;
                        if (s.PreviousDevice == null)
                        {
                            TopologyNodeViewModel root = new TopologyNodeViewModel(s, null);
                            allNodes.Add(root);
                            
                            int branch = 0;
                            int depth = 0;
                            // The lane counter starts at zero for each root; the callback keeps
                            // the largest lane index reached in this root's subtree.
                            TraversePorts(devices, root, (od, op, id, b, d) => { if (b > root.MaxBranch) { root.MaxBranch = b; } }, ref branch, depth, allNodes);
                            _rootNodes.Add(root);
                            // A root with MaxBranch 3 adds four lanes to the total.
                            _totalBranches += root.MaxBranch + 1;
                            _maxDepth = Math.Max(_maxDepth, root.MaxDepth);
                        }
                    }
                }

                // With no devices, a single add-device placeholder is shown. It is not a root, so
                // the layout loop skips it and its position stays at (0,0).
                if (_rootNodes.Count == 0)
                {
                    TopologyNodeViewModel root = new TopologyNodeViewModel(null, null) { IsConnectionPlaceholder = true, ConnectionPortName = Localizable.StrAddNewDeviceToNetwork_ };
                    allNodes.Add(root);
                    _totalBranches = 1;
                    _maxDepth = 1;
                }

                NotifyPropertyChanged(nameof(MaxDepth));
                NotifyPropertyChanged(nameof(TotalBranches));

                // Roots are stacked vertically, each centred in its own block of lanes. Example: a
                // first root with MaxBranch 3 has 4 lanes and sits at row 4/2+0 = 2, and the next
                // root's block starts at row 4.
                int y = 0;
                foreach (TopologyNodeViewModel root in _rootNodes)
                {
                    int branches = root.MaxBranch + 1;
                    TraverseTopology(root, 0, branches / 2 + y);
                    y += branches;
                }

                // Nodes are published only after their positions are set, because TopologyPosition
                // raises no change notification of its own.
                foreach(TopologyNodeViewModel node in allNodes)
                {
                    _nodes.Add(node);
                }

                OnTopologyRebuilt();
            }

            /// <summary>
            /// Post-order layout: the column is the depth. A port C child goes one row up, a port D
            /// child one row down, and a port B child stays level. When only C or only D is
            /// occupied, the local yPos is shifted before the B child is placed, and the node
            /// itself then takes the shifted row. Example: a node at (1,5) with C and B children
            /// puts C at (2,4), B at (2,6), and itself at (1,6).
            /// </summary>
            private void TraverseTopology(TopologyNodeViewModel node, int xPos, int yPos)
            {
                if (node.branchPort2 != null)
                {
                    TraverseTopology(node.branchPort2 as TopologyNodeViewModel, xPos + 1, yPos - 1);
                }

                if (node.branchPort1 != null)
                {
                    if (node.branchPort2 != null && node.branchPort3 == null)
                        yPos += 1;
                    else if (node.branchPort3 != null && node.branchPort2 == null)
                        yPos -= 1;
                    TraverseTopology(node.branchPort1 as TopologyNodeViewModel, xPos + 1, yPos);
                }

                if (node.branchPort3 != null)
                {
                    TraverseTopology(node.branchPort3 as TopologyNodeViewModel, xPos + 1, yPos + 1);
                }

                node.TopologyPosition = new System.Windows.Point(xPos, yPos);
            }

            /// <summary>
            /// Recursive walk over ports C, B, D. A linked port advances the enumerator, attaches
            /// the next device as a child and recurses into it. A port that is used but unlinked
            /// gets a placeholder and does not advance. The ref branch counter counts lanes: C and
            /// D increment it before and after their subtree, so each gets its own lane, while B
            /// continues in the parent's lane.
            /// </summary>
            private void TraversePorts(
                IEnumerator<Slave> deviceEnumerator, TopologyNodeViewModel currentBranch, EtherCATModuleControl.TopologyBranchHandler<Slave> onTopologyBranchFound,
                ref int branch, int depth, List<TopologyNodeViewModel> nodes)
            {
                // Captured before any recursion moves the enumerator on to child devices.
                Slave device = deviceEnumerator.Current;
                if (device.PortCLink != null)
                {
                    // If the enumeration runs out even though a link is set, the port stays empty.
                    if (deviceEnumerator.MoveNext())
                    {
                        ++branch;
                        currentBranch.branchPort2 = new TopologyNodeViewModel(deviceEnumerator.Current, currentBranch);
                        nodes.Add(currentBranch.branchPort2 as TopologyNodeViewModel);
                        // Example: under a root whose branch is 0, a port C child is reported with
                        // branch 1, and the counter is 2 after its subtree.
                        onTopologyBranchFound?.Invoke(device, 2, deviceEnumerator.Current, branch, depth + 1);
                        TraversePorts(deviceEnumerator, currentBranch.branchPort2 as TopologyNodeViewModel, onTopologyBranchFound, ref branch, depth + 1, nodes);
                        ++branch;
                    }
                }
                else if (device.Device.Ports.C.IsUsed)
                {
                    ++branch;
                    // No MoveNext here, so Current in the callback below is still the parent
                    // device.
                    currentBranch.branchPort2 = new TopologyNodeViewModel(null, currentBranch) { IsConnectionPlaceholder = true, ConnectionPortName = device.Device.Ports.C.DisplayName};
                    nodes.Add(currentBranch.branchPort2 as TopologyNodeViewModel);
                    onTopologyBranchFound?.Invoke(device, 2, deviceEnumerator.Current, branch, depth + 1);
                    ++branch;
                }

                if (device.PortBLink != null)
                {
                    if (deviceEnumerator.MoveNext())
                    {
                        currentBranch.branchPort1 = new TopologyNodeViewModel(deviceEnumerator.Current, currentBranch);
                        nodes.Add(currentBranch.branchPort1 as TopologyNodeViewModel);
                        onTopologyBranchFound?.Invoke(device, 1, deviceEnumerator.Current, branch, depth + 1);
                        TraversePorts(deviceEnumerator, currentBranch.branchPort1 as TopologyNodeViewModel, onTopologyBranchFound, ref branch, depth + 1, nodes);
                    }
                }
                else if (device.Device.Ports.B.IsUsed)
                {
                    // A port B placeholder takes no new lane and shares the parent's row.
                    currentBranch.branchPort1 = new TopologyNodeViewModel(null, currentBranch) { IsConnectionPlaceholder = true, ConnectionPortName = device.Device.Ports.B.DisplayName };
                    nodes.Add(currentBranch.branchPort1 as TopologyNodeViewModel);
                    onTopologyBranchFound?.Invoke(device, 1, deviceEnumerator.Current, branch, depth + 1);
                }
                
                if (device.PortDLink != null)
                {
                    if (deviceEnumerator.MoveNext())
                    {
                        ++branch;
                        currentBranch.branchPort3 = new TopologyNodeViewModel(deviceEnumerator.Current, currentBranch);
                        nodes.Add(currentBranch.branchPort3 as TopologyNodeViewModel);
                        onTopologyBranchFound?.Invoke(device, 3, deviceEnumerator.Current, branch, depth + 1);
                        TraversePorts(deviceEnumerator, currentBranch.branchPort3 as TopologyNodeViewModel, onTopologyBranchFound, ref branch, depth + 1, nodes);
                        ++branch;
                    }
                }
                else if (device.Device.Ports.D.IsUsed)
                {
                    ++branch;
                    currentBranch.branchPort3 = new TopologyNodeViewModel(null, currentBranch) { IsConnectionPlaceholder = true, ConnectionPortName = device.Device.Ports.D.DisplayName };
                    nodes.Add(currentBranch.branchPort3 as TopologyNodeViewModel);
                    onTopologyBranchFound?.Invoke(device, 3, deviceEnumerator.Current, branch, depth + 1);
                    ++branch;
                }
            }

        }

        private void OnBorderPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            
        }

        private void Cmd_Configure_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// The configuration helpers match Action&lt;Slave, Topology&gt;, so converter entries can
        /// reference them directly; each popup is anchored to the owning control.
        /// </summary>
        private static void ConfigureModules(Slave slave, Topology owner)
        {
            var popup = new ModulesEditorPopup(slave.Device);
            popup.PlacementTarget = owner;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            popup.IsOpen = true;
        }

        /// <summary>
        /// TxPDOs are sent by the slave, so in EtherCAT terms they are the master's inputs; RxPDOs
        /// below are its outputs.
        /// </summary>
        private static void ConfigureInputs(Slave slave, Topology owner)
        {
            var popup = new PDOEditorPopup(slave.Device.TxPDO);
            popup.PlacementTarget = owner;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            popup.IsOpen = true;
        }

        private static void ConfigureOutputs(Slave slave, Topology owner)
        {
            var popup = new PDOEditorPopup(slave.Device.RxPDO);
            popup.PlacementTarget = owner;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            popup.IsOpen = true;
        }

        private static void ConfigureAxes(Slave slave, Topology owner)
        {
            var popup = new AxesConfigPopup(slave.Device);
            popup.PlacementTarget = owner;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            popup.IsOpen = true;
        }

        private static void ConfigureDC(Slave slave, Topology owner)
        {
            var popup = new DCSettingsEditorPopup(slave.Device);
            popup.PlacementTarget = owner;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Pairs a menu label with the action that receives the node's slave and the owning
        /// control.
        /// </summary>
        public class NodeConfigEntry
        {
            public string DisplayName { get; }
            public Action<Slave, Topology> Configuration {  get; }
            public NodeConfigEntry(string displayName, Action<Slave, Topology> configuration)
            {
                DisplayName = displayName;
                Configuration = configuration;
            }
        }

        /// <summary>
        /// Builds a node's configuration menu in the fixed order Modules, Axes, Outputs, Inputs,
        /// DC. Binding.DoNothing leaves the target unchanged for non-nodes, placeholders (no slave)
        /// and slaves without a device description. A device with none of these features gives an
        /// empty list.
        /// </summary>
        class NodeConfigConverterImpl : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                TopologyNodeViewModel nodeVM = value as TopologyNodeViewModel;
                if (nodeVM == null)
                {
                    return Binding.DoNothing;
                }

                Slave s = nodeVM.device;
                if (s == null)
                {
                    return Binding.DoNothing;
                }

                if (s.Device == null)
                {
                    return Binding.DoNothing;
                }

                List<NodeConfigEntry> entries = new List<NodeConfigEntry>();

                if (s.Device.IsModular)
                {
                    entries.Add(new NodeConfigEntry(Localizable.StrModules, Topology.ConfigureModules));
                }

                int cAxesPerDrive = 0;
                // AxesCount is text: "2" adds the Axes entry, while "0", an empty string or
                // non-numeric text add nothing.
                if (!String.IsNullOrEmpty(s.Device.AxesCount) && int.TryParse(s.Device.AxesCount, out cAxesPerDrive) && cAxesPerDrive > 0)
                {
                    entries.Add(new NodeConfigEntry(Localizable.StrAxes, Topology.ConfigureAxes));
                }

                // Requires an RxPDO whose channel sequence has a non-null first element.
                if (s.Device.RxPDO != null && s.Device.RxPDO.Channels.FirstOrDefault() != null)
                {
                    entries.Add(new NodeConfigEntry(Localizable.StrOutputs, Topology.ConfigureOutputs));
                }

                if (s.Device.TxPDO != null && s.Device.TxPDO.Channels.FirstOrDefault() != null)
                {                     
                    entries.Add(new NodeConfigEntry(Localizable.StrInputs, Topology.ConfigureInputs));
                }

                if (s.Device.DCSettings != null)
                {
                    // DC settings count only when at least one mode is listed.
                    if (s.Device.DCSettings.Modes != null && s.Device.DCSettings.Modes.Any())
                    {
                        entries.Add(new NodeConfigEntry(Localizable.StrDC, Topology.ConfigureDC));
                    }
                }

                return entries;
            }

            /// <summary>
            /// The converter is one-way; nothing is written back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
        /// <summary>
        /// Created on first access and then shared by every control, because the converter keeps no
        /// state.
        /// </summary>
        private static IValueConverter _nodeConfigConverter = null;
        public static IValueConverter NodeConfigConverter
        {
            get
            {
                if (_nodeConfigConverter == null)
                {
                    _nodeConfigConverter = new NodeConfigConverterImpl();
                }
                return _nodeConfigConverter;
            }
        }

        private void OnSlaveTypeClick(object sender, RoutedEventArgs e)
        {
            FrameworkContentElement el = sender as FrameworkContentElement;
            if (el == null) return;
            var vm = el.DataContext as TopologyNodeViewModel;
            if (vm == null) return;
            // Offers the names of the known slave types as choices.
            var popup = new ValueEditorPopup(Localizable.StrDeviceType, new SlaveTypeValueModel(vm), ApplySlaveType,
                ValuePresenterMask.All, ValuePresenterMask.Button, null, null, 
                EC_EXTENDContentModel.KnownSlaveTypes.Select(st => st.Name).ToList());
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            popup.PlacementTarget = el.Parent as FrameworkElement;
            popup.IsOpen = true;
        }

        private class SerialNoValueModel : ValueModel
        {
            TopologyNodeViewModel _node = null;
            /// <summary>
            /// The base value comes from node.device, so the node must have a device; placeholder
            /// nodes would throw here.
            /// </summary>
            public SerialNoValueModel(TopologyNodeViewModel node) : base(node.device.SerialNo)
            {
                _node = node;
                // Validated right away, so an invalid stored value is flagged as soon as the popup
                // opens.
                ValidateValue(this);
            }

            public void ApplyValue()
            {
                // Parses RawValue again; ValidateValue is what flags text that is not an integer.
                _node.device.SerialNo = int.Parse(RawValue);
            }

            public override void ValidateValue(IRawValueModel value)
            {
                base.ValidateValue(value);
                int serialNo = 0;
                if (!int.TryParse(value.RawValue, out serialNo))
                {
                    value.SetValueError(Localizable.StrInvalidSerialNumberSpecified_, 0);
                }
            }
        }

        /// <summary>
        /// Edits a slave's physical address, rejecting negatives, non-integers and addresses
        /// already used by another slave of the same master.
        /// </summary>
        private class PhysAddressValueModel : ValueModel
        {
            TopologyNodeViewModel _node = null;
            public PhysAddressValueModel(TopologyNodeViewModel node) : base(node.device.PhysAddr)
            {
                _node = node;
                ValidateValue(this);
            }

            public void ApplyValue()
            {
                _node.device.PhysAddr = int.Parse(RawValue);
            }

            public override void ValidateValue(IRawValueModel value)
            {
                base.ValidateValue(value);
                int physAddr = 0;
                if (int.TryParse(value.RawValue, out physAddr))
                {
                    if (physAddr < 0)
                    {
                        value.SetValueError(Localizable.StrValueCanNotBeNegative_, 0);
                        return;
                    }
                    // Until the constructor body assigns _node, only format and sign are checked;
                    // the explicit call after assignment also runs the duplicate check.
                    if (_node != null)
                    {
                        foreach (Slave slave in _node.device.Master.Slaves)
                        {
                            // The slave being edited is skipped, so keeping its current address is
                            // accepted. Example: if another slave already has 1001, entering 1001
                            // sets the in-use error.
                            if (slave != _node.device && slave.PhysAddr == physAddr)
                            {
                                value.SetValueError(String.Format(Localizable.StrAddress_0_IsAlreadyInUse_, physAddr), 0);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    value.SetValueError(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidFormat, 0);
                }
            }
        }

        /// <summary>
        /// Adds no validation of its own, so only the base rules apply; the raw text is stored as
        /// the slave type.
        /// </summary>
        private class SlaveTypeValueModel : ValueModel
        {
            TopologyNodeViewModel _node = null;
            public SlaveTypeValueModel(TopologyNodeViewModel node) : base(node.device.Device.SlaveType)
            {
                _node = node;
                ValidateValue(this);
            }

            public void ApplyValue()
            {
                _node.device.Device.SlaveType = RawValue;
            }
        }

        /// <summary>
        /// Applies only slave-type models, matching the popup created in OnSlaveTypeClick.
        /// </summary>
        private void ApplySlaveType(IRawValueModel model)
        {
            if (model is SlaveTypeValueModel val)
                val.ApplyValue();
        }
    }
}
