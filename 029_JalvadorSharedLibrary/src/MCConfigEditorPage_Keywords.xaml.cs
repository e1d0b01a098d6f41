/*
 * A WPF page that edits keyword-function parameters (MCConfigKeywordFunc) of an MC configuration
 * in a DataGrid, with one KeywordEntry row per parameter. Initialize attaches the page to an
 * IMCConfigParameterEditor context, and the context's update, add and remove events keep _keywords
 * in the same order as the context's keyword parameters. Each row requests and releases its
 * parameter through the page. Changes to a parameter's fields are wrapped in
 * EditableObjectScopeHelper. The page is offered to hosts through a static UIFactory registration,
 * and MyFactory refuses to build it when the controller's token table lacks REGISTER_KEYWORD.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.MC_CONFIG;
using Jalvador.SharedLibrary.Properties;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for MCConfigEditorPage_Keywords.xaml
	/// </summary>
	public partial class MCConfigEditorPage_Keywords : UserControl, IMCConfigEditorPage, IXmlSerializable, INotifyPropertyChanged
	{
		private class MyFactory : IMCConfigEditorPageFactory
		{
			public IMCConfigEditorPage CreatePage(IController controller)
			{
				// A null controller or a null token table still produces a page; only a token
				// table that is present but lacks the token suppresses it.
				if (controller != null && controller.TokenTable != null && !controller.TokenTable.HasToken<TokenBase_t>("REGISTER_KEYWORD"))
					return null; // Disable if controller TokenTable has no REGISTER_KEYWORD entry.
				return new MCConfigEditorPage_Keywords();
			}
		}

		private class PageFactory : UIFactory
		{
			const string McConfigPageKey = "McConfigPageKey";

			public PageFactory()
			{
				// Registers a creator under "App.McConfigPage" that always returns the same
				// MyFactory instance.
				AddUICreator("App.McConfigPage", McConfigPageKey, () => Singleton<MyFactory>.Instance);
			}
		}

		static UIFactory _instance = new PageFactory();

		private ObservableCollection<KeywordEntry> _keywords = new ObservableCollection<KeywordEntry>();

		#region Keyword+Command Generic stuff
		public static void Install(IComponentHost host)
		{
			MCConfigEditorPage_Keywords.Factory.Register();
		}
		public static UIFactory Factory => _instance;
		public string ToolBoxId => "MCConfig";

		public IMCConfigParameter FindParameter(string name)
		{
			// Looks the parameter up without creating it; UpdateParameterInstance relies on a null
			// result to mean the name is new.
			return _context.FindParameter(MCConfigKeywordFunc.REGISTER_KEYWORD(name), string.Empty);
		}
		private KeywordEntry FindParameterEntry(IMCConfigParameter Keyword)
		{
			// First throws when no row wraps the given parameter.
			return _keywords.First(p => p.Keyword == Keyword);
		}
		private int FindParameterIndex(IMCConfigParameter Keyword)
		{
			// Counts positions over all parameters in the context, not only keyword ones, and
			// returns -1 when the parameter is absent.
			int index = 0;
			foreach (var param in _context.Parameters)
			{
				if (param == Keyword)
					return index;
				++index;
			}
			return -1;
		}
		/// <summary>
		/// True only while RequestParameter runs, so that OnParameterAdded does not add a second
		/// row for a parameter the requesting KeywordEntry will hold itself; the finally clears it
		/// even if the request throws.
		/// </summary>
		bool _isRequestingParameter;
		public IMCConfigParameter RequestParameter(string name)
		{
			try
			{
				using (new EditableObjectScopeHelper(_context)) // Block context EditableObject until leaving scope
				{
					_isRequestingParameter = true;
					return _context.RequestParameter(MCConfigKeywordFunc.REGISTER_KEYWORD(name), string.Empty);
				}
			}
			finally
			{
				_isRequestingParameter = false;
			}
		}
		#endregion

		#region New command stuff
		public static readonly RoutedUICommand Cmd_Add = new RoutedUICommand(Localizable.Cmd_AddKeyword, nameof(Cmd_Add), typeof(MCConfigEditorPage_Keywords));

		public void AddNewParameter()
		{
			// Picks the first free name case-insensitively. For example, with rows MY_KEYWORD and
			// MY_KEYWORD_1 present, the loop tries my_keyword, then my_keyword_1, and settles on
			// my_keyword_2.
			string funcName = "my_keyword";
			int index = 0;
			while(_keywords.FirstOrDefault(p => string.Equals(p.Name, funcName, StringComparison.OrdinalIgnoreCase)) != null)
			{
				index++;
				funcName = string.Format("{0}_{1}", "my_keyword", index);
			}
			KeywordEntry entry = new KeywordEntry(funcName, "my_function", _context, this);
			_keywords.Add(entry);
			// Deferred so the grid has generated the new row before it is selected and put into
			// edit mode on the name column.
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				__grid.SelectedItem = entry;
				__grid.CurrentCell = new DataGridCellInfo(entry, __colName);
				__grid.BeginEdit();
			}));
		}

		private void Cmd_Add_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _isEditing && _context != null;
		}

		private void Cmd_Add_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				AddNewParameter();
			}
			catch (Exception exc)
			{
				MPErrorReport.ReportError(sender, Localizable.StrError, exc);
			}
		}
		#endregion

		#region Delete command stuff
		public static readonly RoutedUICommand Cmd_Delete = new RoutedUICommand(Localizable.StrDelete, nameof(Cmd_Delete), typeof(MCConfigEditorPage_Keywords));

		private IEnumerable<KeywordEntry> SelectedItems => __grid.SelectedItems.OfType<KeywordEntry>();

		private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _isEditing && _context != null && SelectedItems.Count() > 0;
		}

		private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				using (new EditableObjectScopeHelper(_context)) // Block context EditableObject until leaving scope
				{
					// Each row is removed before its parameter is released, so a ParameterRemoved
					// event raised by the release finds no matching row.
					foreach (var entry in SelectedItems.ToList()) // ToList so we can modify _keywords in the loop
					{
						_keywords.Remove(entry);
						_context.ReleaseParameter(entry.Keyword);
					}
				}
			}
			catch (Exception exc)
			{
				MPErrorReport.ReportError(sender, Localizable.StrError, exc);
			}
		}
		#endregion

		#region IMCConfigEditorPage initialization stuff
		IMCConfigParameterEditor _context;

		public void Initialize(IMCConfigParameterEditor context)
		{
			// Unhooks the previous context first so that re-initializing never leaves duplicate
			// handlers; a null context leaves the page with no rows.
			if (_context != null)
			{
				_context.ParametersUpdated -= OnCollectionChanged;
				_context.ParameterAdded -= OnParameterAdded;
				_context.ParameterRemoved -= OnParameterRemoved;
			}
			_context = context;
			if (_context != null)
			{
				_context.ParametersUpdated += OnCollectionChanged;
				_context.ParameterAdded += OnParameterAdded;
				_context.ParameterRemoved += OnParameterRemoved;
			}
			RebuildEntries();
		}
		#endregion

		#region IMCConfigEditorPage IsEditing stuff
		bool _isEditing;

		public bool IsEditing
		{
			get { return _isEditing; }
			set
			{
				if (value != _isEditing)
				{
					_isEditing = value;
					NotifyPropertyChanged();
				}
			}
		}
		#endregion

		#region Context events handling stuff
		private void OnParameterRemoved(object sender, MCConfigEditorContextEventArgs e)
		{
			// Takes a snapshot before removing, and removes every row bound to the parameter.
			foreach (var k in _keywords.Where(p => p.Keyword == e.Parameter).ToList())
			{
				if (k.Keyword == e.Parameter)
				{
					_keywords.Remove(k);
				}
			}
		}

		private void OnParameterAdded(object sender, MCConfigEditorContextEventArgs e)
		{
			if (!(e.Parameter is MCConfigKeywordFunc))
				return; // Wrong type of parameter
			if (_isRequestingParameter)
				return; // We're busy requesting a parameter. We'll add our own entry manually.
			// Find out at which index this new parameter has been inserted, in order to
			// insert its entry at the same index in the _keywords list.
			int index = -1;
			if (_context != null && _context.Parameters != null)
			{
				// The index ends at the new parameter's position among keyword parameters only.
				// For example, with Parameters [A keyword, B other, C keyword (new)] it becomes 0
				// at A, stays 0 at B, and becomes 1 at C, so the row is inserted at 1; the result
				// is clamped to the row count.
				foreach (var param in _context.Parameters)
				{
					if (param is MCConfigKeywordFunc)
						++index;
					if (param == e.Parameter)
						break;
				}
			}
			// When the context has no keyword parameters, the entry is appended.
			_keywords.Insert(index > -1 ? Math.Min(index, _keywords.Count) : _keywords.Count, new KeywordEntry(e.Parameter, _context, this));
		}

		/// <summary>
		/// Any bulk update from the context discards all rows and rebuilds them rather than
		/// merging.
		/// </summary>
		private void OnCollectionChanged(object sender, EventArgs e)
		{
			RebuildEntries();
		}

		private void RebuildEntries()
		{
			// Rows are rebuilt in the context's order, and each one already has a context, so
			// OnParametersCollectionChanged requests nothing for them.
			_keywords.Clear();
			if (_context != null)
			{
				foreach (var param in _context.Parameters)
				{
					if (param is MCConfigKeywordFunc)
						_keywords.Add(new KeywordEntry(param, _context, this));
				}
			}
		}
		#endregion

		#region Keywords collection
		public MCConfigEditorPage_Keywords()
		{
			// Hooked before InitializeComponent, so rows the grid adds are handled from the start;
			// DataContext = this lets the XAML bind to Keywords and the commands.
			_keywords.CollectionChanged += OnParametersCollectionChanged;
			this.DataContext = this;
			InitializeComponent();
			AllowDrop = true;
		}
		public void RemoveParameterIfEmpty(KeywordEntry entry, DataGridColumn activeColumn)
		{
			// A row whose name, function and comment are all blank is removed on a later
			// dispatcher cycle rather than while the grid is still handling the edit.
			if (!entry.HasAnyProperty)
			{
				this.Dispatcher.BeginInvoke((Action)(() =>
				{
					_keywords.Remove(entry);
				}));
			}
		}
		private void OnParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
			{
				// Assign a context to all new entries. 
				foreach (KeywordEntry entry in e.NewItems.OfType<KeywordEntry>())
				{
					// Rows created by the grid's new-item row come from the parameterless
					// constructor with no context; AssignContext binds them to a parameter named
					// after their current Name.
					if (!entry.HasContext)
						entry.AssignContext(_context, this);
				}
			}
		}
		#endregion


		#region IMCConfigEditorPage boilerplate code
		public string Category => Localizable.StrKeywords;

		public System.Windows.UIElement UI => this;

		/// <summary>
		/// Toolbar items are defined in xaml's resource dictionary and copied to
		/// the toolbar actual toolbar below. The items needs to be copied since
		/// one element can't be part of two different logical trees.
		/// </summary>
		System.Collections.IEnumerable ToolBarItems => this.Resources["ToolBarItems"] as Array;

		public void FillToolBar(ToolBar control)
		{
			foreach (FrameworkElement item in ToolBarItems.OfType<FrameworkElement>())
			{
				control.Items.Add(item);
				item.DataContext = this; // Set context so we can get call to CanExecute.
			}
		}

		// IMCConfigEditorPage - clear itemsin toolbar
		public void ClearToolBar(ToolBar control)
		{
			// Removes the same element instances that FillToolBar added from the resource array.
			foreach (UIElement item in ToolBarItems)
			{
				control.Items.Remove(item);
			}
		}
		#endregion

		#region XML Serialization
		public void FromXml(XElement element)
		{

		}

		public XElement ToXml(string elementName)
		{
			return null;
		}
		#endregion
		/// <summary>
		/// Ensure that entries are committed
		/// </summary>

		private bool _commiting = false;

		/// <summary>
		/// Row view model for one keyword parameter. Func, MinParams, MaxParams and Comment read
		/// and write the bound parameter, and Name chooses which parameter is bound. Every write
		/// goes through an EditableObjectScopeHelper scope on the context.
		/// </summary>
		public class KeywordEntry : NotifyPropertyChangedBase
		{
			IMCConfigParameterEditor _context;

			MCConfigKeywordFunc _keyword;

			public IMCConfigParameter Keyword
			{
				get { return _keyword; }
				private set
				{
					// Unhooks the old parameter, binds the new one (anything that is not an
					// MCConfigKeywordFunc becomes null), refreshes every dependent property, and
					// only then releases the old parameter through the context.
					if (_keyword != value)
					{
						if (_keyword != null)
						{
							_keyword.PropertyChanged -= OnParameterPropertyChanged;
						}
						var oldKeyword = _keyword;

						_keyword = value as MCConfigKeywordFunc;
						if (_keyword != null)
						{
							_keyword.PropertyChanged += OnParameterPropertyChanged;
						}
						NotifyPropertyChanged(nameof(Keyword));
						NotifyPropertyChanged(nameof(Name));
						NotifyPropertyChanged(nameof(Func));
						NotifyPropertyChanged(nameof(MinParams));
						NotifyPropertyChanged(nameof(MaxParams));
						NotifyPropertyChanged(nameof(Comment));
						NotifyPropertyChanged(nameof(IsValueEditable));
						NotifyPropertyChanged(nameof(HasNameError));

						if (oldKeyword != null && _context != null)
							_context.ReleaseParameter(oldKeyword);
					}
				}
			}

			private void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				// A change to the parameter's Value refreshes the columns read from its Value
				// fields; Comment changes are forwarded under their own name.
				if (e.PropertyName == nameof(Keyword.Value))
				{
					NotifyPropertyChanged(nameof(Name));
					NotifyPropertyChanged(nameof(Func));
					NotifyPropertyChanged(nameof(MinParams));
					NotifyPropertyChanged(nameof(MaxParams));
				}
				if (e.PropertyName == nameof(Keyword.Comment))
				{
					NotifyPropertyChanged(e.PropertyName);
				}
			}

			protected MCConfigEditorPage_Keywords _page;

			private void UpdateParameterInstance()
			{
				// Captures the current value and comment before switching. For example, renaming
				// FOO to BAR when no BAR exists requests BAR, copies FOO's value and comment into
				// it, and releases FOO through the Keyword setter; if BAR already exists, its own
				// values are kept.
				if (_context != null)
				{
					var _ = this.Name;
					string value = this._keyword?.Value;
					string comment = this.Comment;
					bool isCreatingNew = _page.FindParameter(this.Name) == null; // Creating new entry when current parameter doesn't exist.
					Keyword = _page.RequestParameter(this.Name);
					if (isCreatingNew)
					{ // If we're creating a new param, then copy old values
						if (_keyword != null)
							_keyword.Value = value;
						this.Comment = comment;
					}
				}
			}
			private string _name;

			public virtual string Name
			{
				get { return _name; }
				set
				{
					if (_name != value)
					{
						// Stored upper-cased, so "my_keyword_1" becomes "MY_KEYWORD_1", and null
						// becomes empty. The change check compares the raw input, so typing "foo"
						// over "FOO" still re-requests the parameter.
						_name = string.IsNullOrEmpty(value) ? string.Empty : value.ToUpperInvariant();
						NotifyPropertyChanged(nameof(Name));
						if (_context != null)
						{
							UpdateParameterInstance();
							NotifyPropertyChanged(nameof(Name));
						}
					}
					// Runs on every set, changed or not, and needs _page to be assigned.
					_page.RemoveParameterIfEmpty(this, _page.__colName);
				}
			}

			public bool HasNameError
			{
				// True when a name was entered but no keyword parameter could be bound to it.
				get { return !string.IsNullOrWhiteSpace(Name) && Keyword == null; }
			}

			private bool StringsAreEqual(string a, string b)
			{
				// Treats null, empty and whitespace-only strings as equal, so the grid handing
				// back "" for a null field causes no write; other strings use a culture-sensitive,
				// case-sensitive comparison.
				return (string.IsNullOrWhiteSpace(a) && string.IsNullOrWhiteSpace(b)) || string.Compare(a, b) == 0;
			}

			public string Func
			{
				get
				{
					if (_keyword == null)
						return string.Empty;
					return _keyword.ValueFuncName;
				}
				set
				{
					if (_keyword != null && !StringsAreEqual(_keyword.ValueFuncName, value))
					{
						using (new EditableObjectScopeHelper(_context)) // Block context EditableObject until leaving scope
						{
							_keyword.ValueFuncName = value;
						}
						NotifyPropertyChanged(nameof(Func));
					}
				}
			}

			public int MinParams
			{
				get
				{
					// -1 signals an unbound row; the setter ignores writes while unbound.
					if (_keyword == null)
						return -1;
					return _keyword.ValueMinParams;
				}
				set
				{
					if (_keyword != null && _keyword.ValueMinParams != value)
					{
						using (new EditableObjectScopeHelper(_context)) // Block context EditableObject until leaving scope
						{
							_keyword.ValueMinParams = value;
						}
						NotifyPropertyChanged(nameof(MinParams));
					}
				}
			}
			public int MaxParams
			{
				get
				{
					if (_keyword == null)
						return -1;
					return _keyword.ValueMaxParams;
				}
				set
				{
					if (_keyword != null && _keyword.ValueMaxParams != value)
					{
						using (new EditableObjectScopeHelper(_context)) // Block context EditableObject until leaving scope
						{
							_keyword.ValueMaxParams = value;
						}
						NotifyPropertyChanged(nameof(MaxParams));
					}
				}
			}

			public virtual string Comment
			{
				get
				{
					if (_keyword == null)
						return string.Empty;
					return _keyword.Comment;
				}
				set
				{
					if (_keyword != null && !StringsAreEqual(_keyword.Comment, value))
					{
						using (new EditableObjectScopeHelper(_context)) // Block context EditableObject until leaving scope
						{
							_keyword.Comment = value;
						}
						NotifyPropertyChanged(nameof(Comment));
					}
				}
			}

			public bool IsValueEditable => _keyword != null;

			public KeywordEntry(IMCConfigParameter keyword, IMCConfigParameterEditor context, MCConfigEditorPage_Keywords page)
			{
				this._page = page;
				this._context = context;
				// Set through the property so the PropertyChanged hook is attached; _name is then
				// assigned directly from ValueKeywordName, which avoids the Name setter requesting
				// the parameter again.
				this.Keyword = keyword;
				if (Keyword != null)
				{
					_name = _keyword.ValueKeywordName;
				}
			}

			public KeywordEntry(string name, string func, IMCConfigParameterEditor context, MCConfigEditorPage_Keywords page)
			{
				this._page = page;
				this._context = context;
				this._name = name;
				// Requested while the page's _isRequestingParameter flag is set, so the context's
				// add event creates no extra row. A new parameter starts with the given function
				// and 0 for both parameter counts.
				_keyword = _page.RequestParameter(name) as MCConfigKeywordFunc;
				if (_keyword != null)
				{
					_keyword.ValueFuncName = func;
					_keyword.ValueMinParams = 0;
					_keyword.ValueMaxParams = 0;
				}
			}

			/// <summary>
			/// Used for rows the grid creates itself; OnParametersCollectionChanged supplies the
			/// page and context afterwards.
			/// </summary>
			public KeywordEntry()
			{
				this._page = null;
				this._context = null;
			}

			public void AssignContext(IMCConfigParameterEditor context, MCConfigEditorPage_Keywords page)
			{
				_page = page;
				_context = context;
				if (_context != null)
					Keyword = _page.RequestParameter(Name);
			}

			public bool HasContext => _context != null;

			/// <summary>
			/// Used by RemoveParameterIfEmpty to decide whether a row is blank.
			/// </summary>
			public bool HasAnyProperty => !string.IsNullOrWhiteSpace(Name) || !string.IsNullOrWhiteSpace(Func) || !string.IsNullOrWhiteSpace(Comment);

			public bool IsLast => _page.Keywords.LastOrDefault() == this;

		}

		public IEnumerable<KeywordEntry> Keywords => _keywords;


		#region Global event handling

		private void OnEditorControlLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			FrameworkElement uielem = sender as FrameworkElement;
			// Gives focus to an editing control when it loads, so typing goes straight into it.
			if (uielem != null && !uielem.IsFocused)
				uielem.Focus();
		}

		private void OnParameterBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			KeywordEntry pe = e.Row.Item as KeywordEntry;
			// Editing is cancelled only for rows that are unbound or are not KeywordEntry items
			// while the page is not in edit mode; bound rows can start editing either way.
			if (pe == null || !pe.IsValueEditable)
			{
				if (!IsEditing)
					e.Cancel = true;
			}
		}

		private void OnGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			// A committed cell edit is escalated to a row commit. CommitEdit raises CellEditEnding
			// again, and _commiting stops that second call from recursing.
			if (e.EditAction == DataGridEditAction.Commit && !_commiting)
			{
				_commiting = true;
				__grid.CommitEdit(DataGridEditingUnit.Row, true);
				_commiting = false;
			}
		}

		private void OnGridContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			DataGrid grid = e.Source as DataGrid;
			// Commits any pending row edit before the menu's commands act on the rows.
			if (grid != null)
				grid.CommitEdit(DataGridEditingUnit.Row, true);

		}

		private void OnGridPreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Tab:
					{
						var cci = this.__grid.CurrentCell;
						DataGridRow row = __grid.ItemContainerGenerator.ContainerFromItem(cci.Item) as DataGridRow;
						if (row != null && row.IsEditing)
						{
							bool back = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
							// Note: For some reason, when we're just at the end of editing 
							// '= ' textedit (flipview) control, DataGridRow.IsEditing is accurate, 
							// but we do not have the edit grid so can't access the textbox
							// we wish to focus on. For this, we need to start checking again at
							// the next dispatch cycle.
							// But, if we're not at the end of editing a row, then waiting one more
							// cycle will cause a significantly noticeable delay in switching cells.
							this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
							{
								// In the meantime, the flipview textbox may have been destroyed, 
								// so cache the row once more.
								row = __grid.ItemContainerGenerator.ContainerFromItem(cci.Item) as DataGridRow;
								if (row != null)
								{
									DataGridCellsPresenter presenter = row.FindVisualChildByType<global::System.Windows.Controls.Primitives.DataGridCellsPresenter> (true);
									if (presenter != null)
									{
										var colIndex = __grid.Columns.IndexOf(cci.Column);
										var colCount = __grid.Columns.Count;
										if (colIndex >= 0)
										{
											// Moves one column within the same row without
											// wrapping. For example, Shift+Tab in column 0 gives
											// -1 and nothing happens. The handler never sets
											// e.Handled, so the grid's own Tab handling also runs.
											int targetIndex = back ? colIndex - 1 : colIndex + 1;
											if (targetIndex < 0 || targetIndex >= colCount)
												return;
											var nextCell = presenter.ItemContainerGenerator.ContainerFromIndex(targetIndex) as DataGridCell;
											if (nextCell != null)
											{
												__grid.SelectedItem = __grid.CurrentItem = cci.Item;
												__grid.CurrentCell = new DataGridCellInfo(nextCell);
												nextCell.Focus();
												if (!row.IsEditing)
													__grid.BeginEdit();
											}
										}
									}
								}
							}));
						}
					}
					break;
				case Key.Return:
					{
						var cci = this.__grid.CurrentCell;
						DataGridRow row = __grid.ItemContainerGenerator.ContainerFromItem(cci.Item) as DataGridRow;
						if (row != null && row.IsEditing)
						{
							// Note: If we don't wait for next dispatch cycle, the flipview textbox may be temporarily 
							// destroyed, making the row not editing. So we'll have to wait.
							this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
							{
								// Re-select destination, which kicks back in edit mode
								__grid.SelectedItem = __grid.CurrentItem = cci.Item;
								// Re-selecting the same cell after the Return key's own handling
								// puts the row back into edit mode on that cell.
								__grid.CurrentCell = new DataGridCellInfo(cci.Item, cci.Column);
							}));
						}
					}
					break;
			}
		}


		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		// This method is called by the Set accessor of each property.
		// The CallerMemberName attribute that is applied to the optional propertyName
		// parameter causes the property name of the caller to be substituted as an argument.
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

	}
}
