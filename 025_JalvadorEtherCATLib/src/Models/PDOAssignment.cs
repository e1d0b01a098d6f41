/*
 * Manages one direction of a device's process-data assignment: outputs when IsRxPdo is set, inputs
 * otherwise. It holds a set of channel mappings and derives from their entries a flat observable
 * list. That list keeps the entries of the channels marked used, in order, and ends with one extra
 * empty end-marker entry. The constructor subscribes to the channel collection's change events
 * when it offers them, then runs the change handler once; that binds every channel to this object
 * and rebuilds the list. Each rebuild asks the owning device to update its SDOs and re-runs the
 * error checks, which gather each entry's mapping problems into this object's error log.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using Jalvador.EtherCATLib.Models.EniWrapper;
using System.Linq;

namespace Jalvador.EtherCATLib.Models
{
    public class PDOAssignment : ErrorLogImpl, IDisposable
    {
        private string _address = string.Empty;

        private string _name = string.Empty;

        private IEnumerable<PDOMapping> _channels;

        private ObservableCollection<Pdo> _processData = new ObservableCollection<Pdo>();

        private IEnumerable<PDOMappingTemplate> _knownPDO;

        private IEnumerable<ObjectInfo> _knownPdoObjects = null;
        /// <summary>
        /// Keyed by a slot's module id as decimal text; the empty-string key holds the fallback
        /// list that GetDeviceObjects uses.
        /// </summary>
        private Dictionary<string, IReadOnlyList<ObjectEntry>> _filteredDictionary;

        private Device _device;

        private IProcessVariableMappingFactory _mappingFactory;

        public PDOAssignment(Device device, string address, string name, string displayName, IEnumerable<PDOMapping> channels, IEnumerable<PDOMappingTemplate> knownPDO, Dictionary<string, IReadOnlyList<ObjectEntry>> dictionary, bool isRxPDO, IEnumerable<ObjectInfo> knownPdoObjects)
            :base(name)
        {
            _device = device;
            IsRxPdo = isRxPDO;
            DisplayName = displayName;
            _address = address;
            _name = name;
            _knownPDO = knownPDO;
            _knownPdoObjects = knownPdoObjects;
            _filteredDictionary = dictionary;
            _channels = channels;
            // Subscribing is optional: a plain enumerable gets no live updates, so channels added
            // later are neither bound nor shown until UpdateProcessData is called.
            var notify = _channels as INotifyCollectionChanged;
            if (notify != null)
            {
                notify.CollectionChanged += OnChannelsCollectionChanged;
            }
            // A synthetic Reset event runs the handler once now, so channels present at
            // construction are bound and the flat list exists before first use.
            OnChannelsCollectionChanged(_channels, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            
        }

        

        /// <summary>
        /// Marks the owning device as modified, then refreshes this assignment's error list, so
        /// callers use this after changing a channel.
        /// </summary>
        public void NotifyModified()
        {
            _device.RaiseModified();
            CheckForErrors();
        }

        /// <summary>
        /// Picks the first sync manager whose Function equals "OUTPUTS" for Rx or "INPUTS" for Tx,
        /// ignoring case; -1 means the device has none for this direction.
        /// </summary>
        public int SyncManagerIndex
        {
            get
            {
                var function = IsRxPdo ? "OUTPUTS" : "INPUTS";
                var syncmanager = _device.SyncManagers.FirstOrDefault(sm => string.Compare(sm.Function, function, true) == 0);
                return syncmanager == null ? -1 : syncmanager.Index;
            }
        }

        /// <summary>
        /// Optional factory property for the target mapping
        /// </summary>
        public IProcessVariableMappingFactory MappingFactory
        {
            get { return _mappingFactory; }
            set
            {
                if (_mappingFactory != value)
                {
                    _mappingFactory = value;
                    // Assigning a factory back-fills mappings: every entry of a used channel that
                    // has none runs UpdatePdoInfo, which can create a default mapping. Setting
                    // null clears nothing.
                    if (value != null)
                    {
                        foreach (var ch in Channels)
                        {
                            if (ch.IsUsed)
                            {
                                foreach (var e in ch.Entries)
                                {
                                    if(e.Mapping == null)
                                    {
                                        e.UpdatePdoInfo();
                                    }
                                   
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Direction of PDO assignemnt, either output from controller or input to controller
        /// </summary>
        public bool IsRxPdo { get; private set; }

        public string DisplayName { get; private set; }

        public string Address
        {
            get { return _address; }
            private set
            {
                if (_address == value) return;
                _address = value;
                NotifyPropertyChanged("Address");
            }
        }

        /// <summary>
        /// Total size of the local side of the assignment in bit
        /// </summary>
        public int BitLengthLocal
        {
            get
            {
                // Sums BitLenLocal over the entries of used channels only. For example, a used
                // channel with 16- and 8-bit entries plus an unused 32-bit channel gives 24. A
                // non-numeric length makes int.Parse throw.
                var len = 0;
                foreach (var ch in _channels)
                {
                    if (ch.IsUsed)
                    {
                        foreach (var e in ch.Entries)
                        {
                            len += int.Parse(e.BitLenLocal);
                        }
                    }
                }
                return len;
            }
        }

        /// <summary>
        /// Name of the PDO assignment
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Channels (PDO mappings) of the PDO assignment with PDO entries
        /// </summary>
        public IEnumerable<PDOMapping> Channels
        {
            get { return _channels; }
        }

        /// <summary>
        /// Combined enumeration of all PDO entries in all channels
        /// </summary>
        public IEnumerable<Pdo> ProcessData
        {
            get { return _processData; }
        }

        /// <summary>
        /// A (readonly) set of known PDO assignment templates as defined in the esi/eni file
        /// </summary>
        public IEnumerable<PDOMappingTemplate> KnownPDO
        {
            get { return _knownPDO; }
        }

        /// <summary>
        /// Returns the object list for the slot's module, or the empty-key list when the slot is
        /// null or its module has no entry; the result is null when neither key exists.
        /// </summary>
        public IReadOnlyList<ObjectEntry> GetDeviceObjects(Slot slotInstance)
        {
            IReadOnlyList<ObjectEntry> output = new List<ObjectEntry>();
            var moduleId = string.Empty;
            if(slotInstance != null)
            {
                // The module id goes through Device.ParseHexDecValue and is turned back into
                // decimal text, so the key matches however the id was written in the slot.
                moduleId = Device.ParseHexDecValue(slotInstance.ModuleId).ToString();
            }

            if (!_filteredDictionary.TryGetValue(moduleId, out output))
            {
                _filteredDictionary.TryGetValue(string.Empty, out output);
                return output;
            }
            return output;

        }

        public IEnumerable<ObjectInfo> GetControllerObjects()
        {
            return _knownPdoObjects;
        }

        /// <summary>
        /// Copies channel usage onto another assignment with the same Address, else throws
        /// ArgumentException. Every target channel is first marked unused. Then each used source
        /// channel is matched to the target channel with the same AddressEffective, which is marked
        /// used. Its contents are copied only when that channel is not fixed. A used source channel
        /// with no match is dropped.
        /// </summary>
        public void CopyTo(PDOAssignment other)
        {
            if(other.Address != Address)
            {
                throw new ArgumentException("Invalid PDO assignment to copy to.");
            }
            foreach(var ch in other.Channels)
            {
                ch.IsUsed = false;
            }
            foreach (var channel in Channels)
            {
                if(channel.IsUsed)
                {
                    var d = other.Channels.FirstOrDefault(ch => ch.AddressEffective == channel.AddressEffective);
                    if(d != null)
                    {
                        d.IsUsed = true;
                        if (!d.IsFixed)
                        {
                            channel.CopyTo(d);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the flat entry list from scratch. The list must be complete before the device's
        /// SDO update and the error check run, because both come after it.
        /// </summary>
        public void UpdateProcessData()
        {
            _processData.Clear();
            foreach (var ch in Channels)
            {
                if(ch.IsUsed)
                {
                    foreach(var e in ch.Entries)
                    {
                        _processData.Add(e);
                    }
                }
            }
            // With no owner, the marker sees itself as last and its MapTo is NULL, so it reports
            // IsLastNULL and zero lengths and acts as the terminator.
            var endMarker = new Pdo(null);
            _processData.Add(endMarker);
            endMarker.UpdateIsLast();
            UpdateSDO();
            CheckForErrors();
        }

        private void UpdateSDO()
        {
            _device.UpdateSDO();
        }

        void OnChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events from a collection other than the current channels are ignored. Every action
            // type is handled alike: all channels are rebound and the list is rebuilt.
            if (sender != _channels) return;

            if (_channels != null)
            {
                foreach (PDOMapping ch in _channels)
                {
                    ch.BindToManager(this);
                }
                UpdateProcessData();
            }

        }

        /// <summary>
        /// Disposes the known templates and drops the reference, so KnownPDO is null afterwards; it
        /// also detaches from channel collection events.
        /// </summary>
        public void Dispose()
        {
            if(_knownPDO != null)
            {
                foreach(var pdo in _knownPDO)
                {
                    pdo.Dispose();
                }
                _knownPDO = null;
            }
            if(_channels != null)
            {
                var notify = _channels as INotifyCollectionChanged;
                if(notify != null)
                {
                    notify.CollectionChanged -= OnChannelsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Clears the log and collects errors again. For each entry of a used channel, "not mapped"
        /// is logged only while a factory is set and the entry has no mapping. Then the entry runs
        /// its own check, and its mapping error, if any, is logged too.
        /// </summary>
        private void CheckForErrors()
        {
            ClearErrors();
            foreach (var ch in Channels)
            {
                if (ch.IsUsed)
                {
                    foreach (var e in ch.Entries)
                    {
                        if(MappingFactory != null && e.Mapping == null)
                        {
                            RaiseError(string.Format(Properties.Localizable.StrObject_0_NotMappedToAProcessVariable_, e.AddressEffective), SharedLibrary.LogMessageType.Error,false);
                        }
                        e.CheckForErrors();
                        if (e.HasMappingError)
                        {
                            RaiseError(e.MappingError, SharedLibrary.LogMessageType.Error, false);
                        }
                    }
                }

            }
        }

    }
}
