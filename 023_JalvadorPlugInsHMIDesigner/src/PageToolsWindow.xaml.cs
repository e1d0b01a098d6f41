/*
 * Edits the bindings, event action lists, user variables and styles of one page in a dialog,
 * working on wrapper objects built from the page editor's content hosts rather than on the hosts
 * themselves. The constructor wraps every host and then the page host through AddHostData, queues
 * all wrappers for one batch validation whose result sets DataValid, and hands the three shared
 * ObservableCollections to a ValidityStatusObserver. The observer re-validates rows after edits,
 * keeps aggregate validity flags and raises DataModified. Each tab's list gets its ItemsSource
 * only when the tab is first selected. On OK the wrappers are checked, all hosts are cleared
 * inside an undo group and then rebuilt from the wrappers; closing with unsaved changes asks
 * before discarding them.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Jalvador;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	///   Interaction logic for PageToolsWindow.xaml
	/// </summary>
	public partial class PageToolsWindow : TWindow, INotifyPropertyChanged, IHelp
	{
		/// <summary>
		/// Page editor whose hosts are read in the constructor and rewritten in ButtonOk_Click;
		/// several handlers check its IsDisposed flag and do nothing once it is gone.
		/// </summary>
		private PageEditor _editor;

		//	To ensure error tooltips for defective property or event bindings show correctly (without the need to switch windows,)
		//		the window is best to own a shared instance of this control from the start.
		private ErrorTooltip _tooltipFieldError;

		/// <summary>
		///		Common source of validation.
		/// </summary>
		private IValidatorInEditorContext _validator;

		/// <summary>
		/// Style groups per host: GetOrCreate adds one for each host in AddHostData, the styles tab
		/// lists them, and ApplyToTargets writes them back on OK.
		/// </summary>
		private StyleManagerControl.StyleManager _stylesRoot;

		/// <summary>
		/// Static, so the last selected tab carries over to the next window instance; it is
		/// restored in the constructor and saved in OnClosed and by ActiveTab.
		/// </summary>
		private static int _lastTabActive = 0;

		public const int TAB_BINDINGS = 0;
		public const int TAB_EVENTS = 1;
		public const int TAB_STYLES = 2;

		/// <summary>
		/// True only while OnClosed runs, so tab selection changes raised during teardown do not
		/// start lazy loading.
		/// </summary>
		private bool _inOnClosed;


		public string HelpKeyword
		{
			// Help topic key returned for IHelp.
			get { return "HMI/HMI_Component_Reference"; }
		}


		/// <summary>
		///		Event to raise when a property changes its value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so property setters call this
		/// without arguments.
		/// </summary>
		public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		/// <summary>
		/// Starts as Validating and becomes Valid or Invalid once the batch validation started by
		/// the constructor reports back.
		/// </summary>
		public enum DataValidity
		{
			Validating,
			Invalid,
			Valid
		}

		/// <summary>
		///		Custom dependency property: for an ambient color to reflect current window validity.
		/// </summary>
		public static readonly DependencyProperty DataValidProperty =
				DependencyProperty.Register("DataValid", typeof(DataValidity), typeof(PageToolsWindow),
					new PropertyMetadata(DataValidity.Validating));      // Original value

		/// <summary>
		/// Written from OnItemsValidationAccomplished through the dispatcher.
		/// </summary>
		public DataValidity DataValid
		{
			get { return (DataValidity)GetValue(DataValidProperty); }
			set { SetValue(DataValidProperty, value); }
		}



		/// <summary>
		/// Backing field of ValidityObserver; disposed both on OK and in OnClosed.
		/// </summary>
		private PageToolsWindow.ValidityStatusObserver _validityObserver;

		public PageToolsWindow(PageEditor editor, IValidatorInEditorContext validator)
		{
			Title = string.Format(Localizable.TitlePageToolsX, editor.Page.Name);
			// Bindings declared on the window resolve against its own properties, such as
			// ValidityObserver, StyleCount and VarCount.
			this.DataContext = this;

			DataValid = DataValidity.Validating;
			_tooltipFieldError = new ErrorTooltip();
			if (validator == null)
				throw new ArgumentNullException("validator");
			// Wrapping the given validator lets validation find variables that exist only in this
			// window's edited lists and have not yet been written to the hosts.
			this._validator = new MyValidator(this, validator);
			ValidatorHelper.SetValidator(this, this._validator);      // To establish visual DataContext for individual controls
			if (editor == null)
				throw new ArgumentNullException("editor");
			// Items are appended by AddHostData; when the whole batch finishes,
			// OnItemsValidationAccomplished receives the combined result.
			var validation = new AsyncValidationHelper.BatchValidation(this._validator, OnItemsValidationAccomplished);

			_editor = editor;
			_stylesRoot = new StyleManagerControl.StyleManager(this._editor);
			// Every child host is wrapped first and the page host last, so each gets its rows, a
			// variable list and a style group.
			foreach (var host in _editor.EditorControl.Hosts)
			{
				AddHostData(host, validation);
			}
			AddHostData(_editor.PageHost, validation);

			// Scheduled only after every item has been appended, so a single result covers the
			// whole page.
			AsyncValidationHelper.ScheduleValidation(validation);

			// Orders rows by control name, then member name; string.Compare puts null before any
			// text. Example: (Btn1, Text), (Btn1, Visible), (Btn2, Text).
			_propertyBindings.Sort((x, y) =>
			{
				int result = string.Compare(x?.UIControl, y?.UIControl);
				if (result != 0)
					return result;
				return string.Compare(x?.UIMember, y?.UIMember);
			});
			_eventActions.Sort((x, y) =>
			{
				int result = string.Compare(x?.UIControl, y?.UIControl);
				if (result != 0)
					return result;
				return string.Compare(x?.UIMember, y?.UIMember);
			});
			// Variable lists are ordered by their host's content name.
			_varLists.Sort((x, y) =>
			{
				return string.Compare(x.Target.ContentName, y.Target.ContentName);
			});

			// A separate collection built once here, ordered by target name; this, not StyleSrc,
			// becomes the styles tab's source.
			var stylesList = new ObservableCollection<StyleManagerControl.StyleSet>(
						from x in _stylesRoot.Groups
						orderby x.Target.ContentName
						select x);
			// Seeded from the page host and written back to it in ButtonOk_Click.
			BindingsRefreshTime = editor.EditorControl.PageHost.BindingRefreshPeriod;

			// Created after all lists are filled, so the observer's constructor subscribes to
			// every existing row and computes the initial flags.
			this.ValidityObserver = new ValidityStatusObserver(this._propertyBindings, this._eventActions, this._varLists, this._validator);
			_stylesRoot.DataChanged += _stylesRoot_AssociationsChanged;

			// Must run before the next lines, which use controls named in the XAML.
			InitializeComponent();

			// Each list control is paired with its data here, but ItemsSource stays unset until
			// OnTabSelectionChanged assigns it.
			_contentLoadedFlag[this.__PropertyBindingsList] = _propertyBindings;
			_contentLoadedFlag[this.__EventBindingsList] = _eventActions;
			_contentLoadedFlag[this.__StyleList] = stylesList;
			_contentLoadedFlag[this.__VarsList] = _varLists;

			// The handler is attached before the saved tab is selected, so selecting it can
			// trigger lazy loading of that tab's list.
			this.__tabbedView.SelectionChanged += OnTabSelectionChanged;
			this.__tabbedView.SelectedIndex = _lastTabActive;

		}

		/// <summary>
		/// Only properties and events that already have a binding or action list get a row. Each
		/// row starts with IsValid true and keeps it until the batch validation decides.
		/// </summary>
		private void AddHostData(ContentHost host, AsyncValidationHelper.BatchValidation toValidate)
		{
			foreach (var prop in host.PropertyHosts)
			{
				if (prop.Binding != null)
				{
					var pdb = new PropertyDataBindingForUIElement(prop.Binding, host.ContentName, prop.Descriptor.Name);
					_propertyBindings.Add(pdb);
					// Property bindings are validated in the context of the row's UIControl, event
					// lists and variables in the host's content name.
					toValidate.Append(pdb, pdb.UIControl);
					pdb.IsValid = true;
				}
			}
			foreach (var evt in host.EventHosts)
			{
				if (evt.ActionList != null)
				{
					var actionList = new EventActionListForUIElement(evt.ActionList, evt.Host.ContentName, evt.Descriptor.Name);
					_eventActions.Add(actionList);
					toValidate.Append(actionList, host.ContentName);
					actionList.IsValid = true;
				}
			}
			// Every host gets a variable list, even when it has no variables, because MyValidator
			// and the attach logic look up lists by host. The list's constructor also adds its
			// variables' bindings to _propertyBindings.
			var varList = new VarEntriesForUIElement(host, this);
			varList.Modified += OnVarList_Modified;
			_varLists.Add(varList);
			foreach (var v in varList.Variables)
			{
				toValidate.Append(v, host.ContentName);
			}
			// Makes sure a style group exists for this host.
			_stylesRoot.GetOrCreate(host);
		}

		/// <summary>
		/// Dispatcher.BeginInvoke moves the update to the window's thread, where the dependency
		/// property has to be set.
		/// </summary>
		private void OnItemsValidationAccomplished(IEnumerable<ValidatableNode> items, bool allValid)
		{
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				this.DataValid = allValid ? DataValidity.Valid : DataValidity.Invalid;
			}));
		}

		/// <summary>
		/// Only changes other than StyleModified, which can change the number of styles, trigger a
		/// StyleCount refresh.
		/// </summary>
		private void _stylesRoot_AssociationsChanged(StyleManagerControl.StyleManager.StyleChangeAction action, StyleManagerControl.StyleItem item)
		{
			if (action != StyleManagerControl.StyleManager.StyleChangeAction.StyleModified)
			{
				this.NotifyPropertyChanged("StyleCount");
			}
		}

		/// <summary>
		/// Recomputed on every read as the sum of all groups' counts; change notification comes
		/// from _stylesRoot_AssociationsChanged.
		/// </summary>
		public int StyleCount
		{
			get
			{
				int c = 0;
				foreach (var ss in this._stylesRoot.Groups)
				{
					c += ss.StyleCount;
				}
				return c;
			}
		}

		/// <summary>
		/// Raised by each variable list's Modified event, which fires on adds, removals and entry
		/// edits.
		/// </summary>
		private void OnVarList_Modified(object sender, EventArgs e)
		{
			this.NotifyPropertyChanged("VarCount");
		}

		/// <summary>
		/// Sum of variables across all host lists, recomputed on every read.
		/// </summary>
		public int VarCount
		{
			get
			{
				int c = 0;
				foreach (var vl in this._varLists)
				{
					c += vl.VarsCount;
				}
				return c;
			}
		}


		/// <summary>
		/// SelectionChanged is a routed event, so selections inside the lists also arrive here. The
		/// handler always looks at the tab control's current tab and does nothing once that tab's
		/// list has an ItemsSource.
		/// </summary>
		private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if ((_editor.IsDisposed) || _inOnClosed)
			{
				return;
			}
			if (__tabbedView.SelectedItem is TabItem tab)
			{
				// find visual descendant of current tab which implies lazy loading
				ItemsControl list = null;
				// Finds the registered list control that sits inside the selected tab.
				foreach (var itemsCtrl in _contentLoadedFlag.Keys)
				{
					if (itemsCtrl.IsLogicalDescendantOf(tab))
					{
						list = itemsCtrl;
						break;
					}
				}
				if (list != null)
				{
					var itemsSrc = this.GetItemsSource(list);
					// Only the first visit to a tab assigns the data; later visits find
					// ItemsSource already set.
					if (list.ItemsSource == null)
					{
						// Set before the deferred assignment and reset in finally, so it clears
						// even if generating the items throws.
						this.IsLoadingData = true;
						// Background priority lets the tab switch render first, with the item
						// generation running afterwards.
						Dispatcher.BeginInvoke((Action)(() =>
						{
							try
							{
								list.ItemsSource = itemsSrc;
							}
							finally
							{
								this.IsLoadingData = false;
							}
						}), DispatcherPriority.Background);
					}
				}
			}
		}




		public PageToolsWindow.ValidityStatusObserver ValidityObserver
		{
			get => _validityObserver;
			set
			{
				// Raises a change only when another observer instance is assigned.
				if (value != _validityObserver)
				{
					_validityObserver = value;
					NotifyPropertyChanged();
				}
			}
		}



		/// <summary>
		/// Switches to the given tab, selects and focuses the faulty item, and shows a persistent
		/// tooltip under its row. When the list has no container for the item, only selection and
		/// focus happen.
		/// </summary>
		private void ErrorOnItem(object item, TabItem tab, System.Windows.Controls.Primitives.Selector view, string errorMessage)
		{
			this.__tabbedView.SelectedItem = tab;
			view.SelectedItem = item;
			view.BringIntoView();
			view.Focus();
			if (view.ItemContainerGenerator.ContainerFromItem(item) is UIElement ctrl)
			{
				_tooltipFieldError.Show(ctrl, errorMessage, autoHide: false, focusTarget: true, placement: PlacementMode.Bottom);
			}
		}

		/// <summary>
		/// Returns null for a control that was never registered in _contentLoadedFlag.
		/// </summary>
		private System.Collections.IEnumerable GetItemsSource(ItemsControl target)
		{
			System.Collections.IEnumerable result;
			if (_contentLoadedFlag.TryGetValue(target, out result) == false)
				return null;
			return result;
		}


		/// <summary>
		/// Removes every property binding, every event action list and all variables from a host.
		/// ButtonOk_Click calls it on all hosts before writing the edited data back, so hosts
		/// without rows end up with none.
		/// </summary>
		private void ClearBindingsAndActions(ContentHost host)
		{
			foreach (var prop in host.PropertyHosts)
			{
				prop.Binding = null;
			}
			foreach (UserVariable v in host.Variables)
			{
				v.Binding = null;
				v.ActionList = null;
			}
			host.Variables = null;
			foreach (var evt in host.EventHosts)
			{
				evt.ActionList = null;
			}
		}

		/// <summary>
		/// Re-checks names across the whole owning list, because renaming one entry can create or
		/// clear a duplicate on another.
		/// </summary>
		private void OnVarName_TextChanged(object sender, TextChangedEventArgs e)
		{
			var entry = UIExtensions.GetDataContext<VarEntriesForUIElement.VarEntryEx>(sender);
			var varList = entry == null ? null : entry.Owner;
			if (varList != null)
			{
				varList.CheckNames();
			}
		}


		/// <summary>
		///		For detecting local variables' binding changes.
		/// </summary>
		private ObservableCollection<PageToolsWindow.PropertyDataBindingForUIElement> _propertyBindings = new ObservableCollection<PageToolsWindow.PropertyDataBindingForUIElement>();

		/// <summary>
		///		For detecting variables' list changes.
		/// </summary>
		private ObservableCollection<PageToolsWindow.VarEntriesForUIElement> _varLists = new ObservableCollection<PageToolsWindow.VarEntriesForUIElement>();

		/// <summary>
		/// Event action rows shared with ValidityStatusObserver and written back to the hosts on
		/// OK.
		/// </summary>
		private ObservableCollection<PageToolsWindow.EventActionListForUIElement> _eventActions = new ObservableCollection<EventActionListForUIElement>();

		/// <summary>
		/// Maps each tab's list control to the data it shows once loaded; OnTabSelectionChanged
		/// looks up by control and OnClosed clears it.
		/// </summary>
		private Dictionary<ItemsControl, System.Collections.IEnumerable> _contentLoadedFlag = new Dictionary<ItemsControl, System.Collections.IEnumerable>();


		/// <summary>
		///		The composition of Bindings XAML code is sometimes too heavy and cannot be shown in time when user opens given page-tool editor
		///		or flips to a tab. We need to generate the control content lazily when the List or DataGrid is touched by rendering
		///		pass for the first time.
		/// </summary>
		public System.Collections.IEnumerable BindingSrc
		{
			get
			{
				return this._propertyBindings;
			}
		}

		/// <summary>
		///		The composition of Events XAML code is sometimes too heavy and cannot be shown in time when user opens given page-tool editor
		///		or flips to a tab. We need to generate the control content lazily when the List or DataGrid is touched by rendering
		///		pass for the first time.
		/// </summary>
		public System.Collections.IEnumerable EventSrc
		{
			get
			{
				return this._eventActions;
			}
		}

		/// <summary>
		///		The composition of Styles XAML code is sometimes too heavy and cannot be shown in time when user opens given page-tool editor
		///		or flips to a tab. We need to generate the control content lazily when the List or DataGrid is touched by rendering
		///		pass for the first time.
		/// </summary>
		public IEnumerable StyleSrc
		{
			get
			{
				return this._stylesRoot.Groups;
			}
		}

		/// <summary>
		///		The composition of Variables XAML code is sometimes too heavy and cannot be shown in time when user opens given page-tool editor
		///		or flips to a tab. We need to generate the control content lazily when the List or DataGrid is touched by rendering
		///		pass for the first time.
		/// </summary>
		public IEnumerable VarSrc
		{
			get
			{
				return this._varLists;
			}
		}

		private IValidatorInEditorContext Validator
		{
			get
			{
				return this._validator;
			}
		}


		/// <summary>
		/// Validator that first answers from the variable lists edited in this window and falls
		/// back to the parent validator.
		/// </summary>
		private class MyValidator : ValidatorInEditorContextAggregate
		{
			private PageToolsWindow _wnd;

			public MyValidator(PageToolsWindow wnd, IValidatorInEditorContext parent)
				: base(parent)
			{
				_wnd = wnd;
			}

			/// <summary>
			/// A control name that carries a page other than the edited one yields null, so the
			/// parent validator decides. An empty control part, or the page host's own name
			/// compared case-insensitively, maps to the page host's list; any other name maps to
			/// the list whose host name matches it case-insensitively.
			/// </summary>
			private VarEntriesForUIElement GetVarList(string controlName)
			{
				PageEditor editor = PageEditor;

				MCSourceToFixedControlProperty.SplitControlName(controlName, out string pageName, out string ctrlName);

				if (string.IsNullOrEmpty(pageName) || (pageName == editor.Page.Name))
				{
					var pageHost = editor.PageHost;
					if (string.IsNullOrEmpty(ctrlName) || ctrlName.Equals(pageHost.ContentName, StringComparison.OrdinalIgnoreCase))
					{
						return _wnd._varLists.FirstOrDefault(vl => vl.Target == pageHost);
					}
					else
					{
						return _wnd._varLists.FirstOrDefault(vl => ctrlName.Equals(vl.Target.ContentName, StringComparison.OrdinalIgnoreCase));
					}
				}
				return null; // page name - but not the edited one
			}

			public override bool HasControlVariable(string controlName, string variableName,
				out CommunicationsLibrary.EDPROG.VariableType valueType, List<string> errorReport)
			{
				// The local lookup runs first; only when it fails does the base validator get the
				// name and may add to errorReport.
				return HasLocallyDefinedVar(controlName, variableName, out valueType) ||
					base.HasControlVariable(controlName, variableName, out valueType, errorReport);
			}

			public override bool HasControlPropertyOrVariable(string controlName, string propVarName,
				bool bindableOnly, out CommunicationsLibrary.EDPROG.VariableType valueType, out bool isVariable, List<string> errorReport)
			{
				// A locally defined variable is reported as a variable without asking the base
				// validator.
				if (HasLocallyDefinedVar(controlName, propVarName, out valueType))
				{
					isVariable = true;
					return true;
				}
				else
				{
					return base.HasControlPropertyOrVariable(controlName, propVarName, bindableOnly, out valueType, out isVariable, errorReport);
				}
			}

			/// <summary>
			/// With no list for the control, valueType is set to Boolean only to satisfy the out
			/// parameter; the false result is what callers use.
			/// </summary>
			private bool HasLocallyDefinedVar(string controlName, string variableName, out CommunicationsLibrary.EDPROG.VariableType valueType)
			{
				var vl = GetVarList(controlName);
				if (vl != null)
				{
					var v = vl.Variables.FirstOrDefault(vx => string.Equals(vx.Name, variableName, StringComparison.OrdinalIgnoreCase));
					valueType = UserVariableBase.TypeToVariableType(v?.TypeInfo?.Type);
					return v != null;
				}
				else
				{
					valueType = CommunicationsLibrary.EDPROG.VariableType.Boolean;
					return false;
				}
			}

			/// <summary>
			/// When a local list exists, only its variables are returned, even if it is empty, and
			/// the base validator is not consulted.
			/// </summary>
			public override IEnumerable<Tuple<string, string, object>> EnumVariablesOfControl(string controlName, object marker)
			{
				var vl = GetVarList(controlName);
				if (vl != null)
				{
					return vl.Variables.Select(v => Tuple.Create(v.Name, v.TypeInfo.Type.FullName, marker));
				}
				return base.EnumVariablesOfControl(controlName, marker);
            }

        }

		/// <summary>
		///		Exposes the UI control name of its source as a name.
		/// </summary>
		public class NamedOwnerProxy : INamed
		{
			private IControlAndMember _src;

			public NamedOwnerProxy(IControlAndMember src)
			{
				if (src == null)
					throw new ArgumentNullException("src");
				_src = src;
			}


			public string Name
			{
				get
				{
					return _src.UIControl;
				}
			}

		}


		/// <summary>
		/// Event action list row for one control and event. The actions it holds are clones of the
		/// original list's actions, and its PropertyChanged, Action_PropertyChanged and action
		/// collection changes are watched by ValidityStatusObserver.
		/// </summary>
		public class EventActionListForUIElement : EventActionList, IControlAndMemberValidation
		{
			private NamedOwnerProxy _namedOwnerProxy;

			public EventActionListForUIElement(EventActionList original, string uiControl, string uiMember)
			{
				// Hooked before the clones are added, so each cloned action also gets its
				// PropertyChanged subscription.
				Actions.CollectionChanged += OnActions_CollectionChanged;

				// With a null original, which ButtonNew_Click uses for a new row, UIControl,
				// UIMember and NamedOwner all stay null.
				if (original != null)
				{
					foreach (var ev in original.Actions)
					{
						Actions.Add(ev.Clone());
					}
					_uiControl = uiControl;
					_uiMember = uiMember;
					this.ExtraExecTimeout = original.ExtraExecTimeout;
					this.ContinueOnExecuteError = original.ContinueOnExecuteError;

					_namedOwnerProxy = new NamedOwnerProxy(this);
				}
			}

			private void OnActions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
			{
				if (sender is ObservableCollection<EventActionBase> actions)
				{
					
					// Only Add and Remove are handled; other collection actions leave
					// subscriptions as they are.
					switch (e.Action)
					{
						case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
							foreach (var item in e.NewItems)
							{
								if (item is EventActionBase eab)
								{
									// to avoid double-subscription if Add went before Remove
									eab.PropertyChanged -= OnAction_PropertyChanged;
									eab.PropertyChanged += OnAction_PropertyChanged;
								}
							}
							break;

						case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
							foreach (var item in e.OldItems)
							{
								if (item is EventActionBase eab)
								{
									eab.PropertyChanged -= OnAction_PropertyChanged;
								}
							}
							break;
					}
				}
			}

			private void OnAction_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				// Re-raised with the list as sender, so the observer re-validates the whole list
				// as one node.
				this.Action_PropertyChanged?.Invoke(this, e);
			}

			// flat notification of anything deeply below that could make parent view invalid
			public event PropertyChangedEventHandler Action_PropertyChanged;


			private string _uiControl;
			private bool _hasValidUIControl;
			private string _uiMember;
			private bool _hasValidUIMember;
			
			public string UIControl
			{
				get { return _uiControl; }
				set
				{
					if (_uiControl != value)
					{
						_uiControl = value;
						NotifyPropertyChanged();
					}
				}
			}

			/// <summary>
			/// Written by ValidateNodeData; raises PropertyChanged only when the value flips.
			/// </summary>
			public bool HasValidUIControl
			{
				get { return _hasValidUIControl; }
				set
				{
					if (_hasValidUIControl != value)
					{
						_hasValidUIControl = value;
						NotifyPropertyChanged();
					}
				}
			}

			public string UIMember
			{
				get { return _uiMember; }
				set
				{
					if (_uiMember != value)
					{
						_uiMember = value;
						NotifyPropertyChanged();
					}
				}
			}

			public bool HasValidUIMember
			{
				get { return _hasValidUIMember; }
				set
				{
					if (_hasValidUIMember != value)
					{
						_hasValidUIMember = value;
						NotifyPropertyChanged();
					}
				}
			}


			public INamed NamedOwner
			{
				get { return this._namedOwnerProxy; }
			}



			public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
			{
				HasValidUIControl = validator.HasControl(UIControl, _error);
				// The event is looked up only when the control exists, so a missing control makes
				// both flags false.
				HasValidUIMember = HasValidUIControl && validator.HasControlEvent(UIControl, UIMember, _error);

				// Valid only when base validation of the actions passes and both the control and
				// the event exist.
				return base.ValidateNodeData(validator, contextControlName, location) && HasValidUIControl && HasValidUIMember;
			}
		}


		/// <summary>
		///		An enhanced VarEntry to support owning list and convert its value to UserVariable.
		/// </summary>
		public class VarEntriesForUIElement
		{
			private PageToolsWindow _wnd;

			public VarEntriesForUIElement(ContentHost host, PageToolsWindow wnd)
			{
				this._wnd = wnd;
				Target = host;
				var validator = wnd.Validator;
				// Each existing variable's binding is cloned into a wrapper and added to the
				// window's bindings list, so variable bindings appear as binding rows and stay
				// linked to the entry.
				foreach (UserVariable uv in host.Variables)
				{
					PageToolsWindow.PropertyDataBindingForUIElement pdb = null;
					if (uv.Binding != null)
					{
						pdb = new PropertyDataBindingForUIElement(uv.Binding.Clone(), host.ContentName, uv.Name);
						wnd._propertyBindings.Add(pdb);
					}
					var vee = this.AddVariable(uv.Name, uv.Type.FullName, uv.Value, pdb, uv.ActionList, validator);
					// Each entry is validated on creation against the wrapped validator, in the
					// context of its host.
					vee.ValidateAgainst(validator, host.ContentName);

				}
			}

			/// <summary>
			/// The type is looked up by full name, ignoring case, among the supported types; an
			/// unsupported name gives a null TypeInfo. The new entry adds itself to this list, so
			/// callers need not add it.
			/// </summary>
			public VarEntryEx AddVariable(string varName, string typeName, object value,
							PropertyDataBinding binding, EventActionList actionList, IValidatorInEditorContext validator)
			{
				UserVariableBase.SupportedTypeInfo typeInfo;
				typeInfo = UserVariableBase.SupportedTypes.FirstOrDefault(ti => ti.Type.FullName.Equals(typeName, StringComparison.OrdinalIgnoreCase));

				return new VarEntryEx(varName, typeInfo, value, binding, actionList, this, validator);
			}

			/// <summary>
			/// Returns null when the name is fine, otherwise the first error found: empty, invalid
			/// characters, or a case-insensitive duplicate at any other index. Example: "var1" and
			/// "VAR1" both get the duplicate error, each ignoring only its own index.
			/// </summary>
			private string CheckVariableName(int index, string name)
			{
				string result = null;
				if (this._variables.Count > 0)
				{
					if (string.IsNullOrWhiteSpace(name))
					{
						result = string.Format(Localizable.ErrNameCannotBeEmpty);
					}
					else if (UserVariableBase.HasNameInvalidCharacters(name))
					{
						result = string.Format(Localizable.ErrNameContainsInvalidSymbols);
					}
					else
					{
						int i = 0;
						foreach (var host in _variables)
						{
							if (i != index && string.Compare(host.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
							{
								result = Localizable.StrNameIsAlreadyPresent;
								break;
							}
							++i;
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Sets or clears the name error on every entry; run after any rename, because validity
			/// depends on the other names.
			/// </summary>
			public void CheckNames()
			{
				for (int i = 0; i < _variables.Count; ++i)
				{
					VarEntryEx item = _variables[i];
					item.SetErrorInName(CheckVariableName(i, item.Name));
				}
			}


			/// <summary>
			/// Only changes that affect saved data or validity raise Modified; any other property
			/// name is ignored.
			/// </summary>
			private void OnVarEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				switch (e.PropertyName)
				{
					case nameof(VarEntry.Name):
					case nameof(VarEntry.TypeInfo):
					case nameof(VarEntry.Value):
					case nameof(VarEntry.HasErrorInValue):
					case nameof(VarEntry.HasErrorInName):
					case nameof(VarEntry.Binding):
					case nameof(VarEntry.ActionList):
						RaiseModified();
						break;
				}
			}


			/// <summary>
			/// Listened to by the window, to refresh VarCount, and by ValidityStatusObserver, to
			/// update AnyVarIsInvalid and DataModified.
			/// </summary>
			public event EventHandler Modified;

			private void RaiseModified()
			{
				Modified?.Invoke(this, EventArgs.Empty);
			}


			/// <summary>
			/// Variable entry that knows its owning list and exposes the host and variable name as
			/// control and member.
			/// </summary>
			public class VarEntryEx : VarEntry, IControlAndMember
			{
				public VarEntriesForUIElement Owner { get; private set; }

				/// <summary>
				/// While AllowGlobalListUpdate is true, swapping the binding keeps the window's
				/// bindings list in step: the old wrapper is removed and a new wrapper is added.
				/// Plain PropertyDataBinding values never enter that list.
				/// </summary>
				public override PropertyDataBinding Binding
				{
					get => base.Binding;
					set
					{
						var old = base.Binding;
						if (old != value)
						{
							if (AllowGlobalListUpdate)
							{
								if (old != null)
								{
									if (old is PageToolsWindow.PropertyDataBindingForUIElement old1)
									{
										Owner._wnd._propertyBindings.Remove(old1);
									}
								}
							}
							base.Binding = value;
							if (AllowGlobalListUpdate)
							{
								if (value != null)
								{
									if (value is PageToolsWindow.PropertyDataBindingForUIElement value1)
									{
										Owner._wnd._propertyBindings.Add(value1);
									}
								}
							}
						}
					}
				}
				/// <summary>
				/// The attach and detach code clears this, because the row it links is already in
				/// the bindings list and must neither be added again nor removed.
				/// </summary>
				public bool AllowGlobalListUpdate = true;


				/// <summary>
				/// Construction has side effects: the entry subscribes its owner to its changes,
				/// joins the owner's list and raises Modified. The owner must be non-null, since
				/// its Target names the context.
				/// </summary>
				public VarEntryEx(string name, UserVariableBase.SupportedTypeInfo typeInfo, object value, PropertyDataBinding binding, EventActionList actionList,
					VarEntriesForUIElement owner, IValidatorInEditorContext validator)
					: base(name, typeInfo, value, binding, actionList, owner.Target.ContentName, validator)
				{
					this.Owner = owner;
					PropertyChanged += owner.OnVarEntry_PropertyChanged;
					owner._variables.Add(this);
					owner.RaiseModified();
				}

				/// <summary>
				/// Owner is cleared first, so a second call finds no owner and does nothing.
				/// </summary>
				public void RemoveFromList()
				{
					var owner = this.Owner;
					this.Owner = null;
					if (owner != null)
					{
						PropertyChanged -= owner.OnVarEntry_PropertyChanged;
						owner._variables.Remove(this);
						owner.RaiseModified();
					}
				}


				/// <summary>
				/// Derived from the owning host and the variable name; both setters throw, because
				/// these values change only through the host and Name.
				/// </summary>
				public string UIControl
				{
					get
					{
						return Owner.Target.ContentName;
					}
					set
					{
						throw new NotSupportedException();
					}
				}

				public string UIMember
				{
					get
					{
						return this.Name;
					}
					set
					{
						throw new NotSupportedException();
					}
				}
				
			}


			public int VarsCount
			{
				get
				{
					return _variables.Count;
				}
			}

			/// <summary>
			/// Live view of the entries; it changes as entries are added or removed.
			/// </summary>
			public IEnumerable<VarEntryEx> Variables
			{
				get
				{
					return _variables;
				}
			}


			/// <summary>
			///		The content host this variable list is associated with.
			/// </summary>
			public ContentHost Target { get; private set; }

			private ObservableCollection<VarEntryEx> _variables = new ObservableCollection<VarEntryEx>();

		}


		/// <summary>
		/// Binding row for one control member. The constructor clones the source binding's MCSource
		/// and copies its other settings, so edits do not touch the host's binding until OK.
		/// </summary>
		public class PropertyDataBindingForUIElement : PropertyDataBinding, IControlAndMemberValidation
		{
			private NamedOwnerProxy _namedOwnerProxy;

			public INamed NamedOwner
			{
				get { return this._namedOwnerProxy; }
			}


			private string _uiControl;
			private bool _hasValidUIControl;
			private string _uiMember;
			private bool _hasValidUIMember;

			public string UIControl
			{
				get { return _uiControl; }
				set
				{
					if (_uiControl != value)
					{
						_uiControl = value;
						NotifyPropertyChanged();
					}
				}
			}

			public bool HasValidUIControl
			{
				get { return _hasValidUIControl; }
				set
				{
					if (_hasValidUIControl != value)
					{
						_hasValidUIControl = value;
						NotifyPropertyChanged();
					}
				}
			}

			public string UIMember
			{
				get { return _uiMember; }
				set
				{
					if (_uiMember != value)
					{
						_uiMember = value;
						NotifyPropertyChanged();
					}
				}
			}

			public bool HasValidUIMember
			{
				get { return _hasValidUIMember; }
				set
				{
					if (_hasValidUIMember != value)
					{
						_hasValidUIMember = value;
						NotifyPropertyChanged();
					}
				}
			}

			/// <summary>
			/// Control existence is checked first; the member must be a bindable property or a
			/// variable of that control. The type and isVariable outputs are not used here.
			/// </summary>
			public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
			{
				HasValidUIControl = validator.HasControl(UIControl, _error);
				CommunicationsLibrary.EDPROG.VariableType vt; bool f;
				HasValidUIMember = HasValidUIControl &&
					validator.HasControlPropertyOrVariable(UIControl, UIMember, /*bindableOnly*/true, out vt, out f, _error);

				return base.ValidateNodeData(validator, contextControlName, location) && HasValidUIControl && HasValidUIMember;
			}


			/// <summary>
			/// The binding argument must be non-null, because its MCSource is dereferenced.
			/// </summary>
			public PropertyDataBindingForUIElement(PropertyDataBinding binding, string ownerName, string memberName)
				: base(binding.MCSource.Clone(), binding.Mode, binding.AllowedMode,
					binding.WriteEvent, binding.RefreshTime, binding.Comment)
			{
				_uiControl = ownerName;
				_uiMember = memberName;

				_namedOwnerProxy = new NamedOwnerProxy(this);
			}
			/// <summary>
			///		DataGrid item.
			/// </summary>
			public PropertyDataBindingForUIElement()
				: base(null, HMIBindingMode.ReadOnly, HMIBindingMode.ReadOnly, "LostFocus", 0, null)
			{
				// A new row has no source, read-only modes, the "LostFocus" write event and
				// refresh time 0; its control and member are chosen later through the context
				// menus.
				_namedOwnerProxy = new NamedOwnerProxy(this);
			}
		}

		/// <summary>
		///		Accumulates validity status from Property Bindings and actions. Raises NotifyPropertyChanged so the
		///		local window's UI can react and update.
		/// </summary>
		public class ValidityStatusObserver : NotifyPropertyChangedBase, IDisposable
		{
			public ValidityStatusObserver(ObservableCollection<PageToolsWindow.PropertyDataBindingForUIElement> propertyBindings,
				ObservableCollection<PageToolsWindow.EventActionListForUIElement> eventActions,
				ObservableCollection<PageToolsWindow.VarEntriesForUIElement> varLists,
				IValidatorInEditorContext validator)
			{
				if (propertyBindings == null)
					throw new ArgumentNullException("propertyBindings");
				this._propertyBindings = propertyBindings;
				if (eventActions == null)
					throw new ArgumentNullException("eventActions");
				this._eventActions = eventActions;
				if (varLists == null)
					throw new ArgumentNullException("varLists");
				this._varLists = varLists;
				if (validator == null)
					throw new ArgumentNullException("validator");
				this._validator = validator;

				foreach (var pdb in this._propertyBindings)
				{
					SubscribePropertyBindingToNotifyChanged(pdb, true);
				}

				foreach (var evActList in this._eventActions)
				{
					SubscribeEventsToNotifyChanged(evActList, true);
				}

				// Variable lists are subscribed only for those present now; no CollectionChanged
				// handler is attached to varLists.
				foreach (var varList in this._varLists)
				{
					SubscribeVarListToNotifyChanged(varList, true);
				}

				// After rows are added or removed, subscriptions are adjusted and
				// AllPropertyBindingsValid is recomputed. After Dispose the field is null, so
				// later collection changes such as the Clear in OnClosed make the flag true.
				_propertyBindings.CollectionChanged += (s, e) =>
				{
					switch (e.Action)
					{
						case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
							foreach(var newItem in e.NewItems)
							{
								SubscribePropertyBindingToNotifyChanged(newItem as PropertyDataBinding, true);
							}
							break;
						case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
							foreach (var removedItem in e.OldItems)
							{
								SubscribePropertyBindingToNotifyChanged(removedItem as PropertyDataBinding, false);
							}
							break;
					}
					this.UpdatePropertyBindingsStatus();
				};

				_eventActions.CollectionChanged += (s, e) =>
				{
					switch (e.Action)
					{
						case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
							foreach (var newItem in e.NewItems)
							{
								SubscribeEventsToNotifyChanged(newItem as PageToolsWindow.EventActionListForUIElement, true);
							}
							break;
						case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
							foreach (var removedItem in e.OldItems)
							{
								SubscribeEventsToNotifyChanged(removedItem as PageToolsWindow.EventActionListForUIElement, false);
							}
							break;
					}
					this.UpdateEventHandlersStatus();
				};

				// Initial flags, computed before any edit happens.
				UpdatePropertyBindingsStatus();
				UpdateEventHandlersStatus();
				UpdateVarsStatus();
			}

			/// <summary>
			/// Unhooks all item handlers and nulls the fields; a second call finds them null and
			/// does nothing, which matters because both ButtonOk_Click and OnClosed call it.
			/// </summary>
			public void Dispose()
			{
				if (this._propertyBindings != null)
				{
					foreach (var it in this._propertyBindings)
					{
						SubscribePropertyBindingToNotifyChanged(it, false);
					}
					_propertyBindings = null;
				}

				if (this._eventActions != null)
				{
					foreach (var al in this._eventActions)
					{
						SubscribeEventsToNotifyChanged(al, false);
					}
					_eventActions = null;
				}

				if (this._varLists != null)
				{
					foreach (var vl in this._varLists)
					{
						SubscribeVarListToNotifyChanged(vl, false);
					}
					_varLists = null;
				}
			}

			
			/// <summary>
			/// Adding or removing an action inside a list changes its validity and counts as an
			/// edit.
			/// </summary>
			private void ActionListItemCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
			{
				if (sender is ObservableCollection<EventActionBase>)
				{
					UpdateEventHandlersStatus();
					this.DataModified = true;
				}
			}


			/// <summary>
			/// Changes to IsValid and to HasValid* flags are ignored, because validation itself
			/// raises them; reacting to them would reschedule validation and mark the data modified
			/// with no user edit. Every other change marks DataModified and queues at most one
			/// re-validation per node.
			/// </summary>
			private void PropertyChangedOfBindingOrEvent(object sender, PropertyChangedEventArgs e)
			{
				if (_validator == null || _validator.PageEditor == null || _validator.PageEditor.IsDisposed)
				{
					// Dispose() seems to be later on the event scale than the background validation queue
					return;
				}
				if (e.PropertyName != nameof(ValidatableBase.IsValid) && e.PropertyName.StartsWith("HasValid") == false)
				{
					if (sender is ValidatableNode vb)
					{
						// Scheduling is skipped while a validation for the same node is still
						// pending; the entry is removed when that queued operation validates a
						// property binding or an event list.
						if (!_scheduledValidations.Keys.Contains(vb))
						{
							// Queued on the dispatcher of the thread that raised the change, which
							// lets a burst of edits to one row collapse into one validation.
							_scheduledValidations[vb] = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
							{
								if (_validator == null || _validator.PageEditor == null || _validator.PageEditor.IsDisposed)
								{
									// Dispose() seems to be later on the event scale than the background validation queue
									return;
								}
								if (vb is PropertyDataBindingForUIElement pb)
								{
									pb.ValidateAgainst(_validator, pb.UIControl);
									_scheduledValidations.Remove(vb);
									UpdatePropertyBindingsStatus();
								}
								else if (vb is EventActionListForUIElement ea)
								{
									ea.ValidateAgainst(_validator, ea.UIControl);
									_scheduledValidations.Remove(vb);
									UpdateEventHandlersStatus();
								}
							}));
						}
					}
					// Nothing in this class sets DataModified back to false, so once set it stays
					// true for the life of the observer.
					this.DataModified = true;
				}
			}

			/// <summary>
			/// Always unsubscribes first, so subscribing twice does not double the handlers, and
			/// subscribe false only removes them.
			/// </summary>
			private void SubscribePropertyBindingToNotifyChanged(PropertyDataBinding pb, bool subscribe)
			{
				if (pb != null)
				{
					pb.PropertyChanged -= PropertyChangedOfBindingOrEvent;
					pb.MCSourcePropertyChanged -= PropertyChangedOfBindingOrEvent;
					if (subscribe)
					{
						pb.PropertyChanged += PropertyChangedOfBindingOrEvent;
						pb.MCSourcePropertyChanged += PropertyChangedOfBindingOrEvent;
					}
				}
			}

			private void SubscribeEventsToNotifyChanged(PageToolsWindow.EventActionListForUIElement al, bool subscribe)
			{
				if (al != null)
				{
					al.PropertyChanged -= PropertyChangedOfBindingOrEvent;
					al.Action_PropertyChanged -= PropertyChangedOfBindingOrEvent;
					al.Actions.CollectionChanged -= ActionListItemCollectionChanged;
					if (subscribe)
					{
						al.PropertyChanged += PropertyChangedOfBindingOrEvent;
						al.Action_PropertyChanged += PropertyChangedOfBindingOrEvent;
						al.Actions.CollectionChanged += ActionListItemCollectionChanged;
					}
				}
			}

			private void SubscribeVarListToNotifyChanged(PageToolsWindow.VarEntriesForUIElement vl, bool subscribe)
			{
				if (vl != null)
				{
					vl.Modified -= VarListModified;
					if (subscribe)
					{
						vl.Modified += VarListModified;
					}
				}
			}

			private void VarListModified(object obj, EventArgs args)
			{
				UpdateVarsStatus();
				this.DataModified = true;
			}


			/// <summary>
			/// A null list, which happens after Dispose, counts as all valid, as does an empty
			/// list.
			/// </summary>
			private void UpdatePropertyBindingsStatus()
			{
				AllPropertyBindingsValid = (_propertyBindings == null) || _propertyBindings.All<PageToolsWindow.PropertyDataBindingForUIElement>(b => b.IsValid);
			}

			private void UpdateEventHandlersStatus()
			{
				// Uses each action's IsValid, not the list's own IsValid; a list without actions
				// counts as valid.
				AllEventHandlersValid = (_eventActions == null) || _eventActions.All<PageToolsWindow.EventActionListForUIElement>(el => el.Actions.All(a => a.IsValid));
			}

			/// <summary>
			/// Inverse sense to the other flags: true only when some variable in some list is
			/// invalid; null lists give false.
			/// </summary>
			private void UpdateVarsStatus()
			{
				AnyVarIsInvalid = (_varLists != null) && _varLists.Any(vl => vl.Variables.Any(v => !v.IsValid));
			}



			/// <summary>
			/// Pending dispatcher operations keyed by node, used to collapse repeated changes into
			/// one validation.
			/// </summary>
			private Dictionary<ValidatableNode, DispatcherOperation> _scheduledValidations = new Dictionary<ValidatableNode, DispatcherOperation>();

			private ObservableCollection<PropertyDataBindingForUIElement> _propertyBindings;
			private bool _allPropertyBindingsValid;

			public bool AllPropertyBindingsValid
			{
				get { return _allPropertyBindingsValid; }
				private set
				{
					if (_allPropertyBindingsValid != value)
					{
						_allPropertyBindingsValid = value;
						NotifyPropertyChanged();
					}
				}
			}

			private ObservableCollection<EventActionListForUIElement> _eventActions;
			private bool _allEventHandlersValid;

			public bool AllEventHandlersValid
			{
				get { return _allEventHandlersValid; }
				private set
				{
					if (_allEventHandlersValid != value)
					{
						_allEventHandlersValid = value;
						NotifyPropertyChanged();
					}
				}
			}

			private ObservableCollection<VarEntriesForUIElement> _varLists;
			private bool _anyVarIsInvalid;
			public bool AnyVarIsInvalid
			{
				get { return _anyVarIsInvalid; }
				private set
				{
					if (_anyVarIsInvalid != value)
					{
						_anyVarIsInvalid = value;
						NotifyPropertyChanged();
					}
				}
			}

			private IValidatorInEditorContext _validator;
			private bool _dataModified;

			/// <summary>
			/// Read by OnClosing to decide whether to ask before discarding changes.
			/// </summary>
			public bool DataModified
			{
				get { return _dataModified; }
				private set
				{
					if (_dataModified != value)
					{
						_dataModified = value;
						NotifyPropertyChanged();
					}
				}
			}


		}

		/// <summary>
		/// The clicked item's DataContext is the chosen control, and its CommandParameter is the
		/// context menu whose DataContext is the row being edited. The row is unlinked from any
		/// variable entry, given the new control, re-validated, then linked again under the new
		/// names.
		/// </summary>
		private void OnControlName_Click(object sender, RoutedEventArgs e)
		{
			if (sender is MenuItem mi)
			{
				var ctrlInfo = UIExtensions.GetDataContext<DesignItem.ControlInfo>(mi);
				if (ctrlInfo == null)
					return;
				var menu = mi.CommandParameter as ContextMenu;
				if (menu != null)
				{
					var iControlAndMemberValidation = menu.DataContext as IControlAndMemberValidation;
					if (iControlAndMemberValidation != null)
					{
						var pdb = iControlAndMemberValidation as PageToolsWindow.PropertyDataBindingForUIElement;
						DetachFromVarEntryIfNeeded(pdb);
						// A control on the edited page is stored by its plain name; the page
						// itself, or any control on another page, uses the page-qualified name.
						if (_validator.PageEditor.Page.Name != ctrlInfo.PageName || ctrlInfo.ComponentDescriptor.IsPage)
						{
							iControlAndMemberValidation.UIControl = ctrlInfo.NameWithPage;
						}
						else
						{
							iControlAndMemberValidation.UIControl = ctrlInfo.Name;
						}
						HashSet<string> inUse = null;
						if (iControlAndMemberValidation is PageToolsWindow.EventActionListForUIElement)
						{
							inUse = GetHashSet(_eventActions, iControlAndMemberValidation);
						}
						else if (iControlAndMemberValidation is PageToolsWindow.PropertyDataBindingForUIElement)
						{
							inUse = GetHashSet(_propertyBindings, iControlAndMemberValidation);
						}

						if (inUse != null)
						{
							// If another row already targets the same control and member, the
							// member is cleared, so two rows never bind the same pair.
							if (inUse.Contains(iControlAndMemberValidation.UIControl + "." + iControlAndMemberValidation.UIMember))
							{
								iControlAndMemberValidation.UIMember = null;
							}
						}
						// Binding defaults are applied here only when the row is a
						// ValidatableNode.
						var iVB = menu.DataContext as ValidatableNode;
						if (iVB != null)
						{
							iVB.ValidateAgainst(_validator, iControlAndMemberValidation.UIControl);
							UpdateBindingDefaults(iControlAndMemberValidation);
						}
						AttachToVarEntryIfNeeded(pdb);
					}
				}
			}
		}

		/// <summary>
		/// The menu item's DataContext is a tuple from ControlMemberContextMenu_Loaded, with the
		/// member name in Item1.
		/// </summary>
		private void OnControlMember_Click(object sender, RoutedEventArgs e)
		{
			if (sender is MenuItem mi)
			{
				var ctxInfo = mi.DataContext as Tuple<string, string, object>;
				if (ctxInfo == null)
					return;
				var menu = mi.CommandParameter as ContextMenu;
				if (menu != null)
				{
					var iControlAndMemberValidation = menu.DataContext as IControlAndMemberValidation;
					if (iControlAndMemberValidation != null)
					{
						var pdb = iControlAndMemberValidation as PageToolsWindow.PropertyDataBindingForUIElement;
						DetachFromVarEntryIfNeeded(pdb);
						iControlAndMemberValidation.UIMember = ctxInfo.Item1;

						if (pdb!= null)
						{
							if (!string.IsNullOrEmpty(pdb.UIControl) && !string.IsNullOrEmpty(pdb.UIMember))
							{
								// Bindable property or variable: the validator's allowed mode.
								// Otherwise a variable found by HasControlVariable gets ReadWrite,
								// and anything else ReadOnly.
								pdb.AllowedMode = _validator.HasControlPropertyOrVariable(pdb.UIControl, pdb.UIMember, /*bindableOnly*/true,
									out CommunicationsLibrary.EDPROG.VariableType vt, out bool isVariable, /*errorReport*/null)
									? _validator.GetAllowedBindingMode(pdb.UIControl, pdb.UIMember)
									: (_validator.HasControlVariable(pdb.UIControl, pdb.UIMember, out vt, /*errorReport*/null) ? HMIBindingMode.ReadWrite : HMIBindingMode.ReadOnly);
							}
						}
						var iVB = iControlAndMemberValidation as ValidatableNode;
						if (iVB != null)
						{
							iVB.ValidateAgainst(_validator, iControlAndMemberValidation.UIControl);
						}
						UpdateBindingDefaults(iControlAndMemberValidation);
						AttachToVarEntryIfNeeded(pdb);
					}
				}
			}
		}

		private void DetachFromVarEntryIfNeeded(PropertyDataBindingForUIElement pdb)
		{
			AttachToOrDetachFromVarEntryIfNeeded(pdb, false);
		}

		private void AttachToVarEntryIfNeeded(PropertyDataBindingForUIElement pdb)
		{
			AttachToOrDetachFromVarEntryIfNeeded(pdb, true);
		}

		/// <summary>
		/// Links or unlinks the variable entry whose host and name match the binding row, so the
		/// variable carries that binding when saved. A control name ending in ":" is looked up as
		/// the host named "Page". The host name must match exactly, while the variable name ignores
		/// case.
		/// </summary>
		private void AttachToOrDetachFromVarEntryIfNeeded(PropertyDataBindingForUIElement pdb, bool attach)
		{
			if (pdb == null || pdb.UIControl == null)
				return;

			string ctrlName = pdb.UIControl;
			if (ctrlName.EndsWith(":"))
			{
				// page name
				ctrlName = "Page";
			}
			var varList = this._varLists.FirstOrDefault(vl_ => vl_.Target.ContentName == ctrlName);
			if (varList != null)
			{
				var varEntry = varList.Variables.FirstOrDefault(v_ => string.Equals(v_.Name, pdb.UIMember, StringComparison.OrdinalIgnoreCase));
				if (varEntry != null)
				{
					// The global-update flag is cleared around the assignment so the Binding
					// setter does not add or remove this row in the bindings list.
					varEntry.AllowGlobalListUpdate = false;
					varEntry.Binding = attach ? pdb : null;
					varEntry.AllowGlobalListUpdate = true;
				}
			}
		}

		/// <summary>
		/// Only for a binding row whose control and member both validated; overwrites Mode and
		/// WriteEvent with the validator's defaults for that member.
		/// </summary>
		private void UpdateBindingDefaults(IControlAndMemberValidation cvb)
		{
			if (cvb.HasValidUIControl && cvb.HasValidUIMember)
			{
				var pdb = cvb as PropertyDataBinding;
				if (pdb != null)
				{
					pdb.Mode = _validator.GetAllowedBindingMode(cvb.UIControl, cvb.UIMember);
					pdb.WriteEvent = _validator.GetDefaultWriteEvent(cvb.UIControl, cvb.UIMember);
				}
			}
		}


		/// <summary>
		/// Collects "control.member" keys of every complete row other than except, compared by
		/// reference. Example: rows (Btn1, Text) and (Btn1, Color), excluding the second, give
		/// {"Btn1.Text"}. An empty set is returned as null, so callers test for null.
		/// </summary>
		private static HashSet<string> GetHashSet(IEnumerable<IControlAndMemberValidation> items, IControlAndMemberValidation except)
		{
			HashSet<string> result = new HashSet<string>();
			foreach (var item in items)
			{
				if (except != item && !string.IsNullOrEmpty(item.UIControl) && !string.IsNullOrEmpty(item.UIMember))
				{
					result.Add(item.UIControl + "." + item.UIMember);
				}
			}
			if (result.Count > 0)
				return result;
			return null;
		}


		/// <summary>
		/// Fills the menu with the page's controls, children included and popups excluded; this
		/// happens only when the page's owner is a RootItem.
		/// </summary>
		private void PageControlContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			var ctxMenu = sender as ContextMenu;
			if (ctxMenu != null)
			{
				if (_editor == null)
					return;
				var page = _editor.Page;
				if (page.Owner is RootItem)
				{
					var controlList = _editor.Design.GetControlList(page, /*childrenToo*/true, includeControl: (p, cd) => !cd.IsPopup);
					ctxMenu.ItemsSource = controlList;
				}
			}
		}

		/// <summary>
		/// Builds the member menu for the row's current control. Entries are tuples of name, type
		/// and marker, where "prop" or "var" means free and "!prop" or "!var" means already used by
		/// some row, including this row's own current member.
		/// </summary>
		void ControlMemberContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			var ctxMenu = sender as ContextMenu;
			if (ctxMenu != null)
			{
				var iControlAndMemberValidation = ctxMenu.DataContext as IControlAndMemberValidation;
				if (iControlAndMemberValidation != null)
				{
					HashSet<string> inUse = null;
					var validator = ValidatorHelper.GetValidator(ctxMenu);
					var controlName = iControlAndMemberValidation.UIControl;
					var host = _editor.EditorControl.FindHostByContentName(controlName);
					var content = host == null ? null : host.Content;
					if (iControlAndMemberValidation is PropertyDataBinding)
					{
						// With no control chosen, nothing is marked as used.
						inUse = string.IsNullOrEmpty(controlName) ? null : GetHashSet(_propertyBindings, null);
						List<Tuple<string, string, object>> items = new List<Tuple<string, string, object>>();
						var propItems = validator.EnumPropertiesOfControl(controlName, /*bindableOnly*/true, /* marker */"prop");
						if (propItems != null)
						{
							foreach (var p in propItems)
							{
								if (inUse != null && inUse.Contains(controlName + "." + p.Item1))
								{
									items.Add(new Tuple<string, string, object>(p.Item1, p.Item2, "!prop"));
								}
								else
								{
									items.Add(p);
								}
							}
						}
						var varItems = validator.EnumVariablesOfControl(controlName, /* marker */"var");
						if (varItems != null)
						{
							foreach (var v in varItems)
							{
								if (inUse != null && inUse.Contains(controlName + "." + v.Item1))
								{
									items.Add(new Tuple<string, string, object>(v.Item1, v.Item2, "!var"));
								}
								else
								{
									items.Add(v);
								}
							}
						}
						// items without a marker first, then alphabetically
						items.Sort((l, r) =>
						{
							if (l.Item3 == null && r.Item3 != null) return -1;
							if (l.Item3 != null && r.Item3 == null) return 1;
							return string.CompareOrdinal(l.Item1, r.Item1);
						});
						ctxMenu.ItemsSource = items;
					}
					else if (iControlAndMemberValidation is EventActionList)
					{
						// Events carry no type name and use the "prop" and "!prop" markers in the
						// same way.
						inUse = string.IsNullOrEmpty(controlName) ? null : GetHashSet(_eventActions, null);
						ctxMenu.ItemsSource = from ed in _editor.EditorControl.GetEventList(content)
											  orderby ed.Name
											  select new Tuple<string, string, object>(
													ed.Name,
													null,
													(inUse != null && inUse.Contains(controlName + "." + ed.Name)) ? "!prop" : "prop"
												);
					}
				}
			}
		}



		/// <summary>
		/// The button's Tag holds the row type to create; any other tag does nothing. The new row
		/// is scrolled into view, while focus goes to the container of whatever row is selected.
		/// </summary>
		private void ButtonNew_Click(object sender, RoutedEventArgs e)
		{
			var tag = (sender as FrameworkElement);
			DataGrid dataGrid;
			if (typeof(PropertyDataBinding).Equals(tag.Tag))
			{
				this._propertyBindings.Add(new PropertyDataBindingForUIElement());
				dataGrid = __PropertyBindingsList;
			}
			else if (typeof(EventActionList).Equals(tag.Tag))
			{
				this._eventActions.Add(new EventActionListForUIElement(null, null, null));
				dataGrid = __EventBindingsList;
			}
			else
				return;
			var lastItem = dataGrid.Items.Count > 0 ? dataGrid.Items.GetItemAt(dataGrid.Items.Count - 1) : null;
			if (lastItem != null)
			{
				dataGrid.ScrollIntoView(lastItem);
			}
			if (dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) is UIElement focusTarget)
			{
				focusTarget.Focus();
			}
		}

		/// <summary>
		/// Picks the lowest n from 1 upward for which "var{n}" is not yet used, comparing
		/// case-sensitively; with var1 and var3 present it picks var2. The new variable copies the
		/// last entry's type and default value, or is a Double 0.0 when the list is empty or the
		/// last type is unknown.
		/// </summary>
		private void ButtonCreateVar_Click(object sender, RoutedEventArgs e)
		{
			var varList = (sender as FrameworkElement).DataContext as VarEntriesForUIElement;
			if (varList != null)
			{
				int nextIndex = 1;
				var vars = varList.Variables;
				while (vars.Any(x => x.Name == string.Format(DefaultVarName0, nextIndex)))
				{
					++nextIndex;
				}
				string typeName = "System.Double"; object value = 0.0;
				if (varList.VarsCount > 0)
				{
					var lastVarType = vars.Last().TypeInfo;
					if (lastVarType != null)
					{
						typeName = lastVarType.Type.FullName;
						value = lastVarType.DefaultValue;
					}
				}
				varList.AddVariable(string.Format(DefaultVarName0, nextIndex), typeName, value, /* binding */null, /* actionList */null, this._validator);
			}
		}

		private const string DefaultVarName0 = "var{0}";


		private void ButtonDeleteVar_Click(object sender, RoutedEventArgs e)
		{
			var entry = (sender as FrameworkElement).DataContext as PageToolsWindow.VarEntriesForUIElement.VarEntryEx;
			if (entry != null)
			{
				// Removal raises the list's Modified, which updates VarCount and the observer's
				// flags.
				entry.RemoveFromList();
			}
		}

		/// <summary>
		/// Removes the row from the bindings list and unlinks it from any variable entry with the
		/// same host and name.
		/// </summary>
		private void DeleteBinding_Click(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement fe)
			{
				var binding = fe.DataContext as PropertyDataBindingForUIElement;
				if (binding != null)
				{
					if (_propertyBindings.Contains(binding))
					{
						this._propertyBindings.Remove(binding);
					}
					DetachFromVarEntryIfNeeded(binding);
				}
			}
		}

		private void DeleteEventActionList_Click(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement fe)
			{
				var actionList = fe.DataContext as EventActionListForUIElement;
				if (actionList != null)
				{
					if (_eventActions.Contains(actionList))
					{
						this._eventActions.Remove(actionList);
					}
				}
			}
		}

		private void IndexControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Sets the index editor to edit mode as soon as it loads.
			if (sender is InPlaceIntEditorControl pi)
				pi.IsInEditMode = true;
		}


		/// <summary>
		/// Live collection of the edited binding rows, not copies.
		/// </summary>
		public IEnumerable<PropertyDataBinding> Bindings
		{
			get
			{
				return _propertyBindings;
			}
		}

		public IEnumerable<EventActionList> EventActions
		{
			get
			{
				return _eventActions;
			}
		}


		private int _bindingsRefreshTime;

		public int BindingsRefreshTime
		{
			get => _bindingsRefreshTime;
			set
			{
				if (value != _bindingsRefreshTime)
				{
					_bindingsRefreshTime = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Checks run in order: property bindings, event actions, the refresh time when any binding
		/// exists, then every variable list. The first failure shows a message, jumps to the
		/// offending tab and row, and returns without changing anything.
		/// </summary>
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			// Check Property Bindings validity
			string uiError;
			var badPropertyBinding = this.CheckAllValid<PropertyDataBindingForUIElement>(_propertyBindings, shaking: true, errorMessage: out uiError);
			if (badPropertyBinding != null)
			{
				string s = !string.IsNullOrEmpty(uiError) ? uiError : Localizable.MsgInvalidOrIncompleteData;
				MPMessageBox.Show(MPMessageBox.Outlook.Default, this, Localizable.TitleInvalidBindings, Localizable.MsgInvalidBindings, true);
				this.ErrorOnItem(badPropertyBinding, __tabBindings, __PropertyBindingsList, s);
				return;
			}
			// Check Event Actions
			var badEventAction = this.CheckAllValid<EventActionListForUIElement>(_eventActions, shaking: true, errorMessage: out uiError);
			if (badEventAction != null)
			{
				string s = !string.IsNullOrEmpty(uiError) ? uiError : Localizable.MsgInvalidOrIncompleteData;
				MPMessageBox.Show(MPMessageBox.Outlook.Default, this, Localizable.TitleInvalidActions, Localizable.MsgInvalidActions, true);
				this.ErrorOnItem(badEventAction, __tabActions, __EventBindingsList, s);
				return;
			}

			if (_propertyBindings.Count > 0)
			{
				if (this.BindingsRefreshTime <= 0)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Default, this, Localizable.MsgInvalidValue, Localizable.MsgRefreshTimeGreaterThanZero, true);
					__RefreshTimeValue.SelectAll();
					__RefreshTimeValue.Focus();
					_tooltipFieldError.Show(__RefreshTimeValue, Localizable.MsgInvalidValue, autoHide: false, focusTarget: true, placement: PlacementMode.Bottom);
					return;
				}
			}

			// Check Variable validity
			foreach (var varList in _varLists)
			{
				var badVariable = this.CheckAllValid<VarEntriesForUIElement.VarEntryEx>(varList.Variables, shaking: true, errorMessage: out uiError);
				if (badVariable != null)
				{
					var s = !string.IsNullOrEmpty(uiError) ? uiError : Localizable.MsgInvalidOrIncompleteData;
					MPMessageBox.Show(MPMessageBox.Outlook.Default, this, Localizable.StrInvalidCustomProperties, s, true);
					ErrorOnItem(badVariable.Owner, __tabVars, __VarsList, s);
					return;
				}
			}


			// All host changes below happen inside one undo group, which is closed in finally even
			// on early return or exception.
			bool undoOpened = false;
			try
			{
				undoOpened = _editor.EditorControl.OpenUndoGroup(Localizable.StrModifyPropertyBindingsAndEventActions);

				if (_validityObserver != null)
				{
					// Disposed before the hosts are rewritten; the window's changes are committed
					// from here on.
					_validityObserver.Dispose();
				}
				foreach (var host in _editor.EditorControl.Hosts)
				{
					ClearBindingsAndActions(host);
				}
				ClearBindingsAndActions(_editor.PageHost);
				foreach (var varList in _varLists)
				{
					var host = varList.Target;
					// Each host's variables are rebuilt from its edited entries, with each binding
					// copied into a plain PropertyDataBinding.
					host.Variables = 
						from v in varList.Variables
						select new UserVariable(host, v.Name, v.TypeInfo.Type.FullName, v.Value)
						{
							Binding = v.Binding != null ? new PropertyDataBinding(v.Binding) : null,
							ActionList = v.ActionList
                        };
				}

				// Rows whose control or member cannot be found on any host are not written back.
				foreach (var pb in this._propertyBindings.OfType<PageToolsWindow.PropertyDataBindingForUIElement>())
				{
					var host = _editor.EditorControl.FindHostByContentName(pb.UIControl);
					if (host != null)
					{
						var prop = host.PropertyHosts.FirstOrDefault<Jalvador.HMIComponents.Editor.ContentHost.PropertyHost>(x =>
						{
							return x.Descriptor.Name == pb.UIMember;
						});
						if (prop != null)
						{
							prop.Binding = new PropertyDataBinding(pb);
						}
					}
				}
				foreach (var ea in _eventActions)
				{
					var host = _editor.EditorControl.FindHostByContentName(ea.UIControl);
					if (host != null)
					{
						var evt = host.EventHosts.FirstOrDefault<ContentHost.EventHost>(x =>
						{
							return x.Descriptor.Name == ea.UIMember;
						});
						if (evt != null)
						{
							// Each matching event gets a clone, so later edits to the row do not
							// reach the host.
							evt.ActionList = ea.Clone();
						}
					}
				}
				_editor.EditorControl.PageHost.BindingRefreshPeriod = this.BindingsRefreshTime;

				var chargs = new StyleManagerControl.StyleManager.CancelEventArgsWithMessage();
				_stylesRoot.ApplyToTargets(chargs);
				// A cancelled style update shows its message and returns without setting
				// DialogResult, so the window stays open.
				if (chargs.Cancel)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Default, this,
						Jalvador.SharedLibrary.Properties.Localizable.StrInvalidName, chargs.Message, true);
					return;
				}
			}
			finally
			{
				if (undoOpened)
				{
					_editor.EditorControl.CloseUndoGroup();
				}
			}
			this.DialogResult = true;
		}



		/// <summary>
		/// Disposes the observer, drops the lazy-load registrations and the row collections, and
		/// saves the selected tab. _inOnClosed keeps the resulting selection events from loading
		/// data.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			try
			{
				_inOnClosed = true;
				base.OnClosed(e);
				if (_validityObserver != null)
				{
					_validityObserver.Dispose();
				}
				this._contentLoadedFlag.Clear();
				this._eventActions.Clear();
				this._propertyBindings.Clear();
				GC.Collect();
				_lastTabActive = __tabbedView.SelectedIndex;
			}
			finally
			{
				_inOnClosed = false;
			}
		}

		/// <summary>
		/// The setter selects the tab and stores that same index for the next window.
		/// </summary>
		public int ActiveTab
		{
			get => _lastTabActive;

			set => _lastTabActive = (this.__tabbedView.SelectedIndex = value);
		}

		/// <summary>
		/// Asks only when OK did not close the window, nothing else cancelled the close, the
		/// observer saw an edit and the editor still exists. Cancel is the default button, and
		/// choosing it keeps the window open.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			if ((!(DialogResult == true)) && !e.Cancel && _validityObserver.DataModified && !_editor.IsDisposed)
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Default,
									  this,
									  Localizable.StrDiscardChanges,
									  Localizable.StrDiscardChangesMsg,
									  new string[] { Localizable.StrDiscardChanges, Jalvador.SharedLibrary.Properties.Localizable.StrCancel },
									  TaskDialogResult.Cancel,
									  true)
					== TaskDialogResult.Cancel)
				{
					e.Cancel = true;
				}
			}
		}

		private bool _isLoadingData;

		public bool IsLoadingData
		{
			get => _isLoadingData;
			set
			{
				if (value != _isLoadingData)
				{
					_isLoadingData = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// With direct editing on, text typed into the binding control is turned into a binding
		/// when the control loses focus.
		/// </summary>
		private void PropertyBindingControl_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!this._editor.IsDisposed && Settings.Default.DirectEdit)
			{
				if (sender is PropertyBindingControl pbc)
				{
					pbc.ConvertTextToBinding(true);
				}
			}
		}

		/// <summary>
		/// Same for event actions: typed text becomes actions when focus leaves.
		/// </summary>
		private void EventActionControl_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!this._editor.IsDisposed && Settings.Default.DirectEdit)
			{
				if (sender is EventActionControl eac)
				{
					eac.ConvertTextToActions(true, null);
				}
			}
		}

		private void DirectEdit_Checked(object sender, RoutedEventArgs e)
		{
			// Saves the settings right away so the DirectEdit choice persists.
			Settings.Default.Save();
		}
	}
}
