/*
 * Shows an EtherCAT slave topology as a tree of view-model nodes and keeps that tree in step with
 * the configuration. TopologyTreeViewModel walks the configured topology in order and turns each
 * device into a TreeNodeViewModel. Each used port becomes a nested branch, a labelled port node or
 * an add-device placeholder. The whole tree is rebuilt when the slave list changes or a shown
 * device reports an attach, and expanded states are saved per Slave beforehand and restored onto
 * the new nodes. Each device node lazily offers TreeNodeComponentViewModel tabs whose views are
 * built on first use, and ENIItemFactory registers the ENI file editing components with the host
 * application.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.PlugIns.ModuleEtherCAT.NewStack.Editor.Pages;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    // ViewModel for the device tree/topology.
    public class TopologyTreeViewModel : NotifyPropertyChangedBase, IDisposable
    {
        // Configuration used to build the topology.
        private Config _config;

        // Reference to the parent project.
        private IProject _project;

        // Event raised when the tree topology is rebuilt.
        public event EventHandler TreeRebuilt;

        /// <summary>
        /// Raised through RequestAddDevice with the Slave as the sender, not this view model, and
        /// the port name as the argument. For a placeholder, that Slave is the device that owns the
        /// free port.
        /// </summary>
        public event EventHandler<string> DeviceAddRequested;

        // Gets the associated project.
        public IProject Project { get { return _project; } }

        // Gets the configuration.
        public Config Config { get { return _config; } }

        /// <summary>
        /// Nodes call this when the user asks to add a device on a port. The device may be null,
        /// and when there are no subscribers nothing happens.
        /// </summary>
        public void RequestAddDevice(Slave device, string portName)
        {
            if (DeviceAddRequested != null)
                DeviceAddRequested.Invoke(device, portName);
        }

        // Invokes the TreeRebuilt event.
        private void OnTreeRebuilt()
        {
            // Fired at the end of every BuildTree, after _rootNodes holds the new nodes, including
            // the first build in the constructor.
            if (TreeRebuilt != null) TreeRebuilt(this, EventArgs.Empty);
        }

        // Constructor: builds the tree and subscribes to device changes.
        public TopologyTreeViewModel(Config config, IProject project)
        {
            // config must not be null, because BuildTree below reads its SlaveConfigs and
            // Topology.
            this._config = config;
            this._project = project;

            // Automatic rebuilds on adds and removals happen only when SlaveConfigs raises
            // collection notifications. Otherwise the tree is rebuilt only through DeviceAttached.
            if (_config.SlaveConfigs is System.Collections.Specialized.INotifyCollectionChanged col)
            {
                col.CollectionChanged += OnDevicesChanged;
            }
            
            // _rootNodes and _slaveExpandedStates are field initializers, so they already exist
            // when this first build runs.
            BuildTree();
        }

        /// <summary>
        /// The root list is cleared before disposal so bound views drop the nodes first. Each root
        /// then disposes its subtree, which also detaches every node's Device handlers, including
        /// DeviceAttached back to this object.
        /// </summary>
        public void Dispose()
        {
            var roots = _rootNodes.ToList();
            _rootNodes.Clear();

            foreach (var root in roots)
            {
                root.Dispose(); 
            }

            // The null check lets Dispose run a second time. After Dispose, _config is null, so
            // BuildTree must not be reached again.
            if (_config != null && _config.SlaveConfigs is System.Collections.Specialized.INotifyCollectionChanged col)
            {
                col.CollectionChanged -= OnDevicesChanged;
            }

            _config = null;
            _project = null;
        }

        // Handles collection changed events of devices.
        private void OnDevicesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change kind, even a single add, rebuilds the whole tree rather than patching it.
            BuildTree();
        }

        // Stores the expanded state of the slave nodes recursively
        private void PushExpandedState(TreeNodeViewModel node)
        {
            if (node == null) return;
        
            // Port and placeholder nodes share a Slave with a real node: port nodes carry the
            // child device and placeholders carry the parent. Only real device nodes are recorded,
            // so a collapsed wrapper cannot overwrite the device's own state. The root "network"
            // placeholder, whose Device is null, is also skipped here.
            if (!node.IsPort && !node.IsConnectionPlaceholder)
            {
                _slaveExpandedStates[node.Device] = node.IsExpanded;
            }
        
            // Descends through every child, port wrappers included, so devices nested below port
            // nodes keep their state.
            if (node.Children != null)
            {
                foreach (var child in node.Children)
                    PushExpandedState(child);
            }
        }
        
        // Re-applyies the old IsExpanded
        private void PopExpandedState(TreeNodeViewModel node)
        {
            // A device with no saved entry, such as one just added, keeps the default IsExpanded
            // of false.
            if (node == null || node.Device == null) return;
        
            if (_slaveExpandedStates.TryGetValue(node.Device, out bool isExpanded))
            {
                node.IsExpanded = isExpanded;
            }
        }

        // Readjust the topology
        private void OnDeviceAttached(object sender, EventArgs e)
        {
            // Only real device nodes subscribe to this handler, and it rebuilds the tree from
            // scratch.
            BuildTree();
        }

        // Search the TreeNode belonging to a Slave recursively
        private TreeNodeViewModel FindNode(Slave slave, Collection<TreeNodeViewModel> nodes, out Collection<TreeNodeViewModel> container)
        {
            // Depth-first search over nodes and their children. Returns the first non-placeholder
            // node whose Device is slave, with container set to the collection that holds it. When
            // nothing matches, it returns null with a null container. Port nodes are never
            // matches, but the search still goes below them.
            container = null;
            if (nodes == null) return null;

            foreach (var node in nodes)
            {
                if (node == null) continue;

                if (!node.IsConnectionPlaceholder && node.Device == slave)
                {
                    container = nodes;
                    return node; // Trovato!
                }
                else
                {
                    // The recursive call resets container to null on entry, so a miss in a subtree
                    // leaves container null while the loop goes on.
                    TreeNodeViewModel found = FindNode(slave, node.Children, out container);
                    if (found != null) return found;
                }
            }
            return null;
        }

        // Rebuilds the tree for all devices in configuration.
        private void BuildTree()
        {
            // States must be read before disposal, because TreeNodeViewModel.Dispose sets Device
            // to null and PushExpandedState keys on Device.
            var oldRootNodes = _rootNodes.ToList();
            _slaveExpandedStates.Clear();
            foreach (var root in oldRootNodes)
            {
                PushExpandedState(root);
            }
        
            // Cleared before the old nodes are disposed, so no bound view still shows a node whose
            // Device and children have been torn down.
            _rootNodes.Clear();
        
            foreach (var root in oldRootNodes)
            {
                root.Dispose();
            }

            // The same enumerator is passed into TraversePorts, which advances it while consuming
            // a subtree's devices. The outer loop resumes after the last device that subtree
            // consumed.
            using (var deviceEnumerator = _config.Topology.GetEnumerator())
            {
                while (deviceEnumerator.MoveNext())
                {
                    Slave device = deviceEnumerator.Current;
                    // Only a device with no previous device starts a root. Any other device the
                    // traversal did not consume is passed over here and gets no node.
                    if (device.PreviousDevice == null)
                    {
                        TreeNodeViewModel root = new TreeNodeViewModel(this) { Device = device };
                        PopExpandedState(root);
                        _rootNodes.Add(root);
                        // _rootNodes is passed as the sibling list, so devices linked on port B of
                        // a root appear as further roots beside it.
                        TraversePorts(deviceEnumerator, root, _rootNodes);
                    }
                }
            }

            // If there are no devices, insert a placeholder
            if (_rootNodes.Count == 0)
            {
                // This node has no Device, so it gets no tabs and no device subscriptions. Its
                // DisplayName formats the add-device text with "network".
                TreeNodeViewModel placeholder = new TreeNodeViewModel(this)
                {
                    IsConnectionPlaceholder = true,
                    ConnectionPortName = "network",
                };
                _rootNodes.Add(placeholder);
            }

            // Notify the rebuild
            OnTreeRebuilt();
        }

        // Recursively traverses the ports assigned to the bus
        private void TraversePorts(IEnumerator<Slave> deviceEnumerator, TreeNodeViewModel currentBranch, System.Collections.Generic.IList<TreeNodeViewModel> siblings)
        {
            // Precondition: the enumerator's Current is the device shown by currentBranch. Ports
            // are handled in the order C, B, D, and each MoveNext is taken as the device linked on
            // the port being handled, so the topology must enumerate in that depth-first order.
            // Example: A links X on C and Y on D, enumerated as A, X, Y. Port C takes X and X's
            // own subtree, B adds nothing, and D takes Y. Since both C and D are in use, X and Y
            // each sit under a port node named after their port.
            Slave parent = deviceEnumerator.Current;

            // Port C in use
            if (parent.PortCLink != null)
            {
                // If the enumeration has ended, port C gets no node at all.
                if (deviceEnumerator.MoveNext())
                {
                    // A port node labelled with C's name is inserted only when port D is also
                    // linked or used, so the two branches can be told apart. It carries the child
                    // device, not the parent.
                    if (parent.PortDLink != null || parent.Device.Ports.D.IsUsed)
                    {
                        // Port Node
                        var portNode = new TreeNodeViewModel(this)
                        {
                            Device = deviceEnumerator.Current,
                            ConnectionPortName = parent.Device.Ports.C.DisplayName,
                            IsConnectionPlaceholder = true,
                            IsPort = true,
                        };
                        currentBranch.Children.Add(portNode);

                        // PortCLink Node
                        TreeNodeViewModel node = new TreeNodeViewModel(this) { Device = deviceEnumerator.Current };
                        PopExpandedState(node);
                        portNode.Children.Add(node);

                        // Continue traversing
                        TraversePorts(deviceEnumerator, node, portNode.Children);
                    }
                    else
                    {
                        // With port D free, the C device hangs straight under currentBranch with
                        // no port wrapper.
                        TreeNodeViewModel node = new TreeNodeViewModel(this) { Device = deviceEnumerator.Current };
                        PopExpandedState(node);
                        currentBranch.Children.Add(node);
                        TraversePorts(deviceEnumerator, node, currentBranch.Children);
                    }
                }
            }
            // Port C unused but has a usage
            else if (parent.Device.Ports.C.IsUsed)
            {
                // Port C is flagged as used but has no link, so an add-device placeholder is
                // shown, wrapped in a port node when D is also used. Placeholders carry the
                // parent, so RequestAddDevice reports the device that owns the free port.
                if (parent.Device.Ports.D.IsUsed)
                {
                    // Port Node
                    var portNode = new TreeNodeViewModel(this)
                    {
                        Device = parent,
                        ConnectionPortName = parent.Device.Ports.C.DisplayName,
                        IsConnectionPlaceholder = true,
                        IsPort = true,
                    };
                    currentBranch.Children.Add(portNode);

                    // Placeholder Node
                    TreeNodeViewModel node = new TreeNodeViewModel(this)
                    {
                        Device = parent,
                        IsConnectionPlaceholder = true,
                        ConnectionPortName = parent.Device.Ports.C.DisplayName,
                    };
                    portNode.Children.Add(node);
                }
                else
                {
                    // Placeholder node
                    TreeNodeViewModel node = new TreeNodeViewModel(this)
                    {
                        Device = parent,
                        IsConnectionPlaceholder = true,
                        ConnectionPortName = parent.Device.Ports.C.DisplayName,
                    };
                    currentBranch.Children.Add(node);
                }
            }

            // Port B in use
            if (parent.PortBLink != null)
            {
                // A port B link continues the chain on the same level. The next device joins
                // siblings, and its own port B continuation goes to the same list, so a chain
                // linked over port B shows flat.
                if (deviceEnumerator.MoveNext())
                {
                    TreeNodeViewModel node = new TreeNodeViewModel(this) { Device = deviceEnumerator.Current };
                    PopExpandedState(node);
                    siblings.Add(node);
                    TraversePorts(deviceEnumerator, node, siblings);
                }
            }
            // Port B unused but has a usage
            else if (parent.Device.Ports.B.IsUsed)
            {
                // Placeholder Node
                TreeNodeViewModel node = new TreeNodeViewModel(this)
                {
                    Device = parent,
                    IsConnectionPlaceholder = true,
                    ConnectionPortName = parent.Device.Ports.B.DisplayName,
                };
                // An unlinked but used port B gets its placeholder beside currentBranch, not below
                // it.
                siblings.Add(node);
            }

            // Port D in use
            if (parent.PortDLink != null)
            {
                // After the C and B subtrees are traversed, the next device is the one on port D.
                if (!deviceEnumerator.MoveNext())
                    return;

                // The port D wrapper is used when port C is linked or used, mirroring the check
                // made for port C.
                if (parent.PortCLink != null || parent.Device.Ports.C.IsUsed)
                {
                    // Port Node
                    var portNode = new TreeNodeViewModel(this)
                    {
                        Device = deviceEnumerator.Current,
                        ConnectionPortName = parent.Device.Ports.D.DisplayName,
                        IsConnectionPlaceholder = true,
                        IsPort = true,
                    };
                    currentBranch.Children.Add(portNode);

                    // PortDLink Node
                    TreeNodeViewModel node = new TreeNodeViewModel(this) { Device = deviceEnumerator.Current };
                    PopExpandedState(node);
                    portNode.Children.Add(node);

                    // Continue traversing
                    TraversePorts(deviceEnumerator, node, portNode.Children);

                    // The port D branch is the last step of this call, so returning here ends the
                    // traversal of parent.
                    return;
                }

                // With port C free, the D device is placed straight under currentBranch.
                TreeNodeViewModel node2 = new TreeNodeViewModel(this) { Device = deviceEnumerator.Current };
                PopExpandedState(node2);
                currentBranch.Children.Add(node2);
                TraversePorts(deviceEnumerator, node2, currentBranch.Children);
            }
            // Port D unused but has a usage
            else if (parent.Device.Ports.D.IsUsed)
            {
                // Port D flagged as used with no link gets a placeholder, wrapped in a port node
                // when C is flagged as used. This check reads only C's IsUsed flag, while the
                // linked-D branch above also accepts a C link.
                if (parent.Device.Ports.C.IsUsed)
                {
                    // Port Node
                    var portNode = new TreeNodeViewModel(this)
                    {
                        Device = parent,
                        ConnectionPortName = parent.Device.Ports.D.DisplayName,
                        IsConnectionPlaceholder = true,
                        IsPort = true,
                    };
                    currentBranch.Children.Add(portNode);

                    // Placeholder node
                    TreeNodeViewModel node = new TreeNodeViewModel(this)
                    {
                        Device = parent,
                        IsConnectionPlaceholder = true,
                        ConnectionPortName = parent.Device.Ports.D.DisplayName,
                    };
                    portNode.Children.Add(node);
                }
                else
                {
                    // Placeholder node
                    TreeNodeViewModel node = new TreeNodeViewModel(this)
                    {
                        Device = parent,
                        IsConnectionPlaceholder = true,
                        ConnectionPortName = parent.Device.Ports.D.DisplayName,
                    };
                    currentBranch.Children.Add(node);
                }
            }
        }

        // Collection of root nodes.
        ObservableCollection<TreeNodeViewModel> _rootNodes = new ObservableCollection<TreeNodeViewModel>();

        // Gets the root nodes.
        public IEnumerable<TreeNodeViewModel> RootNodes
        {
            get
            {
                // The same ObservableCollection instance is kept across rebuilds and is cleared
                // and refilled, so a bound view follows each rebuild through its collection
                // notifications.
                return _rootNodes;
            }
        }

        /// <summary>
        /// Holds the expanded flag per Slave. PushExpandedState fills it at the start of BuildTree,
        /// and PopExpandedState reads it as new nodes are created. It is cleared at the start of
        /// each rebuild, so only the previous tree's states carry over.
        /// </summary>
        private Dictionary<Slave, bool> _slaveExpandedStates = new Dictionary<Slave, bool>();

        // Represents a node in the topology tree.
        public class TreeNodeViewModel : NotifyPropertyChangedBase, IDisposable
        {
            // Selected tab index.
            private int _selectedTab;

            // Root view model reference.
            TopologyTreeViewModel _root;

            // Associated device.
            Slave _device;

            /// <summary>
            /// Kept so the channel and slot handlers can toggle tab visibility. Each stays null
            /// until Components is first read and the matching tab is created.
            /// </summary>
            private TreeNodeComponentViewModel _componentGeneral;
            private TreeNodeComponentViewModel _componentSlots;
            private TreeNodeComponentViewModel _componentRxPdo;
            private TreeNodeComponentViewModel _componentTxPdo;
            private TreeNodeComponentViewModel _componentDc;
            private TreeNodeComponentViewModel _componentAxes;

            // Collection of associated components (tabs/views).
            private ObservableCollection<TreeNodeComponentViewModel> _components = new ObservableCollection<TreeNodeComponentViewModel>();

            // Gets the associated components.
            public ObservableCollection<TreeNodeComponentViewModel> Components
            {
                // Built once on first read; a non-empty list is returned as it is. Device pages go
                // only to real device nodes: General always, Slots for modular devices, RxPDO and
                // TxPDO, Distributed Clocks when the device lists at least one DC mode, and Axes
                // under the rule below. A node that gets no tabs, such as the root placeholder
                // with no Device, re-runs these checks on each read and still gets none.
                get
                {
                    // Add components only once.
                    if (this._components.Count > 0)
                        return this._components;

                    // Add page for device (only if there's a device).
                    if (Device != null && !IsPort && !IsConnectionPlaceholder)
                    {
                        // General page
                        _components.Add(_componentGeneral = new TreeNodeComponentViewModel(this, Localizable.StrGeneral, (TreeNodeViewModel d) =>
                        {
                            return new General();
                        }));

                        // Slot control if modular
                        if (Device.Device.IsModular)
                            _components.Add(_componentSlots = new TreeNodeComponentViewModel(this, ModuleEtherCAT.Properties.Localizable.StrSlots, d => new SlotView { DataContext = d.Device.Device }));

                        // RxPdo
                        this._components.Add(_componentRxPdo = new TreeNodeComponentViewModel(this, "RxPDO", (TreeNodeViewModel d) =>
                        {
                            // The PDO view is bound to the inner device's RxPDO object, while the
                            // General page is created without a DataContext.
                            return new PDOAssignmentView() { DataContext = d.Device.Device.RxPDO };
                        }));
                        // PDO tabs are always created but are hidden when there are no channels.
                        // The channel and slot handlers update IsVisible later, so a tab can
                        // appear once channels are added.
                        _componentRxPdo.IsVisible = Device.Device.RxPDO != null && Device.Device.RxPDO.Channels.Any();

                        // TxPdo
                        this._components.Add(_componentTxPdo = new TreeNodeComponentViewModel(this, "TxPDO", (TreeNodeViewModel d) =>
                        {
                            return new PDOAssignmentView() { DataContext = d.Device.Device.TxPDO };
                        }));
                        _componentTxPdo.IsVisible = Device.Device.TxPDO != null && Device.Device.TxPDO.Channels.Any();

                        // Distributed Clock pages
                        if (this.Device.Device.DCSettings != null && this.Device.Device.DCSettings.Modes != null && Device.Device.DCSettings.Modes.Any())
                            this._components.Add(_componentDc = new TreeNodeComponentViewModel(this, ModuleEtherCAT.Properties.Localizable.StrDistributedClocks, (TreeNodeViewModel d) => { return new Editor.Pages.DCSettings(); }));

                        // CoE Axes page
                        int nAxes = 0;
                        // The Axes tab is added only when AxesCount parses to a positive integer.
                        // "2" adds it, while "0", an empty string or non-numeric text does not.
                        if (!string.IsNullOrEmpty(this.Device.Device.AxesCount) && Int32.TryParse(Device.Device.AxesCount, out nAxes) && nAxes > 0)
                        {
                            this._components.Add(_componentAxes = new TreeNodeComponentViewModel(this, Localizable.StrAxes, (TreeNodeViewModel d) => { return new Editor.Pages.Axes(); }));
                        }
                    }

                    // A placeholder for an unlinked port carries its parent device and gets one
                    // tab, titled with the port name, that shows the PortPlaceholder view. Port
                    // nodes get no tabs.
                    if (Device != null && !IsPort && IsConnectionPlaceholder)
                        _components.Add(new TreeNodeComponentViewModel(this, ConnectionPortName, (TreeNodeViewModel d) =>
                        {
                            return new PortPlaceholder();
                        }));

                    return this._components;
                }
            }

            // Child nodes.
            private ObservableCollection<TreeNodeViewModel> _children = new ObservableCollection<TreeNodeViewModel>();

            // Gets the children nodes.
            public ObservableCollection<TreeNodeViewModel> Children
            {
                get { return this._children; }
            }

            // Constructor, sets the root reference.
            public TreeNodeViewModel(TopologyTreeViewModel root)
            {
                // IsPort, IsConnectionPlaceholder and ConnectionPortName are set afterwards
                // through object initializers.
                this._root = root;
            }

            /// <summary>
            /// Disposes the node's tabs and, recursively, its whole subtree, then clears Device
            /// through its setter so the device event handlers are removed. Device must be cleared
            /// before _root, because the setter detaches DeviceAttached through
            /// _root.OnDeviceAttached.
            /// </summary>
            public void Dispose()
            {
                // Disconnetti e chiama Dispose sui componenti (ad es. TreeNodeComponentViewModel)
                if (_components != null)
                {
                    foreach (var comp in _components) comp.Dispose();
                    _components.Clear();
                    _components = null;
                }

                // Chiama Dispose su tutti i nodi figli (per disconnetterli a loro volta)
                if (_children != null)
                {
                    foreach (var child in _children) child.Dispose();
                    _children.Clear();
                    _children = null;
                }

                // Imposta Device a null: il setter sgancia i vecchi eventi
                Device = null;

                // Sgancia il riferimento al root
                _root = null;
            }

            public void RequestAddDevice(string portName)
            {
                // The null-conditional makes this do nothing once the node is disposed and _root
                // is null.
                _root?.RequestAddDevice(this.Device, portName);
            }

            // The selected tab index for view persistency.
            public int SelectedTab
            {
                get
                {
                    return _selectedTab;
                }
                set
                {
                    // Notifies only on a real change, so setting the same index again raises
                    // nothing.
                    if (_selectedTab != value)
                    {
                        _selectedTab = value;

                        NotifyPropertyChanged(nameof(SelectedTab));
                    }
                }
            }

            // Indicates whether this node is a connection placeholder
            public bool IsConnectionPlaceholder { get; set; }

            /// <summary>
            /// Port nodes also have IsConnectionPlaceholder set; IsPort marks the wrapper that
            /// names a branch, as opposed to an add-device placeholder. These flags raise no change
            /// notification, so they are set when the node is created.
            /// </summary>
            public bool IsPort { get; set; }

            /// <summary>
            /// Label for port and placeholder nodes; DisplayName and the placeholder tab title are
            /// built from it.
            /// </summary>
            public string ConnectionPortName { get; set; }

            bool _isSelected;

            // Indicates whether this node is selected.
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;

                        NotifyPropertyChanged(nameof(IsSelected));
                    }
                }
            }

            bool _isExpanded;

            // Indicates whether this node is expanded.
            public bool IsExpanded
            {
                get
                {
                    return _isExpanded;
                }
                set
                {
                    if (_isExpanded != value)
                    {
                        _isExpanded = value;

                        NotifyPropertyChanged(nameof(IsExpanded));
                    }
                }
            }

            void OnChannelsTxPdoChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Re-evaluated on every change to the TxPDO channels, so the tab hides once the
                // last channel is removed and shows again when one is added.
                bool hasChannels = _device.Device.TxPDO.Channels.Any();

                if (_componentTxPdo != null)
                    _componentTxPdo.IsVisible = hasChannels;
            }

            void OnChannelsRxPdoChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                bool hasChannels = _device.Device.RxPDO.Channels.Any();

                if (_componentRxPdo != null)
                    _componentRxPdo.IsVisible = hasChannels;
            }

            void OnDeviceSlotsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // A slot change can alter both PDO sets, so both tabs are re-evaluated.
                bool hasChannelsRx = _device.Device.RxPDO.Channels.Any();
                bool hasChannelsTx = _device.Device.TxPDO.Channels.Any();

                if (_componentRxPdo != null)
                    _componentRxPdo.IsVisible = hasChannelsRx;

                if (_componentTxPdo != null)
                    _componentTxPdo.IsVisible = hasChannelsTx;
            }

            // Gets or sets the associated device.
            public Slave Device
            {
                get
                {
                    return _device;
                }
                set
                {
                    // Only a different reference triggers re-subscription; assigning the same
                    // Slave again does nothing.
                    if (_device != value)
                    {
                        // Detaching from the old device before the swap stops its events from
                        // updating this node after the node shows another device.
                        if (this._device != null)
                        {
                            // Unsubscribe device-changed events.
                            if (this._device.Device.RxPDO.Channels is System.Collections.Specialized.INotifyCollectionChanged colRx)
                                colRx.CollectionChanged -= OnChannelsRxPdoChanged;

                            if (this._device.Device.TxPDO.Channels is System.Collections.Specialized.INotifyCollectionChanged colTx)
                                colTx.CollectionChanged -= OnChannelsTxPdoChanged;

                            this._device.Device.Slots.CollectionChanged -= OnDeviceSlotsChanged;
                            // Unsubscribe property-changed events.
                            this._device.Device.PropertyChanged -= OnDevicePropertyChanged;
                            this._device.PropertyChanged -= OnDevicePropertyChanged;

                            this._device.DeviceAttached -= _root.OnDeviceAttached;
                        }

                        this._device = value;

                        if (this._device != null)
                        {
                            // Subscribe device-changed events.
                            if (this._device.Device.RxPDO.Channels is System.Collections.Specialized.INotifyCollectionChanged colRx2)
                                colRx2.CollectionChanged += OnChannelsRxPdoChanged;

                            if (this._device.Device.TxPDO.Channels is System.Collections.Specialized.INotifyCollectionChanged colTx2)
                                colTx2.CollectionChanged += OnChannelsTxPdoChanged;

                            _device.Device.Slots.CollectionChanged += OnDeviceSlotsChanged;
                            // Subscribe property-changed events.
                            this._device.Device.PropertyChanged += OnDevicePropertyChanged;
                            this._device.PropertyChanged += OnDevicePropertyChanged;

                            // The flags are read as they stand at assignment time. In an object
                            // initializer, the order of Device and the flags therefore decides
                            // whether DeviceAttached is subscribed.
                            if (!IsConnectionPlaceholder && !IsPort)
                                this._device.DeviceAttached += _root.OnDeviceAttached;
                        }

                        // Notify that the device has changed.
                        NotifyPropertyChanged(nameof(Device));
                        // DisplayName, DeviceIcon and ErrorDescription are computed from Device,
                        // so all three are announced again on every device swap.
                        NotifyPropertyChanged(nameof(DisplayName));
                        NotifyPropertyChanged(nameof(DeviceIcon));
                        NotifyPropertyChanged(nameof(ErrorDescription));
                    }
                }
            }

            /// <summary>
            /// The same handler is attached to both the Slave and its inner device, but it acts
            /// only on events whose sender is the Slave itself.
            /// </summary>
            private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (sender == this._device)
                {
                    // A changed PhysAddr alters the bracketed prefix of DisplayName, while error
                    // and warning changes alter the icon and the error text.
                    if (e.PropertyName == nameof(Device.PhysAddr))
                    {
                        NotifyPropertyChanged(nameof(DisplayName));
                    }
                    else if (e.PropertyName == nameof(Device.IsInError) || e.PropertyName == nameof(Device.HasWarning))
                    {
                        NotifyPropertyChanged(nameof(DeviceIcon));
                        NotifyPropertyChanged(nameof(ErrorDescription));
                    }
                }
            }

            // Gets the node display name.
            public string DisplayName
            {
                get
                {
                    // Port nodes show the bare port name, and other placeholders show the
                    // localized add-device text with the port name filled in.
                    if (this.IsConnectionPlaceholder)
                    {
                        if (IsPort)
                        {
                            return this.ConnectionPortName;
                        }
                        return string.Format(ModuleEtherCAT.Properties.Localizable.StrDouble_clickToAddDeviceTo_0_, this.ConnectionPortName);
                    }
                    if (this.Device == null)
                        return Localizable.StrUnknown;

                    // Example: a PhysAddr of 1001 and a device name of "Drive" give "[1001]
                    // Drive".
                    return string.Format("[{0}] {1}", Device.PhysAddr, this.Device.DisplayName);
                }
            }

            // Gets the error description, if any.
            public string ErrorDescription
            {
                get
                {
                    // Returns ErrorString only while the device is in error or has a warning;
                    // otherwise the text is null.
                    if (this.Device != null && (this.Device.IsInError || this.Device.HasWarning))
                        return this.Device.ErrorString;
                    else
                        return null;
                }
            }

            // Gets the device icon source.
            public ImageSource DeviceIcon
            {
                get
                {
                    // A port node with a device shows the port icon, and every other placeholder,
                    // including the root "network" one, shows the add icon.
                    if (this.IsConnectionPlaceholder)
                    {
                        if (this.Device != null && this.IsPort)
                            return ImageHelper.LoadCurrentImageFromResources(SharedLibrary.Themes.IconSet.Port_16);
                        else
                            return ImageHelper.LoadCurrentImageFromResources(SharedLibrary.Themes.IconSet.Add16);
                    }
                    // A healthy device shows its own icon. A device in error or with a warning, or
                    // a node with no device, shows the warning icon.
                    if (this.Device != null && !this.Device.IsInError && !this.Device.HasWarning)
                        return this.Device.DeviceIcon;
                    else
                        return ImageHelper.LoadCurrentImageFromResources(SharedLibrary.Themes.IconSet.Warning_16);
                }
            }
        }

        /// <summary>
        /// One tab of a tree node, made of a title, a visibility flag and a factory that builds the
        /// tab's view from the node the first time View is read.
        /// </summary>
        public class TreeNodeComponentViewModel : NotifyPropertyChangedBase, IDisposable
        {
            // Factory to create the component view.
            private Func<TreeNodeViewModel, FrameworkElement> _viewFactory;

            // Context (parent node).
            private TreeNodeViewModel _context;

            // Cached view instance.
            private FrameworkElement _view;

            /// <summary>
            /// Tabs start visible; only the PDO tabs are turned off and on by their node.
            /// </summary>
            bool _isVisible = true;

            // Constructor sets context, title, and factory.
            public TreeNodeComponentViewModel(TreeNodeViewModel context, string title, Func<TreeNodeViewModel, FrameworkElement> viewFactory)
            {
                _context = context;
                this.Title = title;
                this._viewFactory = viewFactory;
            }

            /// <summary>
            /// Drops the factory and the cached view so they are no longer held by this tab.
            /// </summary>
            public void Dispose()
            {
                _viewFactory = null;
                _view = null;
            }

            // Gets or sets the title.
            public string Title { get; set; }

            // Gets or sets visibility state.
            public bool IsVisible
            {
                get
                {
                    return _isVisible;
                }
                set
                {
                    if (_isVisible != value)
                    {
                        _isVisible = value;
                        NotifyPropertyChanged(nameof(IsVisible));
                    }
                }
            }

            // Gets the parent node.
            public TreeNodeViewModel Parent
            {
                get { return this._context; }
            }

            // Gets the component view (created lazily).
            public FrameworkElement View
            {
                get
                {
                    if (this._view != null)
                        return this._view;

                    // The assignment caches the created view, so while it is non-null, later reads
                    // return the same instance without calling the factory again.
                    return this._view = this._viewFactory(this._context);
                }
            }
        }
    }

    /// <summary>
    /// Singleton item factory for ENI files. It is built once through the private constructor with
    /// the ENI file descriptor, and its register and unregister hooks add and remove the ENI
    /// components in the host application.
    /// </summary>
    internal class ENIItemFactory : ItemFactoryBase
    {
        public static IFactoryBase Instance
        {
            get
            {
                return _instance;
            }
        }

        private ENIItemFactory() : base(new ItemDescriptor[] { ENIFileItemDescriptor.Instance })
        {
        }

        protected override void OnRegister()
        {
            // The base registration runs first, and the ENI components are installed after it,
            // starting with the text-descriptor pairing for "Copy to".
            base.OnRegister();

            IApplication app = SharedLibrary.MPSingletons.App;

            // Ensure "Copy to" includes Text and XML files.
            RegistryProjectItemDescriptors.AddCopyToDescriptor(
                TextProjectItemBase.DefaultTextDescriptor, ENIFileItemDescriptor.Instance);

            // Install hibernation managers and the tree view item style.
            app.InstallComponent("App.ProjectItemHibernation", "ENI_Text", Singleton<ENIXmlTextEditorControl.HibernationManager>.Instance);
            // One hibernation manager is registered for each editor kind, under the keys
            // "ENI_Text" and "ENI_Guided". OnUnregister removes them using the same keys.
            app.InstallComponent("App.ProjectItemHibernation", "ENI_Guided", Singleton<ENIGuidedEditorControl.HibernationManager>.Instance);
            // The style factory gets two style providers, one for ENI items and one for ENI items
            // inside a package. Both are passed as delegates, so each style is fetched only when
            // needed.
            app.InstallComponent("App.TreeViewItemStyle", ENIFileItemDescriptor.Instance, new TreeViewItemStyleFactory(ENIFileItemDescriptor.Instance, () => EtherCATResourceDictionary.StyleENI, () => EtherCATResourceDictionary.StyleENI_InPackage));
        }

        protected override void OnUnregister()
        {
            // Removes what OnRegister installed, using the same keys, and calls the base
            // unregistration last, reversing the register order.
            IApplication app = SharedLibrary.MPSingletons.App;

            // Uninstall the hibernation managers and the tree view item style.
            app.UninstallComponent("App.ProjectItemHibernation", "ENI_Guided");
            app.UninstallComponent("App.ProjectItemHibernation", "ENI_Text");
            app.UninstallComponent("App.TreeViewItemStyle", ENIFileItemDescriptor.Instance);

            base.OnUnregister();
        }

        /// <summary>
        /// Created by the static field initializer when the class is first used; Instance returns
        /// this object.
        /// </summary>
        private static ENIItemFactory _instance = new ENIItemFactory();
    }
}
