using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Linq;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using static Jalvador.SharedLibrary.Known;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	public partial class ItemViewControl : UserControl, IDocumentControl, IHelp, INotifyPropertyChanged, IToolBoxContentProvider, IFindReplaceTextProvider, INavigator<CodeLocation>, IComponentConnector
	{
		private IItemView _view;

		private UIElement _editorContent;

		private bool _forceClosing;

		private bool _wasClosed;

		private IDocumentControlSettings _settings;

		private IItemView _udfbContext;

		private SFCChildContext _sfcChildContext;

		private bool _isChangingLanguage;

		private IDocumentContainer _container;

		private CommandBinding Cmd_Help_Binding;

		private const string _keyToolBarEdit = "ToolBarEdit";

		private const string _keyToolBarSpecific = "ToolBarSpecific";

		private const string _keyToolBarDebug = "ToolBarDebug";

		private const string _keyToolBarUDFB = "ToolBarUDFB";

		private const string _keyEditor = "Editor";

		private const string _keyVariablesExpanded = "VariablesExpanded";

		private const string _keyVariablesProportion = "VariablesHeight";

		private const string _keyEditorProportion = "EditorHeight";

		private const string _keyZoom = "Zoom";

		private const string _keyCellWidth = "CellWidth";

		private const string _keyCellHeight = "CellHeight";

		private const string _keyIsGridVisible = "IsGridVisible";

		private const string _keyView = "View";

		private ToolBarContainerBase _toolBarContainer;

		private double? _lastCodeProportion;

		private double? _lastVarsProportion;

		private int? _zoomRatio;

		private int? _cellWidth;

		private int? _cellHeight;

		private bool? _gridVisible;

		private IFindReplaceTextProvider _activeProvider;

		internal ItemViewControl __ctrl;

		internal ContextMenu __contextMenu;

		internal Grid __grid;

		internal RowDefinition __rowVariables;

		internal RowDefinition __rowSplitter;

		internal RowDefinition __rowCode;

		internal LocalVariablesEditor __localVariables;

		internal DockPanel __dockPanel;

		internal ToolBarTray __toolbarPanel;

		internal ToolBar __toolbar;

		internal ToolBar __toolbarSpecific;

		internal ToolBar __toolbarDebug;

		internal ToolBar __toolbarUDFB;

		internal ToolBar __toolBarLV;

		internal ToggleButton __expander;

		internal DockPanel __statusBar;

		internal Grid __caretPosition;

		internal TextBlock __caretLineTextPrefix;

		internal TextBlock __caretLineText;

		internal TextBlock __caretColTextPrefix;

		internal TextBlock __caretColText;

		internal StackPanel __toolBarLanguage;

		internal ComboBox __comboLanguages;

		internal ComboBoxItem __langFBD;

		internal ComboBoxItem __langSTIL;

		internal ComboBoxItem __langLD;

		internal ComboBoxItem __langFFLD;

		internal TextBlock __Message;

		private bool _contentLoaded;

		private void CreateSettings()
		{
			_settings = new DocumentControlSettingsBase(null, new DocumentControlSettingsSerializer((XElement x) => FromXml(x), (string n) => ToXml(n)));
		}

		private List<object> _commands;

		private List<object> _commandsDebug;

		private List<object> _commandsSpecific;

		private bool _displayStatusBar;

		private bool _isVariablesEditorExpanded;

		public IItemView UDFBContext => _udfbContext;

		public SFCChildContext SFCChildContext => _sfcChildContext;

		private void UpdateLanguageBar()
		{
			if (_sfcChildContext != null && (_sfcChildContext.Level == IECObjectPOU_SFC.Level2Item.L2I_STEP_N || _sfcChildContext.Level == IECObjectPOU_SFC.Level2Item.L2I_STEP_P0 || _sfcChildContext.Level == IECObjectPOU_SFC.Level2Item.L2I_STEP_P1 || _sfcChildContext.Level == IECObjectPOU_SFC.Level2Item.L2I_TRAN_CODE))
			{
				__toolBarLanguage.IsEnabled = _view != null && !_view.IsReadOnly && !_view.IsDebugMode;
				__toolBarLanguage.Visibility = Visibility.Visible;
			}
			else
			{
				__toolBarLanguage.IsEnabled = false;
				__toolBarLanguage.Visibility = Visibility.Collapsed;
			}
		}

		private static string GetEditorTypeString(IECObject context, SFCChildContext childContext)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (childContext != null)
			{
				stringBuilder.Append("SFC_Child_");
			}
			if (context is IECObjectPOU pou)
			{
				POUDescriptor descriptor = pou.Descriptor as POUDescriptor;
				stringBuilder.Append(descriptor.ProgramLanguage.ToString());
			}
			else if (context is IECObjectRecipe)
			{
				stringBuilder.Append("Recipe");
			}
			else if (context is IECObjectGlobalDefines)
			{
				stringBuilder.Append("GlobalDefines");
			}
			else if (context is IECObjectBindings)
			{
				stringBuilder.Append("Bindings");
			}
			else
			{
				stringBuilder.Append("File");
			}
			return stringBuilder.ToString();
		}

		private void InitContainer(SFCChildContext context, IDocumentContainer container)
		{
			IECObject parentModel = ((context.Parent != null) ? context.Parent.Model : null);
			if (parentModel != null)
			{
				InitContainer(parentModel, container);
				if (container != null)
				{
					container.Title = $"{parentModel.DisplayName}:{CompilerNode.FormatSFCLocation(SFCChildContext.ToCodeElement(), true)}";
				}
			}
		}

		private void InitContainer(IECObject iecItem, IDocumentContainer container)
		{
			if (container == null || iecItem == null)
			{
				return;
			}
			iecItem.Container.OpenEditors.Add(container);
			Container = container;
			container.Content = this;
			container.DataContext = iecItem;
			container.Title = iecItem.DisplayName;
			container.Closed += Container_Closed;
			container.Closing += Container_Closing;
			iecItem.Container.CanRemoveProgram += Project_CanRemoveProgram;
			iecItem.Disposing += iecItem_Disposing;
			_toolBarContainer = new ToolBarContainerBase(GetEditorTypeString(iecItem, _sfcChildContext));
			_toolBarContainer.RegisterToolbar("ToolBarDebug", __toolbarDebug, iecItem.MainWindow.ToolBarManager);
			_toolBarContainer.RegisterToolbar("ToolBarEdit", __toolbar, iecItem.MainWindow.ToolBarManager);
			_toolBarContainer.RegisterToolbar("ToolBarSpecific", __toolbarSpecific, iecItem.MainWindow.ToolBarManager);
			_toolBarContainer.RegisterToolbar("ToolBarUDFB", __toolbarUDFB, iecItem.MainWindow.ToolBarManager);
			MPSingletons.MainWindow.ToolsRegistry.ToolUnregistered += OnToolsRegistryToolUnregistered;
			MPSingletons.MainWindow.ActiveDocumentChanged += OnMainWindowActiveDocumentChanged;
			base.Dispatcher.BeginInvoke(new Action(delegate
			{
				iecItem.Container.SetCompileErrorToEditor(container);
			}), DispatcherPriority.Background);
		}

		private void iecItem_Disposing(IECObject sender, ProjectItemEventArgs args)
		{
			if (sender.Container == null)
			{
				return;
			}
			foreach (IDocumentContainer openEditor in sender.Container.OpenEditors)
			{
				if (openEditor.Content is ItemViewControl itemViewControl && itemViewControl.View != null && itemViewControl.View.Model == sender)
				{
					itemViewControl.Close(force: true);
					break;
				}
			}
		}

		private void __comboLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBoxItem selectedItem = __comboLanguages.SelectedItem as ComboBoxItem;
			if (selectedItem.Name == __langFBD.Name)
			{
				OnLanguageSelected(3);
			}
			if (selectedItem.Name == __langLD.Name)
			{
				OnLanguageSelected(2);
			}
			if (selectedItem.Name == __langFFLD.Name)
			{
				OnLanguageSelected(4);
			}
			if (selectedItem.Name == __langSTIL.Name)
			{
				OnLanguageSelected(1);
			}
		}

		protected void SetSelectedLanguage()
		{
			_isChangingLanguage = true;
			IItemView view = View;
			if ((view.Target & CodeElement.Target.Program_FBD) == CodeElement.Target.Program_FBD)
			{
				__langFBD.IsSelected = true;
			}
			if ((view.Target & CodeElement.Target.Program_LD) == CodeElement.Target.Program_LD)
			{
				__langLD.IsSelected = true;
			}
			if ((view.Target & CodeElement.Target.Program_FFLD) == CodeElement.Target.Program_FFLD)
			{
				__langFFLD.IsSelected = true;
			}
			if ((view.Target & CodeElement.Target.Program_ST) == CodeElement.Target.Program_ST)
			{
				__langSTIL.IsSelected = true;
			}
			_isChangingLanguage = false;
		}

		private void OnLanguageSelected(int language)
		{
			if (!_isChangingLanguage && !_sfcChildContext.Parent.IsDebugMode)
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Localizable.TitleSaveChanges, Localizable.FormatThisDocIsChanged, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
				{
					SetSelectedLanguage();
					return;
				}
				uint itemID = _sfcChildContext.ItemID;
				IECObjectPOU_SFC.Level2Item level = _sfcChildContext.Level;
				IItemView newView = _sfcChildContext.Parent.ChangeItemLanguage(itemID, level, language);
				if (newView != null)
				{
					LoadContent(newView);
					newView.ClearContents();
					newView.IsModified = true;
					Container.Activate();
				}
			}
		}

		public bool DisplayStatusBar
		{
			get
			{
				return _displayStatusBar;
			}
			set
			{
				if (_displayStatusBar == value)
				{
					return;
				}
				_displayStatusBar = value;
				if (__caretPosition != null)
				{
					__caretPosition.Visibility = Visibility.Collapsed;
					BindingOperations.ClearBinding(__caretLineText, TextBlock.TextProperty);
					BindingOperations.ClearBinding(__caretColText, TextBlock.TextProperty);
					BindingOperations.ClearBinding(__caretLineTextPrefix, TextBlock.TextProperty);
					BindingOperations.ClearBinding(__caretColTextPrefix, TextBlock.TextProperty);
					__statusBar.Visibility = Visibility.Collapsed;
				}
				if (_displayStatusBar && __caretPosition != null && _view.HasCaretInfo && DisplayStatusBar)
				{
					__statusBar.Visibility = Visibility.Visible;
					Binding binding = new Binding("CaretLine");
					binding.Source = _view;
					__caretLineText.SetBinding(TextBlock.TextProperty, binding);
					binding = new Binding("CaretLineText");
					binding.Source = _view;
					__caretLineTextPrefix.SetBinding(TextBlock.TextProperty, binding);
					binding = new Binding("CaretColumn");
					binding.Source = _view;
					__caretColText.SetBinding(TextBlock.TextProperty, binding);
					binding = new Binding("CaretColumnText");
					binding.Source = _view;
					__caretColTextPrefix.SetBinding(TextBlock.TextProperty, binding);
					__caretPosition.Visibility = Visibility.Visible;
				}
			}
		}

		public IDocumentContainer Container
		{
			get
			{
				return _container;
			}
			private set
			{
				if (_container != value)
				{
					_container = value;
					NotifyPropertyChanged("Container");
					if (_view != null)
					{
						_view.Container = _container;
					}
				}
			}
		}

		public IItemView View
		{
			get
			{
				return _view;
			}
			private set
			{
				if (_view != null)
				{
					_view.PropertyChanged -= OnViewPropertyChanged;
					foreach (CommandBinding commandBinding in _view.CommandBindings)
					{
						CommandBindings.Remove(commandBinding);
					}
					_udfbContext = null;
					_view.Container = null;
				}
				_view = value;
				if (_view != null)
				{
					_view.PropertyChanged += OnViewPropertyChanged;
					if (_view.Model is IECObjectPOU pou && pou.IsUDFB && !_view.Model.Container.IsLibrary)
					{
						_udfbContext = _view;
					}
					_view.Container = Container;
				}
				NotifyPropertyChanged("View");
				NotifyPropertyChanged("Status");
				NotifyPropertyChanged("IsCodeEditor");
				NotifyPropertyChanged("UDFBContext");
				NotifyPropertyChanged("IsLocked");
			}
		}

		private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.Compare(e.PropertyName, "IsReadOnly") == 0 || string.Compare(e.PropertyName, "Status") == 0)
			{
				NotifyPropertyChanged("Status");
				NotifyPropertyChanged("IsLocked");
			}
			if (string.Compare(e.PropertyName, "CanClose") == 0)
			{
				if (Container != null && _view != null)
				{
					Container.CanClose = _view.CanClose;
				}
				NotifyPropertyChanged("IsLocked");
			}
			if (string.Compare(e.PropertyName, "InstanceData") == 0)
			{
				__localVariables.UpdateInstanceData(_view.InstanceData);
			}
			if (Container != null && _view != null)
			{
				Container.IsLocked = _view.IsReadOnly;
			}
		}

		public bool IsLocked
		{
			get
			{
				if (_view != null && _view.IsReadOnly)
				{
					return !_view.CanClose;
				}
				return false;
			}
		}

		public bool IsIncludedByRunningProgram => false;

		public bool IsCodeEditor
		{
			get
			{
				if (View != null)
				{
					return View.Model is IECObjectPOU;
				}
				return false;
			}
		}

		public string Status
		{
			get
			{
				string mode = string.Empty;
				string viewStatus = string.Empty;
				if (_view != null)
				{
					mode = (_view.IsReadOnly ? Localizable.StrReadOnly : Localizable.StrEditMode);
					if (SFCChildContext == null)
					{
						viewStatus = _view.Status;
					}
				}
				UpdateLanguageBar();
				if (!string.IsNullOrEmpty(viewStatus))
				{
					return $"{mode}\t{viewStatus}";
				}
				return mode;
			}
		}

		public List<object> Commands => _commands;

		public List<object> CommandsDebug => _commandsDebug;

		public List<object> CommandsSpecific => _commandsSpecific;

		private void AddHelpCommandBinding()
		{
			if (Cmd_Help_Binding == null)
			{
				Cmd_Help_Binding = new CommandBinding(StaticCommands.Cmd_ShowHelp);
			}
			if (!CommandBindings.Contains(Cmd_Help_Binding))
			{
				CommandBindings.Add(Cmd_Help_Binding);
			}
		}

		public void LoadContent(IECObject item)
		{
			LoadContent(ViewFactory.CreateView(item));
		}

		public void LoadContent(IItemView content)
		{
			IDisposable previousView = _view;
			View = content;
			LoadContent();
			previousView?.Dispose();
		}

		public void UnloadContent()
		{
			LoadContent((IECObject)null);
		}

		private void LoadContent(bool isHidden = false)
		{
			if (_editorContent != null)
			{
				_editorContent.GotFocus -= Editor_GotFocus;
				__dockPanel.Children.Remove(_editorContent);
			}
			__toolbar.ItemsSource = null;
			__toolbar.Visibility = Visibility.Collapsed;
			__toolbarDebug.ItemsSource = null;
			__toolbarDebug.Visibility = Visibility.Collapsed;
			__toolbarSpecific.ItemsSource = null;
			__toolbarSpecific.Visibility = Visibility.Collapsed;
			__toolbarUDFB.Visibility = Visibility.Collapsed;
			Commands.Clear();
			CommandsDebug.Clear();
			CommandsSpecific.Clear();
			CommandBindings.Clear();
			__caretPosition.Visibility = Visibility.Collapsed;
			BindingOperations.ClearBinding(__caretLineText, TextBlock.TextProperty);
			BindingOperations.ClearBinding(__caretColText, TextBlock.TextProperty);
			BindingOperations.ClearBinding(__caretLineTextPrefix, TextBlock.TextProperty);
			BindingOperations.ClearBinding(__caretColTextPrefix, TextBlock.TextProperty);
			__statusBar.Visibility = Visibility.Collapsed;
			if (_view != null)
			{
				UIElement editor = null;
				if (isHidden)
				{
					IItemViewInternal itemViewInternal = _view as IItemViewInternal;
					if (itemViewInternal != null)
					{
						editor = itemViewInternal.Create(this);
					}
				}
				if (editor == null)
				{
					editor = _view.Create(this);
				}
				editor.GotFocus += Editor_GotFocus;
				_editorContent = editor;
				__dockPanel.Children.Add(_editorContent);
				if (!isHidden)
				{
					IEnumerable<object> editCommands = _view.EditCommands.Where((object command) => command is IControlCommand && (command as IControlCommand).AppearsInToolBar);
					if (editCommands.Any())
					{
						Commands.AddRange(editCommands);
						Commands.Add(new Separator());
					}
					IEnumerable<object> toolCommands = _view.ToolCommands.Where((object item) => item is IControlCommand && (item as IControlCommand).AppearsInToolBar);
					if (toolCommands.Any())
					{
						foreach (object item in toolCommands)
						{
							if (!(item is ControlCommand_ShowBreakpoints) || IsFunctionalityEnable("MP.DebugBreakpoint.Manager"))
							{
								Commands.Add(item);
							}
						}
						Commands.Add(new Separator());
					}
					Commands.AddRange(_view.SnippetCommands.Where((object command) => command is IControlCommand && (command as IControlCommand).AppearsInToolBar));
					foreach (object debugCommand in _view.DebugCommands.Where((object item) => item is IControlCommand && (item as IControlCommand).AppearsInToolBar))
					{
						if (!(debugCommand is ControlCommand_Debug_Bkp) || IsFunctionalityEnable("MP.DebugBreakpoint.Toggle") || IsFunctionalityEnable("MP.DebugBreakpoint.Delete") || IsFunctionalityEnable("MP.DebugBreakpoint.Enable_Disable"))
						{
							CommandsDebug.Add(debugCommand);
						}
					}
					CommandsSpecific.AddRange(_view.ControlCommands.Where((object command) => command is IControlCommand && (command as IControlCommand).AppearsInToolBar));
					foreach (CommandBinding commandBinding in _view.CommandBindings)
					{
						CommandBindings.Add(commandBinding);
					}
					__toolbar.ItemsSource = Commands;
					if (Commands.Count > 0)
					{
						__toolbar.Visibility = Visibility.Visible;
						__toolbar.UpdateLayout();
					}
					__toolbarDebug.ItemsSource = CommandsDebug;
					if (CommandsDebug.Count > 0)
					{
						__toolbarDebug.Visibility = Visibility.Visible;
						__toolbarDebug.UpdateLayout();
					}
					__toolbarSpecific.ItemsSource = CommandsSpecific;
					if (CommandsSpecific.Count > 0)
					{
						__toolbarSpecific.Visibility = Visibility.Visible;
						__toolbarSpecific.UpdateLayout();
					}
					if (_view.HasCaretInfo && DisplayStatusBar)
					{
						__statusBar.Visibility = Visibility.Visible;
						Binding binding = new Binding("CaretLine");
						binding.Source = _view;
						__caretLineText.SetBinding(TextBlock.TextProperty, binding);
						binding = new Binding("CaretLineText");
						binding.Source = _view;
						__caretLineTextPrefix.SetBinding(TextBlock.TextProperty, binding);
						binding = new Binding("CaretColumn");
						binding.Source = _view;
						__caretColText.SetBinding(TextBlock.TextProperty, binding);
						binding = new Binding("CaretColumnText");
						binding.Source = _view;
						__caretColTextPrefix.SetBinding(TextBlock.TextProperty, binding);
						__caretPosition.Visibility = Visibility.Visible;
					}
					if (UDFBContext != null)
					{
						__toolbarUDFB.Visibility = Visibility.Visible;
					}
				}
			}
			if (!isHidden)
			{
				AddHelpCommandBinding();
			}
		}

		public bool Close(bool force)
		{
			_forceClosing = force;
			if (Container != null)
			{
				Container.Close();
			}
			return _wasClosed;
		}

		private void OnToolsRegistryToolUnregistered(object sender, Jalvador.SharedLibrary.ToolsRegistry.ToolRegistryEventArgs e)
		{
			SetStatusText(null);
		}

		private void OnMainWindowActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
		{
			if (e.New != Container)
			{
				SetStatusText(null);
			}
		}

		public void Project_CanRemoveProgram(object sender, CancelEventArgs e)
		{
			IECObjectPOU model = sender as IECObjectPOU;
			if (View != null && model == View.Model)
			{
				bool forceClosing = _forceClosing;
				_forceClosing = false;
				Common_Closing(e);
				_forceClosing = forceClosing;
			}
		}

		public void EditorClosed(object sender, EventArgs e)
		{
			if (View != null)
			{
				if (View.Model != null)
				{
					View.Model.Container.OpenEditors.Remove(Container);
				}
				View.Dispose();
			}
		}

		private void __contextMenu_Opened(object sender, RoutedEventArgs e)
		{
			if (View == null)
			{
				__contextMenu.IsOpen = false;
				return;
			}
			__contextMenu.ItemsSource = View.BuildContextMenuItems();
			if (__contextMenu.Items.Count == 0)
			{
				__contextMenu.IsOpen = false;
			}
		}

		public void Container_Closing(object sender, CancelEventArgs e)
		{
			Common_Closing(e);
		}

		private void Common_Closing(CancelEventArgs e)
		{
			_wasClosed = true;
			if (View == null)
			{
				return;
			}
			if (!View.CanClose)
			{
				if (!_forceClosing && MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Localizable.TitleCloseEditors, Localizable.FormatCanCloseSFCReason, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.No)
				{
					e.Cancel = true;
					_wasClosed = false;
					return;
				}
				if (View is K5EditSFC k5EditSFC)
				{
					k5EditSFC.CloseChildEditors();
				}
			}
			if (_forceClosing)
			{
				return;
			}
			if (View != null && View.IsModified || (__localVariables != null && __localVariables.IsContentModified))
			{
				switch (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Localizable.TitleSaveChanges, string.Format(Localizable.FormatSaveChanges, View.Model.DisplayName), TaskDialogButton.YesNoCancel, TaskDialogResult.Yes, true))
				{
				case TaskDialogResult.Cancel:
					e.Cancel = true;
					_wasClosed = false;
					return;
				case TaskDialogResult.Yes:
					if (View != null)
					{
						View.SaveContents(null);
					}
					if (__localVariables != null)
					{
						__localVariables.SaveContents();
					}
					break;
				}
			}
		}

		public void Container_Closed(object sender, EventArgs e)
		{
			__localVariables.Dispose();
			if (View != null)
			{
				if (View.Model != null)
				{
					View.Model.Disposing -= iecItem_Disposing;
					View.Model.Container.CanRemoveProgram -= Project_CanRemoveProgram;
					View.Model.Container.OpenEditors.Remove(Container);
				}
				View.Dispose();
				View = null;
			}
			_wasClosed = true;
			if (_toolBarContainer != null)
			{
				_toolBarContainer.UnregisterToolbar("ToolBarDebug");
				_toolBarContainer.UnregisterToolbar("ToolBarEdit");
				_toolBarContainer.UnregisterToolbar("ToolBarSpecific");
				_toolBarContainer.UnregisterToolbar("ToolBarUDFB");
				_toolBarContainer = null;
			}
			MPSingletons.MainWindow.ToolsRegistry.ToolUnregistered -= OnToolsRegistryToolUnregistered;
			MPSingletons.MainWindow.ActiveDocumentChanged -= OnMainWindowActiveDocumentChanged;
			IDocumentContainer container = Container;
			Container = null;
			if (container != null)
			{
				container.Closed -= Container_Closed;
				container.Closing -= Container_Closing;
			}
		}

		IInputElement IDocumentControl.DefaultFocusedElement => _view.GetDefaultFocusedElement() ?? ((IInputElement)_editorContent);

		public IEnumerable DataPath
		{
			get
			{
				IItemView view = View;
				if (view == null)
				{
					return null;
				}
				IECObject model = null;
				if (SFCChildContext != null)
				{
					model = SFCChildContext.Parent.Model;
				}
				else
				{
					model = view.Model;
				}
				VirtualFolder folder = ((model != null) ? model.Folder : null);
				IECContainer itemContainer = ((model != null) ? model.Container : null);
				IItemGroup group = ((itemContainer != null) ? itemContainer.Group : null);
				return new object[4] { group, itemContainer, folder, model }.Where((object p) => p != null);
			}
		}

		public string HelpKeyword
		{
			get
			{
				if (!__localVariables.IsKeyboardFocusWithin)
				{
					IHelp help = View as IHelp;
					string keyword = help?.HelpKeyword;
					if (keyword == null)
					{
						return "IEC/" + Jalvador.SharedLibrary.Known.IECHelpKeyword.GeneralIECTopic;
					}
					return keyword;
				}
				return __localVariables.HelpKeyword;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged([CallerMemberName] string name = null)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		public void UpdateToolbox()
		{
			UIElement toolBoxContent = ToolBoxContent;
		}

		public UIElement ToolBoxContent
		{
			get
			{
				if (View != null && View is IToolBoxContentProvider)
				{
					return (View as IToolBoxContentProvider).ToolBoxContent;
				}
				return null;
			}
		}

		public virtual string ToolBoxId
		{
			get
			{
				if (View != null && View is IToolBoxContentProvider)
				{
					return (View as IToolBoxContentProvider).ToolBoxId;
				}
				return null;
			}
		}

		public void ResetToolBox()
		{
		}

		bool IFindReplaceTextProvider.FindNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround)
		{
			result = null;
			bool found = false;
			for (int i = 0; i < 3; i++)
			{
				if (ActiveProvider != null)
				{
					found = ActiveProvider.FindNext(search, forward, out result, wrapAround: false);
					if (found)
					{
						break;
					}
					ChangeActiveProvider(forward);
					continue;
				}
				return false;
			}
			if (!found)
			{
				SetStatusText(Localizable.MsgSearchStringNotFound);
			}
			else
			{
				SetStatusText(null);
			}
			return found;
		}

		bool IFindReplaceTextProvider.ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround)
		{
			result = null;
			bool replaced = false;
			for (int i = 0; i < 3; i++)
			{
				if (ActiveProvider != null)
				{
					replaced = ActiveProvider.ReplaceNext(search, forward, out result, wrapAround: false);
					if (result != null)
					{
						break;
					}
					ChangeActiveProvider(forward);
					continue;
				}
				return false;
			}
			if (result == null)
			{
				SetStatusText(Localizable.MsgSearchStringNotFound);
			}
			else
			{
				SetStatusText(null);
			}
			return replaced;
		}

		private void ChangeActiveProvider(bool forward)
		{
			if (ActiveProvider is JalvadorViewST currentView)
			{
				currentView.ClearSelection();
			}
			if (ActiveProvider is JalvadorEditVars)
			{
				ActiveProvider = View as IFindReplaceTextProvider;
			}
			else if (ActiveProvider is JalvadorEditST)
			{
				ActiveProvider = __localVariables.__editorContainer.Content as IFindReplaceTextProvider;
			}
			if (ActiveProvider is JalvadorViewST nextView)
			{
				if (forward)
				{
					nextView.GoToTop();
				}
				else
				{
					nextView.GoToBottom();
				}
			}
		}

		int IFindReplaceTextProvider.ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results)
		{
			IFindReplaceTextProvider variablesProvider = __localVariables.__editorContainer.Content as IFindReplaceTextProvider;
			IFindReplaceTextProvider viewProvider = View as IFindReplaceTextProvider;
			if (variablesProvider != null && viewProvider != null)
			{
				int count = variablesProvider.ReplaceAll(search, results) + viewProvider.ReplaceAll(search, results);
				if (count == 0)
				{
					SetStatusText(Localizable.MsgSearchStringNotFound);
					return count;
				}
				SetStatusText(null);
				return count;
			}
			return 0;
		}

		bool IFindReplaceTextProvider.CanReplace
		{
			get
			{
				IFindReplaceTextProvider variablesProvider = __localVariables.__editorContainer.Content as IFindReplaceTextProvider;
				IFindReplaceTextProvider viewProvider = View as IFindReplaceTextProvider;
				if (variablesProvider != null && viewProvider != null)
				{
					return variablesProvider.CanReplace && viewProvider.CanReplace;
				}
				return false;
			}
		}

		bool IFindReplaceTextProvider.CanSearchBackwards
		{
			get
			{
				IFindReplaceTextProvider variablesProvider = __localVariables.__editorContainer.Content as IFindReplaceTextProvider;
				IFindReplaceTextProvider viewProvider = View as IFindReplaceTextProvider;
				if (variablesProvider != null && viewProvider != null)
				{
					return variablesProvider.CanSearchBackwards && viewProvider.CanSearchBackwards;
				}
				return false;
			}
		}

		IFindReplaceScopeEntryCollection<FindReplaceScope> IFindReplaceTextProvider.SupportedScopes
		{
			get
			{
				if (ActiveProvider != null)
				{
					return ActiveProvider.SupportedScopes;
				}
				return null;
			}
		}

		IFindReplaceScopeEntryCollection<FindReplaceContentScope> IFindReplaceTextProvider.SupportedContentScopes
		{
			get
			{
				if (ActiveProvider != null)
				{
					return ActiveProvider.SupportedContentScopes;
				}
				return null;
			}
		}

		string IFindReplaceTextProvider.SelectedText
		{
			get
			{
				if (ActiveProvider != null)
				{
					return ActiveProvider.SelectedText;
				}
				return string.Empty;
			}
		}

		string IFindReplaceTextProvider.NewLineSeparator { get; } = "\n";

		void IFindReplaceTextProvider.ActivateSearch(IFindReplaceTextParams search)
		{
			ActiveProvider = null;
			IFindReplaceTextProvider provider = __localVariables.__editorContainer.Content as IFindReplaceTextProvider;
			if (provider != null)
			{
				provider.ActivateSearch(search);
			}
			provider = View as IFindReplaceTextProvider;
			if (provider != null)
			{
				provider.ActivateSearch(search);
			}
		}

		void IFindReplaceTextProvider.DeactivateSearch()
		{
			ActiveProvider = null;
			IFindReplaceTextProvider provider = __localVariables.__editorContainer.Content as IFindReplaceTextProvider;
			if (provider != null)
			{
				provider.DeactivateSearch();
			}
			provider = View as IFindReplaceTextProvider;
			if (provider != null)
			{
				provider.DeactivateSearch();
			}
		}

		void IFindReplaceTextProvider.BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
		{
			if (__localVariables.__editorContainer.Content is IFindReplaceTextProvider variablesProvider)
			{
				variablesProvider.BeginNotificationOnActiveMatchChange(presenter);
			}
			if (View is IFindReplaceTextProvider viewProvider)
			{
				viewProvider.BeginNotificationOnActiveMatchChange(presenter);
			}
		}

		void IFindReplaceTextProvider.StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
		{
			if (__localVariables.__editorContainer.Content is IFindReplaceTextProvider variablesProvider)
			{
				variablesProvider.StopNotificationOnActiveMatchChange(presenter);
			}
			if (View is IFindReplaceTextProvider viewProvider)
			{
				viewProvider.StopNotificationOnActiveMatchChange(presenter);
			}
		}

		private void FromXml(XElement element)
		{
			if (element == null)
			{
				View.FromXml(element);
				return;
			}
			bool expanded = true;
			double? varsProportion = null;
			double? codeProportion = null;
			int? zoom = null;
			int? cellWidth = null;
			int? cellHeight = null;
			bool gridVisible = false;
			foreach (XAttribute item in element.Attributes())
			{
				if (string.Compare(item.Name.ToString(), "VariablesExpanded", ignoreCase: true) == 0)
				{
					if (!bool.TryParse(item.Value, out expanded))
					{
						expanded = false;
					}
				}
				else if (string.Compare(item.Name.ToString(), "VariablesHeight", ignoreCase: true) == 0)
				{
					double parsedDouble = 0.0;
					if (double.TryParse(item.Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out parsedDouble))
					{
						varsProportion = parsedDouble;
					}
				}
				else if (string.Compare(item.Name.ToString(), "EditorHeight", ignoreCase: true) == 0)
				{
					double parsedDouble = 0.0;
					if (double.TryParse(item.Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out parsedDouble))
					{
						codeProportion = parsedDouble;
					}
				}
				else if (string.Compare(item.Name.ToString(), "Zoom", ignoreCase: true) == 0)
				{
					int parsedInt = 0;
					if (int.TryParse(item.Value, out parsedInt))
					{
						zoom = parsedInt;
					}
				}
				else if (string.Compare(item.Name.ToString(), "CellWidth", ignoreCase: true) == 0)
				{
					int parsedInt = 0;
					if (int.TryParse(item.Value, out parsedInt))
					{
						cellWidth = parsedInt;
					}
				}
				else if (string.Compare(item.Name.ToString(), "CellHeight", ignoreCase: true) == 0)
				{
					int parsedInt = 0;
					if (int.TryParse(item.Value, out parsedInt))
					{
						cellHeight = parsedInt;
					}
				}
				else if (string.Compare(item.Name.ToString(), "IsGridVisible", ignoreCase: true) == 0 && !bool.TryParse(item.Value, out gridVisible))
				{
					gridVisible = false;
				}
			}
			__expander.IsChecked = (_isVariablesEditorExpanded = expanded);
			_lastCodeProportion = codeProportion;
			_lastVarsProportion = varsProportion;
			_zoomRatio = ((zoom > 0) ? zoom : null);
			_cellWidth = cellWidth;
			_cellHeight = cellHeight;
			_gridVisible = gridVisible;
			XElement viewElement = element.Element("View");
			if (View != null && viewElement != null)
			{
				View.FromXml(viewElement);
			}
			ApplyLastProportions();
			ApplyZoomRatioAndGridVisibility();
		}

		private XElement ToXml(string elementName)
		{
			StoreCurrentProportions();
			StoreZoomRatioAndGridVisibility();
			XElement root = new XElement(string.IsNullOrEmpty(elementName) ? "Editor" : elementName);
			root.Add(new XAttribute("VariablesExpanded", _isVariablesEditorExpanded));
			if (_lastVarsProportion.HasValue)
			{
				root.Add(new XAttribute("VariablesHeight", _lastVarsProportion.Value));
			}
			if (_lastCodeProportion.HasValue)
			{
				root.Add(new XAttribute("EditorHeight", _lastCodeProportion.Value));
			}
			if (_zoomRatio.HasValue)
			{
				root.Add(new XAttribute("Zoom", _zoomRatio.Value));
			}
			if (_cellWidth.HasValue && _cellWidth.Value != -1)
			{
				root.Add(new XAttribute("CellWidth", _cellWidth.Value));
			}
			if (_cellHeight.HasValue && _cellHeight.Value != -1)
			{
				root.Add(new XAttribute("CellHeight", _cellHeight.Value));
			}
			if (_gridVisible.HasValue)
			{
				root.Add(new XAttribute("IsGridVisible", _gridVisible.Value));
			}
			if (View != null)
			{
				XElement viewElement = View.ToXml("View");
				if (viewElement != null)
				{
					root.Add(viewElement);
				}
			}
			return root;
		}

		public IToolBarContainer ToolBars => _toolBarContainer;

		public IDocumentControlSettings Settings => _settings;

		private void StoreZoomRatioAndGridVisibility()
		{
			if (_view != null)
			{
				_zoomRatio = _view.ZoomRatio;
				_cellWidth = _view.CellWidth;
				_cellHeight = _view.CellHeight;
				_gridVisible = _view.IsGridVisible;
			}
			else
			{
				_zoomRatio = null;
				_cellWidth = null;
				_cellHeight = null;
				_gridVisible = null;
			}
		}

		private void ApplyZoomRatioAndGridVisibility()
		{
			if (_view != null)
			{
				if (_zoomRatio.HasValue)
				{
					_view.ZoomRatio = _zoomRatio.Value;
				}
				if (_cellWidth.HasValue)
				{
					_view.CellWidth = _cellWidth.Value;
				}
				if (_cellHeight.HasValue)
				{
					_view.CellHeight = _cellHeight.Value;
				}
				if (_gridVisible.HasValue)
				{
					_view.IsGridVisible = _gridVisible.Value;
				}
			}
		}

		private void StoreCurrentProportions()
		{
			_isVariablesEditorExpanded = __expander.IsChecked.GetValueOrDefault();
			if (IsCodeEditor && _isVariablesEditorExpanded)
			{
				_lastCodeProportion = __rowCode.Height.Value;
				_lastVarsProportion = __rowVariables.Height.Value;
			}
		}

		private void ApplyLastProportions()
		{
			if (IsCodeEditor && _isVariablesEditorExpanded)
			{
				if (_lastVarsProportion.HasValue)
				{
					__rowCode.Height = new GridLength(_lastCodeProportion.Value, GridUnitType.Star);
					__rowVariables.Height = new GridLength(_lastVarsProportion.Value, GridUnitType.Star);
				}
				else
				{
					__rowCode.Height = new GridLength(1.0, GridUnitType.Star);
					__rowVariables.Height = new GridLength(0.5, GridUnitType.Star);
				}
			}
		}

		private void OnLocalVariablesCollapsed(object sender, RoutedEventArgs e)
		{
			StoreCurrentProportions();
			if (IsCodeEditor)
			{
				__rowCode.Height = new GridLength(1.0, GridUnitType.Star);
				__rowVariables.Height = new GridLength(1.0, GridUnitType.Auto);
			}
		}

		private void OnLocalVariablesExpanded(object sender, RoutedEventArgs e)
		{
			_isVariablesEditorExpanded = true;
			ApplyLastProportions();
		}

		public void SetStatusText(string text)
		{
			__Message.Text = text;
		}

		public bool IsTarget(object container, CodeLocation target)
		{
			return target.Location == DataContext;
		}

		public bool NavigateTo(CodeLocation target)
		{
			if (View != null)
			{
				View.LocateError(CodeElement.FromCodeLocation(target).CodeLocation, false);
				return true;
			}
			return false;
		}

		public bool NavigateTo(CodeLocation target, object parameter)
		{
			return NavigateTo(target);
		}

		private bool IsFunctionalityEnable(string key)
		{
			if (MPSingletons.App != null && MPSingletons.App.FunctionalitiesManager != null)
			{
				return MPSingletons.App.FunctionalitiesManager.IsAvailable(key);
			}
			return true;
		}

		public UIElement ActiveEditor { get; private set; }

		private void Editor_GotFocus(object sender, RoutedEventArgs e)
		{
			if (sender is LocalVariablesEditor || sender is JalvadorEditST)
			{
				ActiveEditor = (UIElement)sender;
			}
		}

		public IFindReplaceTextProvider ActiveProvider
		{
			get
			{
				if (_activeProvider == null)
				{
					if (ActiveEditor == null || ActiveEditor is LocalVariablesEditor)
					{
						IFindReplaceTextProvider variablesProvider = __localVariables.__editorContainer.Content as IFindReplaceTextProvider;
						if (variablesProvider != null)
						{
							_activeProvider = variablesProvider;
						}
					}
					if (ActiveEditor is JalvadorEditST)
					{
						IFindReplaceTextProvider editorProvider = ActiveEditor as IFindReplaceTextProvider;
						if (editorProvider != null)
						{
							_activeProvider = editorProvider;
						}
					}
				}
				return _activeProvider;
			}
			private set
			{
				if (_activeProvider != value)
				{
					_activeProvider = value;
				}
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/IECProjectProvider.MPPlugIn;component/views/documentcontrol/itemviewcontrol.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				__ctrl = (ItemViewControl)target;
				break;
			case 2:
				__contextMenu = (ContextMenu)target;
				__contextMenu.Opened += __contextMenu_Opened;
				break;
			case 3:
				__grid = (Grid)target;
				break;
			case 4:
				__rowVariables = (RowDefinition)target;
				break;
			case 5:
				__rowSplitter = (RowDefinition)target;
				break;
			case 6:
				__rowCode = (RowDefinition)target;
				break;
			case 7:
				__localVariables = (LocalVariablesEditor)target;
				break;
			case 8:
				__dockPanel = (DockPanel)target;
				break;
			case 9:
				__toolbarPanel = (ToolBarTray)target;
				break;
			case 10:
				__toolbar = (ToolBar)target;
				break;
			case 11:
				__toolbarSpecific = (ToolBar)target;
				break;
			case 12:
				__toolbarDebug = (ToolBar)target;
				break;
			case 13:
				__toolbarUDFB = (ToolBar)target;
				break;
			case 14:
				__toolBarLV = (ToolBar)target;
				break;
			case 15:
				__expander = (ToggleButton)target;
				__expander.Checked += OnLocalVariablesExpanded;
				__expander.Unchecked += OnLocalVariablesCollapsed;
				break;
			case 16:
				__statusBar = (DockPanel)target;
				break;
			case 17:
				__caretPosition = (Grid)target;
				break;
			case 18:
				__caretLineTextPrefix = (TextBlock)target;
				break;
			case 19:
				__caretLineText = (TextBlock)target;
				break;
			case 20:
				__caretColTextPrefix = (TextBlock)target;
				break;
			case 21:
				__caretColText = (TextBlock)target;
				break;
			case 22:
				__toolBarLanguage = (StackPanel)target;
				break;
			case 23:
				__comboLanguages = (ComboBox)target;
				__comboLanguages.SelectionChanged += __comboLanguages_SelectionChanged;
				break;
			case 24:
				__langFBD = (ComboBoxItem)target;
				break;
			case 25:
				__langSTIL = (ComboBoxItem)target;
				break;
			case 26:
				__langLD = (ComboBoxItem)target;
				break;
			case 27:
				__langFFLD = (ComboBoxItem)target;
				break;
			case 28:
				__Message = (TextBlock)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
