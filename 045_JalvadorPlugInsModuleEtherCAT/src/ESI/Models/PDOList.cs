/*
 * Models one PDO channel: its ordered entries, whether it is fixed, mandatory or in use, and how
 * that use depends on a sync manager's Enable value and on mutually exclusive channels. Changes to
 * the entry collection, to IsUsed or to the sync manager's Enable call UpdateProcessData on the
 * bound PDOAssignment, so BindToManager must run before those paths. Editing methods throw while
 * the channel is read-only. User edits clear IsPredefinedConfig, and LoadDefaultEntries sets it
 * again.
 */
using Jalvador.BaseLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Globalization;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    /// <summary>
    /// The editing surface of a channel; a PDOEntry can be built with one, or with null as
    /// PDOAssignment does for its trailing entry.
    /// </summary>
    public interface IPDOList
    {
        IEnumerable<PDOEntry> Entries { get; }

        PDOEntry AddEntry(PDOEntry entry);

        void Remove(PDOEntry entry);

        void MoveEntry(int oldIndex, int newIndex);

        void RaiseComplete();

        bool IsRxPdo { get; }

        bool IsReadOnly { get; }

        bool IsMandatory { get; }

        bool IsComplete { get; }

        IEnumerable<ObjectInfo> KnownObjects { get; }
    }


    public class PDOList : NotifyPropertyChangedBase, IPDOList
    {
        private bool _isFixed;
        private bool _isMandatory;
        private bool _isUsed;
        private string _displayName;
        private IEnumerable<PDOEntry> _defaultEntries;
        private PDOAssignment _assignment;
        /// <summary>
        /// Channels that cannot be in use together with this one; AddMutuallyExclusiveChannel fills
        /// it and ignores duplicates.
        /// </summary>
        private ObservableCollection<PDOList> _exclude = new ObservableCollection<PDOList>();

        public PDOList(String displayName, string address, bool isFixed, bool isMandatory, IEnumerable<PDOEntry> defaultEntries, ESCConfig syncManager)
        {
            _displayName = displayName;
            Address = address;
            _isFixed = isFixed;
            _isMandatory = isMandatory;
            _defaultEntries = defaultEntries;
            _syncManager = syncManager;
            if (_syncManager != null)
                _syncManager.PropertyChanged += OnSyncManagerPropertyChanged;
            // The handler is attached before LoadDefaultEntries, so the default entries already
            // raise it; no assignment is bound yet, and the null check in the handler makes that a
            // no-op.
            _entries.CollectionChanged += OnEntriesCollectionChanged;
            LoadDefaultEntries();
        }

        /// <summary>
        /// Re-raises the states that depend on the sync manager's Enable value and rebuilds the
        /// assignment's process data, which requires BindToManager to have run.
        /// </summary>
        void OnSyncManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable")
            {
                NotifyPropertyChanged("IsUsed");
                NotifyPropertyChanged("CanBeUsed");
                NotifyPropertyChanged("IsReadOnly"); 
                _assignment.UpdateProcessData();
            }
        }

        void OnEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_assignment != null)
                _assignment.UpdateProcessData();
        }

        public void BindToManager(PDOAssignment manager)
        {
            _assignment = manager;
        }

        /// <summary>
        /// The collection receives the result of entry.Copy(this) rather than the passed instance,
        /// and that result is what this method returns.
        /// </summary>
        public PDOEntry AddEntry(PDOEntry entry)
        {
            if (IsReadOnly)
                throw new InvalidOperationException();
            var result = AddEntryInternal(entry);
            IsPredefinedConfig = false;
            return result;
        }

        private PDOEntry AddEntryInternal(PDOEntry entry)
        {
            var newEntry = entry.Copy(this);
            _entries.Add(newEntry);
            return newEntry;
        }

        public void Remove(PDOEntry entry)
        {
            if (IsReadOnly)
                throw new InvalidOperationException();
            // From the entry before the removed position to the end, entries refresh their
            // last-entry state; removing index 3 of 6 refreshes indices 2 to 4 of the remaining 5.
            // An entry that is not in the list changes nothing, including IsPredefinedConfig.
            int removeIndex = _entries.IndexOf(entry);
            if (removeIndex >= 0)
            {
                _entries.Remove(entry);
                for (int i = Math.Max(0, removeIndex - 1); i < _entries.Count; ++i)
                    _entries[i].UpdateIsLast();
                IsPredefinedConfig = false;
            }
        }

        public void MoveEntry(int oldIndex, int newIndex)
        {
            if (IsReadOnly)
                throw new InvalidOperationException();
            // Only the entries now at the old and new positions refresh their last-entry state; an
            // out-of-range index makes Move throw.
            _entries.Move(oldIndex, newIndex);
            _entries[oldIndex].UpdateIsLast();
            _entries[newIndex].UpdateIsLast();
            IsPredefinedConfig = false;
        }

        public void RaiseComplete()
        {
            NotifyPropertyChanged("IsComplete");
        }

        private ObservableCollection<PDOEntry> _entries = new ObservableCollection<PDOEntry>();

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

        public PDOAssignment Manager { get { return _assignment; } }

        public bool IsComplete
        {
            get
            {
                // An empty channel counts as incomplete; otherwise every entry must report
                // IsConfigured.
                if (_entries.Count > 0)
                    return _entries.FirstOrDefault(e => !e.IsConfigured) == null;
                else
                    return false;
            }
        }

        public bool HasPredefinedConfig
        {
            get
            {
                return _defaultEntries != null && _defaultEntries.Any();
            }
        }

        /// <summary>
        /// Reads through the bound assignment, so this property and IsRxPdo need BindToManager
        /// first.
        /// </summary>
        public IEnumerable<ObjectInfo> KnownObjects {  get { return Manager.KnownObjects; } }

        public bool IsRxPdo { get { return _assignment.IsRxPdo; } }

        public string DisplayName
        {
            get
            {
                // Suffixes are added in a fixed order: the reason the channel is unusable, then
                // Mandatory, then Fixed. A mandatory, fixed channel "Ch" whose sync manager has
                // Index 2 and Enable "0" shows "Ch(SM 2 disabled)(Mandatory)(Fixed)".
                var result = _displayName;
                if (!CanBeUsed)
                {
                    // If the sync manager is absent or enabled, CanBeUsed can only be false
                    // because an excluding channel is in use, so this lookup finds one.
                    if (_syncManager == null || IsEnabledValue(_syncManager.Enable))
                        result = string.Format("{0}(Excluded by {1})", _displayName, _exclude.FirstOrDefault(e => e.IsUsed).Address);
                    else
                        result = string.Format("{0}(SM {1} disabled)", _displayName, _syncManager.Index);
                }
                if (IsMandatory)
                    result = string.Format("{0}(Mandatory)", result);
                if (IsFixed)
                    result = string.Format("{0}(Fixed)", result);
                return result;
            }
        }

        public bool IsFixed
        {
            get
            {
                return _isFixed;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // Fixed channels and channels not in use reject AddEntry, Remove, MoveEntry and
                // Load.
                return _isFixed || !IsUsed;
            }
        }

        public bool IsMandatory
        {
            get { return _isMandatory; }
        }

        public IEnumerable<PDOEntry> Entries
        {
            get { return _entries; }
        }

        private ESCConfig _syncManager;

        public bool IsUsed
        {
            get
            {
                // A mandatory channel counts as used whatever the stored flag says, but any
                // channel reads as unused while its sync manager's Enable is false.
                return ((_syncManager == null || IsEnabledValue(_syncManager.Enable)) && (_isMandatory || _isUsed));
            }
            set
            {
                // The request is clamped by CanBeUsed, so setting true on an excluded or disabled
                // channel stores false.
                value = value && CanBeUsed;
                if (_isUsed != value)
                {
                    _isUsed = value;
                    NotifyPropertyChanged("IsUsed");
                    if(_exclude != null && _exclude.Any())
                    {
                        foreach(var exPDO in _exclude)
                        {
                            // Turning this channel on switches each excluded channel off. Every
                            // excluded channel then re-raises CanBeUsed and DisplayName, because
                            // both depend on this channel's state.
                            if (IsUsed)
                                exPDO.IsUsed = false;
                            exPDO.NotifyPropertyChanged("CanBeUsed");
                            exPDO.NotifyPropertyChanged("DisplayName");
                        }
                    }
                    NotifyPropertyChanged("IsReadOnly");
                    _assignment.UpdateProcessData();
                }
            }
        }

        private static bool IsEnabledValue(string value)
        {
            return !IsFalse(value);
        }

        /// <summary>
        /// Blank text is not false, so a missing Enable counts as enabled. Text that parses as a
        /// boolean is false only for "false" in any casing. Otherwise an optional 0x prefix selects
        /// hex, and only a value that parses as zero is false: "0" and "0x00" disable, while "1",
        /// "0x1" and unparsable text such as "yes" enable.
        /// </summary>
        private static bool IsFalse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            bool bValue = false;
            if (bool.TryParse(value, out bValue))
                return !bValue;

            var style = NumberStyles.Number;

            if (value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                value = value.Substring(2);
                style = NumberStyles.HexNumber;
            }

            int iValue = 0;
            return int.TryParse(value, style, CultureInfo.InvariantCulture, out iValue) && iValue == 0;
        }
        public bool CanBeUsed
        {
            get
            {
                // A channel is usable only when no excluding channel is in use and, if it has a
                // sync manager, that manager's Enable is not false.
                if (_exclude == null || (_exclude.FirstOrDefault(e=>e.IsUsed) == null))
                {
                    if (_syncManager != null)
                        return IsEnabledValue(_syncManager.Enable);
                    else
                        return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Starts true; AddEntry, Remove, MoveEntry and Load clear it, and LoadDefaultEntries sets
        /// it again.
        /// </summary>
        private bool _isPredefinedConfig = true;
        public bool IsPredefinedConfig
        {
            get { return _isPredefinedConfig; }
            private set
            {
                if (_isPredefinedConfig != value)
                {
                    _isPredefinedConfig = value;
                    NotifyPropertyChanged("IsPredefinedConfig");
                }
            }
        }

        
        /// <summary>
        /// This records the exclusion on this side only; the other channel needs its own call for
        /// the rule to work in both directions.
        /// </summary>
        public void AddMutuallyExclusiveChannel(PDOList excluded)
        {
            if (!_exclude.Contains(excluded))
                _exclude.Add(excluded);
        }

        public void LoadDefaultEntries()
        {
            // Unlike Load, this has no read-only guard, so it also resets fixed or unused
            // channels; the Clear and each Add raise the collection handler.
            _entries.Clear();
            if (_defaultEntries != null)
            {
                foreach (var entry in _defaultEntries)
                    AddEntryInternal(entry);
            }
            IsPredefinedConfig = true;
        }

        /// <summary>
        /// Replaces the entries with copies of a known configuration's entries. If the last one
        /// reports IsLastNULL after its refresh, that entry's Remove is called.
        /// </summary>
        public void Load(PDOConfig config)
        {
            if (IsReadOnly)
                throw new InvalidOperationException();
            _entries.Clear();
            foreach (var entry in config.Entries)
                AddEntryInternal(entry);
            var last = _entries.LastOrDefault();
            if (last != null)
            {
                last.UpdateIsLast();
                if (last.IsLastNULL)
                    last.Remove();
            }
            IsPredefinedConfig = false;
        }
    }
}
