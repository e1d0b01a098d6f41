/*
 * Holds an editable list of PDO entries that serves as a template for comparing with or creating
 * PDO mappings. It is built either from explicit values or from an ESI PDO description; the latter
 * converts each ESI entry through CreateEntry and then defers to the first constructor. Both
 * routes end with a padding entry appended, so a new template always has at least one entry. An
 * optional Slot supplies the index offsets, and its changes are forwarded as change notifications.
 * Dispose detaches the slot and disposes every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace Jalvador.EtherCATLib.Models
{
    using System.ComponentModel;
    using EniWrapper;
    using Jalvador.BaseLib;

    /// <summary>
    /// A template of mapping for comparison or new created <see cref="PDOMapping"/>s
    /// </summary>
    public class PDOMappingTemplate : NotifyPropertyChangedBase, IPDOList, IDisposable
    {
        #region State
        /// <summary>
        /// _fixed alone drives IsReadOnly, so a fixed template rejects AddEntry, Remove and
        /// MoveEntry; _mandatory is only reported through IsMandatory.
        /// </summary>
        private bool _fixed, _mandatory, _isRxPdo;
        /// <summary>
        /// Stored as passed and exposed through Excluded; it is null when the ESI PDO has no
        /// Exclude elements.
        /// </summary>
        private IEnumerable<string> _excluded;
        private Slot _slotInstance;
        /// <summary>
        /// Static, so one list is shared by every instance and returned as DeviceDictionary; the
        /// shown code never adds to it.
        /// </summary>
        private static List<ObjectInfo> _readonly = new List<ObjectInfo>();
        private bool _overwrittenByModule;
        #endregion

        /// <summary>
        /// Entries may be null, in which case the template holds only the padding entry. A
        /// syncManager of -1 is what the ESI constructor passes when no Sm is specified.
        /// </summary>
        public PDOMappingTemplate(string index, string name, bool @fixed, bool mandatory, IEnumerable<Pdo> entries, bool isRxPdo, IEnumerable<string> excluded, int syncManager, Slot slotInstance, bool overwrittenByModule)
        {
            _overwrittenByModule = overwrittenByModule;
            _slotInstance = slotInstance;

            if (_slotInstance != null)
            {
                // Subscribed here and released again in AssignSlot and Dispose.
                _slotInstance.PropertyChanged += OnSlotPropertyChanged;
            }

            _index = index;
            _name = name;
            _fixed = @fixed;
            _mandatory = mandatory;

            if (entries != null)
            {
                foreach (Pdo entry in entries)
                {
                    // Each given entry goes through Copy with this template as its argument before
                    // it is stored.
                    _entries.Add(entry.Copy(this));
                }
            }
            // AddEntryInternal is used instead of AddEntry because _fixed is already set above,
            // and AddEntry would throw for a fixed template.
            AddEntryInternal(new Pdo(null)); // add padding ( Index 0x00000000:00 )

            _isRxPdo = isRxPdo;
            _excluded = excluded;
            _syncManager = syncManager;
        }

        private void OnSlotPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The two checks are independent, and each property change raises only its own
            // dependent notification.
            if(e.PropertyName == nameof(Slot.SlotPdoEntryOffset))
            {
                NotifyPropertyChanged(nameof(SlotIndexOffset));
            }
            if(e.PropertyName == nameof(Slot.SlotIndexOffset))
            {
                NotifyPropertyChanged(nameof(IndexEffective));
            }
        }

        /// <summary>
        /// Missing ESI fields fall back to defaults: an empty string for index and name, -1 for an
        /// unspecified Sm, and false for OverwrittenByModule. Only the first Name element is used.
        /// A null Entry array yields null entries, leaving just the padding.
        /// </summary>
        public PDOMappingTemplate(ESI.PdoType pdo, bool isRxPdo, Slot slotInstance, IEnumerable<ObjectInfo> knownRxPdoObjects, IEnumerable<ObjectInfo> knownTxPdoObjects)
            : this(pdo.Index != null ? Device.EsiHexToEcHex(pdo.Index.Value, false) : string.Empty,
                pdo.Name != null ? pdo.Name[0].Value : string.Empty,
                pdo.Fixed,
                pdo.Mandatory,
                pdo.Entry?.Select(entry =>
                    CreateEntry(entry,
                                isRxPdo,
                                slotInstance != null,
                                slotInstance != null ? slotInstance.SlotPdoEntryOffsetBase : 0x800,
                                knownRxPdoObjects,
                                knownTxPdoObjects)
                ),
                isRxPdo,
                pdo.Exclude?.Select(ex => ex.Value),
                pdo.SmSpecified ? pdo.Sm : -1,
                slotInstance,
                pdo.OverwrittenByModuleSpecified ? pdo.OverwrittenByModule : false)
        { }

        /// <summary>
        /// Without a Name, the entry is labelled with its raw ESI index. The translation call is
        /// chosen by isRxPDO, and the 0x800 offset base passed in when no slot exists matches the
        /// default of SlotIndexOffsetBase.
        /// </summary>
        private static Pdo CreateEntry(ESI.PdoTypeEntry entry,
                                       bool isRxPDO,
                                       bool useSlotOffset,
                                       uint slotPdoEntryOffset,
                                       IEnumerable<ObjectInfo> knownRxPdoObjects,
                                       IEnumerable<ObjectInfo> knownTxPdoObjects)
        {
            return new Pdo(
                entry.Index != null ? Device.EsiHexToEcHex(entry.Index.Value, false) : string.Empty,
                Device.EsiHexToEcHex(entry.SubIndex, false),
                entry.BitLen.ToString(),
                string.Empty,
                entry.Name != null ? entry.Name[0].Value : (entry.Index != null ? entry.Index.Value : string.Empty),
                entry.Index != null ?
                    (isRxPDO ? Device.TranslateRxAddressToName(Device.EsiHexToEcHex(entry.Index.Value, false), entry.BitLen, useSlotOffset, slotPdoEntryOffset, knownRxPdoObjects) :
                    Device.TranslateTxAddressToName(Device.EsiHexToEcHex(entry.Index.Value, false), entry.BitLen, useSlotOffset, slotPdoEntryOffset, knownTxPdoObjects))
                    : string.Empty,
                entry.DataType != null ? entry.DataType.Value : string.Empty,
                "0",
                false,
                null);
        }

        /// <summary>
        /// Adds an <see cref="Entry"/> to the End of this <see cref="PDOMappingTemplate"/>
        /// </summary>
        /// <param name="entry"></param>
        public Pdo AddEntry(Pdo entry)
        {
            // Fixed templates are read-only, so external additions are refused.
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            return AddEntryInternal(entry);
        }

        /// <summary>
        /// No read-only check is made here, which lets the constructor add padding even to fixed
        /// templates.
        /// </summary>
        private Pdo AddEntryInternal(Pdo entry)
        {
            Pdo added = entry.Copy(this);
            _entries.Add(added);
            return added;
        }

        /// <summary>
        /// Removes the <see cref="Entry"/> from this <see cref="PDOMappingTemplate"/>
        /// </summary>
        /// <param name="entry"></param>
        public void Remove(Pdo entry)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            // The position is taken before removal so the IsLast refresh can start just before the
            // gap. Example: with four entries, removing index 3 refreshes only index 2, the new
            // last entry; removing index 0 refreshes from index 0 to the end.
            int index = _entries.IndexOf(entry);
            if (index >= 0)
            {
                _entries.Remove(entry);

                // Update IsLast
                for (int i = Math.Max(0, index - 1); i < _entries.Count; i++)
                {
                    _entries[i].UpdateIsLast();
                }

                // The entry is disposed only when it was actually found in this list.
                entry.Dispose();
            }
        }

        public void MoveEntry(int oldIndex, int newIndex)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            // ObservableCollection.Move throws if either index is out of range, before any IsLast
            // refresh happens.
            _entries.Move(oldIndex, newIndex);

            // After the move oldIndex holds the shifted neighbour, and a forward move shifts the
            // former occupant of newIndex back one slot, so these positions are refreshed to fix IsLast.
            _entries[oldIndex].UpdateIsLast();
            _entries[newIndex].UpdateIsLast();
            // Example: moving 0 to 2 in [A,B,C,D] gives [B,C,A,D], which refreshes B at 0, A at 2
            // and C at 1. Moving backward from 2 to 0 gives [C,A,B,D] and refreshes only positions
            // 2 and 0.
            if (newIndex > oldIndex)
            {
                _entries[newIndex - 1].UpdateIsLast();
            }
        }

        /// <summary>
        /// Raises the <see cref="NotifyPropertyChangedBase.PropertyChanged"/> event with the property changed
        /// <see cref="PDOMapping.IsComplete"/>
        /// </summary>
        public void RaiseComplete()
        {
            NotifyPropertyChanged(nameof(IsComplete));
        }

        /// <summary>
        /// Assigns the <see cref="Slot"/> of this template
        /// </summary>
        /// <param name="slotInstance"></param>
        public void AssignSlot(Slot slotInstance)
        {
            // The old slot is unsubscribed first so that it no longer raises notifications on this
            // template after being replaced.
            if (_slotInstance != null)
            {
                _slotInstance.PropertyChanged -= OnSlotPropertyChanged;
            }

            _slotInstance = slotInstance;

            if(_slotInstance != null)
            {
                _slotInstance.PropertyChanged += OnSlotPropertyChanged;
            }

            // All three values derive from the slot, so each is announced even when the same slot
            // or null is assigned again.
            NotifyPropertyChanged(nameof(SlotIndexOffset));
            NotifyPropertyChanged(nameof(SlotIndexOffsetBase));
            NotifyPropertyChanged(nameof(IndexEffective));
        }

        // properties
        public IProcessVariableMappingFactory MappingFactory => null;
        /// <summary>
        /// A template has no owning device or mapping factory, so both report null.
        /// </summary>
        public Device Device => null;

        public bool OverwrittenByModule => _overwrittenByModule;

        public uint SlotIndexOffset => _slotInstance == null ? 0 : _slotInstance.SlotPdoEntryOffset;
        /// <summary>
        /// 0x800 is the base used when no slot is assigned.
        /// </summary>
        public uint SlotIndexOffsetBase => _slotInstance == null ? 0x800 : _slotInstance.SlotPdoEntryOffsetBase;

        /// <summary>
        /// True if this <see cref="PDOMappingTemplate"/> represents a Rx-Pdo
        /// False if this <see cref="PDOMappingTemplate"/> represents a Tx-Pdo
        /// </summary>
        public bool IsRxPdo => _isRxPdo;
        /// <summary>
        /// Gets if the <see cref="PDOMapping"/> is read-only
        /// </summary>
        public bool IsReadOnly => _fixed;
        /// <summary>
        /// Gets if the mapping is mandatory
        /// </summary>
        public bool IsMandatory => _mandatory;
        /// <summary>
        /// Was at least one sub-<see cref="Entry"/> mapped
        /// </summary>
        public bool IsComplete => _entries.Count > 0 && _entries.FirstOrDefault(e => !e.IsConfigured) == null;
        /// <summary>
        /// Holds the <see cref="Index"/> of the <see cref="PDOMapping"/>
        /// </summary>
        private string _index = string.Empty;
        /// <summary>
        /// Gets or sets the <see cref="Index"/> of the <see cref="PDOMapping"/>
        /// </summary>
        public string Index
        {
            get { return _index; }
            set
            {
                // Notifications fire only on an actual change, and IndexEffective is raised too
                // because it is derived from Index.
                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged(nameof(Index));
                    NotifyPropertyChanged(nameof(IndexEffective));
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="Index"/> of the <see cref="PDOMapping"/> offset by <see cref="Slot.SlotIndexOffset"/>
        /// </summary>
        public string IndexEffective
        {
            get
            {
                if (_slotInstance == null)
                {
                    return Index;
                }
                else
                {
                    // The slot's index offset is cast to int and combined with Index by
                    // Device.FormatIndex.
                    return Device.FormatIndex(Index, (int)_slotInstance.SlotIndexOffset);
                }                
            }
        }

        /// <summary>
        /// Holds the name of the <see cref="PDOMapping"/>
        /// </summary>
        private string _name = string.Empty;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }


        /// <summary>
        /// The interface view returns the same collection that the public Entries property exposes.
        /// </summary>
        IEnumerable<Pdo> IPDOList.Entries => _entries;
        public IReadOnlyList<ObjectEntry> DeviceDictionary => _readonly;
        public IEnumerable<ObjectInfo> ControllerDictionary => Enumerable.Empty<ObjectInfo>();
        public ObservableCollection<Pdo> Entries => _entries;
        public IEnumerable<string> Excluded => _excluded;
        /// <summary>
        /// Holds the list of mapping entries
        /// </summary>
        private ObservableCollection<Pdo> _entries = new ObservableCollection<Pdo>();
        /// <summary>
        /// Defaults to -1; the constructor overwrites it with the passed value.
        /// </summary>
        private int _syncManager = -1;
        public int SyncManager => _syncManager;

        public void Dispose()
        {
            // Passing null detaches the slot handler and raises the offset notifications once
            // more.
            AssignSlot(null);

            foreach (Pdo entry in _entries)
            {
                entry.Dispose();
            }
            // Cleared after disposal, so the template holds no disposed entries.
            _entries.Clear();
        }
    }
}
