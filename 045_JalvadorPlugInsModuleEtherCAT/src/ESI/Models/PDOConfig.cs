/*
 * Builds an editable PDO mapping list from ESI data. PDOConfig owns an ObservableCollection of
 * PDOEntry items, and each entry keeps a reference to its owning IPDOList. Each entry listens to
 * that list's CollectionChanged event to work out whether it is the last entry. Entries are always
 * inserted as Copy(this), never as the object passed in, so the copy's owner is set and it is
 * subscribed before it is added. When an entry's address, NULL state or position changes it calls
 * RaiseComplete, so bound views re-read IsComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.ESI;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    public class PDOEntry : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Marker MapTo value for a blank mapping slot; it is compared case-insensitively in
        /// UpdateIsNULL.
        /// </summary>
        public const string NULL = "NULL";

        public PDOEntry(string index, string subIndex, string length, string name, string mapTo, string dataType, string flags, IPDOList owner, string bitLen = null)
        {
            // The setters run while _config is still null, so no RaiseComplete call and no
            // MappingError check happens during construction.
            Index = index;
            SubIndex = subIndex;
            Length = length;
            // Assigned after Length on purpose, because the Length setter clears _bitLen; the
            // other order would lose the real bit length.
            _bitLen = bitLen;
            Name = name;
            MapTo = mapTo;
            DataType = dataType;
            // Records the length given at creation, which the Length setter compares against when
            // the owner is read-only.
            _fixedLength = length;
            _flags = flags;

            _config = owner;
            // Subscribing lets the entry recompute IsLastNULL whenever the owner's list changes,
            // for example on an add, remove or move.
            if (_config != null && _config.Entries is INotifyCollectionChanged)
                (_config.Entries as INotifyCollectionChanged).CollectionChanged += OnEntries_CollectionChanged;

            // _isNULL starts false, so this raises notifications only when MapTo is NULL.
            UpdateIsNULL(MapTo);
            // A freshly built entry with an owner is not yet in the owner's list, so it reports
            // not-last until the CollectionChanged event from the later add.
            UpdateIsLast();
        }

        /// <summary>
        /// Creates a blank placeholder entry: no address, length "0", flags "0" and MapTo NULL.
        /// </summary>
        public PDOEntry(IPDOList owner)
            : this(string.Empty, string.Empty, "0", string.Empty, NULL, string.Empty, "0", owner)
        { }
        private string _index = string.Empty;
        public string Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged("Index");
                    NotifyPropertyChanged("Address");
                    NotifyPropertyChanged("IsConfigured");
                    // An empty Index makes IsConfigured false, so the owner's IsComplete may
                    // change.
                    if (Config != null)
                        Config.RaiseComplete();
                }
            }
        }
        private string _subIndex = string.Empty;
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
                    NotifyPropertyChanged("IsConfigured");
                    if (Config != null)
                        Config.RaiseComplete();
                }
            }
        }
        public static string FormatAddress(string index, string subIndex, bool alwaysPrintSubIndex)
        {
            // Example: index "0x6000" with a blank subIndex gives "0x6000:0" whether or not this
            // flag is set. The flag only makes a difference when index is also empty, where it
            // gives "0x0000:0" instead of an empty string.
            if (alwaysPrintSubIndex && string.IsNullOrWhiteSpace(subIndex))
                subIndex = "0";
            if (!string.IsNullOrEmpty(index) && !string.IsNullOrEmpty(subIndex))
                return string.Format("{0}:{1}", index, subIndex);
            else if (!string.IsNullOrEmpty(index))
                return string.Format("{0}:0", index);
            else if (!string.IsNullOrEmpty(subIndex))
                return string.Format("0x0000:{0}", subIndex);
            else
                return string.Empty;
        }
        public string Address
        {
            get { return FormatAddress(Index, SubIndex, false); }
            set
            {
                // Setting the same text as the current formatted form does nothing; for example,
                // "0x6000:0" on an entry with Index "0x6000" and an empty SubIndex leaves SubIndex
                // empty.
                if (Address != value)
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // Only the first two colon-separated parts are used. With no colon, only
                        // Index changes and the old SubIndex is kept.
                        string[] values = value.Split(':');
                        Index = values[0].Trim();
                        if (values.Length > 1)
                        {
                            SubIndex = values[1].Trim();
                        }
                    }
                    else
                        Index = SubIndex = string.Empty;
                }
            }
        }
        /// <summary>
        /// Length is in bytes, so "2" gives "16", unless the entry keeps the bit length it was
        /// made with (a 1-bit entry gives "1") and Length has not changed since. A non-numeric
        /// Length makes this throw.
        /// </summary>
        public string BitLen { get { return _bitLen ?? (int.Parse(_length) * 8).ToString(); } }
        private string _bitLen;
        private string _length = string.Empty;
        public string Length
        {
            get { return _length; }
            set
            {
                if (_length != value)
                {
                    _length = value;
                    // Any length change drops the stored bit length, so BitLen falls back to
                    // Length × 8.
                    _bitLen = null;
                    NotifyPropertyChanged("Length");
                    NotifyPropertyChanged("BitLen");
                    // The error is reset on each change and set again only for a read-only owner
                    // whose length now differs from the creation length.
                    MappingError = string.Empty;
                    if (Config != null && Config.IsReadOnly && (!string.IsNullOrEmpty(_fixedLength) && _fixedLength != Length))
                        MappingError = string.Format("Inconsistent length of PDO entry ({0}) and mapping object ({1})!", _fixedLength, Length);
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
        private string _mapTo = string.Empty;
        /// <summary>
        /// Each change re-checks whether the entry is the NULL placeholder.
        /// </summary>
        public string MapTo { get { return _mapTo; } set { if (_mapTo != value) { _mapTo = value; NotifyPropertyChanged("MapTo"); UpdateMapping(); UpdateIsNULL(value); } } }
        public bool HasMappingError { get { return !string.IsNullOrEmpty(_mappingError); } }
        private string _mappingError = string.Empty;
        public string MappingError { get { return _mappingError; } protected set { if (_mappingError != value) { _mappingError = value; NotifyPropertyChanged("MappingError"); NotifyPropertyChanged("HasMappingError"); } } }
        private string _dataType = string.Empty;
        public string DataType { get { return _dataType; } set { if (_dataType != value) { _dataType = value; NotifyPropertyChanged("DataType"); } } }
        private string _flags = "0";
        public string Flags { get { return _flags; } set { if (_flags != value) { _flags = value; NotifyPropertyChanged("Flags"); } } }
        private string _fixedLength = string.Empty;
        /// <summary>
        /// The trailing NULL placeholder counts as configured even though it has no address; any
        /// other entry needs MapTo, Index and SubIndex all non-empty.
        /// </summary>
        public bool IsConfigured { get { return IsLastNULL || (!string.IsNullOrEmpty(MapTo) && !string.IsNullOrEmpty(Index) && !string.IsNullOrEmpty(SubIndex)); } }
        
        private bool _isLast = false;
        private bool _isNULL = false;
        /// <summary>
        /// True only while the entry is both the owner's final element and mapped to NULL.
        /// </summary>
        public bool IsLastNULL { get { return _isLast && _isNULL; } }

        public bool IsReadOnly { get { return Config != null && Config.IsReadOnly; } }

        private IPDOList _config;
        public IPDOList Config { get { return _config; } }

        public PDOEntry Copy(IPDOList owner)
        {
            // A null owner keeps the current owner. The stored _bitLen is carried over so the copy
            // reports the same BitLen.
            return new PDOEntry(Index, SubIndex, Length, Name, MapTo, DataType, Flags, owner == null ? Config : owner, _bitLen);
        }
        public void Remove()
        {
            if (Config == null)
                throw new InvalidOperationException();
            // The owner enforces the read-only check and refreshes the last-entry flags.
            Config.Remove(this);
        }

        private void OnEntries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateIsLast();
        }

        private void UpdateIsNULL(string name)
        {
            bool isNull = string.Equals(name, PDOEntry.NULL, StringComparison.OrdinalIgnoreCase);
            if (_isNULL != isNull)
            {
                _isNULL = isNull;
                NotifyPropertyChanged("IsLastNULL");
                NotifyPropertyChanged("IsConfigured");
                if (Config != null)
                    Config.RaiseComplete();
            }
        }
        public void UpdateIsLast()
        {
            var config = Config;
            // An entry without an owner counts as last.
            var isLast = config == null || config.Entries.LastOrDefault() == this;
            if (_isLast != isLast)
            {
                _isLast = isLast;
                NotifyPropertyChanged("IsLastNULL");
                NotifyPropertyChanged("IsConfigured");
                if (Config != null)
                    Config.RaiseComplete();
            }
        }

        private void UpdateMapping()
        {

        }
    }
    public class PDOConfig : NotifyPropertyChangedBase, IPDOList
    {
        private bool _fixed;
        public bool IsRxPdo { get { return _isRxPdo; } }
        public bool IsReadOnly { get { return _fixed; } }
        private bool _mandatory;
        public bool IsMandatory { get { return _mandatory; } }
        /// <summary>
        /// An empty list is never complete; otherwise every entry, including the trailing
        /// placeholder, must be configured.
        /// </summary>
        public bool IsComplete { get { return (_entries.Count > 0) ? _entries.FirstOrDefault(e => !e.IsConfigured) == null : false; } }
        public PDOConfig(string index, string name, bool @fixed, bool mandatory, IEnumerable<PDOEntry> entries, bool isRxPdo, IEnumerable<string> excluded, int syncManager)
        {
            _index = index;
            _name = name;
            _fixed = @fixed;
            _mandatory = mandatory;
            if (entries != null)
            {
                // Each source entry is copied with this list as owner, so the caller's entries are
                // not shared.
                foreach (var entry in entries)
                    _entries.Add(entry.Copy(this));
            }
            // Appends a blank NULL placeholder through the internal path, so it is added even when
            // the PDO is fixed.
            AddEntryInternal(new PDOEntry(null));
            _isRxPdo = isRxPdo;
            _excluded = excluded;
            _syncManager = syncManager;
        }

        public PDOConfig(PdoType pdo, bool isRxPdo)
            : this(pdo.Index != null ? DeviceData.EsiHexToEcHex(pdo.Index.Value, false) : string.Empty,
                pdo.Name != null ? pdo.Name[0].Value : string.Empty,
                pdo.Fixed,
                pdo.Mandatory,
                pdo.Entry != null ? pdo.Entry.Select((entry) => CreateEntry(entry, isRxPdo)) : null,
                isRxPdo,
                pdo.Exclude != null ? pdo.Exclude.Select(ex => ex.Value) : null,
                (pdo.SmSpecified) ? pdo.Sm : -1
            )
        { }

        private static PDOEntry CreateEntry(PdoTypeEntry entry, bool isRxPDO)
        {
            return new PDOEntry(
                    entry.Index != null ? DeviceData.EsiHexToEcHex(entry.Index.Value, false) : string.Empty,
                    DeviceData.EsiHexToEcHex(entry.SubIndex, false),
                    Math.Max(1, entry.BitLen / 8).ToString(),
                    (entry.Name != null) ? entry.Name[0].Value : (entry.Index != null ? entry.Index.Value : string.Empty),
                    (entry.Index != null) ? (isRxPDO ? DeviceData.TranslateRxAddressToName(DeviceData.EsiHexToEcHex(entry.Index.Value, false)) : DeviceData.TranslateTxAddressToName(DeviceData.EsiHexToEcHex(entry.Index.Value, false))) : string.Empty,
                    (entry.DataType != null) ? entry.DataType.Value : string.Empty,
                    "0",
                    null,
                    entry.BitLen.ToString());
        }

        /// <summary>
        /// Add <paramref name="entry"/> to the end of list of entries.
        /// </summary>
        /// <param name="entry">Entry to add.</param>
        /// <returns>Added entry.</returns>
        public PDOEntry AddEntry(PDOEntry entry)
        {
            if (IsReadOnly)
                throw new InvalidOperationException();
            // The caller gets the inserted copy, not the passed entry; later edits must go through
            // the returned object.
            return AddEntryInternal(entry);
        }

        private PDOEntry AddEntryInternal(PDOEntry entry)
        {
            var copy = entry.Copy(this);
            _entries.Add(copy);
            return copy;
        }

        public void Remove(PDOEntry entry)
        {
            if (IsReadOnly)
                throw new InvalidOperationException();
            var i = _entries.IndexOf(entry);
            if (i >= 0)
            {
                _entries.Remove(entry);
                // Refreshes from the entry before the removed position to the end. For example,
                // removing position 3 of 5 refreshes positions 2 and 3 of the remaining 4.
                for (var j = Math.Max(0, i - 1); j < _entries.Count; j++)
                    _entries[j].UpdateIsLast();
            }
        }
        public void MoveEntry(int oldIndex, int newIndex)
        {
            if (IsReadOnly)
                throw new InvalidOperationException();
            _entries.Move(oldIndex, newIndex);
            // Update IsLast of new last entry.
            _entries[oldIndex].UpdateIsLast();
            // Both positions are refreshed, covering the entry that left the end and the one that
            // arrived there.
            _entries[newIndex].UpdateIsLast();
        }

        public void RaiseComplete()
        {
            // Entries call this when their configured state may have changed, so bindings re-read
            // IsComplete.
            NotifyPropertyChanged("IsComplete");
        }

        private string _index = string.Empty;
        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public string Index { get { return _index; } set { if (_index != value) { _index = value; NotifyPropertyChanged("Index"); } } }
        private string _name = string.Empty;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get { return _name; } set { if (_name != value) { _name = value; NotifyPropertyChanged("Name"); } } }

        IEnumerable<PDOEntry> IPDOList.Entries { get { return _entries; } }
        /// <summary>
        /// This list supplies no known-object catalogue.
        /// </summary>
        public IEnumerable<ObjectInfo> KnownObjects { get { return null; } }

        private ObservableCollection<PDOEntry> _entries = new ObservableCollection<PDOEntry>();
        public ObservableCollection<PDOEntry> Entries { get { return _entries; } }
        private IEnumerable<string> _excluded = null;
        /// <summary>
        /// Gets the collection with excluded mappings if any.
        /// </summary>
        /// <value>
        /// The excluded mappings or <c>null</c> value.
        /// </value>
        public IEnumerable<string> Excluded { get { return _excluded; } }
        /// <summary>
        /// -1 means the ESI PDO named no sync manager.
        /// </summary>
        private int _syncManager = -1;
        /// <summary>
        /// Gets the sm of this PDO.
        /// </summary>
        /// <value>
        /// The sm.
        /// </value>
        public int SyncManager { get { return _syncManager; } }
        private bool _isRxPdo;

    }
}
