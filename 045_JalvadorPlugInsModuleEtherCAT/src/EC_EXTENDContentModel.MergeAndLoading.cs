/*
 * Merges another EC_EXTEND model into this one, loads and validates a model from a file, and
 * resolves vendor IDs. Merging works kind by kind. For each kind, the delete pass removes this
 * model's entries whose index or name matches one in the other model. The merge pass then clones
 * the other model's entries in and records old-to-new index or name maps. MergeSlaveConfigs reads
 * the ESC, SDO and PDO maps to rewrite each cloned slave's links, so those maps must be filled
 * before slave configs are merged. Loading wraps XML errors, and all problem helpers collect
 * entries into an optional list.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;
using Xml = System.Xml;
using Sml = System.Xml.Linq;
using System.Windows.Controls.Primitives;
using System.Globalization;
using Jalvador.Themes;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    #region Root aggregator
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// Raises the change notification only when a different root instance is assigned.
        /// </summary>
        public RootEntry Root { get { return _root; } set { if (_root != value) { _root = value; NotifyPropertyChanged("Root"); } } }

        #region Various

        /// <summary>
        /// Re-queries after each Remove until nothing matches, so every similar index is removed,
        /// not just the first match.
        /// </summary>
        void DeleteDuplicateSlaveConfigs(EC_EXTENDContentModel other)
        {
            foreach (var slaveCfg in other.Root.SlaveConfigs.Entries)
            {
                var first = Root.SlaveConfigs.Entries.FirstOrDefault(slv => slv.Index.IsSimilar(slaveCfg.Index));
                while (first != null)
                {
                    first.Remove();
                    first = Root.SlaveConfigs.Entries.FirstOrDefault(slv => slv.Index.IsSimilar(slaveCfg.Index));
                }
            }
        }

        /// <summary>
        /// Each cloned slave gets its four link fields rewritten through the maps. For example,
        /// EscCfgIndex "3" with mapEscs {3→5} becomes "5". A link that is null, unparseable or
        /// absent from its map keeps the clone's current value.
        /// </summary>
        void MergeSlaveConfigs(EC_EXTENDContentModel other, List<ICompileCheckEntry> mergeProblems, Dictionary<int, int> mapSlaves, Dictionary<int, int> mapEscs, Dictionary<string, string> mapSdos, Dictionary<string, string> mapRxPdos, Dictionary<string, string> mapTxPdos)
        {
            foreach (var otherCfg in other.Root.SlaveConfigs.Entries)
            {
                var newCfg = Root.SlaveConfigs.CloneForMe(otherCfg);
                // The index of a slave can create a problem if there's a duplicated entry already deleted by DeleteDuplicateSlaveConfigs
                if (otherCfg.Index.IntValue.HasValue)
                {
                    // mapSlaves is only filled when both the source and the clone have an integer
                    // index.
                    if (newCfg.Index.IntValue.HasValue)
                        mapSlaves[otherCfg.Index.IntValue.Value] = newCfg.Index.IntValue.Value;
                }
                int oldIdx;
                // Update links
                string escIdx = newCfg.EscCfgIndex.Value;
                if ((escIdx != null) && int.TryParse(escIdx, out oldIdx) && mapEscs.TryGetValue(oldIdx, out var newIdx))
                    escIdx = newIdx.ToString();
                else
                    escIdx = newCfg.EscCfgIndex.Value;
                string sdoIdx = newCfg.SdoInitCmdIndex.Value;
                // On a failed lookup TryGetValue overwrites sdoIdx with null, so the clone's
                // original value has to be read back here; the same applies to the Rx and Tx
                // lookups below.
                if ((sdoIdx == null) || !mapSdos.TryGetValue(sdoIdx, out sdoIdx))
                    sdoIdx = newCfg.SdoInitCmdIndex.Value;
                string rxIdx = newCfg.RxPdoIndex.Value;
                if ((rxIdx == null) || !mapRxPdos.TryGetValue(rxIdx, out rxIdx))
                    rxIdx = newCfg.RxPdoIndex.Value;
                string txIdx = newCfg.TxPdoIndex.Value;
                if ((txIdx == null) || !mapTxPdos.TryGetValue(txIdx, out txIdx))
                    txIdx = newCfg.TxPdoIndex.Value;
                // All four links are computed from the unmodified clone first and written back
                // together here.
                newCfg.EscCfgIndex.Value = escIdx;
                newCfg.SdoInitCmdIndex.Value = sdoIdx;
                newCfg.RxPdoIndex.Value = rxIdx;
                newCfg.TxPdoIndex.Value = txIdx;
            }
        }

        /// <summary>
        /// Same repeated-query removal as for slave configs, matching ESC configs by index.
        /// </summary>
        void DeleteDuplicateEscConfigs(EC_EXTENDContentModel other)
        {
            foreach (var escCfg in other.Root.EscConfigs.Entries)
            {
                var first = Root.EscConfigs.Entries.FirstOrDefault(esc => esc.Index.IsSimilar(escCfg.Index));
                while (first != null)
                {
                    first.Remove();
                    first = Root.EscConfigs.Entries.FirstOrDefault(esc => esc.Index.IsSimilar(escCfg.Index));
                }
            }
        }

        /// <summary>
        /// Records which index each ESC clone ends up with. For example, source index 2 cloned as 7
        /// gives mapIds[2]=7, which MergeSlaveConfigs later uses to relink EscCfgIndex.
        /// </summary>
        void MergeEscConfigs(EC_EXTENDContentModel other, List<ICompileCheckEntry> mergeProblems, Dictionary<int, int> mapIds)
        {
            foreach (var otherCfg in other.Root.EscConfigs.Entries)
            {
                var newCfg = Root.EscConfigs.CloneForMe(otherCfg);
                // The index of an ESC config can create a problem if there's a duplicated entry already deleted by DeleteDuplicateEscConfigs
                if (otherCfg.Index.IntValue.HasValue)
                {
                    if (newCfg.Index.IntValue.HasValue)
                        mapIds[otherCfg.Index.IntValue.Value] = newCfg.Index.IntValue.Value;
                }
            }
        }

        /// <summary>
        /// Removes SDO init command lists matched by name rather than index, re-querying after each
        /// Remove.
        /// </summary>
        void DeleteDuplicateSdoInitCmdLists(EC_EXTENDContentModel other)
        {
            foreach (var sdoList in other.Root.SdoInitCmdLists.Entries)
            {
                var first = Root.SdoInitCmdLists.Entries.FirstOrDefault(sdo => sdo.Name.IsSimilar(sdoList.Name));
                while (first != null)
                {
                    first.Remove();
                    first = Root.SdoInitCmdLists.Entries.FirstOrDefault(sdo => sdo.Name.IsSimilar(sdoList.Name));
                }
            }
        }

        /// <summary>
        /// Name map is recorded only when both the source and clone names are non-empty;
        /// MergeSlaveConfigs uses it to relink SdoInitCmdIndex.
        /// </summary>
        void MergeSdoInitCmdLists(EC_EXTENDContentModel other, List<ICompileCheckEntry> mergeProblems, Dictionary<string, string> mapNames)
        {
            foreach (var otherCfg in other.Root.SdoInitCmdLists.Entries)
            {
                var newCfg = Root.SdoInitCmdLists.CloneForMe(otherCfg);
                // The name of a SDO can create a problem if there's a duplicated entry already deleted by DeleteDuplicateSdoInitCmdLists
                if (!string.IsNullOrEmpty(otherCfg.Name.Value) && !string.IsNullOrEmpty(newCfg.Name.Value))
                    mapNames[otherCfg.Name.Value] = newCfg.Name.Value;
            }
        }

        /// <summary>
        /// isRxPdo selects the Rx or Tx collection on both sides, so one routine serves both PDO
        /// directions.
        /// </summary>
        void DeleteDuplicatePdoConfigs(EC_EXTENDContentModel other, bool isRxPdo)
        {
            var srcEntries = isRxPdo ? other.Root.RxPdoConfigs.Entries : other.Root.TxPdoConfigs.Entries;
            var dstEntries = isRxPdo ? Root.RxPdoConfigs.Entries : Root.TxPdoConfigs.Entries;

            foreach (var pdoConfig in srcEntries)
            {
                var first = dstEntries.FirstOrDefault(pdo => pdo.Name.IsSimilar(pdoConfig.Name));
                while (first != null)
                {
                    first.Remove();
                    first = dstEntries.FirstOrDefault(pdo => pdo.Name.IsSimilar(pdoConfig.Name));
                }
            }
        }

        /// <summary>
        /// Collections are passed in so the same code fills either the Rx or the Tx name map for
        /// MergeSlaveConfigs.
        /// </summary>
        void MergePdoConfigs(PdoConfigCollection myConfigs, PdoConfigCollection otherConfigs, List<ICompileCheckEntry> mergeProblems, Dictionary<string, string> mapNames)
        {
            foreach (var otherCfg in otherConfigs.Entries)
            {
                var newCfg = myConfigs.CloneForMe(otherCfg);
                // The name of a PDO can create a problem if there's a duplicated entry already deleted by DeleteDuplicatePdoConfigs
                if (!string.IsNullOrEmpty(otherCfg.Name.Value) && !string.IsNullOrEmpty(newCfg.Name.Value))
                    mapNames[otherCfg.Name.Value] = newCfg.Name.Value;
            }
        }

        /// <summary>
        /// Returns the first child with that name, or appends a new empty one to parent so later
        /// calls find it.
        /// </summary>
        static Sml.XElement GetOrCreateChild(Sml.XElement parent, string childName)
        {
            var xeChild = parent.Element(childName);
            if (xeChild == null)
            {
                xeChild = new Sml.XElement(childName);
                parent.Add(xeChild);
            }
            return xeChild;
        }

        /// <summary>
        /// Next free index is the maximum plus one, with entries lacking an integer index counted
        /// as -1. For example, indices 0, 3 and none give 4; an empty list or all-missing indices
        /// give 0.
        /// </summary>
        static int FindUniqueIndex(IReadOnlyList<XmlContentModel<EC_EXTENDContentModel>.IEntryWithIndex> entries)
        {
            if (entries.Count == 0)
                return 0;
            return entries.Max(e => e.Index.IntValue ?? -1) + 1;
        }

        /// <summary>
        /// Suffixes accumulate rather than replace. If "A" and "A_0" are taken, the trace is
        /// "A"→"A_0"→"A_0_1". Comparison is exact and case-sensitive.
        /// </summary>
        static string FindUniqueName(IReadOnlyList<XmlContentModel<EC_EXTENDContentModel>.IEntryWithName> entries, string name)
        {
            int i = 0;
            while (entries.Any(e => e.Name.Value == name))
                name = $"{name}_{i++}";
            return name;
        }

        #endregion Various

        #region Common loading / validation

        /// <summary>
        /// Always returns a model, even when loading fails; a load failure skips validation.
        /// Non-cancellation exceptions become one error entry with no line number, and
        /// cancellations are dropped silently. validationProblems may be null.
        /// </summary>
        public static EC_EXTENDContentModel LoadAndValidate(string path, List<ICompileCheckEntry> validationProblems)
        {
            var cm = new EC_EXTENDContentModel();

            try
            {
                cm.Load(path);
                cm.ValidateContents(validationProblems);
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    validationProblems?.Add(new ValidateEntry(CompileCheckEntryType.Error, ex.Message, null));
            }
            return cm;
        }

        #region Common loading
        /// <summary>
        /// Only XmlException is converted, into an ApplicationException with a localized prefix and
        /// the converted exception as inner; other exceptions propagate unchanged.
        /// </summary>
        public override void Load(string path)
        {
            try
            {
                base.Load(path);
            }
            catch (Xml.XmlException ex)
            {
                var newEx = ex.ConvertToEditorException();
                throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrErrorReadingXMLContents_ + newEx.Message, newEx);
            }
        }
        #endregion Common loading

        #region Common validation

        public void ValidateContents(List<ICompileCheckEntry> validationProblems)
        {
            Root.ValidateContent(validationProblems);
        }

        /// <summary>check if already detected (hasElement) => duplicated element</summary>
        static void CheckDuplicated(List<ICompileCheckEntry> validationProblems, ref bool hasElement, Sml.XElement xeElement, Action action = null)
        {
            // The first sighting sets the flag and runs action. Every later call with the same
            // flag reports a duplicate error instead and skips action.
            if (hasElement)
                AddValidationProblem_DuplicatedElement(validationProblems, xeElement);
            else
            {
                hasElement = true;
                action?.Invoke();
            }
        }

        static void AddProblem(List<ICompileCheckEntry> problems, CompileCheckEntryType type, int? line, string info)
        {
            // A null problem list makes every AddProblem overload a no-op.
            problems?.Add(new ValidateEntry(type, info, line));
        }

        static void AddProblem(List<ICompileCheckEntry> problems, CompileCheckEntryType type, Sml.XNode node, string info)
        {
            // A null node yields a problem with no line number.
            AddProblem(problems, type, node?.SafeCalcLineNum(), info);
        }

        /// <summary>
        /// A problem whose text is <paramref name="format"/> filled with <paramref name="args"/>.
        /// </summary>
        static void AddProblem(List<ICompileCheckEntry> problems, CompileCheckEntryType type, Sml.XNode node, string format, params object[] args)
        {
            // A null format is treated as empty, so string.Format still runs with the given args.
            AddProblem(problems, type, node, string.Format(format ?? string.Empty, args));
        }

        /// <summary>a specific element is duplicated</summary>
        static void AddValidationProblem_DuplicatedElement(List<ICompileCheckEntry> problems, Sml.XElement xeEntry)
        {
            // Duplicates are errors, while the unexpected and unprocessed node reports below are
            // warnings.
            AddProblem(problems, CompileCheckEntryType.Error, xeEntry, string.Format(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrDuplicated_0_Element, xeEntry.Name.LocalName));
        }

        /// <summary>unexpected xml node, element or text</summary>
        static void AddValidationProblem_UnexpectedChildNode(List<ICompileCheckEntry> problems, Sml.XNode xeNode)
        {
            AddProblem(problems, CompileCheckEntryType.Warning, xeNode, Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrUnexpectedChildNode);
        }

        /// <summary>unexpected xml element</summary>
        static void AddValidationProblem_UnexpectedChildElement(List<ICompileCheckEntry> problems, Sml.XElement xeEntry)
        {
            // Reads xeEntry.Parent, so the element must still be attached to a parent.
            AddProblem(problems, CompileCheckEntryType.Warning, xeEntry, string.Format(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrUnexpectedChildElement_0_Of_1_, xeEntry.Name.LocalName, xeEntry.Parent.Name.LocalName));
        }

        static void AddValidationProblem_UnprocessedChildElement(List<ICompileCheckEntry> problems, Sml.XElement xeEntry)
        {
            AddProblem(problems, CompileCheckEntryType.Warning, xeEntry, string.Format(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrUnprocessedChildElement_0_Of_1_, xeEntry.Name.LocalName, xeEntry.Parent.Name.LocalName));
        }
        #endregion Common validation

        #endregion Common loading / validation

        #region Vendors

        /// <summary>
        /// Built once and cached. Vendor id 0 is excluded, and ids are formatted as lowercase
        /// eight-digit hex; for example, id 2 gives "0x00000002".
        /// </summary>
        public IEnumerable<KnownVendor> KnownVendors
        {
            get
            {
                if (_knownVendors == null)
                    _knownVendors = EtherCATStaticData.GetVendors(null)
                        .Where(v => v.Id != 0)
                        .Select(v => new KnownVendor(v.Name, $"0x{v.Id:x8}"))
                        .ToArray();
                return _knownVendors;
            }
        }

        /// <summary>
        /// Parseable ids are normalized to "0x" plus eight uppercase hex digits before lookup. For
        /// example, "2" and "0X2" both become "0x00000002" and share one cached UnknownVendor.
        /// Unparseable text is used as the key unchanged.
        /// </summary>
        public IVendorGroup GetUnknownVendor(string value)
        {
            if (TryParseHexId(value, out var id))
                value = $"0x{id:X8}";
            if (!_unknownVendors.TryGetValue(value, out var vendor))
                _unknownVendors[value] = vendor = new UnknownVendor(value);
            return vendor;
        }

        /// <summary>
        /// Lookup order is this model's own vendors, then the static known list, then the
        /// unknown-vendor cache, which creates an entry if needed. Only a null vid returns null.
        /// </summary>
        public IVendorGroup GetVendorFromVid(string vid)
        {
            if (vid == null)
                return null;
            IVendorGroup vendor = Root.Vendors.Entries.FirstOrDefault(v => AreHexEqual(v.Vid, vid));
            if (vendor == null)
            {
                vendor = KnownVendors.FirstOrDefault(kv => AreHexEqual(kv.Vid, vid));
                if (vendor == null)
                    return GetUnknownVendor(vid);
            }
            return vendor;
        }
        #endregion Vendors

        #region Known entries
        public static IEnumerable<KnownEntry> KnownSlaveTypes { get; private set; }
        public static IEnumerable<KnownEntry> KnownATypes { get; private set; }
        public static IEnumerable<KnownEntry> KnownCtrlModes { get; private set; }
        public static IEnumerable<KnownEntry> KnownCyclicDataCommands { get; private set; }
        public static IEnumerable<KnownEntry> KnownMbxProtocols { get; private set; }
        public static IEnumerable<KnownEntry> KnownSlotPDOIncrements { get; private set; }
        public static IEnumerable<KnownEntry> KnownSlotIndexIncrements { get; private set; }
        public static IEnumerable<KnownEntry> KnownSmFunctions { get; private set; }
        public static IEnumerable<KnownPdoEntry> KnownRxPdoObjects { get; private set; }
        public static IEnumerable<KnownPdoEntry> KnownTxPdoObjects { get; private set; }
        public static IEnumerable<KnownPDO> KnownPDOs { get; private set; }
        public static IEnumerable<KnownPdoDataTypeEntry> KnownPDODataTypes { get; private set; }

        /// <summary>
        /// Input is trimmed, and a case-insensitive "0x" prefix followed by at least one character
        /// selects hex; otherwise the text is parsed as a decimal with invariant culture. "0x1A"
        /// gives 26 and "26" gives 26. A bare "0x" fails as a decimal. Hex above 0x7FFFFFFF parses
        /// to a negative value; for example, "0xFFFFFFFF" gives -1.
        /// </summary>
        public static bool TryParseHexId(string text, out int id)
        {
            text = text?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                id = 0;
                return false;
            }
            var isHex = text.Length > 2 && text.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase);
            return int.TryParse(isHex ? text.Substring(2) : text, isHex ? NumberStyles.HexNumber : NumberStyles.Number, NumberFormatInfo.InvariantInfo, out id);
        }
        #endregion Known entries
    }
    #endregion Root aggregator
}
