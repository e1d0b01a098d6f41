/*
 * Validates and edits slave content in the module's XML model: SDO init command entries,
 * collections of RxPDO or TxPDO configurations, and the PDO configurations themselves. Each
 * ValidateContent walks the element's XML children once, records which known children were seen,
 * and adds errors or warnings to the caller's list. SDO entries whose index matches a container
 * mask, with subindex 0 and nonzero data, are cross-checked against their sibling entries in the
 * same list. PDO configs keep a terminating NULL entry last when entries are added, and removal,
 * adding and cloning each run as undoable model actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.ESI;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        public partial class SdoInitCmdEntry : ContainedEntry<SdoInitCmdList, SdoInitCmdEntry>
        {
            #region Public Methods

            /// <summary>
            /// Reads every child once, passing each known element's flag by ref to CheckDuplicated
            /// so it can mark the element seen and report repeats. Afterwards it reports missing
            /// required elements. Flags is the only known element whose absence raises no error.
            /// </summary>
            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                // Without XML there is nothing to inspect, so no problem is added.
                if (RawXML == null) return;

                var hasIndex = false;
                var hasSubIndex = false;
                var hasLength = false;
                var hasFlags = false;
                var hasData = false;
                var hasTransition = false;

                // Only Index, SubIndex and Data are captured, because the container check below
                // needs them. A missing element leaves its value as an empty string.
                var indexValue = string.Empty;
                var subIndexValue = string.Empty;
                var dataValue = string.Empty;

                // Comment nodes are ignored, while text and other non-element nodes are reported
                // as unexpected.
                RawXML.EnumChildren(xnChild =>
                {
                    if (xnChild is XElement xeChild)
                    {
                        switch (xeChild.Name.LocalName)
                        {
                            case "Index":
                                // Index is matched by a literal while the other cases use
                                // constants. IsKnownElement lists the same six names, so both
                                // places must change together.
                                CheckDuplicated(validationProblems, ref hasIndex, xeChild, () =>
                                {
                                    indexValue = xeChild.Value;
                                });
                                break;
                            case _keySubIndex:
                                CheckDuplicated(validationProblems, ref hasSubIndex, xeChild, () =>
                                {
                                    subIndexValue = xeChild.Value;
                                });
                                break;
                            case _keyLength:
                                CheckDuplicated(validationProblems, ref hasLength, xeChild);
                                break;
                            case _keyFlags:
                                CheckDuplicated(validationProblems, ref hasFlags, xeChild);
                                break;
                            case _keyData:
                                CheckDuplicated(validationProblems, ref hasData, xeChild, () =>
                                {
                                    dataValue = xeChild.Value;
                                });
                                break;
                            case _keyTransition:
                                CheckDuplicated(validationProblems, ref hasTransition, xeChild);
                                break;
                            // Any element name outside the six known ones is reported, but the
                            // walk continues.
                            default:
                                AddValidationProblem_UnexpectedChildElement(validationProblems, xeChild);
                                break;
                        }
                    }
                    else if (xnChild.NodeType != XmlNodeType.Comment)
                        AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                });

                if (!hasIndex)
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSDOInitCmdEntryMissingIndex);

                if (!hasSubIndex)
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSDOInitCmdEntryMissingSubIndex);

                if (!hasLength)
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSDOInitCmdEntryMissingLength);

                if (!hasData)
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSDOInitCmdEntryMissingData);

                if (!hasTransition)
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSDOInitCmdEntryMissingTransition);

                // The container check runs only when all three values exist and each parses with
                // TryParseHexId. If any parse fails, the check is skipped and nothing extra is
                // reported.
                if (hasIndex && hasSubIndex && hasData)
                {
                    int index = 0, subIndex = 0, data = 0;

                    if (TryParseHexId(indexValue, out index) &&
                        TryParseHexId(subIndexValue, out subIndex) &&
                        TryParseHexId(dataValue, out data))
                    {
                        // The first mask whose bits are all set in the index triggers the check,
                        // and the break keeps it to one run when several masks match. For example,
                        // a mask of 0x0F00 matches index 0x1F05, because 0x1F05 & 0x0F00 = 0x0F00.
                        // It does not match 0x1005, because the AND gives 0.
                        foreach (var containerMask in CONTAINER_MASKS)
                        {
                            // Subindex 0 with nonzero data is read as a declaration of how many
                            // elements the container holds, and data is passed on as that count.
                            if ((index & containerMask) == containerMask && subIndex == 0 && data != 0)
                            {
                                ValidateContainer(index, data, validationProblems);

                                break;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Checks if the given index is already defined as TxPDO or RxPDO.
            /// </summary>
            private bool IsPdoAssigned(int index)
            {
                // Scans every sibling entry in the same list, including this one. An entry counts
                // only if its index is one of the two assignment constants, its subindex is
                // nonzero and its data equals the given index. Entries with unparsable fields are
                // skipped.
                foreach (var entry in Container.Entries)
                {
                    int entryIndex = 0, entrySubIndex = 0, entryData = 0;

                    if (TryParseHexId(entry.Index.Value, out entryIndex) &&
                        TryParseHexId(entry.SubIndex.Value, out entrySubIndex) &&
                        TryParseHexId(entry.Data.Value, out entryData))
                    {
                        if (entryIndex == MASK_CONTAINER_INDEX_1C12 || entryIndex == MASK_CONTAINER_INDEX_1C13)
                        {
                            if (entrySubIndex != 0 && entryData == index)
                                return true;
                        }
                    }
                }

                return false;
            }
            /// <summary>
            /// count is the data value of the subindex 0 entry, meaning the number of elements the
            /// entry declares.
            /// </summary>
            private void ValidateContainer(int index, int count, List<ICompileCheckEntry> validationProblems)
            {
                // The two assignment indices are always checked at error severity. Any other index
                // is an error only if some assignment entry references it, and otherwise a
                // mismatch is only a warning.
                var isDeprecated = true;
                if(index != MASK_CONTAINER_INDEX_1C12 && index != MASK_CONTAINER_INDEX_1C13)
                {
                    isDeprecated = IsPdoAssigned(index);
                }

                int elementsCount = 0;

                // Counts entries with the same index, a nonzero subindex and nonzero data. For
                // example, if subindex 0 declares 3 and subindices 1 and 2 carry data but subindex
                // 3 has data 0, then elementsCount is 2 and a mismatch is reported.
                foreach (var entry in Container.Entries)
                {
                    int entryIndex = 0, entrySubIndex = 0, entryData = 0;

                    if (TryParseHexId(entry.Index.Value, out entryIndex) &&
                        TryParseHexId(entry.SubIndex.Value, out entrySubIndex) &&
                        TryParseHexId(entry.Data.Value, out entryData))
                    {
                        if (entryIndex == index && entrySubIndex != 0 && entryData != 0)
                        {
                            elementsCount++;
                        }
                    }
                }

                // The message receives the index, the declared count and the count actually found,
                // in that order.
                if (elementsCount != count)
                {
                    AddProblem(validationProblems, isDeprecated ? CompileCheckEntryType.Error : CompileCheckEntryType.Warning, RawXML,
                        string.Format(Localizable.StrNumberOfElementsMismatchError, index, count, elementsCount));
                }
            }

            /// <summary>
            /// Removes through the owning list, using a localized action label for undo.
            /// </summary>
            public override void Remove()
            {
                Container.RemoveSubEntry(this, Localizable.StrRemoveSDOInitCmdEntry);
            }

            /// <summary>
            /// Must stay in step with the switch in ValidateContent.
            /// </summary>
            public override bool IsKnownElement(string name)
            {
                return name == "Index" || name == _keySubIndex || name == _keyLength || name == _keyFlags || name == _keyData || name == _keyTransition;
            }

            /// <summary>
            /// Two entries are similar only when the base comparison and all six child values are
            /// similar.
            /// </summary>
            public override bool IsSimilar(SdoInitCmdEntry other)
            {
                return base.IsSimilar(other) &&
                    Index.IsSimilar(other.Index) &&
                    SubIndex.IsSimilar(other.SubIndex) &&
                    Length.IsSimilar(other.Length) &&
                    Flags.IsSimilar(other.Flags) &&
                    Data.IsSimilar(other.Data) && 
                    Transition.IsSimilar(other.Transition);
            }

            #endregion

            #region Private Classes

            /// <summary>
            /// Pairs a fixed index and mask with an element count that can change and defaults to
            /// zero.
            /// </summary>
            private class ContainerIndex
            {
                #region Public Fields

                public readonly int Index;
                public readonly int Mask;
                public int ElementsCount;

                #endregion

                #region Public Constructors

                public ContainerIndex(int index, int mask, int elementsCount = 0)
                {
                    Index = index;
                    Mask = mask;
                    ElementsCount = elementsCount;
                }

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// One class serves both directions. The flag given to the constructor chooses the XML
        /// element names and the display prefix.
        /// </summary>
        public class PdoConfigCollection : Level2Collection<PdoConfigCollection, PdoConfig>
        {
            #region Public Properties

            public bool IsRxPdo { get; }
            public string RxPdoOrTxPdo { get; }

            #endregion

            #region Public Constructor

            /// <summary>
            /// The XML names use mixed case ("RxPdos"/"RxPdo"), while RxPdoOrTxPdo uses the
            /// "RxPDO"/"TxPDO" form shown in messages and generated names.
            /// </summary>
            public PdoConfigCollection(RootEntry container, EntryBase prev, bool isRxPdo)
                : base(container, prev, isRxPdo ? "RxPdos" : "TxPdos", isRxPdo ? "RxPdo" : "TxPdo")
            {
                IsRxPdo = isRxPdo;
                RxPdoOrTxPdo = isRxPdo ? "RxPDO" : "TxPDO";

                Title = isRxPdo ? Localizable.StrRxPDOConfigs : Localizable.StrTxPDOConfigs;
            }

            #endregion

            #region Public Methods

            protected override PdoConfig CreateSubEntry()
            {
                return new PdoConfig(this);
            }

            /// <summary>
            /// The XElement copy constructor makes a deep copy of the source XML, so editing the
            /// clone leaves the original untouched. The copy is added as a new undoable sub-entry,
            /// and the callback then fixes up its identity.
            /// </summary>
            public PdoConfig CloneForMe(PdoConfig other)
            {
                var cloneRawXml = new XElement(other.RawXML);

                return AddNewSubEntry(cloneRawXml, string.Format(Localizable.StrCopy_0_Config, RxPdoOrTxPdo), (clone) =>
                {
                    // Update index

                    if (clone.Index.IntValue.HasValue)
                        clone.Index.IntValue = FindUniqueIndex(Entries);

                    // Update name

                    var newName = clone.Name.Value;

                    // The name is kept when it is null or unique. It is renamed only when another
                    // entry already uses it.
                    if (newName != null &&
                        Entries.Any(e => e != clone && e.Name.Value == newName))
                    {
                        clone.Name.Value = FindUniqueName(Entries, newName);
                    }
                });
            }

            /// <summary>
            /// The order matters. The NULL entry is added first, so a new config starts with its
            /// terminator. The index is assigned before the name because the name is built from it.
            /// For example, with index 5 in an RxPDO collection, the candidate is
            /// "RxPDO_PROFILE_5", which FindUniqueName may still change. Invariant formatting keeps
            /// the number culture-independent.
            /// </summary>
            public PdoConfig AddNew()
            {
                return CreateNewSubEntry(string.Format(Localizable.StrAddNew_0_Config, RxPdoOrTxPdo), config =>
                {
                    config.AddNewEntry().Name.Value = "NULL";
                    config.Index.IntValue = FindUniqueIndex(Entries);
                    config.Name.Value = FindUniqueName(Entries, FormattableString.Invariant($"{RxPdoOrTxPdo}_PROFILE_{config.Index.IntValue}"));
                });
            }

            #endregion
        }

        public partial class PdoConfig : EntryWithSubEntriesNameAndIndex<PdoConfigCollection, PdoConfig, PdoEntry, SlaveConfig>
        {
            #region Public Properties

            /// <summary>
            /// Direction and prefix always come from the owning collection, so a config cannot
            /// disagree with its list.
            /// </summary>
            public bool IsRxPdo => Container.IsRxPdo;

            public string RxPdoOrTxPdo => Container.RxPdoOrTxPdo;

            public IntValueEntry<PdoConfig> Base { get; }

            public bool HasBase => true;
            public bool HasName => true;

            #endregion

            #region Public Constructor

            /// <summary>
            /// The element name follows the collection's direction, and child entries use the
            /// element name "Entry".
            /// </summary>
            public PdoConfig(PdoConfigCollection container)
                : base(container, null, container.IsRxPdo ? "RxPdo" : "TxPdo", "Entry", false)
            {
                Title = $"{container.RxPdoOrTxPdo} {Localizable.StrConfig}";

                // Base is built with Name passed in next to its key, so Name must already exist
                // when this line runs.
                Base = new IntValueEntry<PdoConfig>(this, Name, _keyBase);

                // The lock is cleared only at the end of construction, once Base exists, right
                // before the first tooltip build.
                _toolTipTextUpdateLock = false;

                UpdateToolTipText();
            }

            #endregion

            #region Public Methods

            protected override PdoEntry CreateSubEntry()
            {
                return new PdoEntry(this);
            }

            /// <summary>
            /// Each entry gets one of three formats. The terminating NULL gets a fixed label. A
            /// custom entry shows index:subindex with its data type and bit length. Any other entry
            /// shows its name, length and flags.
            /// </summary>
            protected override void AddSubEntryInfoForToolTip(StringBuilder sb, PdoEntry entry)
            {
                if (entry.IsLastNULL)
                    sb.AppendFormat(FormattableString.Invariant($"{entry.Order}: {Localizable.StrTerminatingNULLEntry}"));
                else if (entry.IsCustom)
                    sb.AppendFormat(FormattableString.Invariant($"{entry.Order}: {entry.Index.Value}:{entry.SubIndex.Value} ({entry.DataType.Value} - {entry.BitLen.Value} bits)"));
                else
                    sb.AppendFormat(FormattableString.Invariant($"{entry.Order}: {entry.Name.Value} ({entry.Length.Value}) {entry.Flags.Value}"));
            }

            /// <summary>
            /// Entry children are validated by calling ValidateContent on the EntryBase annotation
            /// attached to their element. An Entry element with no annotation is reported as
            /// unprocessed instead.
            /// </summary>
            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                if (RawXML == null) return;

                var hasIndex = false;
                var hasName = false;
                var hasBase = false;
                var hasEntries = false;

                RawXML.EnumChildren(xnChild =>
                {
                    if (xnChild is XElement xeChild)
                    {
                        var name = xeChild.Name.LocalName;

                        switch (name)
                        {
                            case "Index":
                                CheckDuplicated(validationProblems, ref hasIndex, xeChild);
                                break;
                            case "Name":
                                CheckDuplicated(validationProblems, ref hasName, xeChild);
                                break;
                            // Flags are set as the walk moves forward, so Base must come after
                            // Name or Index in document order. A Base placed before a Name is an
                            // error even if the Name appears later.
                            case _keyBase:
                                CheckDuplicated(validationProblems, ref hasBase, xeChild);

                                if (!hasName && !hasIndex)
                                {
                                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML,
                                        string.Format(Localizable.Str_0_ConfigMustHaveNameOrIndexTagDefinedBeforeBaseTag, RxPdoOrTxPdo));
                                }
                                break;
                            case _keyEntry:
                                hasEntries = true;
                                var annotation = xeChild.Annotation<EntryBase>();
                                if (annotation == null)
                                {
                                    AddValidationProblem_UnprocessedChildElement(validationProblems, xeChild);
                                    break;
                                }

                                annotation.ValidateContent(validationProblems);
                                break;
                            default:
                                AddValidationProblem_UnexpectedChildElement(validationProblems, xeChild);
                                break;
                        }
                    }
                    else if (xnChild.NodeType != XmlNodeType.Comment)
                        AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                });

                // A missing Name is an error, but a missing Index is never reported here.
                if (!hasName)
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML,
                        string.Format(Localizable.Str_0_ConfigMissingName, RxPdoOrTxPdo));

                if (!hasEntries)
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML,
                        string.Format(Localizable.StrEmpty_0_Config, RxPdoOrTxPdo));

                // This is only a warning, and it starts at 65 entries, so exactly 64 passes.
                if (Entries.Count > 64)
                    AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
                        string.Format(Localizable.Str_0_ConfigHasMoreThan64Entries, RxPdoOrTxPdo));

                // The last entry must be the terminating NULL, and the error points at that
                // entry's line. An empty list skips this check because the empty-config error
                // already covers it.
                var lastEntry = _entries.LastOrDefault();

                if (lastEntry != null && !lastEntry.IsLastNULL)
                    AddProblem(validationProblems, CompileCheckEntryType.Error, lastEntry.GetLineNum(),
                        string.Format(Localizable.StrExpectingNULLAsLastEntryIn_0_Config, RxPdoOrTxPdo));
            }

            /// <summary>
            /// Clearing every user's reference and removing the config share one undo group, so a
            /// single undo restores both.
            /// </summary>
            public override void Remove()
            {
                var undoActionName = string.Format(Localizable.StrRemove_0_Config, RxPdoOrTxPdo);

                using (new UndoGroupScope(Model.UndoStack, undoActionName))
                {
                    // Iterating a copy keeps the loop valid if clearing an index changes Users.
                    foreach (var user in Users.ToArray())
                    {
                        // Only the reference matching this config's direction is cleared.
                        if (IsRxPdo)
                            user.RxPdoIndex.Value = null;
                        else
                            user.TxPdoIndex.Value = null;
                    }

                    Container.RemoveSubEntry(this, undoActionName);
                }
            }

            /// <summary>
            /// The XML element and the PdoEntry are created once, outside the action, so undo and
            /// redo work on the same objects. The returned entry belongs to the list even when
            /// RawXML is null and the element stays detached.
            /// </summary>
            public PdoEntry AddNewEntry()
            {
                var xeEntry = new XElement(_keyEntry);

                var entry = new PdoEntry(this);
                entry.SetRawXML(xeEntry);

                Model.AddSimpleUndoActionAndExecute(string.Format(Localizable.StrAdd_0_Entry, RxPdoOrTxPdo), 
                    () =>
                    {
                        // The parent check lets undo run even when the element is already
                        // detached.
                        if (xeEntry.Parent != null)
                            xeEntry.Remove();

                        _entries.Remove(entry);
                    },
                    (first) =>
                    {
                        var lastEntry = _entries.LastOrDefault();

                        if (lastEntry != null && lastEntry.IsLastNULL)
                        {
                            lastEntry.AddBeforeSelfInXml(entry);
                            // Inserting at the NULL entry's position pushes the NULL one step
                            // right. For example, [A, NULL] becomes [A, new, NULL], so the
                            // terminator stays last in both the XML and the list.
                            _entries.Insert(_entries.IndexOf(lastEntry), entry);
                        }
                        else
                        {
                            // With no trailing NULL, the new entry is simply appended.
                            RawXML?.Add(xeEntry);
                            _entries.Add(entry);
                        }
                    }
                );

                return entry;
            }

            /// <summary>
            /// Adds Entry and Base to the names the base class already accepts.
            /// </summary>
            public override bool IsKnownElement(string name)
            {
                return name == _keyEntry || name == _keyBase || base.IsKnownElement(name);
            }

            /// <summary>
            /// Adds Base to the comparison made by the base class.
            /// </summary>
            public override bool IsSimilar(PdoConfig other)
            {
                return base.IsSimilar(other) && Base.IsSimilar(other.Base);
            }

            /// <summary>
            /// Reorders entries by drag and drop on the internal list, with each move done by
            /// MovePdoEntry.
            /// </summary>
            public void DoDrop(DragEventArgs e)
            {
                DragAndMoveManager<PdoEntry>.DoDrop(e, _entries, MovePdoEntry);
            }

            #endregion
        }
    }
}
