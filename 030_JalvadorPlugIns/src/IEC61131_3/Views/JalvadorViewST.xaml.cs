/*
 * Hosts an ST text editor (the __Editor child) for one IEC program model and connects it to the
 * rest of the application. Text is loaded and saved through the virtual LoadContentsCore and
 * SaveContentsCore hooks, and the view tracks modified, read-only and debug states. Find/replace,
 * clipboard, folding and error markers are forwarded to the editor. A "Text" change on the model
 * queues one reload at idle priority, and debug mode starts a 250 ms timer that refreshes runtime
 * value markers on rendered lines. Symbol definition takes queued text segments one at a time,
 * guesses a type from the surrounding code, and opens an insert-variable popup at the symbol's
 * position converted to WPF logical units. The constructor runs first, Create then binds
 * shortcuts, loads contents and subscribes to the container, and Dispose undoes those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views.ProgramEditors;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.SharedLibrary.TextEditing.Snippets;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.SharedLibrary.Interfaces;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using TextSegment = Jalvador.SharedLibrary.TextSegment;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Folding;
using System.Windows.Documents;
using Windows.Native;
using System.Windows.Interop;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
  /// <summary>
  /// Interaction logic for JalvadorViewST.xaml
  /// </summary>
  public partial class JalvadorViewST : UserControl, IItemView, IItemViewBase, IDisposable, INotifyPropertyChanged, IXmlSerializable, IHelp, IFindReplaceTextProvider, IProgramEditorErrorPresenter, IToolWithSelectablePresenter, IItemViewInternal
  {
    #region Private fields

    /// <summary>
    /// Project container used only by the ItemID setter to look up programs by ID. It is set
    /// through SetProject and cleared in Dispose.
    /// </summary>
    IECContainer _modelContainer = null;
    /// <summary>
    /// Backing field for Model. Assigning a different object first removes the text-change handler
    /// and view registration from the old one.
    /// </summary>
    IECObject _model = null;

    /// <summary>
    /// Five command lists that feed the context menu and keyboard shortcuts. Create binds the key
    /// gestures of their IControlCommand entries, and Dispose disposes any IDisposable entries and
    /// then empties each list.
    /// </summary>
    protected List<object> _editCommands = new List<object>();
    protected List<object> _snippetCommands = new List<object>();
    protected List<object> _toolCommands = new List<object>();
    protected List<object> _debugCommands = new List<object>();
    protected List<object> _controlCommands = new List<object>();

    protected CommandBinder _commandBinder;
    IDocumentContainer _container;

    /// <summary>
    /// True while an idle-priority reload is queued, so a burst of "Text" notifications leads to a
    /// single UpdateTextFromContext call. It is reset at the start of that call.
    /// </summary>
    bool _updateTextDispatched = false;

    bool _isReadOnly = false;
    bool _isDebugMode = false;
    /// <summary>
    /// Debug-mode refresh timer. It is created once on first use and afterwards only enabled or
    /// disabled.
    /// </summary>
    DispatcherTimer _sdBUpdateRuntimeValues = null;
    /// <summary>
    /// When false, DispatchUpdateText queues nothing and an already queued reload returns early.
    /// SaveContents clears it for the duration of a save and restores it afterwards.
    /// </summary>
    bool _enableUpdateText = true;

    /// <summary>
    /// Converter passed to each runtime value marker when it updates. Changing it triggers an
    /// immediate refresh.
    /// </summary>
    IToolValueConverter _currentValuePresenter = null;
    List<IToolValueConverter> _valuePresenters = new List<IToolValueConverter>(
      ToolValueConverterResourceDictionary.IECEnumValuePresenters(ValuePresenterMask.All ));

    bool _isModified = false;

    FrameworkElement _owner = null;
    /// <summary>
    /// While set, editor modification and text-change events are ignored and IsModified does not
    /// mark the container dirty, so loading text never counts as a user edit.
    /// </summary>
    protected bool _isLoadingContents = false;
    protected bool _isContentLoaded = false;
    /// <summary>
    /// Guards DisplayIntellisense against opening a second popup. OnIntellisenseClosed clears it.
    /// </summary>
    protected bool _isIntellisenseDisplayed = false;

    /// <summary>
    /// Symbols from one DefineSymbols call that still wait for a definition popup. They are
    /// dequeued one per completed popup, and the queue is emptied when a popup closes without
    /// inserting a variable.
    /// </summary>
    readonly Queue<TextSegment> _pendingSymbols = new Queue<TextSegment>();
    /// <summary>
    /// Never null: the InstanceData setter maps null to EmptyInstanceData.
    /// </summary>
    InstanceInfo _instanceData = InstanceInfo.EmptyInstanceData;
    /// <summary>
    /// Caret positions saved as zero-based line and column. DisplayIntellisense pushes one, and
    /// OnIntellisenseClosed pops it, restoring it only when no edits were applied.
    /// </summary>
    protected Stack<CaretPos> _caretStack = new Stack<CaretPos>();

    #endregion

    #region Constructor

    /// <summary>
    /// The model's container is recorded before Model is assigned. Everything that touches __Editor
    /// comes after InitializeComponent, because the editor child exists only from then on. A null
    /// model is accepted and leaves the project unset, so ItemID cannot be assigned until
    /// SetProject is called. The context argument is used unconditionally and must not be null.
    /// </summary>
    public JalvadorViewST(IECObject model, STEditorContext context)
    {
      _commandBinder = new CommandBinder(this);
      if (model != null)
        SetProject(model.Container);
      Model = model;
      InitializeComponent();
      __Editor.PropertyChanged += OnEditor_PropertyChanged;

      EditorSettings.Default.PropertyChanged += EditorSettings_PropertyChanged;
      context.Initialize(this);

      IsVisibleChanged += OnEditorIsVisibleChanged;
    }

    /// <summary>
    /// Re-raises the UIElement visibility change as an "IsVisible" notification, so listeners that
    /// watch this view through INotifyPropertyChanged also see it.
    /// </summary>
    void OnEditorIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      NotifyPropertyChanged("IsVisible");
    }

    /// <summary>
    /// Only the folding setting is handled. Folding sections are recomputed only when the editor
    /// has a folding provider.
    /// </summary>
    void EditorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "STEnableSectionsFolding")
        __Editor.FoldingProvider?.UpdateSections();
    }

    /// <summary>
    /// Mirrors the editor's IsModified into this view except while contents are loading. It also
    /// re-announces CodeCollapsingSupported, because that value depends on EnableFolding.
    /// </summary>
    void OnEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(STEditor.IsModified))
      {
        if (!_isLoadingContents)
          IsModified = __Editor.IsModified;
      }
      if (e.PropertyName == nameof(STEditor.EnableFolding))
        NotifyPropertyChanged(nameof(CodeCollapsingSupported));
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Gets or sets a value indicating whether update text is enabled
    /// </summary>
    /// <value>
    /// <c>true</c> if enable update text; otherwise, <c>false</c>.
    /// </value>
    public bool EnableUpdateText
    {
      get { return this._enableUpdateText; }
      set { this._enableUpdateText = value; }
    }

    public virtual CodeElement.Target Target => CodeElement.Target.None;

    /// <summary>
    /// Code collapsing needs all three: an editor, a folding provider and folding switched on.
    /// </summary>
    public bool CodeCollapsingSupported => __Editor != null && __Editor.FoldingProvider != null && __Editor.EnableFolding;

    /// <summary>
    /// The reload is queued at ApplicationIdle so it runs after pending input and layout work. The
    /// flag is set before queuing so that OnContextPropertyChanged does not queue duplicates. While
    /// EnableUpdateText is false nothing is queued and the flag stays unchanged.
    /// </summary>
    protected void DispatchUpdateText()
    {
      if (EnableUpdateText)
      {
        _updateTextDispatched = true;
        Dispatcher.BeginInvoke(new Action(() =>
                                          {
                                            UpdateTextFromContext();
                                          }), DispatcherPriority.ApplicationIdle);
      }
    }

    /// <summary>
    /// Example: three "Text" notifications in a row queue one reload, because _updateTextDispatched
    /// stays true until the queued call starts.
    /// </summary>
    void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Text")
        if (!_updateTextDispatched)
          DispatchUpdateText();
    }

    /// <summary>
    /// Clears the pending flag first, so a change that arrives during the reload can queue another
    /// one. The reload leaves debug mode, force-loads with undo reset and redraw, then resyncs
    /// breakpoints and forces a control-state refresh.
    /// </summary>
    void UpdateTextFromContext()
    {
      _updateTextDispatched = false;
      if (!EnableUpdateText)
        return;
      // Without an editor context there is no source to reload from.
      if (__Editor.Context == null)
        return;
      // Any exception thrown by the reload steps is caught here and not passed on or reported.
      try
      {
        IsDebugMode = false;
        LoadContentsCore(true, true /*forceLoad*/, true /*redraw*/);
        SyncBreakpoints();
        UpdateControlState(true);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Only user edits count: changes made in debug mode, in read-only mode or during loading are
    /// ignored. An edit removes stale syntax markers, redrawing only if some were removed, and
    /// restarts background parsing on the context.
    /// </summary>
    void OnEditorTextChanged(object sender, EventArgs e)
    {
      if (!IsDebugMode && !IsReadOnly && !_isLoadingContents)
      {
        IsModified = true;
        if (__Editor.ClearSyntaxErrorsAndWarnings())
          __Editor.TextArea.TextView?.Redraw();
        __Editor.Context?.StartBkgroundParsing();
      }
    }

    public bool CheckLineForNotAsciiWarning(string documentText)
    {
      return false;
    }

    public bool CheckLineForNotAsciiWarning(DocumentLine dl)
    {
      return false;
    }

    #endregion

    #region IProgramEditorErrorPresenter

    public IInputElement GetDefaultFocusedElement()
    {
      return __Editor.TextArea;
    }

    public void SetCompilerErrors(IEnumerable<ProgramError> errors)
    {
      __Editor.SetCompilerErrors(errors);
    }

    public void SetCompilerWarnings(IEnumerable<ProgramWarning> warnings)
    {
      __Editor.SetCompilerWarnings(warnings);
    }

    public bool DisplayWarnings
    {
      get { return __Editor.DisplayWarnings; }
      set { __Editor.DisplayWarnings = value; }
    }

    public IEnumerable<IToolValueConverter> ValuePresenters => _valuePresenters;

    /// <summary>
    /// Setting a different presenter re-renders runtime values at once. UpdateRuntimeValues returns
    /// immediately when the debug timer is not running, so outside debug mode only the notification
    /// is raised.
    /// </summary>
    public IToolValueConverter CurrentValuePresenter
    {
      get { return _currentValuePresenter; }
      set
        {
          if (_currentValuePresenter != value)
            {
              _currentValuePresenter = value;
              NotifyPropertyChanged("CurrentValuePresenter");
              UpdateRuntimeValues();
            }
        }
    }

    public bool StartingCommandExecution(DebugProgramCommandID command)
    {
      return __Editor.StartingCommandExecution(command);
    }

    /// <summary>
    /// Clears the selection.
    /// </summary>
    public void ClearSelection()
    {
      __Editor.ClearSelection();
    }

    /// <summary>
    /// Goes to the top.
    /// </summary>
    public void GoToTop()
    {
      __Editor.GoToTop();
    }

    /// <summary>
    /// Goes to the bottom.
    /// </summary>
    public void GoToBottom()
    {
      __Editor.GoToBottom();
    }

    /// <summary>
    /// Applies the stored settings.
    /// </summary>
    public void ApplyStoredSettings()
    {
    }

    #endregion IProgramEditorErrorPresenter

    #region ContextMenuBuilder

    /// <summary>
    /// Called at the start of every Create before shortcuts are bound. The base version empties
    /// only the edit command list.
    /// </summary>
    protected virtual void InitCommands()
    {
      _editCommands.Clear();
    }
    public IEnumerable<object> EditCommands { get { return _editCommands; } }
    public IEnumerable<object> SnippetCommands { get { return _snippetCommands; } }
    public IEnumerable<object> ToolCommands { get { return _toolCommands; } }
    public IEnumerable<object> DebugCommands { get { return _debugCommands; } }
    public IEnumerable<object> ControlCommands { get { return _controlCommands; } }


    /// <summary>
    /// In debug mode the menu holds only debug commands. Otherwise control, tool and edit commands
    /// are combined; snippet commands are not part of either menu.
    /// </summary>
    public ControlCommandContainer BuildContextMenuItems()
    {
      if (IsDebugMode)
        return ContextMenuBuilder.BuildContextMenuItems(this, DebugCommands);
      return ContextMenuBuilder.BuildContextMenuItems(this, ControlCommands, ToolCommands, EditCommands);
    }

    /// <summary>
    /// Exposes the control's WPF CommandBindings collection as a typed sequence for IItemView.
    /// </summary>
    IEnumerable<CommandBinding> IItemView.CommandBindings
    {
      get
      {
        return CommandBindings.Cast<CommandBinding>();
      }
    }

    #endregion ContextMenuBuilder

    #region IFindReplaceTextProvider

    /// <summary>
    /// One entry point for searching and replacing: replaceAll calls the editor's ReplaceAll
    /// instead of FindAll. Matches go into a new list, which is returned.
    /// </summary>
    public List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll)
    {
      List<IFindReplaceResult> searchResults = new List<IFindReplaceResult>();
      if (!replaceAll)
        __Editor.FindAll(frp, searchResults);
      else
        __Editor.ReplaceAll(frp, searchResults);
      return searchResults;
    }

    public bool FindNext(IFindReplaceTextParams frp, bool forward, out IFindReplaceResult result,
                               bool wrapAround = true)
    {
      return __Editor.FindNext(frp, forward, out result, wrapAround);
    }

    public bool ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result,
                            bool wrapAround = true)
    {
      return __Editor.ReplaceNext(search, forward, out result, wrapAround);
    }

    public string NewLineSeparator => __Editor.NewLineSeparator;

    /// <summary>
    /// Runs FindAll with replaceAll set, appends the matches to the caller's list and returns how
    /// many this view added.
    /// </summary>
    public int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results)
    {
      var localResults = FindAll(search, true);
      results.AddRange(localResults);
      return localResults.Count;
    }

    /// <summary>
    /// Follows IsReadOnly. The IsReadOnly setter raises a change notification for this property.
    /// </summary>
    public bool CanReplace => !IsReadOnly;
    public bool CanSearchBackwards => __Editor.CanSearchBackwards;

    public IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes => __Editor.SupportedScopes;

    public IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes => __Editor.SupportedContentScopes;

    void IFindReplaceTextProvider.ActivateSearch(IFindReplaceTextParams search)
    {
      __Editor.ActivateSearch(search);
    }

    void IFindReplaceTextProvider.DeactivateSearch()
    {
      __Editor.DeactivateSearch();
    }

    #endregion IFindReplaceTextProvider

    #region IToolWithSelectablePresenter

    public string SelectedText => __Editor.SelectedText;

    public void BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
    {
      __Editor.BeginNotificationOnActiveMatchChange(presenter);
    }

    public void StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
    {
      __Editor.StopNotificationOnActiveMatchChange(presenter);
    }

    #endregion IToolWithSelectablePresenter

    #region IDocumentTreeItemView

    /// <summary>
    /// The old model loses its text-change handler and view attachment before the new one is
    /// stored, so this view is never attached to two models at once. ItemID is also announced
    /// because it is derived from Model. DataContext is reassigned on every set, even when the
    /// value did not change.
    /// </summary>
    public virtual IECObject Model
    {
      get { return _model; }
      set
      {
        if (_model != value)
          {
            if (_model != null)
              {
                _model.PropertyChanged -= OnContextPropertyChanged;
                _model.DetachView(this);
              }
            _model = value;
            NotifyPropertyChanged("Model");
            NotifyPropertyChanged("ItemID");

            if (_model != null)
              {
                _model.PropertyChanged += OnContextPropertyChanged;
                _model.AttachView(this);
              }
          }

        DataContext = _model;
      }
    }

    /// <summary>
    /// Reads 0 when there is no model. Setting it requires a project from SetProject, otherwise
    /// InvalidOperationException is thrown. An equal ID is ignored, and a different ID replaces
    /// Model with the container's FindProgram result.
    /// </summary>
    public uint ItemID
    {
      get { return Model?.ItemID ?? 0; }
      set
      {
        if (_modelContainer == null)
          throw new InvalidOperationException(Localizable.StrCanNotSetIDWithoutAValidProject);
        if (value != ItemID)
          Model = _modelContainer.FindProgram(value);
      }
    }

    #endregion

    #region IDocumentView

    public void SetProject(IECContainer modelContainer)
    {
      _modelContainer = modelContainer;
    }

    /// <summary>
    /// Both match methods delegate to the editor context, which must be set.
    /// </summary>
    public virtual bool MatchSFCChildContext(SFCChildContext context)
    {
      return __Editor.Context.Match(context);
    }
    public virtual bool MatchCodeElement(CodeElement element)
    {
      return __Editor.Context.Match(element);
    }

    public IDocumentContainer Container
    {
      get { return this._container; }
      set
      {
        if (_container != value)
          {
            _container = value;
            NotifyPropertyChanged("Container");
          }
      }
    }

    /// <summary>
    /// Removes the first editing input binding with an equal key gesture, then adds the command's
    /// binding, so the command takes over that key from the editor's default handling. Example: if
    /// a default editing binding already uses the same gesture, it is dropped before the new
    /// binding is added.
    /// </summary>
    void ReplaceKeyGesture(ICommand cmd, KeyGesture key)
    {
      var ib = __Editor.TextArea.DefaultInputHandler.Editing.InputBindings.FirstOrDefault(x => x.Gesture is KeyGesture kg && kg.Equals(key));
      if (ib != null)
        __Editor.TextArea.DefaultInputHandler.Editing.InputBindings.Remove(ib);
      __Editor.TextArea.DefaultInputHandler.Editing.InputBindings.Add(new InputBinding(cmd, key));
    }

    public UIElement Create(FrameworkElement owner)
    {
      return CreateImpl(owner);
    }

    /// <summary>
    /// Order of steps: set the owner, build the commands, bind shortcuts (visible views only), load
    /// contents, force a control-state refresh, then subscribe to the container. A hidden view
    /// loads through the internal path, which skips breakpoint sync and bookmark restore. Model
    /// must be non-null here because Model.Container is read.
    /// </summary>
    private UIElement CreateImpl(FrameworkElement owner, bool isHidden = false)
    {
      Owner = owner;
      InitCommands();
      if (!isHidden)
        {
          // The same binding loop runs for each of the five lists. A later list replaces an
          // earlier gesture, so on a shared key snippet commands win over control, debug, tool and
          // edit commands, in that order.
          foreach (var cmd in EditCommands.OfType<IControlCommand>())
            {
              if (cmd.Shortcuts != null)
                {
                  foreach (var gesture in cmd.Shortcuts)
                    if (gesture is KeyGesture kg)
                      ReplaceKeyGesture(cmd, kg);
                }
            }
          foreach (var cmd in ToolCommands.OfType<IControlCommand>())
            {
              if (cmd.Shortcuts != null)
                {
                  foreach (var gesture in cmd.Shortcuts)
                    if (gesture is KeyGesture kg)
                      ReplaceKeyGesture(cmd, kg);
                }
            }

          foreach (var cmd in DebugCommands.OfType<IControlCommand>())
            {
              if (cmd.Shortcuts != null)
                {
                  foreach (var gesture in cmd.Shortcuts)
                    if (gesture is KeyGesture kg)
                      ReplaceKeyGesture(cmd, kg);
                }
            }

          foreach (var cmd in ControlCommands.OfType<IControlCommand>())
            {
              if (cmd.Shortcuts != null)
                {
                  foreach (var gesture in cmd.Shortcuts)
                    if (gesture is KeyGesture kg)
                      ReplaceKeyGesture(cmd, kg);
                }
            }
          foreach (var cmd in SnippetCommands.OfType<IControlCommand>())
            {
              if (cmd.Shortcuts != null)
                {
                  foreach (var gesture in cmd.Shortcuts)
                    if (gesture is KeyGesture kg)
                      ReplaceKeyGesture(cmd, kg);
                }
            }
        }
      // Hidden views use the explicit IItemViewInternal.LoadContents; visible views use the public
      // one.
      if (isHidden)
        ((IItemViewInternal)this).LoadContents(false, isHidden);
      else
        LoadContents(false);
      UpdateControlState(true);
      // Dispose removes this subscription again.
      if (Model.Container != null)
        Model.Container.PropertyChanged += OnContainerPropertyChanged;
      return this;
    }

    UIElement IItemViewInternal.Create(FrameworkElement owner)
    {
      return CreateImpl(owner, true);
    }

    /// <summary>
    /// Only "IsEditable" changes are handled, and the refresh they cause is not forced.
    /// </summary>
    void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (string.Compare(e.PropertyName, "IsEditable") == 0)
        UpdateControlState(false);
    }

    public bool IsGridVisible { get; set; }

    public string Status { get; protected set; }

    public virtual bool CanClose => true;

    public virtual void Close()
    {
    }

    /// <summary>
    /// Leaving debug mode stops the timer before the flag clears. Entering debug mode sets the flag
    /// first, then starts the refresh and asks the debug manager for the current step position,
    /// which requires Model and its container.
    /// </summary>
    public virtual bool IsDebugMode
    {
      get { return _isDebugMode; }
      set
      {
        if (_isDebugMode != value)
          {
            if (value == false)
              StopRuntimeValueUpdate();
            _isDebugMode = value;
            if (value == true)
              {
                StartRuntimeValueUpdate();
                Model.Container.DebugManager.UpdateStepPosition(this, false);
              }
            NotifyPropertyChanged("IsDebugMode");
          }

      }
    }

    /// <summary>
    /// The timer is created once with a 250 ms interval and its Tick wired to UpdateRuntimeValues.
    /// When it is switched on, value displays are inserted inside PushSelection, so the selection
    /// is kept. The undo stack is then cleared, so the inserted displays cannot be undone like a
    /// user edit. An insertion failure is caught, and the timer stays enabled.
    /// </summary>
    protected virtual void StartRuntimeValueUpdate()
    {
      if (_sdBUpdateRuntimeValues == null)
        {
          _sdBUpdateRuntimeValues = new DispatcherTimer();
          _sdBUpdateRuntimeValues.Interval = TimeSpan.FromMilliseconds(250);
          _sdBUpdateRuntimeValues.Tick += UpdateRuntimeValues;
        }
      if (!_sdBUpdateRuntimeValues.IsEnabled)
        {
          _sdBUpdateRuntimeValues.IsEnabled = true;
          if (Model != null)
            {
              try
              {
                using(__Editor.PushSelection(true))
                  InsertRuntimeValueDisplays();
              }
              catch(Exception)
              {}
            }
          __Editor.Document.UndoStack.ClearAll();
        }
    }

    /// <summary>
    /// Turns the timer off if it is running. Runtime value markers are cleared on every call, even
    /// when the timer was never created.
    /// </summary>
    protected virtual void StopRuntimeValueUpdate()
    {
      if (_sdBUpdateRuntimeValues != null)
        if (_sdBUpdateRuntimeValues.IsEnabled)
          _sdBUpdateRuntimeValues.IsEnabled = false;
      __Editor.ClearRuntimeValues();
    }

    void UpdateRuntimeValues(object sender, EventArgs e)
    {
      UpdateRuntimeValues();
    }

    /// <summary>
    /// Runs only while the timer is enabled. A marker whose line currently has a visual line is
    /// re-subscribed and updated with the current presenter, but only when the parent container is
    /// selected. Every other marker unsubscribes, so scrolled-off lines stop receiving values.
    /// Example: with the container not selected, all markers unsubscribe and none update. The
    /// marker list is copied with ToList before the loop.
    /// </summary>
    void UpdateRuntimeValues()
    {
      if (_sdBUpdateRuntimeValues == null || !_sdBUpdateRuntimeValues.IsEnabled)
        return;
      var container = __Editor.FindParentContainer();
      bool isContainerSelected = container != null && container.IsSelected;
      var entriesToUpdate = new List<RuntimeValueDisplay>();
      foreach (var element in __Editor.TextMarkers.OfType<RuntimeValueDisplay>().ToList())
      {
        if (isContainerSelected && __Editor.TextArea.TextView.GetVisualLine(element.Line) != null)
          entriesToUpdate.Add(element);
        else
          element.Unsubscribe();
      }
      foreach (var element in entriesToUpdate)
      {
        element.Subscribe(null);
        element.Update(CurrentValuePresenter, null);
      }
    }

    protected virtual void InsertRuntimeValueDisplays()
    {
    }

    /// <summary>
    /// Dependent notifications and ControlStatusChanged, carrying the read-only or edit-mode text,
    /// are raised only on a real change. The editor's flag is written on every set. Entering
    /// read-only clears the undo history, so earlier edits cannot be undone afterwards.
    /// </summary>
    public virtual bool IsReadOnly
    {
      get { return _isReadOnly; }
      set
      {
        if (_isReadOnly != value)
          {
            _isReadOnly = value;
            NotifyPropertyChanged("IsReadOnly");
            NotifyPropertyChanged("CanInsert");
            NotifyPropertyChanged(nameof(CanSelectReplaceSymbol));
            NotifyPropertyChanged(nameof(CanReplace));
            ControlStatusChanged?.Invoke(this, new StringEventArgs(IsReadOnly ? Localizable.StrReadOnly : Localizable.StrEditMode));
          }
        __Editor.IsReadOnly = IsReadOnly;
        if (IsReadOnly)
          __Editor.Document.UndoStack.ClearAll();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this view has been modified.
    /// </summary>
    /// <value><c>true</c> if this view has been modified; otherwise, <c>false</c>.</value>
    public bool IsModified
    {
      get { return _isModified; }
      // Setting true marks the container dirty, using the model's display name followed by
      // ".IsModified" as the reason, unless contents are loading. Setting false changes only this
      // view's flag.
      set
      {
        if (_isModified != value)
          {
            _isModified = value;
            NotifyPropertyChanged("IsModified");
            if (value == true && !_isLoadingContents)
              Model?.Container?.SetDirty($"{Model?.DisplayName ?? "null"}.IsModified");
          }
      }
    }

    #endregion

    #region ICommandTarget

    #region IPrintable

    public bool CanPrint { get { return true; } }

    public void Print()
    {
      throw new NotSupportedException();
    }

    #endregion

    #region IClipboard

    public void Cut()
    {
      if (!IsReadOnly)
        __Editor.Cut();
    }

    /// <summary>
    /// Cutting needs a non-empty selection and a writable view.
    /// </summary>
    public bool CanCut { get { return CanCopy && !IsReadOnly; } }

    public void Copy()
    {
      __Editor.Copy();
    }

    public bool CanCopy { get { return __Editor.SelectionLength != 0; } }

    public void Paste()
    {
      if (!IsReadOnly)
        __Editor.Paste();
    }

    /// <summary>
    /// Pasting needs a writable view and text on the clipboard.
    /// </summary>
    public bool CanPaste { get { return !IsReadOnly && Clipboard.ContainsText(); } }

    public void Undo()
    {
      if (!IsReadOnly)
        __Editor.Undo();
    }

    public bool CanUndo { get { return !IsReadOnly && __Editor.CanUndo; } }

    public void Redo()
    {
      if (!IsReadOnly)
        __Editor.Redo();
    }

    public bool CanRedo { get { return !IsReadOnly && __Editor.CanRedo; } }
    #endregion

    #region ISelectable
    public bool IsActiveRowEmpty
    {
      // A caret line that holds only whitespace counts as empty. The positions returned by
      // GetLineAtCaret are not used.
      get { int p1, p2; return string.IsNullOrWhiteSpace(__Editor.GetLineAtCaret(out p1, out p2)); }
    }

    public void SelectAll()
    {
      __Editor.SelectAll();
    }

    public void SelectNone()
    {
      // Collapses the selection to zero length at document offset 0.
      __Editor.Select(0, 0);
    }

    public bool HasSelection
    {
      get { return __Editor.SelectionLength != 0; }
    }

    public bool CanSelectAll
    {
      get { return true; }
    }

    #endregion

    #region IZoomable

    public bool CanZoom { get { return false; } }

    public void ZoomIn()
    {
    }

    public void ZoomOut()
    {
    }

    /// <summary>
    /// Zoom is not supported: the ratio is fixed at 100, the cell sizes read -1, and all setters
    /// ignore their value.
    /// </summary>
    public int ZoomRatio
    {
      get { return 100; }
      set { }
    }

    public int CellWidth
    {
      get { return -1; }
      set { }
    }

    public int CellHeight
    {
      get { return -1; }
      set { }
    }

    #endregion

    #region IBookmarkable

    public virtual void ToggleBookmark()
    {

    }

    public virtual void NavigateToNextBookmark()
    {

    }

    public virtual void NavigateToPrevBookmark()
    {

    }

    public virtual void DeleteAllBookmarks()
    {

    }

    /// <summary>
    /// Both folding commands do nothing when the editor has no folding provider.
    /// </summary>
    public void CollapseAllSections()
    {
      __Editor.FoldingProvider?.CollapseAllSections();
    }

    public void ExpandAllSections()
    {
      __Editor.FoldingProvider?.ExpandAllSections();
    }

    /// <summary>
    /// Store the position of breakPoints and bookmarks
    /// </summary>
    public virtual void StoreBookmarks()
    {

    }

    /// <summary>
    /// Restore the position of breakPoints and bookmarks
    /// </summary>
    public virtual void RestoreBookmarks()
    {

    }

    #endregion
    #endregion

    #region IItemView

    protected virtual void SyncBreakpoints()
    {
    }

    public string Text
    {
      get { return __Editor.Text; }
      // Resets the context's remembered caret position before replacing the text. The editor
      // context must be set.
      set
      {
        __Editor.Context.ResetLastCaretPosition();
        __Editor.Text = value;
      }
    }

    public FrameworkElement Owner
    {
      get { return _owner; }
      set
      {
        if (_owner != value)
          {
            _owner = value;
            NotifyPropertyChanged("Owner");
          }
      }
    }

    /// <summary>
    /// The public load resets undo and redraws, then resyncs breakpoints and restores bookmarks.
    /// The IItemViewInternal variant below does only the load.
    /// </summary>
    public void LoadContents(bool force = false)
    {
      LoadContentsCore(true, force, true);
      SyncBreakpoints();
      RestoreBookmarks();
    }

    void IItemViewInternal.LoadContents(bool force, bool isHidden)
    {
      LoadContentsCore(true, force, true, isHidden);
    }

    protected virtual void LoadContentsCore(bool resetUndoStack, bool force, bool redraw, bool isHidden = false)
    {
    }

    /// <summary>
    /// Empties the text and marks the view modified and not loaded. Setting IsModified true also
    /// marks the container dirty unless contents are loading.
    /// </summary>
    public void ClearContents()
    {
      Text = string.Empty;
      IsModified = true;
      _isContentLoaded = false;
    }

    protected virtual void SaveContentsCore(string text, List<ParserException> warnings)
    {
    }

    /// <summary>
    /// Does nothing unless the view is modified and writable. SavingContents handlers run first and
    /// can cancel through args. The text is then saved through SaveContentsCore and reloaded
    /// without resetting undo or redrawing. Container notifications are suspended and
    /// EnableUpdateText is off during this, so the model's own text change does not queue a second
    /// reload. IsModified stays true when the save failed.
    /// </summary>
    public virtual void SaveContents(System.ComponentModel.CancelEventArgs args)
    {
      if (IsModified && !IsReadOnly)
        {
          RaiseSaving(args);
          if (args != null && args.Cancel)
            return;
          // Old markers are removed first. The result is kept so that a redraw also happens when
          // markers were only removed.
          var hasSyntaxWarnings = __Editor.ClearSyntaxErrorsAndWarnings();
          List<ParserException> warnings = new List<ParserException>();
          var wasEnableUpdateText = EnableUpdateText;
          EnableUpdateText = false;
          bool isSuccesfulSaved = false;
          using (Model.Container.DisableNotifications())
          {
            try
            {
              SaveContentsCore(Text, warnings);
              LoadContentsCore(false /*resetUndoStack*/, true /*forceLoad*/, false /*redraw*/);
              isSuccesfulSaved = true;
            }
            catch (ParserException e)
            {
              var firstError = false;
              // A parser error with a usable span (position >= 0, length > 0) gets a syntax-error
              // marker over that span. The column is converted to zero-based, the view scrolls to
              // the error, and the caret moves to its start offset.
              if (e.Segment.SegmentPos >= 0 && e.Segment.SegmentLength > 0)
              {
                var dl = __Editor.Document.GetLocation(e.Segment.SegmentPos);
                __Editor.AddSyntaxError(e.Segment.Text.Substring(e.Segment.SegmentPos, e.Segment.SegmentLength), dl.Line, dl.Column - 1, e.Segment.SegmentLength, e.Message, Model.Container);
                if (!firstError)
                {
                  __Editor.ScrollTo(dl.Line, dl.Column);
                  __Editor.CaretOffset = e.Segment.SegmentPos;
                }
                firstError = true;
                hasSyntaxWarnings = true;
              }
              // With args the save counts as interactive: the container window is activated, the
              // save is cancelled and the error is reported. With null args the error is only
              // marked in the editor.
              if (args != null)
              {
                if (Container != null)
                  Container.Activate();
                args.Cancel = true;
                MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrError, e);
              }

            }
            catch (Exception e)
            {
              // Other exceptions are handled like parser errors when args are given (activate,
              // cancel, report), but no marker is placed.
              if (args != null)
              {
                if (Container != null)
                  Container.Activate();
                args.Cancel = true;
                DispatchUpdateText();
                MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrError, e);
              }
            }
            finally
            {
              // Restored in the finally block, so a failed save leaves the previous setting in
              // place.
              EnableUpdateText = wasEnableUpdateText;
            }
          }
          foreach (var warning in warnings)
          {
            var dl = __Editor.Document.GetLocation(warning.Segment.SegmentPos);
            __Editor.AddWarning(warning.Segment.Text.Substring(warning.Segment.SegmentPos, warning.Segment.SegmentLength), dl.Line, dl.Column - 1, warning.Segment.SegmentLength, warning.Message, Model.Container);
            hasSyntaxWarnings = true;
          }

          if (hasSyntaxWarnings)
            __Editor.TextArea.TextView.Redraw();
          // A successful save clears IsModified; a failed one keeps it true.
          IsModified = !isSuccesfulSaved;
        }
    }

    /// <summary>
    /// Clears the old step marker, records the caller and instance, and parses the position string
    /// with a line offset of 1. The step is marked only when GetLine(0) of the parsed location lies
    /// between 0 and LineCount - 1. Example: a parsed line equal to LineCount is rejected and no
    /// step is shown.
    /// </summary>
    public virtual void SetStepPos(string pos, string caller, string instance)
    {
      __Editor.ResetStepPos();
      InstanceData = new InstanceInfo(caller, instance);
      int lineOffset = 1;
      var location = new CodeElement(Model.Container, lineOffset);
      if (CompilerNode.ParseCodeLocation(pos, lineOffset, location))
      {
        int line = location.GetLine(0);
        if (line >= 0 && line < __Editor.Document.LineCount)
          __Editor.SetStepPos(location);
      }
    }

    public virtual void ResetStepPos()
    {
      __Editor.ResetStepPos();
    }

    /// <summary>
    /// Parses the position the same way as SetStepPos, moves the caret there, and with selectWord
    /// selects the symbol that GetSymbolName finds at the new caret. The editor then gets focus. An
    /// unparsable or out-of-range position leaves the caret unchanged.
    /// </summary>
    public void LocateError(string pos, bool selectWord = false)
    {
      int lineOffset = 1;
      var location = new CodeElement(Model.Container, lineOffset);
      if (CompilerNode.ParseCodeLocation(pos, lineOffset, location))
      {
        int line = location.GetLine(0);
        if (line >= 0 && line < __Editor.Document.LineCount)
        {
          __Editor.GotoPosition(new CaretPos() { Line = line, Column = location.Col });
          if (selectWord)
          {
            int wPos;
            var word = GetSymbolName(out wPos);
            if (!string.IsNullOrEmpty(word))
              __Editor.Select(wPos, word.Length);
          }
          __Editor.Focus();
        }
      }
    }

    /// <summary>
    /// Hides UIElement.Focus with a void method, so the result of the base call is not returned.
    /// </summary>
    public new void Focus()
    {
      base.Focus();
    }

    public event EventHandler<StringEventArgs> ControlStatusChanged;

    public virtual bool IsDefaultEditorFor(IECObject prog)
    {
      return false;
    }
    #endregion

    #region IHelp

    public virtual string HelpKeyword
    {
      // Builds "IEC/<type>/<page>". The type is the selected variable's type, or the raw symbol
      // when no variable or type is found. The page depends on the model kind. Example: a variable
      // of type TON in a model that is neither IL nor global definitions gives
      // "IEC/TON/Editing_ST_Programs"; with no symbol the result is "IEC/Editing_ST_Programs".
      get
      {
        string typeName = string.Empty;
        string symbol = string.Empty;
        IECObjectVariable variable = FindSelectedVariable(out symbol);
        if (variable != null)
          typeName = variable.VariableType;

        if (string.IsNullOrEmpty(typeName))
          typeName = symbol;

        StringBuilder secondaryKeyword = new StringBuilder("IEC", 32);
        if (!string.IsNullOrEmpty(typeName))
          secondaryKeyword.Append("/" + typeName);

        secondaryKeyword.Append("/");

        if (Model is IECObjectPOU_IL)
          secondaryKeyword.Append("Editing_IL_Programs");
        else if (Model is IECObjectGlobalDefines)
          secondaryKeyword.Append("Editing_Global_Definitions");
        else
          secondaryKeyword.Append("Editing_ST_Programs");

        return secondaryKeyword.ToString();
      }
    }
    #endregion

    #region IInfo

    public bool HasCaretInfo => true;

    /// <summary>
    /// Raw casts of the editor's caret line and column. Other code in this class treats them as
    /// one-based, for example PushCaret and InsertText subtract 1.
    /// </summary>
    public uint CaretLine => (uint)__Editor.CaretPosition.Line;

    public string CaretLineText => Jalvador.SharedLibrary.Properties.Localizable.StrLn;

    public uint CaretColumn => (uint)__Editor.CaretPosition.Column;

    public string CaretColumnText => Localizable.StrChr;

    /// <summary>
    /// Raises notifications for the caret line and column; the view has no caret handler of its own
    /// that calls it.
    /// </summary>
    public void RaiseCaretChanged()
    {
      NotifyPropertyChanged("CaretLine");
      NotifyPropertyChanged("CaretColumn");
    }

    #endregion

    #region INameContainer

    public event CancelEventHandler SavingContents;

    /// <summary>
    /// Handlers receive the same args and may set Cancel. Null args are passed through as they are.
    /// </summary>
    protected void RaiseSaving(System.ComponentModel.CancelEventArgs args)
    {
      SavingContents?.Invoke(this, args);
    }

    #endregion

    #region IInsert

    public bool CanInsert { get { return !IsReadOnly; } }

    public void Insert()
    {
      // Clears the selection, then calls InsertSymbol with an empty symbol.
      if (!IsReadOnly)
        {
          SelectNone();
          InsertSymbol(string.Empty);
        }
    }

    #endregion IInsert

    #region IFindSymbol

    public bool CanFindAllReferences { get { return true; } }

    public void FindAllReferences()
    {
      // Runs inside the main window's RunTryCatchBlock. The symbol comes from GetSymbolName, and
      // its position is not used.
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
                            {
                              int pos;
                              var s = GetSymbolName(out pos);
                              this.FindAllSymbolReferences(s);
                            });
    }

    #endregion IFindSymbol

    #region Intellisense

    public virtual void InsertSymbol(string symbol)
    {
    }

    #endregion Intellisense

    #region IProject

    public virtual void UpdateControlState(bool force)
    {
      // Does nothing without a model or a container.
      if (Model != null && Model.Container != null)
        Model.Container.UpdateControlState(this, force);
    }

    public virtual void UpdateControlStateForLibrary(ContainerLibrary lib, bool force)
    {
      // For a library the read-only flag comes from the library and debug mode is always off. For
      // a task both flags come from the task.
      IsReadOnly = lib.IsReadOnly;
      IsDebugMode = false;
    }

    public virtual void UpdateControlStateForTask(ContainerTask task, bool force)
    {
      IsReadOnly = task.IsReadOnly;
      IsDebugMode = task.IsDebugging;
    }

    public virtual void EnableSyntax(bool enable)
    {
    }

    #endregion IProject

    #region Replace symbol
    public virtual bool CanSelectReplaceSymbol
    {
      get { return !IsReadOnly; }
    }

    /// <summary>
    /// Opens Intellisense over all symbols, using the given text or else the word under the caret
    /// as the initial selection. The type from GetTypeName is preferred, and the word's span is
    /// passed for replacement.
    /// </summary>
    public virtual void SelectReplaceSymbol(string text)
    {
      int wPos = -1;
      string word = GetSymbolName(out wPos);
      var typeN = GetTypeName();
      DisplayIntellisense(string.IsNullOrEmpty(text) ? word : text, IntellisenseComponents.AllSymbols, typeN,
                          Localizable.Cmd_SelectVar, wPos, word.Length);
    }
    #endregion Replace symbol

    #region Define Symbol
    public void DefineSymbol(TextSegment textSegment)
    {
      // A single definition first drops any queued symbols, so finishing its popup does not
      // continue an older batch.
      _pendingSymbols.Clear();
      DefineSymbolInternal(textSegment);
    }

    /// <summary>
    /// The segment's offsets are checked only against the current document length. Example: a
    /// segment at 10 with length 4 in a 12-character document ends at 14 and is skipped. Otherwise
    /// the span is selected, the caret is put at its end, a type is guessed (failures are logged
    /// and leave it null), and the define popup opens with generateCall set.
    /// </summary>
    void DefineSymbolInternal(TextSegment textSegment)
    {
      var endOfSegment = textSegment.SegmentPos + textSegment.SegmentLength;
      if (endOfSegment <= __Editor.Document.TextLength)
        {
          __Editor.SelectionStart = textSegment.SegmentPos;
          __Editor.SelectionLength = textSegment.SegmentLength;
          __Editor.CaretOffset = endOfSegment;

          string typeName = null;
          try
          {
            typeName = TryToDetectType(textSegment);
          }
          catch (Exception e)
          {
            Logger.LogMessage(LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
          }
          DefineInsertSymbol(typeName, textSegment.Text.Substring(textSegment.SegmentPos, textSegment.SegmentLength),
                             true);
          // The same selection and caret are applied again at Background dispatcher priority. An
          // exception there is logged as a warning.
          Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                                                           {
                                                                             try
                                                                             {
                                                                               __Editor.SelectionStart =
                 textSegment.SegmentPos;
                                                                               __Editor.SelectionLength =
                 textSegment.SegmentLength;
                                                                               __Editor.CaretOffset = endOfSegment;
                                                                             }
                                                                             catch (Exception e)
                                                                             {
                                                                               Logger.LogMessage(LogMessageType.Warning, e.Message, e, LogMessageSystemInfo.None);
                                                                             }
                                                                           }));
        }
    }

    /// <summary>
    /// Keeps only segments whose document line's LineNumber + 1 equals onLine, in ascending
    /// position order, then defines the first name that is not yet declared. Example: onLine 5
    /// keeps segments whose LineNumber is 4.
    /// </summary>
    public void DefineSymbols(IEnumerable<TextSegment> textSegments, int onLine)
    {
      _pendingSymbols.Clear();
      var sSegments = from item in textSegments
                      orderby item.SegmentPos
                      select item;
      foreach (var tS in sSegments)
        {
          var line = __Editor.Document.GetLineByOffset(tS.SegmentPos);
          if ((line != null) && (line.LineNumber + 1 == onLine))
            _pendingSymbols.Enqueue(tS);
        }
      DefineNextSymbol();
    }

    /// <summary>
    /// Dequeues until it finds a name that the container cannot resolve in the model's scope; names
    /// already declared are dropped. If all remaining names are declared, no popup opens.
    /// OnVarInsertedInsertSymbol calls this again after each insertion, so a batch moves forward
    /// one popup at a time.
    /// </summary>
    void DefineNextSymbol()
    {
      if (_pendingSymbols.Count > 0)
        {
          TextSegment segment;
          do
          {
            segment = _pendingSymbols.Dequeue();
            var name = segment.Text.Substring(segment.SegmentPos, segment.SegmentLength);
            if (Model.Container.FindVariableByPath(name, Model.DisplayName, false) == null)
              break;
            segment = null;
          } while (_pendingSymbols.Count > 0);
          if (segment != null)
            DefineSymbolInternal(segment);
        }
    }

    /// <summary>
    /// Looks for a block whose display name matches case-insensitively. If none matches, the name
    /// is taken as a variable and the block of that variable's type is returned. Example: a
    /// variable declared with a block type resolves to that block. Returns null when neither lookup
    /// succeeds.
    /// </summary>
    FunctionBlockInfo GetFunctionBlockByName(string objectName)
    {
      var bl = Model.Container.GetAllAvailableBlocks(Model as IECObjectPOU, false, true);
      var fb = bl.FirstOrDefault(b => string.Compare(b.DisplayName, objectName, true) == 0);
      if (fb == null)
        {
          var fe = Model.Container.FindVariableByPath(objectName, Model.DisplayName, false);
          if (fe != null)
            fb = bl.FirstOrDefault(b => string.Compare(b.DisplayName, fe.VariableType, true) == 0);
        }
      return fb;
    }

    /// <summary>
    /// Two strategies. Inside a function call the declared type of the argument slot is used.
    /// Otherwise the type comes from what follows a compare or assignment token after the symbol,
    /// or else from the left side of an assignment or compare before it. Returns null when nothing
    /// is found.
    /// </summary>
    string TryToDetectType(TextSegment textSegment)
    {
      string typeName = null;
      string funcName = null;
      if (EditSTProgramContext.CheckIfInFunctionCall(textSegment.Text, textSegment.SegmentPos, ref funcName))
        {
          var fb = GetFunctionBlockByName(funcName);
          if (fb != null)
            {
              var desc = Model.Container.GetTypeDetailedInfo(fb.DisplayName);
              if (desc?.ChildrenTypes != null)
                {
                  int funcStart, funcEnd;
                  string inside;
                  STTraverser.IsInFunctionScope(textSegment.Text, textSegment.SegmentPos, out funcStart, out funcEnd,
                                                out funcName, out inside);
                  List<BaseLib.Span> parms = new List<BaseLib.Span>();
                  STParser.ExtractFunctionParameters(textSegment.Text, ',', funcStart + 1, funcEnd, parms);
                  // The argument index maps directly to ChildrenTypes. Example: a segment inside
                  // the third argument takes ChildrenTypes[2]. An index past the end of
                  // ChildrenTypes leaves the type null.
                  for (int j = 0; j < parms.Count; j++)
                    {
                      var parm = parms[j];
                      if (parm._pos <= textSegment.SegmentPos && textSegment.SegmentPos <= parm.End)
                        {
                          if (j >= desc.ChildrenTypes.Length)
                              break;
                          typeName = desc.ChildrenTypes[j];
                          var supportedTypes = Model.Container.SupportedTypes.Keys;
                          // A type that is not a key of SupportedTypes is looked up as a key
                          // ending in ":" plus the type name, and the first such key replaces it.
                          // If none exists, the declared name is kept.
                          if (supportedTypes.Any(item => string.Compare(item, typeName, true) == 0))
                              break;
                          {
                            string libTypeName = ":" + typeName;
                            var libType = supportedTypes.FirstOrDefault(item =>
                              item.EndsWith(libTypeName, StringComparison.InvariantCultureIgnoreCase));
                            if (libType == null)
                                break;
                            typeName = libType;
                          }

                          break;
                        }
                    }
                }
            }
        }
      else
        {
          // Scans forward from the segment's end for the first non-whitespace position where a
          // compare or equals token starts; newPos lands just past that token. The scan stops at
          // Length - 2, so the last character is never tested.
          int nextPos = textSegment.SegmentPos + textSegment.SegmentLength;
          int newPos = -1;
          for (int j = nextPos; j < (textSegment.Text.Length - 1); j++)
            {
              if (!char.IsWhiteSpace(textSegment.Text[j]))
                {
                  var sh = STParser.IsCompareOrEqualToken(textSegment.Text, j, textSegment.Text.Length);
                  if (sh > -1)
                    {
                      newPos = j + sh;
                      break;
                    }
                }
            }
          // Skips whitespace after the token to reach the first character of the right-hand side.
          if (newPos > -1)
            for (int j = newPos; j < textSegment.Text.Length; j++)
              {
                if (!char.IsWhiteSpace(textSegment.Text[j]))
                  {
                    newPos = j;
                    break;
                  }
              }
          if (newPos > -1)
            {
              if (newPos < textSegment.Text.Length)
                {
                  int sp;
                  string var = STParser.GetWordAt(
                    newPos, textSegment.Text, out sp,
                    STParser.IsCommentSeparatorOrBracketToken);
                  if (!string.IsNullOrWhiteSpace(var))
                    {
                      // When the right-hand side is a block, its output type is used only if it
                      // has exactly one output. Example: a block with two outputs leaves the type
                      // null.
                      var fb = GetFunctionBlockByName(var);
                      if (fb != null)
                        {// it's a function call (not an qualified Element)
                          var desc = Model.Container.GetTypeDetailedInfo(fb.DisplayName);
                          if (desc?.ChildrenTypes != null)
                            {
                              List<int> possibleOuts = new List<int>();
                              for (int j = 0; j < desc.ChildrenElementTypes.Length; j++)
                                  if (desc.ChildrenElementTypes[j] == DetailedTypeInfoChild.Output)
                                    possibleOuts.Add(j);
                              if (possibleOuts.Count == 1)
                                  typeName = desc.ChildrenTypes[possibleOuts.First()];
                            }
                        }
                      else
                        {
                          // When it is not a block, the right-hand side is looked up as a variable
                          // after removing line breaks.
                          var str = var.Replace("\r", string.Empty).Replace("\n", string.Empty);
                          var ieV = Model.Container.FindVariableByPath(str, Model.DisplayName, false);
                          if (ieV != null)
                              typeName = ieV.VariableType;
                        }
                    }
                }
            }
          else
            {
              // With no following token, the context is asked whether the segment comes after an
              // assignment or compare, and that type is used. This works only with an
              // EditSTProgramContext.
              if (__Editor.Context is EditSTProgramContext editContext)
                {
                  string assignedType = string.Empty;
                  string assSymbol = string.Empty;
                  int assStart = -1;
                  if (editContext.CheckIsAfterAssignmentOrCompare(textSegment.Text, textSegment.SegmentPos,
                    ref assignedType, ref assSymbol, ref assStart))
                    typeName = assignedType;
                }
            }
        }
      return typeName;
    }

    #endregion Define Symbol

    #region Insert
    public virtual void DefineInsertSymbol()
    {
      // With no symbol at the caret, the popup opens with an empty name and type, which are filled
      // later by the fallbacks in the overload below. Otherwise the word becomes a segment of the
      // current document text and goes through DefineSymbol.
      string word;
      int wPos;
      word = GetSymbolName(out wPos);
      if (string.IsNullOrWhiteSpace(word))
        {
          DefineInsertSymbol(string.Empty, string.Empty, true);
          return;
        }
      DefineSymbol(new TextSegment(__Editor.Document.Text, wPos, word.Length));
    }

    public void DefineInsertSymbol(string type, string name, bool generateCall)
    {
      // Candidate lists in order: task, retain, global, then the POU's local group when there is
      // one. The default list is the local group if present, otherwise the task variables.
      var dict = Model.Container.SupportedTypes;

      var lists = new List<IECObjectGroup>();
      IECObjectGroup defList = null;
      lists.Add(defList = Model.Container.TaskVariables);
      lists.Add(Model.Container.RetainVariables);
      lists.Add(Model.Container.GlobalVariables);
      var pou = Model as IECObjectPOU;
      var localList = pou?.Group;
      if (localList != null)
        lists.Add(defList = localList);

      // Name fallback: the given name, then the symbol at the caret, then a generated name based
      // on "NewVar" from the name generator, passed the local group.
      string varname = name;
      int pos;
      var symbol = GetSymbolName(out pos);
      if (string.IsNullOrEmpty(varname))
        varname = symbol;
      if (string.IsNullOrEmpty(varname))
        varname = ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName("NewVar", localList);

      // Type fallback: the given type, then a detected type, then GetTypeName unless it is empty
      // or "ANY", and finally BOOL.
      string typeName = type;
      if (string.IsNullOrEmpty(type))
        {
          if ((pos > -1) && !string.IsNullOrWhiteSpace(symbol))
            {
              try
              {
                typeName = TryToDetectType(new TextSegment(__Editor.Document.Text, pos, symbol.Length));
              }
              catch (Exception e)
              {
                Logger.LogMessage(LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
              }
            }
          if (string.IsNullOrWhiteSpace(typeName))
          {
            typeName = "BOOL";
            var typeN = GetTypeName();
            if (!string.IsNullOrEmpty(typeN) && typeN != "ANY")
                typeName = typeN;
          }
        }
      POINT pt;
      int insPos;
      int insLength;
      var popInsert = new InsertVariablePopup(Localizable.CmdDefineNewVar, varname, string.Empty, dict, lists, typeName,
                                              255, defList, Model.Container);
      // With generateCall, an inserted variable is also inserted as a symbol and the next queued
      // symbol is defined, and closing without an insert empties the queue. Without it, the name
      // is inserted as plain text. Each handler is removed both on close and inside the handler.
      if (generateCall)
        {
          popInsert.VarInserted += OnVarInsertedInsertSymbol;
          popInsert.Closed += (object o, EventArgs ei) =>
                              {
                                popInsert.VarInserted -= OnVarInsertedInsertSymbol;
                                if (!popInsert.VariableInserted)
                                  _pendingSymbols.Clear();
                              };
        }
      else
        {
          popInsert.VarInserted += OnVarInsertedInsertText;
          popInsert.Closed += (object o, EventArgs ei) =>
                              {
                                popInsert.VarInserted -= OnVarInsertedInsertText;
                              };
        }

      // With no selection the word under the caret is selected, so the insertion replaces it. The
      // length is zeroed before the start moves, so the new span comes only from the start and
      // length set here.
      if (!HasSelection && pos >= 0)
        {
          __Editor.SelectionLength = 0;
          __Editor.SelectionStart = pos;
          __Editor.SelectionLength = symbol.Length;
        }
      // The popup is placed with Absolute placement at the symbol's screen point, converted from
      // device pixels to logical units.
      GetSymbolPos(out pt, out insPos, out insLength);
      var sPt = PixelsToLogicalUnits(new Point(pt.X, pt.Y));

      popInsert.PlacementTarget = this;
      popInsert.Placement = System.Windows.Controls.Primitives.PlacementMode.Absolute;
      popInsert.IsOpen = true;
      popInsert.HorizontalOffset = sPt.X;
      popInsert.VerticalOffset = sPt.Y;
    }
    #endregion Insert

    #region Changing Symbol
    /// <summary>
    /// Defines if change block is Enabled
    /// </summary>
    public virtual bool CanChangeBlock
    {
      // Block changing follows the container's IsEditable flag.
      get { return Model.Container.IsEditable; }
    }

    /// <summary>
    /// Replace function block call by another.
    /// </summary>
    public virtual void ChangeBlock()
    {
      // Opens Intellisense over function blocks, with the word under the caret as the initial
      // selection and its span marked for replacement.
      int wPos = -1;
      string word = GetSymbolName(out wPos);
      DisplayIntellisense(word, IntellisenseComponents.FunctionBlocks, string.Empty, Localizable.Cmd_SelectFunctionBlock, wPos, word.Length);
    }

    /// <summary>
    /// Replace function block by default call.
    /// </summary>
    public virtual void SetDefaultBlock()
    {
    }

    /// <summary>
    /// Change current selected function block. This function is called
    /// from the Intellisense editor window
    /// </summary>
    /// <param name="bi"></param>
    public virtual void ChangeCurrentBlock(FunctionBlockInfo bi)
    {
    }

    /// <summary>
    /// The application will ask the editor to switch into a mode
    /// specified in the following method with the value of
    /// true for editorMode and false for DebugMode
    /// </summary>
    /// <param name="editorMode"></param>
    /// <param name="deferredUpdate"></param>
    public virtual void ForceEditMode(bool editorMode, bool deferredUpdate)
    {
    }
    #endregion Changing Symbol

    #region IInstanceManager

    public virtual InstanceInfo InstanceData
    {
      get { return _instanceData; }
      // Null becomes EmptyInstanceData. Only data that differs by IsSameAs is stored, as a new
      // InstanceInfo with null caller or instance replaced by empty strings, and only then is a
      // notification raised.
      set
      {
        if (value == null)
          value = InstanceInfo.EmptyInstanceData;
        if (!value.IsSameAs(InstanceData))
          {
            _instanceData = new InstanceInfo(value?.Caller ?? string.Empty, value?.Instance ?? string.Empty);
            NotifyPropertyChanged("InstanceData");
          }
      }
    }
    #endregion IInstanceManager

    #region IDisposable

    public virtual void Dispose()
    {
      // Acts only while Model is non-null. Model is cleared near the end, so a second call does
      // nothing. Disposing is raised first while the state is intact. The steps that follow remove
      // handlers, detach the context, stop runtime values, store bookmarks, detach the view,
      // dispose the commands, and finally dispose the editor.
      if (Model != null)
        {
          Disposing?.Invoke(this, EventArgs.Empty);
          if (Model.Container != null)
            Model.Container.PropertyChanged -= OnContainerPropertyChanged;
          _modelContainer = null;
          EditorSettings.Default.PropertyChanged -= EditorSettings_PropertyChanged;
          __Editor.Context = null;
          StopRuntimeValueUpdate();
          StoreBookmarks();
          Model.DetachView(this);

          // Every IDisposable entry in the five command lists is disposed, then each list is
          // emptied.
          var listOfCommandLists = new List<List<object>>();
          listOfCommandLists.Add(_controlCommands);
          listOfCommandLists.Add(_editCommands);
          listOfCommandLists.Add(_snippetCommands);
          listOfCommandLists.Add(_debugCommands);
          listOfCommandLists.Add(_toolCommands);

          foreach (var cl in listOfCommandLists)
            {
              foreach (var ds in cl.OfType<IDisposable>())
                ds.Dispose();
              cl.Clear();
            }

          // Clearing Model through its setter also removes the model's text-change handler.
          Model = null;
          __Editor.PropertyChanged -= OnEditor_PropertyChanged;
          __Editor.Dispose();
        }
    }

    public event EventHandler Disposing;

    #endregion IDisposable

    #region Angle based language swapping
    public virtual bool CanSwapItemStyle()
    {
      return false;
    }

    public virtual void SwapItemStyle()
    {
    }
    #endregion Angle based language swapping

    #region Navigation
    public virtual void GoToCurrentSymbolDefinition()
    {
    }
    #endregion Navigation

    #region Renaming
    public virtual bool CanRenameSymbol()
    {
      return false;
    }

    public virtual void RenameSymbol(FrameworkElement sender)
    {
    }
    #endregion Renaming

    #region Break points

    public void ToggleBreakpoint()
    {
      // The caret line is converted to zero-based for the context.
      __Editor.Context.ToggleBreakpoint(__Editor.CaretPosition.Line - 1);
    }
    #endregion Break points

    #region Symbols

    /// <summary>
    /// Only POU models are searched. The symbol out parameter is always set, even when null is
    /// returned.
    /// </summary>
    public IECObjectVariable FindSelectedVariable(out string symbol)
    {
      int wPos = -1;
      symbol = GetSymbolName(out wPos);
      if (string.IsNullOrWhiteSpace(symbol))
          return null;
      if (Model is IECObjectPOU pou)
          return pou.FindVariable(symbol);
      return null;
    }

    /// <summary>
    /// The caret offset minus one, clamped to the text, is tested for comments and quotes, where no
    /// symbol is returned. The scan then moves back over blanks to the previous non-whitespace
    /// character; if it meets a line break it restores the start offset. Example: caret 8 in "x :=
    /// a  " gives offset 7, and the scan stops at 'a' (offset 5). A selection covering that offset
    /// supplies the word, mapped back to document offsets. Otherwise the word at the caret itself
    /// is used. A non-path token, or no word at all, falls back to the selected text and selection
    /// start.
    /// </summary>
    public virtual string GetSymbolName(out int pos, bool getSelectionUnderCursor = true)
    {
      pos = -1;
      int wPos = -1;
      string text = __Editor.Document.Text;
      if (string.IsNullOrEmpty(text))
        return string.Empty;

      int caretOff = Math.Max(0, __Editor.CaretOffset - 1);
      caretOff = Math.Min(caretOff, text.Length - 1);
      try
      {
        if (STParser.IsInComment(caretOff, text) || STParser.IsInQuotes(caretOff, text))
          return string.Empty;
      }
      catch (Exception)
      {
        return string.Empty;
      }

      // The loop stops at offset 1, so offset 0 is never examined.
      int checkLine = caretOff;
      for (; checkLine > 0; checkLine--)
        {
          if (char.IsWhiteSpace(text[checkLine]))
            {
              if (text[checkLine] == '\r' || text[checkLine] == '\n')
                {
                  checkLine = caretOff;
                  break;
                }
            }
          else
            break;
        }
      caretOff = checkLine;

      string word = null;
      if (getSelectionUnderCursor)
        if (__Editor.SelectionLength > 0 && __Editor.SelectionStart <= caretOff &&
            caretOff < __Editor.SelectionStart + __Editor.SelectionLength)
          {
            word = STParser.GetWordAt(caretOff - __Editor.SelectionStart, __Editor.SelectedText, out wPos,
                                      STParser.InNonPathArrayToke);
            wPos = wPos + __Editor.SelectionStart;
          }

      if (string.IsNullOrWhiteSpace(word))
        {
          caretOff = Math.Max(0, __Editor.CaretOffset);
          word = STParser.GetWordAt(caretOff, text, out wPos, STParser.InNonPathArrayToke);
        }

      if (!string.IsNullOrEmpty(word))
        {
          if (STParser.IsNonPathToken(text, wPos, word.Length) != -1)
            {
              pos = __Editor.SelectionStart;
              return SelectedText;
            }
          pos = wPos;
          return word;
        }
      pos = __Editor.SelectionStart;
      return SelectedText;

    }

    /// <summary>
    /// The base version returns empty, so DefineInsertSymbol falls back to BOOL unless a type is
    /// detected.
    /// </summary>
    public virtual string GetTypeName()
    {
      return string.Empty;
    }

    /// <summary>
    /// Bestimmt die Position des aktuellen Zeichens in Bildschirmkoordinaten, das Symbol an dieser Stelle, die Position des Symbol sowie
    /// die länge des Symbols ab
    /// </summary>
    /// <param name="ptInScreen">Koordinaten des Zeichens an der Position des Cursors</param>
    /// <param name="pos">oder Position des Symbol</param>
    /// <param name="length">oder Länge des Symbol</param>
    public virtual void GetSymbolPos(out POINT ptInScreen, out int pos, out int length)
    {
      // Unlike GetSymbolName, the caret offset is not decreased by one here.
      pos = -1;
      length = 0;
      int wPos = -1;
      int caretOff = __Editor.CaretOffset;
      string text = __Editor.Document.Text;
      TextViewPosition viP = new TextViewPosition();

      caretOff = Math.Min(caretOff, text.Length - 1);
      bool inCommentOrQuotes = false;
      try
      {
        // A parser exception during the comment or quote test counts as being inside one, so the
        // caret position is used with length 0.
        inCommentOrQuotes = STParser.IsInComment(caretOff, text) || STParser.IsInQuotes(caretOff, text);
      }
      catch (ParserException)
      {
        inCommentOrQuotes = true;
      }
      if (inCommentOrQuotes)
        {
          viP.Line = (int)CaretLine;
          viP.Column = (int)CaretColumn;
          length = 0;
        }
      else
        {
          bool wasLineBreak = false;
          // A line break found while scanning back over whitespace means no word is taken, so the
          // selection or the caret position is used instead.
          for (; caretOff > 0; caretOff--)
            {
              if (char.IsWhiteSpace(text[caretOff]))
                {
                  if (text[caretOff] == '\r' || text[caretOff] == '\n')
                    {
                      wasLineBreak = true;
                      break;
                    }
                }
              else
                  break;
            }

          string word = wasLineBreak
                          ? string.Empty
                          : STParser.GetWordAt(caretOff, text, out wPos, STParser.IsNonPathToken);
          // A word that is not a non-path token is used at its start location with its length.
          // Otherwise the selection is used, and if there is none, the caret with length 0.
          if (!string.IsNullOrEmpty(word) && STParser.IsNonPathToken(text, wPos, word.Length) == -1)
            {
              var loc = __Editor.Document.GetLocation(wPos);
              viP.Line = loc.Line;
              viP.Column = loc.Column;
              length = word.Length;
            }
          else
            {
              word = SelectedText;
              if (string.IsNullOrEmpty(word))
                {
                  viP.Line = (int)CaretLine;
                  viP.Column = (int)CaretColumn;
                  length = 0;
                }
              else
                {
                  var loc = __Editor.Document.GetLocation(__Editor.SelectionStart);
                  viP.Line = loc.Line;
                  viP.Column = loc.Column;
                  length = __Editor.SelectionLength;
                }
            }
        }

      // The one-based line and column become a document offset. The baseline point is shifted by
      // the text view's scroll offsets and converted to screen pixels.
      pos = __Editor.Document.GetOffset(viP.Line, viP.Column);
      var ptlp = __Editor.TextArea.TextView.GetVisualPosition(viP, VisualYPosition.Baseline);
      ptlp.Y -= __Editor.TextArea.TextView.VerticalOffset;
      ptlp.X -= __Editor.TextArea.TextView.HorizontalOffset;
      var pt = __Editor.TextArea.TextView.PointToScreen(ptlp);

      ptInScreen = new POINT((int)pt.X, (int)pt.Y);
    }

    public virtual void AddWatchVariable(int watchIndex)
    {
      string controlID = "tool_WatchVariablesControl";
      // Indexes 2, 3 and 4 choose the numbered watch windows; any other index, 1 included, uses
      // the first.
      switch (watchIndex)
        {
          case 2:
            controlID = "tool_WatchVariablesControl_2";
            break;
          case 3:
            controlID = "tool_WatchVariablesControl_3";
            break;
          case 4:
            controlID = "tool_WatchVariablesControl_4";
            break;
        }
      var mw = MPSingletons.MainWindow;
      var watchControl = mw.OpenToolWindow(controlID, /*activate*/ true);
      // The window is opened and activated first. Nothing is added unless its tool implements
      // IWatchTool.
      if (watchControl?.Tool == null || !(watchControl.Tool is IWatchTool)) return;
      mw.RunTryCatchBlock(() =>
                          {
                            string itemPath = GetSelectedVariableFullName();
                            (watchControl.Tool as IWatchTool)?.AddVariable(itemPath, Model.Container.DisplayName);
                          });
    }

    /// <summary>
    /// Joins the container name (optional), the group name for local variables, and the symbol.
    /// Global, task and retain variables, and symbols with no variable found, get no group.
    /// Example: container "Proj", local group "Main", symbol "x" gives "Proj\Main\x"; a global "x"
    /// with addContainerName false and "/" gives "x".
    /// </summary>
    string GetSelectedVariableFullName(bool addContainerName = true, string pathSeparator = "\\")
    {
      string symbol = string.Empty;
      string groupName = string.Empty;
      IECObjectVariable symbolVar = FindSelectedVariable(out symbol);

      if (symbolVar != null)
        groupName = symbolVar.Group == Model.Container.GlobalVariables ||
                    symbolVar.Group == Model.Container.TaskVariables ||
                    symbolVar.Group == Model.Container.RetainVariables
                      ? string.Empty
                      : symbolVar.Group.DisplayName;
      StringBuilder sb = new StringBuilder();
      if (addContainerName)
          sb.Append(Model.Container.DisplayName);
      if (!string.IsNullOrEmpty(groupName))
        {
          if(sb.Length > 0)
            sb.Append(pathSeparator);
          sb.Append(groupName);
        }
      if (sb.Length > 0)
        sb.Append(pathSeparator);
      sb.Append(symbol);
      return sb.ToString();
    }

    public virtual void AddSpyListVariable(uint? spyListId)
    {
      // Uses a slash-separated path without the container name, and skips blank paths.
      var path = GetSelectedVariableFullName(false, "/");
      if (!string.IsNullOrWhiteSpace(path))
         this.AddVariableToSpyList(spyListId, path);
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name when no name is given.
    /// </summary>
    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
    #region ISelectToolBox

    public virtual ToolBoxCategory CreateControlToolBoxCategory()
    {
      return null;
    }

    #endregion

    #region InsertText

    /// <summary>
    /// Inserts the text.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <param name="text">The text.</param>
    public virtual void InsertText(int x, int y, string text)
    {
      // x and y are zero-based and converted to one-based for GetOffset. A failure, such as an
      // out-of-range position, is logged as a warning and nothing is inserted. Read-only views
      // ignore the call.
      if (!IsReadOnly)
        try
        {
          var post = __Editor.Document.GetOffset(y + 1, x + 1);
          __Editor.Document.Insert(post, text);
        }
        catch (Exception e)
        {
          Logger.LogMessage(LogMessageType.Warning, e.Message, e, LogMessageSystemInfo.None);
        }
    }

    /// <summary>
    /// Inserts the text.
    /// </summary>
    /// <param name="text">The text.</param>
    public virtual void InsertText(string text)
    {
      if (!IsReadOnly)
        {
          if (__Editor.SelectionLength > 0)
            {
              var startPost = __Editor.SelectionStart;
              var length = __Editor.SelectionLength;
              __Editor.SelectionLength = 0;
              __Editor.Document.Replace(startPost, length, text);
              var end = __Editor.Document.GetLocation(startPost + text.Length);
              __Editor.GotoPosition(new CaretPos() { Line = end.Line - 1, Column = end.Column - 1 });
            }
          else
            {
              // Without a selection the text is inserted at the caret, and the caret moves right
              // by the text's length.
              InsertText((int)CaretColumn - 1, (int)CaretLine - 1, text);
              __Editor.GotoPosition(new CaretPos() { Line = (int)CaretLine - 1, Column = (int)CaretColumn + text.Length - 1 });
            }
        }
    }

    /// <summary>
    /// Insert a text snippet. It will replace text progressively.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <param name="snippet">The snippet.</param>
    public virtual void InsertSnippet(int x, int y, SnippetSource snippet)
    {
      if (!IsReadOnly)
        {
          // A selection is deleted first by replacing it with empty text, and the caret's position
          // then replaces x and y.
          if (__Editor.SelectionLength > 0)
            {
              InsertText(string.Empty);
              x = __Editor.CaretPosition.Column;
              y = __Editor.CaretPosition.Line;
            }
          __Editor.InsertSnippet(x, y, snippet);
        }
    }

    public virtual void Delete()
    {
    }

    #endregion

    #region IIndent

    public virtual bool CanCommentSelection(bool comment)
    {
      return false;
    }

    public virtual void CommentSelection(bool comment)
    {
    }

    public virtual bool CanIndent()
    {
      return false;
    }

    public virtual void Indent()
    {
    }

    #endregion IIndent

    #region ICaretManager

    public virtual void PushCaret()
    {
      // Stored zero-based, matching what GotoPosition expects in PopCaret.
      var caret = new CaretPos() { Line = (int)CaretLine - 1, Column = (int)CaretColumn - 1 };
      _caretStack.Push(caret);
    }

    public virtual void PopCaret()
    {
      PopCaret(true);
    }

    public virtual void PopCaret(bool restore)
    {
      // An empty stack is ignored. With restore false the entry is discarded without moving the
      // caret.
      if (_caretStack.Count > 0)
        {
          var caret = _caretStack.Pop();
          if(restore)
            __Editor.GotoPosition(caret);
        }
    }

    #endregion ICaretManager

    #region IValuePresenter

    public virtual void SetValueInText(bool set, bool rememberValue)
    {
    }

    public virtual bool GetValueInText()
    {
      return false;
    }

    #endregion

    #region IPropertyEditor
    public virtual void ApplyEditorSettings()
    {
    }
    #endregion IPropertyEditor

    /// <summary>
    /// Display the Intellisense Popup
    /// </summary>
    /// <param name="selectedBlock"></param>
    /// <param name="mode"></param>
    /// <param name="preferredSymbolType"></param>
    /// <param name="title"></param>
    /// <param name="posInsert">If posInsert is > -1 textEditor is selected for replace</param>
    /// <param name="insertLength">Used in coimbination with posInsert is > -1</param>
    public void DisplayIntellisense(string selectedBlock, IntellisenseComponents mode, string preferredSymbolType,
                                    string title, int posInsert, int insertLength)
    {
      // Only one popup at a time. The caret is pushed so that closing without edits can restore
      // it.
      if (_isIntellisenseDisplayed)
          return;

      _isIntellisenseDisplayed = true;
      var popInsert = new IntellisenseEditorPopup(Model.Container.GetCachedBlocks(Model as IECObjectPOU),
                                                  selectedBlock, this, mode,
                                                  preferredSymbolType, OnIntellisenseClosed, title);
      PushCaret();
      POINT pt;
      // When a span is given, the popup is anchored at the screen point of its end. Otherwise
      // GetSymbolPos supplies the point and the span.
      if (posInsert >= 0)
        {
          var end = __Editor.Document.GetLocation(posInsert + insertLength);
          var ptlp = __Editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(end), VisualYPosition.Baseline);
          ptlp.Y -= __Editor.TextArea.TextView.VerticalOffset;
          ptlp.X -= __Editor.TextArea.TextView.HorizontalOffset;
          var dum = __Editor.TextArea.TextView.PointToScreen(ptlp);
          pt.X = (int)dum.X;
          pt.Y = (int)dum.Y;
        }
      else
          GetSymbolPos(out pt, out posInsert, out insertLength);

      // The span is selected only when posInsert is greater than 0, so a span starting at offset 0
      // is not selected.
      if (posInsert > 0)
        {
          __Editor.SelectionLength = 0;
          __Editor.SelectionStart = posInsert;
          __Editor.SelectionLength = insertLength;
        }
      var sPt = PixelsToLogicalUnits(new Point(pt.X, pt.Y));

      popInsert.PlacementTarget = this;
      popInsert.Placement = System.Windows.Controls.Primitives.PlacementMode.Absolute;
      popInsert.IsOpen = true;
      popInsert.HorizontalOffset = sPt.X;
      popInsert.VerticalOffset = sPt.Y;
    }

    /// <summary>
    /// Takes the first PresentationSource in CurrentSources and applies its device-to-logical
    /// transform. Example: at 144 DPI, 300 pixels become 200 units. Without a source the point is
    /// returned unchanged.
    /// </summary>
    Point PixelsToLogicalUnits(Point pt)
    {
      PresentationSource ps = null;
      var psEn = PresentationSource.CurrentSources.GetEnumerator();
      if ((psEn != null) && psEn.MoveNext())
          ps = psEn.Current as PresentationSource;

      if (ps != null)
        {
          var transform = ps.CompositionTarget.TransformFromDevice;
          return transform.Transform(pt);
        }
      return pt;
    }

    bool OnIntellisenseClosed(bool editsApplied)
    {
      // The caret is restored only when no edits were applied; otherwise the pushed entry is just
      // dropped. Focus returns to the view, and another popup may open afterwards.
      PopCaret(!editsApplied);
      Focus();
      _isIntellisenseDisplayed = false;
      return true;
    }

    public bool IsIntellisenseDisplayed => _isIntellisenseDisplayed;

    void OnVarInsertedInsertSymbol(object sender, InsertVariablePopup.InsertVariableEventArgs args)
    {
      // Removing itself ensures one insertion per popup. The symbol is inserted first, then the
      // next queued symbol is defined.
      if (sender is InsertVariablePopup popup)
          popup.VarInserted -= OnVarInsertedInsertSymbol;
      InsertSymbol(args.VarName);
      DefineNextSymbol();
    }

    void OnVarInsertedInsertText(object sender, InsertVariablePopup.InsertVariableEventArgs args)
    {
      if (sender is InsertVariablePopup popup)
          popup.VarInserted -= OnVarInsertedInsertText;
      InsertText(args.VarName);
    }

    #region IXmlSerializable
    /// <summary>
    /// Only the folding state is persisted. ToXml returns null when the editor has no folding
    /// provider.
    /// </summary>
    public virtual void FromXml(XElement element)
    {
      __Editor.FoldingProvider?.FromXml(element);
    }

    public virtual XElement ToXml(string elementName)
    {
      return __Editor.FoldingProvider?.ToXml(elementName);
    }
    #endregion IXmlSerializable

    /// <summary>
    /// Maps IItemViewBase.IsVisible to UIElement.IsVisible.
    /// </summary>
    bool IItemViewBase.IsVisible => IsVisible;
  }
}
