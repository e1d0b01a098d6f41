/*
 * Holds the master section of an EtherCAT configuration and derives master-level values from the
 * slave sequence it is given; Config passes its Topology, so every count and offset follows
 * topology order. Name, Destination, Source and EtherType live in the wrapped element's Info part
 * and are shown as strings. Reset fills in defaults, and Load takes a loaded element or falls back
 * to Reset. Slave counts, logical FMMU addresses and status bit offsets are recomputed on each
 * call by walking the slaves in order. RegenerateInitCommands rebuilds the init command list from
 * that state, and Save runs it again before serializing.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.EtherCATLib.ENI;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    /// <summary>
    /// The Master class reponds to operations from the Config class for managing the IsModified flag
    /// The Master class notifies Config object of IsModified change requests.
    /// </summary>
    public class Master : BaseElement<EtherCATConfigConfigMaster>, ISyncUnit
    {
        #region fields
        /// <summary>
        /// RegenerateInitCommands rebuilds this list as a whole and never edits it in place, so
        /// readers of InitCommands see the new contents after each regeneration.
        /// </summary>
        private ObservableCollection<InitCommand> _initCommands = new ObservableCollection<InitCommand>();
        
        private ProcessVariableMappingFactory _pdoMappingFactory;
        /// <summary>
        /// The mapping factory shares this manager with the slave sequence, and Config hands both
        /// to each added device.
        /// </summary>
        private ControllerResourceManager _resourceManager = new ControllerResourceManager();

        private bool _includeEoE = false;


        /// <summary>
        /// Logical start addresses for each FMMU function, returned by GetFmmuBaseAddress. Reset
        /// restores all three, but Load restores only the mailbox state one.
        /// </summary>
        private int _fmmuBaseAddress_MBOXSTATE = 0x09000000;
        private int _fmmuBaseAddress_OUTPUTS = 0x10000000;
        private int _fmmuBaseAddress_INPUTS = 0x10000800;

        private uint _cycleTime = 1000;

        /// <summary>
        /// Not copied: it is enumerated again on every query, so counts and offsets reflect the
        /// current links and order.
        /// </summary>
        private IEnumerable<Slave> _slaveConfigs;
        #endregion

        public Master(Config owner, IEnumerable<Slave> slaveConfigs)
        {
            this.Owner = owner;
            _slaveConfigs = slaveConfigs;
            _pdoMappingFactory = new ProcessVariableMappingFactory(_resourceManager, _slaveConfigs);
            // Runs in the constructor so that _config and its Info element exist before any
            // property getter or setter touches them.
            Reset();
        }

        /// <summary>
        /// The config parent; Allows elements to set flags for custom behavior that may require knowledge of
        /// the parent Config objects state
        /// </summary>
        public Config Owner { get; }

        #region Public properties
        /// <summary>
        /// Helpers for generating and error-checking mapping addresses 
        /// </summary>
        public IProcessVariableMappingFactory PdoMappingFactory
        {
            get { return _pdoMappingFactory; }
        }

        public ControllerResourceManager ResourceManager
        {
            get { return _resourceManager; }
        }

        /// <summary>
        /// The master has a cycle time
        /// </summary>
        public uint CycleTime
        {
            get
            {
                return _cycleTime;
            }
            set
            {
                // An equal value is ignored, so it raises no change event and sets no dirty flag.
                if (_cycleTime != value)
                {
                    _cycleTime = value;
                    this.NotifyPropertyChanged("CycleTime");
                    IsModified = true;
                }
            }
        }

        public IEnumerable<Slave> Slaves
        {
            get { return _slaveConfigs; }
        }
        #endregion

        /// <summary>
        /// Copies the source bytes into an array of the given length, filling the remainder with zeros
        /// </summary>
        private static byte[] PaddBytes(byte[] source, int length)
        {
            // When the length already matches, the source array itself is returned, not a copy.
            byte[] result = source;
            if (source.Length != length)
            {
                result = new byte[length];
                // A longer source is cut to length, and a shorter one leaves its tail to the zero
                // fill below. For example, 4 source bytes padded to 6 give those 4 bytes followed
                // by 0, 0.
                for (int i = 0; i < Math.Min(source.Length, length); i++)
                {
                    result[i] = source[i];
                }
                // Does nothing when the source is as long as the target or longer.
                for (int i = source.Length; i < length; i++)
                {
                    result[i] = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Reports all four Info-backed string properties at once, since Reset replaces _config and
        /// with it all their values.
        /// </summary>
        protected override void RaiseEvents()
        {
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("Destination");
            NotifyPropertyChanged("Source");
            NotifyPropertyChanged("EtherType");
        }

        public override void CheckForErrors()
        {
            // There are no master-level checks; this only clears errors recorded earlier.
            ClearErrors();
        }

        public override void Reset()
        {
            ClearErrors();

            // A fresh element drops any earlier init commands, EoE data and mailbox state data.
            _config = new EtherCATConfigConfigMaster();
            _config.Info = new EtherCATConfigConfigMasterInfo();
            _config.EoE = null;
            _config.MailboxStates = null;

            _fmmuBaseAddress_MBOXSTATE = 0x09000000;
            _fmmuBaseAddress_OUTPUTS = 0x10000000;
            _fmmuBaseAddress_INPUTS = 0x10000800;

            // These values go through the property setters, so they are stored in the new Info
            // element in byte form and each raises its own change event.
            Name = "Class-A Master";
            Destination = "ffffffffffff";
            Source = "ffffffffffff";
            EtherType = "88A4";

            // Must come after the defaults and base addresses are set, because the template reads
            // them from this master.
            RegenerateInitCommands();
            RaiseEvents();
        }

        public override void Load(EtherCATConfigConfigMaster config)
        {
            if (config != null)
            {
                base.Load(config);
            }
            else
            {
                Reset();
            }
            // EoE is switched on exactly when the loaded element carries an EoE entry; a null
            // config switches it off.
            IncludeEoE = (config?.EoE != null);

            // Only the mailbox state base is reset here; the output and input bases keep their
            // current values.
            _fmmuBaseAddress_MBOXSTATE = 0x09000000;
            RegenerateInitCommands();

            // Cleared last, because the setters called above by Reset and IncludeEoE mark the
            // master as modified.
            IsModified = false;
        }

        /// <summary>
        /// The number of configured slave devices
        /// </summary>
        public uint NumSlaves
        {
            get { return (uint)_slaveConfigs.Count(); }
        }

        /// <summary>
        /// The number of slave devices with process data channels configured
        /// (Should equal cyclic DataObjects.Count)
        /// </summary>
        public uint NumPdoSlaves
        {
            get
            {
                // Counts the slaves that have at least one PDO assignment holding any process
                // data, in either direction.
                return (uint)(_slaveConfigs.Count(s => s.PDOAssignments.FirstOrDefault(pdo => pdo.ProcessData.Any()) != null));
            }
        }

        /// <summary>
        /// The number of slave devices with input process data channels configured
        /// </summary>
        public uint NumInputPdoSlaves
        {
            get
            {
                uint result = 0;
                foreach (Slave slave in _slaveConfigs)
                {
                    // Input data travels in non-Rx (Tx) PDOs. A slave counts once if any such PDO
                    // has a used channel.
                    if (slave.PDOAssignments.FirstOrDefault(pdo => !pdo.IsRxPdo && (pdo.Channels.FirstOrDefault(ch => ch.IsUsed) != null)) != null)
                    {
                        ++result;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// The number of slave devices with output process data channels configured
        /// </summary>
        public uint NumOutputPdoSlaves
        {
            get
            {
                uint result = 0;
                foreach (Slave slave in _slaveConfigs)
                {
                    // Output data travels in Rx PDOs, counted once per slave in the same way as
                    // the inputs.
                    if (slave.PDOAssignments.FirstOrDefault(pdo => pdo.IsRxPdo && (pdo.Channels.FirstOrDefault(ch => ch.IsUsed) != null)) != null)
                    {
                        ++result;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// The number of slave devices with mailboxes and MBXStatus registers
        /// </summary>
        public uint NumMailboxSlaves
        {
            get
            {
                return (uint)(_slaveConfigs.Count(s => s.Device.HasMailboxFmmu));
            }
        }

        /// <summary>
        /// Check whether any slave's DC Mode is not SM Synchonous (meaning, DC is used)
        /// </summary>
        public bool IsDcUsed
        {
            // A slave counts only when it has DC settings and a selected mode that reports DC use;
            // a slave without settings counts as not using DC.
            get { return Slaves.FirstOrDefault(s => s.Device.DCSettings != null && s.Device.DCSettings.SelectedMode != null && s.Device.DCSettings.SelectedMode.IsDCUsed) != null; }
        }

        public int MailboxStateAddress => _fmmuBaseAddress_MBOXSTATE;

        public int OutputsAddress => _fmmuBaseAddress_OUTPUTS;

        public int InputsAddress => _fmmuBaseAddress_INPUTS;

        public override EtherCATConfigConfigMaster Save()
        {
            // Counted before the regeneration, so the mailbox state entry and the init commands
            // see the same set of slaves.
            int mboxSlaves = (int)NumMailboxSlaves;

            // Regenerated here so the saved init commands match the current slaves even if no
            // change has triggered a rebuild.
            RegenerateInitCommands();

            _config.InitCmds = _initCommands.Select(c => c.Save()).ToArray();
            if (mboxSlaves > 0)
            {
                // One status bit per mailbox slave, starting at the mailbox state base, which
                // matches the bit positions from GetStatusBitOffsetOf.
                _config.MailboxStates = new EtherCATConfigConfigMasterMailboxStates { StartAddr = _fmmuBaseAddress_MBOXSTATE, Count = mboxSlaves };
            }
            else
            {
                _config.MailboxStates = null;
            }
            if (!IncludeEoE)
            {
                // Turning IncludeEoE off keeps the EoE element in memory; it is only left out of
                // what is saved.
                _config.EoE = null;
            }
            return base.Save();
        }

        public void RegenerateInitCommands()
        {
            _initCommands.Clear();
            // The template receives this master and builds the commands from its current state;
            // the old list is cleared first.
            _initCommands.AddRange(InitCommandsTemplate.GenerateInitCommandsFor(this));
        }


        /// <summary>
        /// Given a slave, return the bit offset of its process data, summed over
        /// the process data of all slaves configured before it.
        /// </summary>
        /// <param name="slave">The slave whose offset is requested</param>
        /// <param name="receiveData">true: sum receive process data, false: sum transmit process data</param>
        /// <returns></returns>
        public int GetProcessDataOffsetFor(Slave slave, bool receiveData)
        {
            // Sums only slaves before the given one, each rounded up to whole bytes as its FMMU
            // is. For example, Rx lengths of 16 and 12 bits in front give 32. If the slave is not
            // found, the total of all slaves is returned.
            int result = 0;
            foreach (Slave s in _slaveConfigs)
            {
                if (slave == s)
                {
                    break;
                }
                PDOAssignment pdos = receiveData ? s.Device.RxPDO : s.Device.TxPDO;
                if (pdos != null)
                {
                    result += (pdos.BitLengthLocal + 7) / 8 * 8;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Returns the slave's bit position in the mailbox state area, which is the number of
        /// mailbox slaves ahead of it. For example, with slaves A (mailbox), B (none), C (mailbox)
        /// and D, slave D gets 2. Returns -1 when the slave is not in the sequence.
        /// </summary>
        public int GetStatusBitOffsetOf(Slave slave)
        {
            int bitIndex = 0;
            foreach (Slave s in _slaveConfigs)
            {
                if (s == slave)
                {
                    return bitIndex;
                }
                if (s.Device.HasMailboxFmmu)
                {
                    ++bitIndex;
                }
            }
            return -1;
        }

        private int GetFmmuBaseAddress(String function)
        {
            // Matching ignores case, and any other function name gives base address 0.
            switch (function.ToUpperInvariant())
            {
                case "MBOXSTATE":
                    return _fmmuBaseAddress_MBOXSTATE;
                case "OUTPUTS":
                    return _fmmuBaseAddress_OUTPUTS;
                case "INPUTS":
                    return _fmmuBaseAddress_INPUTS;
            }
            return 0;
        }

        /// <summary>
        /// Returns the logical address of the slave's FMMU for the given function and fills the
        /// outputs using the slaves ahead of it. For OUTPUTS and INPUTS the address grows by whole
        /// bytes for each earlier slave. For MBOXSTATE the address stays at the base, and the bit
        /// start and stop move up by one for each earlier mailbox slave.
        /// </summary>
        public int GetFmmuConfiguration(Slave slave, String fmmu_function,
            out int logicalBitStart, out int logicalBitStop, out int length, out int physical_address,
            out int physical_address_bit, out int type)
        {
            logicalBitStart = logicalBitStop = length = physical_address = physical_address_bit = type = 0;

            int address = GetFmmuBaseAddress(fmmu_function);

            foreach (Slave s in _slaveConfigs)
            {
                if (s == slave)
                {
                    if (fmmu_function.Equals("MBOXSTATE", StringComparison.OrdinalIgnoreCase))
                    {
                        // The mailbox state FMMU reads one byte at the fixed physical register
                        // 0x080D; its logical bit comes from the count built up in the loop.
                        length = 1;
                        physical_address = 0x080D;
                        physical_address_bit = 0;
                        type = 1; //read access
                    }
                    else
                    {
                        // Data FMMUs always cover a whole logical byte, bits 0 to 7.
                        logicalBitStart = 0;
                        logicalBitStop = 7;

                        // Uses the sync manager whose Function equals the FMMU function, ignoring
                        // case; if there is none, the physical address is 0.
                        SyncManager sm = slave.Device.SyncManagers.FirstOrDefault(i => i.Function.Equals(fmmu_function, StringComparison.OrdinalIgnoreCase));
                        if (fmmu_function.Equals("OUTPUTS", StringComparison.OrdinalIgnoreCase))
                        {
                            // Length is in bytes, rounded up. For example, 12 bits give 2.
                            length = ((s.Device.RxPDO?.BitLengthLocal ?? 0) + 7) / 8;
                            physical_address = (sm != null) ? (int)Device.ParseHexDecValue(sm.Startaddress) : 0;
                            physical_address_bit = 0;
                            type = 2; // write access
                        }
                        else
                        {
                            // Any function other than OUTPUTS is handled as inputs, using the Tx
                            // PDO length and read access.
                            length = ((s.Device.TxPDO?.BitLengthLocal ?? 0) + 7) / 8;
                            physical_address = (sm != null) ? (int)Device.ParseHexDecValue(sm.Startaddress) : 0;
                            physical_address_bit = 0;
                            type = 1; //read access
                        }
                    }
                    break;
                }

                if (fmmu_function.Equals("MBOXSTATE", StringComparison.OrdinalIgnoreCase))
                {
                    if (s.Device.HasMailboxFmmu)
                    {
                        ++logicalBitStart;
                        ++logicalBitStop;
                    }
                }
                else
                {
                    // Output space adds up Rx PDO lengths and input space adds up Tx PDO lengths,
                    // each rounded up to bytes. For example, OUTPUTS with Rx lengths of 16 and 12
                    // bits ahead gives 2 + 2 = 4 bytes past 0x10000000.
                    PDOAssignment pdo = fmmu_function.Equals("OUTPUTS", StringComparison.OrdinalIgnoreCase) ?
                            s.Device.RxPDO : s.Device.TxPDO;
                    
                    if (pdo != null)
                    {
                        address += (pdo.BitLengthLocal + 7) / 8;
                    }
                }
            }
            // If the slave is not found, the outputs keep their initial values except the mailbox
            // bit counters, and the address covers all slaves.
            return address;
        }

        /// <summary>
        /// Zero-based position in the sequence; a slave that is not present gets the total slave
        /// count.
        /// </summary>
        public int GetIndexOf(Slave slave)
        {
            int result = 0;
            foreach (Slave s in _slaveConfigs)
            {
                if (s == slave)
                {
                    break;
                }
                ++result;
            }
            return result;
        }

        public int CalculatePhysAddress(Slave slave)
        {
            if (slave == null)
            {
                throw new ArgumentNullException("slave");
            }

            // Starts at 1 when Device.IsNonZero holds for the axes count, otherwise at 1000 for IO
            // devices and 2000 for all others.
            int address = (Device.IsNonZero(slave.Device.AxesCount)) ? 1 : (slave.Device.IsIODevice) ? 1000 : 2000;
            // Steps past addresses already used by other slaves. For example, if 1 and 2 are
            // taken, an axis device gets 3. The slave's own current address does not count as
            // taken.
            while (Slaves.FirstOrDefault(s => (s != slave) && s.PhysAddr == address) != null)
            {
                ++address;
            }
            return address;
        }

        public String Name
        {
            get
            {
                return _config?.Info?.Name;
            }
            set
            {
                // Compares through the getter, so the dirty flag and the event fire only on a real
                // change.
                if (this.Name != value)
                {
                    _config.Info.Name = value;
                    IsModified = true;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public String Destination
        {
            get
            {
                // A missing value reads as an empty string, not null.
                if (_config?.Info?.Destination == null)
                {
                    return String.Empty;
                }
                return Device.ByteArrToString(_config.Info.Destination, true, false);
            }
            set
            {
                // The incoming string is compared with the getter's text form of the stored bytes
                // before it is converted and stored.
                if (this.Destination != value)
                {
                    _config.Info.Destination = Device.StringToByteArr(value, true);
                    IsModified = true;
                    NotifyPropertyChanged("Destination");
                }
            }
        }

        public String Source
        {
            get
            {
                if (_config?.Info?.Source == null)
                {
                    return String.Empty;
                }
                return Device.ByteArrToString(_config.Info.Source, true, false);
            }
            set
            {
                if (this.Source != value)
                {
                    _config.Info.Source = Device.StringToByteArr(value, true);
                    IsModified = true;
                    NotifyPropertyChanged("Source");
                }
            }
        }

        public String EtherType
        {
            get
            {
                if (_config?.Info?.EtherType == null)
                {
                    return String.Empty;
                }
                return Device.ByteArrToString(_config.Info.EtherType, true, false);
            }
            set
            {
                if (this.EtherType != value)
                {
                    _config.Info.EtherType = Device.StringToByteArr(value, true);
                    IsModified = true;
                    NotifyPropertyChanged("EtherType");
                }
            }
        }

        public IEnumerable<InitCommand> InitCommands
        {
            get { return _initCommands; }
        }


        public bool IncludeEoE
        {
            get { return _includeEoE; }
            set
            {
                if (_includeEoE != value)
                {
                    _includeEoE = value;
                    IsModified = true;
                    NotifyPropertyChanged("IncludeEoE");
                    // Switching on creates an empty EoE element when none exists; switching off
                    // leaves it in place for Save to drop.
                    if (value && _config != null && _config.EoE == null)
                    {
                        _config.EoE = new EtherCATConfigConfigMasterEoE();
                    }
                }
            }

        }


    }
}
