/*
 * Loads an XML document whose root must be EtherCATConfig into a typed Config model, and writes
 * the model back out through the same ENI loader. It also runs find and replace over the raw XML
 * tree. A nested iterator copies every descendant node of RawXML into an array and walks it
 * forward or backward. It builds a regex from the search parameters and resumes inside a node
 * through a stored Match and part index. Each hit becomes a result object that records a
 * zero-based line, a column and the ancestor path; it can select its text in an editor or replace
 * it through an undo action. Model changes reset the iterator and invalidate outstanding results,
 * except while a reset inhibitor is held, as during undo and redo of a replace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.ENI;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class ENIContentModel : XmlContentModel<ENIContentModel>
    {
        /// <summary>
        /// Local name the root element must have; ParseContents rejects a document with any other
        /// root.
        /// </summary>
        public const string _keyEtherCATConfig = "EtherCATConfig";

        //-----------------------
        // Language Model
        //
        Config _config = new Config();
        /// <summary>
        /// Typed model of the document; ParseContents fills it and StoreContents serializes it.
        /// </summary>
        public Config Root { get { return _config; } }
        public IProject Project { get; }

        /// <summary>
        /// Hooks the config's change notifications so the content model's IsModified follows the
        /// config's flag. The ESIImportContext is created and disposed at once, with nothing run
        /// inside it.
        /// </summary>
        public ENIContentModel(IProject project)
        {
            Project = project;
            _config.PropertyChanged += OnConfigPropertyChanged;
            using (new ESIImportContext(null, false, true, null, null, null, null, null, false, 0))
            {
            }
        }

        /// <summary>
        /// Leaves Project null and does not subscribe to config changes.
        /// </summary>
        private ENIContentModel()
        {
        }

        /// <summary>
        /// Only IsModified is mirrored; any other config property change is ignored here.
        /// </summary>
        void OnConfigPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModified")
                IsModified = _config.IsModified;
        }

        /// <summary>
        /// Also clears the selected find result, so no hit into discarded contents stays selected.
        /// </summary>
        protected override void ResetContents()
        {
            base.ResetContents();
            SelectedResult = null;
        }

        /// <summary>
        /// The root is checked before the base class parses. A null document, a missing root or a
        /// root with another name throws ApplicationException and leaves _config as it was.
        /// </summary>
        protected override void ParseContents(XDocument rawXML)
        {
            XDocument doc = rawXML;
            if (doc == null || doc.Root == null || doc.Root.Name.LocalName != _keyEtherCATConfig)
                throw new ApplicationException(Localizable.StrInvalidOrMissingRootXMLElementOfEC_EXTENDContent);

            base.ParseContents(rawXML);

            // The document is turned back into a string and parsed by EniFileLoader, so the typed
            // model is built separately from the XDocument the base class keeps.
            EtherCATConfig eni = EniFileLoader.Load(rawXML.ToString());
            _config.Load(eni);
            SelectedResult = null;
            // Freshly loaded content counts as unmodified; the config flag is cleared first, then
            // the model's own flag.
            IsModified = _config.IsModified = false;
        }

        /// <summary>
        /// Serializes the typed model to an ENI string and parses that string back into the
        /// XDocument returned to the base class. Both modified flags are cleared, since storing
        /// counts as saving.
        /// </summary>
        protected override XDocument StoreContents()
        {
            using (TextReader reader = new StringReader(EniFileLoader.Save(_config.Save())))
            {
                IsModified = _config.IsModified = false;
                return XDocument.Load(reader);
            }
        }

        public override void Save(string path)
        {
            base.Save(path);
        }

        /// <summary>
        /// Reports that no unknown content exists, at the top level or inside.
        /// </summary>
        public override bool HasUnknownContent()
        {
            return false;
        }

        public override bool HasUnknownContentInside()
        {
            return false;
        }

        //-----------------------
        // used for Find / Replace
        //
        private IFindReplaceResult _selectedResult = null;
        /// <summary>
        /// Created on first use by FindIterator and kept from then on.
        /// </summary>
        private FindRelpaceIterator _findIterator = null;
        /// <summary>
        /// The setter notifies only when the reference changes. Select therefore sets null before
        /// reassigning the same result, to force a notification.
        /// </summary>
        public IFindReplaceResult SelectedResult
        {
            get { return _selectedResult; }
            set
            {
                if (_selectedResult == value)
                    return;

                _selectedResult = value;
                NotifyPropertyChanged(nameof(SelectedResult));
            }
        }
        /// <summary>
        /// Lazy creation; the constructor of the iterator subscribes it to ModelChanged.
        /// </summary>
        internal FindRelpaceIterator FindIterator
        {
            get
            {
                if (_findIterator == null)
                    _findIterator = new FindRelpaceIterator(this);
                return _findIterator;
            }
        }

        internal sealed partial class FindRelpaceIterator
        {
            private ENIContentModel _model;
            /// <summary>
            /// Snapshot of all descendant nodes in document order. Null means Init must rebuild it,
            /// which happens after each Reset.
            /// </summary>
            private XNode[] _allNodes;
            private IFindReplaceTextParams _currentSearch;
            private Regex _currentRegex;
            private Match _currentMatch;
            /// <summary>
            /// Index into _allNodes. It starts at -1 going forward or at Length going backward, so
            /// the first step lands on the first or last node.
            /// </summary>
            private int _currentNode;
            /// <summary>
            /// Part of the current element that holds the stored match. Part 0 is the element name;
            /// for the k-th attribute, 2k-1 is its name and 2k is its value.
            /// </summary>
            private int _currentPart;
            /// <summary>
            /// While above zero, ModelChanged does not reset the iterator.
            /// </summary>
            private int _resetInhibitCount = 0;
            /// <summary>
            /// Direction the current regex was built for; FindMatch passes it to ToRegex.
            /// </summary>
            private bool _lastForward;

            public ENIContentModel Model { get { return _model; } }

            public FindRelpaceIterator(ENIContentModel model)
            {
                _model = model ?? throw new ArgumentNullException(nameof(model));
                _model.ModelChanged += OnModel_Changed;
            }

            /// <summary>
            /// Edits to the model make the node snapshot and stored match stale, so they are
            /// dropped unless an inhibitor is outstanding.
            /// </summary>
            void OnModel_Changed(object sender, EventArgs e)
            {
                if (_resetInhibitCount == 0)
                    Reset();
            }

            /// <summary>
            /// Each inhibitor raises the count by one and lowers it once when disposed. The undo
            /// group wraps Undo and Redo in one, so undoing a replace does not reset the search.
            /// </summary>
            public IDisposable GetResetInhibitor()
            {
                return new ResetInhibitor(this);
            }
            private sealed class ResetInhibitor : IDisposable
            {
                private FindRelpaceIterator _iterator;

                public ResetInhibitor(FindRelpaceIterator iterator)
                {
                    _iterator = iterator ?? throw new ArgumentNullException(nameof(iterator));

                    ++_iterator._resetInhibitCount;
                }

                ~ResetInhibitor()
                {
                    Dispose(false);
                }
                /// <summary>
                /// The reference is swapped out before the decrement. A second Dispose, or the
                /// finalizer running after Dispose, therefore finds null and cannot decrement
                /// twice.
                /// </summary>
                private void Dispose(bool disposing)
                {
                    FindRelpaceIterator fri = _iterator;
                    _iterator = null;
                    if (fri != null)
                        --fri._resetInhibitCount;
                }

                public void Dispose()
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }
            }

            /// <summary>
            /// Besides clearing the search state, the reset clears the model's selection.
            /// ResetEvent lets every live result mark itself NotValid.
            /// </summary>
            public void Reset()
            {
                _allNodes = null;
                _currentSearch = null;
                _currentRegex = null;
                _currentMatch = null;
                _model.SelectedResult = null;
                ResetEvent?.Invoke(this, EventArgs.Empty);
            }
            public event EventHandler ResetEvent;

            /// <summary>
            /// Rebuilds the snapshot only when it is null. Switching to a different search object
            /// moves the PropertyChanged subscription and discards the regex. A missing regex or a
            /// change of direction records the new direction, so FindMatch builds the regex for it.
            /// </summary>
            public void Init(IFindReplaceTextParams search, bool forward)
            {
                if (_allNodes == null)
                {
                    _allNodes = _model.RawXML.DescendantNodes().ToArray();
                    _currentNode = forward ? -1 : _allNodes.Length;
                    _currentMatch = null;
                }

                if (_currentSearch != search)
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
                    if (_currentRegex == null || _lastForward != forward)
                    {
                        _lastForward = forward;
                        _currentRegex = null;
                        _currentMatch = null;
                    }
                }
            }

            /// <summary>
            /// Any property change on the active search, such as its text or case flag, discards
            /// the regex and match so that the next FindMatch rebuilds them.
            /// </summary>
            void OnCurrentSearch_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (_currentSearch != null)
                {
                    _currentRegex = null;
                    _currentMatch = null;
                }
            }

            /// <summary>
            /// A stored match means the last hit's node is searched again from that match, so the
            /// loop steps to another node only when _currentMatch is null. Without rewind, the
            /// search stops at the end in the search direction. With rewind, it wraps and stops on
            /// returning to the first node it stepped to. Example: three nodes, forward,
            /// _currentNode 2: it steps to 0 (firstNode), then 1, then 2, and reaching 0 again ends
            /// the loop.
            /// </summary>
            public bool FindNext(IFindReplaceTextParams search, bool forward, bool rewind, out IFindReplaceResult result)
            {
                Init(search, forward);

                // search must not be null, because it is dereferenced here.
                FindReplaceContentScope scope = search.ContentScope.Scope;
                int firstNode = -1, nodeCount = _allNodes.Length, lastNode = (nodeCount - 1);

                for (; ; )
                {
                    if (_currentMatch == null)
                    {
                        // Without rewind, the search ends after the last node going forward or
                        // after node 0 going backward.
                        if (!rewind && ((forward && _currentNode == lastNode) || (!forward && _currentNode == 0)))
                            break;

                        if (forward)
                        {
                            ++_currentNode;
                            // Modulo wraps a forward step past the last node back to 0.
                            _currentNode %= nodeCount;
                        }
                        else
                        {
                            --_currentNode;
                            if (_currentNode < 0)
                                _currentNode = lastNode;
                        }

                        // firstNode is -1 until the first step of this call; after that it marks
                        // where a full wrap is complete.
                        if (firstNode == -1)
                            firstNode = _currentNode;
                        else if (_currentNode == firstNode)
                            break;
                    }


                    XNode node = _allNodes[_currentNode];

                    switch (node.NodeType)
                    {
                        case XmlNodeType.Element:
                            XElement xElement = node as XElement;
                            if (xElement == null)
                                continue;
                            // When resuming with a stored match, parts before _currentPart are
                            // skipped and the stored part continues with NextMatch. Example: for a
                            // hit in the second attribute's value (part 4), the next call skips
                            // parts 0 to 3.
                            int part = 0;
                            if (scope.HasFlag(FindReplaceContentScope.ElementName) && (_currentMatch == null || _currentPart == part))
                                if (FindMatch(xElement.Name.LocalName, ts => new ENI_FindReplaceResultElementName(this, xElement, search, ts), out result))
                                {
                                    _currentPart = part;
                                    return true;
                                }
                            // Each attribute gets a fresh Match because FindMatch clears
                            // _currentMatch after a failed search. A later call on the same
                            // element resumes at the part that held the stored match.
                            foreach (XAttribute xAttrib in xElement.Attributes())
                            {
                                // Odd parts are attribute names; they are searched under the
                                // ElementName scope flag.
                                ++part;
                                if (scope.HasFlag(FindReplaceContentScope.ElementName) && (_currentMatch == null || _currentPart == part))
                                    if (FindMatch(xAttrib.Name.LocalName, ts => new ENI_FindReplaceResultAttributeName(this, xAttrib, search, ts), out result))
                                    {
                                        _currentPart = part;
                                        return true;
                                    }
                                // Even parts above zero are attribute values, searched under the
                                // Text scope flag.
                                ++part;
                                if (scope.HasFlag(FindReplaceContentScope.Text) && (_currentMatch == null || _currentPart == part))
                                    if (FindMatch(xAttrib.Value, ts => new ENI_FindReplaceResultAttributeText(this, xAttrib, search, ts), out result))
                                    {
                                        _currentPart = part;
                                        return true;
                                    }
                            }
                            // Leaves the switch. _currentMatch is null after every failed
                            // FindMatch, so the loop then steps to the next node.
                            break;

                        // Text hits do not set _currentPart; a later call resumes through the
                        // stored match alone.
                        case XmlNodeType.Text:
                            XText xText = node as XText;
                            if (xText == null)
                                continue;
                            if (!scope.HasFlag(FindReplaceContentScope.Text))
                                continue;
                            if (!FindMatch(xText.Value, ts => new ENI_FindReplaceResultText(this, xText, search, ts), out result))
                                continue;
                            else
                                return true;

                        case XmlNodeType.Comment:
                            XComment xComment = node as XComment;
                            if (xComment == null)
                                continue;
                            if (!scope.HasFlag(FindReplaceContentScope.Comment))
                                continue;
                            if (!FindMatch(xComment.Value, ts => new ENI_FindReplaceResultComment(this, xComment, search, ts), out result))
                                continue;
                            else
                                return true;

                        case XmlNodeType.CDATA:
                            XCData xCData = node as XCData;
                            if ((xCData != null) && scope.HasFlag(FindReplaceContentScope.Text))
                                if (FindMatch(xCData.Value, ts => new ENI_FindReplaceResultCData(this, xCData, search, ts), out result))
                                    return true;
                            break;
                    }
                }

                // Reached only by breaking out of the loop: the end was hit without rewind, or a
                // full wrap found nothing.
                result = null;
                return false;
            }

            /// <summary>
            /// Builds the regex on first need from the search and the recorded direction. A fresh
            /// text is scanned with Match, and a stored match continues with NextMatch. Example:
            /// for "ab" in "ab ab", the first call hits index 0, the second hits index 3, and the
            /// third fails and clears the match so the next part starts fresh. It returns false
            /// whenever there is no current search.
            /// </summary>
            private bool FindMatch(string text, Func<TextSegment, ENI_FindReplaceResultBase> creator, out IFindReplaceResult result)
            {
                if (_currentSearch != null)
                {
                    if (_currentRegex == null)
                    {
                        _currentRegex = _currentSearch.ToRegex(_lastForward);
                        _currentMatch = null;
                    }

                    if (_currentMatch == null)
                        _currentMatch = _currentRegex.Match(text);
                    else
                        _currentMatch = _currentMatch.NextMatch();

                    if (_currentMatch.Success)
                    {
                        // The segment keeps the whole searched text plus the hit's offset and
                        // length; the creator wraps it in the node-specific result type.
                        result = creator(new TextSegment(text, _currentMatch.Index, _currentMatch.Length));
                        return true;
                    }

                    _currentMatch = null;
                }

                result = null;
                return false;
            }
        }
    }
    /// <summary>
    /// A single find hit. It holds the node, the raw and displayed match, a line and column, the
    /// ancestor path and a status, and it turns NotValid when its iterator resets.
    /// </summary>
    internal abstract class ENI_FindReplaceResultBase : NotifyPropertyChangedBase, IFindReplaceResult, ILocationPresentation
    {
        protected IXmlFindReplaceIterator _iterator;
        private IFindReplaceTextParams _search;
        private int _column;
        private List<XElement> _xPath;
        /// <summary>
        /// _rawMatch is the hit in the original text, and _replacedMatch is set by
        /// ConstructReplacedString. _matchToDisplay switches between the two on undo and redo.
        /// </summary>
        private TextSegment _matchToDisplay, _rawMatch, _replacedMatch;
        private FindReplaceResultStatus _status;
        private ResourceKey _iconKey;

        public int? Line { get; }
        public XObject Obj { get; }

        public IEnumerable<XElement> Path { get { return _xPath; } }

        public TextSegment MatchToDisplay
        {
            get { return _matchToDisplay; }
            set
            {
                if (_matchToDisplay != value)
                {
                    _matchToDisplay = value;
                    NotifyPropertyChanged(nameof(MatchToDisplay));
                }
            }
        }

        /// <summary>
        /// Subclasses wrap the text in XML-like delimiters and shift SegmentPos by the prefix
        /// length, so the highlight still covers only the match.
        /// </summary>
        protected abstract TextSegment DecorateMatch(TextSegment match);

        public TextSegment[] Matches { get; }

        public FindReplaceResultStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// The column starts as the node's line position plus the match offset. Each newline before
        /// the match moves the line down by one, and the column becomes the distance from the last
        /// newline. Example: text "a\nbcX" with the match at 4 gives one extra line and a column of
        /// 4-1=3. Line is stored zero-based, or null when no line number was found.
        /// </summary>
        public ENI_FindReplaceResultBase(IXmlFindReplaceIterator iterator, XObject obj, IFindReplaceTextParams search, TextSegment match)
        {
            _iterator = iterator ?? throw new ArgumentNullException(nameof(iterator));
            Obj = obj ?? throw new ArgumentNullException(nameof(obj));
            _search = search ?? throw new ArgumentNullException(nameof(search));
            _rawMatch = _matchToDisplay = match ?? throw new ArgumentNullException(nameof(match));

            // Every XObject implements IXmlLineInfo; LineNumber is 0 when the document was loaded
            // without line information.
            IXmlLineInfo xLine = obj;
            int lineNum = xLine.LineNumber;
            _column = xLine.LinePosition + match.SegmentPos;
            if (lineNum == 0)
                lineNum = (Obj as XNode ?? Obj.Parent).SafeCalcLineNum(); // walk the chain upward

            if (lineNum > 0)
            {
                int lastNPos = -1;
                for (int ii = 0, len = match.SegmentPos; ii < len; ++ii)
                {
                    if (match.Text[ii] == '\n')
                    {
                        ++lineNum;
                        lastNPos = ii; // multiline on a single line...
                    }
                }

                if (lastNPos >= 0)
                    _column = match.SegmentPos - lastNPos;
            }
            Line = (lineNum != 0) ? (lineNum - 1) : (int?)null; // line is zero based

            PopulateXmlPath(obj);

            Matches = new[] { DecorateMatch(match) };

            // The subscription is removed again in OnIterator_Reset.
            iterator.ResetEvent += OnIterator_Reset;
        }

        /// <summary>
        /// After a reset, the node or offset may no longer match, so the result is disabled, its
        /// display is cleared, and it unsubscribes so that the iterator drops its reference.
        /// </summary>
        void OnIterator_Reset(object sender, EventArgs e)
        {
            Status = FindReplaceResultStatus.NotValid;
            MatchToDisplay = null;
            _iterator.ResetEvent -= OnIterator_Reset;
        }

        /// <summary>
        /// Builds the list root first by inserting each ancestor at the front. For the root element
        /// the list is empty; for an attribute, its owner element comes last.
        /// </summary>
        void PopulateXmlPath(XObject xObj)
        {
            if (xObj != null)
            {
                _xPath = new List<XElement>();
                for (XElement xParent = xObj.Parent; xParent != null; xParent = xParent.Parent)
                    _xPath.Insert(0, xParent);
            }
        }

        /// <summary>
        /// Finds the project item by document name and uses its open document, opening the default
        /// editor if needed. In a text editor with a known line, line and column become an editor
        /// offset. The text is selected using a parameter copy that carries the search string, case
        /// flag and whole-word flag. An out-of-range offset is caught, and the result becomes
        /// NotValid.
        /// </summary>
        public bool Select()
        {
            if (Status == FindReplaceResultStatus.NotValid)
                return false;

            bool ret = false;
            IMainWindow mw = MPSingletons.MainWindow;
            IProjectItem item = mw.Project.FindItemByName<IProjectItem>(_iterator.Model.DocumentName);
            if (item != null)
            {
                var odc = mw.HasOpenedDocumentFor(item) ?? mw.OpenDefaultEditor(item, true)?.Container;

                ITextEditorControl tec = (odc?.Content) as ITextEditorControl;

                if (tec != null)
                {
                    if (Line.HasValue)
                    {
                        TextProjectItemEditorBase text = tec.TextEditor;
                        try
                        {
                            // GetOffset is passed Line + 1, because Line is kept zero-based.
                            int iOffset = text.Document.GetOffset(Line.Value + 1, _column);
                            int eOffset = text.ToEditorOffset(iOffset);
                            if ((ret = text.SelectText(eOffset, Line.Value, new FindReplaceTextParamsBase
                            {
                                SearchString = _search.SearchString,
                                MatchCase = _search.MatchCase,
                                MatchWholeWord = _search.MatchWholeWord,
                            })))
                            {
                                odc.Activate();
                            }
                        }
                        catch (ArgumentOutOfRangeException) { }
                    }
                    else
                        odc.Activate();
                }
                else if (odc != null && _iterator.Model.ShowsResultsInAnyEditor)
                {
                    odc.Activate();
                    ret = true;
                }
            }

            if (ret)
            {
                // Clearing first defeats the setter's equality check, so reselecting the same
                // result still raises a notification.
                if (_iterator.Model.SelectedResult == this)
                    _iterator.Model.SelectedResult = null;

                _iterator.Model.SelectedResult = this; // generate NotifyPropertyChanged
            }
            else
                Status = FindReplaceResultStatus.NotValid;

            return ret;
        }

        public void AttemptTarget(IDocumentControl dc)
        {
        }

        /// <summary>
        /// The status turns Replaced before the edit runs. The undo group holds a reset inhibitor
        /// during its Undo and Redo, so the model changes they cause do not reset the search and
        /// invalidate the other results.
        /// </summary>
        public void Replace()
        {
            if (Status == FindReplaceResultStatus.NotValid)
                return;

            Status = FindReplaceResultStatus.Replaced;

            using (UndoGroupScope batchScope = new UndoGroupScope(_iterator.Model.UndoStack, new ResetInhibitingUndoGroup(this)))
            {
                _iterator.Model.AddSimpleUndoActionAndExecute(Localizable.StrReplace, ReplaceUndo, ReplaceDo);
                _iterator.Model.SetModified();
            }
        }

        /// <summary>
        /// Undo group whose undo and redo run while the owning result's iterator holds a reset
        /// inhibitor.
        /// </summary>
        class ResetInhibitingUndoGroup : UndoGroup
        {
            ENI_FindReplaceResultBase _result;

            public ResetInhibitingUndoGroup(ENI_FindReplaceResultBase result) : base(Localizable.StrReplace)
            {
                _result = result ?? throw new ArgumentNullException(nameof(result));
            }

            public override void Undo()
            {
                using (_result._iterator.GetResetInhibitor())
                    base.Undo();
            }

            public override void Redo()
            {
                using (_result._iterator.GetResetInhibitor())
                    base.Redo();
            }
        }

        /// <summary>
        /// Restores the display to the original match; subclasses restore the node value before
        /// calling this.
        /// </summary>
        protected virtual void ReplaceUndo()
        {
            MatchToDisplay = _rawMatch;
        }
        protected virtual void ReplaceDo(bool first)
        {
            MatchToDisplay = _replacedMatch;
        }

        /// <summary>
        /// Splices ReplaceString literally in place of the matched segment and records the replaced
        /// segment. Example: for "abcde" with a match at 1 of length 2 and the replacement "XYZ",
        /// the result is "aXYZde" with a segment at 1 of length 3.
        /// </summary>
        protected string ConstructReplacedString()
        {
            TextSegment ts = _rawMatch;

            string result = ts.Text.Substring(0, ts.SegmentPos) + _search.ReplaceString + ts.Text.Substring(ts.SegmentPos + ts.SegmentLength);
            _replacedMatch = new TextSegment(result, ts.SegmentPos, _search.ReplaceString.Length);
            return result;
        }

        /// <summary>
        /// The icon key is read from the model once and cached.
        /// </summary>
        public ResourceKey DocumentIconKey { get { return _iconKey ?? (_iconKey = _iterator.Model.DocumentIconKey); } }
        public string DocumentName { get { return _iterator.Model.DocumentName; } }
        /// <summary>
        /// The result object itself serves as its location for presentation.
        /// </summary>
        public object DocumentLocation { get { return this; } }
        public DataTemplate DocumentLocationTemplate { get { return null; } }
    }
    /// <summary>
    /// Narrows Obj to the concrete node type for the subclasses.
    /// </summary>
    internal abstract class ENI_FindReplaceResult<TXObject> : ENI_FindReplaceResultBase where TXObject : XObject
    {
        public new TXObject Obj { get { return base.Obj as TXObject; } }

        public ENI_FindReplaceResult(IXmlFindReplaceIterator iterator, TXObject xObj, IFindReplaceTextParams search, TextSegment match) : base(iterator, xObj, search, match)
        {
        }

        protected void DumpPath(StringBuilder sb)
        {
            foreach (XElement xElem in Path) // may be null
            {
                sb.Append('<');
                sb.Append(xElem.Name.LocalName);
                sb.Append('>');
            }
        }

        protected abstract void DumpNode(StringBuilder sb);

        /// <summary>
        /// Text form of the hit: type name, line in parentheses, ancestor tags, then the node's own
        /// text.
        /// </summary>
        protected string DumpMe()
        {
            StringBuilder text = new StringBuilder(GetType().Name);
            text.Append(" (");
            text.Append(Line);
            text.Append(") :");
            DumpPath(text);
            DumpNode(text);
            return text.ToString();
        }
    }
    /// <summary>
    /// The replacement keeps the element's namespace and rebuilds only the local name, which was
    /// the searched text.
    /// </summary>
    internal class ENI_FindReplaceResultElementName : ENI_FindReplaceResult<XElement>
    {
        private XName _oldName, _newName;

        public ENI_FindReplaceResultElementName(IXmlFindReplaceIterator iterator, XElement xElement, IFindReplaceTextParams search, TextSegment match) : base(iterator, xElement, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            return new TextSegment('<' + match.Text + '>', match.SegmentPos + 1, match.SegmentLength);
        }

        /// <summary>
        /// Names are computed only when first is true; later redo passes reuse the stored values.
        /// </summary>
        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                _oldName = Obj.Name;
                _newName = _oldName.Namespace + ConstructReplacedString();
            }
            Obj.Name = _newName;
            base.ReplaceDo(first);
        }

        protected override void ReplaceUndo()
        {
            Obj.Name = _oldName;
            base.ReplaceUndo();
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append('<');
            sb.Append(Obj.Name.LocalName);
            sb.Append('>');
        }
    }
    internal class ENI_FindReplaceResultText : ENI_FindReplaceResult<XText>
    {
        private string _oldValue, _newValue;

        public ENI_FindReplaceResultText(IXmlFindReplaceIterator iterator, XText xText, IFindReplaceTextParams search, TextSegment match) : base(iterator, xText, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            return match;
        }

        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                _oldValue = Obj.Value;
                _newValue = ConstructReplacedString();
            }

            SetValueToEntry(_newValue);

            base.ReplaceDo(first);
        }

        protected override void ReplaceUndo()
        {
            SetValueToEntry(_oldValue);
            base.ReplaceUndo();
        }

        /// <summary>
        /// The model's SetEntryValue gets the parent element first; the text node is assigned
        /// directly only when that call returns false.
        /// </summary>
        private void SetValueToEntry(string newValue)
        {
            if (_iterator.Model.SetEntryValue(Obj.Parent, newValue))
                return;
            Obj.Value = newValue;
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append('"');
            sb.Append(Obj.Value);
            sb.Append('"');
        }
    }
    internal class ENI_FindReplaceResultComment : ENI_FindReplaceResult<XComment>
    {
        private string _oldValue, _newValue;

        public ENI_FindReplaceResultComment(IXmlFindReplaceIterator iterator, XComment xComment, IFindReplaceTextParams search, TextSegment match) : base(iterator, xComment, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            // The prefix "<!--" is four characters, so the highlight offset shifts by 4.
            return new TextSegment("<!--" + match.Text + "-->", match.SegmentPos + 4, match.SegmentLength);
        }

        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                _oldValue = Obj.Value;
                _newValue = ConstructReplacedString();
            }
            Obj.Value = _newValue;
            base.ReplaceDo(first);
        }

        protected override void ReplaceUndo()
        {
            Obj.Value = _oldValue;
            base.ReplaceUndo();
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append("<!--");
            sb.Append(Obj.Value);
            sb.Append("-->");
        }
    }
    internal class ENI_FindReplaceResultCData : ENI_FindReplaceResult<XCData>
    {
        private string _oldValue, _newValue;

        public ENI_FindReplaceResultCData(IXmlFindReplaceIterator iterator, XCData xCData, IFindReplaceTextParams search, TextSegment match) : base(iterator, xCData, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            // The eight-character prefix shifts the highlight offset by 8.
            return new TextSegment("<[CDATA[" + match.Text + "]]>", match.SegmentPos + 8, match.SegmentLength);
        }

        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                _oldValue = Obj.Value;
                _newValue = ConstructReplacedString();
            }
            Obj.Value = _newValue;
            base.ReplaceDo(first);
        }

        protected override void ReplaceUndo()
        {
            Obj.Value = _oldValue;
            base.ReplaceUndo();
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append("<[CDATA[");
            sb.Append(Obj.Value);
            sb.Append("]]>");
        }
    }
    internal class ENI_FindReplaceResultAttributeText : ENI_FindReplaceResult<XAttribute>
    {
        private string _oldValue, _newValue;

        public ENI_FindReplaceResultAttributeText(IXmlFindReplaceIterator iterator, XAttribute xAttrib, IFindReplaceTextParams search, TextSegment match) : base(iterator, xAttrib, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            // The opening quote shifts the highlight offset by 1.
            return new TextSegment('"' + match.Text + '"', match.SegmentPos + 1, match.SegmentLength);
        }

        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                _oldValue = Obj.Value;
                _newValue = ConstructReplacedString();
            }
            Obj.Value = _newValue;
            base.ReplaceDo(first);
        }

        protected override void ReplaceUndo()
        {
            Obj.Value = _oldValue;
            base.ReplaceUndo();
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append('@');
            sb.Append(Obj.Name.LocalName);
            sb.Append("=\"");
            sb.Append(Obj.Value);
            sb.Append('"');
        }
    }
}
