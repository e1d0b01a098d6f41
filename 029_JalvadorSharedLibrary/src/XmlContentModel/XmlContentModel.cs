/*
 * Keeps an XML document in memory next to a tree of entry objects and lets those entries edit the
 * document so it can be written back out. Loading parses with line information, switches undo
 * recording off, resets the model and hands the document to ParseContents, then clears the
 * modified flag and the undo stack. Each entry binds to at most one XElement and annotates that
 * element with itself, so GetEntry and FindEntryOnLine can map nodes and editor lines back to
 * entries. Edits run as undo actions that change both the XML and the entry collections and mark
 * the model modified. Save asks StoreContents for the document and writes it indented.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using Jalvador.BaseLib;

using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.XmlContentModel
{
	// 
	// The motivation for this model is to represent XML configuration data in such a way that it can be used to maintain the model dynamically.
	// i.e. Simple operations must be provided that allow a user (human or program) to modify it and then reserialize it back to file.
	//
	// To achieve this, the model: 
	// - Provides an abstract representation of all interesting values in the configuration
	// - Has a collector of information from the file it was loaded from
	// - Provides a method for serializing itself to file
	//
	// Because it is an abstract representation, the model can contain useful meta-data/supporting values about each of its entries.
	//
	// By default the model is generated in such a way that, when it is serialized back to file, if unchanged and the underlying schema is unchanged the result should be the same as the underlying file.
	//
	// All files in the folder consitute a single set of classes in a single name-space. This library is dedicated to this implementation.
	//
	public abstract partial class XmlContentModel<TContentModel> : NotifyPropertyChangedBase where TContentModel : XmlContentModel<TContentModel>
	{
		/// <summary>
		/// Element names of the Name and Index child entries that the named and indexed entry
		/// classes below create and count as known elements.
		/// </summary>
		public const string _keyName = "Name";
		public const string _keyIndex = "Index";

		/// <summary>
		/// Records every action passed through AddUndoActionAndExecute; Load, LoadText and Reset
		/// switch recording off while they rebuild and then clear it.
		/// </summary>
		private readonly UndoStack _undoStack = new UndoStack();

		/// <summary>
		/// The document the entries are bound to; null before loading and after Reset.
		/// </summary>
		private XDocument _rawXML;

		private bool _isLoaded;
		private bool _isModified;
		private bool _isEditing;

		public abstract bool HasUnknownContent();
		public abstract bool HasUnknownContentInside();

		public XDocument RawXML => _rawXML;
		public UndoStack UndoStack => _undoStack;

		public bool IsLoaded
		{
			get => _isLoaded;
			set
			{
				if (_isLoaded != value)
				{
					_isLoaded = value;
					NotifyPropertyChanged(nameof(IsLoaded));
				}
			}
		}

		/// <summary>
		/// Only the model and its subclasses set this directly; outside code marks changes through
		/// SetModified, which also raises ModelChanged.
		/// </summary>
		public bool IsModified
		{
			get => _isModified;
			protected set
			{
				if (_isModified != value)
				{
					_isModified = value;
					NotifyPropertyChanged(nameof(IsModified));
				}
			}
		}

		public bool IsEditing
		{
			get => _isEditing;
			set
			{
				if (_isEditing != value)
				{
					_isEditing = value;
					NotifyPropertyChanged(nameof(IsEditing));
				}
			}
		}

		/// <summary>
		/// Raised by each SetModified call, including SetModified(false) at the end of loading and
		/// resetting, whether or not IsModified actually changed.
		/// </summary>
		public event EventHandler ModelChanged;

		/// <summary>
		/// A parse failure is rethrown as ApplicationException with a localized prefix, and the
		/// model is left as it was because nothing is reset until parsing succeeds. Line
		/// information is kept so FindEntryOnLine and GetEntryPos can use real positions.
		/// </summary>
		public void LoadText(string text)
		{
			XDocument xDoc;

			try
			{
				xDoc = XDocument.Parse(text, LoadOptions.SetLineInfo);
			}
			catch (System.Xml.XmlException xmlEx)
			{
				throw new ApplicationException(Localizable.StrErrorReadingXMLContents_ + xmlEx.Message, xmlEx);
			}

			// With recording off, building the entries is not undoable; clearing the stack
			// afterwards makes the freshly loaded state the point undo cannot go past.
			_undoStack.IsCollecting = false;

			ResetContents();
			ParseContents(xDoc);
			// Binding entries during parsing can call SetModified (ValueEntry.SetRawXML does), so
			// the flag is cleared only after ParseContents has run.
			SetModified(false);

			_undoStack.IsCollecting = true;
			_undoStack.Clear();

			IsLoaded = true;
		}

		/// <summary>
		/// Same sequence as LoadText but reading a file; file and XML exceptions propagate
		/// unwrapped.
		/// </summary>
		public virtual void Load(string path)
		{
			XDocument xDoc;

			using (System.IO.FileStream infile = System.IO.File.OpenRead(path))
			{
				xDoc = XDocument.Load(infile, LoadOptions.SetLineInfo);
			}

			_undoStack.IsCollecting = false;

			ResetContents();
			ParseContents(xDoc);
			SetModified(false);

			_undoStack.IsCollecting = true;
			_undoStack.Clear();

			IsLoaded = true;
		}

		public void Reset()
		{
			_undoStack.IsCollecting = false;

			ResetContents();
			SetModified(false);

			_undoStack.IsCollecting = true;
			_undoStack.Clear();

			IsLoaded = false;
		}

		/// <summary>
		/// The base versions of these three hooks only clear, keep and return _rawXML; derived
		/// models build and drop their entries here.
		/// </summary>
		protected virtual void ResetContents()
		{
			_rawXML = null;
		}

		protected virtual void ParseContents(XDocument rawXML)
		{
			_rawXML = rawXML;
		}

		protected virtual XDocument StoreContents()
		{
			return _rawXML;
		}

		/// <summary>
		/// Wraps an undo callback and a redo callback into a SimpleUndoAction; the redo callback
		/// runs at once with true.
		/// </summary>
		public void AddSimpleUndoActionAndExecute(string actionName, Action undoAction, Action<bool> redoAction)
		{
			AddUndoActionAndExecute(new SimpleUndoAction(this, actionName, undoAction, redoAction));
		}

		/// <summary>
		/// The action is pushed onto the stack first and then run once through Do; a null action is
		/// ignored.
		/// </summary>
		public void AddUndoActionAndExecute(UndoAction action)
		{
			if (action != null)
			{
				_undoStack.AddAction(action);
				action.Do();
			}
		}

		/// <summary>
		/// Nothing is written while unmodified, so an unchanged model leaves the file as it is.
		/// FileMode.Create truncates an existing file.
		/// </summary>
		public virtual void Save(string path)
		{
			if (IsModified)
			{
				using (System.IO.FileStream fs = System.IO.File.Open(path, System.IO.FileMode.Create))
				{
					// Indent width comes from the editor settings; the declaration is written only
					// if the current document has one, and a null document counts as having none.
					var settings = new System.Xml.XmlWriterSettings
					{
						Indent = true,
						IndentChars = new string(' ', EditorSettings.Default.XmlIndentSize),
						OmitXmlDeclaration = _rawXML?.Declaration == null,
					};

					using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(fs, settings))
					{
						// The document returned by StoreContents replaces _rawXML and is what gets
						// written.
						_rawXML = StoreContents();
						_rawXML.Save(writer);
					}
				}
				IsModified = false;
			}
		}

		/// <summary>
		/// Writes the current _rawXML as it is, without calling StoreContents, and clears the
		/// modified flag before writing.
		/// </summary>
		public string SaveText()
		{
			IsModified = false;

			var settings = new System.Xml.XmlWriterSettings
			{
				Indent = true,
				IndentChars = new string(' ', EditorSettings.Default.XmlIndentSize),
				OmitXmlDeclaration = _rawXML.Declaration == null,
			};

			var sb = new System.Text.StringBuilder();
			using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, settings))
			{
				_rawXML.Save(writer);
			}

			return sb.ToString();
		}

		public void SetModified()
		{
			SetModified(true);
		}

		protected void SetModified(bool changed)
		{
			IsModified = changed;
			ModelChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Lookup order: the node's own annotation; for a comment, the entry of the first
		/// non-comment node after its run of comments, so a comment block belongs to the element
		/// below it; then the nearest annotated ancestor. Example: in
		/// &lt;!--a--&gt;&lt;!--b--&gt;&lt;Item/&gt;, both comments resolve to Item's entry.
		/// </summary>
		public EntryBase GetEntry(XObject xObj)
		{
			if (xObj == null) return null;
			EntryBase modelEntry = xObj.Annotation<EntryBase>();
			if (modelEntry != null) return modelEntry;

			if (xObj is XComment xComment)
			{
				XComment nextXComment;
				while ((nextXComment = xComment.NextNode as XComment) != null)
				{
					xComment = nextXComment;
				}
				if (xComment.NextNode != null)
				{
					modelEntry = GetEntry(xComment.NextNode);
					if (modelEntry != null) return modelEntry;
				}
			}
			for (XElement xParent = xObj.Parent; xParent != null; xParent = xParent.Parent)
			{
				modelEntry = xParent.Annotation<EntryBase>();
				if (modelEntry != null) return modelEntry;
			}
			return null;
		}

		public EntryBase FindEntryOnLine(int line)
		{
			if (_rawXML == null) return null;
			IXmlLineInfo docLI = _rawXML;

			EntryBase entry = null;
			if (docLI.HasLineInfo())
			{
				foreach (XNode n2 in _rawXML.DescendantNodes())
				{
					IXmlLineInfo xli = n2;
					if (!xli.HasLineInfo() || xli.LineNumber < line + 1) continue;

					entry = GetEntry(n2);
					break;
				}
			}
			if (entry == null)
			{
				int start = _rawXML.Declaration != null ? 1 : 0;
				if (line > start)
				{
					FindSubEntryOnLineFromXNode(ref start, line, _rawXML.Root, out entry);
				}
			}
			// When nothing more specific is found, the root element's entry is returned.
			return entry ?? _rawXML.Root.Annotation<EntryBase>();
		}
		private bool FindSubEntryOnLineFromXNode(ref int start, int line, XNode node, out EntryBase entry)
		{
			if (start == line)
			{
				entry = node.Annotation<EntryBase>();
				return true;
			}
			int numLines = node.SafeCalcNumLines();
			if (numLines > 1 && start < line && line < start + numLines)
			{
				if (node is XContainer container)
				{
					// The opening tag takes one line before the children.
					++start;
					for (XNode child = container.FirstNode; child != null; child = child.NextNode)
					{
						if (FindSubEntryOnLineFromXNode(ref start, line, child, out EntryBase subEntry))
						{
							entry = subEntry ?? node.Annotation<EntryBase>();
							return true;
						}
					}
					// The closing tag takes one line after the children.
					++start;
				}
				else
				{
					// A multi-line node that is not a container is skipped as a whole.
					start += numLines;
				}
			}
			else
			{
				start += numLines;
			}
			entry = null;
			return false;
		}

		#region Entry Definition

		/// <summary>
		/// Wraps at most one XElement, which stays null when the configuration leaves that value
		/// out. _parent and _prev are kept so a missing element can be created later in the right
		/// place: _prev links back through earlier sibling entries.
		/// </summary>
		public abstract class EntryBase : NotifyPropertyChangedBase
		{
			private XElement _rawXML;

			private string _title;
			private bool _isExpanded = false;

			private EntryBase _parent;
			private EntryBase _prev;

			public string EntryKey { get; }
			public TContentModel Model { get; }

			public XElement RawXML => _rawXML;
			public bool HasRawXML => _rawXML != null;

			public string Title
			{
				get => _title;
				protected set
				{
					if (_title != value)
					{
						_title = value;
						NotifyPropertyChanged(nameof(Title));
					}
				}
			}
			public bool IsExpanded
			{
				get => _isExpanded;
				set
				{
					if (_isExpanded != value)
					{
						_isExpanded = value;
						NotifyPropertyChanged(nameof(IsExpanded));
					}
				}
			}

			public event EventHandler RawXMLChanged;

			public EntryBase(TContentModel model, EntryBase parent, EntryBase prev, string entryKey)
			{
				Model = model ?? throw new ArgumentNullException(nameof(model));
				EntryKey = entryKey ?? throw new ArgumentNullException(nameof(entryKey));
				_parent = parent;
				_prev = prev;
			}
			public void SetPrev(EntryBase prev)
			{
				_prev = prev;
			}
			/// <summary>
			/// Moves the EntryBase annotation from the old element to the new one so GetEntry finds
			/// this entry from its element. The notifications and RawXMLChanged fire only when the
			/// element really changes.
			/// </summary>
			public virtual void SetRawXML(XElement rawXML)
			{
				if (_rawXML != rawXML)
				{
					_rawXML?.RemoveAnnotations<EntryBase>();
					_rawXML = rawXML;
					if (_rawXML != null && _rawXML.Annotation<EntryBase>() != this)
						_rawXML.AddAnnotation(this);
					NotifyPropertyChanged(nameof(RawXML));
					NotifyPropertyChanged(nameof(HasRawXML));
					RawXMLChanged?.Invoke(this, EventArgs.Empty);
				}
			}
			/// <summary>
			/// Skips earlier siblings that have no element yet, so a new element is placed right
			/// after the nearest one that exists. Example: with the prev chain C to B to A and only
			/// A bound, this returns A's element.
			/// </summary>
			protected XElement GetPrevRawXML()
			{
				for (EntryBase p = _prev; p != null; p = p._prev)
				{
					if (p._rawXML != null)
						return p._rawXML;
				}
				return null;
			}

			/// <summary>
			/// The base IsKnownElement and IsKnownAttribute return false, so any child element or
			/// attribute counts as unknown unless a subclass lists it. An entry with no element has
			/// no unknown content.
			/// </summary>
			public bool HasUnknownContent()
			{
				return _rawXML != null
					&& (_rawXML.HasElements && !_rawXML.Elements().All(e => IsKnownElement(e.Name.LocalName))
					 || _rawXML.HasAttributes && !_rawXML.Attributes().All(a => IsKnownAttribute(a.Name.LocalName))
					);
			}
			public virtual bool HasUnknownContentInside()
			{
				return HasUnknownContent();
			}

			public virtual bool IsKnownAttribute(string name)
			{
				return false;
			}
			public virtual bool IsKnownElement(string name)
			{
				return false;
			}

			/// <summary>
			/// Returns (line, column), both zero-based. Without line information the line is
			/// computed and the column is depth times the indent size, matching how Save indents;
			/// depth 2 with indent 4 gives column 8.
			/// </summary>
			public Tuple<int, int> GetEntryPos()
			{
				IXmlLineInfo li = _rawXML;
				return li == null || !li.HasLineInfo()
					?
					new Tuple<int, int>(_rawXML.SafeCalcLineNum(), _rawXML.SafeCalcDepth() * EditorSettings.Default.XmlIndentSize)
					:
					new Tuple<int, int>(li.LineNumber - 1, li.LinePosition - 1);
			}
			public int GetLineNum()
			{
				IXmlLineInfo li = _rawXML;
				return li == null || !li.HasLineInfo()
					?
					_rawXML.SafeCalcLineNum()
					:
					li.LineNumber - 1;
			}

			/// <summary>
			/// Only the node directly before the element is checked.
			/// </summary>
			public bool HasComments => _rawXML?.PreviousNode is XComment;

			public System.Collections.Generic.IEnumerable<XComment> Comments
			{
				get
				{
					if (_rawXML != null)
					{
						for (XComment xFirstComment = _rawXML.GetFirstCommentBeforeMe(out _); xFirstComment != null; xFirstComment = xFirstComment.NextNode as XComment)
						{
							yield return xFirstComment;
						}
					}
				}
			}

			/// <summary>
			/// Joins the comment block above the element with CRLF; null when there is no element
			/// or no comment.
			/// </summary>
			public string CommentsAsText
			{
				get
				{
					if (_rawXML == null)
						return null;

					XComment xFirstComment = _rawXML.GetFirstCommentBeforeMe(out int start);
					if (xFirstComment != null)
					{
						var commentBuilder = new System.Text.StringBuilder(xFirstComment.Value, start);
						while ((xFirstComment = xFirstComment.NextNode as XComment) != null)
						{
							commentBuilder.Append("\r\n");
							commentBuilder.Append(xFirstComment.Value);
						}
						return commentBuilder.ToString();
					}
					return null;
				}
			}
			public void ClearComments()
			{
				if (_rawXML == null)
					return;

				bool found = false;
				// The next comment is taken before Remove: a removed node has no NextNode.
				for (XComment xFirstComment = _rawXML.GetFirstCommentBeforeMe(out _), xNext; xFirstComment != null; xFirstComment = xNext)
				{
					xNext = xFirstComment.NextNode as XComment;
					xFirstComment.Remove();
					found = true;
				}
				// Notifications are raised only when at least one comment was removed.
				if (found)
				{
					NotifyPropertyChanged(nameof(HasComments));
					NotifyPropertyChanged(nameof(Comments));
					NotifyPropertyChanged(nameof(CommentsAsText));
				}
			}
			/// <summary>
			/// The comment is inserted directly before the element, so it ends up after any
			/// existing comments and comes last in Comments and CommentsAsText.
			/// </summary>
			public void AddComment(string commentText)
			{
				if (_rawXML == null)
					return;

				bool oldHasComments = HasComments;
				_rawXML.AddBeforeSelf(new XComment(commentText));
				if (!oldHasComments)
					NotifyPropertyChanged(nameof(HasComments));
				NotifyPropertyChanged(nameof(Comments));
				NotifyPropertyChanged(nameof(CommentsAsText));
			}

			public abstract void ValidateContent(System.Collections.Generic.List<Interfaces.ICompileCheckEntry> validationProblems);

			public abstract void Remove();

			/// <summary>
			/// Creates the missing element of an entry together with the elements of any ancestors
			/// that also lack one, working from the innermost outwards, each new element becoming
			/// the content of the next. Example: for value v in container C, where neither C nor
			/// the value has an element but C's parent P does, Do builds an element holding v, then
			/// a C element holding it, and attaches that C element to P.
			/// </summary>
			protected class RecursiveCreateRawXMLUndoAction : UndoAction
			{
				private EntryBase _entry;
				private System.Collections.Generic.List<XElement> _newXMLs;
				private object _initValue;

				public RecursiveCreateRawXMLUndoAction(EntryBase entry, string actionTitle, object initValue)
					: base(actionTitle)
				{
					_entry = entry ?? throw new ArgumentNullException(nameof(entry));
					_initValue = initValue;
					// Counts the entries Do will create elements for, which sets the list's
					// capacity.
					int count = 0;
					for (EntryBase e = _entry; e != null && e.RawXML == null; e = e._parent)
					{
						++count;
					}
					_newXMLs = new System.Collections.Generic.List<XElement>(count);
				}

				public override void Do()
				{
					object value = _initValue;
					for (EntryBase e = _entry; e != null && e.RawXML == null; e = e._parent)
					{
						XElement newXML = new XElement(e.EntryKey, value);
						_newXMLs.Add(newXML);

						// The element just built becomes the content of the next ancestor's new
						// element.
						value = newXML;

						XElement prevXML = e.GetPrevRawXML();
						if (prevXML != null)
						{
							prevXML.AddAfterSelf(newXML);
						}
						else if (e._parent != null && e._parent._rawXML != null)
						{
							// hierarchy
							//   parent
							//     child1 <- prev
							//     new
							//     child2
							// BUT, if there was an entry between that was not directly added (e.g. collection of "Boxes", but no "Box")
							//   parent
							//     subentry
							//       child1
							//     child2 <- added here, need to fix-up later 
							e._parent._rawXML.AddFirst(newXML);
						}

						e.SetRawXML(newXML);
					}
				}

				/// <summary>
				/// Undo also detached each inner element from its created ancestor, so the third
				/// branch puts it back into the next outer element in _newXMLs, rebuilding the
				/// chain in the order Do recorded.
				/// </summary>
				public override void Redo()
				{
					EntryBase e = _entry;
					int i = 0;
					for (; e != null && e._rawXML == null; e = e._parent)
					{
						XElement newXML = _newXMLs[i];
						XElement prevXML = e.GetPrevRawXML();
						if (prevXML != null)
						{
							prevXML.AddAfterSelf(newXML);
						}
						else if (e._parent != null && e._parent._rawXML != null)
						{
							// hierarchy
							//   parent
							//     child1 <- prev
							//     new
							//     child2
							// BUT, if there was an entry between that was not directly added (e.g. collection of "Boxes", but no "Box")
							//   parent
							//     subentry
							//       child1
							//     child2 <- added here, need to fix-up later 
							e._parent._rawXML.AddFirst(newXML);
						}
						else if (i + 1 < _newXMLs.Count)
						{
							_newXMLs[i + 1].AddFirst(newXML);
						}
						e.SetRawXML(newXML);

						++i;
					}
				}

				/// <summary>
				/// Removes the created elements innermost first and unbinds as many entries,
				/// walking up the parents.
				/// </summary>
				public override void Undo()
				{
					EntryBase e = _entry;
					foreach (XElement newXML in _newXMLs)
					{
						newXML.Remove();
						e.SetRawXML(null);
						e = e._parent;
					}
				}
			}
		}

		#endregion

		#region Raw XML

		public abstract partial class ContainedEntry<TContainerEntry, TMyEntry> : EntryBase, ISimilar<TMyEntry>
			where TContainerEntry : EntryBase
			where TMyEntry : ContainedEntry<TContainerEntry, TMyEntry>
		{
			private int _order;

			public TContainerEntry Container { get; }
			/// <summary>
			/// Position among the container's sub entries, renumbered by FixSubEntryOrder.
			/// </summary>
			public int Order
			{
				get => _order;
				set
				{
					if (_order != value)
					{
						_order = value;
						NotifyPropertyChanged(nameof(Order));
					}
				}
			}

			/// <summary>
			/// Binds to the first child of the container's element named EntryKey, or to null when
			/// the container has no element or no such child.
			/// </summary>
			public void GetRawXMLFromParent()
			{
				SetRawXML(Container.RawXML?.Element(EntryKey));
			}

			/// <summary>
			/// Here similarity only requires that neither side has unknown content; subclasses add
			/// their own comparisons.
			/// </summary>
			public virtual bool IsSimilar(TMyEntry other)
			{
				return !HasUnknownContent() && other != null && !other.HasUnknownContent();
			}

			private void OnContainer_RawXMLChanged(object sender, EventArgs e)
			{
				GetRawXMLFromParent();
			}
		}
		/// <summary>
		/// A text value held in one element; a missing element means a null value.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("{Value}")]
		public class ValueEntry<TContainerEntry> : ContainedEntry<TContainerEntry, ValueEntry<TContainerEntry>>, IValueEntry
			where TContainerEntry : EntryBase
		{
			private readonly Action<string, string> _valueChangedAction;

			EntryBase IValueEntry.Container => Container;

			/// <summary>
			/// Whether a Title the entry has stands in for its element name where the entry is
			/// shown; true unless the owner says otherwise (a list's repeated elements, say, are
			/// known by their element name).
			/// </summary>
			public bool TitleIsAlternative { get; set; } = true;

			public virtual string Value
			{
				// XElement.Value joins all text inside the element, nested text included.
				get => RawXML?.Value;
				set
				{
					XElement rawXML = RawXML;
					// Because this is true, an empty string is handled like null and removes the
					// element.
					const bool emptyIsNull = true;

					string undoActionName = string.Format(Localizable.StrModify_0_1_, Container.EntryKey, EntryKey);
					if (rawXML != null)
					{
						string oldValue = rawXML.Value;
						if (oldValue != value)
						{
							{
								// Example: setting "" on <Count>5</Count> removes the element;
								// undo reinserts it before its old next sibling, or appends it to
								// the container when it was last, restoring "5".
								if (value == null || (emptyIsNull && string.IsNullOrEmpty(value)))
								{
									XNode nextNode = rawXML.NextNode;
									Model.AddSimpleUndoActionAndExecute(
										undoActionName,
										() =>
										{
											if (nextNode != null)
												nextNode.AddBeforeSelf(rawXML);
											else
												Container.RawXML?.Add(rawXML);

											base.SetRawXML(rawXML);

											NotifyValueChangedAndSetModifiedWithPostAction(null, oldValue);
										},
										first =>
										{
											if (rawXML.Parent != null)
												rawXML.Remove();

											base.SetRawXML(null);

											NotifyValueChangedAndSetModifiedWithPostAction(oldValue, null);
										}
									);
								}
								else
								{
									Model.AddSimpleUndoActionAndExecute(
										undoActionName,
										() =>
										{
											// A lone text node is updated in place; other content
											// is replaced by a single text node.
											if (rawXML.FirstNode is XText xText && rawXML.FirstNode == rawXML.LastNode)
												xText.Value = oldValue;
											else
												rawXML.ReplaceAll(oldValue);

											NotifyValueChangedAndSetModifiedWithPostAction(value, oldValue);
										},
										first =>
										{
											if (rawXML.FirstNode is XText xText && rawXML.FirstNode == rawXML.LastNode)
												xText.Value = value;
											else
												rawXML.ReplaceAll(value);

											NotifyValueChangedAndSetModifiedWithPostAction(oldValue, value);
										}
									);
								}
							}
						}
					}
					else
					{
						// With no element yet, one is created together with any missing ancestors;
						// null or empty does nothing.
						if (value != null && (!emptyIsNull || !string.IsNullOrEmpty(value)))
							Model.AddUndoActionAndExecute(new RecursiveCreateRawXMLUndoAction(this, undoActionName, value));
					}
				}
			}

			/// <summary>
			/// valueChangedAction receives the old and the new value after each change, including
			/// undo, redo and rebinding.
			/// </summary>
			public ValueEntry(TContainerEntry container, EntryBase prev, string entryKey, Action<string, string> valueChangedAction = null, bool singleEntry = true)
				: base(container, prev, entryKey, singleEntry)
			{
				_valueChangedAction = valueChangedAction;
			}

			/// <summary>
			/// Reports the value change and marks the model modified even when the element is only
			/// rebound.
			/// </summary>
			public override void SetRawXML(XElement rawXML)
			{
				string prevValue = Value;
				base.SetRawXML(rawXML);
				string nextValue = Value;
				NotifyValueChangedAndSetModifiedWithPostAction(prevValue, nextValue);
			}

			protected virtual void NotifyValueChangedAndSetModifiedWithPostAction(string oldValue, string newValue)
			{
				NotifyPropertyChanged(nameof(Value));

				_valueChangedAction?.Invoke(oldValue, newValue);

				Model.SetModified();
			}

			public override void ValidateContent(System.Collections.Generic.List<Interfaces.ICompileCheckEntry> validationProblems)
			{
			}

			/// <summary>
			/// Undo appends the element at the end of the container's element rather than at its
			/// old place; an entry without an element does nothing.
			/// </summary>
			public override void Remove()
			{
				XElement rawXML = RawXML;
				string value = Value;
				if (rawXML != null)
				{
					Model.AddSimpleUndoActionAndExecute(
						Localizable.StrRemoveValue,
						() =>
						{
							Container.RawXML?.Add(rawXML);

							base.SetRawXML(rawXML);

							NotifyValueChangedAndSetModifiedWithPostAction(null, value);
						},
						first =>
						{
							if (rawXML.Parent != null)
								rawXML.Remove();

							base.SetRawXML(null);

							NotifyValueChangedAndSetModifiedWithPostAction(value, null);
						}
					);
				}
			}

			/// <summary>
			/// Compares values only, ignoring case; two missing values are equal, and the
			/// unknown-content check of the base is not applied.
			/// </summary>
			public override bool IsSimilar(ValueEntry<TContainerEntry> other)
			{
				return IsSimilar<TContainerEntry>(other);
			}
			public bool IsSimilar<TOtherContainer>(ValueEntry<TOtherContainer> other)
				where TOtherContainer : EntryBase
            {
				return string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
			}
		}
		public class IntValueEntry<TContainerEntry> : ValueEntry<TContainerEntry>, IIntValueEntry
			where TContainerEntry : EntryBase
		{
			/// <summary>
			/// Null when the element is missing or its text is not an int; setting null removes the
			/// element through Value.
			/// </summary>
			public int? IntValue
			{
				get
				{
					string value = Value;
					return value != null && int.TryParse(value, out int i) ? i as int? : null;
				}
				set => Value = value.HasValue ? value.ToString() : null;
			}

			public IntValueEntry(TContainerEntry container, EntryBase prev, string entryKey, Action<string, string> onValueChanged = null)
				: base(container, prev, entryKey, onValueChanged)
			{
			}

			/// <summary>
			/// Raises the change for IntValue as well, since it is derived from Value.
			/// </summary>
			protected override void NotifyValueChangedAndSetModifiedWithPostAction(string oldValue, string newValue)
			{
				base.NotifyValueChangedAndSetModifiedWithPostAction(oldValue, newValue);
				NotifyPropertyChanged(nameof(IntValue));
			}
		}

		/// <summary>
		/// Keeps the entries that refer to this one, filled by callers through AddUser and
		/// RemoveUser.
		/// </summary>
		public abstract class EntryWithUsers<TContainerEntry, TMyEntry, TUserEntry> : ContainedEntry<TContainerEntry, TMyEntry>
			where TContainerEntry : EntryBase
			where TMyEntry : EntryWithUsers<TContainerEntry, TMyEntry, TUserEntry>
			where TUserEntry : EntryBase
		{
			private ObservableCollectionEx<TUserEntry> _users = new ObservableCollectionEx<TUserEntry>();

			public System.Collections.Generic.IReadOnlyList<TUserEntry> Users => _users;

			public EntryWithUsers(TContainerEntry container, EntryBase prev, string entryKey, bool isSingleChild)
				: base(container, prev, entryKey, isSingleChild)
			{
			}

			public void AddUser(TUserEntry user)
			{
				_users.Add(user);
			}
			public void RemoveUser(TUserEntry u)
			{
				_users.Remove(u);
			}
		}

		public interface IFindSubEntry<T>
		{
			T FindSubEntry(Func<T, bool> filter);
		}

		public abstract partial class EntryWithSubEntries<TContainerEntry, TMyEntry, TSubEntry, TUserEntry> : 
			EntryWithUsers<TContainerEntry, TMyEntry, TUserEntry>,
			IFindSubEntry<EntryBase>
			where TContainerEntry : EntryBase
			where TMyEntry : EntryWithSubEntries<TContainerEntry, TMyEntry, TSubEntry, TUserEntry>
			where TSubEntry : ContainedEntry<TMyEntry, TSubEntry>
			where TUserEntry : EntryBase
		{
			protected ObservableCollectionEx<TSubEntry> _entries;
			private TSubEntry _selected;
			private string _toolTipText;

			/// <summary>
			/// While true, list and sub-entry changes do not rebuild ToolTipText; the code that
			/// sets it can call UpdateToolTipText once afterwards.
			/// </summary>
			protected bool _toolTipTextUpdateLock;

			public string SubEntryKey { get; }
			public System.Collections.Generic.IReadOnlyList<TSubEntry> Entries => _entries;

			/// <summary>
			/// UpdateIsExpanded runs even when the value is unchanged, so only the selected entry
			/// stays expanded; null collapses them all.
			/// </summary>
			public TSubEntry Selected
			{
				get => _selected;
				set
				{
					if (_selected != value)
					{
						_selected = value;
						NotifyPropertyChanged(nameof(Selected));
					}
					UpdateIsExpanded(value);
				}
			}

			public string ToolTipText
			{
				get => _toolTipText;
				private set
				{
					if (_toolTipText != value)
					{
						_toolTipText = value;
						NotifyPropertyChanged(nameof(ToolTipText));
					}
				}
			}

			/// <summary>
			/// Sub entries are rebuilt from the direct children named SubEntryKey in document order
			/// and numbered 0 to n-1; other children are left to other entries. The selection is
			/// cleared.
			/// </summary>
			public override void SetRawXML(XElement rawXML)
			{
				base.SetRawXML(rawXML);
				ClearSubEntries();

				if (rawXML != null)
				{
					foreach (XElement subEntryXML in rawXML.Elements(SubEntryKey))
					{
						TSubEntry subEntry = CreateSubEntry();
						subEntry.SetRawXML(subEntryXML);
						_entries.Add(subEntry);
					}
					FixSubEntryOrder();
				}
			}
			public virtual void ClearSubEntries()
			{
				_entries.Clear();
				Selected = null;
			}
			public void FixSubEntryOrder()
			{
				int i = 0;
				foreach (TSubEntry entry in _entries)
					entry.Order = i++;
			}

			/// <summary>
			/// Children named SubEntryKey are represented by sub entries and so are known.
			/// </summary>
			public override bool IsKnownElement(string name)
			{
				return base.IsKnownElement(name) || name == SubEntryKey;
			}
			/// <summary>
			/// True when this element or any sub entry, at any depth, has unknown content.
			/// </summary>
			public override bool HasUnknownContentInside()
			{
				return base.HasUnknownContentInside()
					|| Entries.Any(e => e.HasUnknownContentInside());
			}

			/// <summary>
			/// Unsubscribing before subscribing keeps at most one handler on each entry.
			/// </summary>
			private void OnEntries_CollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
			{
				if (args.Action == NotifyCollectionChangingAction.Add)
				{
					for (int i = args.StartIndex, end = i + args.Count; i < end; ++i)
					{
						_entries[i].PropertyChanged -= OnEntry_PropertyChanged;
						_entries[i].PropertyChanged += OnEntry_PropertyChanged;
					}
				}
				else
				{
					for (int i = args.StartIndex, end = i + args.Count; i < end; ++i)
						_entries[i].PropertyChanged -= OnEntry_PropertyChanged;
				}
			}
			private void OnEntries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
			{
				if (!_toolTipTextUpdateLock)
					UpdateToolTipText();
			}
			private void OnEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (!_toolTipTextUpdateLock)
					UpdateToolTipText();
			}

			protected abstract TSubEntry CreateSubEntry();

			/// <summary>
			/// One block per sub entry, separated by a line break; empty when there are no sub
			/// entries.
			/// </summary>
			protected void UpdateToolTipText()
			{
				var sb = new System.Text.StringBuilder();
				bool first = false;
				foreach (TSubEntry subEntry in _entries)
				{
					if (first)
						sb.AppendLine();

					AddSubEntryInfoForToolTip(sb, subEntry);
					
					first = true;
				}
				ToolTipText = sb.ToString();
			}
			protected abstract void AddSubEntryInfoForToolTip(System.Text.StringBuilder sb, TSubEntry subEntry);

			public int IndexOf(TSubEntry entry)
			{
				return _entries.IndexOf(entry);
			}
			/// <summary>
			/// newIndex may be anything from 0 to Count; Count, like Count - 1, moves it to the end.
			/// Equal indexes and out-of-range values are ignored. The element is placed before the
			/// one that will follow it after the move.
			/// With [a,b,c,d], moving 0 to 2 puts a before d, giving [b,c,a,d]. Moving 3 to 1 puts
			/// d before b, giving [a,d,b,c].
			/// </summary>
			protected void MoveSubEntry(int oldIndex, int newIndex, string undoTitle)
			{
				if (newIndex == _entries.Count)
					newIndex--;
				if (oldIndex < 0 || oldIndex >= _entries.Count || newIndex < 0 || newIndex > _entries.Count || newIndex == oldIndex)
					return;

				TSubEntry entry = _entries[oldIndex];
				if (entry == null)
					return;

				XElement xeRawXMLEntry = entry.RawXML;
				XElement xeRawXMLParent = xeRawXMLEntry.Parent;
				// Undo reinserts before the old next sibling captured here, or appends to the
				// parent when the element was last.
				XNode nextOldNode = xeRawXMLEntry.NextNode;
				// Example: in [a,b,c], moving 0 to 3 turns 3 into 2, no element follows index 2,
				// so a is appended to the parent, giving [b,c,a].
				XElement nextNewNode = newIndex < oldIndex ? _entries[newIndex].RawXML : newIndex < _entries.Count - 1 ? _entries[newIndex + 1].RawXML : null;
				entry.Model.AddSimpleUndoActionAndExecute(
						undoTitle,
						() =>
						{
							_entries.Move(newIndex, oldIndex);
							xeRawXMLEntry.Remove();
							if (nextOldNode != null)
								nextOldNode.AddBeforeSelf(xeRawXMLEntry);
							else
								xeRawXMLParent.Add(xeRawXMLEntry);
						},
						isFirst =>
						{
							_entries.Move(oldIndex, newIndex);
							xeRawXMLEntry.Remove();
							if (nextNewNode != null)
								nextNewNode.AddBeforeSelf(xeRawXMLEntry);
							else
								xeRawXMLParent.Add(xeRawXMLEntry);
						}
					);
			}
			/// <summary>
			/// Copies the element deeply, and one new entry built from the copy is reused by every
			/// redo. It is inserted at dstIndex in dst's list and before the element now at that
			/// index; with dstIndex equal to dst's count it is appended. dst may be this entry.
			/// </summary>
			public void CopySubEntry(int srcIndex, EntryWithSubEntries<TContainerEntry, TMyEntry, TSubEntry, TUserEntry> dst, int dstIndex, string undoTitle)
			{
				if (srcIndex < 0 || srcIndex >= _entries.Count || dst == null || dstIndex < 0 || dstIndex > dst._entries.Count)
					return;

				TSubEntry entry = _entries[srcIndex];
				if (entry == null)
					return;

				TSubEntry newEntry = dst.CreateSubEntry();
				XElement xeNewEntry = new XElement(entry.RawXML);
				newEntry.SetRawXML(xeNewEntry);
				XElement xeRawXMLParent = dst.RawXML;
				ObservableCollectionEx<TSubEntry> dstEntries = dst._entries;
				XElement nextNewNode = dstIndex < dstEntries.Count ? dstEntries[dstIndex].RawXML : null;
				entry.Model.AddSimpleUndoActionAndExecute(
						undoTitle,
						() =>
						{
							dstEntries.Remove(newEntry);
							newEntry.RawXML.Remove();
						},
						isFirst =>
						{
							dstEntries.Insert(dstIndex, newEntry);
							if (nextNewNode != null)
								nextNewNode.AddBeforeSelf(xeNewEntry);
							else
								xeRawXMLParent.Add(xeNewEntry);
						}
					);
			}
			/// <summary>
			/// If this entry has no element, one named EntryKey is created; redo places it after
			/// the nearest earlier sibling element or as the container's first child, and undo
			/// removes it and unbinds it again.
			/// </summary>
			protected TSubEntry AddNewSubEntry(XElement entryXML, string undoTitle, Action<TSubEntry> postAddAction = null)
			{
				TSubEntry subEntry = CreateSubEntry();
				subEntry.SetRawXML(entryXML);

				XElement rawXML = RawXML;
				XElement prevXML = GetPrevRawXML();
				bool noRawXML = (rawXML == null);
				if (noRawXML)
				{
					rawXML = new XElement(EntryKey);
				}

				// A null resource in using is allowed and is not disposed; the group scope makes
				// the edits of postAddAction undo together with the add.
				using (postAddAction != null ? new UndoGroupScope(Model.UndoStack, undoTitle) : null)
				{
					Model.AddSimpleUndoActionAndExecute(
								undoTitle,
								() =>
								{
									_entries.Remove(subEntry);
									entryXML.Remove();

									if (noRawXML)
									{
										SetRawXML(null);
										if (rawXML.Parent != null)
											rawXML.Remove();
									}
								},
								first =>
								{
									if (noRawXML)
									{
										if (prevXML != null)
											prevXML.AddAfterSelf(rawXML);
										else
											Container.RawXML?.AddFirst(rawXML);

										SetRawXML(rawXML);
									}

									rawXML.Add(entryXML);

									_entries.Add(subEntry);
								}
							);
					postAddAction?.Invoke(subEntry);
				}

				return subEntry;
			}
			public TSubEntry CreateNewSubEntry(string undoActionTitle = null, Action<TSubEntry> postAddAction = null)
			{
				XElement newEntryXML = new XElement(SubEntryKey);
				return AddNewSubEntry(newEntryXML, undoActionTitle ?? string.Format(Localizable.StrCreateNew_0_, SubEntryKey), postAddAction);
			}

			/// <summary>
			/// Index and XML neighbours are captured first so undo reinserts at the same list
			/// position and before the same next node; an entry not in the list is ignored.
			/// </summary>
			public void RemoveSubEntry(TSubEntry entry, string undoTitle)
			{
				int index = _entries.IndexOf(entry);
				if (index >= 0)
				{
					XElement xeRawXMLEntry = entry.RawXML;
					XElement xeRawXMLParent = xeRawXMLEntry.Parent;
					XNode nextNode = xeRawXMLEntry.NextNode;
					entry.Model.AddSimpleUndoActionAndExecute(
							undoTitle,
							() =>
							{
								_entries.Insert(index, entry);
								if (nextNode != null)
									nextNode.AddBeforeSelf(xeRawXMLEntry);
								else
									xeRawXMLParent.Add(xeRawXMLEntry);
							},
							first =>
							{
								_entries.Remove(entry);
								xeRawXMLEntry.Remove();
							}
						);
				}
			}
			public void UpdateIsExpanded(TSubEntry selected)
			{
				foreach (TSubEntry entry in _entries)
				{
					entry.IsExpanded = entry == selected ? true : false;
				}
			}

			public override bool IsSimilar(TMyEntry other)
			{
				return base.IsSimilar(other)
						&& AreEntriesSimilar(other);
			}

			/// <summary>
			/// Compares sub entries by position, so order matters; different counts are not
			/// similar.
			/// </summary>
			public bool AreEntriesSimilar(TMyEntry other)
			{
				int len = Entries.Count;
				if (len != other.Entries.Count)
					return false;
				for (int i = 0; i < len; ++i)
					if (!Entries[i].IsSimilar(other.Entries[i]))
						return false;
				return true;
			}

			/// <summary>
			/// Searches depth-first, checking each entry before its own sub entries, and returns
			/// the first match.
			/// </summary>
			public EntryBase FindSubEntry(Func<EntryBase, bool> filter)
			{
				foreach (TSubEntry e in _entries)
				{
					if (filter(e))
						return e;

					if (e is IFindSubEntry<EntryBase> findSubEntry)
					{
						EntryBase ret = findSubEntry.FindSubEntry(filter);
						if (ret != null)
							return ret;
					}
				}
				return null;
			}
		}
		public abstract class EntryWithSubEntriesAndIndex<TContainerEntry, TMyEntry, TSubEntry, TUserEntry> : EntryWithSubEntries<TContainerEntry, TMyEntry, TSubEntry, TUserEntry>, IEntryWithIndex
			where TContainerEntry : EntryBase
			where TMyEntry : EntryWithSubEntriesAndIndex<TContainerEntry, TMyEntry, TSubEntry, TUserEntry>
			where TSubEntry : ContainedEntry<TMyEntry, TSubEntry>
			where TUserEntry : EntryBase
		{
			public IntValueEntry<TMyEntry> Index { get; }
            IIntValueEntry IEntryWithIndex.Index => Index;

			public EntryWithSubEntriesAndIndex(TContainerEntry container, EntryBase prev, string entryKey, string subEntryKey, bool isSingleChild)
				: base(container, prev, entryKey, subEntryKey, isSingleChild)
			{
				// Index gets no prev, so a newly created Index element goes first in this entry's
				// element.
				Index = new IntValueEntry<TMyEntry>((TMyEntry)this, null, _keyIndex);
			}

			public override bool IsKnownElement(string name)
			{
				return base.IsKnownElement(name) || name == _keyIndex;
			}
		}

		public interface IEntryWithIndex
		{
			IIntValueEntry Index { get; }
		}
		public interface IEntryWithName
		{
			IValueEntry Name { get; }
		}
		public interface IIntValueEntry : IValueEntry
        {
			int? IntValue { get; set; }
        }
		public interface IValueEntry
		{
			EntryBase Container { get; }
			string Value { get; set; }
		}
		public abstract class EntryWithSubEntriesNameAndIndex<TContainerEntry, TMyEntry, TSubEntry, TUserEntry>
			: EntryWithSubEntriesAndIndex<TContainerEntry, TMyEntry, TSubEntry, TUserEntry>, IEntryWithName
			where TContainerEntry : EntryBase
			where TMyEntry : EntryWithSubEntriesNameAndIndex<TContainerEntry, TMyEntry, TSubEntry, TUserEntry>
			where TSubEntry : ContainedEntry<TMyEntry, TSubEntry>
			where TUserEntry : EntryBase
		{
			public ValueEntry<TMyEntry> Name { get; }
            IValueEntry IEntryWithName.Name => Name;

			public EntryWithSubEntriesNameAndIndex(TContainerEntry container, EntryBase prev, string entryKey, string subEntryKey, bool isSingleChild)
				: base(container, prev, entryKey, subEntryKey, isSingleChild)
			{
				// Name gets Index as prev, so a newly created Name element is placed after an
				// existing Index element.
				Name = new ValueEntry<TMyEntry>((TMyEntry)this, Index, _keyName);
			}

			public override bool IsKnownElement(string name)
			{
				return base.IsKnownElement(name) || name == _keyName;
			}
		}

		#endregion

		#region Undo Action Support

		/// <summary>
		/// Do is the first run; Redo replays the action after Undo.
		/// </summary>
		public abstract class UndoAction : IUndoAction, INamed
		{
			public string Name { get; }

			public abstract void Undo();
			public abstract void Redo();
			public abstract void Do();

			public UndoAction(string actionName)
			{
				Name = actionName;
			}
		}

		public class SimpleUndoAction : UndoAction
		{
			private readonly XmlContentModel<TContentModel> _model;
			private Action _undo;
			private Action<bool> _redo;

			public SimpleUndoAction(XmlContentModel<TContentModel> model, string actionName, Action undoAction, Action<bool> redoAction)
				: base(actionName)
			{
				_model = model ?? throw new ArgumentNullException(nameof(model));
				_undo = undoAction;
				_redo = redoAction;
			}

			public override void Undo()
			{
				if (_undo != null)
				{
					_model.SetModified();
					_undo();
				}
			}
			public override void Redo()
			{
				Redo(false);
			}
			public override void Do()
			{
				Redo(true);
			}
			/// <summary>
			/// Only Do passes true, so the redo callback can tell the first run apart. The model is
			/// marked modified before the callback, and a null callback leaves the model untouched.
			/// </summary>
			private void Redo(bool first)
			{
				if (_redo != null)
				{
					_model.SetModified();
					_redo(first);
				}
			}
		}

		#endregion
	}
}
