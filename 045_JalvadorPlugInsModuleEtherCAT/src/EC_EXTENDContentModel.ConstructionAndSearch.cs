/*
 * Holds the EC_EXTEND EtherCAT configuration document as a tree of entries under RootEntry, along
 * with the limits and helpers needed to edit and search it. The instance constructor reads axis
 * and channel limits from the controller's static data and builds the root. ParseContents checks
 * the root element name, lets the base class parse, and hands the XML root to RootEntry;
 * ResetContents empties it again. FindRelpaceIterator walks a snapshot of the raw XML's nodes,
 * matching a regex against element and attribute names, attribute values, text, CDATA and
 * comments, and keeps its position between calls until the model changes. The Duplications classes
 * group lists of duplicate items with tri-state selection, and RootEntry keeps VendorsAndProfiles
 * in step with its vendor and profile collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        #region fields/properties
        /// <summary>
        /// Set only by the constructor: MaxAxisIndex plus one, so an index of 7 gives 8.
        /// </summary>
        public int MaxAxes { get; private set; }
        /// <summary>
        /// Digital inputs and outputs share one limit, the controller's digital TotalChannels.
        /// </summary>
        public int MaxDin { get; private set; }
        public int MaxDout { get; private set; }
        /// <summary>
        /// Analogue inputs and outputs likewise share the analogue TotalChannels.
        /// </summary>
        public int MaxAin { get; private set; }
        public int MaxAout { get; private set; }

        #endregion

        #region events
        /// <summary>
        /// Raised through RaiseProfileVendorChanged with the affected Profile as sender and empty
        /// event args.
        /// </summary>
        public event EventHandler ProfileVendorChanged;
        #endregion

        #region private fields
        /// <summary>
        /// Keys are compared ignoring case, so "Abc" and "ABC" address the same UnknownVendor.
        /// </summary>
        private Dictionary<string, UnknownVendor> _unknownVendors = new Dictionary<string, UnknownVendor>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region construction
        public EC_EXTENDContentModel()
        {
            // The controller or its static data may be absent; the null-conditional chains below
            // then fall back to their defaults.
            controllerStaticData_t staticData = MPSingletons.Controller?.StaticData;
            // With no static data or no axis data the index falls back to 0, which gives MaxAxes
            // 1, not 0.
            MaxAxes =  (staticData?.Axes?.MaxAxisIndex ?? 0) + 1;
            // Zero unless the digital channel count is present and marked as specified.
            MaxDin = MaxDout = staticData != null && staticData.IO != null && staticData.IO.Digital != null && staticData.IO.Digital.TotalChannelsSpecified ? staticData.IO.Digital.TotalChannels : 0;
            // Same rule for the analogue channel count: zero unless present and specified.
            MaxAin = MaxAout = staticData != null && staticData.IO != null && staticData.IO.Analogue != null && staticData.IO.Analogue.TotalChannelsSpecified ? staticData.IO.Analogue.TotalChannels : 0;

            // The root entry and its whole collection chain are created here, so every model
            // starts with an empty tree.
            Root = new RootEntry(this);
        }

        static EC_EXTENDContentModel()
        {
            // Lists such as the mailbox protocols ("CoE,FoE") are comma separated.
            CommaSplitter = new[] { ',' };
            // The newest EC_EXTEND version this build reads: the one its new items are written in
            // (EC_EXTENDItem.CreateContent).
            _currentVersion = new Version(1, 0, 0);
            // Runs once, before the type is first used, after CommaSplitter and _currentVersion
            // have been assigned.
            ReadKnownEntries();
        }
        #endregion

        #region events through call methods
        void RaiseProfileVendorChanged(Profile profile)
        {
            // The sender is the profile itself, not the model, so handlers read the sender to
            // learn which profile's vendor changed.
            ProfileVendorChanged?.Invoke(profile, EventArgs.Empty);
        }
        #endregion

        #region XmlContentModel overrides
        protected override void ResetContents()
        {
            // The base reset runs first; then the entry tree is emptied and any highlighted search
            // result is dropped, so no result points into cleared content.
            base.ResetContents();

            Root.Clear();
            SelectedResult = null;
        }

        protected override void ParseContents(XDocument rawXML)
        {
            var xml = rawXML;

            // Rejects a null document, a missing root, or a root whose local name differs from
            // _keyEtherCAT before anything is parsed; only LocalName is compared, so the namespace
            // does not matter.
            if (xml == null || xml.Root == null || xml.Root.Name.LocalName != _keyEtherCAT)
                throw new ApplicationException(Properties.Localizable.StrInvalidOrMissingRootXMLElementOfEC_EXTENDContent);

            // Base parsing runs only once validation has passed.
            base.ParseContents(rawXML);

            // The entry tree reads its values from the XML root element.
            Root.SetRawXML(xml.Root);
            // A previous search result refers to the old nodes, so it is discarded.
            SelectedResult = null;
        }

        public override bool HasUnknownContent()
        {
            // False when there is no root; otherwise the root decides.
            return Root != null && Root.HasUnknownContent();
        }

        public override bool HasUnknownContentInside()
        {
            return Root != null && Root.HasUnknownContentInside();
        }

        #endregion

        #region helper classes
        /// <summary>
        /// List of duplicate items with a bindable selection flag; changes to IsSelected raise
        /// PropertyChanged, but adding or removing items raises nothing.
        /// </summary>
        public class DuplicationsList<T> : List<T>, INotifyPropertyChanged
        {
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    // Notifies only on a real change, so setting the same value raises no event
                    // and the parent DuplicationsLists relays nothing.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            public string CommaSeparatedTitles
            {
                // Computed on each read: the titles of all items joined by ", ", null when no
                // title function was given, and an empty string for an empty list.
                get
                {
                    if (_titleOperator != null)
                        return String.Join(", ", this.Select(e => _titleOperator(e)).ToArray());
                    return null;
                }
            }

            /// <summary>
            /// New lists start selected.
            /// </summary>
            private bool _isSelected = true;
            private Func<T, string> _titleOperator;

            public DuplicationsList(Func<T, string> titleOperator)
            {
                _titleOperator = titleOperator;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged([CallerMemberName] string propName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Groups several DuplicationsList objects under one title and exposes their selection as a
        /// single tri-state value.
        /// </summary>
        public class DuplicationsLists<T> : NotifyPropertyChangedBase, System.Collections.Generic.IEnumerable<DuplicationsList<T>>
        {
            private List<DuplicationsList<T>> _lists = new List<DuplicationsList<T>>();

            public bool? IsSelected
            {
                get
                {
                    // False when no list is selected, including when there are no lists at all,
                    // because the first All is then true; true when every list is selected; null
                    // when mixed. For example, lists selected true and false give null.
                    if (_lists.All(l => !l.IsSelected))
                        return false;
                    else if (_lists.All(l => l.IsSelected))
                        return true;
                    else
                        return null;
                }

                set
                {
                    // Null is the indeterminate state and is ignored. A concrete value is pushed
                    // to each list, and every list that actually changes relays one IsSelected
                    // notification through the handler added in AddList.
                    if (value != null)
                        foreach (var list in _lists)
                            list.IsSelected = value.Value;
                }
            }

            public string Title { get; private set; }

            public DuplicationsLists(string title)
            {
                Title = title;
            }

            public void AddList(DuplicationsList<T> list)
            {
                _lists.Add(list);
                // Relays only the child's IsSelected changes, as a change of this aggregate's
                // IsSelected, so a bound tri-state check box updates.
                list.PropertyChanged += (o,e) => { if (e.PropertyName == nameof(DuplicationsList<T>.IsSelected)) NotifyPropertyChanged(nameof(IsSelected)); };
            }

            public void Clear()
            {
                // Removes the lists without raising any notification.
                _lists.Clear();
            }

            IEnumerator<DuplicationsList<T>> System.Collections.Generic.IEnumerable<DuplicationsList<T>>.GetEnumerator()
            {
                return _lists.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _lists.GetEnumerator();
            }
        }

        /// <summary>
        /// Duplicate groups for six kinds of entry, each titled with a localized string.
        /// </summary>
        public class Duplications
        {
            public DuplicationsLists<Profile> Profiles { get; private set; }
            public DuplicationsLists<SlaveConfig> SlaveConfigs { get; private set; }
            public DuplicationsLists<EscConfig> EscConfigs { get; private set; }
            public DuplicationsLists<SdoInitCmdList> SdoInitCmdLists { get; private set; }
            public DuplicationsLists<PdoConfig> RxPdoConfigs { get; private set; }
            public DuplicationsLists<PdoConfig> TxPdoConfigs { get; private set; }

            public System.Collections.IEnumerable AllLists
            {
                // Yields the six groups in a fixed order, Profiles first; the result is untyped
                // because each group has a different T.
                get
                {
                    yield return Profiles;
                    yield return SlaveConfigs;
                    yield return EscConfigs;
                    yield return SdoInitCmdLists;
                    yield return RxPdoConfigs;
                    yield return TxPdoConfigs;
                }
            }

            public Duplications()
            {
                Profiles = new DuplicationsLists<Profile>(Properties.Localizable.StrProfiles);
                SlaveConfigs = new DuplicationsLists<SlaveConfig>(Properties.Localizable.StrSlaveConfigs);
                EscConfigs = new DuplicationsLists<EscConfig>(Properties.Localizable.StrESCConfigs);
                SdoInitCmdLists = new DuplicationsLists<SdoInitCmdList>(Properties.Localizable.StrSDOInitializationCommandLists);
                RxPdoConfigs = new DuplicationsLists<PdoConfig>(Properties.Localizable.StrRxPDOConfigs);
                TxPdoConfigs = new DuplicationsLists<PdoConfig>(Properties.Localizable.StrTxPDOConfigs);
            }

            public void Clear()
            {
                Profiles.Clear();
                SlaveConfigs.Clear();
                EscConfigs.Clear();
                SdoInitCmdLists.Clear();
                RxPdoConfigs.Clear();
                TxPdoConfigs.Clear();
            }

            public bool Any()
            {
                // Any() here is LINQ over each group's lists, so it is true once any group holds
                // at least one list, even if that list has no items.
                return Profiles.Any() || SlaveConfigs.Any() || EscConfigs.Any() || SdoInitCmdLists.Any() || RxPdoConfigs.Any() || TxPdoConfigs.Any();
            }
        }

        internal partial class FindRelpaceIterator
        {
            #region fields/properties
            private EC_EXTENDContentModel _model;

            /// <summary>
            /// Snapshot of RawXML's descendant nodes in document order, taken by Init and dropped
            /// by Reset.
            /// </summary>
            private XNode[] _allNodes;
            private IFindReplaceTextParams _currentSearch;
            private Regex _currentRegex;
            /// <summary>
            /// Non-null while a node still has a match that NextMatch can continue from; null means
            /// the next step in FindNext advances to another node.
            /// </summary>
            private Match _currentMatch;
            /// <summary>
            /// Index into _allNodes of the node being searched.
            /// </summary>
            private int _currentNode;
            /// <summary>
            /// Which part of an element held the last match: 0 for the element name, then 2k+1 and
            /// 2k+2 for the name and value of attribute k (zero based); the second attribute's
            /// value is part 4.
            /// </summary>
            private int _currentPart;
            /// <summary>
            /// Number of live ResetInhibitor objects; model changes reset the iterator only when
            /// this is zero.
            /// </summary>
            private int _resetInhibitCount;
            /// <summary>
            /// The direction the current regex was built for.
            /// </summary>
            private bool _lastForward;

            public EC_EXTENDContentModel Model { get { return _model; } }
            #endregion

            #region construction
            public FindRelpaceIterator(EC_EXTENDContentModel model)
            {
                _model = model ?? throw new ArgumentNullException(nameof(model));

                // Any edit to the model discards the snapshot and the position through
                // OnModel_Changed.
                _model.ModelChanged += OnModel_Changed;
            }
            #endregion

            #region methods
            private void OnModel_Changed(object sender, EventArgs e)
            {
                // Suppressed while an inhibitor exists, so changes made while one is held keep the
                // current position.
                if (_resetInhibitCount == 0)
                    Reset();
            }

            public IDisposable GetResetInhibitor()
            {
                // Callers hold the returned object in a using block; resets stay blocked until it
                // is disposed.
                return new ResetInhibitor(this);
            }

            public void Reset()
            {
                // The next Init takes a new snapshot and starts again from the first or last node;
                // the model's highlighted result is cleared and listeners are told.
                _allNodes = null;
                _currentSearch = null;
                _currentRegex = null;
                _currentMatch = null;

                _model.SelectedResult = null;

                ResetEvent?.Invoke(this, EventArgs.Empty);
            }
            public event EventHandler ResetEvent;

            public void Init(IFindReplaceTextParams search, bool forward)
            {
                if (_allNodes == null)
                {
                    _allNodes = _model.RawXML.DescendantNodes().ToArray();
                    // Starting one step outside the array makes the first advance in FindNext land
                    // on node 0 going forward or on the last node going backward.
                    _currentNode = forward ? -1 : _allNodes.Length;
                    _currentMatch = null;
                }

                // For a different search object, the PropertyChanged subscription moves to it, so
                // edits to its text or options invalidate the regex.
                if (!ReferenceEquals(_currentSearch, search))
                {
                    if (_currentSearch != null)
                        _currentSearch.PropertyChanged -= OnCurrentSearch_PropertyChanged;

                    _currentSearch = search;

                    if (search != null)
                        search.PropertyChanged += OnCurrentSearch_PropertyChanged;

                    _currentRegex = null;
                    _currentMatch = null;
                }

                if (search != null)
                {
                    // A change of direction discards the regex, because FindMatch builds it with
                    // the direction passed to ToRegex; the current node is kept.
                    if (_currentRegex == null || _lastForward != forward)
                    {
                        _lastForward = forward;

                        _currentRegex = null;
                        _currentMatch = null;
                    }
                }
            }

            private void OnCurrentSearch_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Any property change of the search forces FindMatch to rebuild the regex and
                // restart matching at the current node.
                if (_currentSearch != null)
                {
                    _currentRegex = null;
                    _currentMatch = null;
                }
            }

            public bool FindNext(IFindReplaceTextParams search, bool forward, bool rewind, out IFindReplaceResult result)
            {
                // Returns the next match from the current position, continuing inside a node while
                // the pending match can still give NextMatch. With rewind the search wraps past
                // the document end, and startNode marks the first node entered in this call, so a
                // full lap ends with false instead of looping forever.
                Init(search, forward);

                var scope = search.ContentScope.Scope;

                // -1 means no node has been entered during this call yet.
                int startNode = -1;
                int countNodes = _allNodes.Length;
                int endNode = countNodes - 1;

                while (true)
                {
                    if (_currentMatch == null)
                    {
                        // Without rewind, the search stops at the last node going forward or at
                        // node 0 going backward; the check comes before the advance, so that
                        // boundary node has already been searched.
                        if (!rewind && ((forward && _currentNode == endNode) || (!forward && _currentNode == 0)))
                        {
                            result = null;
                            return false;
                        }

                        if (forward)
                        {
                            _currentNode++;
                            // Forward wraps with the modulo: with 10 nodes, index 9 becomes 0.
                            // Backward wraps to endNode below.
                            _currentNode %= countNodes;
                        }
                        else
                        {
                            _currentNode--;
                            if (_currentNode < 0)
                                _currentNode = endNode;
                        }

                        if (startNode == -1)
                            startNode = _currentNode;
                        else
                        {
                            // Back at the first node of this call after wrapping: every node has
                            // been tried, so no match is reported.
                            if (_currentNode == startNode)
                            {
                                result = null;
                                return false;
                            }
                        }
                    }

                    XNode node = _allNodes[_currentNode];
                    // While a match is pending the same node is searched again to continue it.
                    // Node types not listed fall out of the switch with no pending match, so the
                    // loop advances.
                    switch (node.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            var element = node as XElement;
                            if (element == null)
                                continue;

                            // Element parts are searched in order: the element name, then each
                            // attribute's name followed by its value. When continuing, only the
                            // part equal to _currentPart is tried and earlier parts are skipped;
                            // once that part fails, FindMatch clears the match and later parts are
                            // searched fresh.
                            int part = 0;
                            if (scope.HasFlag(FindReplaceContentScope.ElementAndAttributeName) && (_currentMatch == null || _currentPart == part))
                            {
                                if (FindMatch(element.Name.LocalName, ts => new EC_EXTEND_FindReplaceResultElementName(this, element, search, ts), out result))
                                {
                                    // Remembers the part so that the next call continues this
                                    // match there.
                                    _currentPart = part;
                                    return true;
                                }
                            }

                            foreach (var xAttrib in element.Attributes())
                            {
                                part++;
                                if (scope.HasFlag(FindReplaceContentScope.ElementAndAttributeName) && (_currentMatch == null || _currentPart == part))
                                {
                                    if (FindMatch(xAttrib.Name.LocalName, ts => new EC_EXTEND_FindReplaceResultAttributeName(this, xAttrib, search, ts), out result))
                                    {
                                        _currentPart = part;
                                        return true;
                                    }
                                }

                                part++;
                                if (scope.HasFlag(FindReplaceContentScope.ElementAndAttributeContent) && (_currentMatch == null || _currentPart == part))
                                {
                                    if (FindMatch(xAttrib.Value, ts => new EC_EXTEND_FindReplaceResultAttributeText(this, xAttrib, search, ts), out result))
                                    {
                                        _currentPart = part;
                                        return true;
                                    }
                                }
                            }
                            // The element is exhausted; clearing the match makes the next pass
                            // advance to another node.
                            _currentMatch = null;
                            break;
                        case System.Xml.XmlNodeType.Text:
                            var text = node as XText;
                            if (text == null)
                                continue;

                            // A continue with no pending match moves on to the next node.
                            if (!scope.HasFlag(FindReplaceContentScope.ElementAndAttributeContent))
                                continue;

                            // On failure FindMatch has already cleared the match, so continue
                            // moves on; on success the match stays set and the next call resumes
                            // in this text node.
                            if (!FindMatch(text.Value, ts => new EC_EXTEND_FindReplaceResultText(this, text, search, ts), out result))
                                continue;

                            return true;

                        case System.Xml.XmlNodeType.Comment:
                            var comment = node as XComment;
                            if (comment == null)
                                continue;


                            if (!scope.HasFlag(FindReplaceContentScope.Comments))
                                continue;

                            if (!FindMatch(comment.Value, ts => new EC_EXTEND_FindReplaceResultComment(this, comment, search, ts), out result))
                                continue;

                            return true;

                        case System.Xml.XmlNodeType.CDATA:
                            var cdata = node as XCData;
                            if (cdata == null)
                                continue;

                            if (!scope.HasFlag(FindReplaceContentScope.ElementAndAttributeContent))
                                continue;

                            if (!FindMatch(cdata.Value, ts => new EC_EXTEND_FindReplaceResultCData(this, cdata, search, ts), out result))
                                continue;

                            return true;
                    }
                }
            }

            private bool FindMatch(string text, Func<TextSegment, EC_EXTEND_FindReplaceResultBase> creator, out IFindReplaceResult result)
            {
                // Tries one match in text: the first match when none is pending, otherwise the one
                // after the pending match. NextMatch continues in the string the pending match
                // came from, not in text, which is why FindNext passes the same part again. The
                // result is built by creator from the match's index and length.
                if (_currentSearch != null)
                {
                    if (_currentRegex == null)
                    {
                        // The regex is built lazily from the stored search, in the direction
                        // stored by Init.
                        _currentRegex = _currentSearch.ToRegex(_lastForward);
                        _currentMatch = null;
                    }

                    if (_currentMatch == null)
                        _currentMatch = _currentRegex.Match(text);
                    else
                        _currentMatch = _currentMatch.NextMatch();

                    if (_currentMatch.Success)
                    {
                        result = creator(new TextSegment(text, _currentMatch.Index, _currentMatch.Length));
                        return true;
                    }
                    else
                        _currentMatch = null;
                }

                result = null;
                return false;
            }
            #endregion

            #region helper classes
            /// <summary>
            /// Counts as one inhibitor from construction until Dispose or finalization.
            /// </summary>
            private class ResetInhibitor : IDisposable
            {
                #region properties
                private FindRelpaceIterator _iterator;
                #endregion

                #region construction
                public ResetInhibitor(FindRelpaceIterator iterator)
                {
                    _iterator = iterator ?? throw new ArgumentNullException(nameof(iterator));

                    _iterator._resetInhibitCount++;
                }

                ~ResetInhibitor()
                {
                    Dispose(false);
                }
                #endregion

                #region methods
                private void Dispose(bool disposing)
                {
                    var iterator = _iterator;
                    // Clearing _iterator first ensures the count is decremented only once, even if
                    // Dispose is called twice or the finalizer runs later.
                    _iterator = null;

                    if (iterator != null)
                        iterator._resetInhibitCount--;
                }

                public void Dispose()
                {
                    Dispose(true);
                    // The count is already released, so the finalizer is no longer needed.
                    GC.SuppressFinalize(this);
                }
                #endregion
            }
            #endregion
        }

        public partial class RootEntry : EntryBase
        {
            #region Properties
            public ValueEntry<RootEntry> Version { get; }
            #endregion

            #region construction
            public RootEntry(EC_EXTENDContentModel model) : base(model, null, null, _keyEtherCAT)
            {
                // Each collection is constructed with the entry created just before it, forming
                // the chain Version, RxPdoConfigs, TxPdoConfigs, SdoInitCmdLists, EscConfigs,
                // SlaveConfigs, Profiles, Vendors; reordering these lines changes what each one
                // receives.
                Version = new ValueEntry<RootEntry>(this, null, _keyVersion);

                RxPdoConfigs = new PdoConfigCollection(this, Version, isRxPdo: true);
                TxPdoConfigs = new PdoConfigCollection(this, RxPdoConfigs, isRxPdo: false);
                SdoInitCmdLists = new SdoInitCmdListCollection(this, TxPdoConfigs);

                EscConfigs = new EscConfigCollection(this, SdoInitCmdLists);

                SlaveConfigs = new SlaveConfigCollection(this, EscConfigs);

                Profiles = new ProfileCollection(this, SlaveConfigs);
                Vendors = new VendorCollection(this, Profiles);

                // Mixed display list: all Profile objects come first, then one
                // DummyProfileForVendor per vendor.
                VendorsAndProfiles = new ObservableCollectionEx<object>();

                // These handlers keep VendorsAndProfiles in step with both collections.
                Vendors.Entries.CollectionChanging += Vendors_CollectionChanging;
                Profiles.Entries.CollectionChanging += Profiles_CollectionChanging;
            }

            private void Vendors_CollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
            {
                // Items are read from the sender at StartIndex through StartIndex+Count-1.
                var vendors = sender as ObservableCollectionEx<Vendor>;

                switch (e.Action)
                {
                    case NotifyCollectionChangingAction.Add:
                        for (int k = 0; k < e.Count; k++)
                        {
                            var vendor = vendors[k + e.StartIndex];

                            // Vendor placeholders are appended, so they stay after all profiles.
                            VendorsAndProfiles.Add(new DummyProfileForVendor(vendor));
                        }
                        break;
                    case NotifyCollectionChangingAction.Remove:
                        for (int k = 0; k < e.Count; k++)
                        {
                            var vendor = vendors[k + e.StartIndex];

                            // Finds the placeholder by its Vendor reference.
                            var profile = VendorsAndProfiles.FirstOrDefault(vp => { var p = vp as DummyProfileForVendor; return p != null && p.Vendor == vendor; });

                            VendorsAndProfiles.Remove(profile);
                        }
                        break;
                }

                // Runs for every action, including those not handled above: each profile is told
                // to update its vendor with null.
                foreach (var profile in Profiles.Entries)
                {
                    profile.UpdateVendor(null);
                }
            }

            private void Profiles_CollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
            {
                var profiles = sender as ObservableCollectionEx<Profile>;

                switch (e.Action)
                {
                    case NotifyCollectionChangingAction.Add:
                        for (int k = 0; k < e.Count; k++)
                        {
                            var profile = profiles[k + e.StartIndex];

                            int index = 0;
                            // Inserts after the last leading Profile: for [P1, P2, D(V1)] the
                            // index stops at 2, giving [P1, P2, P3, D(V1)].
                            while (index < VendorsAndProfiles.Count && VendorsAndProfiles[index] is Profile)
                                index++;

                            VendorsAndProfiles.Insert(index, profile);
                        }
                        break;
                    case NotifyCollectionChangingAction.Remove:
                        for (int k = 0; k < e.Count; k++)
                        {
                            var profile = profiles[k + e.StartIndex];

                            VendorsAndProfiles.Remove(profile);
                        }
                        break;
                }
            }
            #endregion

            public void Clear()
            {
                // Empties the sub entries of every collection, PDO configs first and vendors last;
                // Version is not touched.
                RxPdoConfigs.ClearSubEntries();
                TxPdoConfigs.ClearSubEntries();
                SdoInitCmdLists.ClearSubEntries();
                EscConfigs.ClearSubEntries();
                SlaveConfigs.ClearSubEntries();
                Profiles.ClearSubEntries();
                Vendors.ClearSubEntries();
            }
        }

        #endregion
    }
}
