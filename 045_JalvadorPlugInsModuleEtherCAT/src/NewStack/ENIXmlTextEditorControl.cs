/*
 * Hosts a text editor for an ENI file item inside a document container and turns that container's
 * lifecycle into a set of event subscriptions. The constructor attaches handlers for container
 * closing, removal of the item from the project and controller connection changes, loads the item
 * into the editor and registers the edit toolbar. OnApplyTemplate later configures editor options
 * and colours. DetachItem, run when the container closes, undoes those subscriptions. Routed
 * command handlers cover bookmarks, folding, commenting, saving, printing and switching to the
 * guided editor. The nested Hibernated and HibernationManager types let the session be saved and
 * restored: on restore, AwakeIn finds the project's first ENI file item and builds a new control
 * around it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    /// <summary>
    /// Interaction logic for ENIXmlTextEditorControl.xaml
    /// </summary>
    public partial class ENIXmlTextEditorControl : UserControl, INotifyPropertyChanged, IDocumentControl, IHelp, ITextEditorControl, INavigator<CodeLocation>
    {
        #region Internal data

        /// <summary>
        /// The edited item, set by the constructor; DetachItem clears it only when the item belongs
        /// to a project, and Item returns it.
        /// </summary>
        private ENIFileItem _item;

        /// <summary>
        /// The hosting document container; DetachItem sets it to null, which is why ThreadSafeClose
        /// checks it before closing.
        /// </summary>
        private IDocumentContainer _container;

        /// <summary>
        /// Becomes true at the end of OnApplyTemplate; until then NavigateTo forces a layout pass
        /// so the editor is ready before the caret is moved.
        /// </summary>
        private bool _templateApplied;

        /// <summary>
        /// One options instance is created per control, assigned to the editor in OnApplyTemplate
        /// and later changed in place by OnSettingsPropertyChanged.
        /// </summary>
        private MPTextEditorOptions _options = new MPTextEditorOptions();

        #endregion // Internal data

        #region Construction

        /// <summary>
        /// Initializes a new instance of the ENIXmlTextEditorControl class.
        /// </summary>
        public ENIXmlTextEditorControl(ENIFileItem item, IDocumentContainer container)
        {
            // Both arguments are checked before any field or container is touched, so a failed
            // construction leaves the container unchanged.
            if (item == null)
                throw new global::System.ArgumentNullException("item");

            if (container == null)
                throw new global::System.ArgumentNullException("container");

            _item = item;
            _container = container;

            // Bindings in the markup resolve against this control's own properties, such as
            // IsModified, IsLocked and CodeCollapsingSupported.
            DataContext = this;

            // The settings serializer delegates to FromXml and ToXml, so the only persisted
            // document settings are the editor's folding state.
            _settings = new DocumentControlSettingsBase(null,
                new DocumentControlSettingsSerializer(
                    fromXml: x => FromXml(x),
                    toXml: (n) => ToXml(n)));
            // The toolbar container uses the same ItemTypeKey that names the hibernation XML
            // element and the serializer.
            _toolBarContainer = new ToolBarContainerBase(ENIXmlTextEditorControl.HibernationManager.ItemTypeKey);

            // The control sets itself as the container content, but the container's DataContext is
            // the item rather than this control.
            container.Content = this;
            container.Title = Item.DisplayName;
            container.DataContext = item;
            // Removing before adding keeps this instance from being subscribed twice to the same
            // container event.
            container.Closing -= new EventHandler<System.ComponentModel.CancelEventArgs>(OnContainer_Closing);
            container.Closing += new EventHandler<System.ComponentModel.CancelEventArgs>(OnContainer_Closing);
            container.Closed -= new EventHandler(OnContainer_Closed);
            container.Closed += new EventHandler(OnContainer_Closed);

            // Removing the item from the project's collection, or a change in the controller's
            // connection state, ends in ThreadSafeClose; DetachItem removes both handlers again.
            if (item.Project != null)
            {
                // "items" is a real variable here: it holds the item collection cast
                // to INotifyCollectionChanging, and the handler is attached only when the
                // collection raises the changing event.
                if (item.Project.Items is INotifyCollectionChanging items)
                {
                    items.CollectionChanging -= new NotifyCollectionChangingEventHandler(OnProgramsCollectionChanging);
                    items.CollectionChanging += new NotifyCollectionChangingEventHandler(OnProgramsCollectionChanging);
                }
                if (item.Project.Controller != null)
                {
                    item.Project.Controller.ConnectionStateChanging -= new OnConnectionStateChange(OnControllerConnectionStateChanging);
                    item.Project.Controller.ConnectionStateChanging += new OnConnectionStateChange(OnControllerConnectionStateChanging);
                }
            }

            // The editor element defined in markup is only available after InitializeComponent, so
            // every use of the editor comes after this call.
            InitializeComponent();

            // Bound UI re-reads CodeCollapsingSupported now that the editor exists, because the
            // property depends on the editor's folding settings.
            NotifyPropertyChanged(nameof(CodeCollapsingSupported));

            // Forwarding starts before LoadContent, so property changes raised while the content
            // loads already reach this control's listeners.
            __Editor.PropertyChanged += new PropertyChangedEventHandler(OnEditorPropertyChanged);

            __Editor.LoadContent(item);

            // The edit toolbar is registered under _keyToolBarEdit, and DetachItem unregisters it
            // under the same key.
            _toolBarContainer.RegisterToolbar(ENIXmlTextEditorControl._keyToolBarEdit, __toolbarEdit, MPSingletons.MainWindow.ToolBarManager);

        }


        #endregion // Construction

        #region SettingsManagement

        /// <summary>
        /// Restores folding state from saved settings; when the editor has no folding provider, the
        /// element is ignored.
        /// </summary>
        private void FromXml(XElement element)
        {
            var folding = __Editor.FoldingProvider;
            if (folding != null)
                folding.FromXml(element);
        }

        /// <summary>
        /// Returns null when there is no folding provider, so nothing about folding is written for
        /// this document.
        /// </summary>
        private XElement ToXml(string elementName)
        {
            var folding = __Editor.FoldingProvider;
            if (folding != null)
                return folding.ToXml(elementName);
            return null;
        }

        #endregion

        #region IDocumentControl Members

        private const string _keyToolBarEdit = "ToolBarEdit";

        private ToolBarContainerBase _toolBarContainer;


        private IDocumentControlSettings _settings;

        /// <summary>
        /// Gets the principal container of this editor control.
        /// </summary>
        public IDocumentContainer Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Activating the document moves keyboard focus into the text editor.
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get { return __Editor; }
        }

        public IToolBarContainer ToolBars
        {
            get { return _toolBarContainer; }
        }

        public IDocumentControlSettings Settings
        {
            get { return _settings; }
        }

        #endregion

        #region IPathNavigation Members

        /// <summary>
        /// Gets the path object to be used by path navigation.
        /// </summary>
        public global::System.Collections.IEnumerable DataPath
        {
            // Returns [Item] when there is no item or no group, otherwise [Group, Item]; for
            // example, an item in group G yields { G, item }. After DetachItem has cleared the
            // item, the array holds a single null.
            get { return Item == null || Item.Group == null ? new object[] { Item } : new object[] { Item.Group, Item }; }
        }

        #endregion

        #region IHelp Members

        /// <summary>
        /// Gets the help key for the context help address link.
        /// </summary>
        public string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_EC_EXTEND_Editor"; }
        }

        #endregion

        #region ITextEditorControl Members

        /// <summary>
        /// Gets the text editor controled by this editor control.
        /// </summary>
        public TextProjectItemEditorBase TextEditor
        {
            get { return __Editor; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the program item edited by this editor control.
        /// </summary>
        public ENIFileItem Item
        {
            get { return _item; }
        }

        /// <summary>
        /// Gets a value indicating whether the currently edited program is modified. 
        /// </summary>
        public global::System.Boolean IsModified
        {
            // Reports false while no editor exists; otherwise it passes on the editor's own flag.
            get
            {
                if (__Editor == null)
                    return false;
                return __Editor.IsModified;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the currently edited program is locked (readonly).
        /// </summary>
        public global::System.Boolean IsLocked
        {
            get
            {
                // The locked state is the editor's read-only flag; OnEditorPropertyChanged maps
                // IsReadOnly changes to IsLocked notifications.
                if (__Editor == null)
                    return false;
                return __Editor.IsReadOnly;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass)
        /// call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Editor options are set here rather than in the constructor: tabs become spaces, the
            // indent width comes from user settings and the first indentation level is zero.
            base.OnApplyTemplate();

            __Editor.StatusMessage += new TextEditorBase.StatusMessageEventHandler(OnStatusMessage);
            _options.ConvertTabsToSpaces = true;
            _options.IndentationSize = Properties.Settings.Default.IndentSize;
            _options.FirstIndentationSize = 0;
            _options.AllowScrollBelowDocument = true;
            _options.PasteWholeLine = false;
            // The options object is configured first and then assigned, so the editor receives the
            // finished settings in one step.
            __Editor.Options = _options;

            // Scheme and settings handlers are removed before being added, which keeps a repeated
            // template application from subscribing them twice.
            EditorColorScheme.Instance.SchemeChanged -= new EventHandler(OnColorSchemeChanged);
            EditorColorScheme.Instance.SchemeChanged += new EventHandler(OnColorSchemeChanged);

            Properties.Settings.Default.PropertyChanged -= new PropertyChangedEventHandler(OnSettingsPropertyChanged);
            Properties.Settings.Default.PropertyChanged += new PropertyChangedEventHandler(OnSettingsPropertyChanged);

            // The initial colours are applied before _templateApplied is set, so a navigation that
            // checks the flag sees a fully styled editor.
            LoadCommonColors();

            _templateApplied = true;
        }

        #endregion

        #region Status bar messages

        /// <summary>
        /// Called to set the text of the editors status bar text.
        /// </summary>
        public void SetStatusText(string text)
        {
            __Message.Text = text;
        }


        private void OnStatusMessage(object sender, string message)
        {
            SetStatusText(message);
        }
        #endregion

        #region Appearance

        /// <summary>
        /// The colours are reloaded and the text view redrawn, so lines that are already rendered
        /// pick up the new brushes.
        /// </summary>
        private void OnColorSchemeChanged(object sender, EventArgs args)
        {
            LoadCommonColors();

            __Editor.TextArea.TextView.Redraw();
        }

        /// <summary>
        /// Reads the "Background" and "Text" colours of the "Common" category. Each brush is
        /// applied only when the colour, its brush description and the resulting brush are all
        /// non-null; otherwise the editor keeps its current brush. A missing background does not
        /// stop the foreground from being applied.
        /// </summary>
        private void LoadCommonColors()
        {
            HighlightingColor color = EditorColorScheme.Instance.GetColor("Common", "Background");
            if (color != null && color.Background != null && color.Background.GetBrush((ITextRunConstructionContext)null) != null)
                ((Control)__Editor).Background = color.Background.GetBrush((ITextRunConstructionContext)null);
            color = EditorColorScheme.Instance.GetColor("Common", "Text");
            if (color == null || color.Foreground == null || color.Foreground.GetBrush((ITextRunConstructionContext)null) == null)
                return;
            ((Control)__Editor).Foreground = color.Foreground.GetBrush((ITextRunConstructionContext)null);
        }



        #endregion

        #region Settings

        /// <summary>
        /// Reacts only to changes on the default settings instance and only to IndentSize. It
        /// changes the shared options object in place instead of assigning a new one.
        /// </summary>
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != Properties.Settings.Default)
                return;

            if (e.PropertyName == "IndentSize")
                _options.IndentationSize = Properties.Settings.Default.IndentSize;
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Maps editor property names to this control's: IsModified keeps its name, IsReadOnly
        /// becomes IsLocked, and either EnableFolding or FoldingProvider becomes
        /// CodeCollapsingSupported because that property depends on both. Other names are dropped.
        /// </summary>
        private void OnEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(TextEditorBase.IsModified):
                    NotifyPropertyChanged(e.PropertyName);
                    break;

                case "IsReadOnly":
                    NotifyPropertyChanged(nameof(IsLocked));
                    break;

                case nameof(TextEditorBase.EnableFolding):
                case nameof(TextEditorBase.FoldingProvider):
                    NotifyPropertyChanged(nameof(CodeCollapsingSupported));
                    break;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Fires when a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read and checked for null before the event is raised, so nothing happens
        /// when there are no subscribers.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members

        #region Monitoring item status

        /// <summary>
        /// When the editor item is removed from its project then that's an error condition.
        /// Close the editor if that occurs.
        /// </summary>
        private void OnProgramsCollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
        {
            // Only Remove actions are examined; a non-negative result from ContainsInRange over
            // the removed range (StartIndex, Count) is taken to mean the edited item is being
            // removed, and the editor then closes.
            if (e.Action == NotifyCollectionChangingAction.Remove)
            {
                if ((sender as IEnumerable<IProjectItem>).ContainsInRange(_item, e.StartIndex, e.Count) >= 0)
                    ThreadSafeClose();
            }
        }

        private void OnControllerConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
        {
            // Any new state other than Controller, a disconnect for example, closes the editor.
            if (e.NewState != ConnectionState.Controller)
                ThreadSafeClose();
        }

        /// <summary>
        /// These events can be raised off the UI thread, so the close runs in the UI context. The
        /// null check covers a container that DetachItem cleared before the queued action ran.
        /// </summary>
        private void ThreadSafeClose()
        {
            this.ExecuteInUIContext(() =>
            {
                if (_container != null)
                    _container.Close();
            });
        }

        #endregion

        #region Editor Commands

        #region Container Event Handlers

        /// <summary>
        /// The editor receives the cancel arguments, giving it the chance to stop the container
        /// from closing.
        /// </summary>
        private void OnContainer_Closing(object sender, CancelEventArgs e)
        {
            __Editor.OnClose(e);
        }

        private void OnContainer_Closed(object sender, EventArgs e)
        {
            DetachItem();
        }

        /// <summary>
        /// Reverses the subscriptions made by the constructor and OnApplyTemplate and releases the
        /// container's references to this control. It runs from the container's Closed event and
        /// from AwakeIn when installing the container fails. It returns at once if the item has
        /// already been cleared.
        /// </summary>
        private void DetachItem()
        {
            if (_item == null)
                return;

            if (_item.Project != null)
            {
                if (_item.Project.Items is INotifyCollectionChanging items)
                    items.CollectionChanging -= new NotifyCollectionChangingEventHandler(OnProgramsCollectionChanging);

                if (_item.Project.Controller != null)
                    _item.Project.Controller.ConnectionStateChanging -= new OnConnectionStateChange(OnControllerConnectionStateChanging);

                _item = null;
            }

            // The toolbar is unregistered and both container handlers are removed before the
            // container is released, so no container event can reach this control afterwards.
            _toolBarContainer.UnregisterToolbar(_keyToolBarEdit);

            _container.Closing -= new EventHandler<CancelEventArgs>(OnContainer_Closing);
            _container.Closed -= new EventHandler(OnContainer_Closed);

            // Clearing the content and DataContext leaves the container holding no reference to
            // the control or the item.
            _container.DataContext = null;
            _container.Content = null;
            _container = null;

            __Editor.PropertyChanged -= new PropertyChangedEventHandler(OnEditorPropertyChanged);

            EditorColorScheme.Instance.SchemeChanged -= new EventHandler(OnColorSchemeChanged);
            Properties.Settings.Default.PropertyChanged -= new PropertyChangedEventHandler(OnSettingsPropertyChanged);
        }

        #endregion

        #region Cmd_SelectNone

        /// <summary>
        /// Collapses the selection to a zero-length selection at its start. Any exception from
        /// Select is ignored.
        /// </summary>
        private void Cmd_SelectNone_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                __Editor.Select(__Editor.SelectionStart, 0);
            }
            catch (Exception)
            {
            }
        }


        #endregion

        #region SwitchToAlternateEditor

        private void Cmd_SwitchToAlternateEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                TextEditor.SaveProgram(true);
                int lineIndex = TextEditor.CaretPosition.Line - 1;

                var hibernator = ENIGuidedEditorControl.HibernationManager.Instance.CreateHibernation(_item, new EditorOpenArgs(EditorOpenArgs.Purpose.Default, lineIndex));
                if (hibernator != null)
                {
                    Container.Close();

                    MPSingletons.MainWindow.OpenDocumentContent(hibernator, true, false);
                }
            });
        }

        #endregion

        #region Bookmarks


        private void Cmd_ToggleBookmark_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
                __Editor.ToggleBookmark((int)e.Parameter);
            else
                __Editor.ToggleBookmark(__Editor.TextArea.Caret.Line - 1);
        }

        private void Cmd_GotoBookmarkForward_Execute(object sender, RoutedEventArgs e)
        {
            __Editor.GotoBookmark(LogicalDirection.Forward);
        }

        private void Cmd_GotoBookmarkBackward_Execute(object sender, RoutedEventArgs e)
        {
            __Editor.GotoBookmark(LogicalDirection.Backward);
        }

        private void Cmd_ClearBookmarks_Execute(object sender, RoutedEventArgs e)
        {
            // Removes every bookmark of the loaded program, not only those in view.
            __Editor.Program.Bookmarks.Clear();
        }

        #endregion

        #region Code Folding

        /// <summary>
        /// Gets a value indicating whether section collapsing is currently supported by this editor.
        /// </summary>
        public bool CodeCollapsingSupported
        {
            // True only when the editor exists, has a folding provider and has folding enabled.
            // Both the expand and collapse commands use it as their CanExecute result.
            get
            {
                return __Editor != null
                    && __Editor.FoldingProvider != null
                    && __Editor.EnableFolding;
            }
        }

        private void Cmd_ExpandAllSections_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CodeCollapsingSupported;
        }

        private void Cmd_ExpandAllSections_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The provider is checked again here, so the command does nothing if folding was
            // removed after CanExecute last ran.
            var folding = __Editor.FoldingProvider;
            if (folding != null)
                folding.ExpandAllSections();
        }

        private void Cmd_CollapseAllSections_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CodeCollapsingSupported;
        }

        private void Cmd_CollapseAllSections_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var folding = __Editor.FoldingProvider;
            if (folding != null)
                folding.CollapseAllSections();
        }

        #endregion

        #region UnComment

        /// <summary>
        /// Gets the first and last selected line and comments or uncomments that range depending on
        /// addComment. An ApplicationException is logged with a message that matches the direction;
        /// any other exception is ignored.
        /// </summary>
        private void SelectionComment_Execute(bool addComment)
        {
            try
            {
                __Editor.GetSelectedLines(true, out int line1, out int line2);

                __Editor.CommentProgramText(line1, line2, addComment);
            }
            catch (ApplicationException ex)
            {
                SharedLibrary.Logger.LogMessage(LogMessageType.Error, addComment ? SharedLibrary.Properties.Localizable.StrFailedToCommentTheText : SharedLibrary.Properties.Localizable.StrFailedToUncommentTheText, ex, LogMessageSystemInfo.None);
            }
            catch (Exception)
            {
            }
        }

        private void Cmd_SelectionComment_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionComment_Execute(true);
        }

        private void Cmd_SelectionUnComment_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionComment_Execute(false);
        }

        #endregion

        #region File Commands

        #region Cmd_Save  (ApplicationCommands.Save)

        /// <summary>
        /// Save is enabled only when the editor exists and reports IsProgramDirty, which is a
        /// different flag from the IsModified value this control exposes.
        /// </summary>
        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = __Editor != null && __Editor.IsProgramDirty;
        }

        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            __Editor.SaveProgram(true);
        }

        #endregion

        #endregion

        #region Cmd_Print

        /// <summary>
        /// Each print command reports failures through the error dialog, parented to the window
        /// that contains this control and using a message specific to the command.
        /// </summary>
        private void Cmd_Print_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                __Editor.PrintDialog();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(this), SharedLibrary.Properties.Localizable.StrPrintFailed, ex);
            }
        }

        #endregion

        #region Cmd_PrintDirect

        private void Cmd_PrintDirect_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                __Editor.PrintDirect();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(this), SharedLibrary.Properties.Localizable.StrPrintFailed, ex);
            }
        }

        #endregion

        #region Cmd_PrintPreview

        private void Cmd_PrintPreview_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                __Editor.PrintPreviewDialog();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(this), SharedLibrary.Properties.Localizable.StrPrintPreviewFailed, ex);
            }
        }

        #endregion

        #region Cmd_PrintPageSetup

        private void Cmd_PrintPageSetup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                __Editor.PageSetupDialog();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(this), SharedLibrary.Properties.Localizable.StrPageSetupFailed, ex);
            }
        }

        #endregion

        #endregion

        #region INavigator<CodeLocation> 

        /// <summary>
        /// A target belongs to this editor when its Location compares equal (==) to the editor's
        /// loaded program.
        /// </summary>
        bool INavigator<CodeLocation>.IsTarget(object container, CodeLocation target)
        {
            return __Editor != null && target.Location == __Editor.Program;
        }

        /// <summary>
        /// Navigating without a parameter means there is no source location, so navigation always
        /// proceeds.
        /// </summary>
        bool INavigator<CodeLocation>.NavigateTo(CodeLocation target)
        {
            return ((INavigator<CodeLocation>)this).NavigateTo(target, null);
        }

        bool INavigator<CodeLocation>.NavigateTo(CodeLocation target, object parameter)
        {
            CodeLocation source = parameter as CodeLocation;

            if (source == null || target.Line != source.Line || target.Location != source.Location)
            {
                Container.Activate();
                if (!_templateApplied)
                    UpdateLayout();
                __Editor.GotoPosition(new CaretPos()
                {
                    Line = target.Line,
                    Column = target.Column
                }, source);
                __Editor.SetFocus();

                return true;
            }

            return false;
        }

        #endregion

        #region Hibernation managment

        /// <summary>
        /// The hibernation holds no state: ToXml writes an empty element named ItemTypeKey, FromXml
        /// reads nothing, and both the editor and item constructors ignore their arguments. On
        /// restore, AwakeIn therefore locates the item itself.
        /// </summary>
        private class Hibernated : IHibernatedContent
        {
            public Hibernated(ENIXmlTextEditorControl editor)
            {

            }

            public Hibernated(XElement content)
            {
                (this as IHibernatedContent).FromXml(content);
            }

            public Hibernated(IItemBase item)
            {

            }

            #region IHibernatedContent Members

            public void FromXml(XElement node)
            {

            }

            public XElement ToXml()
            {
                return new XElement(ENIXmlTextEditorControl.HibernationManager.ItemTypeKey);
            }


            /// <summary>
            /// Closes the given container and returns null when the user may not edit ENI items,
            /// when no project is open or when the project has no ENI file item. If the item is
            /// already open in an editor of this type, that document is activated instead. If
            /// another editor has it open, the user is asked, with No as the default, whether to
            /// close that editor. On a failure to activate or install, the new control is detached
            /// and the exception is rethrown.
            /// </summary>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                if (!ENIFileItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit))
                {
                    container.Close();
                    return null;
                }

                IMainWindow mainWindow = MPSingletons.MainWindow;
                IController controller = MPSingletons.Controller;

                if (mainWindow.Project == null || !mainWindow.Project.IsProject)
                {
                    container.Close();
                    return null;
                }

                ENIFileItem itm = null;

                // The loop stops at the first ENI file item, so only that item is ever restored
                // into this editor.
                foreach (IProjectItem item in mainWindow.Project.Items)
                {
                    itm = item as ENIFileItem;

                    if (itm != null)
                        break;
                }

                if (itm == null)
                {
                    container.Close();
                    return null;
                }

                IDocumentContainer document = mainWindow.HasOpenedDocumentFor(itm);

                if (document != null)
                {
                    if (ENIXmlTextEditorControl.HibernationManager.Instance.IsHibernatorOf(document.Content))
                    {
                        container.Close();
                        if (activate)
                            document.Activate();

                        return null;
                    }

                    if (MPMessageBox.Show(MPMessageBox.Outlook.Emphasize,
                        mainWindow.Window,
                        string.Format(SharedLibrary.Properties.Localizable.Str_0_AlreadyOpenInAnotherEditor, "EC_ENI"),
                        string.Format(SharedLibrary.Properties.Localizable.Str_0_FileIsAlreadyOpenInAnotherEditor___, "EC_ENI", ENIXmlTextEditorControl.HibernationManager.Instance.EditorTitle),
                        Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                        Pelrorix.Windows.Controls.TaskDialogResult.No, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                    {
                        container.Close();
                        return null;
                    }

                    // The other editor is closed only after the user confirms, and before the new
                    // control is created around the same item.
                    document.Close();
                }

                // The constructor makes the control the container's content, which is why a
                // failure below needs DetachItem to release the container again.
                ENIXmlTextEditorControl ctrl = new ENIXmlTextEditorControl(itm, container);

                try
                {
                    if (activate)
                        container.Activate();
                    else
                        container.Install();
                }
                catch
                {
                    ctrl.DetachItem();
                    throw;
                }
                return ctrl;
            }

            /// <summary>
            /// Any two Hibernated instances count as a complete match, which is consistent with
            /// their carrying no state.
            /// </summary>
            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                Hibernated h = obj as Hibernated;
                return (completeMatch = (h != null) && true);
            }

            #endregion
        }


        /// <summary>
        /// IHibernationManager for managment of ENI XML editor sessions.
        /// </summary>
        public class HibernationManager : global::Jalvador.BaseLib.Singleton<ENIXmlTextEditorControl.HibernationManager>, IHibernationManager
        {
            /// <summary>
            /// The unique key to identify the content as&#160;from this editor.
            /// </summary>
            public const string ItemTypeKey = "ENI_Text";

            #region IHibernationManager Members

            public string EditorTitle
            {
                // This title also appears in the message shown when the item is already open in
                // another editor.
                get { return SharedLibrary.Properties.Localizable.StrXMLEditor; }
            }

            public ResourceKey EditorIconKey
            {
                get { return Jalvador.SharedLibrary.Themes.IconSet.ProgramXML; }
            }

            public IHibernatedContent CreateHibernation(XElement element)
            {
                return new Hibernated(element);
            }

            public IHibernatedContent CreateHibernation(IDocumentControl parameter)
            {
                // Returns null for any other control type, so only this editor's controls are
                // hibernated by this manager.
                if (!(parameter is ENIXmlTextEditorControl))
                    return null;

                return new Hibernated(parameter as ENIXmlTextEditorControl);
            }

            public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
            {
                // Returns null unless IsEditorFor accepts the item; the resulting hibernation
                // ignores the item, and AwakeIn looks it up again.
                if (!this.IsEditorFor(item))
                    return null;

                return new Hibernated(item);
            }

            public bool IsHibernatorOf(IDocumentControl doc)
            {
                return doc is ENIXmlTextEditorControl;
            }

            public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
            {
                // Never reports itself as the default editor, so this text editor opens only when
                // it is chosen explicitly, for example through the switch command.
                return false;
            }

            public bool IsEditorFor(IItemDescriptorBase item)
            {
                return item is ENIFileItemDescriptor;
            }

            public bool IsTextEditor
            {
                get { return true; }
            }

            public IDocumentContentSerializer GetSerializer()
            {
                // The serializer is a singleton keyed on ItemTypeKey, the same key as the
                // hibernation XML element.
                return global::Jalvador.BaseLib.Singleton<ENIXmlTextEditorControl.HibernationManager.Serializer>.Instance;
            }

            public IItemViewFactory ItemPreviewFactory
            {
                // No preview factory is provided for this editor.
                get { return null; }
            }

            #region Serializer

            class Serializer : DocumentContentSerializerBase
            {
                #region Construction

                /// <summary>
                /// The base serializer is given ItemTypeKey, which ties saved content to this
                /// editor type.
                /// </summary>
                public Serializer()
                    : base(ENIXmlTextEditorControl.HibernationManager.ItemTypeKey)
                {

                }

                #endregion
            }

            #endregion

            #endregion
        }

        #endregion

    }
}
