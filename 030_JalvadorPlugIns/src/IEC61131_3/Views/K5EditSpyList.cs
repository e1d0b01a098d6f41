/*
 * Wraps a native spy-list tree control from W5EditTL.dll in the editor framework and drives it
 * mostly through text commands sent to K5ExecuteCommandW with the control's window handle. Tree
 * items are IntPtr handles, and walking them from GETFIRSTITEM via GETNEXTLINEITEM gives the
 * 1-based line indexes used for selection and find results. Find and replace run regexes over
 * column 1 of each item. If more than one item is selected when a search starts, those items are
 * captured, highlighted and searched in a cycle. WndProc drops that capture when the selection
 * changes other than through SelectItem.
 */
namespace Jalvador.PlugIns.IEC61131_3.Views
{
	#region Usings
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using Jalvador.PlugIns.IEC61131_3.Models;
	using Jalvador.PlugIns.IEC61131_3.NativeAPI;
	using Jalvador.PlugIns.IEC61131_3.Properties;
	using Jalvador.PlugIns.IEC61131_3.Views.Commands;
	using Jalvador.SharedLibrary;
	using Jalvador.SharedLibrary.Interfaces;
	using Jalvador.SharedLibrary.TextEditing;
	using Windows.Native;
	#endregion

	public class K5EditSpyList : K5ItemViewBase
	{
		#region NativeMethods

