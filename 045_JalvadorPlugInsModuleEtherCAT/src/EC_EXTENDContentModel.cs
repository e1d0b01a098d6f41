/*
 * Finds and consolidates duplicate entries in six collections of an XML-backed configuration
 * model, and merges a second model of the same type into this one. Duplicate detection groups
 * entries by IsSimilar. Consolidation keeps one entry per selected group and repoints the indexes
 * or names that slave configs and profiles use to refer to it. Merging optionally deletes matching
 * existing entries first, then clones the incoming entries level by level, passing index and name
 * maps from each level to the next. Finally it copies XML elements the model does not recognise.
 * Consolidation and the main merge body each run inside one undo group on UndoStack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;
using System.Xml.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        RootEntry _root;
        IEnumerable<KnownVendor> _knownVendors;

        public static readonly char[] CommaSplitter;

        /// <summary>
        /// Element names used in the XML; the section and entry pairs among them (Vendors/Vendor,
        /// SlvCfgs/SlvCfg, and so on) tell Merge which child elements count as known when it copies
        /// unknown content.
        /// </summary>
        const string _keyEC_EXTEND_Enums = "EC_EXTEND_Enums";
        const string _keyKnownSlaveTypes = "KnownSlaveTypes";
        const string _keyKnownAtypes = "KnownAtypes";
        const string _keyKnownCoeCtrlModes = "KnownCoeCtrlModes";
        const string _keyKnownCyclicDataCommands = "KnownCyclicDataCommands";
        const string _keyKnownMbxProtocols = "KnownMbxProtocols";
        const string _keyKnownSlotPDOIncrements = "KnownSlotPDOIncrements";
        const string _keyKnownSlotIndexIncrements = "KnownSlotIndexIncrements";
        const string _keyKnownSmFunctions = "KnownSmFunctions";
        const string _keyKnownRxPdoObjects = "KnownRxPdoObjects";
        const string _keyKnownTxPdoObjects = "KnownTxPdoObjects";
        const string _keyKnownEntry = "KnownEntry";
        const string _keyKnownPdoEntry = "KnownPdoEntry";
        const string _keyKnownPdoDataTypes = "KnownPdoDataTypes";
        const string _keyKnownPdoDataTypeEntry = "KnownPdoDataTypeEntry";
        const string _keyKnownPDOs = "KnownPDOs";
        const string _keyKnownPDO = "KnownPDO";
        const string _keyIsRxPDO = "IsRxPDO";
        const string _keyDescription = "Description";
        const string _keyId = "Id";
        const string _keyEtherCAT = "EtherCAT";
        const string _keyEntry = "Entry";
        const string _keySubIndex = "SubIndex";
        const string _keyBitLen = "BitLen";
        const string _keyDataType = "DataType";
        const string _keyLength = "Length";
        const string _keySize = "Size";
        const string _keyFlags = "Flags";
        const string _keyChannels = "Channels";
        const string _keyMode = "Mode";
        const string _keyBase = "Base";
        const string _keyAxisOffset = "AxisOffset";
        const string _keySystemValue = "SystemValue";
        const string _keyVersion = "Version";

        static readonly Version _currentVersion;

        const string _keyVendors = "Vendors";
        const string _keyVendor = "Vendor";
        const string _keyProfiles = "Profiles";
        const string _keyProfile = "Profile";
        const string _keyVid = "Vid";
        const string _keyPid = "Pid";
        const string _keyRev = "Rev";
        const string _keyProfileIndex = "ProfileIndex";
        const string _keyAtype = "Atype";
        const string _keySlvCfgIndex = "SlvCfgIndex";
        const string _keySlvCfgs = "SlvCfgs";
        const string _keySlvCfg = "SlvCfg";
        const string _keySlaveType = "SlaveType";
        const string _keyAxes = "Axes";
        const string _keyDin = "Din";
        const string _keyDout = "Dout";
        const string _keyAin = "Ain";
        const string _keyAout = "Aout";
        const string _keyVr = "Vr";
        const string _keyOutput = "Output";
        const string _keyInput = "Input";
        const string _keyAddress = "Address";
        const string _keyCycData = "CycData";
        const string _keyCtrlMode = "CtrlMode";
        const string _keyUseLrdLwr = "UseLrdLwr";
        const string _keyCmd = "Cmd";
        const string _keyState = "State";
        const string _keyDc = "Dc";
        const string _keyMbxStartupProtocol = "MbxStartupProtocol";
        const string _keyMbxProtocols = "MbxProtocols";
        const string _keyMbxRate = "MbxRate";
        const string _keyEscCfgIndex = "EscCfgIndex";
        const string _keySdoInitCmdIndex = "SdoInitCmdIndex";
        const string _keyRxPdoIndex = "RxPdoIndex";
        const string _keyTxPdoIndex = "TxPdoIndex";
        const string _keyIdentificationReg134 = "IdentificationReg134";
        const string _keySlotPdoIncrement = "SlotPdoIncrement";
        const string _keySlotIndexIncrement = "SlotIndexIncrement";
        const string _keyControlword = "Controlword";
        const string _keyEnabled = "Enabled";
        const string _keyEscCfgs = "EscCfgs";
        const string _keyEscCfg = "EscCfg";
        const string _keySm = "Sm";
        const string _keyStartaddress = "Startaddress";
        const string _keyControlbyte = "Controlbyte";
        const string _keyEnable = "Enable";
        const string _keyFunction = "Function";
        const string _keyPageSize = "PageSize";
        const string _keySdoInitCmds = "SdoInitCmds";
        const string _keySdoInitCmd = "SdoInitCmd";
        const string _keyData = "Data";
        const string _keyTransition = "Transition";
        const string _keyTxPdos = "TxPdos";
        const string _keyTxPdo = "TxPdo";
        const string _keyRxPdos = "RxPdos";
        const string _keyRxPdo = "RxPdo";

        const int _maxNumVendors = 64;
        const int _maxNumProfiles = 64;
        const int _maxNumSlvCfgs = 64;
        const int _maxNumSdoInitLists = 64;
        const int _maxNumEscCfgs = 64;
        const int _maxNumEscEntries = 16;
        const int _maxNumRxPDOs = 64;
        const int _maxNumTxPDOs = 64;
        const int _maxNumPDOEntries = 64;
        const int _maxNum = 64;

        #region Duplications

        /// <summary>
        /// Each collection is matched on its own, so one duplication list never mixes entry types;
        /// the lambda only supplies the title shown for a list, Index for the numbered collections
        /// and Name for the named ones.
        /// </summary>
        public void FindDuplications(Duplications duplications)
        {
            FindDuplicateEntries(Root.Profiles.Entries, duplications.Profiles, p => p.Index.Value);
            FindDuplicateEntries(Root.SlaveConfigs.Entries, duplications.SlaveConfigs, s => s.Index.Value);
            FindDuplicateEntries(Root.EscConfigs.Entries, duplications.EscConfigs, e => e.Index.Value);
            FindDuplicateEntries(Root.SdoInitCmdLists.Entries, duplications.SdoInitCmdLists, s => s.Name.Value);
            FindDuplicateEntries(Root.RxPdoConfigs.Entries, duplications.RxPdoConfigs, p => p.Name.Value);
            FindDuplicateEntries(Root.TxPdoConfigs.Entries, duplications.TxPdoConfigs, p => p.Name.Value);
        }

        /// <summary>
        /// Groups entries pairwise by IsSimilar in quadratic time, and only compares against each
        /// group's first element. For example, with A, B, C, D where A matches C, one list [A, C]
        /// is made and B and D are then compared with each other. A list is created only on the
        /// first match, so every list added holds at least two entries, and an entry with no match
        /// appears in no list.
        /// </summary>
        void FindDuplicateEntries<T>(IEnumerable<T> entries, DuplicationsLists<T> duplications, Func<T, string> titleOperator)
            where T : EntryBase, ISimilar<T>
        {
            // Works on a copy, so the caller's collection is left untouched while matched items
            // are removed.
            var remaining = entries.ToList();
            while (remaining.Any())
            {
                var first = remaining[0];
                remaining.RemoveAt(0);

                DuplicationsList<T> list = null;
                for (int i = 0; i < remaining.Count; i++)
                {
                    var candidate = remaining[i];
                    if (first.IsSimilar(candidate))
                    {
                        if (list == null)
                        {
                            list = new DuplicationsList<T>(titleOperator);
                            duplications.AddList(list);
                            list.Add(first);
                        }

                        list.Add(candidate);
                        // Removing shifts later items down by one; the post-decrement makes the
                        // loop check the item that moved into slot i instead of skipping it.
                        remaining.RemoveAt(i--);
                    }
                }
            }
        }

        /// <summary>
        /// Order runs from the entries that slave configs point to, through slave configs, to
        /// profiles. Each step repoints references held one level up before that level is
        /// consolidated itself. Wrapping all steps in one undo group lets a single undo reverse the
        /// whole consolidation.
        /// </summary>
        public void ConsolidateDuplications(Duplications duplications)
        {
            using (new UndoGroupScope(UndoStack, Localizable.StrConsolidateDuplicatedEntries))
            {
                ConsolidateDuplicatedRxPdoConfigs(duplications.RxPdoConfigs);
                ConsolidateDuplicatedTxPdoConfigs(duplications.TxPdoConfigs);
                ConsolidateDuplicatedSdoLists(duplications.SdoInitCmdLists);
                ConsolidateDuplicatedEscConfigs(duplications.EscConfigs);
                ConsolidateDuplicatedSlaveConfigs(duplications.SlaveConfigs);
                ConsolidateDuplicatedProfiles(duplications.Profiles);
            }
        }

        void ConsolidateDuplicatedProfiles(DuplicationsLists<Profile> lists)
        {
            // Consolidation goes ahead unless IsSelected is exactly false; the per-list IsSelected
            // check below still decides which groups are merged.
            if (lists.IsSelected != false)
            {
                foreach (var list in lists)
                {
                    if (list.IsSelected && list.Count > 1)
                    {
                        // The first profile is the one kept; it is taken out of the list so that
                        // only the other entries are removed. No reference fix-up is done for
                        // profiles here.
                        list.RemoveAt(0);
                        foreach (var duplicate in list)
                        {
                            duplicate.Remove();
                        }
                    }
                }
            }
        }

        void ConsolidateDuplicatedSlaveConfigs(DuplicationsLists<SlaveConfig> lists)
        {
            if (lists.IsSelected != false)
            {
                foreach (var list in lists)
                {
                    if (list.IsSelected && list.Count > 1)
                    {
                        // Prefers an entry whose Index parses as an integer, falling back to the
                        // first entry. For example, indexes "abc", "5" and "7" keep the one with
                        // 5, and every profile pointing at the config with 7 gets SlvCfgIndex "5".
                        var keep = list.FirstOrDefault(s => s.Index.IntValue.HasValue) ?? list[0];
                        string keepIndex = keep.Index.Value;
                        // After the kept entry is removed from the list, every entry left in it is
                        // a duplicate to be repointed and deleted.
                        list.Remove(keep);
                        foreach (var duplicate in list)
                        {
                            foreach (var profile in Root.Profiles.Entries)
                            {
                                // Matches by object identity, so a profile is repointed only if it
                                // resolves to this exact duplicate instance, not to one that
                                // merely has the same index text.
                                if (ReferenceEquals(profile.SlaveConfig, duplicate))
                                    profile.SlvCfgIndex.Value = keepIndex;
                            }
                            // Removal comes after the profile loop, so profiles that reference the
                            // duplicate are updated before it leaves the model.
                            duplicate.Remove();
                        }
                    }
                }
            }
        }

        void ConsolidateDuplicatedEscConfigs(DuplicationsLists<EscConfig> lists)
        {
            if (lists.IsSelected != false)
            {
                foreach (var list in lists)
                {
                    if (list.IsSelected && list.Count > 1)
                    {
                        // Same keep rule as for slave configs: the first EscConfig with an integer
                        // Index, otherwise the first one; slave configs pointing at a duplicate
                        // get its EscCfgIndex.
                        var keep = list.FirstOrDefault(e => e.Index.IntValue.HasValue) ?? list[0];
                        string keepIndex = keep.Index.Value;
                        list.Remove(keep);
                        for (int i = 0; i < list.Count; i++)
                        {
                            var duplicate = list[i];
                            foreach (var slaveConfig in Root.SlaveConfigs.Entries)
                            {
                                if (ReferenceEquals(slaveConfig.EscConfig, duplicate))
                                    slaveConfig.EscCfgIndex.Value = keepIndex;
                            }
                            duplicate.Remove();
                        }
                    }
                }
            }
        }

        void ConsolidateDuplicatedSdoLists(DuplicationsLists<SdoInitCmdList> lists)
        {
            if (lists.IsSelected != false)
            {
                foreach (var list in lists)
                {
                    if (list.IsSelected && list.Count > 1)
                    {
                        // Named collections prefer the first entry with a non-empty Name, so that
                        // references are rewritten to a usable name; if all names are null or
                        // empty, the first entry is kept.
                        var keep = list.FirstOrDefault(r => !string.IsNullOrEmpty(r.Name.Value)) ?? list[0];
                        string keepName = keep.Name.Value;
                        list.Remove(keep);
                        foreach (var duplicate in list)
                        {
                            foreach (var slaveConfig in Root.SlaveConfigs.Entries)
                            {
                                if (ReferenceEquals(slaveConfig.SdoInitCmdList, duplicate))
                                    slaveConfig.SdoInitCmdIndex.Value = keepName;
                            }
                            duplicate.Remove();
                        }
                    }
                }
            }
        }

        void ConsolidateDuplicatedRxPdoConfigs(DuplicationsLists<PdoConfig> lists)
        {
            if (lists.IsSelected != false)
            {
                foreach (var list in lists)
                {
                    if (list.IsSelected && list.Count > 1)
                    {
                        // Rx and Tx PDO configs share the PdoConfig type but are consolidated
                        // separately, each rewriting only its own slave config field (RxPdoIndex
                        // here, TxPdoIndex below).
                        var keep = list.FirstOrDefault(r => !string.IsNullOrEmpty(r.Name.Value)) ?? list[0];
                        string keepName = keep.Name.Value;
                        list.Remove(keep);
                        foreach (var duplicate in list)
                        {
                            foreach (var slaveConfig in Root.SlaveConfigs.Entries)
                            {
                                if (ReferenceEquals(slaveConfig.RxPdoConfig, duplicate))
                                    slaveConfig.RxPdoIndex.Value = keepName;
                            }
                            duplicate.Remove();
                        }
                    }
                }
            }
        }

        void ConsolidateDuplicatedTxPdoConfigs(DuplicationsLists<PdoConfig> lists)
        {
            if (lists.IsSelected != false)
            {
                foreach (var list in lists)
                {
                    if (list.IsSelected && list.Count > 1)
                    {
                        var keep = list.FirstOrDefault(r => !string.IsNullOrEmpty(r.Name.Value)) ?? list[0];
                        string keepName = keep.Name.Value;
                        list.Remove(keep);
                        foreach (var duplicate in list)
                        {
                            foreach (var slaveConfig in Root.SlaveConfigs.Entries)
                            {
                                if (ReferenceEquals(slaveConfig.TxPdoConfig, duplicate))
                                    slaveConfig.TxPdoIndex.Value = keepName;
                            }
                            duplicate.Remove();
                        }
                    }
                }
            }
        }

        #endregion

        #region Find and Replace

        IFindReplaceResult _selectedResult;
        /// <summary>
        /// Raises a change notification only when a different object is assigned; setting the same
        /// instance again is a no-op.
        /// </summary>
        public IFindReplaceResult SelectedResult
        {
            get => _selectedResult;
            set
            {
                if (ReferenceEquals(_selectedResult, value)) return;
                _selectedResult = value;
                this.NotifyPropertyChanged(nameof(SelectedResult));
            }
        }

        FindRelpaceIterator _findIterator;
        /// <summary>
        /// Created on first access with this model and then cached for the model's lifetime.
        /// </summary>
        internal FindRelpaceIterator FindIterator => _findIterator ?? (_findIterator = new FindRelpaceIterator(this));

        #endregion

        /// <summary>
        /// Merges other into this model. Problems go into mergeProblems instead of being thrown.
        /// forceOverwrite first deletes existing entries that match incoming ones, so the incoming
        /// versions replace them.
        /// </summary>
        public void Merge(EC_EXTENDContentModel other, List<ICompileCheckEntry> mergeProblems, bool forceOverwrite)
        {
            // check that the existing content holds valid XML to merge into:
            if (RawXML == null)
            {
                // Without parsed XML there is nothing to copy unknown elements into; the method
                // reports an error and returns before opening an undo group, so no change is
                // recorded.
                AddProblem(mergeProblems, CompileCheckEntryType.Error, (XNode)null, Localizable.StrExistingEC_EXTENDContainsInvalidXMLData___);
                return;
            }

            using (new UndoGroupScope(UndoStack, Localizable.StrMerge))
            {
                if (forceOverwrite)
                {
                    // The deletions go the same way as consolidation: lower-level entries first,
                    // profiles last, with Rx (true) and Tx (false) PDO configs handled in two
                    // calls.
                    DeleteDuplicatePdoConfigs(other, true);
                    DeleteDuplicatePdoConfigs(other, false);
                    DeleteDuplicateSdoInitCmdLists(other);
                    DeleteDuplicateEscConfigs(other);
                    DeleteDuplicateSlaveConfigs(other);
                    DeleteDuplicateProfiles(other);
                }

                // first, merge in the lists to ensure valid referencial integrity of the merged into model:
                Dictionary<string, string> mapNameRxPdoConfig = new Dictionary<string, string>();
                // These maps go from an incoming entry's original name or index to the one it
                // receives in this model; they are filled by the merge calls below.
                Dictionary<string, string> mapNameTxPdoConfig = new Dictionary<string, string>();
                Dictionary<string, string> mapNameSdoCmdList = new Dictionary<string, string>();
                Dictionary<int, int> mapEscConfig = new Dictionary<int, int>();
                Dictionary<int, int> mapSlaves = new Dictionary<int, int>();
                // Call order matters: MergeSlaveConfigs reads the Esc, SDO and PDO maps, and
                // MergeProfiles reads mapSlaves. So each producer must run before its consumer.
                MergePdoConfigs(Root.RxPdoConfigs, other.Root.RxPdoConfigs, mergeProblems, mapNameRxPdoConfig);
                MergePdoConfigs(Root.TxPdoConfigs, other.Root.TxPdoConfigs, mergeProblems, mapNameTxPdoConfig);
                MergeSdoInitCmdLists(other, mergeProblems, mapNameSdoCmdList);
                MergeEscConfigs(other, mergeProblems, mapEscConfig);
                MergeSlaveConfigs(
                    other,
                    mergeProblems,
                    mapSlaves,
                    mapEscConfig,
                    mapNameSdoCmdList,
                    mapNameRxPdoConfig,
                    mapNameTxPdoConfig
                );
                MergeVendors(other, mergeProblems);
                MergeProfiles(other, mergeProblems, mapSlaves);

                // merge in unknown XML elements:
                var destParentNode = RawXML.Root;
                var srcParentNode  = other.RawXML.Root;
                // At root level, an element is copied only when Root.IsKnownElement rejects its
                // name; known sections were already merged through the model above.
                CopyUnknownElements(srcParentNode, destParentNode, name => Root.IsKnownElement(name));
                // Inside each list section, only children whose name differs from the section's
                // entry name are copied, because regular entries were merged above.
                CopyUnknownElementsLevel2(srcParentNode, destParentNode, _keyVendors, _keyVendor);
                CopyUnknownElementsLevel2(srcParentNode, destParentNode, _keyProfiles, _keyProfile);
                CopyUnknownElementsLevel2(srcParentNode, destParentNode, _keySlvCfgs, _keySlvCfg);
                CopyUnknownElementsLevel2(srcParentNode, destParentNode, _keyEscCfgs, _keyEscCfg);
                CopyUnknownElementsLevel2(srcParentNode, destParentNode, _keySdoInitCmds, _keySdoInitCmd);
                CopyUnknownElementsLevel2(srcParentNode, destParentNode, _keyRxPdos, _keyRxPdo);
                CopyUnknownElementsLevel2(srcParentNode, destParentNode, _keyTxPdos, _keyTxPdo);
            }
        }

        /// <summary>
        /// Copies nothing when the source lacks the section. A destination section that is missing
        /// is created and added directly, so the copied elements have a parent.
        /// </summary>
        void CopyUnknownElementsLevel2(XElement srcParent, XElement dstParent, string nameSection, string nameEntry)
        {
            var srcNode = srcParent.Element(nameSection);
            if (srcNode != null)
            {
                var dstNode = dstParent.Element(nameSection);
                if (dstNode == null)
                {
                    dstNode = new XElement(nameSection);
                    dstParent.Add(dstNode);
                }

                CopyUnknownElements(srcNode, dstNode, name => name == nameEntry);
            }
        }

        /// <summary>
        /// Each unknown child is deep-copied with the XElement copy constructor, so the source tree
        /// keeps its nodes. Elements that pass the filter are skipped.
        /// </summary>
        void CopyUnknownElements(XElement src, XElement dst, Func<string, bool> IsKnownElementFilter)
        {
            var elements = src.Elements();
            foreach (var element in elements)
            {
                if (!IsKnownElementFilter.Invoke(element.Name.LocalName))
                {
                    var copy = new XElement(element);
                    // Registered as an undoable action that adds the copy to dst; undoing removes
                    // that same copy instance again.
                    AddSimpleUndoActionAndExecute(Localizable.StrCopyUnknownElement, () => copy.Remove(), (first) => dst.Add(copy));
                }
            }
        }

        /// <summary>
        /// Numeric comparison wins when both strings parse as hex IDs, so two spellings that both
        /// parse to, say, 10 count as equal. If either parse fails, it falls back to a
        /// case-insensitive ordinal string compare, where "AbC" equals "abc". Because of the
        /// short-circuit, b is parsed only when a parsed.
        /// </summary>
        static bool AreHexEqual(string a, string b)
        {
            int val_a = 0;
            int val_b = 0;
            if (TryParseHexId(a, out val_a) && TryParseHexId(b, out val_b))
            {
                return val_a == val_b;
            }

            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        void MergeVendors(EC_EXTENDContentModel other, List<ICompileCheckEntry> mergeProblems)
        {
            foreach (var otherVendor in other.Root.Vendors.Entries)
            {
                // Vendors are matched by Vid alone; the name plays no part in deciding whether a
                // vendor already exists.
                var existingVendor = Root.Vendors.Entries.FirstOrDefault(v => AreHexEqual(v.Vid, otherVendor.Vid));
                if (existingVendor != null)
                {
                    // When Vids match but names differ, the existing vendor is kept unchanged.
                    // Only a warning is reported, at the incoming vendor's line number.
                    if (existingVendor.Name != otherVendor.Name)
                    {
                        AddProblem(mergeProblems, CompileCheckEntryType.Warning, otherVendor.GetLineNum(), Localizable.StrVendorNameConflict);
                    }
                }
                else
                {
                    // new vendor, clone for me:
                    Root.Vendors.CloneForMe(otherVendor);
                }
            }
        }

        /// <summary>
        /// An existing profile counts as a duplicate when ProfileIndex and Atype are similar and
        /// both Pid and vendor Vid are hex-equal.
        /// </summary>
        private void DeleteDuplicateProfiles(EC_EXTENDContentModel other)
        {
            foreach (var otherProfile in other.Root.Profiles.Entries)
            {
                var duplicateProfile = Root.Profiles.Entries.FirstOrDefault(p => p.ProfileIndex.IsSimilar(otherProfile.ProfileIndex) && p.Atype.IsSimilar(otherProfile.Atype) && AreHexEqual(p.Pid.Value, otherProfile.Pid.Value) && AreHexEqual(p.Vendor.Vid, otherProfile.Vendor.Vid));
                // The search runs again after each removal because several existing profiles may
                // match the same incoming one; the loop ends when none is left.
                while (duplicateProfile != null)
                {
                    duplicateProfile.Remove();

                    duplicateProfile = Root.Profiles.Entries.FirstOrDefault(p => p.ProfileIndex.IsSimilar(otherProfile.ProfileIndex) && p.Atype.IsSimilar(otherProfile.Atype) && AreHexEqual(p.Pid.Value, otherProfile.Pid.Value) && AreHexEqual(p.Vendor.Vid, otherProfile.Vendor.Vid));
                }
            }
        }

        void MergeProfiles(
            EC_EXTENDContentModel other,
            List<ICompileCheckEntry> mergeProblems,
            Dictionary<int, int> mapSlaves
        )
        {
            foreach (var otherProfile in other.Root.Profiles.Entries)
            {
                // Each incoming profile is cloned without a duplicate check; only forceOverwrite
                // removes matching existing profiles beforehand.
                var  newProfile  = Root.Profiles.CloneForMe(otherProfile);
                var  slvCfgIndex = newProfile.SlvCfgIndex.Value;
                
                int num;
                // Only integer SlvCfgIndex values are remapped. A null or non-numeric value is
                // written back unchanged. For example, "3" with mapSlaves {3 → 12} becomes "12".
                if (slvCfgIndex != null && Int32.TryParse(slvCfgIndex, out num))
                {
                    int mapped;
                    if (mapSlaves.TryGetValue(num, out mapped))
                        slvCfgIndex = mapped.ToString();
                    else
                    {
                        // An integer index with no entry in mapSlaves keeps its incoming value,
                        // and an error is reported at the source profile's line.
                        slvCfgIndex = newProfile.SlvCfgIndex.Value;
                        AddProblem(mergeProblems, CompileCheckEntryType.Error, otherProfile.GetLineNum(), Localizable.StrFailedToUpdateSlvCfgIndexForProfile);
                    }
                }
                newProfile.SlvCfgIndex.Value = slvCfgIndex;
            }
        }
    }
}
