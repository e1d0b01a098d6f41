/*
 * Provides the XML text editor for ENI items, with XML highlighting, folding that is rebuilt
 * whenever the controller proxy applies edits, per-line commenting with XML comment tags, and find
 * and replace limited by content scope. Scope checks parse the whole text into an XDocument with
 * line info and cache it until the next text change. The node at an offset is found by walking
 * siblings and then descending into containers. A parse failure during a scoped search surfaces
 * from FindNext, ReplaceNext or ReplaceAll as an ApplicationException naming the chosen scope.
 * Tracked text edits also reset the owning ENIFileItem's shared model.
 */
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary.Interfaces;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public class ENIXmlTextEditor : TextProjectItemEditorBase
    {
        /// <summary>
        /// Opening and closing XML comment markers, four and three characters long; the offsets in
        /// CommentProgramText depend on those lengths.
        /// </summary>
        private const string OpenTagXmlComment = "<!--";
        private const string CloseTagXmlComment = "-->";

        private FoldingProvider _foldingProvider;
        /// <summary>
        /// Parsed copy of the editor text, built on demand by GetNodeAtPos and dropped on every
        /// text change, so scope checks between edits reuse one parse.
        /// </summary>
        private XDocument _xmlDoc = null;

        public override FoldingProvider FoldingProvider => _foldingProvider;

        public ENIXmlTextEditor()
            : base(new MPTextArea())
        {
            // Falls back to the built-in AvalonEdit XML definition when the shared color scheme
            // offers none.
            SyntaxHighlighting = XMLEditorColorScheme.Highlighting ?? HighlightingManager.Instance.GetDefinition("XML");
            // Editing is disabled whenever the descriptor does not grant the UserCanEdit
            // capability.
            IsReadOnly = !ENIFileItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            // force re-read of model when text changes
            if (Program != null)
            {
                // The model is reset only while edits are tracked and the editor is bound to a
                // program, but the cached XDocument below is dropped in every case.
                if (TrackEditChanges)
                    (Program as ENIFileItem)?.MainModel.Reset();
            }

            _xmlDoc = null;
        }

        protected override void OnLoadContent()
        {
            base.OnLoadContent();

            // Removing the handler before adding it keeps repeated loads from subscribing it
            // twice.
            ControllerProxy.EditsApplied -= OnFoldingSectionsNeedUpdate;
            ControllerProxy.EditsApplied += OnFoldingSectionsNeedUpdate;

            // The folding provider is created only on first load, and binders are notified of the
            // new instance; later loads just rebuild its sections.
            if (_foldingProvider == null)
            {
                _foldingProvider = new FoldingProvider(this, new XmlFoldingStrategy());
                _foldingProvider.UpdateSections();
                NotifyPropertyChanged(nameof(FoldingProvider));
            }
            else
            {
                _foldingProvider.UpdateSections();
            }
        }

        private void OnFoldingSectionsNeedUpdate(object sender, EventArgs args)
        {
            // Requests a deferred section rebuild; after unload the provider is null and the call
            // does nothing.
            _foldingProvider?.DeferredUpdateSections();
        }

        protected override void OnUnloadContent()
        {
            // Unsubscribing, then disposing and nulling the provider, mirrors OnLoadContent, so a
            // later load creates a fresh provider and notifies binders again.
            ControllerProxy.EditsApplied -= OnFoldingSectionsNeedUpdate;

            if (_foldingProvider != null)
            {
                _foldingProvider.Dispose();
                _foldingProvider = null;
                NotifyPropertyChanged(nameof(FoldingProvider));
            }

            base.OnUnloadContent();
        }

        /// <summary>
        /// A limit of 0 goes with SplitLongLines below, which returns each line unchanged with a
        /// count of one.
        /// </summary>
        public override int MaxCharsPerLine => 0;

        public override string SplitLongLines(string line, out int lineCount)
        {
            lineCount = 1;
            return line;
        }

        public override void ParseProgram()
        {
        }

        private const string targetGroupingOutText = "groupCommentOutText";

        /// <summary>
        /// Wraps or unwraps each of lineCount lines, starting at the zero-based startLine, in one
        /// XML comment pair per line, ignoring leading and trailing whitespace, all inside one
        /// named undo group. An empty document returns at once. A start outside the document, or a
        /// count below zero or above the line count, throws ArgumentException. A count that runs
        /// past the end stops when NextLine is null.
        /// </summary>
        public void CommentProgramText(int startLine, int lineCount, bool addComment)
        {
            var undoGroup = targetGroupingOutText;
            TextDocument document = Document;
            if (document.LineCount <= 0) return;
            if (startLine >= document.LineCount || startLine < 0)
                throw new ArgumentException("startLine");
            if (lineCount > document.LineCount || lineCount < 0)
                throw new ArgumentException("lineCount");

            document.UndoStack.StartUndoGroup(undoGroup);

            try
            {
                DocumentLine line = document.Lines[startLine];
                for (int numLines = lineCount; line != null && numLines-- > 0; line = line.NextLine)
                {
                    string lineText = document.GetText(line);

                    // see if INLINE wrap w/<!-->... --> makes sense
                    // only if there is no leading and trailing whitespace
                    int sId = 0;
                    // sId and eId end as the first and last non-whitespace positions; on an empty
                    // or all-whitespace line sId ends past eId, so such lines are never changed.
                    int eId = lineText.Length - 1;
                    while (sId < lineText.Length && char.IsWhiteSpace(lineText[sId])) sId++;
                    while (eId > sId && char.IsWhiteSpace(lineText[eId])) eId--;

                    if (addComment)
                    {
                        if (sId <= eId)
                        {
                            // shortcut Insert here avoids line disappearing, but sometimes there is no vissual update
                            document.Insert(line.Offset + sId, OpenTagXmlComment);
                            // After the four-character open tag is inserted, the last
                            // non-whitespace character sits at eId + 4, so the close tag goes
                            // right after it. Example: "  <a/>" has sId 2 and eId 5, becomes "
                            // <!--<a/>", then "  <!--<a/>-->".
                            document.Insert(line.Offset + eId + 5, CloseTagXmlComment);
                        }
                    }
                    else
                    {
                        // long enough for removing
                        if (sId <= eId - 6)
                        {
                            // check for prev rem
                            if (string.Compare(lineText, sId, OpenTagXmlComment, 0, 4, StringComparison.Ordinal) == 0 &&
                                string.Compare(lineText, eId - 2, CloseTagXmlComment, 0, 3, StringComparison.Ordinal) == 0)
                            {
                                // shortcut Replace here avoids line disappearing, but sometimes there is no vissual update
                                document.Replace(line,
                                    lineText.Remove(eId - 2, 3).Remove(sId, 4));
                            }
                        }
                    }
                }
                // Applied once after every line, still inside the try, so the undo group check in
                // finally also runs when applying throws.
                ControllerProxy.ApplyEdits();
            }
            finally
            {
                // only close group if we still have it...
                // ControllerProxy.ApplyEdits updates the doc, so the mark gets flushed
                if (undoGroup.Equals(document.UndoStack.LastGroupDescriptor))
                    document.UndoStack.EndUndoGroup();
            }
        }

        public override void HandleApplyEditsError(Exception ex)
        {
        }

        public override string GetWordAtLocation(bool allowTextInComment, ref TextLocation location)
        {
            return null;
        }

        protected override void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine)
        {
        }

        protected override void OnLineFeatureClick(int line)
        {
        }

        protected override bool IsInComment(int pos)
        {
            // A position counts as inside a comment only when the closest node found there is an
            // XML comment; parse errors propagate as the editor's XmlException.
            var node = GetNodeAtPos(pos);
            return node == XmlNodeType.Comment;
        }

        /// <summary>
        /// Takes the last node, among node and its following siblings, that starts at or before the
        /// 1-based line and column. If that node is a container whose end is not before the
        /// position, it descends into the children and keeps the closest child found. Returns null
        /// when even the first sibling starts after the position. Example: with the caret inside
        /// &lt;b&gt; in &lt;a&gt;&lt;b&gt;x&lt;/b&gt;&lt;/a&gt;, the walk takes a, sees that a ends
        /// after the caret, and descends into b.
        /// </summary>
        private XNode FindClosestNodeAtPos(XNode node, int lineNum, int linePos)
        {
            XNode ans = null;
            while (node != null && IsBeforePos(node, lineNum, linePos))
            {
                // the node we found is on/before pos
                ans = node;

                // see if subtree is closer to pos
                node = node.NextNode;
                if (node == null) break;
            }

            if (ans is XContainer cont)
            {
                // we found the last node before curs, 
                // now see if it contains pos... if so
                // iterate into children to find closer
                // but only if after start and before end...

                if (IsEndBeforePos(cont, lineNum, linePos))
                    // before end
                    return ans;

                // lets see if there is a closer entry still within
                // search children
                var closeChild = FindClosestNodeAtPos(cont.FirstNode, lineNum, linePos);

                // closeChild is last node before curs 
                // that _should_ be within cont
                if (closeChild != null)
                    ans = closeChild;
            }

            return ans;
        }

        /// <summary>
        /// Reads the container through an XmlReader, counting depth on non-empty start tags, and
        /// compares the position of the end tag that brings the depth back to zero. Returns false
        /// when the reader exposes no line info, and for an empty element, whose depth never rises,
        /// so that element is treated as still open.
        /// </summary>
        private bool IsEndBeforePos(XContainer node, int lineNum, int linePos)
        {
            using (var rdr = node.CreateReader())
            {
                if (!(rdr is IXmlLineInfo li))
                    return false;

                int dp = 0;

                while (rdr.Read())
                {
                    if (rdr.NodeType == XmlNodeType.Element && !rdr.IsEmptyElement)
                    {
                        dp++;
                    }
                    else if (rdr.NodeType == XmlNodeType.EndElement)
                    {
                        if (--dp == 0)
                        {
                            return IsBeforePos(li, lineNum, linePos);
                        }
                    }
                }
            }

            return false;
        }

        private bool IsBeforePos(IXmlLineInfo li, int lineNum, int linePos)
        {
            var nodeLine = li.LineNumber;
            var nodePos = li.LinePosition;

            // definitely before if node line is less
            // or same line but pos is less
            return nodeLine < lineNum || nodeLine == lineNum && nodePos <= linePos;
        }

        private XmlNodeType GetNodeAtPos(int pos)
        {
            DocumentLine line1 = Document.GetLineByOffset(pos);

            if (line1 != null)
            {
                try
                {
                    if (_xmlDoc == null)
                    {
                        // Parsed with line info because IsBeforePos needs it, and kept until
                        // OnTextChanged clears it; a text that fails to parse fails again on each
                        // call until the text changes.
                        _xmlDoc = XDocument.Parse(Document.Text, LoadOptions.SetLineInfo);
                    }

                    int lineNum = line1.LineNumber;
                    // IXmlLineInfo columns are 1-based while document offsets are 0-based, so the
                    // first character of a line maps to column 1.
                    int posInLine = pos - line1.Offset + 1;

                    var closeNode = FindClosestNodeAtPos(_xmlDoc.Root, lineNum, posInLine);

                    if (closeNode != null)
                    {
                        return closeNode.NodeType;
                    }
                }
                catch (XmlException ex)
                {
                    // wrap in editor's exception
                    throw ToEditorXmlException(ex);
                }
            }

            // None means that no node precedes the position or that the offset has no line, which
            // every scope but Program treats as no match.
            return XmlNodeType.None;
        }

        private static XmlException ToEditorXmlException(XmlException exception)
        {
            return exception.ConvertToEditorException(0);
        }

        protected override bool IsValidMatch(IFindReplaceTextParams search, int pos)
        {
            // Program accepts every match without parsing. Each other scope parses the text and
            // accepts a position only for the node kind it stands for, and a null search or scope
            // rejects the match.
            switch (search?.ContentScope?.Scope)
            {
                case FindReplaceContentScope.MPProgram:
                    return true;

                case FindReplaceContentScope.MPCodeKeywords:
                    {
                        var xmlNode = GetNodeAtPos(pos);
                        switch (xmlNode)
                        {
                            // must be in a tag... element started or ended
                            case XmlNodeType.Element:
                            case XmlNodeType.EndElement:   // close names aren't elements
                            case XmlNodeType.Attribute:
                                return true;

                            default:
                                return false;
                        }
                    }

                case FindReplaceContentScope.MPCodeComments:
                    return GetNodeAtPos(pos) == XmlNodeType.Comment;

                case FindReplaceContentScope.MPCode:
                    return GetNodeAtPos(pos) == XmlNodeType.Text;

                default:
                    return false;
            }
        }

        // convert XmlException parse failure on scope choice into something more meaningful
        private static ApplicationException ConvertToFindReplaceApplicationException(XmlException xmlEx, FindReplaceContentScope? scope)
        {
            // was it a scope issue...
            if (scope != null && scope != FindReplaceContentScope.MPProgram)  // program is failsafe so not possibe on it
            {
                // convert scope to UI option
                var compareName = FindReplaceContentScopeEntryCollection.AllScopesXML.Scopes.FirstOrDefault(item => item.Scope == scope);
                // For a parse error under any scope but Program, the message names the chosen
                // scope and suggests the Program scope instead. The result is null when no scope
                // is given, when the scope is Program, or when the scope is not in the XML scope
                // list, and the callers then rethrow the original XmlException.
                var alternate = FindReplaceContentScopeEntryCollection.AllScopesXML.Scopes.FirstOrDefault(item => item.Scope == FindReplaceContentScope.MPProgram);

                if (compareName != null)
                {
                    return new ApplicationException(string.Format(Localizable.StrFindXmlError_OptionNotValid_Select_, xmlEx.Message, compareName.Name, alternate.Name), xmlEx);
                }
            }

            return null;
        }

        public override bool FindNext(IFindReplaceTextParams search, bool searchForward, out IFindReplaceResult result, bool wrapAround = true)
        {
            try
            {
                // An XmlException from a scope check becomes the scope message when one is
                // produced; otherwise it is rethrown unchanged.
                return base.FindNext(search, searchForward, out result);
            }
            catch (XmlException xmlEx)
            {
                var appEx = ConvertToFindReplaceApplicationException(xmlEx, search?.ContentScope?.Scope);
                if (appEx != null) throw appEx;
                throw;
            }
        }

        public override bool ReplaceNext(IFindReplaceTextParams search, bool searchForward, out IFindReplaceResult result, bool wrapAround = true)
        {
            try
            {
                // Uses the same XmlException conversion as FindNext.
                return base.ReplaceNext(search, searchForward, out result);
            }
            catch (XmlException xmlEx)
            {
                var appEx = ConvertToFindReplaceApplicationException(xmlEx, search?.ContentScope?.Scope);
                if (appEx != null) throw appEx;
                throw;
            }
        }

        public override int ReplaceAll(IFindReplaceTextParams search, System.Collections.Generic.List<IFindReplaceResult> results)
        {
            try
            {
                // Uses the same XmlException conversion as FindNext.
                return base.ReplaceAll(search, results);
            }
            catch (XmlException xmlEx)
            {
                var appEx = ConvertToFindReplaceApplicationException(xmlEx, search?.ContentScope?.Scope);
                if (appEx != null) throw appEx;
                throw;
            }
        }
    }
}
