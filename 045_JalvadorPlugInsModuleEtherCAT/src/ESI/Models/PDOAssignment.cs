using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.ESI.Models;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    /// <summary>
    /// This manages the PDO channels for one direction and regenerates the device's PDO startup
    /// commands whenever the selection changes.
    /// </summary>
    public class PDOAssignment : BaseLib.NotifyPropertyChangedBase
    {
        public PDOAssignment(DeviceData device, string address, string name, string displayName, IEnumerable<PDOList> channels, IEnumerable<PDOConfig> knownPDO, IEnumerable<ObjectInfo> knownObjects, bool isRxPDO)
        {
            _device = device;
            IsRxPdo = isRxPDO;
            DisplayName = displayName;
            _address = address;
            _name = name;
            _knownPDO = knownPDO;
            _knownObjects = knownObjects;
            // ToArray throws on a null channels argument, so the null check that follows never
            // sees null.
            _channels = channels.ToArray();
            if (_channels != null)
            {
                // Each channel must be bound before IsUsed is set, because the IsUsed setter calls
                // back into this assignment.
                foreach (var ch in _channels)
                    ch.BindToManager(this);
                var firstChannel = _channels.FirstOrDefault();
                var mandatoryChannels = _channels.Where(ch => ch.IsMandatory);
                // With no mandatory channel, the first channel is switched on, and its IsUsed
                // setter rebuilds the process data. With mandatory channels, the rebuild is called
                // directly.
                if (!mandatoryChannels.Any())
                {
                    if (firstChannel != null)
                        firstChannel.IsUsed = true;
                }
                else
                    UpdateProcessData();
            }
        }

        private DeviceData _device;
        public bool IsRxPdo { get; private set; }
        public string DisplayName { get; private set; }

        private string _address = string.Empty;
        public string Address
        {
            get { return _address; }
            private set
            {
                if (_address != value)
                {
                    _address = value;
                    NotifyPropertyChanged("Address");
                }
            }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        // Holds a list of process data objects (not usable in mapping)
        private ObservableCollection<PDOEntry> _processData = new ObservableCollection<PDOEntry>();
        private PDOList[] _channels;
        private IEnumerable<PDOConfig> _knownPDO;
        private IEnumerable<ObjectInfo> _knownObjects;

        // Sub-Indexes
        public IEnumerable<PDOList> Channels { get { return _channels; } }

        // List of current process data with considering different usage (like optional/mandatory)
        public IEnumerable<PDOEntry> ProcessData { get { return _processData; } }

        // The is the same known pdo enum that is passed to in the ctor, i.e. it is input data
        public IEnumerable<PDOConfig> KnownPDO { get { return _knownPDO; } }

        // The is the same known object enum that is passed to in the ctor, i.e. it is input data
        public IEnumerable<ObjectInfo> KnownObjects { get { return _knownObjects; } }


        // Let's provide an occasion to update
        public void UpdateProcessData()
        {
            // The list is rebuilt from the channels that are in use, in channel order.
            _processData.Clear();

            // Generate the data structure that is needed by network part
            foreach (var list in Channels)
            {
                if (list.IsUsed)
                {
                    foreach (var entr in list.Entries)
                        _processData.Add(entr);
                }
            }
            // A trailing entry with no list is always appended, so the list is never empty, even
            // when no channel is in use.
            PDOEntry lastEntry = new PDOEntry((IPDOList)null);
            _processData.Add(lastEntry);
            lastEntry.UpdateIsLast();

            UpdateSDO();
        }

        private void UpdateSDO()
        {
            // Remove all PDO related InitCmds
            foreach (var cmd in _device.InitCmds.ToList())
            {
                var pdoCmd = cmd as InitCmd_CoE_PDO;
                if (pdoCmd != null && pdoCmd.IsRxPdo == IsRxPdo)
                    _device.InitCmds.Remove(pdoCmd);
            }

            // PDO_MAP:0 (primary index 1600 for RxPDO and 1a00 for TxPDO)
            //          |-------subindex 0 (no of PDO entries)
            //          |
            //          |-------subindex 1 (PDO entry 0; An index which can be mapped 16bit)
            // Note that 1A00:01 actually points to 6001:0401

            // Prepare new init commands.
            var List = new List<InitCmd>();
            // The order matters. Allocation is disabled first (assignment sub-index 0 set to 0),
            // then channels are cleared, filled and counted, and allocation is re-enabled last.
            List.Add(new InitCmd_CoE_PDO(Address, "0", "0", "1", IsRxPdo, null, "Stop PDO allocating function"));
            foreach (var ch in Channels)
            {
                // We do not need to dissable mandatory AND fixed PDO channels. They can use regardless. The other channels need to be disabled.
                if (!ch.IsMandatory || !ch.IsFixed)
                    List.Add(new InitCmd_CoE_PDO(ch.Address, "0", "0", "1", IsRxPdo, null, string.Format("Disable PDO mapping function for channel {0}", ch.Address)));
            }
            // usedCount is counted only by the mapping loop and is written in the final enable
            // command. For example, two used channels give "0x02".
            int usedCount = 0;
            int subIndex = 1;
            foreach (var channel in this.Channels)
            {
                if (channel.IsUsed)
                {
                    ++usedCount;
                    subIndex = 1;
                    foreach (var entr in channel.Entries)
                    {
                        // Fixed channels get no entry commands, but their sub-index still advances
                        // so that the entry count stays correct.
                        if (!channel.IsFixed)
                            List.Add(new InitCmd_CoE_PDO(channel.Address, subIndex.ToString(), string.Empty, string.Empty, IsRxPdo, entr, string.Format("Add {0} object to PDO", string.IsNullOrEmpty(entr.Name) ? entr.Address : entr.Name)));
                        ++subIndex;
                    }
                    // The count is the last sub-index written. For example, three entries give
                    // "0x03".
                    if (!channel.IsMandatory || !channel.IsFixed)
                        List.Add(new InitCmd_CoE_PDO(channel.Address, "0", string.Format("0x{0:X2}", subIndex - 1), "1", IsRxPdo, null, "Set number of entries"));
                }
            }

            // The assignment sub-indexes are renumbered from 1 over the used channels only.
            subIndex = 1;
            foreach (var ch in Channels)
            {
                if (ch.IsUsed)
                {
                    // Length "2" means each assignment slot holds the 16-bit channel index.
                    List.Add(new InitCmd_CoE_PDO(Address, subIndex.ToString(), ch.Address, "2", IsRxPdo, null, string.Format("Enable channel {0}", ch.Address)));
                    ++subIndex;
                }
            }
            // Enable it again!
            List.Add(new InitCmd_CoE_PDO(Address, "0", string.Format("0x{0:X2}", usedCount), "1", IsRxPdo, null, "Enable PDO allocation once again by setting the total number of channels"));
            // The list is reversed and then each command is inserted at 0, which keeps the build
            // order at the head of InitCmds, ahead of any other commands.
            List.Reverse();

            // Generate list of required SDO InitCmds
            foreach (var cmd in List)
                _device.InitCmds.Insert(0, cmd);
        }
    }
}
