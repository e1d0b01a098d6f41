/*
 * Wraps one slave entry of an ENI configuration (EtherCATConfigConfigSlave) around a catalogue
 * Device and converts in both directions. InitSlaveConfigFromDevice builds a fresh config from the
 * device: info, sync managers, PDO items, mailbox, previous port and DC. It then hands that config
 * to Load. Load in turn calls InitDeviceFromSlaveConfig, which finds the device in the ESI
 * registry by vendor, product and revision and restores modules, PDO selection, DC mode, address
 * and the upstream link. Two flags stop the Load at the end of the forward conversion from
 * re-running the reverse one. Slaves also form a tree through Attach and Detach on ports B, C and
 * D, which CheckForErrors validates along with station addresses and PDO mappings.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.ENI;
using Jalvador.EtherCATLib.Properties;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    /// <summary>
    /// Keeps the owning master, the device the slave is built from and its links in the port tree;
    /// the config object in _config is inherited from BaseElement.
    /// </summary>
    public class Slave : BaseElement<EtherCATConfigConfigSlave>
    {
        /// <summary>
        /// True while InitSlaveConfigFromDevice runs; InitDeviceFromSlaveConfig returns at once
        /// when it sees it, so the Load at the end of the forward conversion does not rebuild the
        /// device from the config just generated.
        /// </summary>
        private bool _initSlaveConfigFromDevice;
        /// <summary>
        /// True while InitDeviceFromSlaveConfig runs; makes InitSlaveConfigFromDevice return at
        /// once, the mirror of the flag above.
        /// </summary>
        private bool _initDeviceFromSlaveConfig;
        /// <summary>
        /// Upstream slave whose port B, C or D links to this one; set by that slave's Attach and
        /// cleared by Detach.
        /// </summary>
        private Slave _previousSlave;
        private Master _master;
        private Device _device;
        /// <summary>
        /// A space means not attached to any upstream slave; otherwise holds 'B', 'C' or 'D', the
        /// upstream port used.
        /// </summary>
        private char _previousPort = ' ';
        /// <summary>
        /// Refilled on each conversion with the device's RxPDO first and then its TxPDO, skipping
        /// either when null.
        /// </summary>
        private ObservableCollection<PDOAssignment> _pdoAssignments =
            new ObservableCollection<PDOAssignment>();
        /// <summary>
        /// Never edited piecemeal; RegenerateInitCommands clears it and refills it from
        /// InitCommandsTemplate.
        /// </summary>
        private ObservableCollection<InitCommand> _initCommands =
            new ObservableCollection<InitCommand>();
        /// <summary>
        /// Initial address only; CalculatePhysAddress or the PhysAddr in a loaded config replaces
        /// it.
        /// </summary>
        private int _physicalAddress = 1001;

        public const int START_PHYS_ADDR_SERVO = 1;
        public const int START_PHYS_ADDR_IO = 1000;
        public const int START_PHYS_ADDR_GENERIC = 2000;


        private Slave() { }
        /// <summary>
        /// Builds the config from a catalogue device (which also loads it) and then points every
        /// mapped PDO entry back at this slave.
        /// </summary>
        public Slave(Master master, Device device) {
            // The master must be set before the conversion, which calls GetIndexOf,
            // GetProcessDataOffsetFor and CalculatePhysAddress on it.
            _master = master;
            InitSlaveConfigFromDevice(device);
            AssignSlaveInstanceToPdo();
        }
        /// <summary>
        /// Restores the slave from a saved config; Load looks the device up in the registry before
        /// the PDO mappings get their back-reference.
        /// </summary>
        public Slave(Master master, EtherCATConfigConfigSlave config)
        {
            // Set first because Load reads the master's mapping factory, resource manager and
            // slave list.
            _master = master;
            Load(config);
            AssignSlaveInstanceToPdo();
        }

        /// <summary>
        /// Sets Slave on each existing Mapping of every Rx and Tx entry, whether or not its channel
        /// is used; _device must already be set.
        /// </summary>
        private void AssignSlaveInstanceToPdo() {
            if (_device.RxPDO != null) {
                foreach (PDOMapping ch in _device.RxPDO.Channels) {
                    foreach (Pdo entry in ch.Entries) {
                        if (entry.Mapping != null) {
                            entry.Mapping.Slave = this;
                        }
                    }
                }
            }
            if (_device.TxPDO != null) {
                foreach (PDOMapping ch in _device.TxPDO.Channels) {
                    foreach (Pdo entry in ch.Entries) {
                        if (entry.Mapping != null) {
                            entry.Mapping.Slave = this;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notifies every property read from the device or the config, so bindings refresh after
        /// the whole config is replaced.
        /// </summary>
        protected override void RaiseEvents()
        {
            NotifyPropertyChanged("NodeName");
            NotifyPropertyChanged("DisplayName");
            NotifyPropertyChanged("PhysAddr");
            NotifyPropertyChanged("AutoIncAddr");
            NotifyPropertyChanged("Ado");
            NotifyPropertyChanged("AdoValue");
            NotifyPropertyChanged("Physics");
            NotifyPropertyChanged("VendorId");
            NotifyPropertyChanged("ProductCode");
            NotifyPropertyChanged("RevisionNo");
            NotifyPropertyChanged("SerialNo");
        }

        /// <summary>
        /// Rebuilds the error list from scratch. Each slave past the first needs an upstream slave
        /// on port B, C or D. Each other slave with the same PhysAddr yields one error naming that
        /// slave's position. Example: slaves at positions 0, 1 and 2 with addresses 1001, 1002,
        /// 1001 give slave 0 an error naming position 2, and slave 2 one naming position 0. Entries
        /// of used channels without a mapping, or with a mapping error, only yield warnings.
        /// </summary>
        public override void CheckForErrors()
        {
            ClearErrors();
            if (_master != null) {
                int index = _master.GetIndexOf(this);
                // Position 0 is the first slave on the network and has no upstream slave, so only
                // later positions are checked.
                if (index != 0) {
                    if (PreviousDevice == null) {
                        RaiseError(String.Format(Localizable.StrDeviceAtPosition_0_NotConnectedToAPreviousDeviceOnTheNetwork_, index), 
                            LogMessageType.Error);
                    }

                   
                    // An unattached slave holds a space here and fails this check as well as the
                    // one above.
                    if (PreviousPort != 'B' && PreviousPort != 'C' && PreviousPort != 'D') {
                        RaiseError(string.Format(Localizable.StrDeviceAtPosition_0_NotConnectedToAValidPortAtThePreviousDeviceOnTheNetwork_, index), 
                            LogMessageType.Error);
                    }
                }

                foreach (Slave o in _master.Slaves) {
                    if (o != this) {
                        if (o.PhysAddr == this.PhysAddr) {
                            RaiseError(String.Format(Localizable.StrDeviceAtPosition_0_HasTheSameConfiguedStationAddressOf_1_, _master.GetIndexOf(o), PhysAddr), 
                               LogMessageType.Error);
                        }
                    }
                }
            }
            // Only channels marked IsUsed are inspected; entries of unselected channels need no
            // mapping.
            if (this.Device != null) {
                 foreach (PDOAssignment pdo in PDOAssignments)
                    {
                        foreach (PDOMapping ch in pdo.Channels)
                        {
                            // Warnings rather than errors: an unmapped entry is reported but does
                            // not count as a broken topology.
                            if (ch.IsUsed)
                            {
                                foreach (Pdo entry in ch.Entries)
                                {
                                    if (entry.Mapping == null)
                                    {
                                        RaiseError(Localizable.StrPDOObjectNotMappedToProcessVariable_,
                                            LogMessageType.Warning);
                                    }
                                    else if (!string.IsNullOrEmpty(entry.MappingError))
                                    {
                                        RaiseError(entry.MappingError, LogMessageType.Warning);
                                    }
                                }
                            }
                        }
                    }
               
            }
        }
        /// <summary>
        /// Replaces the config with an empty one holding fresh Info, ProcessData and Mailbox parts,
        /// then restores defaults and notifies all bound properties.
        /// </summary>
        public override void Reset()
        {
            ClearErrors();
            _config = new EtherCATConfigConfigSlave();
            _config.Info = new EtherCATConfigConfigSlaveInfo();
            _config.ProcessData = new EtherCATConfigConfigSlaveProcessData();
            _config.Mailbox = new EtherCATConfigConfigSlaveMailbox();

            // Without a master the address falls back to 0; the setter marks the slave modified
            // and re-runs CheckForErrors when the value changes.
            PhysAddr = _master != null ?_master.CalculatePhysAddress(this) : 0;
            // On the fresh config Ado, AdoValue and SerialNo already read as empty or 0, so these
            // three setters find no change and do nothing.
            Ado = String.Empty;
            AdoValue = String.Empty;
            SerialNo = 0;
            RegenerateInitCommands();

            // The PDO assignments are emptied, but _device and its event subscriptions are kept.
            _pdoAssignments.Clear();

            RaiseEvents();
        }

        /// <summary>
        /// Rebuilds the device from the config unless InitSlaveConfigFromDevice is running, then
        /// rechecks errors.
        /// </summary>
        public override void Load(EtherCATConfigConfigSlave config)
        {
            base.Load(config);
            InitDeviceFromSlaveConfig();
            CheckForErrors();
            // Cleared last because setters used during the rebuild, such as PhysAddr, mark the
            // slave modified.
            IsModified = false;
        }

        /// <summary>
        /// Regenerates the config from the current device state first, which ends in Load of the
        /// new config and so also clears IsModified. It then stores the freshly generated init
        /// commands and serializes through the base.
        /// </summary>
        public override EtherCATConfigConfigSlave Save()
        {
            InitSlaveConfigFromDevice(_device);
            RegenerateInitCommands();
            // The config built by InitSlaveConfigFromDevice has no InitCmds, so this line is the
            // only one that fills them before saving.
            _config.InitCmds = _initCommands.Select(c => c.Save()).ToArray();
            return base.Save();
        }

        /// <summary>
        /// Turns one ESI sync manager into ENI settings; each optional size left empty stays 0 with
        /// its Specified flag false. With a PDO assignment, the addresses of used channels on this
        /// sync manager index become Pdo, and the settings go into the Sm0–Sm15 slot of that index.
        /// Example: index 2 with channel 0x1600 used on SM 2 and 0x1601 unused gives Pdo holding
        /// only the parsed 0x1600, stored as Sm2. The callers discard the return value, so a null
        /// assignment or an index above 15 leaves no trace in the process data.
        /// </summary>
        private static SyncManagerSettings InitializeSyncManager(
            EtherCATConfigConfigSlaveProcessData processData,
            SyncManager sm, PDOAssignment pdo)
        {
            SyncManagerSettings result = new SyncManagerSettings()
            {
                Type =
                    SyncManagerTypeFromFunctionName(sm.Function),
                StartAddress =
                    (int)Device.ParseHexDecValue(sm.Startaddress),
                ControlByte =
                    (int)Device.ParseHexDecValue(sm.Controlbyte),
                Enable =
                    Device.ParseHexDecValue(sm.Enable) != 0,
                MinSize =
                    !String.IsNullOrEmpty(sm.MinSize) ?
                        (int)Device.ParseHexDecValue(sm.MinSize) :
                        0,
                MinSizeSpecified =
                    !String.IsNullOrEmpty(sm.MinSize),
                MaxSize =
                    !String.IsNullOrEmpty(sm.MaxSize) ?
                        (int)Device.ParseHexDecValue(sm.MaxSize) :
                        0,
                MaxSizeSpecified =
                    !String.IsNullOrEmpty(sm.MaxSize),
                DefaultSize =
                    !String.IsNullOrEmpty(sm.DefaultSize) ?
                        (int)Device.ParseHexDecValue(sm.DefaultSize) :
                        0,
                DefaultSizeSpecified =
                    !String.IsNullOrEmpty(sm.DefaultSize)
            };

            // Without a PDO assignment, the Pdo list and the Sm slot are both left unset.
            if (pdo != null)
            {
                // Channels on other sync managers, or not selected, are excluded even though they
                // belong to the same assignment.
                List<PDOMapping> channels = pdo.Channels.Where(
                    ch => ch.IsUsed && ch.SyncManager == sm.Index).ToList();

                int[] pdoAddresses = new int[channels.Count];
                for (int i = 0; i < pdoAddresses.Length; ++i)
                {
                    pdoAddresses[i] = (int)Device.ParseHexDecValue(
                        channels[i].AddressEffective);
                }
                result.Pdo = pdoAddresses;

                if (sm.Index == 0)
                {
                    processData.Sm0 = result;
                }
                else if (sm.Index == 1)
                {
                    processData.Sm1 = result;
                }
                else if (sm.Index == 2)
                {
                    processData.Sm2 = result;
                }
                else if (sm.Index == 3)
                {
                    processData.Sm3 = result;
                }
                else if (sm.Index == 4)
                {
                    processData.Sm4 = result;
                }
                else if (sm.Index == 5)
                {
                    processData.Sm5 = result;
                }
                else if (sm.Index == 6)
                {
                    processData.Sm6 = result;
                }
                else if (sm.Index == 7)
                {
                    processData.Sm7 = result;
                }
                else if (sm.Index == 8)
                {
                    processData.Sm8 = result;
                }
                else if (sm.Index == 9)
                {
                    processData.Sm9 = result;
                }
                else if (sm.Index == 10)
                {
                    processData.Sm10 = result;
                }
                else if (sm.Index == 11)
                {
                    processData.Sm11 = result;
                }
                else if (sm.Index == 12)
                {
                    processData.Sm12 = result;
                }
                else if (sm.Index == 13)
                {
                    processData.Sm13 = result;
                }
                else if (sm.Index == 14)
                {
                    processData.Sm14 = result;
                }
                else if (sm.Index == 15)
                {
                    processData.Sm15 = result;
                }
            }

            return result;
        }

        /// <summary>
        /// Compares case-insensitively, and each boot mailbox variant maps to the same type as the
        /// normal mailbox. Empty or null input throws ArgumentNullException; any other unknown name
        /// throws ArgumentException with a localized message.
        /// </summary>
        private static SyncManagerSettingsType SyncManagerTypeFromFunctionName(string functionName)
        {
            if (String.IsNullOrEmpty(functionName))
            {
                throw new ArgumentNullException("Invalid function name for sync manager");
            }
            switch (functionName.ToUpperInvariant())
            {
                case "MBOXOUT":
                case "BOOTMBOXOUT":
                    return SyncManagerSettingsType.MBoxOut;
                case "MBOXIN":
                case "BOOTMBOXIN":
                    return SyncManagerSettingsType.MBoxIn;
                case "INPUTS":
                    return SyncManagerSettingsType.Inputs;
                case "OUTPUTS":
                    return SyncManagerSettingsType.Outputs;
            }

            throw new ArgumentException(
                string.Format(Localizable.StrUnknownFunction_0_ForSyncManagerSpecified_, functionName));
        }

        /// <summary>
        /// Converts one channel into an ENI PdoType, with addresses and entry indexes in ESI hex
        /// form and its fixed, mandatory and exclusion data. Every channel is converted, used or
        /// not; only used ones carry a sync manager.
        /// </summary>
        private static PdoType InitializePdo(PDOMapping channel)
        {
            PdoType result = new PdoType
            {
                Index = new PdoTypeIndex()
                {
                    Value =
                        Device.EcHexToEsiHex(channel.AddressEffective)
                },
                Name = new NameType[]{
                    new NameType(){
                        // PredefinedName wins when set, otherwise the displayed name is written.
                        Value = 
                            !String.IsNullOrEmpty(channel.PredefinedName) ?
                            channel.PredefinedName :
                            channel.DisplayName,
                        LcId = "1033"
                    }
                },
                Exclude =
                    channel.HasMutuallyExclusiveChannels ?
                        channel.ExcludedBy.Select(ch =>
                            new PdoTypeExclude()
                            {
                                Value = Device.EcHexToEsiHex(ch.AddressEffective)
                            }).ToArray() :
                        null,
                Fixed = channel.IsFixed,
                FixedSpecified = true,
                Mandatory = channel.IsMandatory,
                Entry = channel.Entries.Select(pdo => new PdoTypeEntry
                {
                    Index = new EntryTypeIndex()
                    {
                        Value = Device.EcHexToEsiHex(pdo.IndexEffective),
                    },
                    SubIndex = pdo.SubIndex,
                    BitLen = (int)Device.ParseHexDecValue(pdo.BitLenRemote),
                    Name = new NameType[]{
                        new NameType(){
                            Value = pdo.Name,
                            LcId = "1033"
                        }
                    },
                    DataType = new EntryTypeDataType()
                    {
                        Value = pdo.DataType
                    },
                }).ToArray(),
            };

            // Leaving Sm unspecified marks the channel as unselected; InitDeviceFromSlaveConfig
            // checks SmSpecified to decide which channels to mark used on load.
            if (channel.IsUsed) {
                result.Sm = channel.SyncManager;
                result.SmSpecified = true;
            }
            else {
                result.SmSpecified = false;
            }

            return result;
        }
        /// <summary>
        /// Maps a CoE init command to its ENI form; Fixed is true for any command not created by
        /// the user, and Ccs and Timeout are fixed at 1 and 0. Transition is a comma-separated
        /// list; each item is parsed as a number, converted to the ESI transition name and parsed
        /// into TransitionType, so Enum.Parse throws when a converted name is not a member.
        /// </summary>
        private static EtherCATConfigConfigSlaveMailboxCoEInitCmd CreateCoECmd(InitCmd_CoE cmd)
        {
            return new EtherCATConfigConfigSlaveMailboxCoEInitCmd
            {
                Fixed = (cmd.Origin != InitCmdOrigin.User),
                FixedSpecified = true,
                Index = (int)Device.ParseHexDecValue(cmd.Index),
                SubIndex = (int)Device.ParseHexDecValue(cmd.SubIndex),
                Data = Device.StringToByteArr(cmd.Data, true),
                Ccs = 1,
                Timeout = 0,
                Comment = cmd.Comment,
                Transition = StringToEnumerableReader.TryRead(
                        cmd.Transition, ',',
                        s => (TransitionType)Enum.Parse(typeof(TransitionType),
                            Device.EcTransitionToEsiTransition((int)Device.ParseHexDecValue(s))))
                        .ToArray()
            };
        }

        /// <summary>
        /// Recalculates the station address only on request, which needs a master, and always
        /// rebuilds the init commands; the device-modified handler passes false so the address is
        /// kept.
        /// </summary>
        public void UpdateAutoProperties(bool updatePhysicalAddress)
        {
            if (updatePhysicalAddress)
            {
                PhysAddr = _master.CalculatePhysAddress(this);
            }
            RegenerateInitCommands();
        }

        /// <summary>
        /// Forward conversion: attaches the device and builds a complete new config from it, then
        /// hands that config to Load.
        /// </summary>
        private void InitSlaveConfigFromDevice(Device device)
        {
            // Reentry guard: skipped while the reverse conversion is running.
            if (_initDeviceFromSlaveConfig)
            {
                return;
            }
            // Cleared in finally, so an exception during the build does not leave the reverse
            // conversion blocked.
            _initSlaveConfigFromDevice = true;
            try
            {

                //BEGIN INIT DEVICE
                SetDevice(device);

                // Rx first, then Tx, the same order InitDeviceFromSlaveConfig uses.
                _pdoAssignments.Clear();

                if (_device != null) {
                    if (_device.RxPDO != null) {
                        _pdoAssignments.Add(_device.RxPDO);
                    }
                    if (_device.TxPDO != null) {
                        _pdoAssignments.Add(_device.TxPDO);
                    }
                }
                NotifyPropertyChanged("Device");

                // A fresh object rather than edits to _config, so anything not set below, such as
                // InitCmds, is absent until Save fills it.
                EtherCATConfigConfigSlave config = new EtherCATConfigConfigSlave();
                // Name is the bracketed slave type followed by the product name, e.g. type "Drive"
                // and name "X" give "[Drive]X"; InitDeviceFromSlaveConfig reads the bracketed part
                // back. AutoIncAddr is the negated position, e.g. -3 for position 3.
                // Identification is written only when both Ado and AdoValue are non-blank. The
                // device and master must be non-null here.
                config.Info = new EtherCATConfigConfigSlaveInfo()
                {
                    Name = string.Format("[{0}]{1}", _device.SlaveType, DisplayName),
                    AutoIncAddr = -_master.GetIndexOf(this),
                    PhysAddr = PhysAddr,
                    VendorId = VendorId,
                    ProductCode = ProductCode,
                    RevisionNo = RevisionNo,
                    Physics = Physics,
                    Identification =
                        String.IsNullOrWhiteSpace(Ado) || String.IsNullOrWhiteSpace(AdoValue) ?
                            null :
                        new EtherCATConfigConfigSlaveInfoIdentification()
                        {
                            Ado = Ado,
                            Value = AdoValue
                        },
                    SerialNo = SerialNo
                };

                // Counts all channels, used or not, because each one becomes a PdoType item.
                // Example: 4 Tx and 3 Rx channels give 7 items, Tx in slots 0–3 and Rx in slots
                // 4–6.
                int processDataCount =
                    (device.TxPDO != null ? device.TxPDO.Channels.Count() : 0) +
                    (device.RxPDO != null ? device.RxPDO.Channels.Count() : 0);

                if (processDataCount > 0)
                {
                    config.ProcessData =
                        new EtherCATConfigConfigSlaveProcessData();

                    // OUTPUTS sync managers get the RxPDO channels and INPUTS ones the TxPDO
                    // channels; the effect is the Sm slot InitializeSyncManager writes into
                    // ProcessData.
                    foreach (SyncManager sm in device.SyncManagers.Where(
                        s => string.Equals(s.Function, "OUTPUTS", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        InitializeSyncManager(config.ProcessData, sm, device.RxPDO);
                    }
                    foreach (SyncManager sm in device.SyncManagers.Where(
                        s => string.Equals(s.Function, "INPUTS", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        InitializeSyncManager(config.ProcessData, sm, device.TxPDO);
                    }

                    config.ProcessData.Items =
                        new PdoType[processDataCount];
                    config.ProcessData.ItemsElementName =
                        new ItemsChoiceType1[processDataCount];

                    int currentDataIndex = 0;

                    if (device.TxPDO != null)
                    {
                        List<EtherCATConfigConfigSlaveProcessDataRecv> input =
                            new List<EtherCATConfigConfigSlaveProcessDataRecv>();

                        // Input bit offsets start where the master places this slave's inputs
                        // (false selects inputs) and advance contiguously per sync manager.
                        int bitsUntilNow = this.Master.GetProcessDataOffsetFor(this, false);
                        // Adds one Recv block for each sync manager, in device order, whose used
                        // Tx channels have a nonzero total length. Example: offset 32 and channels
                        // of 16 and 8 bits on SM 3 give BitStart 32 and BitLength 24, and the next
                        // block would start at 56.
                        foreach (SyncManager sm in device.SyncManagers)
                        {
                            int currentSyncManagerBits = 0;
                            foreach (PDOMapping ch in device.TxPDO.Channels)
                            {
                                if (ch.IsUsed && ch.SyncManager == sm.Index)
                                {
                                    currentSyncManagerBits += ch.BitLengthLocal;
                                }
                            }
                            if (currentSyncManagerBits > 0)
                            {
                                input.Add(new EtherCATConfigConfigSlaveProcessDataRecv
                                {
                                    BitStart = bitsUntilNow,
                                    BitLength = currentSyncManagerBits
                                });
                                bitsUntilNow += currentSyncManagerBits;
                            }
                        }

                        // Recv stays null when no Tx channel is used.
                        if (input.Any())
                        {
                            config.ProcessData.Recv = input.ToArray();
                        }

                        // Tx items fill the array first; currentDataIndex carries over so Rx items
                        // follow them.
                        foreach (PDOMapping ch in device.TxPDO.Channels)
                        {
                            config.ProcessData.Items[currentDataIndex] = InitializePdo(ch);
                            config.ProcessData.ItemsElementName[currentDataIndex] = ItemsChoiceType1.TxPdo;

                            currentDataIndex++;
                        }
                    }

                    if (device.RxPDO != null)
                    {
                        List<EtherCATConfigConfigSlaveProcessDataSend> output =
                            new List<EtherCATConfigConfigSlaveProcessDataSend>();

                        // Outputs: same block scheme as the inputs above, with the master's output
                        // offset (true) and Send blocks.
                        int bitsUntilNow = this.Master.GetProcessDataOffsetFor(this, true);
                        foreach (SyncManager sm in device.SyncManagers)
                        {
                            int currentSyncManagerBits = 0;
                            foreach (PDOMapping ch in device.RxPDO.Channels)
                            {
                                if (ch.IsUsed && ch.SyncManager == sm.Index)
                                {
                                    currentSyncManagerBits += ch.BitLengthLocal;
                                }
                            }
                            if (currentSyncManagerBits > 0)
                            {
                                output.Add(new EtherCATConfigConfigSlaveProcessDataSend
                                {
                                    BitStart = bitsUntilNow,
                                    BitLength = currentSyncManagerBits
                                });
                                bitsUntilNow += currentSyncManagerBits;
                            }
                        }

                        if (output.Any())
                        {
                            config.ProcessData.Send = output.ToArray();
                        }

                        foreach (PDOMapping ch in device.RxPDO.Channels)
                        {
                            config.ProcessData.Items[currentDataIndex] = InitializePdo(ch);
                            config.ProcessData.ItemsElementName[currentDataIndex] = ItemsChoiceType1.RxPdo;

                            currentDataIndex++;
                        }
                    }
                }

                // Only the first MBOXOUT and MBOXIN are taken, matched case-insensitively; the
                // boot variants do not match this comparison.
                SyncManager mBoxOut = device.SyncManagers.FirstOrDefault(
                    sm => string.Equals(sm.Function, "MBOXOUT", StringComparison.InvariantCultureIgnoreCase));

                SyncManager mBoxIn = device.SyncManagers.FirstOrDefault(
                    sm => string.Equals(sm.Function, "MBOXIN", StringComparison.InvariantCultureIgnoreCase));

                // Mailbox is written when either mailbox sync manager exists and is set to null
                // otherwise.
                if (mBoxOut != null || mBoxIn != null)
                {
                    // Protocols come from the device's comma-separated list, each parsed into the
                    // enum; if TryRead yields null, the array stays null.
                    config.Mailbox = new EtherCATConfigConfigSlaveMailbox()
                    {
                        DataLinkLayer = device.IsDataLinkLayer,
                        DataLinkLayerSpecified = true,
                        Protocol = StringToEnumerableReader
                            .TryRead(device.MboxProtocols, ',', s => (EtherCATConfigConfigSlaveMailboxProtocol)Enum.Parse(
                                typeof(EtherCATConfigConfigSlaveMailboxProtocol), s))?
                            .ToArray()
                    };
                    if (mBoxOut != null)
                    {
                        config.Mailbox.Send = new MailboxSendInfoType
                        {
                            Start = (int)Device.ParseHexDecValue(mBoxOut.Startaddress),
                            Length = (int)Device.ParseHexDecValue(mBoxOut.Size)
                        };
                    }
                    // The status bit address is taken from the master and flagged as specified
                    // only when the device has a mailbox FMMU; otherwise it is 0 and omitted.
                    if (mBoxIn != null)
                    {
                        config.Mailbox.Recv = new MailboxRecvInfoType
                        {
                            Start = (int)Device.ParseHexDecValue(mBoxIn.Startaddress),
                            Length = (int)Device.ParseHexDecValue(mBoxIn.Size),
                            StatusBitAddr = (this.Device.HasMailboxFmmu ? this.Master.GetStatusBitOffsetOf(this) : 0),
                            StatusBitAddrSpecified = this.Device.HasMailboxFmmu
                        };
                    }
                    // The bootstrap mailbox reuses the normal mailbox addresses and lengths and is
                    // written only when both directions exist.
                    if (mBoxOut != null && mBoxIn != null)
                    {
                        config.Mailbox.BootStrap =
                            new EtherCATConfigConfigSlaveMailboxBootStrap
                            {
                                Send = new MailboxSendInfoType
                                {
                                    Start = (int)Device.ParseHexDecValue(mBoxOut.Startaddress),
                                    Length = (int)Device.ParseHexDecValue(mBoxOut.Size)
                                },
                                Recv = new MailboxRecvInfoType
                                {
                                    Start = (int)Device.ParseHexDecValue(mBoxIn.Startaddress),
                                    Length = (int)Device.ParseHexDecValue(mBoxIn.Size)
                                }
                            };
                    }
                    // CoE init commands and the profile number are written only with an input
                    // mailbox and at least one CoE command on the device.
                    if (mBoxIn != null && device.InitCmds.OfType<InitCmd_CoE>().Any())
                    {
                        config.Mailbox.CoE = new EtherCATConfigConfigSlaveMailboxCoE()
                        {
                            InitCmds = device.InitCmds
                                .OfType<InitCmd_CoE>()
                                .Select(cmd => CreateCoECmd(cmd))
                                .ToArray(),
                            Profile = new ProfileType()
                            {
                                ChannelInfo = new ProfileTypeChannelInfo[]
                                {
                                    new ProfileTypeChannelInfo()
                                    {
                                        ProfileNo = device.DeviceProfileNo
                                    }
                                }
                            }
                        };
                    }
                }
                else
                {
                    config.Mailbox = null;
                }

                // Written only when attached; Selected "1" is what InitDeviceFromSlaveConfig
                // searches for. The port char, e.g. 'B', is parsed by its name "B" into the port
                // enum.
                if (PreviousDevice != null && PreviousPort != ' ') {
                    config.PreviousPort = new EtherCATConfigConfigSlavePreviousPort[]{
                        new EtherCATConfigConfigSlavePreviousPort {
                            Selected = "1",
                            Port = (EtherCATConfigConfigSlavePreviousPortPort)Enum.Parse(
                                typeof(EtherCATConfigConfigSlavePreviousPortPort), PreviousPort.ToString()),
                            PhysAddr = PreviousDevice.PhysAddr,
                            PhysAddrSpecified = true
                        }
                    };
                }

                // DC data is written only when a DC mode is selected and that mode uses DC; the
                // cycle and shift times are computed against the master and truncated to int.
                if (device.DCSettings != null && device.DCSettings.SelectedMode != null &&
                    device.DCSettings.SelectedMode.IsDCUsed)
                {
                    config.DC = new EtherCATConfigConfigSlaveDC()
                    {

                        PotentialReferenceClock =
                            device.DCSettings.PotentialReferenceClock ? "1" : "0",
                        PotentialReferenceClockSpecified = true,
                        ReferenceClock =
                            device.DCSettings.IsReferenceClock ? "1" : "0",
                        ReferenceClockSpecified = true,
                        CycleTime0 =
                            (int)device.DCSettings.SelectedMode.CalculateSync0CycleTime(this.Master),
                        CycleTime0Specified = true,
                        CycleTime1 =
                            (int)device.DCSettings.SelectedMode.CalculateSync1CycleTime(this.Master),
                        CycleTime1Specified = true,
                        ShiftTime =
                            (int)device.DCSettings.SelectedMode.CalculateSync0ShiftTime(this.Master),
                        ShiftTimeSpecified = true
                    };
                }

                // With the forward flag still set, Load skips rebuilding the device, so it only
                // takes the config, rechecks errors and clears IsModified.
                Load(config);

            }
            finally
            {
                _initSlaveConfigFromDevice = false;
            }

        }

        /// <summary>
        /// Moves both event subscriptions from the old device and its DC settings to the new one,
        /// so only the current device drives this slave.
        /// </summary>
        private void SetDevice(Device device)
        {
            if (_device != null) {
                _device.PropertyChanged -= OnDevicePropertyChanged;
                if (_device.DCSettings != null)
                {
                    _device.DCSettings.PropertyChanged -= OnDeviceDCSettingsChanged;
                }
            }
            _device = device;
            if (_device != null) {
                _device.PropertyChanged += OnDevicePropertyChanged;
                if (_device.DCSettings != null)
                {
                    _device.DCSettings.PropertyChanged += OnDeviceDCSettingsChanged;
                }
            }
        }

        /// <summary>
        /// When this device becomes reference clock, the flag is cleared on each other slave's
        /// device, leaving this one as the only one set. Clearing fires those slaves' handlers with
        /// a false value, which this condition ignores, so nothing cascades.
        /// </summary>
        private void OnDeviceDCSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsReferenceClock" && _device.DCSettings != null && 
                _device.DCSettings.IsReferenceClock)
            {
                 foreach (Slave slave in Master.Slaves) {
                        if (slave != this && slave.Device != null && slave.Device.DCSettings != null)
                        {
                            slave.Device.DCSettings.IsReferenceClock = false;
                        }
                    }
            }
        }

        /// <summary>
        /// Passes device modification on to this slave's own listeners; when the device turns
        /// modified, the init commands are rebuilt but the address is kept.
        /// </summary>
        private void OnDevicePropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModified")
            {
                // Notify about modification changes
                NotifyPropertyChanged("IsModified");
                if (IsModified)
                {
                    UpdateAutoProperties(false);
                }
            }
        }

        /// <summary>
        /// Reverse conversion: finds the catalogue device for the saved config and restores
        /// modules, PDO selection and entries, DC mode, address and the upstream link.
        /// </summary>
        private void InitDeviceFromSlaveConfig()
        {
            // Reentry guard: skipped while the forward conversion is running.
            if (_initSlaveConfigFromDevice)
            {
                return;
            }
            _initDeviceFromSlaveConfig = true;
            try
            {
                // Revision is used as an upper bound. The newest catalogue revision not above the
                // saved one is picked; the first VID/PID match found is kept, even if it is newer,
                // only when no revision fits.
                uint vid = (uint)_config.Info.VendorId;
                // Example for the rule above: saved revision 5 and catalogue revisions 7, 3, 4, 6
                // in that order. 7 is taken as the first match, 3 replaces it because 7 is above
                // 5, 4 replaces 3 as the newer one that fits, and 6 is skipped, so 4 is used. With
                // only 7 and 8, 7 stays.
                uint pid = (uint)_config.Info.ProductCode;
                int rev = _config.Info.RevisionNo;

                // Name "[Drive]X" yields "Drive"; a name without a leading bracket, or "[]X",
                // yields empty, and the catalogue slave type is kept.
                string typeFromName = string.Empty;
                if (!string.IsNullOrEmpty(_config.Info.Name) && _config.Info.Name.StartsWith("["))
                {
                    int typeEnd = _config.Info.Name.IndexOf("]");
                    if (typeEnd != -1)
                    {
                        typeFromName = _config.Info.Name.Substring(1, typeEnd - 1);
                    }
                }

                Device deviceOriginal = null;
                foreach (IEtherCATSlaveInformation sl in EtherCATSlaveInformationRegistry.SlaveInformation)
                {
                    foreach (Device candidate in sl.Devices)
                    {
                        if (Device.ParseHexDecValue(candidate.VendorID) == vid &&
                            Device.ParseHexDecValue(candidate.ProductCode) == pid)
                        {
                            // check if revision is ok or newer
                            if (deviceOriginal == null ||
                                (Device.ParseHexDecValue(candidate.Revision) <= rev &&
                                 (Device.ParseHexDecValue(deviceOriginal.Revision) > rev ||
                                  Device.ParseHexDecValue(deviceOriginal.Revision) < Device.ParseHexDecValue(candidate.Revision))))
                            {
                                deviceOriginal = candidate;
                            }
                        }
                    }
                }
                // No matching vendor and product in any registry entry throws; the finally block
                // still clears the flag and the exception reaches the caller of Load.
                if (deviceOriginal == null)
                {
                    throw new NotSupportedException(
                          String.Format(Localizable.StrNoESIFileForDevice_0_VID_0x_1_PID_0x_2_,
                              _config.Info.Name, vid, pid));
                }

                Device device = deviceOriginal.Clone(false, false);
                if (!string.IsNullOrEmpty(typeFromName))
                {
                    device.SlaveType = typeFromName;
                }

                //BEGIN INIT DEVICE
                SetDevice(device);
                if (_device != null) {
                    // The device receives the master's mapping factory and resource manager, so a
                    // master is required here.
                    _device.MappingFactory = _master.PdoMappingFactory;

                    _device.ResourceManager = _master.ResourceManager;
                }

                // For a modular device, the module list is read from the saved CoE init commands
                // at 0xF030: subindex 0 gives the count and subindexes 1..n give module ids. All
                // existing slots are removed, and one slot is added for each id that some slot
                // template supports. Example: count 2 with ids A and B, where only A is in a
                // template, gives one slot holding A.
                if (_device.IsModular)
                {
                    if (_config?.Mailbox?.CoE?.InitCmds != null)
                    {
                        // Try to detect configured SLOTS and map corresponding modules
                        ENISlaveDeviceCatalog catalog = new ENISlaveDeviceCatalog(_config?.Mailbox?.CoE?.InitCmds);

                        // Get total number of modules
                        ushort numberOfModules = (ushort)HexStringConverter.ConvertStringToValue(catalog.ReadAddress(0xF030, 0x0, null), typeof(ushort), true);

                        // iterate modules and generate module name
                        List<uint> modules = new List<uint>();
                        for (int i = 0; i < numberOfModules; i++)
                        {
                            uint moduleId = (uint)HexStringConverter.ConvertStringToValue(catalog.ReadAddress(0xF030, i + 1, null), typeof(uint), true);
                            modules.Add(moduleId);
                        }

                        // clear defaults
                        while (device.Slots.Count > 0)
                        {
                            device.Slots.Remove(Device.Slots.Last());
                        }

                        // cleared all default slots. Adding/assigning the detected slots here.
                        foreach (uint moduleId in modules)
                        {
                            // find template slot that support this module
                            SlotTemplate template = device.SlotTemplates.FirstOrDefault(s => s.Modules.FirstOrDefault(m => m.Address == moduleId) != null);

                            if (template != null)
                            {
                                device.Slots.Add(new Slot(template, device));
                                device.Slots.Last().Module = template.Modules.FirstOrDefault(m => m.Address == moduleId);
                            }
                        }
                    }
                }

                // Rebuilt after the slot changes above, Rx first and then Tx as in the forward
                // conversion.
                _pdoAssignments.Clear();
                if (_device != null) {
                    if (_device.RxPDO != null) {
                        _pdoAssignments.Add(_device.RxPDO);
                    }
                    if (_device.TxPDO != null) {
                        _pdoAssignments.Add(_device.TxPDO);
                    }
                }

                // De-Select all PDOs first
                if (_device.RxPDO != null) {
                    foreach (PDOMapping ch in _device.RxPDO.Channels) {
                        ch.IsUsed = false;
                    }
                }
                if (_device.TxPDO != null) {
                    foreach (PDOMapping ch in _device.TxPDO.Channels) {
                        ch.IsUsed = false;
                    }
                }

                // Check which PDOs are used
                if (_config.ProcessData?.Items != null)
                {
                    // Items and ItemsElementName are paired by index; RxPdo items go to Rx
                    // channels and every other kind to Tx. Only items with a specified,
                    // non-negative Sm are marked used, matching what InitializePdo writes. The
                    // channel is found by comparing parsed addresses, and items without a matching
                    // channel are ignored.
                    for (int i = 0; i < _config.ProcessData.Items.Length; ++i) {
                        if (_config.ProcessData.ItemsElementName[i] == ItemsChoiceType1.RxPdo) {
                            if (_config.ProcessData.Items[i].Sm >= 0 &&
                               _config.ProcessData.Items[i].SmSpecified) {
                                PDOMapping ch = _device.RxPDO.Channels.FirstOrDefault(
                                    pdoCh => Device.ParseHexDecValue(pdoCh.AddressEffective) == Device.ParseHexDecValue(_config.ProcessData.Items[i].Index.Value));
                                if (ch != null) {
                                    ch.IsUsed = true;
                                    ch.SyncManager = _config.ProcessData.Items[i].Sm;
                                    // Restores the sync manager and the saved entry list onto the
                                    // matched channel.
                                    UpdateSelectedPdos(_config.ProcessData.Items[i].Entry, ch);
                                }
                            }
                        }
                        else {
                            if (_config.ProcessData.Items[i].Sm >= 0 &&
                               _config.ProcessData.Items[i].SmSpecified) {
                                PDOMapping ch = _device.TxPDO.Channels.FirstOrDefault(
                                    pdoCh => Device.ParseHexDecValue(pdoCh.AddressEffective) == Device.ParseHexDecValue(_config.ProcessData.Items[i].Index.Value));
                                if (ch != null) {
                                    ch.IsUsed = true;
                                    ch.SyncManager = _config.ProcessData.Items[i].Sm;
                                    UpdateSelectedPdos(_config.ProcessData.Items[i].Entry, ch);
                                }
                            }
                        }
                    }
                }


                // The DC mode is identified by the value written at 0x980 during the PS
                // transition. The first two data bytes are read as Int16 with BitConverter, and a
                // later matching command overwrites an earlier one.
                int? assignActivateDC = null;
                if (_config.InitCmds != null)
                {
                    foreach (ECatCmdType cmd in _config.InitCmds)
                    {
                        if (InitCommand.GetADO(cmd) == 0x980 &&
                            cmd.Item is byte[] val &&
                            cmd.Transition.Contains(TransitionType.PS))
                        {
                            assignActivateDC = BitConverter.ToInt16(val, 0);
                        }
                    }
                }

                if (_device.DCSettings != null)
                {
                    // Reset first, so the mode stays null when no command or no supported mode
                    // matches; the forward conversion then writes no DC section.
                    _device.DCSettings.SelectedMode = null;
                    if (assignActivateDC != null)
                    {
                        foreach (DCMode dcMode in _device.SupportedDCModes)
                        {
                            if (dcMode.AssignActivate == assignActivateDC)
                            {
                                _device.DCSettings.SelectedMode = dcMode;
                                break;
                            }
                        }
                    }
                    if (_config.DC != null)
                    {
                        _device.DCSettings.IsReferenceClock =
                            Device.BoolIntParse(_config.DC.ReferenceClock);
                    }
                }

                // Uses the saved address when Info exists, else asks the master; the setter marks
                // the slave modified, which Load clears afterwards.
                PhysAddr = _config.Info?.PhysAddr ?? _master.CalculatePhysAddress(this);
                
                // Reattaches below the slave whose address the selected previous port names, via
                // the first character of the port name. If no slave in the master has that address
                // yet, the link stays unset. An Attach failure is recorded as an error instead of
                // aborting the load.
                if (_config.PreviousPort != null) {
                    EtherCATConfigConfigSlavePreviousPort selectedPort =
                        _config.PreviousPort.FirstOrDefault(p => p.Selected == "1");

                    if (selectedPort != null) {
                        Slave associatedSlave = _master.Slaves.FirstOrDefault(s => s.PhysAddr == selectedPort.PhysAddr);
                        if (associatedSlave != null) {
                            try
                            {
                                associatedSlave.Attach(this, selectedPort.Port.ToString()[0]);
                            }
                            catch (Exception e)
                            {
                                RaiseError(e.Message, LogMessageType.Error);
                            }
                        }
                    }
                }

                RegenerateInitCommands();

                NotifyPropertyChanged("Device");
            }
            finally
            {
                _initDeviceFromSlaveConfig = false;
            }
        }



        /// <summary>
        /// Fixed channels keep their catalogue entries. Other channels lose all their entries and
        /// get one new entry per saved entry, or stay empty when src is null. In a slot, the slot's
        /// entry offset is subtracted from the parsed index, which is then stored as a decimal
        /// string. Example: a parsed index of 24592 and an offset of 16 give "24576".
        /// </summary>
        private static void UpdateSelectedPdos(PdoTypeEntry[] src, PDOMapping dst)
        {
            // Don't generate entries for fixed PDOs
            if (!dst.IsFixed) {
                while (dst.Entries.Any()) {
                    dst.Remove(dst.Entries.First());
                }

                bool isModularPdo = dst.Slot != null;

                if (src != null) {
                    for (int i = 0; i < src.Length; ++i) {
                        string index = RemoveSubIndexInfo(src[i].Index.Value);
                        if (isModularPdo)
                        {
                            index = 
                                (Device.ParseHexDecValue(index) - dst.Slot.SlotPdoEntryOffset).ToString();
                        }
                        Pdo pdo = new Pdo(
                            index,
                            src[i].SubIndex, 
                            src[i].BitLen.ToString(),
                            src[i].BitLen.ToString(),
                            Device.SelectTranslatedName(src[i].Name),
                            string.Empty,
                            src[i].DataType.Value,
                            string.Empty,
                            false,
                            dst);
                        dst.AddEntry(pdo);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts everything from the first colon, e.g. "6000:1" becomes "6000"; a string without a
        /// colon is returned unchanged.
        /// </summary>
        private static string RemoveSubIndexInfo(string index)
        {
            int pos = index.IndexOf(':');
            if (pos < 0) {
                return index;
            }
            else {
                return index.Substring(0, pos);
            }
        }

        /// <summary>
        /// Only Attach and Detach change it; listeners are notified only on a real change.
        /// </summary>
        public char PreviousPort
        {
            get { return _previousPort; }
            private set
            {
                if (_previousPort != value)
                {
                    _previousPort = value;
                    NotifyPropertyChanged("PreviousPort");
                }
            }
        }

        /// <summary>
        /// Set by the upstream slave's Attach and cleared by Detach; notifies only on change.
        /// </summary>
        public Slave PreviousDevice
        {
            get { return _previousSlave; }
            private set
            {
                if (_previousSlave != value)
                {
                    _previousSlave = value;
                    NotifyPropertyChanged("PreviousDevice");
                }
            }
        }

        /// <summary>
        /// Raised after every Attach and Detach, including a Detach of a slave that had no upstream
        /// link.
        /// </summary>
        public event EventHandler DeviceAttached;

        private void RaiseAttached()
        {
            if (DeviceAttached != null)
            {
                DeviceAttached(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears whichever port of the upstream slave points here and resets this slave's own
        /// link. With wholeBranch true, children stay attached, so the branch moves as a unit. With
        /// false, each direct child is also cut off from this slave, but keeps its own subtree
        /// because it is detached with true.
        /// </summary>
        public void Detach(bool wholeBranch)
        {
            if (PreviousDevice != null)
            {
                if (PreviousDevice._portB == this)
                {
                    PreviousDevice._portB = null;
                }
                if (PreviousDevice._portC == this)
                {
                    PreviousDevice._portC = null;
                }
                if (PreviousDevice._portD == this)
                {
                    PreviousDevice._portD = null;
                }
            }

            PreviousPort = ' ';
            PreviousDevice = null;

            if (!wholeBranch)
            {
                if (PortBLink != null)
                {
                    PortBLink.Detach(true);
                }
                if (PortCLink != null)
                {
                    PortCLink.Detach(true);
                }
                if (PortDLink != null)
                {
                    PortDLink.Detach(true);
                }
            }

            RaiseAttached();
        }

        /// <summary>
        /// Downstream links, set by Attach on this slave and cleared by the child's Detach.
        /// </summary>
        private Slave _portB;
        public Slave PortBLink { get { return _portB; } }
        private Slave _portC;
        public Slave PortCLink { get { return _portC; } }
        private Slave _portD;
        public Slave PortDLink { get { return _portD; } }
        /// <summary>
        /// Links device below this slave on port B, C or D. It requires the device to have port A,
        /// to have no upstream slave, to match the physics of the chosen port, and the port to be
        /// free. Any failed check throws InvalidOperationException before anything changes. A port
        /// char other than B, C or D links nothing but still raises DeviceAttached.
        /// </summary>
        public void Attach(Slave device, char port)
        {
            if (device.Device.Ports.A == null)
            {
                throw new InvalidOperationException("Device does not main port.");
            }

            if (device.PreviousDevice != null)
            {
                throw new InvalidOperationException(
                    "Trying to attach a device already connected to another device.");
            }

            switch (port)
            {
                case 'B':
                    if (device.Device.Ports.A.Physics != Device.Ports.B.Physics)
                    {
                        throw new InvalidOperationException("Mismatching ports.");
                    }
                    if (_portB != null)
                    {
                        throw new InvalidOperationException(
                            "Another device already attached on port B.");
                    }
                    _portB = device;
                    if (device != null)
                    {
                        device.PreviousPort = port;
                        device.PreviousDevice = this;
                    }
                    break;
                case 'C':
                    if (device.Device.Ports.A.Physics != Device.Ports.C.Physics)
                    {
                        throw new InvalidOperationException("Mismatching ports.");
                    }
                    if (_portC != null)
                    {
                        throw new InvalidOperationException(
                            "Another device already attached on port C.");
                    }
                    _portC = device;
                    if (device != null)
                    {
                        device.PreviousPort = port;
                        device.PreviousDevice = this;
                    }
                    break;
                case 'D':
                    if (device.Device.Ports.A.Physics != Device.Ports.D.Physics)
                    {
                        throw new InvalidOperationException("Mismatching ports.");
                    }
                    if (_portD != null)
                    {
                        throw new InvalidOperationException(
                            "Another device already attached on port D.");
                    }
                    _portD = device;
                    if (device != null)
                    {
                        device.PreviousPort = port;
                        device.PreviousDevice = this;
                    }
                    break;
            }

            RaiseAttached();
        }


        /// <summary>
        /// Depth-first, pre-order walk: visits current and then its B, C and D subtrees, passing
        /// the port each node was reached by. The caller supplies the port for the root. A false
        /// from the callback stops the whole walk and returns false. Example: root with B→X and
        /// C→Y, and X with B→Z, visits root, X, Z, Y.
        /// </summary>
        public static bool TraverseTopology(Slave current, char previousPort,
            Func<Slave, char, bool> nodeTraversal)
        {
            if (!nodeTraversal(current, previousPort))
            {
                return false;
            }

            if (current.PortBLink != null)
            {
                if (!TraverseTopology(current.PortBLink, 'B', nodeTraversal))
                {
                    return false;
                }
            }
            if (current.PortCLink != null)
            {
                if (!TraverseTopology(current.PortCLink, 'C', nodeTraversal))
                {
                    return false;
                }
            }
            if (current.PortDLink != null)
            {
                if (!TraverseTopology(current.PortDLink, 'D', nodeTraversal))
                {
                    return false;
                }
            }

            return true;
        }

        public Master Master {
            get {
                return _master;
            }
        }
        public string NodeName
        {
            // Built from the slave's position, e.g. "NODE2" at index 2; needs a master.
            get { return  String.Format("NODE{0}", _master.GetIndexOf(this)); }
        }
        public string DisplayName
        {
            // Null when no device is set.
            get { return _device?.ProductName; }
        }
        public int VendorId
        {
            // The numeric ids are parsed from the device's strings and cast to int.
            get { return (int)Device.ParseHexDecValue(_device?.VendorID); }
        }
        public int ProductCode
        {
            get { return (int)Device.ParseHexDecValue(_device?.ProductCode); }
        }
        public int RevisionNo
        {
            get { return (int)Device.ParseHexDecValue(_device?.Revision); }
        }
        public string Physics
        {
            get { return _device?.Ports.Configuration; }
        }
        public IEnumerable<PDOAssignment> PDOAssignments
        {
            get { return _pdoAssignments; }
        }
        public Device Device
        {
            get { return _device; }
        }
        public System.Windows.Media.ImageSource DeviceIcon
        {
            get {
                return _device?.ProductImage;
            }
        }
        /// <summary>
        /// Modified if either the device or the base element is. The setter acts only when the
        /// combined value differs: setting true while only the device is modified leaves the base
        /// flag unchanged, while setting false clears both.
        /// </summary>
        public override bool IsModified
        {
            get {
                return (_device != null && _device.IsModified) || base.IsModified;
            }
            set {
                if (value != IsModified)
                {
                    if (_device != null)
                    {
                        _device.IsModified = value;
                    }
                    base.IsModified = value;
                }
            }
        }
        public int PhysAddr
        {
            get { return _physicalAddress; }
            set
            {
                // A change marks the slave modified and rechecks errors, so duplicate addresses
                // show up at once.
                if (PhysAddr != value)
                {
                    _physicalAddress = value;
                    IsModified = true;
                    CheckForErrors();
                    NotifyPropertyChanged("PhysAddr");
                }
            }
        }
        public int AutoIncAddr
        {
            // Negated position, e.g. -3 at index 3; without a master it reads -1.
            get { return -1 * (_master?.GetIndexOf(this) ?? 1); }
        }
        /// <summary>
        /// Reads empty when no identification exists; a non-empty value creates the identification
        /// object on demand.
        /// </summary>
        public string Ado
        {
            get { return _config?.Info?.Identification?.Ado ?? string.Empty; }
            set
            {
                if (Ado != value)
                {
                    if (!string.IsNullOrEmpty(value) && _config.Info.Identification == null)
                    {
                        _config.Info.Identification = new EtherCATConfigConfigSlaveInfoIdentification();
                    }
                    _config.Info.Identification.Ado = value;
                    IsModified = true;
                    NotifyPropertyChanged("Ado");
                }
            }
        }
        /// <summary>
        /// Same on-demand identification handling as Ado.
        /// </summary>
        public string AdoValue
        {
            get { return _config?.Info?.Identification?.Value ?? string.Empty; }
            set
            {
                if (AdoValue != value)
                {
                    if (!string.IsNullOrEmpty(value) && _config.Info.Identification == null)
                    {
                        _config.Info.Identification = new EtherCATConfigConfigSlaveInfoIdentification();
                    }
                    _config.Info.Identification.Value = value;
                    IsModified = true;
                    NotifyPropertyChanged("AdoValue");
                }
            }
        }
        /// <summary>
        /// Reads 0 without Info; setting a new value creates Info first when it is missing.
        /// </summary>
        public int SerialNo
        {
            get { return _config?.Info?.SerialNo ?? 0; }
            set
            {
                if (SerialNo != value)
                {
                    if (_config.Info == null)
                    {
                        _config.Info = new EtherCATConfigConfigSlaveInfo();
                    }
                    _config.Info.SerialNo = value;
                    IsModified = true;
                    NotifyPropertyChanged("SerialNo");
                }
            }
        }

        public IEnumerable<InitCommand> InitCommands
        {
            get { return _initCommands; }
        }

        /// <summary>
        /// Replaces the whole list with what the template generates for this slave's current state,
        /// so the commands follow address or device changes.
        /// </summary>
        private void RegenerateInitCommands()
        {
            _initCommands.Clear();
            _initCommands.AddRange(InitCommandsTemplate.GenerateInitCommandsFor(this));
        }

    }







}
