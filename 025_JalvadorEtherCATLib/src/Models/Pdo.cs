/*
 * Models one process-data entry: an object index and subindex, remote and local bit lengths, a
 * name, a MapTo target name and an optional process-variable mapping, belonging to an IPDOList
 * owner. Changing Index or SubIndex looks the object up in the owner's device and controller
 * dictionaries to fill in length, name and MapTo, and may ask the owner's factory for a default
 * mapping. The owner is told about such changes through RaiseComplete, while bound views learn of
 * them through property-change notifications. The owner's slot index offset shifts the effective
 * index and address. An entry whose MapTo is NULL and that is its owner's last entry, or has no
 * owner, acts as an end marker that reports zero lengths and counts as configured.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.EtherCATLib.Properties;

namespace Jalvador.EtherCATLib.Models
{
    public class Pdo : NotifyPropertyChangedBase, IDisposable
    {
        private string _index = string.Empty;

        private string _subIndex = string.Empty;

        private string _bitLengthRemote = string.Empty;

        private string _bitLengthLocal = string.Empty;

        private string _name = string.Empty;

        private string _mapTo = string.Empty;

        private ProcessVariableMapping _processVariableMapping;

        private string _dataType = string.Empty;

        private string _flags = "0";

        private bool _isLast = false;

        private bool _isNULL = false;

        private IPDOList _config;

        /// <summary>
        /// When set, replaces the device-computed axis offset reported by AxisOffset.
        /// </summary>
        private int? _axisOffsetOverride = null;

        private string _mappingError = string.Empty;

        /// <summary>
        /// Remote bit length as given at construction; CheckForErrors compares it with the current
        /// remote length for read-only owners.
        /// </summary>
        private string _fixedBitLength = string.Empty;

        private bool _noSDO = false;

        /// <summary>
        /// Guards against re-entrant CheckForErrors calls, since setting MappingError or validating
        /// the mapping raises notifications that may call back in.
        /// </summary>
        private bool _isCheckingForErrors;

        /// <summary>
        /// MapTo value that marks a placeholder entry; compared ignoring case.
        /// </summary>
        public const string NULL = "NULL";


        public Pdo(string index, string subIndex, string bitLengthRemote, string bitLengthLocal, string name, string mapTo, string dataType, string flags, bool noSDO, IPDOList owner)
        {
            // The owner is stored first because the Index, SubIndex and MapTo setters below
            // already consult Config. Name and MapTo assigned afterwards from the arguments
            // replace whatever the Index lookup filled in, and the stored remote length is
            // overwritten directly.
            _config = owner;
            Index = index;
            SubIndex = subIndex;
            _bitLengthRemote = bitLengthRemote;
            _bitLengthLocal = bitLengthLocal;
            Name = name;
            MapTo = mapTo;
            DataType = dataType;
            _fixedBitLength = bitLengthRemote;
            _flags = flags;
            _noSDO = noSDO;
            if (_config != null)
            {
                if (_config.Entries is INotifyCollectionChanged)
                {
                    (_config.Entries as INotifyCollectionChanged).CollectionChanged += OnEntries_CollectionChanged;
                }
                _config.PropertyChanged += OnConfigPropertyChanged;
            }
            // Computes the NULL and last-entry flags once; from then on only MapTo changes and
            // changes to the owner's entries update them.
            UpdateIsNULL(MapTo);
            UpdateIsLast();
        }

        void OnConfigPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a slot-offset change matters here: the effective index, effective address and
            // axis offset all depend on it.
            if (e.PropertyName == "SlotIndexOffset")
            {
                NotifyPropertyChanged("IndexEffective");
                NotifyPropertyChanged("AddressEffective");
                NotifyPropertyChanged("AxisOffset");
            }
        }

        /// <summary>
        /// Placeholder entry: empty index and subindex, remote length "0", MapTo NULL and flags
        /// "0".
        /// </summary>
        public Pdo(IPDOList owner)
            : this(string.Empty, string.Empty, "0", string.Empty, string.Empty, NULL, string.Empty, "0", false, owner)
        {
           
        }

        /// <summary>
        /// Find receives this entry's CompareAddress against each candidate address and returns the
        /// match's position through index; null means no entry has this address.
        /// </summary>
        private ObjectEntry BinarySearch(IReadOnlyList<ObjectEntry> entries)
        {
            var index = -1;
            if(BinarySearch<ObjectEntry>.Find(entries, (e) => { return CompareAddress(e.Address); }, out index))
            {
                return entries[index];
            }
            return null;
        }

        /// <summary>
        /// Update BitLenRemote, Name and MapTo (only done when not already set)
        /// using the directory information
        /// if not found in the directory information, no action is taken
        /// </summary>
        public void UpdatePdoInfo()
        {
            // When the owner has no device dictionary, nothing is looked up and no default mapping
            // is created.
            var deviceDictionary = Config == null ? null : Config.DeviceDictionary;
            if (deviceDictionary != null)
            {
                var info = BinarySearch(deviceDictionary); // For better Performance the List is sorted by Address and BinarySearch is used to find the element
                if (info != null)
                    {
                        // An empty dictionary length leaves the current value alone. The setter
                        // re-runs error checks, and anything thrown there is logged rather than
                        // passed on.
                        if (!string.IsNullOrEmpty(info.BitLen))
                        {
                            try
                            {
                                BitLenRemote = info.BitLen;
                            }
                            catch (Exception ex)
                            {
                                Jalvador.SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message,ex);
                            }
                        }
                        if (!string.IsNullOrEmpty(info.Name))
                        {
                            Name = info.Name;
                        }
                    var controllerDictionary = Config == null ? null : Config.ControllerDictionary;
                    if(controllerDictionary != null)
                    {
                        // Standard objects Index and SubIndex 0 is same as axis index
                        var controllerInfo = controllerDictionary.FirstOrDefault(o => !string.IsNullOrEmpty(o.Address) && CompareIndex(o.Address) == 0);
                        if(controllerInfo != null)
                        {
                            if (!string.IsNullOrEmpty(controllerInfo.Name))
                            {
                                MapTo = controllerInfo.Name;
                            }
                        }

                    }
                    
                    }
                // A default mapping is created only when none exists. This runs even if the object
                // was not found in the dictionary, and it uses the MapTo value current at this
                // point.
                if (Config.MappingFactory != null && Mapping == null)
                {
                    Mapping = Config.MappingFactory.CreateDefaultMapping(this, MapTo, Config.IsRxPdo);
                }
            }
        }

        public static UInt32 ParseAddressIndex(string address)
        {
            // Takes the text before the first colon, so "0x6041:0" and "0x6041" both parse the
            // same index text through Device.ParseHexDecValue.
            var index = address.Split(':');
            var hex = Device.ParseHexDecValue(index[0]);
            return hex;
        }

        public static UInt32 ParseAddressSubIndex(string address)
        {
            var index = address.Split(':');
            // No colon means subindex 0; for example, "0x6041" yields 0.
            return index.Length >= 2 ? Device.ParseHexDecValue(index[1]) : 0;
        }

        private int CompareIndex(string address)
        {
            // Compares only the index parts: this entry's Index against the index part of the
            // given address.
            var index = Pdo.ParseAddressIndex(Index);
            var addressIndex = Pdo.ParseAddressIndex(address);
            
            return index.CompareTo(addressIndex);
        }

        public int CompareAddress(string address)
        {
            // Orders by index first, then by subindex. A negative result means this entry sorts
            // before the given address. This entry's side uses the unshifted Address, without the
            // slot offset.
            int result = CompareIndex(address);
            if (result != 0) return result;

            UInt32 subIndex = Pdo.ParseAddressSubIndex(Address);
            UInt32 addressSubIndex = Pdo.ParseAddressSubIndex(address);

            return subIndex.CompareTo(addressSubIndex);
        }

        /// <summary>
        /// Same ordering for two address strings: "0x6040:1" against "0x6040:2" has equal indexes,
        /// so the result is 1 compared with 2, which is negative.
        /// </summary>
        public static int CompareAddress(string a, string b)
        {
            UInt32 index = Pdo.ParseAddressIndex(a);
            UInt32 addressIndex = Pdo.ParseAddressIndex(b);
            int result = index.CompareTo(addressIndex);
            if (result != 0) return result;

            UInt32 subIndex = Pdo.ParseAddressSubIndex(a);
            UInt32 addressSubIndex = Pdo.ParseAddressSubIndex(b);

            return subIndex.CompareTo(addressSubIndex);
        }

        /// <summary>
        /// Index of objects like 1A41
        /// </summary>
        public string Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged("Index");
                    NotifyPropertyChanged("IndexEffective");
                    NotifyPropertyChanged("Address");
                    NotifyPropertyChanged("AddressEffective");
                    NotifyPropertyChanged("IsConfigured");
                    NotifyPropertyChanged("AxisOffset");
                    // The mapping is cleared before UpdatePdoInfo because that method creates a
                    // default mapping only when none exists, so a new object gets a fresh default.
                    Mapping = null;
                    UpdatePdoInfo();
                    if (Config != null)
                    {
                        Config.RaiseComplete();
                    }

                }
            }
        }

        public string IndexEffective
        {
            get
            {
                // The stored Index is unshifted; this adds the owner's slot offset through
                // Device.FormatIndex, or uses 0 when there is no owner.
                return Device.FormatIndex(_index, _config != null ? (int)_config.SlotIndexOffset : 0);
     
            }
            set
            {
                if (value != IndexEffective)
                {
                    if (_config != null)
                    {
                        // The owner's offset is removed by passing its negation to FormatIndex, so
                        // Index keeps the unshifted value.
                        value = Device.FormatIndex(value,-(int)_config.SlotIndexOffset);
                    }
                    if (Index != value)
                    {
                        Index = value;
                    }
                    
                }
            }
        }

        /// <summary>
        /// SubIndex of objects like 3:3
        /// </summary>
        public string SubIndex
        {
            get { return _subIndex; }
            set
            {
                if (_subIndex != value)
                {
                    _subIndex = value;
                    NotifyPropertyChanged("SubIndex");
                    NotifyPropertyChanged("Address");
                    NotifyPropertyChanged("AddressEffective");
                    NotifyPropertyChanged("IsConfigured");

                    // Unlike Index, a SubIndex change keeps the existing mapping, so UpdatePdoInfo
                    // only refreshes length, name and MapTo here.
                    UpdatePdoInfo();
                    if (Config != null)
                    {
                        Config.RaiseComplete();
                    }

                }
            }
        }

        public static string FormatAddress(string index, string subIndex, bool alwaysPrintSubIndex, uint slotIndexOffset) 
        {

            // With alwaysPrintSubIndex, a blank subindex becomes "0". For example, an empty index
            // and subindex then give "0x0000:0" instead of an empty string.
            if(alwaysPrintSubIndex && string.IsNullOrWhiteSpace(subIndex))
            {
                subIndex = "0";
            }
            index = Device.FormatIndex(index,(int) slotIndexOffset);
            // Once the offset is applied, the cases are: index and subindex give "i:s", index
            // alone gives "i:0", subindex alone gives "0x0000:s", and neither gives an empty
            // string.
            if (!string.IsNullOrEmpty(index) && !string.IsNullOrEmpty(subIndex))
            {
                return string.Format("{0}:{1}",index, subIndex);
            }
            else if (!string.IsNullOrEmpty(index))
            {
                return string.Format("{0}:0", index);
            }
            else if (!string.IsNullOrEmpty(subIndex))
            {
                return string.Format("0x0000:{0}", subIndex);
            }
            return string.Empty;
        }

        public string Address
        {
            get
            {
                return FormatAddress(Index, SubIndex, false, 0);
            }
            set
            {
                if (Address != value)
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // "0x6041:2" sets Index "0x6041" and SubIndex "2", and a missing subindex
                        // becomes "0". Each setter runs its own lookup, so the first lookup still
                        // sees the old subindex.
                        var strList = value.Split(':');
                        Index = strList[0].Trim();
                        if (strList.Length > 1)
                        {
                            SubIndex = strList[1].Trim();
                        }
                        else
                        {
                            SubIndex = "0";
                        }
                    }
                    else
                    {
                        // A blank value clears both parts, and Address then reads back as an empty
                        // string.
                        Index = SubIndex = string.Empty;
                    }
                }
            }
        }

        public string AddressEffective //Address including the slot index offset
        {
            get
            {
                return FormatAddress(Index, SubIndex, false, _config != null ? _config.SlotIndexOffset : 0);
            }
           
        }
        
        /// <summary>
        /// Size of the controller side in bit
        /// </summary>
        public string BitLenRemote
        {
            // An end marker always reports "0". The setter announces the derived lengths and
            // re-runs error checks.
            get { return IsLastNULL ? "0" : _bitLengthRemote; }
            set
            {
                if (_bitLengthRemote != value)
                {
                    _bitLengthRemote = value;
                    NotifyPropertyChanged("BitLenRemote");
                    NotifyPropertyChanged("LengthLocal");
                    NotifyPropertyChanged("LengthRemote");
                    NotifyPropertyChanged("BitLenLocal");
                    CheckForErrors();
                }
            }
        }


        /// <summary>
        /// Size of the device side in bit
        /// </summary>
        public string BitLenLocal
        {
            get {
                if (IsLastNULL) return "0";
                // An empty local length falls back to the remote length.
                return string.IsNullOrEmpty(_bitLengthLocal) ? BitLenRemote : _bitLengthLocal;
            }
        }

        /// <summary>
        /// Size of the controller side in byte
        /// </summary>
        public string LengthRemote
        {
            get {
                // Bytes are bits divided by 8, rounded down, with a minimum of 1: 1 bit gives 1,
                // 12 gives 1, 16 gives 2. A non-numeric length throws.
                return IsLastNULL ? "0" : Math.Max(1,int.Parse(BitLenRemote) / 8).ToString();
            }
        }

        /// <summary>
        /// Size of the device side in byte
        /// </summary>
        public string LengthLocal
        {
            get {
                return IsLastNULL ? "0" : Math.Max(1,int.Parse(BitLenLocal) / 8).ToString();
            }
        }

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

        public string MapTo
        {
            get { return _mapTo; }
            set
            {
                if (_mapTo != value)
                {
                    _mapTo = value;
                    NotifyPropertyChanged("MapTo");
                    // Also recomputes the NULL flag, so setting MapTo to NULL on the last entry
                    // turns it into an end marker.
                    UpdateMapping();
                    UpdateIsNULL(value);                    
                }
            }
        }
        /// <summary>
        /// Defines the linkage of PDO to a controller target
        /// </summary>
        public ProcessVariableMapping Mapping
        {
            get { return _processVariableMapping; }
            set
            {
                // Keeps the two-way link consistent: the old mapping loses its Pdo back-reference
                // and this handler, the new one gets both, and then errors are re-checked.
                if (_processVariableMapping != value)
                {
                    if (_processVariableMapping != null)
                    {
                        _processVariableMapping.Pdo = null;
                        _processVariableMapping.PropertyChanged -= OnProcessVariableMappingPropertyChanged;
                    }
                    _processVariableMapping = value;
                    if (_processVariableMapping != null)
                    {
                        _processVariableMapping.Pdo = this;
                        _processVariableMapping.PropertyChanged += OnProcessVariableMappingPropertyChanged;
                    }
                    NotifyPropertyChanged("Mapping");
                    CheckForErrors();
                }

            }
        }

        public static string DefaultMapping(int bitLen, bool isRxPDO)
        {
            // Up to 32 bits maps to the UINT targets and more to the FLOAT64 ones; Rx uses TARGET
            // and Tx uses ACTUAL. For example, 16 bits on Rx gives "TARGET_VR_UINT".
            if (bitLen <= 32)
            {
                if (!isRxPDO)
                {
                    return "ACTUAL_VR_UINT";
                }
                return "TARGET_VR_UINT";
            }
            else
            {
                if (!isRxPDO)
                {
                    return "ACTUAL_VR_FLOAT64";
                }
                return "TARGET_VR_FLOAT64";
            }
        }

        public static string DefaultMapping(string bitLen, bool isRxPDO)
        {
            int bitLenInt = 0;
            if (!string.IsNullOrEmpty(bitLen) && int.TryParse(bitLen, out bitLenInt))
            {
                return DefaultMapping(bitLenInt, isRxPDO);
            }
            // An empty or non-numeric length is treated as 8 bits, so it always yields a UINT
            // name.
            return DefaultMapping(8, isRxPDO);
        }

        void OnProcessVariableMappingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the mapping's Target triggers a re-check.
            if (e.PropertyName == "Target")
            {
                CheckForErrors();
            }
        }

        public void CheckForErrors()
        {
            if (_isCheckingForErrors) return;
            _isCheckingForErrors = true;
            try
            {
                // The error is reset each time, so a fixed problem disappears. When both checks
                // fail, the mapping's error replaces the length error.
                MappingError = string.Empty;
                if (Config != null)
                {
                    // The length check applies only to read-only owners with a known fixed length:
                    // for example, fixed "16" against a current "8" gives the inconsistency
                    // message.
                    if (Config.IsReadOnly && !string.IsNullOrEmpty(_fixedBitLength))
                    {
                        if (_fixedBitLength != BitLenRemote)
                        {
                            MappingError = string.Format(Localizable.StrInconsistentLengthOfPDOEntry_0_AndMappingObject_1_, _fixedBitLength, BitLenRemote);
                        }
                    }
                    if (Mapping != null)
                    {
                        Mapping.Validate();
                        if (Mapping.IsInError)
                        {
                            MappingError = Mapping.ErrorString;
                        }
                    }
                }
            }
            finally
            {
                _isCheckingForErrors = false;
            }
        }

        public bool HasMappingError
        {
            get { return !string.IsNullOrEmpty(_mappingError); }
        }

        public string MappingError
        {
            get
            {
                return _mappingError;
            }
            protected set
            {
                if (_mappingError != value)
                {
                    _mappingError = value;
                    NotifyPropertyChanged("MappingError");
                    NotifyPropertyChanged("HasMappingError");
                }
            }
        }

        public string DataType
        {
            get { return _dataType; }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    NotifyPropertyChanged("DataType");
                }
            }
        }

        public string Flags
        {
            get { return _flags; }
            set
            {
                if (_flags != value)
                {
                    _flags = value;
                    NotifyPropertyChanged("Flags");
                }
            }
        }

        public string AxisOffset
        {
            get
            {
                // The override wins when set; otherwise the offset is computed by
                // Device.CalculateAxisOffset for this entry on each read.
                return _axisOffsetOverride.HasValue ? _axisOffsetOverride.Value.ToString() : Device.CalculateAxisOffset(this).ToString();
            }
        }

        /// <summary>
        /// Passing null removes the override and goes back to the computed offset.
        /// </summary>
        public void OverrideAxisOffset(int? axisOffset)
        {
            _axisOffsetOverride = axisOffset;
            NotifyPropertyChanged("AxisOffset");
        }

        public bool NoSDO
        {
            get { return _noSDO; }
        }

        public bool IsConfigured
        {
            get
            {
                // An end marker counts as configured; any other entry needs MapTo, Index and
                // SubIndex all non-empty.
                return IsLastNULL || (!string.IsNullOrEmpty(MapTo) && !string.IsNullOrEmpty(Index) && !string.IsNullOrEmpty(SubIndex));
            }
        }

        public bool IsLastNULL
        {
            get { return _isLast && _isNULL; }
        }

        public bool IsReadOnly { get { return Config == null ? false : Config.IsReadOnly; } }

        public IPDOList Config { get { return _config; } }

        public Pdo Copy(IPDOList owner)
        {
            // The raw local length field is passed, not BitLenLocal, so an empty local length
            // still falls back to the remote one in the copy. A null owner keeps the current
            // owner.
            var pdo = new Pdo(Index, SubIndex, BitLenRemote, _bitLengthLocal, Name, MapTo, DataType, Flags, NoSDO, owner == null ? Config : owner);
            if (Mapping != null)
            {
                // The copy gets its own cloned mapping, and attaching it points that clone's Pdo
                // at the copy.
                pdo.Mapping = Mapping.Clone();
            }
            if(_axisOffsetOverride != null)
            {
                pdo.OverrideAxisOffset(_axisOffsetOverride.Value);
            }
            return pdo;
            
        }

        public void Remove()
        {
            // An entry with no owner cannot be removed and throws InvalidOperationException.
            if (Config == null) throw new InvalidOperationException();
            Config.Remove(this);
        }

        void OnEntries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the owner's entries can change which entry is last, so the flag is
            // recomputed.
            UpdateIsLast();
        }

        void UpdateIsNULL(string name)
        {
            // Matching ignores case, so "null" also marks a placeholder. Listeners and the owner
            // are told only when the flag actually flips.
            var b = string.Equals(name, NULL, StringComparison.OrdinalIgnoreCase);
            if (_isNULL != b)
            {
                _isNULL = b;
                NotifyPropertyChanged("IsLastNULL");
                NotifyPropertyChanged("IsConfigured");
                if(Config != null)
                {
                    Config.RaiseComplete();
                }
            }
        }

        public void UpdateIsLast()
        {
            var owner = Config;
            // Last means the same object as the owner's final entry; with no owner the entry
            // always counts as last.
            var b = owner == null || owner.Entries.LastOrDefault() == this;
            if (_isLast != b)
            {
                _isLast = b;
                NotifyPropertyChanged("IsLastNULL");
                NotifyPropertyChanged("IsConfigured");
                if (Config != null)
                {
                    Config.RaiseComplete();
                }
            }
        }

        void UpdateMapping()
        {

        }

        public void Dispose()
        {
            // After this Config is null, so the slot offset, the dictionaries and owner
            // notifications no longer apply, and Remove throws.
            if (_config != null)
            {
                _config.PropertyChanged -= OnConfigPropertyChanged;
                _config = null;
            }
        }
    }
}
