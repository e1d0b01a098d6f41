using Jalvador.EtherCATLib.Models.EniWrapper;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Properties;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// Entry list of a PDO mapping
    /// </summary>
    public class PDOMapping : NotifyPropertyChangedBase, IPDOList, IDisposable
    {
        // fields / properties
        private bool _isFixed, _isMandatory, _isUsed;
        /// <summary>
        /// Copies of the device defaults, owned by this mapping; reloaded by LoadDefaultEntries and
        /// compared by IsPredefinedConfigComplete.
        /// </summary>
        private IEnumerable<Pdo> _defaultEntries;
        private PDOAssignment _assignment;
        private int _syncManager;
        private Slot _slot;

        /// <summary>
        /// Creates a new instance of the <see cref="PDOMapping"/> class
        /// </summary>
        /// <param name="predefinedName">Predefined name of the <see cref="PDOMapping"/></param>
        /// <param name="address">Address of the <see cref="PDOMapping"/> in the <see cref="Device.ObjectDictionary"/></param>
        /// <param name="isFixed">True if the <see cref="PDOMapping"/> is read-only</param>
        /// <param name="isMandatory">True if the <see cref="PDOMapping"/> is mandatory</param>
        /// <param name="defaultEntries">Default <see cref="IEnumerable{Pdo}"/> entries</param>
        /// <param name="device">The owning <see cref="Device"/></param>
        public PDOMapping(string predefinedName, string address, bool isFixed, bool isMandatory, IEnumerable<Pdo> defaultEntries, Slot slot, Device device, int syncManager)
        {
            Device = device;
            PredefinedName = predefinedName;
            _slot = slot;
            Address = address;
            _isFixed = isFixed;
            _isMandatory = isMandatory;
            // Each default is copied with this mapping as owner, so the stored defaults never
            // share instances with caller lists or with the live entries.
            _defaultEntries = defaultEntries?.Select(e => e.Copy(this)).ToList();

            // Subscribed before the initial load so later collection changes reach the assignment;
            // at construction no assignment is bound yet, so the initial load notifies nobody.
            _entries.CollectionChanged += OnEntriesCollectionChanged;
            // Runs before any assignment exists, so the entries cannot resolve controller mappings
            // yet; BindToManager reloads once a manager is attached.
            LoadDefaultEntries();

            if (_slot != null)
            {
                _slot.PropertyChanged += OnSlotPropertyChanged;
            }
            // Stored after the default load, so any entry read of SyncManager during that load
            // sees the initial field value rather than this argument.
            _syncManager = syncManager; 
        }

        /// <summary>
        /// Attaching a manager resets the entries to the defaults only on the first binding (null
        /// to non-null); rebinding keeps the user's entries.
        /// </summary>
        public void BindToManager(PDOAssignment manager)
        {
            bool managerWasNull = _assignment == null;
            _assignment = manager;

            if (managerWasNull && manager != null)
            {
                // Reload so each default entry's UpdatePdoInfo runs again now that MappingFactory
                // and the dictionaries are available through the manager.
                LoadDefaultEntries();
            }
        }

        /// <summary>
        /// Slot changes alter derived texts and offsets, so the dependent properties are re-raised
        /// and the assignment is marked modified for every slot property change.
        /// </summary>
        private void OnSlotPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Slot.SlotIndex))
            {
                NotifyPropertyChanged(nameof(DisplayName));
            }
            else if(e.PropertyName == nameof(Slot.SlotIndexOffset))
            {
                NotifyPropertyChanged(nameof(AddressEffective));
            }
            else if(e.PropertyName == nameof(Slot.SlotPdoEntryOffset))
            {
                // SlotIndexOffset mirrors Slot.SlotPdoEntryOffset, not Slot.SlotIndexOffset; the
                // naming differs between the two classes.
                NotifyPropertyChanged(nameof(SlotIndexOffset));
            }

            if (_assignment != null)
            {
                _assignment.NotifyModified();
            }
        }

        private void OnSyncManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Any add, remove, move or clear of entries changes the process data image, so the
        /// assignment recomputes it.
        /// </summary>
        private void OnEntriesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_assignment != null)
            {
                _assignment.UpdateProcessData();
            }
        }

        /// <summary>
        /// Adds an <see cref="Entry"/> to the End of this <see cref="PDOMapping"/>
        /// </summary>
        /// <param name="entry"></param>
        public Pdo AddEntry(Pdo entry)
        {
            // Fixed or unused mappings reject edits; callers must check IsReadOnly first.
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            Pdo added = AddEntryInternal(entry);
            IsPredefinedConfig = false;
            return added;
        }

        /// <summary>
        /// Stores a copy owned by this mapping, never the passed instance, and does not touch
        /// IsPredefinedConfig; callers decide that flag.
        /// </summary>
        private Pdo AddEntryInternal(Pdo entry)
        {
            Pdo added = entry.Copy(this);

            _entries.Add(added);
            added.PropertyChanged += OnEntryPropertyChanged;

            if (_assignment != null)
            {
                _assignment.NotifyModified();
            }
            return added;
        }

        private void OnEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mapping error changes are derived state, not user edits, so they do not mark the
            // assignment modified.
            if (e.PropertyName != nameof(Pdo.MappingError) && e.PropertyName != nameof(Pdo.HasMappingError))
            {
                if (_assignment != null)
                {
                    _assignment.NotifyModified();
                }
            }
        }

        /// <summary>
        /// Removes the <see cref="Entry"/> from this <see cref="PDOMapping"/>
        /// </summary>
        /// <param name="entry"></param>
        public void Remove(Pdo entry)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            // The index is taken before removal so the neighbours' IsLast flags can be recomputed
            // from the previous entry onward.
            int index = _entries.IndexOf(entry);
            if (index >= 0)
            {
                // Unsubscribed only if it was really removed, but the entry is disposed either way
                // once it was found.
                if (_entries.Remove(entry))
                {
                    entry.PropertyChanged -= OnEntryPropertyChanged;
                }

                // Update IsLast
                for (int i = Math.Max(0, index - 1); i < _entries.Count; i++)
                {
                    _entries[i].UpdateIsLast();
                }

                entry.Dispose();

                IsPredefinedConfig = false;

                if (_assignment != null)
                {
                    _assignment.NotifyModified();
                }
            }
        }

        /// <summary>
        /// Indices follow ObservableCollection.Move and throw if out of range; the positions
        /// whose IsLast can change are refreshed afterwards.
        /// </summary>
        public void MoveEntry(int oldIndex, int newIndex)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            _entries.Move(oldIndex, newIndex);

            // After the move oldIndex holds the shifted neighbour, and a forward move shifts the
            // former occupant of newIndex back one slot, so these positions are refreshed to fix IsLast.
            _entries[oldIndex].UpdateIsLast();
            _entries[newIndex].UpdateIsLast();
            if (newIndex > oldIndex)
            {
                _entries[newIndex - 1].UpdateIsLast();
            }

            IsPredefinedConfig = false;

            if (_assignment != null)
            {
                _assignment.NotifyModified();
            }
        }

        /// <summary>
        /// Raises the <see cref="NotifyPropertyChangedBase.PropertyChanged"/> event with the property changed
        /// <see cref="IPDOList.IsComplete"/>
        /// </summary>
        public void RaiseComplete()
        {
            NotifyPropertyChanged(nameof(IsComplete));
        }

        /// <summary>
        /// Null until a manager is bound, so entries cannot resolve mappings before BindToManager.
        /// </summary>
        public IProcessVariableMappingFactory MappingFactory => _assignment?.MappingFactory; 

        // properties
        /// <summary>
        /// Device that owns this <see cref="PDOMapping"/>
        /// </summary>
        public Device Device { get; private set; }

        public PDOAssignment Manager => _assignment;

        public int SyncManager
        {
            get
            {
                // A negative value means the description gave no sync manager; the assignment's
                // index is used then, and Manager must be bound or this throws.
                if(_syncManager < 0)
                {
                    // Use the assignment's parent pdo - required because the sync managers change for multi channel modules
                    return Manager.SyncManagerIndex;
                }
                return _syncManager;
            }

            set
            {
                _syncManager = value;
                NotifyPropertyChanged(nameof(SyncManager));
            }
        }

        public Slot Slot => _slot;

        public uint SlotIndexOffset => _slot == null ? 0 : _slot.SlotPdoEntryOffset;

        /// <summary>
        /// 0x800 is the base used when there is no slot; the template uses the same value.
        /// </summary>
        public uint SlotIndexOffsetBase => _slot == null ? 0x800 : _slot.SlotPdoEntryOffsetBase;

        /// <summary>
        /// Was at least one sub-<see cref="Entry"/> mapped
        /// </summary>
        public bool IsComplete => _entries.Count > 0 && _entries.FirstOrDefault(e => !e.IsConfigured) == null;
        /// <summary>
        /// True if this <see cref="PDOMapping"/> has a default config
        /// </summary>
        public bool HasPredefinedConfig => _defaultEntries != null && _defaultEntries.Any();
        /// <summary>
        /// True if all <see cref="_defaultEntries"/> are configured
        /// </summary>
        public bool IsPredefinedConfigComplete => HasPredefinedConfig && _defaultEntries.FirstOrDefault(e => !e.IsConfigured) == null;

        /// <summary>
        /// Gets the current device dictionary
        /// </summary>
        public IReadOnlyList<ObjectEntry> DeviceDictionary => Manager?.GetDeviceObjects(this.Slot);

        /// <summary>
        /// Gets the current controller dictionary
        /// </summary>
        public IEnumerable<ObjectInfo> ControllerDictionary => Manager.GetControllerObjects();

        /// <summary>
        /// True if list represents a Rx-Pdo
        /// false if list represent a Tx-Pdo
        /// </summary>
        public bool IsRxPdo => _assignment.IsRxPdo;

        /// <summary>
        /// Gets the predefined name of the <see cref="PDOMapping"/>
        /// </summary>
        public string PredefinedName { get; }
        /// <summary>
        /// Gets the display name of the <see cref="PDOMapping"/>
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Decorations are applied in order: module prefix, exclusion, mandatory, fixed;
                // each wraps the previous text.
                string name = string.Format(Localizable.StrPDOMapping_0_, AddressEffective);

                if(Slot != null)
                {
                    name = Slot.Module.DisplayName + "\\" + name;
                }

                if (!CanBeUsed)
                {
                    // CanBeUsed false guarantees at least one used exclusion, so FirstOrDefault is
                    // not null here.
                    name = string.Format(Localizable.Str_0_ExcludedBy_1_, name, _exclude.FirstOrDefault(e => e.IsUsed).Address);
                }
                if (IsMandatory)
                {
                    name = string.Format(Localizable.Str_0_Mandatory_, name);
                }

                if(IsFixed)
                {
                    name = string.Format(Localizable.Str_0_Fixed_, name);
                }
                
                return name;
            }
        }

        /// <summary>
        /// Holds the address of the <see cref="PDOMapping"/>
        /// </summary>
        private string _address = string.Empty;
        /// <summary>
        /// Gets the address of the <see cref="PDOMapping"/>
        /// </summary>
        public string Address
        {
            get { return _address; }
            private set
            {
                if (_address != value)
                {
                    _address = value;
                    NotifyPropertyChanged(nameof(Address));
                    NotifyPropertyChanged(nameof(AddressEffective));

                    if (_assignment != null)
                    {
                        _assignment.NotifyModified();
                    }
                }
            }
        }

        public string AddressEffective
        {
            get
            {
                // The slot's index offset is added to the parsed base address, e.g. base 0x1600
                // with offset 0x10 gives "0x1610"; formatted with at least four hex digits.
                uint address = Device.ParseHexDecValue(Address);

                if(Slot != null)
                {
                    address += Slot.SlotIndexOffset;
                }

                return $"0x{address:X4}";
            }
        }

        /// <summary>
        /// Gets if the <see cref="PDOMapping.Address"/> is read-only
        /// </summary>
        public bool IsFixed => _isFixed;
        /// <summary>
        /// Gets if the <see cref="PDOMapping"/> is read-only. Checks if <see cref="IsFixed"/> or if not <see cref="IsUsed"/>
        /// </summary>
        public bool IsReadOnly => _isFixed || !IsUsed;
        /// <summary>
        /// Gets if the mapping is mandatory
        /// </summary>
        public bool IsMandatory => _isMandatory;
        /// <summary>
        /// Gets an <see cref="IEnumerable{Entry}"/> from all <see cref="Entry"/> objects
        /// </summary>
        public IEnumerable<Pdo> Entries => _entries;
        /// <summary>
        /// Gets an <see cref="IEnumerable{Entry}"/> from all default <see cref="Entry"/> objects
        /// </summary>
        public IEnumerable<Pdo> DefaultEntries => _defaultEntries;
        /// <summary>
        /// Gets or sets if the <see cref="PDOMapping"/> is used. <see cref="IsMandatory"/> always returns true
        /// </summary>
        public bool IsUsed
        {
            // Mandatory mappings always report used, whatever was set.
            get { return _isMandatory || _isUsed; }
            set
            {
                // A request to enable is silently dropped while any excluding mapping is in use.
                value = value && CanBeUsed;
                if (_isUsed != value)
                {
                    _isUsed = value;

                    NotifyPropertyChanged(nameof(IsUsed));

                    // Enabling this one disables every mutually exclusive partner; in all cases
                    // the partners re-raise CanBeUsed and DisplayName because their availability
                    // depends on this state.
                    if (_exclude != null && _exclude.Any())
                    {
                        foreach (PDOMapping mapping in _exclude)
                        {
                            if(IsUsed)
                            {
                                // Disabling a partner recurses into its setter, which updates its
                                // own partners and process data.
                                mapping.IsUsed = false;
                            }
                            mapping.NotifyPropertyChanged(nameof(CanBeUsed));
                            mapping.NotifyPropertyChanged(nameof(DisplayName));
                        }
                    }

                    NotifyPropertyChanged(nameof(IsReadOnly));

                    if (_assignment != null)
                    {
                        _assignment.UpdateProcessData();
                    }

                    // If this PDO was used, update the entries if they have no mapping
                    if(_isUsed && MappingFactory != null)
                    {
                        foreach(var e in Entries)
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

        /// <summary>
        /// Gets the bit Length of the <see cref="PDOMapping"/>. Returns 0 if the mapping is not used (<see cref="IsUsed"/>)
        /// </summary>
        public int BitLengthLocal
        {
            get
            {
                int length = 0;
                if (IsUsed)
                {
                    foreach (Pdo e in Entries)
                    {
                        // BitLenLocal must be a decimal integer text or this throws; the sum is
                        // over all entries, e.g. 16 + 8 + 8 gives 32.
                        length += int.Parse(e.BitLenLocal);
                    }
                }
                return length;
            }
        }

        #region Mutually exclusive mappings
        /// <summary>
        /// A <see cref="PDOMapping"/> is enabled if it is not "false" and not "0"
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsEnabledValue(string value)
        {
            return !IsFalse(value);
        }

        /// <summary>
        /// Only explicit false values count as disabled: empty, whitespace and unparseable text are
        /// treated as enabled.
        /// </summary>
        private static bool IsFalse(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            bool boValue = false;
            if (bool.TryParse(value, out boValue))
            {
                // If the inversion is false the booleans match
                return !boValue;
            }

            // We try to parse hex or dec
            var style = System.Globalization.NumberStyles.Number;
            // "0x" prefix switches to hex parsing, so "0x0" and "0" both mean disabled and "0x10"
            // means enabled.
            if (value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                value = value.Substring(2);
                style = System.Globalization.NumberStyles.HexNumber;
            }

            if (Int32.TryParse(value, style, System.Globalization.CultureInfo.InvariantCulture, out int intValue))
            {
                return intValue == 0;
            }

            return false;
            }

        /// <summary>
        /// Usable only while none of the excluding mappings is used.
        /// </summary>
        public bool CanBeUsed => _exclude == null || _exclude.FirstOrDefault(e => e.IsUsed) == null;
        private ObservableCollection<PDOMapping> _exclude = new ObservableCollection<PDOMapping>();
        /// <summary>
        /// Add a <see cref="PDOMapping"/> that excludes the use of this <see cref="PDOMapping"/>
        /// </summary>
        /// <param name="excluded"></param>
        public void AddMutuallyExclusiveChannel(PDOMapping excluded)
        {
            // Duplicates are ignored; the relation is stored one way only, callers must add both
            // directions for symmetric exclusion.
            if (!_exclude.Contains(excluded))
            {
                _exclude.Add(excluded);
            }
        }
        /// <summary>
        /// Gets if this <see cref="PDOMapping"/> can exclude the use of another <see cref="PDOMapping"/>
        /// </summary>
        public bool HasMutuallyExclusiveChannels => _exclude.Any();
        /// <summary>
        /// Gets all mapping that exclude the use of this one
        /// </summary>
        public IEnumerable<PDOMapping> ExcludedBy => _exclude;
        #endregion

        /// <summary>
        /// Holds if the <see cref="PDOMapping.Entries"/> all match to the <see cref="_defaultEntries"/>
        /// </summary>
        private bool _isPredefinedConfig = true;
        /// <summary>
        /// Gets if the <see cref="PDOMapping.Entries"/> all match to the <see cref="_defaultEntries"/>
        /// </summary>
        public bool IsPredefinedConfig
        {
            get { return _isPredefinedConfig; }
            private set
            {
                if(_isPredefinedConfig != value)
                {
                    _isPredefinedConfig = value;
                    NotifyPropertyChanged(nameof(IsPredefinedConfig));
                }
            }
        }

        /// <summary>
        /// Holds the list of mapping entries
        /// </summary>
        private ObservableCollection<Pdo> _entries = new ObservableCollection<Pdo>();

        /// <summary>
        /// Loads the default entries of this <see cref="PDOMapping"/>
        /// </summary>
        public void LoadDefaultEntries()
        {
            // Load clears the flag, so it is set back to true afterwards; the order matters.
            Load(_defaultEntries);
            IsPredefinedConfig = true;
        }

        /// <summary>
        /// Copies the <see cref="Entry"/> items of one <see cref="PDOMapping"/> to another one
        /// </summary>
        /// <param name="other">The other <see cref="PDOMapping"/>to copy to</param>
        public void CopyTo(PDOMapping other)
        {
            // Entries are disposed and unsubscribed before clearing, or the old entries would keep
            // raising into the target.
            other.DisposeEntries();
            other._entries.Clear();
            foreach (Pdo entry in _entries)
            {
                Pdo other_entry = other.AddEntryInternal(entry);
                if (other_entry != null)
                {
                    // UpdatePdoInfo resolves each copy against the target's own dictionaries and
                    // mapping factory.
                    other_entry.UpdatePdoInfo();
                }
            }
            other.IsPredefinedConfig = IsPredefinedConfig;
            
            // Check if the last entry should be deleted
            var lastEntry = other._entries.LastOrDefault();
            if (lastEntry != null)
            {
                lastEntry.UpdateIsLast();

                // A trailing placeholder entry is dropped so copies do not end in an empty padding
                // slot.
                if (lastEntry.IsLastNULL)
                {
                    lastEntry.Remove();
                }
            }
        }

        /// <summary>
        /// Loads a config from an <see cref="IEnumerable{Entry}"/>
        /// </summary>
        /// <param name="entries"></param>
        public void Load(IEnumerable<Pdo> entries)
        {
            // Null input just leaves the list empty.
            DisposeEntries();
            _entries.Clear();
            if(entries != null)
            {
                foreach (Pdo entry in entries)
                {
                    Pdo copy = AddEntryInternal(entry);
                    if (copy != null)
                    {
                        copy.UpdatePdoInfo();
                    }
                }
            }
            // Any explicit load counts as a non-default configuration; LoadDefaultEntries
            // overrides this afterwards.
            IsPredefinedConfig = false;
        }

        /// <summary>
        /// Loads a <see cref="PDOMappingTemplate"/> into this <see cref="PDOMapping"/>
        /// </summary>
        /// <param name="config"></param>
        public void Load(PDOMappingTemplate config)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            DisposeEntries();
            _entries.Clear();
            // Template entries are copied without UpdatePdoInfo, unlike the other Load and CopyTo.
            foreach (Pdo entry in config.Entries)
            {
                AddEntryInternal(entry);
            }

            // Check if the last entry should be deleted
            var lastEntry = _entries.LastOrDefault();
            if (lastEntry != null)
            {
                lastEntry.UpdateIsLast();

                // Templates always end with a padding entry; it is removed here when UpdateIsLast
                // marks it as a trailing empty one.
                if(lastEntry.IsLastNULL)
                {
                    lastEntry.Remove();
                }
            }

            IsPredefinedConfig = false;
        }

        /// <summary>
        /// Detaches from slot and entries so neither keeps this mapping alive through event
        /// handlers.
        /// </summary>
        public void Dispose()
        {
            _entries.CollectionChanged -= OnEntriesCollectionChanged;
            if (_slot != null)
            {
                _slot.PropertyChanged -= OnSlotPropertyChanged;
                _slot = null;
            }

            DisposeEntries();
        }

        private void DisposeEntries()
        {
            foreach (Pdo entry in _entries)
            {
                entry.PropertyChanged -= OnEntryPropertyChanged;
                entry.Dispose();
            }
        }
    }
}
