using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// A find/replace match in the EC_EXTEND document: where it is (line, column, element path), how it shows, and
    /// its replacement as one undo step that does not reset the search.
    /// </summary>
    internal abstract class EC_EXTEND_FindReplaceResultBase : NotifyPropertyChangedBase, IFindReplaceResult, ILocationPresentation
    {
        protected EC_EXTENDContentModel.FindRelpaceIterator _iterator;
        private IFindReplaceTextParams _search;
        private int _column;
        private List<XElement> _xPath;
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

        public EC_EXTEND_FindReplaceResultBase(EC_EXTENDContentModel.FindRelpaceIterator iterator, XObject obj, IFindReplaceTextParams search, TextSegment match)
        {
            _iterator = iterator ?? throw new ArgumentNullException(nameof(iterator));
            Obj = obj ?? throw new ArgumentNullException(nameof(obj));
            _search = search ?? throw new ArgumentNullException(nameof(search));
            _rawMatch = _matchToDisplay = match ?? throw new ArgumentNullException(nameof(match));

            IXmlLineInfo xLine = obj;
            int lineNum = xLine.LineNumber;
            // LinePosition is 1-based and points at the start of the node, so adding SegmentPos
            // gives the match column when the value sits on one line. For example, position 5 plus
            // offset 3 gives column 8.
            _column = xLine.LinePosition + match.SegmentPos;
            // Line info is zero when the document was loaded without it or when the node was
            // created later; the line number is then calculated by walking up the parent chain.
            if (lineNum == 0)
                lineNum = (Obj as XNode ?? Obj.Parent).SafeCalcLineNum(); // walk the chain upward

            if (lineNum > 0)
            {
                int lastNPos = -1;
                // Each newline before the match in a multi-line value moves the match down one
                // line, and the column is then counted from the last newline. For example, a match
                // at offset 10 after a newline at offset 6 gives column 4.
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
            // Zero still means unknown after the fallback, so Line becomes null and Select only
            // activates the editor without positioning.
            Line = (lineNum != 0) ? (lineNum - 1) : (int?)null; // line is zero based

            PopulateXmlPath(obj);

            Matches = new[] { DecorateMatch(match) };

            iterator.ResetEvent += OnIterator_Reset;
        }

        /// <summary>
        /// The result unsubscribes itself on the first reset, so a result that has been invalidated
        /// never becomes valid again.
        /// </summary>
        void OnIterator_Reset(object sender, EventArgs e)
        {
            Status = FindReplaceResultStatus.NotValid;
            MatchToDisplay = null;
            _iterator.ResetEvent -= OnIterator_Reset;
        }

        void PopulateXmlPath(XObject xObj)
        {
            if (xObj != null)
            {
                // The path is built outermost-first by inserting each ancestor at the front; it
                // does not include the matched object itself.
                _xPath = new List<XElement>();
                for (XElement xParent = xObj.Parent; xParent != null; xParent = xParent.Parent)
                    _xPath.Insert(0, xParent);
            }
        }

        public bool Select()
        {
            if (Status == FindReplaceResultStatus.NotValid)
                return false;

            bool ret = false;
            IMainWindow mw = MPSingletons.MainWindow;
            // The EC_EXTEND item opens in its text editor or in the guided editor.
            IProjectItem item = mw.Project.FindItemByName<IProjectItem>("EC_EXTEND");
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
                            // The document offset is converted to an editor offset before
                            // selecting. An out-of-range line or column throws
                            // ArgumentOutOfRangeException, which is caught so that ret stays false
                            // and the result is marked Invalid.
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
                else if (odc != null)
                {
                    // The guided editor shows the model's SelectedResult in its pages.
                    odc.Activate();
                    ret = true;
                }
            }

            if (ret)
            {
                // Clearing and then setting the same result forces a SelectedResult change
                // notification, because the setter ignores assignments of an equal value.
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

        public void Replace()
        {
            if (Status == FindReplaceResultStatus.NotValid)
                return;

            Status = FindReplaceResultStatus.Replaced;

            // The undo group inhibits the iterator reset while undo or redo runs, so the model
            // change they cause does not invalidate the existing find results.
            using (UndoGroupScope batchScope = new UndoGroupScope(_iterator.Model.UndoStack, new ResetInhibitingUndoGroup(this)))
            {
                _iterator.Model.AddSimpleUndoActionAndExecute(Localizable.StrReplace, ReplaceUndo, ReplaceDo);
                _iterator.Model.SetModified();
            }
        }

        class ResetInhibitingUndoGroup : UndoGroup
        {
            EC_EXTEND_FindReplaceResultBase _result;

            public ResetInhibitingUndoGroup(EC_EXTEND_FindReplaceResultBase result) : base(Localizable.StrReplace)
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

        protected virtual void ReplaceUndo()
        {
            MatchToDisplay = _rawMatch;
        }
        protected virtual void ReplaceDo(bool first)
        {
            MatchToDisplay = _replacedMatch;
        }

        protected string ConstructReplacedString()
        {
            TextSegment ts = _rawMatch;

            // The replacement splices ReplaceString over the raw match, for example "abcdef" with
            // a match at 2 of length 2 and "X" becomes "abXef". _replacedMatch then marks the
            // inserted text for display.
            string result = ts.Text.Substring(0, ts.SegmentPos) + _search.ReplaceString + ts.Text.Substring(ts.SegmentPos + ts.SegmentLength);
            _replacedMatch = new TextSegment(result, ts.SegmentPos, _search.ReplaceString.Length);
            return result;
        }

        public ResourceKey DocumentIconKey { get { return _iconKey ?? (_iconKey = EC_EXTENDItemDescriptor.Instance.IconKey); } }
        public string DocumentName { get { return "EC_EXTEND"; } }
        public object DocumentLocation { get { return this; } }
        public DataTemplate DocumentLocationTemplate { get { return null; } }
    }
}
