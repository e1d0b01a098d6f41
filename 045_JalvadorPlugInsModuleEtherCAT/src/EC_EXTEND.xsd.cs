using System;
using System.Text;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XmlContentModel;

using Jalvador.PlugIns.ModuleEtherCAT.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel
    {
        public partial class EscEntry : XmlContentModel<EC_EXTENDContentModel>.ContainedEntry<EscConfig, EscEntry>, XmlContentModel<EC_EXTENDContentModel>.IEntryWithIndex
        {
            public override bool IsSimilar(EscEntry other)
            {
                return base.IsSimilar(other) &&
                        Startaddress.IsSimilar(other.Startaddress) &&
                        Size.IsSimilar(other.Size) &&
                        PageSize.IsSimilar(other.PageSize) &&
                        Controlbyte.IsSimilar(other.Controlbyte) &&
                        Enable.IsSimilar(other.Enable) &&
                        Function.IsSimilar(other.Function);
            }

            // repeat: EC_EXTENDContentModel_EscConfigs.cs holds EscEntry.ValidateContent (it also reports missing
            // elements, and takes this copy's Index/Function clash check)
#if false
            /// <summary>
            /// Nothing is validated when there is no XML behind the entry.
            /// </summary>
            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                if (this.RawXML != null)
                {
                    bool hasIndex = false, hasStartaddress = false, hasSize = false, hasPageSize = false, HasControlbyte = false, hasEnable = false, hasFunction = false;
                    // Index clashes are reported only when another entry in the same container has
                    // both a similar Index and a similar Function; two entries may share an Index
                    // if their Function differs.
                    Action onDuplicatedIndex = delegate ()
                    {
                        if (Container.Entries.Any(e => e != this && e.Index.IsSimilar(this.Index) && e.Function.IsSimilar(this.Function)))
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCEntryIndexClash);
                        }
                    };

                    this.RawXML.EnumChildren(delegate (XNode xnChild)
                    {
                        if (xnChild is XElement xelChild)
                        {
                            switch (xelChild.Name.LocalName)
                            {
                                case _keyIndex:
                                    // Only the Index element passes the clash callback; the other
                                    // elements are checked for repetition alone.
                                    CheckDuplicated(validationProblems, ref hasIndex, xelChild, onDuplicatedIndex);
                                    break;
                                case _keyStartaddress:
                                    CheckDuplicated(validationProblems, ref hasStartaddress, xelChild);
                                    break;
                                case _keySize:
                                    CheckDuplicated(validationProblems, ref hasSize, xelChild);
                                    break;
                                case _keyPageSize:
                                    CheckDuplicated(validationProblems, ref hasPageSize, xelChild);
                                    break;
                                case _keyControlbyte:
                                    CheckDuplicated(validationProblems, ref HasControlbyte, xelChild);
                                    break;
                                case _keyEnable:
                                    CheckDuplicated(validationProblems, ref hasEnable, xelChild);
                                    break;
                                case _keyFunction:
                                    CheckDuplicated(validationProblems, ref hasFunction, xelChild);
                                    break;
                                default:
                                    AddValidationProblem_UnexpectedChildElement(validationProblems, xelChild);
                                    break;
                            }
                        }
                        else if (xnChild.NodeType != System.Xml.XmlNodeType.Comment)
                        {
                            AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                        }
                    });
                }
            }
