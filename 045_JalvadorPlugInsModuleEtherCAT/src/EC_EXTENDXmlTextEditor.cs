/*
 * Shows an EtherCAT item as XML text with syntax highlighting, and is read-only unless the item
 * type allows overlays. It keeps folding in step with applied edits and can comment or uncomment
 * whole lines. To learn which kind of node lies under an offset, it parses the text into an
 * XDocument with line info and walks down to the closest node; the parse is cached until the text
 * changes. Find and replace use that node type to filter matches by scope, and they turn parse
 * errors into messages that name the chosen scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.BaseLib;
using ICSharpCode.AvalonEdit.Snippets;
using System.Xml.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT {
	public class EC_EXTENDXmlTextEditor : TextProjectItemEditorBase {

		private const string OpenTagXmlComment = "<!--";
		private const string CloseTagXmlComment = "-->";

		public override FoldingProvider FoldingProvider {
			get {
				return _foldingProvider;
			}
		}

		public EC_EXTENDXmlTextEditor()
			: base(new MPTextArea()) {
			// Falls back to the built-in XML definition when the color scheme supplies none.
			this.SyntaxHighlighting = XMLEditorColorScheme.Highlighting ?? HighlightingManager.Instance.GetDefinition("XML");
			this.IsReadOnly = !EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.CanHaveOverlays);
		}

		/// <summary>
		/// Any text edit on a tracked EC_EXTENDItem resets its main model, so the structured model
		/// is rebuilt from the new text.
		/// </summary>
		protected override void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);

			if (this.Program != null && this.TrackEditChanges) {
				EC_EXTENDItem editedItem = this.Program as EC_EXTENDItem;
				if (editedItem != null)
					editedItem.MainModel.Reset();
			}

			// Drops the cached parse so the next node lookup parses the current text.
			_xmlDoc = null;
		}

		FoldingProvider _foldingProvider;

		protected override void OnLoadContent() {
			base.OnLoadContent();
			// Removing the handler before adding it keeps repeated loads from registering it
			// twice.
			this.ControllerProxy.EditsApplied -= this.OnFoldingSectionsNeedUpdate;
			this.ControllerProxy.EditsApplied += this.OnFoldingSectionsNeedUpdate;
			// On first load the provider changes from null, so bindings are told; on later loads
			// the sections only need a refresh.
			if (_foldingProvider == null) {
				_foldingProvider = new FoldingProvider(this, new XmlFoldingStrategy());
				_foldingProvider.UpdateSections();
				NotifyPropertyChanged("FoldingProvider");
			} else
				_foldingProvider.UpdateSections();
		}

		/// <summary>
		/// Runs after edits are applied and asks for a deferred rather than immediate section
		/// update.
		/// </summary>
		private void OnFoldingSectionsNeedUpdate(object sender, EventArgs args) {
			if (_foldingProvider != null)
				_foldingProvider.DeferredUpdateSections();
		}

		/// <summary>
		/// Unhooks and disposes folding before the base unload, and announces that the provider is
		/// now null.
		/// </summary>
		protected override void OnUnloadContent() {
			this.ControllerProxy.EditsApplied -= OnFoldingSectionsNeedUpdate;
			if (_foldingProvider != null) {
				_foldingProvider.Dispose();
				_foldingProvider = null;
				NotifyPropertyChanged("FoldingProvider");
			}

			base.OnUnloadContent();
		}

		public override int MaxCharsPerLine {
			get {
				return 0;
			}
		}

		public override string SplitLongLines(string line, out int lineCount) {
			lineCount = 1;
			return line;
		}

		/// <summary>
		/// Nothing is parsed up front; node lookups parse the text on demand in GetNodeAtPos.
		/// </summary>
		public override void ParseProgram() {
		}

		// just need to comment for unmangled XML
		public void CommentProgramText(int startLine, int lineCount, bool addComment) {
			// Wraps each of lineCount lines from zero-based startLine in an XML comment, or
			// unwraps it, trimming nothing but leaving whitespace outside the markers. The loop
			// stops early at the last line. All changes form one undo group and are applied
			// together.
			const string GroupName = "groupCommentOutText";

			var doc = this.Document;
			if (doc.LineCount <= 0)
				return;

			if (startLine >= doc.LineCount || startLine < 0)
				throw new ArgumentException("startLine");

			if (lineCount > doc.LineCount || lineCount < 0)
				throw new ArgumentException("lineCount");

			// One group lets a single undo revert every line changed here.
			doc.UndoStack.StartUndoGroup(GroupName);
			try {
				var line = doc.Lines[startLine];
				while (line != null && lineCount-- > 0) {
					var text = doc.GetText(line);

					// determine where leading whitespace ends
					int lead = 0;
					// For an all-whitespace line, lead ends at text.Length.
					while (lead < text.Length && Char.IsWhiteSpace(text[lead]))
						++lead;

					// determine where trailing whitespace begins
					int tail = text.Length - 1;
					while (tail > lead && Char.IsWhiteSpace(text[tail]))
						--tail;

					if (addComment) {
						// Blank and whitespace-only lines give lead > tail (for example 0 and -1)
						// and are left as they are.
						if (lead <= tail) {
							doc.Insert(line.Offset + lead, OpenTagXmlComment);
							// The first insert shifts the text by 4, so the end goes at tail + 1 +
							// 4. For "  <a/> " the open marker goes at 2 and the close at 10,
							// giving "  <!--<a/>--> ".
							doc.Insert(line.Offset + tail + (OpenTagXmlComment.Length + 1), CloseTagXmlComment);
						}
					} else {
						// The trimmed text must be at least 7 characters, the length of "<!---->",
						// begin with "<!--" at lead and end with "-->" at tail - 2. For "
						// <!--<a/>--> ", lead is 2 and tail is 12, so both checks pass.
						if (lead <= (tail - (CloseTagXmlComment.Length - 1) - OpenTagXmlComment.Length)
							&& String.Compare(text, lead, OpenTagXmlComment, 0, OpenTagXmlComment.Length, StringComparison.Ordinal) == 0
							&& String.Compare(text, tail - (CloseTagXmlComment.Length - 1), CloseTagXmlComment, 0, CloseTagXmlComment.Length, StringComparison.Ordinal) == 0) {
							// The closing marker is removed first, so lead still points at the
							// opening marker.
							doc.Replace(line, text.Remove(tail - (CloseTagXmlComment.Length - 1), CloseTagXmlComment.Length).Remove(lead, OpenTagXmlComment.Length));
						}
					}
					line = line.NextLine;
				}
				this.ControllerProxy.ApplyEdits();
			} finally {
				// Closes the undo group only if the newest group is still the one opened here.
				var lastGroupDescriptor = doc.UndoStack.LastGroupDescriptor;
				if (lastGroupDescriptor != null) {
					if (GroupName.Equals(lastGroupDescriptor))
						doc.UndoStack.EndUndoGroup();
				}
			}
		}

		public override void HandleApplyEditsError(Exception ex) {
		}

		public override string GetWordAtLocation(bool allowTextInComment, ref TextLocation location) {
			return null;
		}

		protected override void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine) {
		}

		protected override void OnLineFeatureClick(int line) {
		}

		protected override bool IsInComment(int pos) {
			var nodeType = this.GetNodeAtPos(pos);
			return nodeType == XmlNodeType.Comment;
		}

		/// <summary>
		/// Parse of the current text with line info, or null when the text has changed since it was
		/// last parsed.
		/// </summary>
		XDocument _xmlDoc;

		/// <summary>
		/// Among node and its following siblings, picks the last one that starts at or before the
		/// position. If that node is a container whose end tag is also before the position, it is
		/// returned as is. Otherwise the search goes into its children and keeps the deepest match,
		/// so a position inside &lt;a&gt;hi&lt;/a&gt; yields the text node.
		/// </summary>
		XNode FindClosestNodeAtPos(XNode node, int lineNum, int linePos) {
			XNode result = null;

			while (node != null && IsBeforePos(node, lineNum, linePos)) {
				result = node;
				node = node.NextNode;
				if (node == null)
					break;
			}

			var container = result as XContainer;
			if (container != null) {
				if (IsEndBeforePos(container, lineNum, linePos))
					return result;

				var child = FindClosestNodeAtPos(container.FirstNode, lineNum, linePos);
				if (child != null)
					result = child;
			}

			return result;
		}

		/// <summary>
		/// Reads the container's subtree, counting depth on start and end tags. The end tag that
		/// brings depth back to 0 is its own, and its position is then compared. Self-closing
		/// elements never reach that point and give false.
		/// </summary>
		bool IsEndBeforePos(XContainer node, int lineNum, int linePos) {
			using (var reader = node.CreateReader()) {
				var liReader = reader as IXmlLineInfo;
				if (liReader == null)
					return false;
				int depth = 0;
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) ++depth;
					else if (reader.NodeType == XmlNodeType.EndElement) {
						if (--depth == 0)
							return IsBeforePos(liReader, lineNum, linePos);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Line and column are both 1-based. The result is true when the node begins on an earlier
		/// line, or on the same line at or before the column.
		/// </summary>
		bool IsBeforePos(IXmlLineInfo li, int lineNum, int linePos) {
			int line = li.LineNumber;
			int pos = li.LinePosition;
			return line < lineNum || line == lineNum && pos <= linePos;
		}

		/// <summary>
		/// Turns an offset into a 1-based line and column; offset 25 on a line that starts at 20
		/// gives column 6. It parses only when there is no cached document, and returns None when
		/// no node is found. Parse errors are converted for the editor.
		/// </summary>
		private XmlNodeType GetNodeAtPos(int pos) {
			var line = this.Document.GetLineByOffset(pos);
			if (line != null) {
				try {
					if (_xmlDoc == null)
						_xmlDoc = XDocument.Parse(this.Document.Text, LoadOptions.SetLineInfo);

					int lineNum = line.LineNumber;
					int linePos = (pos - line.Offset) + 1;
					var xNode = FindClosestNodeAtPos(_xmlDoc.Root, lineNum, linePos);
					if (xNode != null)
						return xNode.NodeType;
				} catch (XmlException ex) {
					throw ToEditorXmlException(ex);
				}
			}
			return XmlNodeType.None;
		}

		private static XmlException ToEditorXmlException(XmlException exception) {
			return XmlExtensions.ConvertToEditorException(exception, 0);
		}

		/// <summary>
		/// A null search or scope matches none of the branches and gives false.
		/// </summary>
		protected override bool IsValidMatch(IFindReplaceTextParams search, int pos) {
			var scope = search?.ContentScope?.Scope;
			if (scope == FindReplaceContentScope.AllText)
				return true;

			if (scope == FindReplaceContentScope.XmlElements) {
				var nodeType = this.GetNodeAtPos(pos);
				switch (nodeType) {
					case XmlNodeType.Element:
					case XmlNodeType.EndElement:
					case XmlNodeType.Attribute:
						return true;
				}
				return false;
			}

			if (scope == FindReplaceContentScope.XmlComments) {
				var nodeType = this.GetNodeAtPos(pos);
				return nodeType == XmlNodeType.Comment;
			}

			if (scope == FindReplaceContentScope.XmlData) {
				var nodeType = this.GetNodeAtPos(pos);
				return nodeType == XmlNodeType.Text;
			}

			return false;
		}

		/// <summary>
		/// Only for a scope other than AllText that is listed among the XML scopes does this build
		/// a message naming that scope and the AllText scope. Otherwise it returns null and the
		/// caller rethrows the parse error.
		/// </summary>
		private static ApplicationException ConvertToFindReplaceApplicationException(XmlException xmlEx, FindReplaceContentScope? scope) {
			if (scope != null && scope != FindReplaceContentScope.AllText) {
				var specificScopeEntry = FindReplaceContentScopeEntryCollection.AllScopesXML.Scopes.FirstOrDefault(item => item.Scope == scope.Value);
				var allTextEntry = FindReplaceContentScopeEntryCollection.AllScopesXML.Scopes.FirstOrDefault(item => item.Scope == FindReplaceContentScope.AllText);
				if (specificScopeEntry != null)
					return new ApplicationException(String.Format(ModuleEtherCAT.Properties.Localizable.StrFindXmlError_OptionNotValid_Select_, xmlEx.Message, specificScopeEntry.Name, allTextEntry.Name), xmlEx);
			}

			return null;
		}

		/// <summary>
		/// A parse error raised by node lookup during a scoped search becomes an explanatory
		/// ApplicationException; other XmlExceptions are rethrown with their stack kept.
		/// </summary>
		public override bool FindNext(IFindReplaceTextParams search, bool searchForward, out IFindReplaceResult result, bool wrapAround = true) {
			try {
				return base.FindNext(search, searchForward, out result, true);
			} catch (XmlException ex) {
				var exFR = ConvertToFindReplaceApplicationException(ex, search?.ContentScope?.Scope);
				if (exFR != null)
					throw exFR;
				throw;
			}
		}

		public override bool ReplaceNext(IFindReplaceTextParams search, bool searchForward, out IFindReplaceResult result, bool wrapAround = true) {
			try {
				return base.ReplaceNext(search, searchForward, out result, true);
			} catch (XmlException ex) {
				var exFR = ConvertToFindReplaceApplicationException(ex, search?.ContentScope?.Scope);
				if (exFR != null)
					throw exFR;
				throw;
			}
		}

		public override int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results) {
			try {
				return base.ReplaceAll(search, results);
			} catch (XmlException ex) {
				var exFR = ConvertToFindReplaceApplicationException(ex, search?.ContentScope?.Scope);
				if (exFR != null)
					throw exFR;
				throw;
			}
		}
	}
}
