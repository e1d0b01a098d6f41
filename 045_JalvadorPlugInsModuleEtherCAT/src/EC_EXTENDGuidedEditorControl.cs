/*
 * Hosts the guided, page-based editor for an EC_EXTEND XML item. It loads the item's content
 * model, shows it across five page models and routes WPF commands to undo/redo, find/replace,
 * duplicate, remove and navigation logic. Edits are gated by IsEditing; leaving editing mode or
 * closing the container saves the model to the item's file and transfers the item to the
 * controller. Navigation between pages and selected entries is kept as back/forward lists of
 * replayable actions, and ShowEntry maps any model entry, for example one found from an XML line,
 * to the page and selection that show it. The nested Hibernated type decides, when a document is
 * restored, whether to reuse an open guided editor, close a conflicting editor or create a new
 * control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Pelrorix.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.ESI.Views;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Help;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.XmlContentModel;
using Jalvador.Themes;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
  #region B_GuidedEditorControl
  public partial class EC_EXTENDGuidedEditorControl
  {
    #region 1_FindReplaceTextProvider
    /// <summary>
    /// The match most recently found by FindNext, kept so ReplaceNext can replace it before moving
    /// on. It is null after a miss, after DeactivateSearch, at the start of ReplaceAll, and
    /// whenever the found result is not an EC_EXTEND_FindReplaceResultBase.
    /// </summary>
    EC_EXTEND_FindReplaceResultBase _lastResult;

    /// <summary>
    /// Replacing is offered only while the model is in editing mode, the same gate the duplicate
    /// and remove commands use.
    /// </summary>
    public bool CanReplace
    {
      get { return IsEditing; }
    }

    public bool CanSearchBackwards
    {
      get { return true; }
    }

    /// <summary>
    /// No text selection is exposed, so callers asking for selected text always get null.
    /// </summary>
    public string SelectedText
    {
      get { return null; }
    }

    public string NewLineSeparator { get; }

    /// <summary>
    /// Search is limited to the whole document, while the content scopes are those of AllScopesXML;
    /// ActivateSearch hands both to the search parameters.
    /// </summary>
    public IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes { get; } = EditorFindReplaceScopeEntryCollection.DocumentOnly;
    public IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; } = FindReplaceContentScopeEntryCollection.AllScopesXML;

    public void ActivateSearch(IFindReplaceTextParams search)
    {
      search.SupportedScopes = SupportedScopes;
      search.SupportedContentScopes = SupportedContentScopes;
    }

    public void DeactivateSearch()
    {
      Model.SelectedResult = _lastResult = null;
    }

    /// <summary>
    /// Asks the model's find iterator for the next match in the given direction. On a hit, the
    /// result is cached for ReplaceNext and selected in the editor. On a miss, the cached result
    /// and the model's selected result are cleared and result comes back null.
    /// </summary>
    public bool FindNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result,
                         bool wrapAround = true)
    {
      if (Model.FindIterator.FindNext(search, forward, true, out result))
      {
        _lastResult = result as EC_EXTEND_FindReplaceResultBase;
        result.Select();
        return result != null;
      }
      result = Model.SelectedResult = _lastResult = null;
      return false;
    }

    /// <summary>
    /// Replaces the previously found match first, if there is one, then searches on, so repeated
    /// calls walk through the matches one replacement at a time. With no prior match, the first
    /// call only finds.
    /// </summary>
    public bool ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result,
                            bool wrapAround = true)
    {
      // Replace runs inside GetResetInhibitor's scope, the same guard ReplaceAll keeps around its
      // whole loop, before the next search starts from the iterator.
      if (_lastResult != null)
        using (Model.FindIterator.GetResetInhibitor())
          _lastResult.Replace();

      return FindNext(search, forward, out result);
    }

    /// <summary>
    /// Restarts the iterator from a reset state and replaces every match in one forward pass. All
    /// replacements share one undo group, so a single undo reverts them. Each match is added to
    /// results and counted even when it is not an EC_EXTEND_FindReplaceResultBase and so gets no
    /// Replace call. For example, three matches give three entries and a return of 3; no matches
    /// return 0.
    /// </summary>
    public int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results)
    {
      var iterator = Model.FindIterator;
      iterator.Reset();
      var retVal = 0;
      // Clearing the cached match here keeps a later ReplaceNext from replacing a match found
      // before the bulk replace.
      Model.SelectedResult = _lastResult = null;
      using (new UndoGroupScope(_model.UndoStack, Jalvador.SharedLibrary.Properties.Localizable.StrReplaceAll))
      using (iterator.GetResetInhibitor())
        while (iterator.FindNext(search, true, false, out var result))
        {
          results.Add(result);
          (result as EC_EXTEND_FindReplaceResultBase)?.Replace();

          ++retVal;
        }

      return retVal;
    }

    public void BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
    {
    }

    public void StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
    {
    }

    #endregion 1_FindReplaceTextProvider

    /// <summary>
    /// Set in the constructor and released by DetachItem; SaveContent and DetachItem test it for
    /// null.
    /// </summary>
    EC_EXTENDItem _item;
    /// <summary>
    /// The content model loaded from the item. It owns the IsEditing and IsModified flags and the
    /// undo stack that this control forwards.
    /// </summary>
    EC_EXTENDContentModel _model;
    EC_EXTENDGuidedEditor_PageModel_Base _currentPage;
    /// <summary>
    /// Each page model is created once in the constructor and stored both here and in Pages, so the
    /// Show helpers can switch to a specific page by reference.
    /// </summary>
    EC_EXTENDGuidedEditor_PageModel_VendorsAndProfiles _pageVendorsAndProfiles;
    EC_EXTENDGuidedEditor_PageModel_SlaveConfigs _pageSlaveConfigs;
    EC_EXTENDGuidedEditor_PageModel_EscConfigs _pageEscConfigs;
    EC_EXTENDGuidedEditor_PageModel_SdoLists _pageSdoLists;
    EC_EXTENDGuidedEditor_PageModel_PdoConfigs _pagePdoConfigs;

    public EC_EXTENDItem Item
    {
      get { return _item; }
    }

    public EC_EXTENDContentModel Model
    {
      get { return _model; }
    }

    public bool IsModified
    {
      get { return _model.IsModified; }
    }

    public bool IsLocked
    {
      get { return !IsEditing; }
    }

    /// <summary>
    /// Reads through to the model. Setting it changes the model only when CanEdit is true, and
    /// turning editing off then saves and transfers the content via SaveContent. When CanEdit is
    /// false, a set can only force the model out of editing mode, and that path does not save.
    /// </summary>
    public bool IsEditing
    {
      get { return _model.IsEditing; }
      private set
      {
        if (_model.IsEditing != value)
        {
          if (CanEdit)
          {
            _model.IsEditing = value;
            if (!value)
              SaveContent();
            // ShowEditingHint depends on both flags, so it is re-announced after every change;
            // IsEditing itself is announced through OnModel_PropertyChanged.
            NotifyPropertyChanged("ShowEditingHint");
          }
          else if (_model.IsEditing)
          {
            _model.IsEditing = false;
            NotifyPropertyChanged("ShowEditingHint");
          }
        }
      }
    }

    private bool _canEdit = true;

    /// <summary>
    /// Set at the end of the constructor from the DragDropToController capability. A change
    /// re-announces ShowEditingHint, which is true only when editing is allowed but not active.
    /// </summary>
    public bool CanEdit
    {
      get { return _canEdit; }
      set
      {
        if (_canEdit != value)
        {
          _canEdit = value;
          NotifyPropertyChanged("CanEdit");
          NotifyPropertyChanged("ShowEditingHint");
        }
      }
    }

    public bool ShowEditingHint
    {
      get { return CanEdit && !IsEditing; }
    }

    /// <summary>
    /// A change is announced only when the page differs. When set outside a navigation action,
    /// however, the setter also records a navigation step whose replay sets the same page again.
    /// That replay runs with _notInNavigationAction false, so it neither records again nor
    /// recurses.
    /// </summary>
    public EC_EXTENDGuidedEditor_PageModel_Base CurrentPage
    {
      get { return _currentPage; }
      set
      {
        if (_currentPage != value)
        {
          _currentPage = value;
          NotifyPropertyChanged("CurrentPage");
        }
        if (_notInNavigationAction)
          AddAndExecuteNavigationAction(value == null ? Localizable.StrPage : value.Title, () => CurrentPage = value);
      }
    }

    /// <summary>
    /// Holds the five page models in the order the constructor adds them: vendors and profiles,
    /// slave configs, ESC configs, SDO lists, PDO configs.
    /// </summary>
    ObservableCollectionEx<EC_EXTENDGuidedEditor_PageModel_Base> _pages = new ObservableCollectionEx<EC_EXTENDGuidedEditor_PageModel_Base>();
    public ObservableCollectionEx<EC_EXTENDGuidedEditor_PageModel_Base> Pages
    {
      get { return _pages; }
    }

    public EC_EXTENDGuidedEditor_PageModel_VendorsAndProfiles PageVendorsAndProfiles
    {
      get { return _pageVendorsAndProfiles; }
    }

    public EC_EXTENDGuidedEditor_PageModel_SlaveConfigs PageSlaveConfigs
    {
      get { return _pageSlaveConfigs; }
    }

    public EC_EXTENDGuidedEditor_PageModel_EscConfigs PageEscConfigs
    {
      get { return _pageEscConfigs; }
    }

    public EC_EXTENDGuidedEditor_PageModel_SdoLists PageSdoLists
    {
      get { return _pageSdoLists; }
    }

    public EC_EXTENDGuidedEditor_PageModel_PdoConfigs PagePdoConfigs
    {
      get { return _pagePdoConfigs; }
    }

    #region A_Navigation
    /// <summary>
    /// A replayable navigation step: Description labels it in the back/forward lists, and Action
    /// restores the page and selection when the step is revisited.
    /// </summary>
    public class NavigateAction
    {
      public string Description { get; private set; }
      public Action Action { get; private set; }
      public NavigateAction(string description, Action action)
      {
        Description = description;
        Action = action;
      }
    }

    /// <summary>
    /// The step currently shown; it is pushed onto the back or forward list when another step takes
    /// its place.
    /// </summary>
    NavigateAction _currentNavigateAction;
    /// <summary>
    /// False only while ExecuteNavigationAction runs an action, so page changes made by replayed
    /// actions are not recorded as new steps.
    /// </summary>
    bool _notInNavigationAction = true;

    /// <summary>
    /// Both lists keep the most recent step at index 0.
    /// </summary>
    public ObservableCollectionEx<NavigateAction> NavigateBackList
    {
      get { return _navigateBackList; }
    }

    public ObservableCollectionEx<NavigateAction> NavigateForeList
    {
      get { return _navigateForeList; }
    }

    bool CanNavigateBackward
    {
      get { return _navigateBackList.Count > 0; }
    }

    /// <summary>
    /// Moves one step back: the current step goes to the front of the forward list, and the first
    /// back entry becomes current and is replayed. For example, with history A then B then C, the
    /// back list holds [B, A]; after this call the current step is B, back is [A] and forward is
    /// [C]. Does nothing on an empty back list.
    /// </summary>
    void NavigateBackward()
    {
      if (_navigateBackList.Count > 0)
      {
        if (_currentNavigateAction != null)
          _navigateForeList.Insert(0, _currentNavigateAction);
        _currentNavigateAction = _navigateBackList[0];
        _navigateBackList.RemoveAt(0);
        ExecuteNavigationAction(_currentNavigateAction.Action);
      }
    }

    bool CanNavigateForward
    {
      get { return _navigateForeList.Count > 0; }
    }

    /// <summary>
    /// Mirror of NavigateBackward: the current step moves to the front of the back list, and the
    /// front forward entry is taken and replayed.
    /// </summary>
    void NavigateForward()
    {
      if (_navigateForeList.Count > 0)
      {
        if (_currentNavigateAction != null)
          _navigateBackList.Insert(0, _currentNavigateAction);
        _currentNavigateAction = _navigateForeList[0];
        _navigateForeList.RemoveAt(0);
        ExecuteNavigationAction(_currentNavigateAction.Action);
      }
    }

    /// <summary>
    /// Starts a new branch of history. The forward list is discarded, the current step moves onto
    /// the back list, and the new step becomes current and runs at once. Every Show helper,
    /// Cmd_GoToSlaveConfig and the CurrentPage setter record steps through here.
    /// </summary>
    public void AddAndExecuteNavigationAction(string description, Action action)
    {
      _navigateForeList.Clear();
      if (_currentNavigateAction != null)
        _navigateBackList.Insert(0, _currentNavigateAction);
      _currentNavigateAction = new NavigateAction(description, action);
      ExecuteNavigationAction(action);
    }

    ObservableCollectionEx<NavigateAction> _navigateBackList = new ObservableCollectionEx<NavigateAction>();
    ObservableCollectionEx<NavigateAction> _navigateForeList = new ObservableCollectionEx<NavigateAction>();

    /// <summary>
    /// Runs a navigation action with recording suppressed. The finally block restores the flag even
    /// if the action throws, so later page changes are recorded again.
    /// </summary>
    void ExecuteNavigationAction(Action action)
    {
      try
      {
        _notInNavigationAction = false;
        action();
      }
      finally
      {
        _notInNavigationAction = true;
      }
    }
    #endregion A_Navigation
  }
  #endregion B_GuidedEditorControl

  #region 0_Boilerplate_EC_EXTENDGuidedEditorControl
  public partial class EC_EXTENDGuidedEditorControl : UserControl, INotifyPropertyChanged, IFindReplaceTextProvider, IDocumentControl, IHelp
  {
    #region A_Constructor
    /// <summary>
    /// Requires a non-null item and container. The order of steps matters. The model is loaded and
    /// its handlers attached before the page models, which receive this control, are built. An
    /// optional line is resolved to an entry before the default page is chosen. The control
    /// installs itself into the container and hooks project and controller events before
    /// InitializeComponent runs.
    /// </summary>
    public EC_EXTENDGuidedEditorControl(EC_EXTENDItem item, IDocumentContainer container, int? line)
    {
      if (item == null)
        throw new ArgumentNullException("item");
      if (container == null)
        throw new ArgumentNullException("container");

      _item = item;
      _container = container;
      _model = _item.LoadModelAndValidate();
      // subscribe to property changes in model to forward changed flags
      _model.PropertyChanged += OnModel_PropertyChanged;
      // subscribe to property changes in model's undo to update the CanExeuctue flags for Undo/Redo
      _model.UndoStack.PropertyChanged += OnModelUndoStack_PropertyChanged;
      // return to non-editing state and clear undo/redo stack after initial load from xml
      _model.IsEditing = false;
      _model.UndoStack.Clear();
      // Data bindings of the control resolve against this instance, which exposes Model, Pages and
      // the page properties.
      DataContext = this;

      _settings = new DocumentControlSettingsBase(null,
                                       new DocumentControlSettingsSerializer(
                                        x => FromXml(x),
                                        (n => ToXml(n))));

      // initialize page models
      _pages.Add(_pageVendorsAndProfiles = new EC_EXTENDGuidedEditor_PageModel_VendorsAndProfiles(this));
      _pages.Add(_pageSlaveConfigs = new EC_EXTENDGuidedEditor_PageModel_SlaveConfigs(this));
      _pages.Add(_pageEscConfigs = new EC_EXTENDGuidedEditor_PageModel_EscConfigs(this));
      _pages.Add(_pageSdoLists = new EC_EXTENDGuidedEditor_PageModel_SdoLists(this));
      _pages.Add(_pagePdoConfigs = new EC_EXTENDGuidedEditor_PageModel_PdoConfigs(this));

      // When opened at a line, ShowEntryOnLine navigates to the matching entry's page and
      // selection, which becomes the first history step. If no entry is found there, CurrentPage
      // stays null and the vendors and profiles page is used instead.
      if (line != null)
        ShowEntryOnLine(line.Value);

      if (_currentPage == null)
        CurrentPage = PageVendorsAndProfiles;

      // initialize container
      container.Content = this;
      container.Title = item.DisplayName;
      container.DataContext = item;
      // Each handler is removed before it is added, so a container reused for this item never
      // holds the same handler twice; the project and controller subscriptions below follow the
      // same pattern.
      container.Closing -= OnContainer_Closing;
      container.Closing += OnContainer_Closing;
      container.Closed -= OnContainer_Closed;
      container.Closed += OnContainer_Closed;
      // The editor closes itself when its item is being removed from the project or when the
      // controller is about to leave the connected state; DetachItem removes these handlers again.
      if (item.Project != null)
      {
        if (item.Project.Items is INotifyCollectionChanging programItemCollection)
        {
          programItemCollection.CollectionChanging -= OnProgramsCollectionChanging;
          programItemCollection.CollectionChanging += OnProgramsCollectionChanging;
        }
        if (item.Project.Controller != null)
        {
          item.Project.Controller.ConnectionStateChanging -= OnControllerConnectionStateChanging;
          item.Project.Controller.ConnectionStateChanging += OnControllerConnectionStateChanging;
        }
      }

      InitializeComponent();
      // Editing is allowed only when the item type has the DragDropToController capability;
      // otherwise the IsEditing setter never turns editing on.
      CanEdit = EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.DragDropToController);
    }

    #endregion A_Constructor

    #region B_Notifications
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Forwards the model's flags as this control's own properties. An IsEditing change also
    /// re-announces IsLocked, its inverse. Other model properties are ignored.
    /// </summary>
    private void OnModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "IsModified":
          NotifyPropertyChanged(e.PropertyName);
          break;
        case "IsEditing":
          NotifyPropertyChanged(e.PropertyName);
          NotifyPropertyChanged("IsLocked");
          break;
      }
    }

    /// <summary>
    /// Undo and Redo enablement comes from CanExecute handlers, so a change in CanUndo or CanRedo
    /// asks WPF to re-query its commands.
    /// </summary>
    private void OnModelUndoStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "CanUndo":
        case "CanRedo":
          CommandManager.InvalidateRequerySuggested();
          break;
      }
    }


    #endregion B_Notifications

    #region C_Help
    /// <summary>
    /// Fixed help topic key for this editor.
    /// </summary>
    public string HelpKeyword
    {
      get { return "MotionPerfect/EtherCAT_EC_EXTEND_Editor"; }
    }
    #endregion C_Help

    #region D_DocumentControl
    IDocumentContainer _container;

    public IDocumentContainer Container
    {
      get { return _container; }
    }

    public System.Windows.IInputElement DefaultFocusedElement
    {
      get { return __toolbar; }
    }

    public IToolBarContainer ToolBars
    {
      get { return null; }
    }

    IDocumentControlSettings _settings;

    public IDocumentControlSettings Settings
    {
      get { return _settings; }
    }

    void FromXml(XElement element)
    {
    }

    private XElement ToXml(string elementName)
    {
      return null;
    }
    #endregion D_DocumentControl

    #region E_INotifyPropertyChanged_Implementation

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion E_INotifyPropertyChanged_Implementation

    /// <summary>
    /// Path of the document in the project tree: the item alone when it, or its group, is null;
    /// otherwise its group followed by the item.
    /// </summary>
    public System.Collections.IEnumerable DataPath => Item == null || Item.Group == null ? new object[] { Item } : new object[] { Item.Group, Item };
  }
  #endregion 0_Boilerplate

  #region 1_Modifications
  public partial class EC_EXTENDGuidedEditorControl
  {

    /// <summary>
    /// Closes the editor when a pending removal covers this item. If the sender is not an
    /// IEnumerable&lt;IProjectItem&gt;, the null-lifted comparison is false and nothing happens;
    /// otherwise a result of 0 or more from ContainsInRange triggers the close.
    /// </summary>
    void OnProgramsCollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
    {
      if (e.Action == NotifyCollectionChangingAction.Remove
          && (sender as IEnumerable<IProjectItem>)?.ContainsInRange(_item, e.StartIndex, e.Count) >= 0)
        ThreadSafeClose();
    }

    /// <summary>
    /// Any transition to a state other than Connected closes the editor.
    /// </summary>
    void OnControllerConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
    {
      if (e.NewState != ConnectionState.Connected)
        ThreadSafeClose();
    }

    /// <summary>
    /// Can be called by any thread, will marshal execution to main UI thread when necessary
    /// </summary>
    void ThreadSafeClose()
    {
      // _container is read inside the UI-thread callback, so a container already released by
      // DetachItem by then is skipped.
      this.ExecuteInUIContext(() =>
      {
        if (_container != null)
          _container.Close();
      });
    }

    /// <summary>
    /// Reverses the constructor's subscriptions and hands the container back empty. It runs when
    /// the container has closed and when AwakeIn fails to show a new container. Returns at once if
    /// the item was already released.
    /// </summary>
    void DetachItem()
    {
      if (_item == null)
        return;
      if (_item.Project != null)
      {
        if (_item.Project.Items is INotifyCollectionChanging programItemCollection)
          programItemCollection.CollectionChanging -= OnProgramsCollectionChanging;
        if (_item.Project.Controller != null)
          _item.Project.Controller.ConnectionStateChanging -= OnControllerConnectionStateChanging;
        _item = null;
      }
      _container.Closing -= OnContainer_Closing;
      _container.Closed -= OnContainer_Closed;
      _container.DataContext = null;
      _container.Content = null;
      _container = null;
    }

    /// <summary>
    /// Only when the model is modified, writes it to the item's file and then transfers the item to
    /// the controller without an overwrite prompt. A failed transfer is logged with the context's
    /// error text, or with a generic message naming the item. Called on leaving edit mode, on Save,
    /// before switching to the text editor and when the container is closing.
    /// </summary>
    public void SaveContent()
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        var item = _item;
        var model = Model;
        if (item != null && model != null && model.IsModified)
        {
          // save model's content to file
          model.Save(item.FileNameAndPath);
          // transfer to controller
          var context = new TransferToControllerContext(TransferToControllerFlags.DoNotAskForOverWrite);
          if (!MPSingletons.Controller.TransferToController(item, context))
            Logger.LogMessage(LogMessageType.Error, context.error?.ErrorString ?? string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, item.ItemName));
        }
      }, false);
    }

    public void ReloadContent()
    {
      // Reloads the model from the item's file; skipped when there is no model.
      Model?.Load(Item.FileNameAndPath);
    }

    #region A_IDocumentControl

    /// <summary>
    /// Saving on Closing writes pending changes before DetachItem runs on Closed and releases
    /// _item, after which SaveContent would find no item to save.
    /// </summary>
    void OnContainer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      SaveContent();
    }

    void OnContainer_Closed(object sender, EventArgs e)
    {
      DetachItem();
    }

    #endregion A_IDocumentControl

    #region B_Commands
    /// <summary>
    /// Editor-specific routed commands, owned by this type; Cmd_ImportESI also carries a localized
    /// display text.
    /// </summary>
    public static readonly RoutedCommand Cmd_GoToSlaveConfig = new RoutedCommand("Cmd_GoToSlaveConfig", typeof(EC_EXTENDGuidedEditorControl));
    public static readonly RoutedCommand Cmd_DuplicateEntry = new RoutedCommand("Cmd_DuplicateEntry", typeof(EC_EXTENDGuidedEditorControl));
    public static readonly RoutedCommand Cmd_RemoveEntry = new RoutedCommand("Cmd_RemoveEntry", typeof(EC_EXTENDGuidedEditorControl));
    public static readonly RoutedUICommand Cmd_ImportESI = new RoutedUICommand(Localizable.StrImportEsiFiles, "Cmd_ImportESI", typeof(EC_EXTENDGuidedEditorControl));

    /// <summary>
    /// Save is enabled only while the model reports unsaved changes.
    /// </summary>
    void Cmd_Save_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsModified;
    }

    void Cmd_Save_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      SaveContent();
    }

    /// <summary>
    /// Hands the document over to the XML text editor at the same spot. Content is saved first. The
    /// position of the current entry (the command parameter, else the current page's root entry) is
    /// captured while the model is still reachable. Then this editor's container is closed and the
    /// text editor is opened from a hibernation of the item.
    /// </summary>
    private void Cmd_SwitchToText_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        SaveContent();
        // determine location of curent entry
        var currentEntry = e.Parameter as EC_EXTENDContentModel.EntryBase ?? CurrentPage?.PageRootEntry;
        // A line/column pair used later as the text caret position; null when no entry is known,
        // in which case the caret is not moved.
        var entryPos = currentEntry?.GetEntryPos();
        // get hibernation for this file and close this editor
        var hibernated = Singleton<EC_EXTENDXmlTextEditorControl.HibernationManager>.Instance.CreateHibernation(_item, null);
        if (hibernated != null)
        {
          _container.Close();

          // open as text editor to have this document focused
          var editor = MPSingletons.MainWindow.OpenDocumentContent(hibernated, true) as EC_EXTENDXmlTextEditorControl;

          // navigate
          if (entryPos != null && editor != null)
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
              {
                // This runs later from the dispatcher queue, at Render priority, not inside the
                // command handler. ApplyTemplate makes sure the text editor's template is applied
                // before GotoPosition moves the caret to the captured line and column.
                editor.TextEditor.ApplyTemplate();
                editor.TextEditor.GotoPosition(new CaretPos { Line = entryPos.Item1, Column = entryPos.Item2 });
              }));
        }
      });
    }

    /// <summary>
    /// Toggles editing. Switching it off goes through the IsEditing setter, which saves and
    /// transfers the content.
    /// </summary>
    private void OnEnableEditing_Click(object sender, RoutedEventArgs e)
    {
      IsEditing = !IsEditing;
    }

    #region i_Undo
    /// <summary>
    /// Marking the event handled stops it from routing further, so this editor's undo stack alone
    /// decides enablement; the redo handlers below do the same.
    /// </summary>
    void Cmd_Undo_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.Handled = true;
      e.CanExecute = _model.UndoStack.CanUndo;
    }

    void Cmd_Undo_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      _model.UndoStack.UndoLast();
    }
    #endregion i_Undo

    #region ii_Redo

    void Cmd_Redo_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.Handled = true;
      e.CanExecute = _model.UndoStack.CanRedo;
    }

    void Cmd_Redo_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      _model.UndoStack.RedoLast();
    }

    #endregion ii_Redo

    #region iii_Navigate

    /// <summary>
    /// Enabled only when the forward list has entries; the backward pair below mirrors this with
    /// the back list.
    /// </summary>
    void Cmd_NavigateForward_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanNavigateForward;
      e.Handled = true;
    }

    void Cmd_NavigateForward_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      NavigateForward();
      e.Handled = true;
    }

    void Cmd_NavigateBackward_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanNavigateBackward;
      e.Handled = true;
    }

    void Cmd_NavigateBackward_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      NavigateBackward();
      e.Handled = true;
    }

    /// <summary>
    /// Navigates to the slave config given as parameter, looked up again by its integer index among
    /// the model's own slave configs. If no entry has that index, the step still switches to the
    /// slave configs page, but it clears the selection and uses the collection title as its
    /// description. Parameters that are not a SlaveConfig are ignored.
    /// </summary>
    void Cmd_GoToSlaveConfig_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Parameter is not EC_EXTENDContentModel.SlaveConfig slaveCfg)
        return;
      var slaveCfgIndex = slaveCfg?.Index.IntValue;
      var slaveConfig = slaveCfgIndex == null ? null : _model.Root.SlaveConfigs.Entries.FirstOrDefault(s => s.Index.IntValue == slaveCfgIndex);
      AddAndExecuteNavigationAction(slaveConfig == null ? Localizable.StrSlaveConfigs : slaveConfig.Title,
                                    () =>
                                    {
                                      CurrentPage = _pageSlaveConfigs;
                                      _model.Root.SlaveConfigs.Selected = slaveConfig;
                                    });
    }
    #endregion i_Navigate  

    #region v_DuplicateEntry
    /// <summary>
    /// Duplicate and remove are enabled only in editing mode, and the execute handlers check again,
    /// since a routed command can be executed without a prior CanExecute.
    /// </summary>
    void Cmd_DuplicateEntry_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsEditing;
    }

    void Cmd_DuplicateEntry_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      if (!IsEditing)
        return;
      // Parameters that are not model entries are ignored.
      var entry = e.Parameter as XmlContentModel<EC_EXTENDContentModel>.EntryBase;
      if (entry == null)
        return;
      DuplicateEntry(entry);
    }
    #endregion v_DuplicateEntry  

    #region vi_RemoveEntry
    void Cmd_RemoveEntry_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsEditing;
    }

    void Cmd_RemoveEntry_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      if (!IsEditing)
        return;
      var entry = e.Parameter as XmlContentModel<EC_EXTENDContentModel>.EntryBase;
      if (entry == null)
        return;
      RemoveEntry(entry);
    }
    #endregion vi_RemoveEntry

    /// <summary>
    /// ESI import is offered whenever the model has raw XML loaded; it does not depend on editing
    /// mode.
    /// </summary>
    void Cmd_ImportESI_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = Model.RawXML != null;
      e.Handled = true;
    }

    /// <summary>
    /// Opens the ESI import wizard for the current project as a centered child dialog of this
    /// control. Nothing happens when there is no main window or no wizard is created.
    /// </summary>
    void Cmd_ImportESI_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      var mw = MPSingletons.MainWindow;
      if (mw != null)
        mw.RunTryCatchBlock(() =>
        {
          var wizard = ESIImportWizard.CreateWizard_EC_EXTEND(
            new ESIImportContext(mw.Project, true, relative: true),
            mw.Window);
          if (wizard != null)
            mw.ShowChildDialog(this, wizard, true, WindowLocation.Centered);
        });
    }

    #endregion B_Commands

    /// <summary>
    /// Unlike OnEnableEditing_Click, this handler only turns editing on, so it never triggers a
    /// save.
    /// </summary>
    private void OnEnableEditingClick(object sender, RoutedEventArgs e)
    {
      IsEditing = true;
    }

    #region C_Validation
    private void OnValidate_Click(object sender, RoutedEventArgs e)
    {
      _item.Validate();
    }
    #endregion C_Validation
  }
  #endregion 1_Modifications

  #region (2_DuplicateEntry, 3_RemoveEntry)
  partial class EC_EXTENDGuidedEditorControl
  {
    /// <summary>
    /// Dispatches on the entry's concrete type; any other type, Vendor included, is ignored. Each
    /// target checks IsEditing again on the entry's own model.
    /// </summary>
    void DuplicateEntry(XmlContentModel<EC_EXTENDContentModel>.EntryBase entry)
    {
      if (entry is EC_EXTENDContentModel.Profile profile)
        DuplicateProfile(profile);
      else if (entry is EC_EXTENDContentModel.SlaveConfig slaveConfig)
        DuplicateSlaveConfig(slaveConfig);
      else if (entry is EC_EXTENDContentModel.EscConfig escConfig)
        DuplicateEscConfig(escConfig);
      else if (entry is EC_EXTENDContentModel.SdoInitCmdList sdoList)
        DuplicateSdoList(sdoList);
      else if (entry is EC_EXTENDContentModel.PdoConfig pdoConfig)
        DuplicatePdoConfig(pdoConfig);
    }

    /// <summary>
    /// Duplicates a profile inside one undo group. Without a slave config, the profile is cloned
    /// directly. With one, a dialog asks first, and cancelling leaves the model unchanged. If the
    /// user chooses to duplicate everything, the slave config and each ESC, SDO and Rx/Tx PDO
    /// config it references are cloned too, and the new copies are wired to each other. Otherwise
    /// only the profile is cloned, and its slave config index is left as the clone made it.
    /// </summary>
    public static void DuplicateProfile(EC_EXTENDContentModel.Profile profile)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (profile == null)
          return;
        var model = profile.Model;
        if (model == null)
          return;
        // if not editing then do not change anything
        if (!model.IsEditing)
          return;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, Localizable.StrDuplicateProfile))
        {
          // if the profile has a slave configuration, ask user what to do
          var slvCfg = profile.SlaveConfig;
          if (slvCfg != null)
          {
            var dlg = new TaskDialog();
            dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
            dlg.TaskDialogWindow.ShowInTaskbar = false;
            dlg.Header = Localizable.StrRemoveProfile;
            MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Warning);
            dlg.Detail = null;
            dlg.ParentWindow = MPSingletons.MainWindow.Window;
            dlg.TaskDialogButton = TaskDialogButton.OkCancel;

            var control = new EC_EXTEND_DuplicateProfileOptionsControl(dlg.TaskDialogWindow);
            dlg.Content = control;

            dlg.Show();
            if (dlg.TaskDialogWindow.DialogResult != true)
              return;

            // clone profile
            var newProfile = model.Root.Profiles.CloneForMe(profile);

            if (control.DuplicateAll && slvCfg != null)
            {
              // clone slv config
              var newSlvCfg = model.Root.SlaveConfigs.CloneForMe(slvCfg);
              // Profiles point to slave configs, and slave configs to ESC configs, by Index value;
              // SDO lists and PDO configs are referenced by Name value. Each new reference is
              // therefore copied from the matching field of its clone.
              newProfile.SlvCfgIndex.Value = newSlvCfg.Index.Value;

              // deal with esc cfg
              var escCfg = slvCfg.EscConfig;
              if (escCfg != null)
              {
                var newEscCfg = model.Root.EscConfigs.CloneForMe(escCfg);
                newSlvCfg.EscCfgIndex.Value = newEscCfg.Index.Value;
              }

              // deal with SDOList
              var sdoList = slvCfg.SdoInitCmdList;
              if (sdoList != null)
              {
                var newSdoList = model.Root.SdoInitCmdLists.CloneForMe(sdoList);
                newSlvCfg.SdoInitCmdIndex.Value = newSdoList.Name.Value;
              }

              // deal with RxPdoConfig
              var rxPdoConfig = slvCfg.RxPdoConfig;
              if (rxPdoConfig != null)
              {
                var newRxPdoConfig = model.Root.RxPdoConfigs.CloneForMe(rxPdoConfig);
                newSlvCfg.RxPdoIndex.Value = newRxPdoConfig.Name.Value;
              }

              // deal with TxPdoConfig
              var txPdoConfig = slvCfg.TxPdoConfig;
              if (txPdoConfig != null)
              {
                var newTxPdoConfig = model.Root.TxPdoConfigs.CloneForMe(txPdoConfig);
                newSlvCfg.TxPdoIndex.Value = newTxPdoConfig.Name.Value;
              }
            }
          }
          else
          {
            model.Root.Profiles.CloneForMe(profile);
          }
        }
      });
    }

    /// <summary>
    /// Follows the same pattern as DuplicateProfile, one level down. The dialog appears only when
    /// at least one of the ESC, SDO, RxPDO or TxPDO references is set. A full duplicate clones each
    /// reference that is set and points the new slave config at the copies; references left unset
    /// are skipped.
    /// </summary>
    public static void DuplicateSlaveConfig(EC_EXTENDContentModel.SlaveConfig slaveConfig)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (slaveConfig == null)
          return;
        var model = slaveConfig.Model;
        if (model == null)
          return;
        // if not editing then do not change anything
        if (!model.IsEditing)
          return;

        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, Localizable.StrDuplicateSlaveConfig))
        {
          // slave configurations use optional propertes/entries,
          // => if missing then skip
          var escCfg = slaveConfig.EscConfig;
          var sdoList = slaveConfig.SdoInitCmdList;
          var rxPdoConfig = slaveConfig.RxPdoConfig;
          var txPdoConfig = slaveConfig.TxPdoConfig;
          // if any optional thing is there then ask user what to do
          if (((((escCfg != null) || (sdoList != null)) || (rxPdoConfig != null)) || (txPdoConfig != null)))
          {
            var dlg = new TaskDialog();
            dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
            dlg.TaskDialogWindow.ShowInTaskbar = false;
            dlg.Header = Localizable.StrRemoveSlaveConfiguration;
            MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Warning);
            dlg.Detail = null;
            dlg.ParentWindow = MPSingletons.MainWindow.Window;
            dlg.TaskDialogButton = TaskDialogButton.OkCancel;

            var control = new EC_EXTEND_DuplicateSlaveConfigOptionsControl(dlg.TaskDialogWindow);
            dlg.Content = control;
            dlg.Show();
            if (dlg.TaskDialogWindow.DialogResult != true)
              return;

            // do clone
            var slv = model.Root.SlaveConfigs.CloneForMe(slaveConfig);

            // duplicate environment objects if required
            if (control.DuplicateAll)
            {
              if (((escCfg != null)))
              {
                var newEscCfg = model.Root.EscConfigs.CloneForMe(escCfg);
                slv.EscCfgIndex.Value = newEscCfg.Index.Value;
              }
              if ((sdoList != null))
              {
                var newSdoList = model.Root.SdoInitCmdLists.CloneForMe(sdoList);
                slv.SdoInitCmdIndex.Value = newSdoList.Name.Value;
              }
              if ((rxPdoConfig != null))
              {
                var newRxPdoConfig = model.Root.RxPdoConfigs.CloneForMe(rxPdoConfig);
                slv.RxPdoIndex.Value = newRxPdoConfig.Name.Value;
              }
              if ((txPdoConfig != null))
              {
                var newTxPdoConfig = model.Root.TxPdoConfigs.CloneForMe(txPdoConfig);
                slv.TxPdoIndex.Value = newTxPdoConfig.Name.Value;
              }
            }
          }
          else
          {
            model.Root.SlaveConfigs.CloneForMe(slaveConfig);
          }
        }
      });
    }
    
    /// <summary>
    /// Clones the ESC config within its own container under a single undo entry; nothing that
    /// refers to the source config is changed.
    /// </summary>
    public static void DuplicateEscConfig(EC_EXTENDContentModel.EscConfig escConfig)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (escConfig == null)
          return;
        var model = escConfig.Model;
        if (model == null)
          return;
        // if not editing then do not change anything
        if (!model.IsEditing)
          return;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, Localizable.StrDuplicateESCConfig))
          escConfig.Container.CloneForMe(escConfig);
      });
    }

    /// <summary>
    /// Clones the SDO list within its own container under a single undo entry, leaving slave
    /// configs that use the source list untouched.
    /// </summary>
    public static void DuplicateSdoList(EC_EXTENDContentModel.SdoInitCmdList sdoList)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (sdoList == null)
          return;
        var model = sdoList.Model;
        if (model == null)
          return;
        // if not editing then do not change anything
        if (!model.IsEditing)
          return;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, Localizable.StrDuplicateSDOCommandInitializationList))
          sdoList.Container.CloneForMe(sdoList);
      });
    }

    public static void DuplicatePdoConfig(EC_EXTENDContentModel.PdoConfig pdoConfig)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (pdoConfig == null)
          return;
        var model = pdoConfig.Model;
        if (model == null)
          return;
        // if not editing then do not change anything
        if (!model.IsEditing)
          return;
        // The Rx/Tx kind read from the config is formatted into the undo entry label, so the
        // history names which kind was duplicated.
        var type = pdoConfig.RxPdoOrTxPdo;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, string.Format(Localizable.StrDuplicate_0_Config, type)))
          pdoConfig.Container.CloneForMe(pdoConfig);
      });
    }
  }
  #endregion (2_DuplicateEntry, 3_RemoveEntry)

  #region B_RemoveEntry

  partial class EC_EXTENDGuidedEditorControl
  {
    /// <summary>
    /// Dispatches on the entry's concrete type. Any other entry is removed directly inside
    /// RunTryCatchBlock, without the edit-mode check and undo group that the typed removers apply
    /// themselves; the calling command already requires editing mode.
    /// </summary>
    void RemoveEntry(XmlContentModel<EC_EXTENDContentModel>.EntryBase entry)
    {
      if (entry is EC_EXTENDContentModel.Vendor vendor)
        RemoveVendor(vendor);
      else if (entry is EC_EXTENDContentModel.Profile profile)
        RemoveProfile(profile);
      else if (entry is EC_EXTENDContentModel.SlaveConfig slaveConfig)
        RemoveSlaveConfig(slaveConfig);
      else if (entry is EC_EXTENDContentModel.EscConfig escConfig)
        RemoveEscConfig(escConfig);
      else if (entry is EC_EXTENDContentModel.SdoInitCmdList sdoList)
        RemoveSdoList(sdoList);
      else if (entry is EC_EXTENDContentModel.PdoConfig pdoConfig)
        RemovePdoConfig(pdoConfig);
      else
        MPSingletons.MainWindow.RunTryCatchBlock(() => { entry?.Remove(); });
    }

    /// <summary>
    /// A vendor is removed only when no profile refers to it, either as its Vendor object or by a
    /// Vid equal to the vendor's; otherwise the call returns without a message.
    /// </summary>
    public static void RemoveVendor(EC_EXTENDContentModel.Vendor vendor)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
                                               {
                                                 if (vendor == null)
                                                   return;
                                                 var model = vendor.Model;
                                                 if (model == null)
                                                   return;
                                                 // if not editing then do not remove anything
                                                 if (!model.IsEditing)
                                                   return;
                                                 // check if there are any profiles using that vendor
                                                 if (model.Root.Profiles.Entries.Any(p => p.Vendor == vendor || p.Vid.Value == vendor.Vid))
                                                   return;

                                                 vendor.Remove();
                                               });
    }

    /// <summary>
    /// Removes a profile under one undo group. When its slave config has this profile as its only
    /// user, a dialog asks what to do; in every other case only the profile is removed. Cancelling
    /// the dialog leaves everything in place.
    /// </summary>
    public static void RemoveProfile(EC_EXTENDContentModel.Profile profile)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (profile == null)
          return;
        var model = profile.Model;
        if (model == null)
          return;
        // if not editing then do not remove anything
        if (!model.IsEditing)
          return;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, Localizable.StrRemoveProfile))
        {
          // if the profile has a slave configuration that is only used by this profile, ask user what to do
          var slvCfg = profile.SlaveConfig;
          // Example: a slave config used by two profiles has Users.Count 2, so no dialog is shown
          // and the shared config stays.
          if ((slvCfg != null && slvCfg.Users.Count == 1 && slvCfg.Users[0] == profile ))
          {
            var dlg = new TaskDialog();
            dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
            dlg.TaskDialogWindow.ShowInTaskbar = false;
            dlg.Header = Localizable.StrRemoveProfile;
            MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Warning);
            dlg.Detail = null;
            dlg.ParentWindow = MPSingletons.MainWindow.Window;
            dlg.TaskDialogButton = TaskDialogButton.OkCancel;

            var control = new EC_EXTEND_RemoveProfileOptionsControl(dlg.TaskDialogWindow);
            dlg.Content = control;
            
            dlg.Show();
            if (dlg.TaskDialogWindow.DialogResult != true)
              return;
            // 1. first remove the profile
            profile.Remove();

            // 2. if required, remove environment if not in use anymore
            if (control.RemoveAll)
            {
              // The environment references are read from the slave config before it is removed.
              // Each is then removed only if its Users list is empty afterwards, so an ESC config
              // still used by another slave config, for example, is kept.
              var escCfg = slvCfg.EscConfig;
              var sdoList = slvCfg.SdoInitCmdList;
              var rxPdoConfig = slvCfg.RxPdoConfig;
              var txPdoConfig = slvCfg.TxPdoConfig;

              // remove slave config
              slvCfg.Remove();

              // now remove free envrionment objects
              if (((escCfg != null) && (escCfg.Users.Count == 0)))
                escCfg.Remove();
              if (((sdoList != null) && (sdoList.Users.Count == 0)))
                sdoList.Remove();
              if (((rxPdoConfig != null) && (rxPdoConfig.Users.Count == 0)))
                rxPdoConfig.Remove();
              if (((txPdoConfig != null) && (txPdoConfig.Users.Count == 0)))
                txPdoConfig.Remove();
            }
          }
          else
          {
            // else just remove the profile
            profile.Remove();
          }
        }
      });
    }

    /// <summary>
    /// Removes a slave config under one undo group, optionally together with the profiles using it
    /// and with each ESC, SDO and Rx/Tx PDO config that this slave config alone uses. The dialog is
    /// shown only when any of those would be affected; otherwise the config is removed directly.
    /// </summary>
    public static void RemoveSlaveConfig(EC_EXTENDContentModel.SlaveConfig slaveConfig)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (slaveConfig == null)
          return;
        var model = slaveConfig.Model;
        if (model == null)
          return;
        // if not editing then do not remove anything
        if (!model.IsEditing)
          return;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, Localizable.StrRemoveSlaveConfig))
        {
          // starting point! deal not only with slovaConfig being removed
          // but also check with other used objects (which could be used globally)

          // determine state
          // a) profile users
          var profiles = slaveConfig.Users.ToArray();
          // c) check esc cfg
          var escCfg = slaveConfig.EscConfig;
          // Each flag is true only when this slave config is the sole user. For example, an ESC
          // config with users [this, another] gives false and is kept even with RemoveAll. The
          // profile users above are taken with ToArray, so the later loop works on the users as
          // they were before removal.
          var removeEscCfg = escCfg != null && escCfg.Users.Count == 1 && escCfg.Users[0] == slaveConfig;
          // d) check sdo list
          var sdoList = slaveConfig.SdoInitCmdList;
          var removeSdoList = sdoList != null && sdoList.Users.Count == 1 && sdoList.Users[0] == slaveConfig;
          // e) check rx pdo
          var rxPdoConfig = slaveConfig.RxPdoConfig;
          var removeRxPdoCfg = rxPdoConfig != null && rxPdoConfig.Users.Count == 1 && rxPdoConfig.Users[0] == slaveConfig;
          // f) check tx pdo
          var txPdoConfig = slaveConfig.TxPdoConfig;
          var removeTxPdoCfg = txPdoConfig != null && txPdoConfig.Users.Count == 1 && txPdoConfig.Users[0] == slaveConfig;
          // if any of above is true the ask to remove.
          if (((profiles.Length > 0) || removeEscCfg || removeSdoList || removeRxPdoCfg || removeTxPdoCfg))
          {
            // yes ask user what to do as optional things exist
            var dlg = new TaskDialog();
            dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
            dlg.TaskDialogWindow.ShowInTaskbar = false;
            dlg.Header = Localizable.StrRemoveSlaveConfiguration;
            MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Warning);
            dlg.Detail = null;
            dlg.ParentWindow = MPSingletons.MainWindow.Window;
            dlg.TaskDialogButton = TaskDialogButton.OkCancel;

            var control = new EC_EXTEND_RemoveSlaveConfigOptionsControl(dlg.TaskDialogWindow);
            dlg.Content = control;
            
            dlg.Show();
            if (dlg.TaskDialogWindow.DialogResult != true)
              return;

            // ok do it
            slaveConfig.Remove();

            // remove optional things
            if (control.RemoveAll)
            {
              // remove users
              foreach (var profile in profiles)
                profile.Remove();
              // remove optional
              if (removeEscCfg)
                escCfg.Remove();
              if (removeSdoList)
                sdoList.Remove();
              if (removeRxPdoCfg)
                rxPdoConfig.Remove();
              if (removeTxPdoCfg)
                txPdoConfig.Remove();
            }
          }
          else
          {
            // otherwise just remove
            slaveConfig.Remove();
          }
        }
      });
    }

    /// <summary>
    /// Asks for confirmation only when slave configs still use the ESC config. Declining returns
    /// inside the undo group with nothing changed.
    /// </summary>
    public static void RemoveEscConfig(EC_EXTENDContentModel.EscConfig escConfig)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (escConfig == null)
          return;
        var model = escConfig.Model;
        if (model == null)
          return;
        // if not editing then do not remove anything
        if (!model.IsEditing)
          return;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, Localizable.StrRemoveESCConfig))
        {
          // confirm to remove if still in use
          if (escConfig.Users.Count > 0
              && !AskIfToRemoveWhenInUse(Localizable.StrESCConfigInUse, Localizable.StrESCConfigIsInUseByOneOrMoreSlaveConfigurations___))
            return;

          // remove
          escConfig.Remove();
        }
      });
    }

    /// <summary>
    /// Same flow as RemoveEscConfig: confirmation is needed only while slave configurations still
    /// use the list.
    /// </summary>
    public static void RemoveSdoList(EC_EXTENDContentModel.SdoInitCmdList sdoList)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (sdoList == null)
          return;
        var model = sdoList.Model;
        if (model == null)
          return;
        // if not editing then do not remove anything
        if (!model.IsEditing)
          return;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, Localizable.StrRemoveSDOList))
        {
          // confirm to remove if still in use
          if (sdoList.Users.Count > 0
              && !AskIfToRemoveWhenInUse(Localizable.StrSDOInititalizationCommandListInUse, Localizable.StrSDOInititalizationCommandListIsInUse___))
            return;

          // remove
          sdoList.Remove();
        }
      });
    }

    public static void RemovePdoConfig(EC_EXTENDContentModel.PdoConfig pdoConfig)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        if (pdoConfig == null)
          return;
        var model = pdoConfig.Model;
        if (model == null)
          return;
        // if not editing then do not remove anything
        if (!model.IsEditing)
          return;
        // Same flow as RemoveEscConfig, with the Rx/Tx kind formatted into the undo label and into
        // both confirmation texts.
        var type = pdoConfig.RxPdoOrTxPdo;
        // all changes under one undo-entry
        using (new UndoGroupScope(model.UndoStack, string.Format(Localizable.StrRemove_0_Config, type)))
        {
          // confirm to remove if still in use
          if (pdoConfig.Users.Count > 0
              && !AskIfToRemoveWhenInUse(string.Format(Localizable.Str_0_ConfigInUse, type), string.Format(Localizable.Str_0_ConfigIsInUseByOneOrMoreSlaveConfigurations___, type)))
            return;

          // remove
          pdoConfig.Remove();
        }
      });
    }

    /// <summary>
    /// Returns true to go ahead. When the ShowRemoveEntryInUse setting is off, it returns true
    /// without asking. Otherwise a Yes/No question with a checkbox is shown, with No as the
    /// default. A checked box turns the setting off, saves it and propagates it across domains,
    /// whatever the answer.
    /// </summary>
    static bool AskIfToRemoveWhenInUse(string title, string message)
    {
      var settings = Properties.Settings.Default;
      if (settings.ShowRemoveEntryInUse)
      {
        var chk = new MessageWithCheckBox(message);
        var result = MPMessageBox.Show(MPMessageBox.Outlook.Question, MPSingletons.MainWindow.Window,
                                       title, chk, TaskDialogButton.YesNo, TaskDialogResult.No);
        if (chk.IsChecked)
        {
          settings.ShowRemoveEntryInUse = false;
          settings.Save();
          MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
        }
        return TaskDialogResult.Yes == result;
      }
      return true;
    }
  }
  #endregion B_RemoveEntry

  #region ShowEntry
  partial class EC_EXTENDGuidedEditorControl
  {
    /// <summary>
    /// Maps a line of the XML file to its model entry and shows it; returns false when no entry is
    /// found on that line.
    /// </summary>
    public bool ShowEntryOnLine(int line)
    {
      var entry = _model.FindEntryOnLine(line);
      return ShowEntry(entry);
    }

    /// <summary>
    /// Same as ShowEntryOnLine, but starting from a LINQ to XML node or attribute.
    /// </summary>
    public bool ShowEntryFromXml(XObject xObj)
    {
      var entry = _model.GetEntry(xObj);
      return ShowEntry(entry);
    }

    /// <summary>
    /// Finds the page and selection that display the entry and navigates there, recording a history
    /// step. A value entry is first replaced by its container. Type tests run in a fixed order and
    /// the first match wins; each Show helper returns false for null, so a failed cast falls
    /// through to the next test. Child entries such as CyclicData, Dc, Vr, ESC, SDO and PDO entries
    /// resolve to their owning config. Returns false for null or any unrecognized entry.
    /// </summary>
    public bool ShowEntry(XmlContentModel<EC_EXTENDContentModel>.EntryBase entry)
    {
      if (entry != null)
      {
        // if we got a ValueEntry then show the container
        var valueEntry = entry as XmlContentModel<EC_EXTENDContentModel>.IValueEntry;
        if (valueEntry != null)
          entry = valueEntry.Container;
        // now find out what it is
        // A) Slave configurations
        //    navigate and show the Slave Configs collection
        var slvCfgCollection =  entry as EC_EXTENDContentModel.SlaveConfigCollection;
        if(ShowCollection(slvCfgCollection, PageSlaveConfigs))
          return true;
        //    navigate and show a specific slave configs
        var slvCfg = entry as EC_EXTENDContentModel.SlaveConfig;
        if(ShowSlaveConfig(slvCfg))
          return true;
        slvCfg = (entry as EC_EXTENDContentModel.CyclicData)?.Container;
        if (ShowSlaveConfig(slvCfg))
          return true;
        slvCfg = (entry as EC_EXTENDContentModel.Dc)?.Container;
        if (ShowSlaveConfig(slvCfg))
          return true;
        slvCfg = (entry as EC_EXTENDContentModel.Vr)?.Container;
        if (ShowSlaveConfig(slvCfg))
          return true;
        // B) Vendors and Profiles
        //    navigate and show the Profiles collection
        var profilesCollection = entry as EC_EXTENDContentModel.ProfileCollection;
        if(ShowCollection(profilesCollection, PageVendorsAndProfiles))
          return true;
        //    navigate and show a specific profile
        var profile = entry as EC_EXTENDContentModel.Profile;
        if (ShowProfile(profile))
          return true;
        //    show vendor - vendor itself not selectable easily
        var vendor = entry as EC_EXTENDContentModel.Vendor;
        if(ShowVendor(vendor))
          return true;
        // C) ESC configs
        //    navigate and show the ESC-config environment collection
        var escCfgColl =  entry as EC_EXTENDContentModel.EscConfigCollection;
        if(ShowCollection(escCfgColl, PageEscConfigs))
          return true;
        //    navigate and show a specific esc cfg
        var escCfg = entry as EC_EXTENDContentModel.EscConfig;
        if(ShowEscConfig(escCfg))
          return true;
        //    try to detect esc cfg directly
        var escEntry = entry as EC_EXTENDContentModel.EscEntry;
        if( ShowEscConfig(escEntry?.Container))
          return true;
        // D) SDO command/init-lists
        //    navigate and show the SDO lists environment collection
        var sdoListColl =  entry as EC_EXTENDContentModel.SdoInitCmdListCollection;
        if(ShowCollection(sdoListColl, PageSdoLists))
          return true;
        //    navigate and show a specific SDO list
        var sdoList = entry as EC_EXTENDContentModel.SdoInitCmdList;
        if(ShowSdoList(sdoList))
          return true;
        //    try to detect SDO list directly
        var sdoInitCmd = entry as EC_EXTENDContentModel.SdoInitCmdEntry;
        if(ShowSdoList(sdoInitCmd?.Container))
          return true;
        // E) Rx/Tx Pdo configs
        //    navigate and show the RxPdo/TxPdo-config environment collection
        var pdoCfgColl =  entry as EC_EXTENDContentModel.PdoConfigCollection;
        if(ShowCollection(pdoCfgColl, PagePdoConfigs))
          return true;
        //    navigate and show a specific RxPdo/TxPdo-config
        var pdoCfg = entry as EC_EXTENDContentModel.PdoConfig;
        if(ShowPdoConfig(pdoCfg))
          return true;
        //    try to detect Rx/TxPdo-config directly
        var pdoEntry = entry as EC_EXTENDContentModel.PdoEntry;
        if(ShowPdoConfig(pdoEntry?.Container))
          return true;
        // woaah, root itself
        //    navigate and show master; non destinction between RxPDO/TxDPO as "/EC_EXTEND"
        var root =  entry as EC_EXTENDContentModel.RootEntry;
        // The root entry maps to the vendors and profiles page, using that page's localized name
        // as the step description.
        if(ShowPage(root, PageVendorsAndProfiles, Localizable.StrVendorsAndProfiles))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Navigates to a collection's page, using the collection's Title as the history description;
    /// returns false when entry is null.
    /// </summary>
    bool ShowCollection<TCE, TME>(XmlContentModel<EC_EXTENDContentModel>.ContainedEntry<TCE, TME> entry,
                                  EC_EXTENDGuidedEditor_PageModel_Base page)  
      where TME : XmlContentModel<EC_EXTENDContentModel>.ContainedEntry<TCE, TME>
      where TCE : XmlContentModel<EC_EXTENDContentModel>.EntryBase
    {
      return ShowPage(entry, page, entry?.Title);
    }

    /// <summary>
    /// Records and runs a step that only switches the page; no selection is changed.
    /// </summary>
    bool ShowPage(XmlContentModel<EC_EXTENDContentModel>.EntryBase entry, EC_EXTENDGuidedEditor_PageModel_Base page, string navDescr)
    {
      if (entry != null)
      {
        AddAndExecuteNavigationAction(navDescr, () => CurrentPage = page);
        return true;
      }
      return false;
    }

    bool ShowSlaveConfig(EC_EXTENDContentModel.SlaveConfig slaveConfig)
    {
      if (slaveConfig != null)
      {
        AddAndExecuteNavigationAction(slaveConfig.Title,
                                      () =>
                                      {
                                        CurrentPage = PageSlaveConfigs;
                                        _model.Root.SlaveConfigs.Selected = slaveConfig;
                                      });
        return true;
      }
      return false;
    }

    /// <summary>
    /// Besides selecting the profile, the step expands the profile and, when one is set, its
    /// vendor.
    /// </summary>
    bool ShowProfile(EC_EXTENDContentModel.Profile profile)
    {
      if (profile != null)
      {
        AddAndExecuteNavigationAction(profile.Title,
                                      () =>
                                      {
                                        CurrentPage = PageVendorsAndProfiles;
                                        _model.Root.Profiles.Selected = profile;
                                        if (profile != null)
                                        {
                                          profile.IsExpanded = true;
                                          if (profile.Vendor != null)
                                            profile.Vendor.IsExpanded = true;
                                        }
                                      });
        return true;
      }
      return false;
    }

    /// <summary>
    /// The step expands only this vendor and collapses every other vendor entry.
    /// </summary>
    bool ShowVendor(EC_EXTENDContentModel.Vendor vendor)
    {
      if (vendor != null)
      {
        AddAndExecuteNavigationAction(vendor.Title,
                                      () =>
                                      {
                                        CurrentPage = PageVendorsAndProfiles;
                                        foreach (var v in _model.Root.Vendors.Entries)
                                          v.IsExpanded = v == vendor;
                                      });
        return true;
      }
      return false;
    }

    bool ShowEscConfig(EC_EXTENDContentModel.EscConfig escConfig)
    {
      if (escConfig != null)
      {
        AddAndExecuteNavigationAction(escConfig.Title,
                                      () =>
                                      {
                                        CurrentPage = PageEscConfigs;
                                        _model.Root.EscConfigs.Selected = escConfig;
                                      });
        return true;
      }
      return false;
    }

    bool ShowSdoList(EC_EXTENDContentModel.SdoInitCmdList sdoList)
    {
      if (sdoList != null)
      {
        AddAndExecuteNavigationAction(sdoList.Title,
                                      () =>
                                      {
                                        CurrentPage = PageSdoLists;
                                        _model.Root.SdoInitCmdLists.Selected = sdoList;
                                      });
        return true;
      }
      return false;
    }

    /// <summary>
    /// Rx and Tx configs live in separate collections. The config is selected in the collection
    /// that matches IsRxPdo, and all entries of the other collection are collapsed.
    /// </summary>
    bool ShowPdoConfig(EC_EXTENDContentModel.PdoConfig pdoConfig)
    {
      if (pdoConfig != null)
      {
        AddAndExecuteNavigationAction(pdoConfig.Title,
                                      () =>
                                      {
                                        CurrentPage = PagePdoConfigs;
                                        if (pdoConfig.IsRxPdo)
                                        {
                                          _model.Root.RxPdoConfigs.Selected = pdoConfig;
                                          foreach (var entry in _model.Root.TxPdoConfigs.Entries)
                                            entry.IsExpanded = false;
                                        }
                                        else
                                        {
                                          _model.Root.TxPdoConfigs.Selected = pdoConfig;
                                          foreach (var entry in _model.Root.RxPdoConfigs.Entries)
                                            entry.IsExpanded = false;
                                        }
                                      });
        return true;
      }
      return false;
    }
  }

  public partial class EC_EXTENDGuidedEditorControl : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Persisted form of an open guided editor. It keeps only an optional line to show, and AwakeIn
    /// turns it back into a live editor or reuses one already open.
    /// </summary>
    public class Hibernated : IHibernatedContent
    {
      private int? _line;

      public Hibernated(EC_EXTENDGuidedEditorControl editor)
      {
      }

      public Hibernated(XElement content)
      {
        ((IHibernatedContent)this).FromXml(content);
      }

      public Hibernated(IItemBase item, EditorOpenArgs args)
      {
        // The property pattern binds only a non-null Location, so _line stays null when args or
        // its Location is missing.
        if (args?.Location is { } line)
          _line = line;
      }

      #region 1_IHibernatedContent
      public void FromXml(XElement node)
      {
      }

      /// <summary>
      /// Only the element name is written, matching HibernationManager.ItemTypeKey; the pending
      /// line is not persisted.
      /// </summary>
      public XElement ToXml()
      {
        return new XElement("EC_EXTEND_Guided");
      }

      /// <summary>
      /// Returns the new control, or null after closing the offered container when creation is
      /// refused or an existing document is reused. The steps, in order: require the WriteFile
      /// capability, require an open project, take the first EC_EXTEND item in it, deal with a
      /// document already open for that item, then reuse a same-item document or build a new
      /// editor.
      /// </summary>
      public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
      {
        if (!EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.WriteFile))
        {
          #region stop creation
          container.Close();
          return null;
          #endregion stop creation
        }

        #region find EC_EXTEND item in project
        var window = MPSingletons.MainWindow;
        if (window.Project == null || !window.Project.IsProject)
        {
          #region stop creation
          container.Close();
          return null;
          #endregion stop creation
        }
        // Only the first EC_EXTEND item found in the project is used.
        var item = (EC_EXTENDItem)null;
        foreach (var elem in window.Project.Items)
        {
          item = elem as EC_EXTENDItem;
          if (item != null)
            break;
        }
        if (item == null)
        {
          #region stop creation
          container.Close();
          return null;
          #endregion stop creation
        }
        #endregion find EC_EXTEND item in project

        #region dispose incompatible open document
        // If the open document is already a guided editor, it is activated and shown at the line.
        // Any other editor for the item can only be replaced after the user agrees to close it.
        var otherContainer = window.HasOpenedDocumentFor(item);
        if (otherContainer != null)
          if (Singleton<HibernationManager>.Instance.IsHibernatorOf(otherContainer.Content))
          {
            #region stop creation and show existing document view
            container.Close();
            if (activate)
              otherContainer.Activate();
            if (_line != null)
              (otherContainer.Content as EC_EXTENDGuidedEditorControl)?.ShowEntryOnLine(_line.Value);
            return null;
            #endregion stop creation and show existing document view
          }
          else
          {
            #region ask user to dispose incompatible open document
            if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, window.Window,
                                  string.Format(Jalvador.SharedLibrary.Properties.Localizable.Str_0_AlreadyOpenInAnotherEditor, "EC_EXTEND"),
                                  string.Format(Jalvador.SharedLibrary.Properties.Localizable.Str_0_FileIsAlreadyOpenInAnotherEditor___, "EC_EXTEND", Singleton<HibernationManager>.Instance.EditorTitle),
                                  TaskDialogButton.YesNo,
                                  TaskDialogResult.No) != TaskDialogResult.Yes)
            {
              #region cancel
              container.Close();
              return null;
              #endregion cancel
            }
            #endregion ask user to dispose incompatible open document
            otherContainer.Close();
          }
        #endregion dispose incompatible open document

        #region find existing document of same type
        // Any open document whose DataContext is the item is reused; the constructor sets that
        // DataContext, so this finds a guided editor opened earlier.
        foreach (var openContainer in MPSingletons.MainWindow.OpenDocuments)
          if (openContainer.DataContext == item)
          {
            #region show existing document view
            if (activate)
              openContainer.Activate();
            if (_line != null)
              (openContainer.Content as EC_EXTENDGuidedEditorControl)?.ShowEntryOnLine(_line.Value);
            container.Close();
            return null;
            #endregion show existing document view
          }
        #endregion find existing document of same type

        #region create new document
        // If showing the container throws, DetachItem undoes the constructor's subscriptions and
        // empties the container before the exception is rethrown.
        var view = new EC_EXTENDGuidedEditorControl(item, container, _line);
        try
        {
          if (activate)
            container.Activate();
          else
            container.Install();
        }
        catch
        {
          view.DetachItem();
          throw;
        }
        return view;
        #endregion create new document
      }

      /// <summary>
      /// Any Hibernated instance counts as a complete match, and any other content as no match;
      /// completeMatch always equals the return value.
      /// </summary>
      public bool Match(IHibernatedContent obj, out bool completeMatch)
      {
        return (completeMatch = obj is Hibernated) != false;
      }
      #endregion 1_IHibernatedContent
    }
  }
  #endregion ShowEntry
}
