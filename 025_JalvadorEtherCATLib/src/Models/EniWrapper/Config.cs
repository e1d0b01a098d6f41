using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib.ENI;
using Jalvador.SharedLibrary;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.EtherCATLib.Models;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    /// <summary>
    /// The Config class notifies its parents for managing the IsModified flag
    /// The Config class listens to SlaveConfig change events for managing its own IsModified flag
    /// The Config object is passed by reference to all elements making it accessible by all child object for checking and notifying IsModified change request.
    /// </summary>
    public class Config : NotifyPropertyChangedBase
    {
        #region Public Properties
        /// <summary>
        /// Master, Cyclic and ProcessImage are created once in the constructor and never replaced;
        /// Load and Reset only change their contents.
        /// </summary>
        public Master MasterConfig { get { return _masterConfig; } }

        public Cyclic CyclicConfig { get { return _cyclicConfig; } }

        public IEnumerable<Slave> SlaveConfigs { get { return _slaveConfig; } }

        public IEnumerable<Slave> Topology { get { return _topology; } }

        public ProcessImage ProcessImageConfig { get { return _processImageConfig; } }

        #endregion

        #region Private fields
        //------------------------------------------------------------------------
        // Configuration config fields
        //------------------------------------------------------------------------
        private Master _masterConfig;
        /// <summary>
        /// This collection instance is shared with Topology, so it is only ever changed in place
        /// (Clear, Add, Remove, Sort) and never reassigned.
        /// </summary>
        private ObservableCollection<Slave> _slaveConfig = new ObservableCollection<Slave>();
        private Cyclic _cyclicConfig;
        private Topology _topology;
        private ProcessImage _processImageConfig;

        //------------------------------------------------------------------------
        // Light weight "lock" management fields
        //------------------------------------------------------------------------
        private bool _isModified;
        /// <summary>
        /// Set while the IsModified setter pushes the flag down to the children, so their change
        /// notifications do not bounce back as a second IsModified event.
        /// </summary>
        private bool _disableModifiedEvent;
        /// <summary>
        /// Re-entrancy guard for UpdateAutoProperties. Slave updates can raise change events that
        /// lead back into it.
        /// </summary>
        private bool _isInModified;
        /// <summary>
        /// Re-entrancy guard for CheckForErrors. Error checks on children raise
        /// IsInError/HasWarning, which would otherwise call it again.
        /// </summary>
        private bool _checkingErrors;
        #endregion

        public Config()
        {
            // Construction order matters. Topology wraps the slave list, Master enumerates the
            // Topology, ProcessImage needs both, and Cyclic needs Master and ProcessImage.
            _topology = new Topology(_slaveConfig);
            _masterConfig = new Master(this, _topology);
            _processImageConfig = new ProcessImage(_masterConfig, _topology);
            _cyclicConfig = new Cyclic(_masterConfig, _processImageConfig);

            // Only the master is hooked here. Cyclic, the process image and the slaves are hooked
            // in Load and AddSlave.
            HookEvents(_masterConfig);
        }

        /// <summary>
        /// Registers the property changed handler on an object
        /// </summary>
        /// <param name="obj"></param>
        private void HookEvents(NotifyPropertyChangedBase obj)
        {
            if (obj != null)
            {
                // Removing before adding leaves exactly one subscription even if an object is
                // hooked twice. Removing a handler that is not registered does nothing.
                obj.PropertyChanged -= OnPropertyChanged;
                obj.PropertyChanged += OnPropertyChanged;
            }
        }

        /// <summary>
        /// Unhooks events from an object
        /// </summary>
        /// <param name="obj"></param>
        private void UnHookEvents(NotifyPropertyChangedBase obj)
        {
            if (obj != null)
            {
                obj.PropertyChanged -= OnPropertyChanged;
            }
        }

        /// <summary>
        /// Whenever an ETherCAT Configuration config registered with Config changes, Config will be notified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // handle Config modified property changes:
            if (e.PropertyName != "IsInError" && e.PropertyName != "HasWarning")
            {
                // I have to nicely handle the fact that an axis would notify Device that HasAxis was changed...
                // Which in turn would cause a propagate Modified event up here....
                if (!_disableModifiedEvent)
                {
                    // Error-state properties are filtered out above because CheckForErrors itself
                    // changes them; letting them through would mark the config dirty after every
                    // check.
                    NotifyPropertyChanged("IsModified");
                }
                // Any other child change triggers a full error check. The _checkingErrors guard
                // stops the recursive case.
                CheckForErrors();
            }
        }
        
        /// <summary>
        /// Determines whether the Config is modified from saved or loaded values. Cannot be set to false except by explicit call to IsModified = false
        /// </summary>
        public bool IsModified
        {
            get
            {
                // The config counts as modified if its own flag or any child's flag is set.
                if (_isModified)
                {
                    return true;
                }
                if (MasterConfig.IsModified)
                {
                    return true;
                }
                if (_cyclicConfig.IsModified)
                {
                    return true;
                }
                foreach (Slave sc in _slaveConfig)
                {
                    if (sc.IsModified)
                    {
                        return true;
                    }
                }

                if (_processImageConfig.IsModified)
                {
                    return true;
                }

                return false;
            }
            set
            {
                if (_isModified != value || IsModified != value)
                {
                    _isModified = value;

                    try
                    {
                        // Suppresses the IsModified re-notification that each child setter would
                        // cause; it is restored in finally even if a child throws.
                        _disableModifiedEvent = true;
                        MasterConfig.IsModified = value;
                        _cyclicConfig.IsModified = value;
                        foreach (Slave sc in _slaveConfig)
                        {
                            sc.IsModified = false;
                        }
                        _processImageConfig.IsModified = false;
                    }
                    finally
                    {
                        _disableModifiedEvent = false;
                    }

                    NotifyPropertyChanged("IsModified");

                    // Only a transition to modified recomputes derived addresses and init
                    // commands.
                    if (value)
                    {
                        UpdateAutoProperties();
                    }
                }
            }
        }


        /// <summary>
        /// Loads a configuration from XML
        /// </summary>
        /// <param name="config"></param>
        public void Load(EtherCATConfig config)
        {
            // Children are unhooked before they are reset and reloaded, so the bulk changes do not
            // fire IsModified or error checks while loading.
            UnHookEvents(_masterConfig);
            _masterConfig.Reset();

            UnHookEvents(_cyclicConfig);

            foreach (Slave sc in _slaveConfig)
            {
                UnHookEvents(sc);
            }
            _slaveConfig.Clear();

            UnHookEvents(_processImageConfig);
            _processImageConfig.Reset();

            // The master is loaded first because every Slave is constructed with a reference to
            // it. A missing master element resets it to defaults.
            _masterConfig.Load(config?.Config?.Master);
            HookEvents(_masterConfig);

            if (config?.Config?.Slave != null)
            {
                foreach (EtherCATConfigConfigSlave slave in config.Config.Slave)
                {
                    Slave sc = new Slave(_masterConfig, slave);
                    HookEvents(sc);
                    _slaveConfig.Add(sc);
                }
            }

            if (config?.Config?.Cyclic != null)
            {
                // Only the first cyclic element of the file is used. A missing one resets the
                // cyclic config to defaults.
                EtherCATConfigConfigCyclic cyclic = config.Config.Cyclic.FirstOrDefault();
                if (cyclic != null)
                {
                    _cyclicConfig.Load(cyclic);
                }
                else
                {
                    _cyclicConfig.Reset();
                }
            }
            else
            {
                _cyclicConfig.Reset();
            }
            HookEvents(_cyclicConfig);

            if (config?.Config?.ProcessImage != null)
            {
                _processImageConfig.Load(config.Config.ProcessImage);
            }
            HookEvents(_processImageConfig);
            
            // Loading raises many change flags; the loaded state becomes the new unmodified
            // baseline.
            IsModified = false;
            foreach (Slave slave in _slaveConfig)
            {
                slave.IsModified = false;
            }

            // Offsets and init commands are derived, so they are recomputed after every slave
            // exists and not taken as-is from the file.
            UpdateAutoProperties();

            CheckForErrors();
        }

        /// <summary>
        /// Updates Auto properties like address offsets in process data, FMMU settings, 
        /// sync manager addresses, etc after a required change on a slave has taken place.
        /// </summary>
        private void UpdateAutoProperties()
        {
            // A nested call while an update is already running returns without doing anything.
            if (!_isInModified)
            {
                _isInModified = true;
                try
                {
                    // This will invoke RegenerateInitCommands if needed (driven by changes on process data assignments)
                    foreach (Slave sc in _slaveConfig)
                    {
                        // All slaves must be updated first, because the master's init commands are
                        // built from their results.
                        sc.UpdateAutoProperties(false);
                    }
                    _masterConfig.RegenerateInitCommands();
                }
                finally
                {
                    _isInModified = false;
                }
            }
        }

        /// <summary>
        /// Starts error checking sequence on all child objects.
        /// </summary>
        private void CheckForErrors()
        {
            if (!_checkingErrors)
            {
                try
                {
                    _checkingErrors = true;
                    _masterConfig.CheckForErrors();
                    foreach (Slave sc in _slaveConfig)
                    {
                        sc.CheckForErrors();
                    }
                }
                finally
                {
                    _checkingErrors = false;
                }
            }
        }

        /// <summary>
        /// Write configuration to XML
        /// </summary>
        public EtherCATConfig Save()
        {
            EtherCATConfig c = new EtherCATConfig();

            // The file version written is fixed, regardless of the version that was loaded.
            c.Version = "1.3";
            c.Config = new EtherCATConfigConfig();
            c.Config.Master = _masterConfig.Save();      // configuration of explicit mappings to relevant topology members...

            // Explicitly save slaves as a sorted topology tree:
            if (_slaveConfig.Any())
            {
                // Output order: connected slaves in wiring order first, then unconnected ones in
                // list order. For example, with list [X, A, B] where A→B is wired and X is loose,
                // the file gets A, B, X.
                List<Slave> prioritySaveBuffer = new List<Slave>(_slaveConfig.Count);
                List<Slave> saveBuffer = _slaveConfig.ToList();
                //First run through saved slaves in Topology order (this puts all slaves attached to port A at the top of the list for the final save)
                foreach (Slave s in Topology)
                {
                    prioritySaveBuffer.Add(s);
                    // Remove takes out the first reference-equal entry, so each slave is written
                    // exactly once.
                    saveBuffer.Remove(s);
                }
                //Second, run through remaining slaves in order currently displayed
                foreach (Slave s in saveBuffer)
                {
                    prioritySaveBuffer.Add(s);
                }

                c.Config.Slave = prioritySaveBuffer.Select(s => s.Save()).ToArray();
            }
            else
            {
                // An empty array is written rather than null, so the file always has a Slave
                // collection.
                c.Config.Slave = new EtherCATConfigConfigSlave[0];
            }

            // Exactly one cyclic element is always written.
            c.Config.Cyclic = new EtherCATConfigConfigCyclic[] { _cyclicConfig.Save() };

            c.Config.ProcessImage = _processImageConfig.Save();

            // Saving defines the new unmodified baseline.
            IsModified = false;

            return c;
        }

        #region topology management functionality

        /// <summary>
        /// Moves a slave in the topology structure. If the destination is a null reference, the
        /// slave will be appended to the topology behind the master.
        /// </summary>
        /// <param name="toMove"></param>
        /// <param name="destination"></param>
        /// <param name="destinationPort"></param>
        /// <exception cref="ArgumentException"></exception>
        public void MoveSlave(Slave toMove, Slave destination, char destinationPort, bool moveBranch)
        {
            // if a null reference is passed, the slave shall be appended behind the master.
            if (destination == null)
            {
                // The first slave in topology order stands in as the anchor here. If toMove is
                // that slave itself, nothing is moved.
                Slave master = Topology.FirstOrDefault();
                if (master != null && master != toMove)
                {
                    // find the port connected to the master.
                    char? portName = null;
                    foreach (var port in toMove.Device.Ports.Ports)
                    {
                        // Port 0 is internal and cannot be a cabling target.
                        if (port.Index != 0) // skip internal port 0
                        {
                            // The port chosen on toMove is the first external one whose physics
                            // matches port A of the anchor. For example, with ports B=Y and C=K
                            // and anchor A=K, port C is picked.
                            if (port.Physics == master.Device.Ports.A.Physics)
                            {
                                portName = port.Name[0];
                                break;
                            }
                        }
                    }

                    if (portName != null)
                    {
                        toMove.Detach(moveBranch);
                        toMove.Attach(master, (char)portName);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid port specified");
                    }
                }
            }
            else
            {
                Slave occupied = null;
                // Any port letter other than B or C is treated as D.
                switch (destinationPort)
                {
                    case 'B':
                        occupied = destination.PortBLink;
                        break;
                    case 'C':
                        occupied = destination.PortCLink;
                        break;
                    default:
                        occupied = destination.PortDLink;
                        break;
                }

                if (occupied != null)
                {
                    // find the port connected to the joined device.
                    char? portName = null;
                    foreach (var port in toMove.Device.Ports.Ports)
                    {
                        if (port.Index != 0) // skip internal port 0
                        {
                            if (port.Physics == occupied.Device.Ports.A.Physics)
                            {
                                portName = port.Name[0];
                                break;
                            }
                        }
                    }

                    if (portName == null)
                    {
                        throw new ArgumentException("Invalid port specified");
                    }

                    // Detach must come before the new links are made. The slave previously on the
                    // destination port is then re-hung behind toMove, so it is inserted rather
                    // than displaced.
                    toMove.Detach(moveBranch);
                    destination.Attach(toMove, destinationPort);  // the inserted slave takes over the old port it was connected to
                    toMove.Attach(occupied, (char)portName);      // the old port connects to that port replaced by the inserted slave
                }
                else
                {
                    toMove.Detach(moveBranch);
                    destination.Attach(toMove, destinationPort);
                }
            }

            // The list is re-sorted to wiring order before recomputing, because offsets and
            // addresses are summed over the slaves in front of each one.
            Resort();

            foreach (var slave in Topology)
            {
                // Runs in topology order so each slave sees already-updated predecessors.
                slave.UpdateAutoProperties(true);
            }
        }

        private void Resort()
        {
            Dictionary<Slave, int> indexedInfo = _topology.ToDictionary();
            _slaveConfig.Sort((a, b) => CompareSlavePositions(a, b, indexedInfo));
        }

        /// <summary>
        /// Orders slaves by topology position. Slaves missing from the topology sort before those
        /// in it. For example, a slave at index 2 compared to an unmapped one returns 1.
        /// </summary>
        private static int CompareSlavePositions(Slave a, Slave b, Dictionary<Slave, int> mapping)
        {
            int valueraA;
            int valueraB;

            if (mapping.TryGetValue(a, out valueraA))
            {
                if (mapping.TryGetValue(b, out valueraB))
                {
                    return valueraA.CompareTo(valueraB);
                }
                return 1;
            }
            if (mapping.TryGetValue(b, out valueraB))
            {
                return -1;
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Adds a device the the configuration's slave device list
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public Slave AddSlave(Device device, Slave after, char port, int numDevices)
        {
            Slave result = null;

            // no after given, we insert after the master:
            Slave joined = null;
            if (after != null)
            {
                // Only ports B, C and D are accepted when a predecessor is given.
                if (port == 'B')
                {
                    joined = after.PortBLink;
                }
                else if (port == 'C')
                {
                    joined = after.PortCLink;
                }
                else if (port == 'D')
                {
                    joined = after.PortDLink;
                }
                else
                {
                    throw new ArgumentException("Invalid port specified");
                }
            }
            else
            {
                // Without a predecessor, the new slave is placed in front of the first slave that
                // has no predecessor.
                foreach (Slave sc in _slaveConfig)
                {
                    if (sc.PreviousDevice == null)
                    {
                        joined = sc;
                        break;
                    }
                }
            }

            for (int i = 0; i < numDevices; i++)
            {
                // For numDevices = 3, three slaves are chained: each new one is attached behind
                // the previous, and the returned slave is the last one.
                result = new Slave(_masterConfig, device);

                // connect with currently joined slave
                if (joined != null)
                {
                    // The new slave takes the previously joined chain on its first port, checking
                    // B, C and D in that order, whose physics matches that chain's port A.
                    if (result.Device.Ports.B.Physics == joined.Device.Ports.A.Physics)
                    {
                        joined.Detach(true);
                        result.Attach(joined, 'B');
                    }
                    else if (result.Device.Ports.C.Physics == joined.Device.Ports.A.Physics)
                    {
                        joined.Detach(true);
                        result.Attach(joined, 'C');
                    }
                    else if (result.Device.Ports.D.Physics == joined.Device.Ports.A.Physics)
                    {
                        joined.Detach(true);
                        result.Attach(joined, 'D');
                    }
                    else
                    {
                        throw new ArgumentException("Incompatible ports of inserted slave device and previously " +
                            "attached device(s).");
                    }
                }

                // join with other devices if the master is not involved
                if (after != null)
                {
                    after.Attach(result, port);
                }

                HookEvents(result);
                _slaveConfig.Add(result);
                // The list is re-sorted before UpdateAutoProperties so offsets see the slave in
                // its wiring position.
                Resort();

                result.UpdateAutoProperties(true);
                // These are set on the device instance used by this slave, before it is cloned for
                // the next iteration.
                device.MappingFactory = _masterConfig.PdoMappingFactory;
                device.ResourceManager = _masterConfig.ResourceManager;

                // provoke a dirty state on the config...
                IsModified = true;
                CheckForErrors();

                if (numDevices > 1)
                {                    
                    after = result;
                    // Each further slave gets its own deep copy of the device, so the slaves share
                    // no device state.
                    device = device.Clone(true, true);

                    // The next copy plugs into the first port of this slave that has the same
                    // physics as its own port A.
                    if (result.Device.Ports.B.Physics == result.Device.Ports.A.Physics)
                    {
                        port = 'B';
                    }
                    else if (result.Device.Ports.C.Physics == result.Device.Ports.A.Physics)
                    {
                        port = 'C';
                    }
                    else if (result.Device.Ports.D.Physics == result.Device.Ports.A.Physics)
                    {
                        port = 'D';
                    }
                    else
                    {
                        throw new ArgumentException("Incompatible ports of inserted slave device to attached " +
                            "multiple sequential devicess.");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes a device from the configuration's slave device list
        /// </summary>
        /// <param name="slave"></param>
        public void RemoveSlave(Slave slave)
        {
            // Unhooked even when the slave is not in the list.
            UnHookEvents(slave);
            if (_slaveConfig.Contains(slave))
            {
                slave.Detach(false);

                _slaveConfig.Remove(slave);

                // Copied with ToList because DeleteAxis changes the collection being enumerated.
                foreach (Axis axis in MasterConfig.ResourceManager.GetAxesFor(slave.Device).ToList())
                {
                    MasterConfig.ResourceManager.DeleteAxis(axis, slave.Device);
                }
                // The device is disposed only after its axes are removed from the resource
                // manager.
                slave.Device.Dispose();

                Resort();
                UpdateAutoProperties();

                IsModified = true;
                CheckForErrors();
            }
        }
    }



}