#endif
        }
        public class SdoInitCmdListCollection : Level2Collection<SdoInitCmdListCollection, SdoInitCmdList>
        {
            protected override SdoInitCmdList CreateSubEntry()
            {
                return new SdoInitCmdList(this);
            }

            public SdoInitCmdListCollection(RootEntry container, XmlContentModel<EC_EXTENDContentModel>.EntryBase prev)
                : base(container, prev, "SdoInitCmds", "SdoInitCmd")
            {
                this.Title = Localizable.StrSDOInitializationCommandLists;
            }

            public SdoInitCmdList CloneForMe(SdoInitCmdList other)
            {
                // The clone works on a copy of the source XML, so edits to the clone leave the
                // original list untouched.
                var newXml = new XElement(other.RawXML);

                return AddNewSubEntry(newXml, Localizable.StrCopySDOInitCmdList,
                    delegate (SdoInitCmdList clone)
                    {
                        // A fresh index is assigned only when the source carried one; a clone of a
                        // list without an index stays without one.
                        if (clone.Index.IntValue.HasValue)
                        {
                            clone.Index.IntValue = FindUniqueIndex(Entries);
                        }

                        var newName = clone.Name.Value;
                        // The name is changed only when another list already uses it; a clone with
                        // no name keeps none.
                        if (newName != null
                                && Entries.Any(e => e != clone && e.Name.Value == newName))
                        {
                            clone.Name.Value = FindUniqueName(Entries, newName);
                        }
                    });
            }
            public SdoInitCmdList AddNew()
            {
                return this.CreateNewSubEntry(Localizable.StrAddNewSDOList,
                    delegate (SdoInitCmdList entry)
                    {
                        // The index is set first because the default name is built from it, e.g.
                        // index 3 gives the base name SDO_3 before it is made unique.
                        entry.Index.IntValue = FindUniqueIndex(Entries);
                        entry.Name.Value = FindUniqueName(Entries, "SDO_" + entry.Index.IntValue);
                    });
            }
        }
        public class SdoInitCmdList : XmlContentModel<EC_EXTENDContentModel>.EntryWithSubEntriesNameAndIndex<SdoInitCmdListCollection, SdoInitCmdList, SdoInitCmdEntry, SlaveConfig>
        {
            /// <summary>
            /// Base is positioned after Name in the XML element order.
            /// </summary>
            public XmlContentModel<EC_EXTENDContentModel>.IntValueEntry<SdoInitCmdList> Base { get; }

            /// <summary>
            /// Always true for this list type.
            /// </summary>
            public bool HasBase
            {
                get { return true; }
            }

            public bool HasName
            {
                get { return true; }
            }

            public SdoInitCmdList(SdoInitCmdListCollection container)
                : base(container, null, "SdoInitCmd", "Entry", false)
            {
                this.Title = Localizable.StrSDOInitializationCommandList;
                Base = new XmlContentModel<EC_EXTENDContentModel>.IntValueEntry<SdoInitCmdList>(this, this.Name, _keyBase);
                _toolTipTextUpdateLock = false;
                UpdateToolTipText();
            }

            protected override SdoInitCmdEntry CreateSubEntry()
            {
                return new SdoInitCmdEntry(this);
            }

            protected override void AddSubEntryInfoForToolTip(System.Text.StringBuilder sb, SdoInitCmdEntry entry)
            {
                // Each tooltip line shows order, index:subindex, length, data, flags and the
                // transition, with the order padded to two characters.
                sb.AppendFormat("{0,2}: {1}:{2} ({3}) = {4}, {5} @ {6}",
                   entry.Order, entry.Index.Value, entry.SubIndex.Value, entry.Length.Value, entry.Data.Value, entry.Flags.Value, entry.TransitionString);
            }

            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                if (this.RawXML != null)
                {
                    bool hasIndex = false, hasName = false, hasBase = false, hasEntries = false;

                    this.RawXML.EnumChildren(delegate (XNode xnChild)
                    {
                        if (xnChild is XElement xelChild)
                        {
                            switch (xelChild.Name.LocalName)
                            {
                                case _keyIndex:
                                    CheckDuplicated(validationProblems, ref hasIndex, xelChild);
                                    break;
                                case _keyName:
                                    CheckDuplicated(validationProblems, ref hasName, xelChild);
                                    break;
                                case _keyBase:
                                    CheckDuplicated(validationProblems, ref hasBase, xelChild);
                                    // Base is only accepted once Name or Index has already
                                    // appeared, because the flags are set in document order; a
                                    // Base placed before both is an error even if they follow
                                    // later.
                                    if (!(hasName || hasIndex))
                                    {
                                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSDOInitCmdListMustHaveNameOrIndexTagDefinedBeforeBaseTag);
                                    }
                                    break;
                                case _keyEntry:
                                    hasEntries = true;
                                    // Child entries are validated through the model object
                                    // attached to their XML; an Entry element without one was
                                    // never loaded into the model and is reported instead.
                                    if (xelChild.Annotation<XmlContentModel<EC_EXTENDContentModel>.EntryBase>() is XmlContentModel<EC_EXTENDContentModel>.EntryBase child)
                                    {
                                        child.ValidateContent(validationProblems);
                                    }
                                    else
                                    {
                                        AddValidationProblem_UnprocessedChildElement(validationProblems, xelChild);
                                    }
                                    break;
                                default:
                                    AddValidationProblem_UnexpectedChildElement(validationProblems, xelChild);
                                    break;
                            }
                        }
                        else if (xnChild.NodeType != System.Xml.XmlNodeType.Comment)
                        {
                            AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                        }
                    });

                    // A missing Name is an error, while a list with no Entry elements only raises
                    // a warning.
                    if (!hasName)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSDOInitCmdListMissingName);
                    }
                    if (!hasEntries)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, Localizable.StrEmptySDOInitCmdList);
                    }
                }
            }
            /// <summary>
            /// Lists that reference this one lose that reference instead of being left pointing at
            /// a removed list.
            /// </summary>
            public override void Remove()
            {
                // Clearing the references and removing the list share one undo group, so a single
                // undo restores both.
                using (new UndoGroupScope(Model.UndoStack, Localizable.StrRemoveSDOInitCmdList))
                {
                    // Users is copied first because clearing each user's SdoInitCmdIndex can
                    // change the Users collection during the loop.
                    foreach (var user in Users.ToArray())
                    {
                        user.SdoInitCmdIndex.Value = null;
                    }
                    Container.RemoveSubEntry(this, Localizable.StrRemoveSDOInitCmdList);
                }
            }
            public SdoInitCmdEntry AddNewEntry()
            {
                return this.CreateNewSubEntry(Localizable.StrAddSDOInitCmdEntry);
            }

            public override bool IsKnownElement(string name)
            {
                // Entry and Base are handled by this class; every other name falls back to the
                // base class rules.
                return name == _keyEntry || name == _keyBase || base.IsKnownElement(name);
            }



            public override bool IsSimilar(SdoInitCmdList other)
            {
                return base.IsSimilar(other)
                        && this.Base.IsSimilar(other.Base);
            }



            /// <summary>
            /// Drop handling works on the list's own entry collection and routes any reorder
            /// through DoMove so it lands on the undo stack.
            /// </summary>
            public void DoDrop(DragEventArgs e)
            {
                DragAndMoveManager<SdoInitCmdEntry>.DoDrop(e, this._entries, DoMove);
            }

            /// <summary>
            /// o and n are the old and new positions in col; both must be valid indexes of col once
            /// the move has been applied.
            /// </summary>
            private void DoMove(ObservableCollection<SdoInitCmdEntry> col, int o, int n)
            {
                using (new UndoGroupScope(Model.UndoStack, Localizable.StrMoveSDOEntry))
                {
                    // A group is undone in reverse, so this step, added before the move, refreshes
                    // Order once the move is undone.
                    Model.AddSimpleUndoActionAndExecute(
                        Localizable.StrFixOrder,
                        delegate
                        {
                            // Only the span between the old and new position changes index after a
                            // move, so only those entries get their Order refreshed; e.g. moving
                            // from 5 to 2 refreshes 2 through 5.
                            for (int i = Math.Min(o, n), lim = Math.Max(o, n); i <= lim; ++i)
                            {
                                col[i].FixOrder();
                            }
                        },
                        delegate (bool first) { });
                    this.MoveSubEntry(o, n, Localizable.StrMoveSDOEntry);
                    // The Order fix is registered as its own undoable action inside the same
                    // group, so undoing the move also reverts the renumbering as one step.
                    Model.AddSimpleUndoActionAndExecute(
                        Localizable.StrFixOrder,
                        delegate { },
                        delegate (bool first)
                        {
                            // After the move is done or redone, the same span holds the shifted
                            // entries, so the identical loop sets their Order values.
                            for (int i = Math.Min(o, n), lim = Math.Max(o, n); i <= lim; ++i)
                            {
                                col[i].FixOrder();
                            }
                        });
                }
            }
        }
        public partial class SdoInitCmdEntry : XmlContentModel<EC_EXTENDContentModel>.ContainedEntry<SdoInitCmdList, SdoInitCmdEntry>
        {
            private string _transitionString;

            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry> Index { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry> SubIndex { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry> Length { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry> Flags { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry> Data { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry> Transition { get; }
            public string TransitionString
            {
                get
                {
                    return _transitionString;
                }
                private set
                {
                    // Change notification fires only when the text actually changes.
                    if (_transitionString != value)
                    {
                        _transitionString = value;
                        NotifyPropertyChanged("TransitionString");
                    }
                }
            }

            readonly int[] CONTAINER_MASKS = new int[]
            {
                    0x1600, // RxPDO
					0x1A00, // TxPDO
					0x1C12, // RxPDO
					0x1C13 // TxPDO
			};

            private const int MASK_CONTAINER_INDEX_1C12 = 0x1C12;
            private const int MASK_CONTAINER_INDEX_1C13 = 0x1C13;
            private const int MASK_CONTAINER_INDEX_1AXX = 0x1A00;
            private const int MASK_CONTAINER_INDEX_16XX = 0x1600;


            public SdoInitCmdEntry(SdoInitCmdList list)
                : base(list, null, "Entry", false)
            {
                // Each value is chained to the one before it, which fixes the element order Index,
                // SubIndex, Length, Flags, Data, Transition.
                Index = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry>(this, null, _keyIndex, null, true);
                SubIndex = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry>(this, this.Index, _keySubIndex, null, true);
                Length = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry>(this, this.SubIndex, _keyLength, null, true);
                Flags = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry>(this, this.Length, _keyFlags, null, true);
                Data = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry>(this, this.Flags, _keyData, null, true);
                // Transition changes update the short display string right away, so the tooltip
                // and bindings stay current.
                Transition = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<SdoInitCmdEntry>(this, this.Data, _keyTransition, 
                    (ov, nv) => UpdateTransitionString(nv), true);

                // The callback runs only on later changes, so the display string is set once here
                // from the value loaded at creation.
                UpdateTransitionString(Transition.Value);
            }

            private void UpdateTransitionString(string v)
            {
                TransitionString = EtherCATStateConverter.StateTransitionToShortString(v);
            }

            /// <summary>
            /// Order follows the entry's current position in its list, so it has to be called again
            /// after any reorder.
            /// </summary>
            public void FixOrder()
            {
                this.Order = Container.IndexOf(this);
            }
        }
    }
}
