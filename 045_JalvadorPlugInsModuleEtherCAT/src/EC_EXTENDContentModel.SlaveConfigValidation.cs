/*
 * Checks, removes and compares one slave configuration entry of an EtherCAT XML content model.
 * ValidateContent scans the entry's raw XML children and records which recognised element names
 * appear. It reports absent required elements as errors and unexpected node kinds as warnings,
 * then hands off to VerifyIndexValueChange for cross-entry and nested-part checks. Remove clears
 * every link to and from the entry inside one undo group before taking it out of its container.
 * IsKnownElement accepts the same 21 names that ValidateContent's switch recognises, IsSimilar
 * compares settings and referenced entries, and the mailbox-protocol handlers raise
 * MbxProtocolsCombined change notifications.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        #region Properties

        #region SlaveConfig

        public partial class SlaveConfig : EntryWithUsers<SlaveConfigCollection, SlaveConfig, Profile>,
            IEntryWithIndex,
            ISimilar<SlaveConfig>
        {
            #region ValidateContent()

            /// <summary>
            /// Appends problems to the caller's list and never clears it, so one list can gather
            /// results from many entries; nothing is thrown for bad content.
            /// </summary>
            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                // With no raw XML nothing is checked at all, including the index clash and nested
                // validation in VerifyIndexValueChange.
                if (RawXML != null)
                {
                    // One flag per recognised child element name; the callback below sets them and
                    // the checks after the scan read them.
                    bool hasIndex = false,
                        hasSlaveType = false,
                        hasAxes = false,
                        hasDin = false,
                        hasDout = false,
                        hasAin = false,
                        hasAout = false,
                        hasMbxStartupProtocol = false,
                        hasMbxProtocols = false,
                        hasMbxRate = false,
                        hasVr = false,
                        hasCycData = false,
                        hasDc = false,
                        hasEscCfgIndex = false,
                        hasSdoInitCmdIndex = false,
                        hasRxPdoIndex = false,
                        hasTxPdoIndex = false,
                        hasControlWord = false,
                        hasIdentificationReg134 = false,
                        hasSlotPdoIncrement = false,
                        hasSlotIndexIncrement = false;

                    // The callback is given every child node, elements and non-elements alike, and
                    // non-elements are sorted out by node type.
                    RawXML.EnumChildren(childNode =>
                    {
                        switch (childNode.NodeType)
                        {
                            case XmlNodeType.Element:
                                // An element-typed node that is not an XElement falls through
                                // without setting a flag or adding a problem.
                                if (childNode is XElement child)
                                {
                                    // Matches on the local name only, so a namespace prefix makes
                                    // no difference. A repeated element just sets its flag again,
                                    // so duplicates are not reported here, and an unrecognised
                                    // name adds nothing in this switch.
                                    switch (child.Name.LocalName)
                                    {
                                        // Matched as a literal, while the other names come from
                                        // the _key constants; IsKnownElement uses the same literal
                                        // and must stay in step.
                                        case "Index":
                                            hasIndex = true;
                                            break;
                                        case _keySlaveType:
                                            hasSlaveType = true;
                                            break;
                                        case _keyAxes:
                                            hasAxes = true;
                                            break;
                                        case _keyDin:
                                            hasDin = true;
                                            break;
                                        case _keyDout:
                                            hasDout = true;
                                            break;
                                        case _keyAin:
                                            hasAin = true;
                                            break;
                                        case _keyAout:
                                            hasAout = true;
                                            break;
                                        case _keyMbxStartupProtocol:
                                            hasMbxStartupProtocol = true;
                                            break;
                                        case _keyMbxProtocols:
                                            hasMbxProtocols = true;
                                            break;
                                        case _keyMbxRate:
                                            hasMbxRate = true;
                                            break;
                                        case _keyVr:
                                            hasVr = true;
                                            break;
                                        case _keyCycData:
                                            hasCycData = true;
                                            break;
                                        case _keyDc:
                                            hasDc = true;
                                            break;
                                        case _keyEscCfgIndex:
                                            hasEscCfgIndex = true;
                                            break;
                                        case _keySdoInitCmdIndex:
                                            hasSdoInitCmdIndex = true;
                                            break;
                                        case _keyRxPdoIndex:
                                            hasRxPdoIndex = true;
                                            break;
                                        case _keyTxPdoIndex:
                                            hasTxPdoIndex = true;
                                            break;
                                        case _keyControlword:
                                            hasControlWord = true;
                                            break;
                                        case _keyIdentificationReg134:
                                            hasIdentificationReg134 = true;
                                            break;
                                        case _keySlotPdoIncrement:
                                            hasSlotPdoIncrement = true;
                                            break;
                                        case _keySlotIndexIncrement:
                                            hasSlotIndexIncrement = true;
                                            break;
                                    }
                                }
                                break;
                            default:
                                // Re-examines the node type to tell tolerated kinds from
                                // unexpected ones.
                                switch (childNode.NodeType)
                                {
                                    // Whitespace, text and None nodes are accepted silently.
                                    case XmlNodeType.Whitespace:
                                    case XmlNodeType.SignificantWhitespace:
                                    case XmlNodeType.Text:
                                    case XmlNodeType.None:
                                        break;
                                    default:
                                        // Any other node kind, such as a comment, CDATA section or
                                        // processing instruction, adds one warning per node. The
                                        // warning is attached to the entry's own XML, and its
                                        // message ends with the node type, for example "
                                        // 'Comment'".
                                        AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML, Localizable.StrUnexpectedNodeType + $" '{childNode.NodeType}'");
                                        break;
                                }
                                break;
                        }
                    });

                    // Only thirteen names are reported when absent: Index, Axes, Din, Dout, Ain,
                    // Aout, the three mailbox settings and the four reference indexes. The other
                    // recognised names may be missing without a problem being added here. For
                    // example, XML holding only Index and Axes yields eleven errors.
                    if (!hasIndex)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingIndex);
                    }
                    if (!hasAxes)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingAxes);
                    }
                    if (!hasDin)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingDin);
                    }
                    if (!hasDout)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingDout);
                    }
                    if (!hasAin)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingAin);
                    }
                    if (!hasAout)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingAout);
                    }
                    if (!hasMbxStartupProtocol)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingMbxStartupProtocol);
                    }
                    if (!hasMbxProtocols)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingMbxProtocols);
                    }
                    if (!hasMbxRate)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingMbxRate);
                    }
                    if (!hasEscCfgIndex)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingEscCfgIndex);
                    }
                    if (!hasSdoInitCmdIndex)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingSdoInitCmdIndex);
                    }
                    if (!hasRxPdoIndex)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingRxPdoIndex);
                    }
                    if (!hasTxPdoIndex)
                    {
                        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigMissingTxPdoIndex);
                    }

                    // Runs whether or not the required elements were found, so its problems are
                    // added after any missing-element errors.
                    VerifyIndexValueChange(validationProblems);
                }
            }

            /// <summary>
            /// Checks that the entry's index is unique and that its referenced entries resolved,
            /// and lets the nested parts validate themselves into the same list.
            /// </summary>
            private void VerifyIndexValueChange(List<ICompileCheckEntry> validationProblems)
            {
                // Compares against every other entry in the same container. Two entries sharing an
                // index each report the clash when they are validated, so one clash can give two
                // errors.
                if (Container.Entries.Any(sc => sc != this && sc.Index.Value == Index.Value))
                {
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrSlaveConfigIndexClash);
                }
                // A null Vr is reported as an error rather than validated.
                if (Vr != null)
                {
                    Vr.ValidateContent(validationProblems);
                }
                else
                {
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrFailedProcessingVrDataForSlaveConfig);
                }
                // The cyclic data, DC and control word parts add their own problems to the same
                // list.
                CyclicData.ValidateContent(validationProblems);
                Dc.ValidateContent(validationProblems);
                ControlWord.ValidateContent(validationProblems);
                // A null EscConfig is reported with the invalid-index message, because the entry's
                // ESC config index did not yield a configuration. The same pattern follows for the
                // SDO init command list and the Rx and Tx PDO configurations.
                if (EscConfig == null)
                {
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrInvalidEscCfgIndexAssignedToSlaveConfig);
                }
                if (SdoInitCmdList == null)
                {
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrInvalidSdoInitCmdIndexAssignedToSlaveConfig);
                }
                if (RxPdoConfig == null)
                {
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrInvalidRxPdoIndexAssignedToSlaveConfig);
                }
                if (TxPdoConfig == null)
                {
                    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrInvalidTxPdoIndexAssignedToSlaveConfig);
                }
            }

            #endregion ValidateContent()

            #region Remove()

            /// <summary>
            /// Detaches and removes the entry as one undoable operation.
            /// </summary>
            public override void Remove()
            {
                // Grouping all the assignments and the removal means a single undo restores the
                // profiles' links, this entry's indexes and its place in the container together.
                using (new UndoGroupScope(Model.UndoStack, Localizable.StrRemoveSlaveConfig))
                {
                    // Iterates over a copy of Users, because clearing a profile's SlvCfgIndex may
                    // change the Users collection during the loop.
                    foreach (var profile in Users.ToArray())
                    {
                        profile.SlvCfgIndex.Value = null;
                    }
                    // Clears this entry's own links to the ESC config, SDO init command, Rx PDO
                    // and Tx PDO entries before it leaves the container.
                    EscCfgIndex.Value = null;
                    SdoInitCmdIndex.Value = null;
                    RxPdoIndex.Value = null;
                    TxPdoIndex.Value = null;
                    Container.RemoveSubEntry(this, Localizable.StrRemoveSlaveConfig);
                }
            }

            #endregion Remove()

            #region HasUnknownContentInside()

            /// <summary>
            /// True if the base finds unknown content or any of the cyclic data, DC or Vr parts
            /// reports some. A null part counts as having none, because `?.` yields null and null
            /// == true is false.
            /// </summary>
            public override bool HasUnknownContentInside()
            {
                return base.HasUnknownContentInside()
                || CyclicData?.HasUnknownContentInside() == true
                || Dc?.HasUnknownContentInside() == true
                || Vr?.HasUnknownContentInside() == true;
            }

            #endregion HasUnknownContentInside()

            #region IsKnownElement()

            /// <summary>
            /// Must list exactly the names the switch in ValidateContent recognises. A new element
            /// name has to be added in both places, or it is either flagged as unknown or ignored
            /// by validation.
            /// </summary>
            public override bool IsKnownElement(string name)
            {
                return name == "Index"
                    || name == _keySlaveType
                    || name == _keyAxes
                    || name == _keyDin
                    || name == _keyDout
                    || name == _keyAin
                    || name == _keyAout
                    || name == _keyMbxStartupProtocol
                    || name == _keyMbxProtocols
                    || name == _keyMbxRate
                    || name == _keyEscCfgIndex
                    || name == _keySdoInitCmdIndex
                    || name == _keyRxPdoIndex
                    || name == _keyTxPdoIndex
                    || name == _keyCycData
                    || name == _keyDc
                    || name == _keyVr
                    || name == _keyControlword
                    || name == _keyIdentificationReg134
                    || name == _keySlotPdoIncrement
                    || name == _keySlotIndexIncrement;
            }

            #endregion IsKnownElement()

            #region IsSimilar()

            /// <summary>
            /// Two entries are similar only if every setting and nested part compares similar and
            /// each of the four referenced entries matches.
            /// </summary>
            public override bool IsSimilar(SlaveConfig other)
            {
                // Mailbox protocols are compared through their combined string, ignoring case, so
                // "CoE" and "coe" match. Each reference group passes on any of three conditions:
                // both sides resolve to the same object, the indexes are similar, or both resolved
                // entries exist and are similar. Two entries with different indexes that both
                // resolve to null therefore pass, because ReferenceEquals(null, null) is true.
                return base.IsSimilar(other)
                    && SlaveType.IsSimilar(other.SlaveType)
                    && Axes.IsSimilar(other.Axes)
                    && Din.IsSimilar(other.Din)
                    && Dout.IsSimilar(other.Dout)
                    && Ain.IsSimilar(other.Ain)
                    && Aout.IsSimilar(other.Aout)
                    && MbxStartupProtocol.IsSimilar(other.MbxStartupProtocol)
                    && string.Equals(MbxProtocolsCombined, other.MbxProtocolsCombined, StringComparison.OrdinalIgnoreCase)
                    && MbxRate.IsSimilar(other.MbxRate)
                    && ControlWord.IsSimilar(other.ControlWord)
                    && IdentificationReg134.IsSimilar(other.IdentificationReg134)
                    && SlotPdoIncrement.IsSimilar(other.SlotPdoIncrement)
                    && SlotIndexIncrement.IsSimilar(other.SlotIndexIncrement)
                    && Vr.IsSimilar(other.Vr)
                    && Dc.IsSimilar(other.Dc)
                    && CyclicData.IsSimilar(other.CyclicData) && (
                        ReferenceEquals(EscConfig, other.EscConfig)
                        || EscCfgIndex.IsSimilar(other.EscCfgIndex)
                        || EscConfig != null && other.EscConfig != null
                            && EscConfig.IsSimilar(other.EscConfig))
                    && (
                        ReferenceEquals(SdoInitCmdList, other.SdoInitCmdList)
                        || SdoInitCmdIndex.IsSimilar(other.SdoInitCmdIndex)
                        || SdoInitCmdList != null && other.SdoInitCmdList != null
                            && SdoInitCmdList.IsSimilar(other.SdoInitCmdList))
                    && (
                        ReferenceEquals(RxPdoConfig, other.RxPdoConfig)
                        || RxPdoIndex.IsSimilar(other.RxPdoIndex)
                        || RxPdoConfig != null && other.RxPdoConfig != null
                            && RxPdoConfig.IsSimilar(other.RxPdoConfig))
                    && (
                        ReferenceEquals(TxPdoConfig, other.TxPdoConfig)
                        || TxPdoIndex.IsSimilar(other.TxPdoIndex)
                        || TxPdoConfig != null && other.TxPdoConfig != null
                            && TxPdoConfig.IsSimilar(other.TxPdoConfig));
            }

            #endregion IsSimilar()

            #region MbxProtocolListEntries

            /// <summary>
            /// Both values are ignored; listeners are only told that MbxProtocolsCombined is about
            /// to change.
            /// </summary>
            private void MbxProtocolListEntries_PropertyChanging(string ov, string nv)
            {
                NotifyPropertyChanged(nameof(MbxProtocolsCombined));
            }
            /// <summary>
            /// Links are refreshed before the notification, so code reacting to
            /// MbxProtocolsCombined sees the updated protocol links.
            /// </summary>
            private void MbxProtocolListEntries_PropertyChanged()
            {
                UpdateMbxProtocolListLinks();
                NotifyPropertyChanged(nameof(MbxProtocolsCombined));
            }
            /// <summary>
            /// Runs the same refresh-then-notify steps as PropertyChanged, whatever the value of
            /// redo.
            /// </summary>
            private void MbxProtocolListEntries_ValueChanged(bool redo)
            {
                UpdateMbxProtocolListLinks();
                NotifyPropertyChanged(nameof(MbxProtocolsCombined));
            }

            #endregion MbxProtocolListEntries
        }

        #endregion SlaveConfig

        #endregion Properties
    }
}