		[DllImport("W5EditTL.dll", EntryPoint="K5GetClassName", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
		internal static extern IntPtr _GetClassName();

		/// <summary>
		/// Both imports bind the same entry point; one passes managed strings, and the other passes
		/// pointers the caller has already prepared.
		/// </summary>
		[DllImport("W5EditTL.dll", EntryPoint="K5ExecuteCommandW", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
		private static extern int K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);
		[DllImport("W5EditTL.dll", EntryPoint="K5ExecuteCommandW", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
		private static extern int K5ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv);


		[DllImport("W5EditTL.dll", EntryPoint="K5SetString", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
		internal static extern void SetString(uint id, string value);
		#endregion

		private const uint WM_COMMAND = 0x0111;
		/// <summary>
		/// WndProc compares this with the high word of a WM_COMMAND wParam to detect a selection
		/// change in the tree.
		/// </summary>
		private const uint SelectionChangedNotifyCode = 3;

		/// <summary>
		/// Makes ActivateSearch capture the selection once per search session, until
		/// DeactivateSearch resets it.
		/// </summary>
		private bool _searchActivated;
		/// <summary>
		/// Set by SelectItem on success, so WndProc can ignore selection changes that this class
		/// causes itself.
		/// </summary>
		private IntPtr _lastSelectedItemFromCode = IntPtr.Zero;
		/// <summary>
		/// Items that were selected when the search was activated, in GETFIRSTSEL/GETNEXTSEL order;
		/// an empty list means the search covers the whole document.
		/// </summary>
		private readonly IList<IntPtr> _selectedItems = new List<IntPtr>();
		
		public K5EditSpyList(IECObjectSpyList spyList)
			: base(spyList, EditorFindReplaceScopeEntryCollection.AllScopes, FindReplaceContentScopeEntryCollection.AllScopesCode)
		{
		}

		public override CodeElement.Target Target
		{
			get { return CodeElement.Target.SpyList; }
		}

		/// <summary>
		/// Runs after the base class creates the native window, so ExecuteCommand has a nonzero
		/// Hwnd and the drag-and-drop command actually reaches the control.
		/// </summary>
		protected override void OnControlCreated()
		{
			base.OnControlCreated();
			LoadContents(false);
			this.EnableDragAndDrop(true);
			this.IsEditMode = false;
			this.IsGridVisible = true;
		}

		public override void UpdateControlStateForTask(ContainerTask task, bool force)
		{

			// Taken before IsDebugMode changes and written back only when debug mode ends up on.
			var tmpData = this.InstanceData;
			if (force || _editorMode)
			{
				this.IsDebugMode = false;
				this.SetReadOnly(false, true);
			}

			if (_editorMode)
				return;

			// Debug mode needs the owner to be visible and the debug manager to report both
			// running and debugging; every path leaves the control not read-only.
			var visible = this.Owner != null && this.Owner.IsVisible;

			if (task.DebugManager == null)
			{	// No task, no debugging...
				this.IsDebugMode = false;
				this.SetReadOnly(false, true);
				return;
			}

			if (task.DebugManager != null && task.DebugManager.IsRunning)
			{	// The project is running, check if we are debugging...
				this.IsDebugMode = visible && task.DebugManager.IsDebugging;
				if (this.IsDebugMode)
				{
					this.InstanceData = tmpData;
				}
				this.SetReadOnly(false, true);
				return;
			}

			// The project is not running, no debugging...
			this.IsDebugMode = false;
			this.SetReadOnly(false, true);
		}

		/// <summary>
		/// A library is never debugged; only the force flag is passed on.
		/// </summary>
		public override void UpdateControlStateForLibrary(ContainerLibrary lib, bool force)
		{
			this.IsDebugMode = false;
			this.SetReadOnly(false, force);
		}

		protected override string GetClassName()
		{
			var ptrStr = _GetClassName();

			// A null native pointer becomes an empty string rather than a failed marshal.
			if (ptrStr == IntPtr.Zero)
			{
				return string.Empty;
			}

			return Marshal.PtrToStringUni(ptrStr);
		}

		protected override string GetWindowName()
		{
			return "88436D06-4A09-49c1-B066-E08BD110CCFD";
		}

		/// <summary>
		/// Any exception from the native call, such as a missing DLL, is swallowed and reported as
		/// 0, which callers also read as no item or failure.
		/// </summary>
		internal static int ExecuteCommand(IntPtr hWnd, int argc, string[] argv)
		{
			try
			{
				return K5ExecuteCommand(hWnd, argc, argv);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		internal static int ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv)
		{
			try
			{
				return K5ExecuteCommandPtr(hWnd, argc, argv);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public override bool HasCaretInfo
		{
			get { return false; }
		}

		/// <summary>
		/// Returns 0 without calling into native code while the control has no window handle.
		/// </summary>
		public override int ExecuteCommand(int argc, string[] argv)
		{
			if (Hwnd != IntPtr.Zero)
			{
				return ExecuteCommand(Hwnd, argc, argv);
			}
			return 0;
		}

		public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
		{
			if (Hwnd != IntPtr.Zero)
			{
				return ExecuteCommandPtr(Hwnd, argc, argv);
			}
			return 0;
		}

		public override string HelpKeyword
		{
			get { return "IEC/Spy_List"; }
		}

		private void EnableDragAndDrop(bool enable)
		{
			// The flag is sent as "True" or "False" via bool.ToString.
			this.ExecuteCommand(2, new string[] { "ENABLEDRAGNDROP", enable.ToString() });
		}

		public override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Delete is handled before the control sees it, so it goes through the confirmation in
			// Delete.
			if (e.Key == Key.Delete)
			{
				e.Handled = true;
				Delete();
				return;
			}

			base.OnPreviewKeyDown(e);
		}

		public override ControlCommandContainer BuildContextMenuItems()
		{
			return ContextMenuBuilder.BuildContextMenuItems(this, base.EditCommands,
				base.ToolCommands, base.ControlCommands);
		}

		public override void ClearContents()
		{
			// Not supported...
		}

		public override bool CanReplace
		{
			get { return true; }
		}

		protected override bool IsBookmark { get { return false; } }
		public override void ToggleBookmark()
		{
			// Not supported...
		}

		public override void NavigateToNextBookmark()
		{
			// Not supported...
		}

		public override void NavigateToPrevBookmark()
		{
			// Not supported...
		}

		public override void DeleteAllBookmarks()
		{
			// Not supported...
		}

		public override string SelectedText
		{
			get { return GetSelectedItemText(); }
		}

		public override void LocateError(string pos, bool selectWord = false)
		{
			var location = new CodeElement(this.Model.Container);
			if (CompilerNode.ParseCodeLocation(pos, 0, location))
			{
				this.SelectItem(location.GetLine(0));
			}
		}

		//-------------------------------------------------------
		#region Spy List 

		private IntPtr GetSelectedItem()
		{
			// The native side returns item handles as int; 0 means there is no item.
			return new IntPtr(this.ExecuteCommand(1, new string[] { "GetSelectedItem" }));
		}

		private IntPtr GetFirstSelectedItem()
		{
			return new IntPtr(this.ExecuteCommand(1, new string[] { "GETFIRSTSEL" }));
		}

		private IntPtr GetNextSelectedItem(IntPtr prevItem)
		{
			// Handles travel back to the native side as decimal strings from IntPtr.ToString.
			return new IntPtr(this.ExecuteCommand(2, new string[] { "GETNEXTSEL", prevItem.ToString() }));
		}

		/// <summary>
		/// Walks the tree in display-line order and returns 0 after the last line.
		/// </summary>
		private IntPtr GetNextItemInTree(IntPtr prevItem)
		{
			return new IntPtr(this.ExecuteCommand(2, new string[] { "GETNEXTLINEITEM", prevItem.ToString() }));
		}

		private IntPtr GetRootItem()
		{
			return new IntPtr(this.ExecuteCommand(1, new string[] { "GETFIRSTITEM" }));
		}

		private string GetItemText(IntPtr item, int columnId)
		{
			if (item == IntPtr.Zero)
				return null;
			// The command returns a pointer to a native Unicode string. Column 1 holds the text
			// used by searching and SelectedText.
			return Marshal.PtrToStringUni(new IntPtr(this.ExecuteCommand(3, new[] { "GetItemText", item.ToString(), columnId.ToString() })));
		}

		private bool SetItemText(IntPtr item, int column, string newText)
		{
			return new IntPtr(this.ExecuteCommand(4, new[] { "SETITEMTEXT", item.ToString(), column.ToString(), newText })) != IntPtr.Zero;
		}

		/// <summary>
		/// Scrolls the item into view, then selects it alone ("TRUE"); AddItemToSelection sends
		/// "FALSE" to add to the selection instead.
		/// </summary>
		private bool SelectItem(IntPtr item)
		{
			this.ExecuteCommand(3, new string[] { "ENSUREVISIBLE", item.ToString() });
			IntPtr retVal = new IntPtr(this.ExecuteCommand(3, new string[] { "SELECTTREEITEM", item.ToString(), "TRUE" }));
			if (retVal != IntPtr.Zero)
			{
				_lastSelectedItemFromCode = item;
			}

			return retVal != IntPtr.Zero;
		}

		private bool SelectItem(int line)
		{
			var item = this.GetItemByIndex(line);
			return item != IntPtr.Zero && this.SelectItem(item);
		}

		/// <summary>
		/// A linear walk in which the root is index 1. For example, idx 3 returns the third line,
		/// and idx 0, a negative idx or one past the end returns IntPtr.Zero. Each step is a native
		/// call.
		/// </summary>
		private IntPtr GetItemByIndex(int idx)
		{
			var retVal = IntPtr.Zero;
			var i = 0;
			for (var item = this.GetRootItem(); item != IntPtr.Zero; item = this.GetNextItemInTree(item))
			{
				i += 1;
				if (i == idx)
				{
					retVal = item;
					break;
				}
			}
			return retVal;
		}

		/// <summary>
		/// The inverse of GetItemByIndex: it gives the 1-based line of an item, or -1 if the walk
		/// never reaches it.
		/// </summary>
		private int GetItemIndex(IntPtr item)
		{
			var retVal = -1;
			var i = 0;
			for (var x = this.GetRootItem(); x != IntPtr.Zero; x = this.GetNextItemInTree(x))
			{
				i += 1;
				if (x == item)
				{
					retVal = i;
					break;
				}
			}
			return retVal;
		}

		private bool AddItemToSelection(IntPtr item)
		{
			return new IntPtr(this.ExecuteCommand(3, new string[] { "SELECTTREEITEM", item.ToString(), "FALSE" })) != IntPtr.Zero;
		}

		private bool SetItemBold(IntPtr item, bool bold)
		{
			return new IntPtr(this.ExecuteCommand(3, new string[] { "SETITEMBOLD", item.ToString(), bold ? "TRUE" : "FALSE" })) != IntPtr.Zero;
		}

		private bool SetItemColor(IntPtr item, int color)
		{
			return new IntPtr(this.ExecuteCommand(3, new string[] { "SETITEMCOLOR", item.ToString(), color.ToString() })) != IntPtr.Zero;
		}

		private bool SetItemColor(IntPtr item, Color color)
		{
			// Packs the color into the 0x00BBGGRR layout and drops alpha. For example, R=255,
			// G=128, B=0 gives 0*65536 + 128*256 + 255 = 33023.
			var colorBgr = color.B * 65536 + color.G * 256 + color.R;
			return this.SetItemColor(item, colorBgr);
		}

		private string GetSelectedItemText()
		{
			var item = GetSelectedItem();
			if (item == IntPtr.Zero)
				return string.Empty;
			return this.GetItemText(item, 1);
		}

		#endregion

		public override void GetSymbolPos(out POINT ptInScreen)
		{
			// Converts the client origin (0,0) to screen coordinates, so the position is the
			// control's top-left corner.
			ptInScreen.X = ptInScreen.Y = 0;
			User32.ClientToScreen(this.Hwnd, ref ptInScreen);
		}

		public override bool CanSelectReplaceSymbol
		{
			get { return this.Model.Container.IsEditable; }
		}

		public override void SelectReplaceSymbol(string text)
		{
			// With no text given, the variable picker is seeded with the selected item's column-1
			// text.
			this.DisplayIntellisense(string.IsNullOrEmpty(text) ? this.SelectedText : text, IntellisenseComponents.Variables, string.Empty, Localizable.Cmd_SelectVar);
		}

		public override void InsertSymbol(string symbol)
		{
			// Clear is sent only for a symbol with non-whitespace text; a blank symbol is inserted
			// without it.
			if (!string.IsNullOrWhiteSpace(symbol))
			{
				this.ExecuteCommand(1, new[] { "Clear" });
			}
			this.ExecuteCommand(3, new[] { "InsertItem", "FALSE", symbol });
		}

		public override bool HasSelection
		{
			get { return this.ExecuteCommand(1, new[] { "GETSELECTEDITEM" }) != 0; }
		}

		public override void SelectNone()
		{
			this.ExecuteCommand(1, new[] { "DeselectAll" });
		}

		/// <summary>
		/// The list has no caret, so going to the beginning only clears the selection.
		/// </summary>
		public override void GoToBegginning()
		{
			this.SelectNone();
		}

		/// <summary>
		/// In edit mode an Insert key press goes to the native control. Otherwise the selection is
		/// cleared first, so SelectReplaceSymbol reads SelectedText from the now-empty selection.
		/// </summary>
		private void DoInsertVar()
		{
			if (this.IsEditMode)
			{
				User32.SendMessage(this.Hwnd, User32.WM_KEYDOWN, new IntPtr(KeyInterop.VirtualKeyFromKey(Key.Insert)), IntPtr.Zero);
				return;
			}

			SelectNone();
			SelectReplaceSymbol(string.Empty);
		}

		public override void Delete()  
		{
			// Asks only when something is selected; on Yes, a Delete key press is sent so the
			// native control removes the items.
			if (this.HasSelection)
			{
				var result = MPMessageBox.Show(owner: Window.GetWindow(this.Owner), title: Localizable.StrDelete, message: Jalvador.SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToDeleteSelectedItems);

				if (result == Pelrorix.Windows.Controls.TaskDialogResult.Yes)
					User32.SendMessage(this.Hwnd, User32.WM_KEYDOWN, new IntPtr(KeyInterop.VirtualKeyFromKey(Key.Delete)), IntPtr.Zero);
			};
		}

		protected override void InitCommands()
		{
			this.InitCommandBindings();

			_editCommands.Clear();
			_editCommands.Add(new ControlCommand_Edit_Save(this));
			// The null entries sit between groups of commands in the list handed to the context
			// menu builder.
			_editCommands.Add(null);
			_editCommands.Add(new ControlCommand_InsertVar(this, true));
			_editCommands.Add(new ControlCommand_Edit_Cut(this));
			_editCommands.Add(new ControlCommand_Edit_Copy(this));
			_editCommands.Add(new ControlCommand_Edit_Paste(this));
			_editCommands.Add(new ControlCommand_Edit_Undo(this));
			_editCommands.Add(new ControlCommand_Edit_Redo(this));
			_editCommands.Add(null);
			_editCommands.Add(new ControlCommand_Edit_SelectAll(this));
			_editCommands.Add(null);
			_editCommands.Add(new ControlCommand_Edit_Delete(this, true));
			_editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Grid(this));
		}

		protected override void InitCommonEditCommandBindings()
		{
			_commandBindings.Add(new CommandBinding(ApplicationCommands.Cut, _commandBinder.CB_Edit_Cut, _commandBinder.CB_Edit_CanCut));
			_commandBindings.Add(new CommandBinding(ApplicationCommands.Copy, _commandBinder.CB_Edit_Copy, _commandBinder.CB_Edit_CanCopy));
			_commandBindings.Add(new CommandBinding(ApplicationCommands.Paste, _commandBinder.CB_Edit_Paste, _commandBinder.CB_Edit_CanPaste));
			_commandBindings.Add(new CommandBinding(ApplicationCommands.Undo, _commandBinder.CB_Edit_Undo, _commandBinder.CB_Edit_CanUndo));
			_commandBindings.Add(new CommandBinding(ApplicationCommands.Redo, _commandBinder.CB_Edit_Redo, _commandBinder.CB_Edit_CanRedo));
			_commandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, _commandBinder.CB_Edit_SelectAll, _commandBinder.CB_Edit_CanSelectAll));
			_commandBindings.Add(new CommandBinding(ApplicationCommands.Delete, _commandBinder.CB_Edit_Delete, _commandBinder.CB_Edit_CanDelete));
		}

		/// <summary>
		/// Left empty, so no debug command bindings are added for the spy list.
		/// </summary>
		protected override void InitCommonDebugCommandBindings()
		{
		}

		#region Find&Replace
		public override bool CanSearchBackwards { get { return true; } }

		public override void ActivateSearch(IFindReplaceTextParams search)
		{
			// Runs on the first activation of a session only. It collects every selected handle;
			// with more than one, the scope becomes Selection and the items are shown bold in
			// HotTrackColor.
			if (!_searchActivated)
			{
				_selectedItems.Clear();
				var item = GetFirstSelectedItem();
				if (item != IntPtr.Zero)
				{
					_selectedItems.Add(item);
					for (; ; )
					{
						item = GetNextSelectedItem(item);
						if (item == IntPtr.Zero)
							break;
						_selectedItems.Add(item);
					}
				}

				if (_selectedItems.Count > 1)
				{
					search.Scope = EditorFindReplaceScopeEntry.Selection;

					var hilightColor = SystemColors.HotTrackColor;
					foreach (var i in _selectedItems)
					{
						SetItemColor(i, hilightColor);
						SetItemBold(i, true);
					}
					// Goes through SelectItem so that the resulting selection-change notification
					// does not clear the capture just built.
					SelectItem(_selectedItems.First());
				}
				else
				{
					search.Scope = EditorFindReplaceScopeEntry.Document;
				}

				_searchActivated = true;
			}
			// The base class is called on every activation, not only the first.
			base.ActivateSearch(search);
		}

		public override void DeactivateSearch()
		{
			if (_searchActivated)
			{
				// Restores the captured items but keeps the list; the next activation clears it.
				ClearSearchInSelectionHighlight();
				_searchActivated = false;
			}
		}

		public override bool FindNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround = true)
		{
			// In Selection scope, the first matching item is selected and the walk stops; result
			// stays null, and the return value says whether anything matched.
			if (search.Scope.Scope == FindReplaceScope.Selection && _selectedItems.Any())
			{
				result = null;
				return this.FindNextInSelection(search, forward, false, (item, m, line, searchParameters) =>
				{
					this.SelectItem(item);
					return false;
				});
			}

			return base.FindNext(search, forward, out result);
		}

		/// <summary>
		/// The first match is replaced and the walk continues, then the next match is selected and
		/// the walk stops, so the following occurrence is ready for the next call.
		/// </summary>
		public override bool ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround = true)
		{
			IFindReplaceResult tmpResult = null;
			if (search.Scope.Scope == FindReplaceScope.Selection && _selectedItems != null && _selectedItems.Any())
			{
				// startFromCurrent is true, so the current item is checked and replaced before the
				// walk moves on.
				this.FindNextInSelection(search, forward, true, (item, m, line, searchParameters) =>
				{
					if (tmpResult == null)
					{
						tmpResult = this.ReplaceItem(item, m, line, searchParameters);
						return true;
					}
					this.SelectItem(item);
					return false;
				});
			}
			else
			{
				FindAll(search, true, new MatchHandlerDelegate((item, m, line, searchParameters) =>
				{

					if (tmpResult == null)
					{
						// The line is recomputed here because this FindAll counts idx from the
						// selected start item, not from the root.
						tmpResult = ReplaceItem(item, m, GetItemIndex(item), searchParameters);
						return true;
					}
					this.SelectItem(item);
					return false;
				}));
			}

			result = tmpResult;
			return result != null;
		}

		public override int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results)
		{
			if (search.Scope.Scope == FindReplaceScope.Selection && _selectedItems != null && _selectedItems.Any())
			{
				return ReplaceAllInSelection(search, results);
			}
			return ReplaceAllInDocument(search, results);
		}

		/// <summary>
		/// With replaceAll false, one result is built per matching item; each segment starts at a
		/// match index and spans the search string's length.
		/// </summary>
		public override List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll)
		{
			var results = new List<IFindReplaceResult>();
			if (replaceAll)
			{
				ReplaceAllInDocument(frp, results);
			}
			else
			{
				FindAll(frp, false, new MatchHandlerDelegate((item, m, line, searchParameters) =>
				{
					var text = this.GetItemText(item, 1);
					var segments = new List<TextSegment>();
					foreach (Match match in m)
					{
						segments.Add(new TextSegment(text, match.Index, frp.SearchString.Length));
					}
					results.Add(CreateResult(frp.SearchString, this.Model, segments, line, 1));
					return true;
				}));
			}
			return results;
		}

		/// <summary>
		/// The handler always returns true, so every captured item is visited once. The return
		/// value is the list's total count, including any entries the caller put in beforehand.
		/// </summary>
		private int ReplaceAllInSelection(IFindReplaceTextParams search, List<IFindReplaceResult> result)
		{
			this.FindNextInSelection(search, true, true, (item, m, line, searchParameters) =>
			{
				result.Add(this.ReplaceItem(item, m, line, searchParameters));
				return true;
			});
			return result.Count;
		}

		/// <summary>
		/// Starts at the root, so the idx that FindAll passes is the item's true tree line.
		/// </summary>
		private int ReplaceAllInDocument(IFindReplaceTextParams search, List<IFindReplaceResult> result)
		{
			this.FindAll(search, false, (item, m, line, searchParameters) =>
			{
				result.Add(this.ReplaceItem(item, m, line, searchParameters));
				return true;
			});
			return result.Count;
		}

		/// <summary>
		/// Status stays None if SETITEMTEXT reports failure, and becomes Replaced only when the
		/// native write succeeds.
		/// </summary>
		private IFindReplaceResult ReplaceItem(IntPtr item, MatchCollection m, int lineId, IFindReplaceTextParams search)
		{
			var text = this.GetItemText(item, 1);
			var segments = new List<TextSegment>();
			foreach (Match match in m)
			{
				segments.Add(new TextSegment(text, match.Index, search.SearchString.Length));
			}

			var result = CreateResult(search.SearchString, this.Model, segments, lineId, 1);
			var newText = IECObjectRecipe.Replace(text, search.ReplaceString, result.Matches);
			if (this.SetItemText(item, 1, newText))
			{
				result.Status = FindReplaceResultStatus.Replaced;
			}
			return result;
		}

		private static FindReplaceResult CreateResult(string searchString, IECObject model, IEnumerable<TextSegment> segments, int lineIdx, int columnIdx)
		{
			var result = new FindReplaceResult(searchString, model.Container.Project)
			{
				ProgramName = model.DisplayName,
				ProjectName = model.Container.DisplayName,
			};
			result.SetLine(lineIdx);
			result.Col = columnIdx;
			result.Status = FindReplaceResultStatus.None;
			result.Matches = segments.ToArray();
			result.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(model);
			result.ElementTarget = CodeElement.Target.SpyList;
			return result;
		}

		/// <summary>
		/// A handler returns false to stop the walk and true to continue.
		/// </summary>
		private delegate bool MatchHandlerDelegate(IntPtr item, MatchCollection m, int lineId, IFindReplaceTextParams search);

		private void FindAll(IFindReplaceTextParams search, bool startFromSelected, MatchHandlerDelegate handler)
		{
			string pattern = search.ToRegexSearchString();
			RegexOptions ro = search.ToRegexOptions(true);

			int idx = 0;
			var startItem = IntPtr.Zero;
			if (startFromSelected)
			{
				startItem = this.GetSelectedItem();
			}

			if (startItem == IntPtr.Zero)
			{
				startItem = this.GetRootItem();
			}

			IntPtr item = startItem;
			while (item != IntPtr.Zero)
			{
				idx++;
				var str = GetItemText(item, 1);
				var matches = Regex.Matches(str, pattern, ro);
				if (matches.Count > 0)
				{
					if (handler(item, matches, idx, search) == false)
						break;
				}
				item = this.GetNextItemInTree(item);
				if (item == IntPtr.Zero)
				{
					item = this.GetRootItem();
				}
				if (item == startItem)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Cycles through the captured items from the near item, stopping when the handler returns
		/// false or the walk comes back to the start. Returns true if any item matched; callers
		/// make sure the capture is not empty.
		/// </summary>
		private bool FindNextInSelection(IFindReplaceTextParams search, bool forward, bool startFromCurrent, MatchHandlerDelegate handler)
		{
			IntPtr startItem = this.GetNearItemInSelection(forward, startFromCurrent);
			string pattern = search.ToRegexSearchString();
			RegexOptions ro = search.ToRegexOptions(forward);
			bool retVal = false;
			IntPtr item = startItem;
			bool repeat = false;
			while (!repeat)
			{
				var str = GetItemText(item, 1);
				var matches = Regex.Matches(str, pattern, ro);
				if (matches.Count > 0)
				{
					retVal = true;
					if (handler(item, matches, GetItemIndex(item), search) == false)
					{
						break;
					}
				}
				item = this.GetNextItemFromSelection(item, forward);
				repeat = (item == startItem);
			}

			return retVal;
		}

		/// <summary>
		/// Walks the tree from the selected item, or from the root if none is selected, until it
		/// reaches a captured item. With startFromCurrent that item is returned; otherwise it steps
		/// once through the capture with wrap. For example, with [A,B,C] and B selected, forward
		/// gives C and backward gives A; with C selected, forward gives A.
		/// </summary>
		private IntPtr GetNearItemInSelection(bool forward, bool startFromCurrent)
		{
			IntPtr startItem;
			startItem = this.GetSelectedItem();
			if (startItem == IntPtr.Zero)
			{
				startItem = this.GetRootItem();
			}
			while (startItem != IntPtr.Zero)
			{
				var selectedItemIdx = _selectedItems.IndexOf(startItem);
				if (selectedItemIdx < 0)
				{
					startItem = this.GetNextItemInTree(startItem);
				}
				else
				{
					if (startFromCurrent)
						break;
					var inc = forward ? 1 : -1;
					var nextIdx = selectedItemIdx + inc;
					if (nextIdx < 0 || nextIdx >= _selectedItems.Count)
					{
						nextIdx = forward ? 0 : _selectedItems.Count - 1;
					}
					startItem = _selectedItems[nextIdx];
					break;
				}
			}
			return startItem;
		}

		/// <summary>
		/// Steps through the capture cyclically. An item not in the list has IndexOf -1, which
		/// gives index 0 going forward and Count-1 going backward.
		/// </summary>
		private IntPtr GetNextItemFromSelection(IntPtr prevItem, bool forward)
		{
			var selectedItemIdx = _selectedItems.IndexOf(prevItem);
			var inc = forward ? 1 : -1;
			var nextIdx = selectedItemIdx + inc;
			if (nextIdx < 0 || nextIdx >= _selectedItems.Count)
			{
				nextIdx = forward ? 0 : _selectedItems.Count - 1;
			}

			return _selectedItems[nextIdx];
		}

		private void ClearSearchInSelectionHighlight()
		{
			// Deselects everything, then re-adds each captured item to the selection with the
			// GDI.GetColor(1) color and normal weight, undoing ActivateSearch's highlight.
			var bgColor = GDI.GetColor(1);
			this.SelectNone();
			foreach (var hItem in _selectedItems)
			{
				this.AddItemToSelection(hItem);
				this.SetItemColor(hItem, bgColor);
				this.SetItemBold(hItem, false);
			}
		}
		#endregion

		public override void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
		{
			if (msg == WM_COMMAND)
			{
				var wp = (uint)wParam.ToInt32();
				// In WM_COMMAND, the low word of wParam is the sender's control ID and the high
				// word is the notify code.
				var id = wp & 0xFFFF;
				var notifyCode = wp >> 16;
				if (id == this.ID.ToInt32())
				{
					if (notifyCode == SelectionChangedNotifyCode)
					{
						// A selection change not caused by SelectItem means the user picked
						// something else, so the captured selection and its highlight are dropped
						// and the search no longer runs in selection scope.
						if (GetSelectedItem() != _lastSelectedItemFromCode && _selectedItems.Any())
						{
							this.ClearSearchInSelectionHighlight();
							_selectedItems.Clear();
						}
					}
				}
			}

			base.WndProc(msg, wParam, lParam);
		}
	};
}
