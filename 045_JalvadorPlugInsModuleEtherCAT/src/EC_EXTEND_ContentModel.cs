/*
 * Adds PDO editing to the EC_EXTEND XML content model. A PdoConfig moves one of its PdoEntry items
 * inside a single undo group that keeps each entry's Order equal to its position. A PdoEntry wraps
 * one entry element with value entries for name, index, sub-index, bit length, data type, length,
 * flags, channels and axis offset. Renaming an entry between custom (empty or "UNKNOWN") and
 * predefined clears the fields that no longer apply and fills defaults, and a data type change
 * fills the bit length, except while SetRawXML loads XML. ValidateContent checks the raw element
 * for duplicates, unexpected nodes and the tags each kind needs or should not have.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    #region public class EC_EXTENDContentModel : Jalvador.SharedLibrary.XmlContentModel.XmlContentModel<EC_EXTENDContentModel>
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        #region Pdo Configurator

        #region public partial class PdoConfig
        public partial class PdoConfig : EntryWithSubEntriesNameAndIndex<PdoConfigCollection, PdoConfig, PdoEntry, SlaveConfig>
        {
            /// <summary>
            /// Moves the entry at position o to position n in col. A move whose target n is the
            /// last slot is refused when the entry currently there is the trailing NULL entry, so
            /// that entry stays at the end.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "<保留>")]
            private void MovePdoEntry(ObservableCollection<PdoEntry> col, int o, int n)
            {
                // Only the last slot is guarded; with four entries ending in a NULL entry, a
                // target of 3 returns here and nothing is recorded on the undo stack.
                if (n == col.Count - 1)
                {
                    if (col[n] is { IsLastNULL: true })
                    {
                        return;
                    }
                }

                var model = this.Model;
                // The renumbering step, the move and the second renumbering step share one undo
                // group, so a single undo reverses all three.
                using (new UndoGroupScope(model.UndoStack, Localizable.StrMovePDOEntry))
                {
                    // A group is undone in reverse, so this step, added before the move, renumbers
                    // Order from the collection position once the move is undone.
                    model.AddSimpleUndoActionAndExecute(
                        Localizable.StrFixOrder,
                        redo: () => { },
                        undo: first =>
                        {
                            // Only positions between o and n shift. For example, moving from 1 to
                            // 4 shifts the entries at 2, 3 and 4 down by one, so positions 1
                            // through 4 are renumbered.
                            for (int i = Math.Min(o, n), end = Math.Max(o, n); i <= end; i++)
                            {
                                col[i].FixOrder();
                            }
                        });

                    // The move is done through the base class, which also records it on the undo
                    // stack under the same label.
                    MoveSubEntry(o, n, Localizable.StrMovePDOEntry);

                    // Order is recomputed from the collection position after the move is done or
                    // redone; FixOrder reads the current index, which already reflects the move.
                    model.AddSimpleUndoActionAndExecute(
                        Localizable.StrFixOrder,
                        redo: () =>
                        {
                            // Same range as in the undo branch; FixOrder must run after the move
                            // because it reads each entry's current position.
                            for (int i = Math.Min(o, n), end = Math.Max(o, n); i <= end; i++)
                            {
                                col[i].FixOrder();
                            }
                        },
                        undo: first => { });
                }
            }
        }
        #endregion

        #region public partial class PdoEntry : ContainedEntry<PdoConfig, PdoEntry>
        public partial class PdoEntry : ContainedEntry<PdoConfig, PdoEntry>
        {
            #region Value Entry With N/A
            private partial class ValueEntryWithNA : ValueEntry<PdoEntry>
            {
                /// <summary>
                /// Which custom state this value belongs to. When the owning entry's IsCustom
                /// differs, the getter hides the stored value.
                /// </summary>
                bool _isCustom;

                public override string Value
                {
                    get
                    {
                        // For example, a Length value with _isCustom false on an entry named
                        // "UNKNOWN" reads as the localized N/A text.
                        if (Container.IsCustom != _isCustom)
                        {
                            return Jalvador.SharedLibrary.Properties.Localizable.StrNA;
                        }

                        return base.Value;
                    }
                    set
                    {
                        // The setter stores the value whatever the custom state, so a hidden value
                        // is kept and reappears once the state matches again.
                        base.Value = value;
                    }
                }
            }

            #endregion
            #region Constructor
            /// <summary>
            /// Index, SubIndex, BitLen and DataType form one chain starting from Name, and Length,
            /// Flags, Channels and AxisOffset another chain that also starts from Name. The entry
            /// also subscribes to its container's collection changes so that IsLastNULL follows
            /// additions, removals and moves.
            /// </summary>
            public PdoEntry(PdoConfig config) : base(config, null, _keyEntry, false)
            {
                Name = new ValueEntry<PdoEntry>(this, null, _keyName, OnNameChanged);

                Index = new ValueEntryWithNA(this, Name, _keyIndex);

                SubIndex = new ValueEntryWithNA(this, Index, _keySubIndex);

                BitLen = new ValueEntryWithNA(this, SubIndex, _keyBitLen);

                // Selecting a data type runs AdjustBitLength with the new value, so BitLen follows
                // the type.
                DataType = new ValueEntryWithNA(this, BitLen, _keyDataType, true, (ov, nv) => AdjustBitLength(nv));

                // Length, Flags, Channels and AxisOffset are created with manditory set to false;
                // the earlier value entries keep the default.
                Length = new ValueEntryWithNA(this, Name, _keyLength, manditory: false);

                Flags = new ValueEntryWithNA(this, Length, _keyFlags, manditory: false);

                Channels = new ValueEntryWithNA(this, Flags, _keyChannels, manditory: false);

                AxisOffset = new ValueEntryWithNA(this, Channels, _keyAxisOffset, manditory: false);

                ((System.Collections.Specialized.INotifyCollectionChanged)Container.Entries).CollectionChanged += OnEntries_CollectionChanged;
            }

            #endregion


            #region public override void SetRawXML(XElement rawXML)
            /// <summary>
            /// False only while SetRawXML runs; OnNameChanged and AdjustBitLength then leave the
            /// other fields alone.
            /// </summary>
            bool _reactOnValueChanged = true;
            /// <summary>
            /// Loading XML fires the change callbacks; suspending reactions keeps values read from
            /// the file from being cleared or overwritten. The finally block restores the flag even
            /// if loading throws.
            /// </summary>
            public override void SetRawXML(XElement rawXML)
            {
                try
                {
                    _reactOnValueChanged = false;
                    base.SetRawXML(rawXML);
                }
                finally
                {
                    _reactOnValueChanged = true;
                }
            }
            #endregion
            #region public ValueEntry<PdoEntry> Name
            /// <summary>
            /// Its change callback is OnNameChanged, which drives the custom/predefined switch and
            /// the NULL state.
            /// </summary>
            public ValueEntry<PdoEntry> Name { get; }


            #endregion
            #region OnEntries_CollectionChanged
            /// <summary>
            /// Any add, remove or move in the container can change which entry is last, so every
            /// entry rechecks on each change.
            /// </summary>
            private void OnEntries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                UpdateIsLast();
            }
            #endregion
            #region UpdateIsNULL
            /// <summary>
            /// Does this item represent the NULL object?
            /// </summary>
            private void UpdateIsNULL(string name)
            {
                // The comparison ignores case, so "null" and "Null" also mark the NULL entry.
                var isNULL = string.Equals(name, NULL, StringComparison.OrdinalIgnoreCase);
                if (IsNULL != isNULL)
                {
                    IsNULL = isNULL;
                    // IsLastNULL depends on IsNULL, so it is raised here in addition to the IsNULL
                    // notification from the setter.
                    NotifyPropertyChanged(nameof(IsLastNULL));
                }
            }
            #endregion

            #region AddBeforeSelfInXml
            /// <summary>
            /// Puts the other entry's element directly before this entry's element. If either entry
            /// has no XML, nothing is inserted.
            /// </summary>
            internal void AddBeforeSelfInXml(PdoEntry entry)
            {
                if (RawXML is not null && entry.RawXML is not null)
                {
                    RawXML.AddBeforeSelf(entry.RawXML);
                }
            }
            #endregion

            public void UpdateIsLast()
            {
                var config = Container;
                // An entry without a container never counts as last. The check compares references
                // against the final item of the collection.
                var isLast = (config is not null) && (config.Entries.LastOrDefault() == this);
                if (_isLast != isLast)
                {
                    _isLast = isLast;
                    // Raised only when the last state actually flips, avoiding a notification on
                    // every collection change.
                    NotifyPropertyChanged(nameof(IsLastNULL));
                }
            }

            public ValueEntry<PdoEntry> Index { get; }

            #region property ValueEntry<PdoEntry> SubIndex
            public ValueEntry<PdoEntry> SubIndex { get; }
            #endregion

            #region property ValueEntry<PdoEntry> BitLen
            public ValueEntry<PdoEntry> BitLen { get; }
            #endregion

            #region property ValueEntry<PdoEntry> DataType
            public ValueEntry<PdoEntry> DataType { get; }
            #endregion

            #region property ValueEntry<PdoEntry> Length
            public ValueEntry<PdoEntry> Length { get; }
            #endregion

            #region property ValueEntry<PdoEntry> Flags
            public ValueEntry<PdoEntry> Flags { get; }
            #endregion

            #region property ValueEntry<PdoEntry> Channels
            public ValueEntry<PdoEntry> Channels { get; }
            #endregion

            #region property ValueEntry<PdoEntry> AxisOffset
            public ValueEntry<PdoEntry> AxisOffset { get; }
            #endregion

            #region OnNameChanged
            /// <summary>
            /// Acts only when the name crosses between custom and predefined. For example, "TEMP"
            /// to "" clears AxisOffset, Channels, Flags and Length, while "TEMP" to "TEMP2" changes
            /// no fields.
            /// </summary>
            private void OnNameChanged(string oldName, string newName)
            {
                bool wasCustomName = IsCustomName(oldName);
                bool nowCustomName = IsCustomName(newName);
                if (wasCustomName != nowCustomName)
                {
                    // During SetRawXML the fields stay as loaded, but the IsCustom notification
                    // below is still raised.
                    if (_reactOnValueChanged)
                    {
                        if (nowCustomName)
                        {
                            //users start to define a custom entry
                            AxisOffset.Value = null;
                            Channels.Value = null;
                            Flags.Value = null;
                            Length.Value = null;
                        }
                        else
                        {
                            // Switching to a predefined name clears the fields that only custom
                            // entries carry.
                            DataType.Value = null;
                            BitLen.Value = null;
                            SubIndex.Value = null;
                            Index.Value = null;

                            // The lookup list follows the container's direction, and names are
                            // matched ignoring case.
                            KnownPdoEntry pdoObj = (Container.IsRxPdo ? KnownRxPdoObjects : KnownTxPdoObjects).FirstOrDefault(k => string.Equals(k.Name, newName, StringComparison.OrdinalIgnoreCase));
                            if (pdoObj is not null)
                            {
                                //assume that newName is a known name
                                Length.Value = pdoObj.Length.ToString();
                            }
                            else
                            {
                                // An unrecognized predefined name keeps an existing Length and
                                // only gets "0" when none is set.
                                if (Length.Value is null)
                                {
                                    //good default
                                    Length.Value = "0";
                                }
                            }

                            if (Flags.Value is null)
                            {
                                //good default
                                Flags.Value = "0";
                            }
                        }
                    }


                    // Raised whenever the custom state flips, including during loading, because
                    // the N/A display of every ValueEntryWithNA depends on it.
                    NotifyPropertyChanged(nameof(IsCustom));
                }

                // Runs on every name change, even one that stays within the same kind.
                UpdateIsNULL(newName);
            }
            #endregion



            #region IsCustomName
            /// <summary>
            /// A null name, an empty name and "UNKNOWN" in any case all count as custom.
            /// </summary>
            private static bool IsCustomName(string name)
            {
                return string.IsNullOrEmpty(name) || "UNKNOWN".Equals(name, StringComparison.OrdinalIgnoreCase);
            }
            #endregion


            #region IsCustom
            /// <summary>
            /// If the name is defined by users, i.e. not predefined in Master
            /// </summary>
            public bool IsCustom => IsCustomName(Name.Value);
            #endregion



            #region property bool IsLastNULL
            /// <summary>
            /// True only for a NULL-named entry that is also the final one in its collection;
            /// MovePdoEntry uses it to keep that entry at the end.
            /// </summary>
            public bool IsLastNULL => _isLast && IsNULL;
            #endregion

            #region property bool IsNULL
            /// <summary>
            /// The setter is private; UpdateIsNULL is the only place that changes it.
            /// </summary>
            public bool IsNULL
            {
                get => _isNULL;
                private set
                {
                    if (_isNULL != value)
                    {
                        _isNULL = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            #endregion

            #region FixOrder
            /// <summary>
            /// Order is copied from the container's current position of this entry, so it is only
            /// correct once the collection is in its final order.
            /// </summary>
            public void FixOrder()
            {
                Order = Container.IndexOf(this);
            }

            #endregion

            #region AdjustBitLength
            /// <summary>
            /// Only a known data type that defines a bit length overwrites BitLen. An unknown type,
            /// or one without a length, leaves BitLen as it is.
            /// </summary>
            private void AdjustBitLength(string dataType)
            {
                if (_reactOnValueChanged)
                {
                    // Data type names are matched ignoring case, like the PDO names.
                    KnownPdoDataTypeEntry pdoDataTypeObj = KnownPDODataTypes.FirstOrDefault(k => string.Equals(k.Name, dataType, StringComparison.OrdinalIgnoreCase));
                    if (pdoDataTypeObj is not null)
                    {
                        //assume that newName is a known name
                        if (pdoDataTypeObj.BitLength.HasValue)
                        {
                            BitLen.Value = pdoDataTypeObj.BitLength.Value.ToString();
                        }
                    }
                }
            }
            #endregion

            /// <summary>
            /// Kept up to date by UpdateIsLast and combined with _isNULL in IsLastNULL.
            /// </summary>
            bool _isLast;
            bool _isNULL;

            #region override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            /// <summary>
            /// Checks the raw XML element rather than the value entries, so tags present in the
            /// file are reported even if the model hides them. An entry without XML reports
            /// nothing.
            /// </summary>
            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                if (RawXML is not null)
                {
                    bool hasName = false;
                    bool hasLength = false;
                    bool hasIndex = false;
                    bool hasSubIndex = false;
                    bool hasBitLength = false;
                    bool hasDataType = false;
                    bool hasFlags = false;
                    bool hasChannels = false;
                    bool hasAxisOffset = false;


                    // Each known tag has one flag, passed by reference to CheckDuplicated; the
                    // checks after the walk read these flags as the tag being present.
                    RawXML.EnumChildren(xnChild =>
                    {
                        if (xnChild is XElement xeChild)
                        {
                            switch (xeChild.Name.LocalName)
                            {
                                case _keyName:
                                    CheckDuplicated(validationProblems, ref hasName, xeChild);
                                    break;

                                case _keyLength:
                                    CheckDuplicated(validationProblems, ref hasLength, xeChild);
                                    break;

                                case _keyIndex:
                                    CheckDuplicated(validationProblems, ref hasIndex, xeChild);
                                    break;

                                case _keySubIndex:
                                    CheckDuplicated(validationProblems, ref hasSubIndex, xeChild);
                                    break;

                                case _keyBitLen:
                                    CheckDuplicated(validationProblems, ref hasBitLength, xeChild);
                                    break;

                                case _keyDataType:
                                    CheckDuplicated(validationProblems, ref hasDataType, xeChild);
                                    break;

                                case _keyFlags:
                                    CheckDuplicated(validationProblems, ref hasFlags, xeChild);
                                    break;

                                case _keyChannels:
                                    CheckDuplicated(validationProblems, ref hasChannels, xeChild);
                                    break;

                                case _keyAxisOffset:
                                    CheckDuplicated(validationProblems, ref hasAxisOffset, xeChild);
                                    break;

                                default:
                                    // Any element name outside the nine known tags is reported.
                                    // IsKnownElement accepts the same set of names.
                                    AddValidationProblem_UnexpectedChildElement(validationProblems, xeChild);
                                    break;
                            }
                        }
                        else
                        if (xnChild.NodeType != System.Xml.XmlNodeType.Comment)
                        {
                            AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                        }
                    });

                    // The kind is taken from Name.Value, not from the XML, so a loaded entry is
                    // judged by the name the model currently holds.
                    if (IsCustom)
                    {
                        // A custom entry must give its own index, sub-index and bit length. Data
                        // type is optional, and the predefined-only tags below only raise
                        // warnings.
                        if (!hasIndex)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, string.Format(Localizable.Str_0_CustomEntryMissingIndexTag, Container.RxPdoOrTxPdo));
                        }

                        if (!hasSubIndex)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, string.Format(Localizable.Str_0_CustomEntryMissingSubIndexTag, Container.RxPdoOrTxPdo));
                        }

                        if (!hasBitLength)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, string.Format(Localizable.Str_0_CustomEntryMissingBitLengthTag, Container.RxPdoOrTxPdo));
                        }

                        if (hasLength)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, string.Format(Localizable.Str_0_CustomEntryShouldNotHaveLengthTag, Container.RxPdoOrTxPdo));
                        }

                        if (hasFlags)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, string.Format(Localizable.Str_0_CustomEntryShouldNotHaveFlagsTag, Container.RxPdoOrTxPdo));
                        }

                        if (hasChannels)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, string.Format(Localizable.Str_0_CustomEntryShouldNotHaveChannelsTag, Container.RxPdoOrTxPdo));
                        }

                        if (hasAxisOffset)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, string.Format(Localizable.Str_0_CustomEntryShouldNotHaveAxisOffsetTag, Container.RxPdoOrTxPdo));
                        }
                    }
                    else
                    {
                        // A predefined entry needs a name and a length, and exactly one of flags
                        // or channels depending on the name.
                        if (!hasName)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, string.Format(Localizable.Str_0_EntryMissingName, Container.RxPdoOrTxPdo));
                        }

                        if (!hasLength)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, string.Format(Localizable.Str_0_EntryMissingLength, Container.RxPdoOrTxPdo));
                        }

                        // Both tags together is an error whatever the name.
                        if (hasChannels && hasFlags)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, string.Format(Localizable.Str_0_EntryHasBothFlagsAndChannels_, Container.RxPdoOrTxPdo));
                        }

                        // For example, a "DIN_CH" entry that has Flags but no Channels reports
                        // missing channels and no missing flags.
                        if (!hasFlags && NeedsFlags)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, string.Format(Localizable.Str_0_EntryMissingFlags, Container.RxPdoOrTxPdo));
                        }

                        if (!hasChannels && NeedsChannels)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, string.Format(Localizable.Str_0_EntryMissingChannels, Container.RxPdoOrTxPdo));
                        }

                        // Predefined entries take index, sub-index, bit length and data type from
                        // the master, so giving them is only a warning.
                        if (hasIndex)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, string.Format(Localizable.Str_0_PredefinedEntryShouldNotHaveIndexTag, Container.RxPdoOrTxPdo));
                        }

                        if (hasSubIndex)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, string.Format(Localizable.Str_0_PredefinedEntryShouldNotHaveSubIndexTag, Container.RxPdoOrTxPdo));
                        }

                        if (hasBitLength)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, string.Format(Localizable.Str_0_PredefinedEntryShouldNotHaveBitLengthTag, Container.RxPdoOrTxPdo));
                        }

                        if (hasDataType)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, string.Format(Localizable.Str_0_PredefinedEntryShouldNotHaveDataTypeTag, Container.RxPdoOrTxPdo));
                        }
                    }
                }
            }
            #endregion
            #region private bool NeedsFlags
            /// <summary>
            /// Exactly one of NeedsFlags and NeedsChannels is true for any name.
            /// </summary>
            private bool NeedsFlags => !NeedsChannels;
            #endregion
            #region private bool NeedsChannels
            /// <summary>
            /// Only the names DIN_CH and DOUT_CH, compared ignoring case, need Channels.
            /// </summary>
            private bool NeedsChannels => Name.Value.Equals("DIN_CH", StringComparison.OrdinalIgnoreCase) || Name.Value.Equals("DOUT_CH", StringComparison.OrdinalIgnoreCase);
            #endregion

            #region public override void Remove()
            /// <summary>
            /// Removal goes through the container so it is recorded on the undo stack, with a label
            /// naming the Rx or Tx direction.
            /// </summary>
            public override void Remove()
            {
                this.Container.RemoveSubEntry(this, string.Format(Localizable.StrRemove_0_Entry, Container.RxPdoOrTxPdo));
            }
            #endregion

            #region public override bool IsKnownElement(string name)
            /// <summary>
            /// The names are compared exactly, case included, and match the tags handled in
            /// ValidateContent.
            /// </summary>
            public override bool IsKnownElement(string name)
            {
                return _keyName == name
                    || _keyIndex == name
                    || _keySubIndex == name
                    || _keyBitLen == name
                    || _keyDataType == name
                    || _keyLength == name
                    || _keyFlags == name
                    || _keyChannels == name
                    || _keyAxisOffset == name;
            }
            #endregion
            #region public override bool IsSimilar(PdoEntry other)
            /// <summary>
            /// Entries are similar only when the base comparison and all nine value entries agree.
            /// </summary>
            public override bool IsSimilar(PdoEntry other)
            {
                return base.IsSimilar(other) &&
                    this.Name.IsSimilar(other.Name) &&
                    this.Index.IsSimilar(other.Index) &&
                    this.SubIndex.IsSimilar(other.SubIndex) &&
                    this.BitLen.IsSimilar(other.BitLen) &&
                    this.DataType.IsSimilar(other.DataType) &&
                    this.Length.IsSimilar(other.Length) &&
                    this.Flags.IsSimilar(other.Flags) &&
                    this.Channels.IsSimilar(other.Channels) &&
                    this.AxisOffset.IsSimilar(other.AxisOffset);

            }
            #endregion

            #region public const string NULL = "NULL";
            /// <summary>
            /// The name that marks the placeholder entry; UpdateIsNULL compares it ignoring case.
            /// </summary>
            public const string NULL = "NULL";
            #endregion
        }
        #endregion

        #endregion
    }
    #endregion
}
