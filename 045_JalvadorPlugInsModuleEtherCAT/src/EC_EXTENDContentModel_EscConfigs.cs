/*
 * Builds editable, XML-backed entries for ESC configurations in an EtherCAT content model: a
 * collection of ESC configs, each holding indexed "Sm" entries, plus the Input/Output address part
 * of a Vr entry. InputOutput, EscConfig and EscEntry each check their raw XML by walking its
 * children. They flag repeated elements through CheckDuplicated, report unknown elements and
 * non-comment nodes, and add missing required elements to a shared problem list. New configs and
 * entries take an index from FindUniqueIndex over their siblings. Removing a config and reordering
 * entries run inside undo groups on the model's undo stack, and reordering keeps each entry's
 * Order in step with its position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel
    {

        public partial class Vr : XmlContentModel<EC_EXTENDContentModel>.ContainedEntry<SlaveConfig, Vr>, ISimilar<Vr>
        {
            #region ISimilar Members

            /// <summary>
            /// Two Vr entries count as similar only when the base comparison passes and both their
            /// Input and Output parts are similar as well.
            /// </summary>
            public override bool IsSimilar(Vr other) => base.IsSimilar(other) &&
                                                        Input.IsSimilar(other.Input) &&
                                                        Output.IsSimilar(other.Output);
            #endregion

            /// <summary>
            /// Holds a single address child; the same class serves as either the Input or the
            /// Output element of a Vr, fixed at construction.
            /// </summary>
            public class InputOutput : XmlContentModel<EC_EXTENDContentModel>.ContainedEntry<Vr, InputOutput>, ISimilar<InputOutput>
            {

                /// <summary>
                /// Value entry bound to the child element named by _keyAddress.
                /// </summary>
                public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<InputOutput> Address { get; }


                /// <summary>
                /// isInput picks the XML element name: "Input" when true, "Output" otherwise.
                /// </summary>
                public InputOutput(Vr vr, EntryBase prev, bool isInput) : base(vr, prev, isInput ? "Input" : "Output", true)
                {
                    Address = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<InputOutput>(this, null, _keyAddress, null, true);
                }
                /// <summary>
                /// Reports nothing when RawXML is null. Otherwise the address element must appear
                /// exactly once: repeats go through CheckDuplicated, other elements are flagged as
                /// unexpected, and non-element nodes other than comments are flagged as unexpected
                /// nodes.
                /// </summary>
                public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
                {
                    if (RawXML != null)
                    {
                        var hasAddress = false;
                        RawXML.EnumChildren(xnChild =>
                        {
                            if (xnChild is XElement xeChild)
                            {
                                if (xeChild.Name.LocalName == _keyAddress)
                                {
                                    CheckDuplicated(validationProblems, ref hasAddress, xeChild, null);
                                }
                                else
                                {
                                    AddValidationProblem_UnexpectedChildElement(validationProblems, xeChild);
                                }
                                // Element children end here, so the node-type check below only
                                // sees non-element nodes such as text.
                                return;
                            }
                            if (xnChild.NodeType != XmlNodeType.Comment)
                            {
                                AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                            }
                        });
                        // Checked after the whole scan, so a missing address is reported once as
                        // an error.
                        if (!hasAddress)
                        {
                            AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrMissingAddress);
                        }

                    }
                }
                public override void Remove()
                {
                    throw new NotImplementedException("Remove Input/Output address settings not implemented yet");
                }

                /// <summary>
                /// Only the address element is a recognised child.
                /// </summary>
                public override bool IsKnownElement(string name) => name == _keyAddress;

                #region ISimilar Members

                public override bool IsSimilar(InputOutput other) => base.IsSimilar(other) &&
                                                                      Address.IsSimilar(other.Address);
                #endregion

            }

        }

        /// <summary>
        /// Collection of ESC configs, stored as "EscCfg" elements under an "EscCfgs" element.
        /// </summary>
        public class EscConfigCollection : Level2Collection<EscConfigCollection, EscConfig>
        {
            public EscConfigCollection(RootEntry container, EntryBase prev) : base(container, prev, "EscCfgs", "EscCfg")
            {
                Title = Localizable.StrESCConfigs;
            }

            protected override EscConfig CreateSubEntry() => new EscConfig(this);

            /// <summary>
            /// Adds a copy of another config's XML as a new config, under one undo label. If the
            /// copy's index has an integer value, it is replaced by one unique among the present
            /// entries, so the clone does not clash with its source. A copy whose index has no
            /// integer value keeps it unchanged.
            /// </summary>
            public EscConfig CloneForMe(EscConfig other)
            {
                // The XElement copy constructor makes a deep copy, so the clone's XML is separate
                // from the source config's.
                var strXml = new XElement(other.RawXML);
                return AddNewSubEntry(strXml, Localizable.StrCopyESCConfig,
                    clone =>
                    {
                        if (clone.Index.IntValue != null)
                        {
                            clone.Index.IntValue = FindUniqueIndex(Entries);
                        }
                    });
            }
            /// <summary>
            /// Each new config starts with an index unique among the configs already in the
            /// collection.
            /// </summary>
            public EscConfig AddNew() => CreateNewSubEntry(Localizable.StrAddNewESCConfig, entry =>
            {
                entry.Index.IntValue = FindUniqueIndex(Entries);
            });
        }

        public class EscConfig : XmlContentModel<EC_EXTENDContentModel>.EntryWithSubEntriesAndIndex<EscConfigCollection, EscConfig, EscEntry, SlaveConfig>
        {

            /// <summary>
            /// Sub-entries are stored as "Sm" child elements; the tooltip lock is cleared before
            /// the first tooltip build.
            /// </summary>
            public EscConfig(EscConfigCollection container) : base(container, null, "EscCfg", "Sm", false)
            {
                Title = Localizable.StrESCConfig;

                _toolTipTextUpdateLock = false;
                UpdateToolTipText();
            }

            /// <summary>
            /// Configs carry neither a base nor a name, so both flags are fixed to false.
            /// </summary>
            public bool HasBase => false;

            public bool HasName => false;

            protected override EscEntry CreateSubEntry() => new EscEntry(this);

            /// <summary>
            /// Builds one tooltip part per entry. For example, Index 2, Startaddress 0x1800 and
            /// Size 8 give "2: 0x1800 (8), ", followed by the control byte, function and enable
            /// values.
            /// </summary>
            protected override void AddSubEntryInfoForToolTip(StringBuilder sb, EscEntry entry) => sb.AppendFormat(
                entry.Index.Value + ": " +
                entry.Startaddress.Value + " (" +
                entry.Size.Value + "), " +
                entry.Controlbyte.Value + ", " +
                entry.Function.Value + ", " +
                entry.Enable.Value);

            /// <summary>
            /// Index must appear once and be unique among sibling configs. Each Sm element must
            /// already carry an EscEntry annotation, which then validates itself; other elements
            /// and non-comment nodes are flagged.
            /// </summary>
            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                if (RawXML != null)
                {
                    var hasIndex = false;
                    var hasEntries = false;
                    RawXML.EnumChildren(xnChild =>
                    {
                        if (xnChild is XElement xeChild)
                        {
                            switch (xeChild.Name.LocalName)
                            {
                                case "Index":
                                    CheckDuplicated(validationProblems, ref hasIndex, xeChild,
                                        () =>
                                        {
                                            // Compares the integer value of this config's Index
                                            // against every other config. When this index has no
                                            // integer value, no clash is reported.
                                            if (Container.Entries.Any(e => e != this && Index.IntValue != null && e.Index.IntValue == Index.IntValue))
                                            {
                                                AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCConfigIndexClash);
                                            }
                                        });
                                    break;
                                case _keySm:
                                    hasEntries = true;
                                    // An Sm element with no EscEntry annotation has not been
                                    // turned into a model entry, so it is reported and left
                                    // unvalidated.
                                    if (!(xeChild.Annotation<EscEntry>() is { } entryEntryEsConfig))
                                    {
                                        AddValidationProblem_UnprocessedChildElement(validationProblems, xeChild);
                                        // Leaves only this child's callback; enumeration goes on
                                        // with the next child.
                                        return;
                                    }
                                    entryEntryEsConfig.ValidateContent(validationProblems);
                                    break;
                                default:
                                    AddValidationProblem_UnexpectedChildElement(validationProblems, xeChild);
                                    break;
                            }
                            return;
                        }
                        if (xnChild.NodeType != XmlNodeType.Comment)
                        {
                            AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                        }
                    });
                    // Severities differ: a missing index is an error, a config with no Sm elements
                    // only a warning, and too many entries only information.
                    if (!hasIndex)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCConfigMissingIndex);
                    }
                    if (!hasEntries)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, Localizable.StrEmptyESCConfig);
                    }
                    if (Entries.Count > _maxNumEscEntries)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Info, RawXML, Localizable.StrESCConfigHasMoreThan64Entries);
                    }
                }
            }
            /// <summary>
            /// Clears EscCfgIndex on every user of this config, then removes the config. Both
            /// happen in one undo group, so a single undo restores the references and the config
            /// together.
            /// </summary>
            public override void Remove()
            {
                using (new UndoGroupScope(Model.UndoStack, Localizable.StrRemoveESCConfig))
                {
                    // The loop runs over a snapshot, so it is unaffected if clearing a reference
                    // changes Users.
                    foreach (var ut in Users.ToArray())
                    {
                        ut.EscCfgIndex.Value = null;
                    }
                    Container.RemoveSubEntry(this, Localizable.StrRemoveESCConfig);
                }
            }

            public override bool IsKnownElement(string name) => name == "Index" || name == _keySm;

            /// <summary>
            /// Each new entry gets an index unique among this config's current entries.
            /// </summary>
            public EscEntry AddNewEntry() => CreateNewSubEntry(Localizable.StrAddESCEntry, entry =>
            {
                var nextIndex = FindUniqueIndex(Entries);
                entry.Index.IntValue = nextIndex;
            });

            /// <summary>
            /// Drag-and-drop reordering of entries goes through DragAndMoveManager, with
            /// DoMoveEntryPos passed as the move callback.
            /// </summary>
            public void DoDrop(DragEventArgs e)
            {
                DragAndMoveManager<EscEntry>.DoDrop(e, _entries, DoMoveEntryPos);
            }

            private void DoAddEntry(EscEntry entry)
            {
                var nextIndex = FindUniqueIndex(Entries);
            }

            /// <summary>
            /// Moves the entry at position o to position n in one undo group, then renumbers only
            /// the positions between the smaller and larger of the two.
            /// </summary>
            private void DoMoveEntryPos(ObservableCollection<EscEntry> col, int o, int n)
            {
                using (new UndoGroupScope(Model.UndoStack, Localizable.StrMoveESCEntry))
                {
                    var model = Model;
                    // A group is undone in reverse, so this step, added before the move, refreshes
                    // Order once the move is undone.
                    model.AddSimpleUndoActionAndExecute(Localizable.StrFixOrder,
                        () =>
                        {
                            for (var i = Math.Min(o, n); i <= Math.Max(o, n); i++)
                            {
                                col[i].FixOrder();
                            }
                        },
                        (first) => { });
                    MoveSubEntry(o, n, Localizable.StrMoveESCEntry);
                    // Added after the move, so its second delegate runs once the entries are in
                    // their new places. Its first parameter is true only on the first run; only
                    // then is each moved-range entry's Index set to its position, and every run
                    // refreshes Order. Example: moving position 3 to 1 sets positions 1, 2 and 3
                    // to Index 1, 2 and 3.
                    model.AddSimpleUndoActionAndExecute(Localizable.StrFixOrder,
                        () => { },
                        (first) =>
                        {
                            for (var i = Math.Min(o, n); i <= Math.Max(o, n); i++)
                            {
                                if (first)
                                {
                                    col[i].Index.IntValue = i;
                                }
                                col[i].FixOrder();
                            }
                        }
                        );
                }
            }
        }



        public partial class EscEntry : XmlContentModel<EC_EXTENDContentModel>.ContainedEntry<EscConfig, EscEntry>, XmlContentModel<EC_EXTENDContentModel>.IEntryWithIndex
        {
            /// <summary>
            /// Integer index of the entry, also exposed through IEntryWithIndex as an
            /// IIntValueEntry.
            /// </summary>
            public XmlContentModel<EC_EXTENDContentModel>.IntValueEntry<EscEntry> Index { get; }

            IIntValueEntry IEntryWithIndex.Index => Index;

            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry> Startaddress { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry> Size { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry> PageSize { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry> Controlbyte { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry> Enable { get; }
            public XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry> Function { get; }

            /// <summary>
            /// Stored as an "Sm" element. Each value entry is created with the previous one as its
            /// predecessor, giving the sequence Index, Startaddress, Size, PageSize, Controlbyte,
            /// Enable, Function.
            /// </summary>
            public EscEntry(EscConfig config) : base(config, null, "Sm", false)
            {
                Index = new XmlContentModel<EC_EXTENDContentModel>.IntValueEntry<EscEntry>(this, null, "Index", null);
                Startaddress = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry>(this, Index, _keyStartaddress, null, true);
                Size = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry>(this, Startaddress, _keySize, null, true);
                PageSize = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry>(this, Size, _keyPageSize, null, true);
                Controlbyte = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry>(this, PageSize, _keyControlbyte, null, true);
                Enable = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry>(this, Controlbyte, _keyEnable, null, true);
                Function = new XmlContentModel<EC_EXTENDContentModel>.ValueEntry<EscEntry>(this, Enable, _keyFunction, null, true);
            }

            /// <summary>
            /// Sets Order to the entry's current position in its config; the move logic calls it
            /// for every entry in the moved range.
            /// </summary>
            public void FixOrder()
            {
                Order = Container.IndexOf(this);
            }

            /// <summary>
            /// Each known child may appear once. Index, Startaddress, Controlbyte, Enable and
            /// Function are required as errors, and Size is conditionally expected. PageSize has no
            /// missing-element check, so it is optional.
            /// </summary>
            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {

                if (RawXML != null)
                {
                    var hasIndex = false;
                    var hasStartaddress = false;
                    var hasSize = false;
                    var hasPageSize = false;
                    var HasControlbyte = false;
                    var hasEnable = false;
                    var hasFunction = false;
                    RawXML.EnumChildren(xnChild =>
                    {
                        if (xnChild is XElement xeChild)
                        {
                            switch (xeChild.Name.LocalName)
                            {
                                case "Index":
                                    // A clash needs both a similar index and a similar function on
                                    // another entry of the same config, so two entries may share
                                    // an index when their functions differ.
                                    CheckDuplicated(validationProblems, ref hasIndex, xeChild, () => { if (Container.Entries.Any(e => e != this && e.Index.IsSimilar(Index) && e.Function.IsSimilar(Function))) AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCEntryIndexClash); });
                                    break;
                                case _keyStartaddress:
                                    CheckDuplicated(validationProblems, ref hasStartaddress, xeChild, null);
                                    break;
                                case _keySize:
                                    CheckDuplicated(validationProblems, ref hasSize, xeChild, null);
                                    break;
                                case _keyPageSize:
                                    CheckDuplicated(validationProblems, ref hasPageSize, xeChild, null);
                                    break;
                                case _keyControlbyte:
                                    CheckDuplicated(validationProblems, ref HasControlbyte, xeChild, null);
                                    break;
                                case _keyEnable:
                                    CheckDuplicated(validationProblems, ref hasEnable, xeChild, null);
                                    break;
                                case _keyFunction:
                                    CheckDuplicated(validationProblems, ref hasFunction, xeChild, null);
                                    break;
                                default:
                                    AddValidationProblem_UnexpectedChildElement(validationProblems, xeChild);
                                    break;
                            }
                            return;
                        }
                        if (xnChild.NodeType != XmlNodeType.Comment)
                        {
                            AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                        }
                    });
                    if (!hasIndex)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCEntryMissingIndex);
                    }
                    if (!hasStartaddress)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCEntryMissingStartaddress);
                    }
                    // Size is expected only when Function is neither INPUTS nor OUTPUTS, and even
                    // then its absence is reported only as information.
                    if (!hasSize && !IsSizeOptional)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Info, RawXML, Localizable.StrESCEntryMissingSize);
                    }
                    if (!HasControlbyte)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCEntryMissingControlbyte);
                    }
                    if (!hasEnable)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCEntryMissingEnable);
                    }
                    if (!hasFunction)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrESCEntryMissingFunction);
                    }
                }
            }

            /// <summary>
            /// Case-insensitive ordinal match. A null Function.Value compares unequal, so Size is
            /// then not optional.
            /// </summary>
            private bool IsSizeOptional => "INPUTS".Equals(Function.Value, StringComparison.OrdinalIgnoreCase) ||
                                           "OUTPUTS".Equals(Function.Value, StringComparison.OrdinalIgnoreCase);

            /// <summary>
            /// Removes this entry from its config under the remove-entry undo label.
            /// </summary>
            public override void Remove() => Container.RemoveSubEntry(this, Localizable.StrRemoveESCEntry);

            /// <summary>
            /// Recognises exactly the seven element names handled in ValidateContent.
            /// </summary>
            public override bool IsKnownElement(string name) => name == "Index" || name == _keyStartaddress || name == _keySize || name == _keyPageSize || name == _keyControlbyte || name == _keyEnable || name == _keyFunction;

        }
    }
}
