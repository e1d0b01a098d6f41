/*
 * Hosts the editor for the project's MC_CONFIG item. The constructor asks the project for a
 * configuration context, shows a fixed general page followed by one page from each statically
 * registered factory, and opens locked with the general page current. The current page lends its
 * toolbar and toolbox content to the editor. Unsaved changes are saved when the editor is locked,
 * closed, switched to the text view or prepared for a run. The active page and its content are
 * written to and read from XML through the settings object, and the nested hibernation manager
 * ties the editor to MC_CONFIGEditorHibernated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;
using static Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIGEditorHibernated;
using static Jalvador.SharedLibrary.MainWindowExtensions;
using static Jalvador.SharedLibrary.MPSingletons;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    public partial class MC_CONFIGEditor : UserControl, System.ComponentModel.INotifyPropertyChanged, IDocumentControl, IHelp, IRunnableDocumentEditor, IToolBoxContentProvider
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed, so a
        /// setter can raise its own change with a bare call.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private DocumentControlSettingsBase _settings;

        /// <summary>
        /// Back-reference to the edited item. The constructor points the item's Editor at this
        /// control, and OnContainerClosed clears it.
        /// </summary>
        Program_MC_CONFIG _mcConfig;
        /// <summary>
        /// Configuration context created by the project in the constructor. OnContainerClosed
        /// disposes it and sets it to null, after which IsModified reports false.
        /// </summary>
        private IMCConfigParameterEditor _editor;
        private IEditableObjectWithUndo _editable;
        private IDocumentContainer _container;

        /// <summary>
        /// Shared by every editor instance and read only in AddPages during construction, so a
        /// factory registered later appears only in editors opened afterwards. Registering the same
        /// factory twice makes it contribute two pages.
        /// </summary>
        private static List<IMCConfigEditorPageFactory> _factories = new List<IMCConfigEditorPageFactory>();

        public static void RegisterPageFactory(IMCConfigEditorPageFactory factory)
        {
            _factories.Add(factory);
        }

        public static void UnregisterPageFactory(IMCConfigEditorPageFactory factory)
        {
            _factories.Remove(factory);
        }

        private ObservableCollection<IMCConfigEditorPage> _pages = new ObservableCollection<IMCConfigEditorPage>();
        /// <summary>
        /// The general page always comes first, then each factory is asked for a page against the
        /// context's controller, and a null result adds nothing. Setting IsEditing to false here
        /// changes it from its initial true, which pushes the locked state to every page just
        /// added. Selecting the general page last fills the toolbar from it.
        /// </summary>
        private void AddPages()
        {
            var generalPage = new MCConfigEditorPage_General();
            generalPage.Initialize(_editor);
            _pages.Add(generalPage);

            foreach(var factory in _factories)
            {
                var page = factory.CreatePage(_editor.Controller);
                if(page != null)
                {
                    page.Initialize(_editor);
                    _pages.Add(page);
                }
            }
            IsEditing = false;
            CurrentPage = generalPage;
        }

        public IEnumerable<IMCConfigEditorPage> Pages { get { return _pages; } }

        public IMCConfigEditorPage CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                // Assigning the same page does nothing. Otherwise the old page clears its toolbar
                // items before the new one fills the toolbar, so the two pages' items never mix.
                // ToolBoxContent is also announced because it is read from the current page.
                if (_currentPage != value)
                {
                    if (_currentPage != null)
                        _currentPage.ClearToolBar(__toolbar);

                    _currentPage = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ToolBoxContent));
                    if (_currentPage != null)
                        _currentPage.FillToolBar(__toolbar);
                }
            }
        }
        private IMCConfigEditorPage _currentPage;

        /// <summary>
        /// Default element name that ToXml falls back to. It is the same name that
        /// MC_CONFIGEditorHibernated.FromXml searches for.
        /// </summary>
        public const string ACTIVE_PAGE = "ActivePage";
        private const string s_keyActivePageTitle = "Title";
        private const string s_keyActivePageContent = "Content";

        /// <summary>
        /// Keeps the handler as a delegate so that Install can register it with the host.
        /// </summary>
        private static MainWindowOpenDelegate mainWindowOpen = OnMainWindowOpen;

        public MC_CONFIGEditor(Program_MC_CONFIG mcConfig, IDocumentContainer container, IController controller)
        {
            // The serializer routes settings persistence to this control's FromXml and ToXml, so
            // the saved state is the active page rather than any settings of its own.
            var settingsSerializer = new DocumentControlSettingsSerializer((x) => FromXml(x), (n) => ToXml(n));
            _settings = new DocumentControlSettingsBase(null, settingsSerializer);

            _container = container;
            _mcConfig = mcConfig;
            _mcConfig.Editor = this;

            _container.Closing += OnContainerClosing;
            _container.Closed += OnContainerClosed;

            _editor = _mcConfig.Project.CreateConfigurationContext();
            (_editor as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += OnEditorPropertyChanged;

            _editable = _editor as IEditableObjectWithUndo;

            this.DataContext = this;
            // CanEdit must be set before AddPages. When AddPages sets IsEditing to false, the
            // setter takes its save-and-notify branch only if CanEdit is true.
            this.CanEdit = NativeProjectItemFactory._cidMCConfig.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit);

            // The XAML must be loaded before AddPages, because selecting the first page fills
            // __toolbar.
            InitializeComponent();
            AddPages();
        }

        /// <summary>
        /// Only IsModified is forwarded from the context, so bindings on this control's IsModified
        /// refresh when the context's flag changes.
        /// </summary>
        private void OnEditorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(IMCConfigParameterEditor.IsModified))
                NotifyPropertyChanged(nameof(IsModified));
        }

        /// <summary>
        /// The page whose Category equals the Title attribute becomes current, and only the first
        /// child element named Content is passed to it. For example, Title="Axes" with a Content
        /// child selects the Axes page and restores that child. A null element, an empty title or
        /// an unmatched title leaves the current page unchanged.
        /// </summary>
        private void FromXml(XElement activePageContent)
        {
            if (activePageContent != null)
            {
                var title = activePageContent.GetAttributeValueOrDefault<string>(s_keyActivePageTitle, string.Empty);

                if (!string.IsNullOrEmpty(title))
                {
                    foreach (var page in _pages)
                    {
                        if (page.Category == title)
                        {
                            this.CurrentPage = page;

                            foreach (var element in activePageContent.Elements())
                            {
                                if (element.Name == s_keyActivePageContent)
                                {
                                    page.FromXml(element);
                                    break;
                                }
                            }
                            break;   // done
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no page is selected. A null or empty name produces an ActivePage
        /// element that holds the page's Category as Title and the page's own XML under Content,
        /// which is the shape FromXml reads back.
        /// </summary>
        private XElement ToXml(string elementName)
        {
            if (this.CurrentPage == null)
                return null;

            XElement xml = new XElement(string.IsNullOrEmpty(elementName) ? ACTIVE_PAGE : elementName
                , new XAttribute(s_keyActivePageTitle, this.CurrentPage.Category)
                , this.CurrentPage.ToXml(s_keyActivePageContent));

            return xml;
        }

        public IToolBarContainer ToolBars
        {
            get { return null; }
        }

        public IDocumentControlSettings Settings
        {
            get { return _settings; }
        }

        public System.Collections.IEnumerable DataPath
        {
            get
            {
                // Yields the group and then the item, skipping nulls. With no item, the sequence
                // is empty.
                return new object[] { _mcConfig != null ? _mcConfig.Group : null, _mcConfig }.Where(p => p != null);
            }
        }

        /// <summary>
        /// A failed save is logged and swallowed, and the close is not cancelled, so the document
        /// closes even when saving throws.
        /// </summary>
        private void OnContainerClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (this.IsModified)
                    this.SaveDocument(false);
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Error, x.Message, x);
            }
        }

        private void OnContainerClosed(object sender, EventArgs e)
        {
            // Pages are given a null context before the context is disposed, so they release the
            // context before it goes away.
            foreach (var page in _pages)
                page.Initialize(null);

            // The item's back-reference is cleared only if it still points here, so a newer editor
            // that replaced this one keeps its link.
            if (_mcConfig != null && _mcConfig.Editor == this)
                _mcConfig.Editor = null;

            if (_editor != null)
            {
                _editor.Dispose();
                _editor = null;
            }
        }

        /// <summary>
        /// Registers the hibernation manager under the MC_CONFIG key and the main-window handler
        /// that hooks desktop resets.
        /// </summary>
        public static void Install(IComponentHost host)
        {
            host.InstallComponent("App.ProjectItemHibernation", "MC_CONFIG", EditorHibernationManager);
            host.InstallComponent("App.MainWindowOpen", "MainWindowHandler_MC_CONFIGEditor", mainWindowOpen);
        }

        /// <summary>
        /// Subscribes to DesktopResetting when a main window opens and removes the same handler
        /// when it closes, so the handler stays attached only while that window is open.
        /// </summary>
        static private void OnMainWindowOpen(IMainWindow mw, bool opened)
        {
            if(opened)
            {
                mw.DesktopResetting += OnDesktopReset;
            }
            else
            {
                mw.DesktopResetting -= OnDesktopReset;            
            }
        }

        /// <summary>
        /// Acts only when the reset covers tool settings, and then resets the toolbox of each open
        /// document whose content is an MC_CONFIG editor.
        /// </summary>
        static private void OnDesktopReset(object sender, DesktopResetEventArgs e)
        {
            if(e.ResetToolSettings)
            {
                var mw = sender as IMainWindow;
                if(mw != null)
                {
                    foreach(var doc in mw.OpenDocuments)
                    {
                        if(doc.Content is MC_CONFIGEditor)
                        {
                            (doc.Content as MC_CONFIGEditor).ResetToolBox();
                        }
                    }            
                }              
            }
        }

        /// <summary>
        /// All callers share one manager through the singleton.
        /// </summary>
        public static IHibernationManager EditorHibernationManager { get { return Singleton<HibernationManager>.Instance; } }

        private class HibernationManager : IHibernationManager
        {
            public string EditorTitle
            {
                get { return StringTable.StrMCConfigEditor; }
            }

            public System.Windows.ResourceKey EditorIconKey
            {
                get { return IconSet.EditGridMode; }
            }

            /// <summary>
            /// Rebuilds the hibernated state from saved XML, such as a stored desktop layout.
            /// </summary>
            public IHibernatedContent CreateHibernation(XElement element)
            {
                return new MC_CONFIGEditorHibernated(element);
            }

            /// <summary>
            /// Captures a live editor's active-page state. Any other document control yields null.
            /// </summary>
            public IHibernatedContent CreateHibernation(IDocumentControl item)
            {
                if (!IsHibernatorOf(item))
                    return null;

                return new MC_CONFIGEditorHibernated(item as MC_CONFIGEditor);
            }

            /// <summary>
            /// Creates an empty state for the MC_CONFIG item descriptor. Waking it applies no saved
            /// page, so the editor keeps the general page.
            /// </summary>
            public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
            {
                if (!this.IsEditorFor(item))
                    return null;

                return new MC_CONFIGEditorHibernated();
            }

            public bool IsHibernatorOf(IDocumentControl doc)
            {
                return doc is MC_CONFIGEditor;
            }

            public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
            {
                return this.IsEditorFor(item);
            }

            public bool IsEditorFor(IItemDescriptorBase item)
            {
                return item is NativeProjectItemFactory.MCConfigItemDescriptor;
            }

            public bool IsTextEditor
            {
                get
                {
                    return false;
                }
            }

            public IDocumentContentSerializer GetSerializer()
            {
                // Keyed with MC_CONFIG_KEY, which is also the root element name that
                // MC_CONFIGEditorHibernated.ToXml writes.
                return new DocumentContentSerializerBase(MC_CONFIGEditorHibernated.MC_CONFIG_KEY);
            }

            public IItemViewFactory ItemPreviewFactory
            {
                get
                {
                    return null;
                }
            }
        }

        #region IDocumentControl Members

        public IDocumentContainer Container
        {
            get { return _container; }
        }

        public string HelpKeyword
        {
            get { return "MotionPerfect/MC_CONFIG_Editor"; }
        }

        public System.Windows.IInputElement DefaultFocusedElement
        {
            get
            {
                // Initial focus goes to the toolbar that the current page fills.
                return __toolbar;
            }
        }

        /// <summary>
        /// Always returns true. Any failure in Save surfaces as an exception, which the closing
        /// handler and the commands catch and log.
        /// </summary>
        public bool SaveDocument(bool messageOnError)
        {
            _editor.Save();
            return true;
        }

        public bool IsModified
        {
            get
            {
                return _editor != null ? _editor.IsModified : false;
            }
        }

        /// <summary>
        /// Locked is simply the opposite of edit mode.
        /// </summary>
        public bool IsLocked { get { return !IsEditing; } }

        public bool IsIncludedByRunningProgram { get { return false; } }

        public IProjectItem Document { get { return _mcConfig; } }

        public int Process
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// An unmodified document is ready at once. Otherwise it is saved and then transferred to
        /// the controller with a build check, inside RunTryCatchBlock, whose result is returned. A
        /// failed transfer is only logged as a warning inside the block, using the controller's
        /// error text or a formatted fallback.
        /// </summary>
        public bool PrepareForRun(bool messageOnError)
        {
            if (IsModified)
            {
                if (SaveDocument(messageOnError) == false)
                    return false;

                return MPSingletons.MainWindow.RunTryCatchBlock(delegate ()
                {
                    var context = new TransferToControllerContext(TransferToControllerFlags.CheckForBuild);
                    if (!_editor.Controller.TransferToController(_mcConfig, context))
                    {
                        Logger.LogMessage(LogMessageType.Warning, context.error?.ErrorString ?? string.Format(Localizable.StrFailedToTransfer_0_ToController, _mcConfig.ItemName));
                        return;
                    }
                }, messageOnError);

            }
            else
            {
                return true;
            }
        }

        #region Command Management


        // this is only used when the app is binding the commandbindings of the ribbon window
        // it has to do with a workaround for the floating toolwindows does not have a way to directly connect the ribbon command bindings
        public static readonly RoutedUICommand Cmd_Save = new RoutedUICommand(NativeProjectItemFactory._cidMCConfig.FriendlyName, "Cmd_Save", typeof(MC_CONFIGEditor));

        /// <summary>
        /// Save is enabled exactly while the context reports unsaved changes.
        /// </summary>
        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsModified;
        }

        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SaveDocument(false);
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Error, x.Message, x);
            }
        }

        public static readonly RoutedCommand Cmd_SwitchToText = new RoutedCommand("SwitchToText", typeof(MC_CONFIGEditor));

        /// <summary>
        /// Saves first, because closing the container disposes the context. The item and container
        /// are held in locals, the container is closed and removed, and the text editor is opened
        /// in a posted dispatcher action, so it runs after the close has finished. It opens through
        /// the text editor's hibernation manager and shows only if a hibernation is created.
        /// </summary>
        private void Cmd_SwitchToText_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (IsModified)
                    SaveDocument(false);

                var item = _mcConfig as IItemBase;
                var container = this.Container;
                container.Close();
                MainWindow.Instance.DocumentContainers.Remove(container);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWindow.Instance.RunTryCatchBlock(() =>
                    {
                        var hibernation = ProgramEditorControl.TextEditorHibernationManager.CreateHibernation(item, null);
                        if (hibernation != null)
                            MainWindow.Instance.OpenDocumentContent(hibernation as IHibernatedContent, true);
                    });
                }));
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Error, x.Message, x);
            }
        }

        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            // When editing is allowed, leaving edit mode saves pending changes first and logs any
            // failure. When editing is not allowed, a request can only switch edit mode off. For
            // example, with CanEdit false, setting true while already false changes nothing. In
            // both cases, once the value differs, every page receives the resulting flag.
            private set
            {
                if (_isEditing != value)
                {
                    if (this.CanEdit)
                    {
                        if (!value)
                        {
                            try
                            {
                                if (IsModified)
                                    SaveDocument(false);
                            }
                            catch (Exception x)
                            {
                                Logger.LogMessage(LogMessageType.Error, x.Message, x);
                            }
                        }

                        _isEditing = value;
                        NotifyPropertyChanged(nameof(IsEditing));
                        NotifyPropertyChanged(nameof(IsLocked));
                        NotifyPropertyChanged(nameof(ShowEditingHint));
                    }
                    else if (_isEditing)
                    {
                        _isEditing = false;
                        NotifyPropertyChanged(nameof(IsEditing));
                        NotifyPropertyChanged(nameof(IsLocked));
                        NotifyPropertyChanged(nameof(ShowEditingHint));
                    }

                    foreach (var page in _pages)
                        page.IsEditing = _isEditing;
                }
            }
        }

        /// <summary>
        /// Changing CanEdit does not alter IsEditing. It only updates whether the hint to enable
        /// editing is shown.
        /// </summary>
        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                if (_canEdit != value)
                {
                    _canEdit = value;
                    NotifyPropertyChanged(nameof(CanEdit));
                    NotifyPropertyChanged(nameof(ShowEditingHint));
                }
            }
        }
        /// <summary>
        /// Starts as true so that AddPages' switch to false counts as a change and reaches the
        /// pages.
        /// </summary>
        private bool _isEditing = true;
        private bool _canEdit = true;

        public bool ShowEditingHint
        {
            // The hint shows only when the user may edit but the editor is locked.
            // OnEnableEditingClick is the way out of that state.
            get { return CanEdit && !IsEditing; }
        }
        private void Cmd_Edit_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IsEditing = !IsEditing;
        }

        public static readonly RoutedCommand Cmd_Edit = new RoutedCommand("Edit", typeof(MC_CONFIGEditor));


        public static readonly RoutedUICommand Cmd_Undo = new RoutedUICommand("Undo_Cmd", "Undo_Cmd", typeof(MC_CONFIGEditor));

        /// <summary>
        /// Marking the event handled keeps undo and redo from routing on to outer handlers.
        /// </summary>
        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editable.CanUndo;
            e.Handled = true;
        }

        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editable.ExecuteUndo();
            e.Handled = true;
        }

        public static readonly RoutedUICommand Cmd_Redo = new RoutedUICommand("Redo_Cmd", "Redo_Cmd", typeof(MC_CONFIGEditor));

        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editable.CanRedo;
            e.Handled = true;
        }

        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editable.ExecuteRedo();
            e.Handled = true;
        }

        #endregion


        #endregion

        /// <summary>
        /// Comes from the current page when it implements IToolBoxContentProvider, and is null
        /// otherwise. The CurrentPage setter announces changes to it.
        /// </summary>
        public UIElement ToolBoxContent
        {
            get
            {
                if (CurrentPage == null || !(CurrentPage is IToolBoxContentProvider))
                    return null;

                return (CurrentPage as IToolBoxContentProvider).ToolBoxContent;
            }
        }

        public string ToolBoxId
        {
            get { return "MC_CONFIG_Editor"; }
        }

        /// <summary>
        /// Only pages that implement IToolBoxContentProvider are reset. Other pages are skipped.
        /// </summary>
        public void ResetToolBox()
        {
            foreach (var doc in this.Pages)
            {
                if (doc is IToolBoxContentProvider)
                    (doc as IToolBoxContentProvider).ResetToolBox();
            }
        }

        private void OnEnableEditingClick(object sender, RoutedEventArgs e)
        {
            IsEditing = true;
        }
    }
}
