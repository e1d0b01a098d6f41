/*
 * Hosts the editor for one HMI page. It wraps an HMIEditor control, loads the page from its
 * design's TGD data, runs compatibility checks before showing it, and writes the page back to its
 * file. Routed commands from toolbars and keys reach handlers that forward to the editor's
 * selection operations. The nested QuickFindReplace walks the page's TGD tree with an iterator,
 * while the Replace* methods follow a search path node by node through components, properties,
 * events, styles and variables. Thread-static popups are replaced on each open and can be opened
 * later through the dispatcher. Hibernated keeps page and design names so the host can recreate
 * the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner.ComponentLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.ToolBox;
using static Jalvador.SharedLibrary.ToolsRegistry;
using Jalvador.TGDLib;
using Jalvador.Themes;
using Localizable = Jalvador.SharedLibrary.Properties.Localizable;
using Point = System.Windows.Point;
using SearchPath = Jalvador.TGDLib.SearchPath;
using INameChangeDependant = Jalvador.TGDLib.INameChangeDependant;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class PageEditor : UserControl, IPrintContentCreator, IDocumentControl, IHelp, IActiveElementProviderWithValidator, IActiveElementProvider, IToolBoxContentProvider, IDocumentEditor, IPropertyGridDescriptorsProvider, IDisposable, IControlContext, INotifyPropertyChanged, IFindReplaceTextProvider, INameChangeDependant
    {
        #region STATIC ATTRIBUTES

        
        /// <summary>
        /// Names captured by ActivateSearch from SelectedNames. That getter is an iterator, so this
        /// field does not hold a copy. Each enumeration re-reads the current selection, and the
        /// find filters see the selection as it is when they run, not as it was at activation.
        /// </summary>
        private IEnumerable<string> _searchScope;
        /// <summary>
        /// Created in the constructor with a back reference to this editor. OnDispose detaches it
        /// from this field first and then disposes it, so later find calls no longer reach it.
        /// </summary>
        private QuickFindReplace _quickFindReplace = null; // QuickFind replace context information

        /// <summary>
        /// ThreadStatic gives each UI thread its own slot. OpenStyleEditorPopupInternal
        /// force-closes and replaces the current instance. Its Closed handler clears the slot only
        /// if the slot still holds that same popup, so a newer popup is never wiped by an older one
        /// closing.
        /// </summary>
        [ThreadStatic]
        private static StyleEditorPopup s_StyleEditorPopup = null;
        /// <summary>
        /// Per-thread slot for the library image browser, with the same replace-on-open and
        /// clear-on-own-close rule as the style editor popup.
        /// </summary>
        [ThreadStatic]
        private static SelectLibraryImageEditorPopup s_LibraryImageBrowserPopup = null;
        /// <summary>
        /// Per-thread slot for the image selection popup. It is replaced on every open and cleared
        /// only when the current instance closes.
        /// </summary>
        [ThreadStatic]
        private static SelectImageEditorPopup s_selectImageEditorPopup = null;
        /// <summary>
        /// Per-thread slot for the character insertion popup, managed like the other popup slots.
        /// </summary>
        [ThreadStatic]
        private static SelectCharacterEditorPopup s_selectCharEditorPopup = null;
        /// <summary>
        /// Per-thread slot for the key hooks popup, managed like the other popup slots.
        /// </summary>
        [ThreadStatic]
        private static KeyHooksPopup s_KeyHooksPopup = null;

        /// <summary>
        /// Static command objects for the alignment and sizing handlers below. Being static, one
        /// instance serves every editor, and the routed event reaches whichever editor handles it.
        /// </summary>
        public static RoutedUICommand Cmd_AlignLefts = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignRights = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignTops = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignBottoms = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignMiddles = new RoutedUICommand();
        public static RoutedUICommand Cmd_AlignCenters = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameWidth = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameHeight = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameSize = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameHSpacing = new RoutedUICommand();
        public static RoutedUICommand Cmd_SameVSpacing = new RoutedUICommand();

        /// <summary>
        /// MissingBaseStylesCheck executes this command with the parameter 2 on this editor when
        /// the user chooses to edit styles.
        /// </summary>
        public static RoutedUICommand Cmd_PageTools = new RoutedUICommand();

        /// <summary>
        /// Cmd_BringToFront_Execute and Cmd_SendToBack_Execute read a parameter of "1" as a single
        /// step. Any other parameter moves the selection all the way to the front or back.
        /// </summary>
        public static RoutedUICommand Cmd_BringToFront = new RoutedUICommand();
        public static RoutedUICommand Cmd_SendToBack = new RoutedUICommand();

        /// <summary>
        /// Handled by Cmd_OpenStyleManager_Execute, which reapplies all styles when the dialog
        /// returns true.
        /// </summary>
        public static RoutedUICommand Cmd_OpenStyleManager = new RoutedUICommand();

        /// <summary>
        /// Toggles the page size test mode. A second execution while that mode is active ends it.
        /// </summary>
        public static RoutedUICommand Cmd_PageSizeTest = new RoutedUICommand();

        /// <summary>
        /// The parameter may carry the target library category. When it is missing, the user is
        /// asked for a category name.
        /// </summary>
        public static RoutedUICommand Cmd_AddToCustomComponentLibrary = new RoutedUICommand();
        public static RoutedUICommand Cmd_GroupSelected = new RoutedUICommand();
        public static RoutedUICommand Cmd_UnGroupSelected = new RoutedUICommand();
        public static RoutedUICommand Cmd_HideForEditing = new RoutedUICommand();


        #endregion

        /// <summary>
        /// Counts successful passes through the creation step. The first editor loads with a delay
        /// of 0 passed to CancelableOperation.ExecuteInUIContext, and every later one with 500. It
        /// is a plain static field, shared by all threads.
        /// </summary>
        private static int s_instancesCreated = 0;

        /// <summary>
        /// Ticks of the page file's last write time, taken after each successful SaveDocument.
        /// LoadChangesFromFile compares the file's current time against it to decide whether to
        /// resync.
        /// </summary>
        private long _timeWrite;
        /// <summary>
        /// Set through the Design property, which PageItem's setter derives from the page item.
        /// </summary>
        private DesignItem _design;
        /// <summary>
        /// Backing field for PageItem. Its setter also updates Design and Server.
        /// </summary>
        private PageItem _pageItem;
        
        /// <summary>
        /// Gets the list of terms used for search and replace.
        /// </summary>
        public IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes { get; } = 
            SharedLibrary.TextEditing.EditorFindReplaceScopeEntryCollection.AllScopes;

        /// <summary>
        /// Gets the list of terms used for search and replace.
        /// </summary>
        public IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; } =
            SharedLibrary.TextEditing.FindReplaceContentScopeEntryCollection.AllScopesCode;

        /// <summary>
        /// Gets the new line string appropriate for the platform.
        /// </summary>
        public string NewLineSeparator { get; } = Environment.NewLine;

        
        /// <summary>
        /// The constructor is private; editors are built in CreateFromHibernation. It subscribes to
        /// the global settings and main-window events that container_Closed later removes, then
        /// wires up the editor control created by InitializeComponent.
        /// </summary>
        private PageEditor()
        {
            // The settings object is a static singleton. This subscription keeps the editor
            // reachable until container_Closed removes it.
            Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;

            // Both main-window handlers only clear the find/replace status text when the tool or
            // the active document changes away from this editor.
            MPSingletons.MainWindow.ToolsRegistry.ToolUnregistered += OnToolsRegistryToolUnregistered;
            MPSingletons.MainWindow.ActiveDocumentChanged += OnMainWindowActiveDocumentChanged;

            // Focusable with no focus visual, so the editor can take keyboard focus for its
            // command bindings without a focus rectangle being drawn.
            this.Focusable = true;
            this.FocusVisualStyle = null;

            // Creates the named parts, including _editorControl, __ScaleCombo and
            // __FindReplaceMessage. Everything below depends on them.
            InitializeComponent();
            // Needs the combo box created by InitializeComponent. It zeroes the margin of the
            // combo's editable text box.
            ScaleCombo_FixTextMargin();

            // Initialize Validator
            _editorControl.Validator = new PageValidatorInEditorContext(this);


            // The skin id and the property value service are set before any page is loaded into
            // the control.
            _editorControl.SkinId = SkinService.Instance.SkinId;
            _editorControl.PropertyValueService = HMIPropertyValueThroughDescriptor.Instance;

            // Loaded carries two handlers: OnEditorLoaded turns on undo collection, and
            // OnPage_Loaded fills the toolbox from the design's compatibility.
            _editorControl.Loaded += OnEditorLoaded;
            // Each control host added to the page is registered with the editor's TGT filter.
            _editorControl.ControlHostAdded += OnControlAddedToPage;
            _editorControl.Loaded += OnPage_Loaded;
            _editorControl.Environment = this;
            
            // Initial values are copied from the settings. OnSettingsPropertyChanged keeps them in
            // step when the settings change later.
            _editorControl.GridStep = (int)Properties.Settings.Default.EditorGridSize;
            _editorControl.IsHoverControlEffectEnabled = Properties.Settings.Default.EditorHoverEffect;
            _editorControl.UseGrid = Properties.Settings.Default.IsEditorGridOn;
            _editorControl.UseObjectSnap = Properties.Settings.Default.IsEditorSnapToObjectOn;

            // Edit mode end and selection changes both schedule a single coalesced requery of
            // command states.
            _editorControl.EditModeFinished += OnEditModeFinished;
            _editorControl.Selection.SelectionChanged += OnSelectionChanged;
            _editorControl.PropertyChanged += OnEditorControl_PropertyChanged;
            _editorControl.GotFocus += OnEditorControlGotFocus;
            _editorControl.LostFocus += OnEditorControlLostFocus;
            _editorControl.MouseDown += OnEditorControlMouseDown;
            _editorControl.CloseContextMenu += OnCloseContextMenu;
            _editorControl.DisplayContextMenu += OnDisplayContextMenu;
            // ActiveElementChanged is a forwarding event whose add accessor subscribes on
            // _editorControl. It can only be wired after InitializeComponent has created that
            // control.
            ActiveElementChanged += OnActiveElementChanged;

            // One find/replace context per editor, holding the search iterator between FindNext
            // and ReplaceNext calls.
            _quickFindReplace = new QuickFindReplace(this);
            // The selector installs itself as __FindReplaceMessage's ContentTemplateSelector in
            // its constructor, so the new object does not need to be stored.
            new FindReplaceResultTemplateSelector(this);

            // The sender is used as the placement target of the selection list popup. A sender
            // that is not a UIElement places the popup on this editor.
            _editorControl.OpenHiddenContentManager += (s, e) => OpenSelectionListPopup(s);
        }

        /// <summary>
        /// Activates the current editor
        /// </summary>
        public void Activate()
        {
            // Does nothing while the editor has no container, for example during construction or
            // after disposal.
            _container?.Activate();
        }
        /// <summary>
        /// Asks the main window to open the page through a Hibernated record built from the page
        /// and design names. If the returned control is a UIElement, it is enabled only when the
        /// design item descriptor has the CanHaveChildren capability.
        /// </summary>
        internal static IDocumentControl RequestOpenEditor(IMainWindow mw, PageItem pi, bool activate)
        {
            var ed_old = new Hibernated(pi.Page.Name, pi.Design.ItemName);
            var ed = mw.OpenDocumentContent(ed_old, activate);
            UIElement uie = ed as UIElement;
            if (uie != null)
                uie.IsEnabled = HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.CanHaveChildren);
            return ed;
        }

        /// <summary>
        /// The container that hosts this editor. OnDispose nulls it, so it is null after disposal.
        /// </summary>
        public IDocumentContainer Container => _container;
        IDocumentContainer _container = null;

        /// <summary>
        /// Unloading is skipped when the editor control is missing.
        /// </summary>
        private void UnloadPage()
        {
            _editorControl?.UnloadPage();
        }
        /// <summary>
        /// Sets PageItem first, because its setter fills Design and Server, and Server is passed on
        /// to the editor's LoadPage. Unrecognized TGD entries are reported through the callback
        /// below, which can abort the load.
        /// </summary>
        void LoadPage(PageItem page)
        {
            PageItem = page;

            // The callback receives one tuple per unrecognized entry. It lists them in a TextBlock
            // and lets the user continue or cancel.
            _editorControl.LoadPage(page.Page, Server, page.Design.PrivateTGT,
                new HMIEditor.TGDIssueLoadCallback((TGDData tgd, List<Tuple<string, XmlNodeType, string>> issueList) =>
            {
                // One line per issue, in the form Item3, then an arrow, then the bold Item1, then
                // a tab and the node type Item2 in a dimmed brush.
                var descrTB = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };

                descrTB.Inlines.Add(Properties.Localizable.StrUnrecognized_);
                descrTB.Inlines.Add(new LineBreak());
                foreach (var issue in issueList)
                {
                    descrTB.Inlines.Add(new Run(string.Format("{0}->", issue.Item3)));
                    descrTB.Inlines.Add(new Run(issue.Item1) { FontWeight = System.Windows.FontWeights.DemiBold });
                    descrTB.Inlines.Add(new Run(string.Format("\t{0}", issue.Item2)){ Foreground = SystemColors.ControlDarkBrush });
                    descrTB.Inlines.Add(new LineBreak());
                }

                // Cancel is the default button, so dismissing the dialog stops loading the page.
                var res = MPMessageBox.Show(MPMessageBox.Outlook.Default, Window.GetWindow(this), Properties.Localizable.StrUnrecognizedContent, Properties.Localizable.MsgUnknownTGDData, descrTB, null, TaskDialogIcon.Stop,
                    new string[] { Localizable.StrContinueAnyway, Localizable.StrCancel }, TaskDialogResult.Cancel, true);
                if (res == TaskDialogResult.Cancel)
                {
                    // The exception escapes the callback and aborts loading. In
                    // CreateFromHibernation the outer catch restores the container and reports the
                    // error only when it does not count as a cancel.
                    throw new OperationCanceledException(Properties.Localizable.StrUnrecognizedContent);
                }
            }));
        }

        /// <summary>
        /// Resolves the design and page by name, rejects content newer than this designer and pages
        /// that are already open, builds and loads the editor inside a cancelable UI operation, and
        /// runs the compatibility checks. Only then does it install the editor into the container
        /// and validate the page. Any failure restores the container's previous content and returns
        /// null.
        /// </summary>
        internal static PageEditor CreateFromHibernation(IDocumentContainer container, Hibernated h, bool activate)
        {
            // A null record or an empty page name is a caller error and throws. A missing root,
            // design or page returns null.
            if (h == null)
                throw new ArgumentNullException(nameof(h));

            if (string.IsNullOrEmpty(h.PageName))
                throw new ArgumentException(Properties.Localizable.StrPageNameNotInitialized, "h.PageName");

            // Returns null when no HMI root can be obtained for the project.
            var root = RootItem.GetOrCreate(container.MainWindow.Project);
            if (root == null) return null;

            // When no design has the stored name, this falls back to the first design that owns a
            // page with the stored page name.
            var design = root.FindDesignByName(h.DesignName);
            if (design == null)
            {
                // if design not found based on name - try to find page with other name
                // for backward compatibility
                design = root.Designs.FirstOrDefault(x => x.Pages.Any(p => p.ItemName == h.PageName));
                if (design == null)
                    return null; // design with design name not found, page name also not found - not found page
            }

            // A design found with no page of that name also yields null.
            var page = design.FindPageByName(h.PageName);
            if (page == null) return null;


            var _mtw = container.MainWindow;

            
            // The design's compatibility is compared with the designer client limit. A Greater
            // result means the content needs a newer client, so a message names both versions and
            // nothing opens.
            ClientUpdates.Update limit = ClientUpdates.UniplayClientForDesigner;
            if (VersionCheck.Compare(design.Compatibility, limit._version, 2) == VersionCheck.VersionCompare.Greater)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Default, _mtw.Window, Properties.Localizable.StrIncompatibleVersion, string.Format(Properties.Localizable.ErrContentOfGreaterVersion, VersionCheck.FormatSmart(design.Compatibility), VersionCheck.FormatSmart(limit._version)), true);
                return null;
            }


            // An editor already open for this page is activated if asked. Null is returned so that
            // no second editor is created.
            var e = _mtw.HasOpenedDocumentFor(page);
            if (e != null)
            {
                if (activate) e.Activate();
                return null;
            }

            IDocumentContainer c = container;
            PageEditor pe = null;

            // The container's previous content and data context are kept so the catch block can
            // put them back on failure.
            var oldControl   = c.Content;
            var oldDataContext = c.DataContext;

            try
            {
                try
                {
                    // Builds the editor while showing a progress message. The delay argument is 0
                    // for the first instance and 500 afterwards, and a
                    // CancelableOperationException from this call is swallowed.
                    CancelableOperation.ExecuteInUIContext((oc) =>
                    {
                        CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.StrLoadingDesigner_0___, page.DisplayName));
                        CancelableOperation.UpdateUI();

                        pe = new PageEditor();
                        // The container is assigned before LoadPage. The Server setter that
                        // LoadPage triggers through PageItem then registers this container in the
                        // root's OpenedDocuments.
                        pe._container = container;

                        pe.LoadPage(page);
                    }, s_instancesCreated == 0 ? 0 : 500);
                }
                catch (CancelableOperationException) { }
                // Counted before the compatibility checks, so an editor rejected by them still
                // switches later loads to the 500 delay.
                s_instancesCreated++;

                // Installation shall be here in order to avoid asynchronous access to page data

                if (!pe.CompatibilityCheck(container.MainWindow))
                {
                    // A rejected check unloads the page and disposes the editor before the
                    // container's content is changed, so the container keeps what it had.
                    pe._editorControl.UnloadPage();
                    pe.Dispose();
                    return null;
                }

                // The data context is set to the page model before the editor becomes the
                // container's content.
                c.DataContext = page.Page;
                c.Content = pe;

                // Activate brings the container forward. Install only adds it.
                if (activate) c.Activate();
                else c.Install();


                try
                {
                    // Validation errors are shown to the user but do not stop the editor from
                    // opening.
                    page.Validate(false);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(_mtw.Window, Properties.Localizable.StrError, ex);
                }
            }
            catch (Exception ex)
            {
                // Failure path: the container gets its previous content back, a partly built
                // editor is disposed, and cancellations stay silent.
                ex.IsCancel();

                c.Content = oldControl;
                c.DataContext = oldDataContext;
                if (pe != null)
                    pe.Dispose();

                // Only failures that are not cancellations are reported.
                if (!ex.IsCancel())
                {
                    MPErrorReport.ReportError(_mtw.Window, Properties.Localizable.MsgEditorFailedToLoad, ex);
                }
                return null;
            }

            // check if container is still the same
            return (c == container) ? pe : null;
        }
        /// <summary>
        /// Collects, for every host on the page, the style items whose base style cannot be found.
        /// If there are any, it shows a dialog and acts on the choice. Continue keeps the styles.
        /// RemoveAndContinue clears their base styles and marks the page modified. EditStyles opens
        /// the page tools later. Any other result returns false, and the editor is not opened.
        /// </summary>
        private bool MissingBaseStylesCheck(IMainWindow uiParent)
        {
            List<BaseStyleNotFoundWarning.BaseStyleMissingIssue> issues = new List<BaseStyleNotFoundWarning.BaseStyleMissingIssue>();
            // One style manager serves the whole walk, so ApplyToTargets after RemoveAndContinue
            // writes back the items it created here.
            StyleManagerControl.StyleManager sm = new StyleManagerControl.StyleManager(this);
            foreach (var h in GetAllHosts)
            {
                // GetOrCreate returns the style items for one host. Each item checks its own base
                // style before its validity is read.
                var sis = sm.GetOrCreate(h);
                foreach (StyleManagerControl.StyleItem item in sis)
                {
                    item.ValidateBaseStyle();
                    if (!item.IsBaseStyleValid)
                    {
                        // Each issue keeps the style item as its data context, so
                        // RemoveAndContinue can clear that item's base style.
                        issues.Add(new BaseStyleNotFoundWarning.BaseStyleMissingIssue(item.BaseStyle, item.Name, h.ContentName, item));
                    }
                }
            }

            if (issues.Count > 0)
            {
                BaseStyleNotFoundWarning bsnfw = new BaseStyleNotFoundWarning(issues);

                // InitializeHandlers connects the warning content to the dialog window so the
                // user's choice can be recorded in bsnfw.Result before the dialog returns.
                MPMessageBox.Show(uiParent.Window, d =>
                {
                    d.outlook = MPMessageBox.Outlook.Default;
                    d.header = Properties.Localizable.StrMissingBaseStyles;
                    d.content = bsnfw;
                    d.button = TaskDialogButton.OK;

                    bsnfw.InitializeHandlers(d.dlg.TaskDialogWindow);
                });

                switch (bsnfw.Result)
                {
                    case BaseStyleNotFoundWarning.UserChoice.Continue:
                        break;
                    // Clearing base styles only changes the items. ApplyToTargets writes them
                    // back, ReApplyAllStyles redraws the hosts, and the modified flag makes the
                    // change savable.
                    case BaseStyleNotFoundWarning.UserChoice.RemoveAndContinue:
                        foreach (var issue in issues)
                        {
                            if (issue.DataContext is StyleManagerControl.StyleItem si)
                            {
                                si.BaseStyle = null;
                            }
                        }
                        sm.ApplyToTargets();
                        _editorControl.ReApplyAllStyles();
                        _editorControl.IsPageModified = true;
                        break;
                    case BaseStyleNotFoundWarning.UserChoice.EditStyles:
                        // This runs at ApplicationIdle, which is after CreateFromHibernation has
                        // installed the editor in its container. Exceptions from the command are
                        // only logged.
                        Dispatcher.BeginInvoke(new Action(()=>
                        {
                            try
                            {
                                Cmd_PageTools.Execute(2, this);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                            }
                        }), DispatcherPriority.ApplicationIdle);
                        
                        break;
                    default:
                        return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Returns true when no host holds unrecognized content. Otherwise the user either resolves
        /// the content, which marks the page modified when at least one element was converted, or
        /// declines, which returns false and keeps the editor from opening.
        /// </summary>
        private bool UnrecognizedContentCheck(IMainWindow uiParent)
        {
            if (_editorControl.HostsOfUnrecognizedContent.Any())
            {
                // The converter works on this editor's page and is passed to the dialog content,
                // so Resolve converts what the dialog listed.
                TGDConverter tgdc = new TGDConverter(this);
                
                UnhandledHMIElements unhElements = new UnhandledHMIElements(tgdc);

                MPMessageBox.Show(uiParent.Window, d =>
                {
                    d.outlook = MPMessageBox.Outlook.Default;
                    d.header = Properties.Localizable.StrIncompatibilityDetected;
                    d.content = unhElements;
                    d.button = TaskDialogButton.OK;

                    unhElements.InitializeHandlers(d.dlg.TaskDialogWindow);
                });

                if (unhElements.Result == UnhandledHMIElements.UserChoice.ResolveAndContinue)
                {
                    // Resolve returns a count. Zero leaves the page unmodified even though the
                    // user chose to resolve.
                    if (tgdc.Resolve() > 0)
                        _editorControl.IsPageModified = true;
                }
                else
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Unrecognized content is checked before missing base styles. A false from either check
        /// stops the editor from opening, and the second check is then skipped.
        /// </summary>
        private bool CompatibilityCheck(IMainWindow uiParent)
        {
            // 1. Check if all containted controls are known to the Designer
            if (!UnrecognizedContentCheck(uiParent))
                return false;

            // 2. check issues in styles
            if (!MissingBaseStylesCheck(uiParent))
                return false;

            return true;
        }

        #region Operator Tool Box Actions

        #region Multiple component selection validators

        /// <summary>
        /// Undo and redo are available only when the editor control exists and reports something to
        /// undo or redo.
        /// </summary>
        private void Cmd_EditUndo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editorControl != null && _editorControl.CanUndo;
        }
        private void Cmd_EditUndo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Undo();
            e.Handled = true;
        }
        private void Cmd_EditRedo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editorControl != null && _editorControl.CanRedo;
        }
        private void Cmd_EditRedo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Redo();
            e.Handled = true;
        }

        /// <summary>
        /// Single Selection validator.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event parameters</param>
        public void Cmd_IfSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled with at least one selected control. The two validators below need more than
            // one and more than two.
            e.CanExecute = _editorControl != null && _editorControl.Selection.ControlsCount > 0;
        }

        /// <summary>
        /// At least multiple selection validator.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event parameters</param>
        private void Cmd_IfSelection2_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Two or more selected controls, as aligning or sizing one control to another
            // requires.
            e.CanExecute = _editorControl != null && _editorControl.Selection.ControlsCount > 1;
        }
        /// <summary>
        /// At least, three selected controls validator.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event parameters</param>
        private void Cmd_IfSelection3_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Three or more selected controls, enough for the spacing between them to be evened
            // out.
            e.CanExecute = _editorControl != null && _editorControl.Selection.ControlsCount > 2;
        }
        #endregion

        /// <summary>
        /// Unlike the selection handlers further down, the align and size handlers call
        /// _editorControl without a null check.
        /// </summary>
        private void Cmd_AlignLefts_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_AlignToLeft();
            e.Handled = true;
        }

        private void Cmd_AlignRights_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_AlignToRight();
            e.Handled = true;
        }

        private void Cmd_AlignTops_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_AlignToTop();
            e.Handled = true;
        }

        private void Cmd_AlignBottoms_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_AlignToBottom();
            e.Handled = true;
        }
        private void Cmd_AlignMiddles_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_AlignMiddles();
            e.Handled = true;
        }
        private void Cmd_AlignCenters_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_AlignCenters();
            e.Handled = true;
        }
        private void Cmd_SameWidth_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_SameWidth();
            e.Handled = true;
        }
        private void Cmd_SameHeight_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_SameHeight();
            e.Handled = true;
        }
        private void Cmd_SameSize_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_SameSize();
            e.Handled = true;
        }
        private void Cmd_SameHSpacing_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_SameHorizontalSpacing();
            e.Handled = true;
        }
        private void Cmd_SameVSpacing_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _editorControl.Selected_SameVerticalSpacing();
            e.Handled = true;
        }
        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editorControl != null && _editorControl.CanCopy();
        }

        /// <summary>
        /// A clipboard failure is shown to the user. The command is still marked handled.
        /// </summary>
        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                _editorControl.CopySelectedToClipboard();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrCannotCopyDataToTheClipboard, ex);
            }
            e.Handled = true;
        }
        private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editorControl != null && _editorControl.CanCut();
        }
        /// <summary>
        /// Cut reports failures with the same message as copy.
        /// </summary>
        private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                _editorControl.CutSelectedToClipboard();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrCannotCopyDataToTheClipboard, ex);
            }
            e.Handled = true;
        }
        private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editorControl != null && _editorControl.CanPaste();
        }
        private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The paste goes through the page validator, so pasted content is checked in this
            // page's context.
            _editorControl.PasteFromClipboard(Validator);
            e.Handled = true;
        }
        /// <summary>
        /// Opens the page tools dialog as a child of the main window. An integer parameter picks
        /// the starting tab: "2" selects tab 2, and a parameter that is not a number keeps the
        /// window's own tab.
        /// </summary>
        private void Cmd_DataBinding_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            PageToolsWindow toolsWindow = new PageToolsWindow(this, Validator) { Owner = Window.GetWindow(this) };
            // Open selection tab if key was used.
            if (e.Parameter != null)
            {
                int tab = toolsWindow.ActiveTab;
                if (int.TryParse(e.Parameter.ToString(), out tab))
                {
                    toolsWindow.ActiveTab = tab;
                }
            }
            MPSingletons.MainWindow.ShowChildDialog(this, toolsWindow);
            e.Handled = true;
        }
        private void Cmd_CancelMode_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null)
            {
                _editorControl.CancelCurrentMode();
            }
            e.Handled = true;
        }
        private void Cmd_DeleteSelected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null)
            {
                _editorControl.DeleteSelected();
            }
            e.Handled = true;
        }
        /// <summary>
        /// The parameter is a direction word compared case-insensitively: "up", "Down", "LEFT" and
        /// "right" all match. Any other word or an empty parameter moves nothing, but the command
        /// is still marked handled.
        /// </summary>
        private void Cmd_MoveSelected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var param = e.Parameter as string;
            if (_editorControl != null && !string.IsNullOrEmpty(param))
            {
                if (string.Equals(param, "UP", StringComparison.OrdinalIgnoreCase))
                {
                    _editorControl.MoveSelectedUp();
                }
                else if (string.Equals(param, "DOWN", StringComparison.OrdinalIgnoreCase))
                {
                    _editorControl.MoveSelectedDown();
                }
                else if (string.Equals(param, "LEFT", StringComparison.OrdinalIgnoreCase))
                {
                    _editorControl.MoveSelectedLeft();
                }
                else if (string.Equals(param, "RIGHT", StringComparison.OrdinalIgnoreCase))
                {
                    _editorControl.MoveSelectedRight();
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Directions map to size deltas: UP gives (0, -1), DOWN (0, 1), LEFT (-1, 0) and RIGHT (1,
        /// 0). Unknown words are ignored.
        /// </summary>
        private void Cmd_ResizeSelected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var param = e.Parameter as string;
            if (_editorControl != null && !string.IsNullOrEmpty(param))
            {
                if (string.Equals(param, "UP", StringComparison.OrdinalIgnoreCase))
                {
                    _editorControl.ResizeSelected(0, -1);
                }
                else if (string.Equals(param, "DOWN", StringComparison.OrdinalIgnoreCase))
                {
                    _editorControl.ResizeSelected(0, 1);
                }
                else if (string.Equals(param, "LEFT", StringComparison.OrdinalIgnoreCase))
                {
                    _editorControl.ResizeSelected(-1, 0);
                }
                else if (string.Equals(param, "RIGHT", StringComparison.OrdinalIgnoreCase))
                {
                    _editorControl.ResizeSelected(1, 0);
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// A parameter whose text is "1" raises the selection by one level. Anything else,
        /// including no parameter, brings it to the very front.
        /// </summary>
        private void Cmd_BringToFront_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null)
            {
                if (e.Parameter != null && e.Parameter.ToString() == "1")
                {
                    _editorControl.BringSelectedAbove();
                }
                else
                {
                    _editorControl.BringSelectedToFront();
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// A parameter whose text is "1" lowers the selection by one level. Anything else sends it
        /// to the very back.
        /// </summary>
        private void Cmd_SendToBack_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null)
            {
                if (e.Parameter != null && e.Parameter.ToString() == "1")
                {
                    _editorControl.SendSelectedBehind();
                }
                else
                {
                    _editorControl.SendSelectedToBack();
                }
            }
            e.Handled = true;
        }
        private void Cmd_SelectAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null)
            {
                _editorControl.SelectAll();
            }
            e.Handled = true;
        }
        private void Cmd_SelectNone_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null)
            {
                _editorControl.SelectNone();
            }
            e.Handled = true;
        }
        private void Cmd_SelectNext_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null)
            {
                _editorControl.Selection.SelectNext();
            }
            e.Handled = true;
        }
        private void Cmd_SelectPrev_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null)
            {
                _editorControl.Selection.SelectPrev();
            }
            e.Handled = true;
        }
        /// <summary>
        /// Print errors are reported to the user. This handler does not mark the event handled.
        /// </summary>
        public void Cmd_Print_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.PrintDialog();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(this), Properties.Localizable.MsgPrintFailed, ex);
            }
        }
        /// <summary>
        /// Available whenever an editor control exists, with or without a selection.
        /// </summary>
        private void Cmd_OpenStyleManager_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editorControl != null;
            e.Handled = true;
        }
        /// <summary>
        /// All styles are reapplied only when the style manager dialog closes with true.
        /// </summary>
        private void Cmd_OpenStyleManager_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StyleManagerWnd w = new StyleManagerWnd(this) { Owner = Window.GetWindow(this) };
            if (MPSingletons.MainWindow.ShowChildDialog(w.Owner, w).GetValueOrDefault())
            {
                _editorControl.ReApplyAllStyles();
            }

            e.Handled = true;
        }
        /// <summary>
        /// The mode is compared by type with HMIEditor.Mode_TestPageSize. When that mode is active
        /// it is switched off; otherwise it is started.
        /// </summary>
        private void Cmd_PageSizeTest_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditorControl.Mode != null && EditorControl.Mode.GetType() == HMIEditor.Mode_TestPageSize)
            {
                EditorControl.Mode = null;
            }
            else
            {
                EditorControl.StartEditMode(HMIEditor.Mode_TestPageSize);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Removes contained controlhosts from the array. Example if selection contains a not visible child of a selected
        /// host the child is removed.
        /// </summary>
        /// <param name="hosts1"></param>
        internal ControlHost[] RemoveContained(ControlHost[] hosts1)
        {
            // Works on a list copy so rejected entries can be set to null in place. Each host
            // walks up its parents, stopping at the page host, and is dropped when any ancestor is
            // also in the list. For example, [Panel, ButtonInsidePanel, Label] becomes [Panel,
            // Label]. The count shows whether anything was dropped.
            var hosts = new List<ControlHost>(hosts1);
            int count = hosts.Count;
            for (int i = 0; i < hosts.Count; i++)
            {
                var chost = hosts[i];
                if (chost == null)
                {
                    continue;
                }
                // The walk stops at the page host, so the page itself never counts as a containing
                // parent.
                for (var test = chost.Parent; test != null && test != _editorControl.PageHost; test = test.Parent)
                {
                    // If any other selected host is parent of this one -> skip.
                    if (hosts.Contains(test))
                    {
                        hosts[i] = null; // Remove it.
                        count--;
                        break;
                    }
                }
            }
            // Nulls are filtered out only when at least one entry was dropped. Otherwise the list
            // is returned as an array unchanged.
            if (count != hosts.Count)
            {
                return hosts.Where(x => x != null).ToArray();
            }
            return hosts.ToArray();
        }


        /// <summary>
        /// Adds one component descriptor and its preview to a category. The callers pass a lambda
        /// that calls AddCustom on the category.
        /// </summary>
        internal delegate void AddDescriptorToLibraryHandler(ComponentDescriptor cd, BitmapSource preview, HMIComponentLibraryToolBoxCategory targetCategory, RootItem ri);

        /// <summary>
        /// When no category is given, asks for a category name. A NameEditorPopup or a
        /// NameDialogNew is used depending on nameSelector; any other type asks nothing. The OK
        /// handler then gets or creates that category in the custom library and adds the
        /// components. With a category, it adds at once. An empty component list does nothing.
        /// </summary>
        internal void AddSelectedToCustomComponentLibrary(object sender, IEnumerable<ControlHost> components, HMIComponentLibraryToolBoxCategory targetCategory, Type nameSelector, AddDescriptorToLibraryHandler add)
        {
            // A snapshot of the components, checked for emptiness before any prompt is shown.
            var comps = components.ToArray(); // protection against intersection.
            if (comps.Length == 0)
                return;

            if (targetCategory == null)
            {
                NameDialogNew.OnOkHandlerDelegate onOk = (object s, string n) =>
                {
                    // Blank names add nothing. The handler returns true in every case, including
                    // when no custom library exists.
                    if (!string.IsNullOrWhiteSpace(n))
                    {
                        var library = HMIComponentLibrary.GetMyCustomLibrary();
                        if (library == null)
                            return true;
                        targetCategory = library.GetOrCreateCategory(n);
                        AddSelectedToCustomComponentLibrary(components, targetCategory, add);
                    }
                    return true;
                };

                if (nameSelector == typeof(NameEditorPopup))
                {
                    // The popup grows only and shows validation errors as tooltips.
                    // CategoryNameValidator rejects blank names.
                    NameEditorPopup nedit = new NameEditorPopup(Properties.Localizable.StrChooseTheCategoryName, CategoryNameValidator);
                    nedit.GrowOnly = true;
                    nedit.CharacterCasing = CharacterCasing.Normal;
                    nedit.OnOk = onOk;
                    nedit.PlacementTarget = sender as UIElement;
                    nedit.ErrorAsToolTip = true;
                    nedit.IsOpen = true;
                }
                else if (nameSelector == typeof(NameDialogNew))
                {
                    NameDialogNew nd = new NameDialogNew(Properties.Localizable.StrChooseTheCategoryName, CategoryNameValidator);
                    nd.CharacterCasing = CharacterCasing.Normal;
                    nd.OnOk = onOk;
                    MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, nd);
                }
                return;

            }
            AddSelectedToCustomComponentLibrary(components, targetCategory, add);

        }

        /// <summary>
        /// Throws when no category is given. Nested hosts are dropped with RemoveContained, and
        /// each remaining host's descriptor and preview image are passed to the add callback. The
        /// category's parent is saved once at the end, only if at least one descriptor was added.
        /// </summary>
        internal void AddSelectedToCustomComponentLibrary(IEnumerable<ControlHost> components, HMIComponentLibraryToolBoxCategory targetCategory, AddDescriptorToLibraryHandler add)
        {
            if (targetCategory == null)
                throw new ArgumentNullException(nameof(targetCategory));

            var comps = components.ToArray(); // protection against intersection.
            if (comps.Length == 0)
                return;

            comps = RemoveContained(comps);

            var root = RootItem.GetOrCreate(PageItem.Parent.Project);
            if (root == null)
            {
                return;
            }

            int count = 0;

            // Control outlines are switched off while previews are rendered and restored in the
            // finally block, even if a snapshot throws.
            var snap = EditorControl.DrawControlOulines;
            try
            {
                for (int i = 0; i < comps.Length; i++)
                {
                    // Hosts whose CreateDescriptor returns null are skipped and not counted, so
                    // they cannot trigger the save.
                    ComponentDescriptor cd = comps[i].CreateDescriptor();
                    if (cd != null)
                    {
                        BitmapSource bme = null;
                        // Create a preview for all hosts.
                        RenderTargetBitmap img = new RenderTargetBitmap(comps[i].ContentBounds.Width, comps[i].ContentBounds.Height, 96, 96, PixelFormats.Pbgra32);
                        EditorControl.DrawControlOulines = false;
                        comps[i].CreateSnapshot((x) => x.VisibleInEditor, ref img);

                        if (img != null)
                        {
                            var size = comps[i].ContentBounds.Size;
                            // Remove the alpha padding rendering area of controlhost.
                            if ((size.Width != img.Width) || (size.Height != img.Height))
                            {
                                bme = ImageTools.CropImage(img, new System.Windows.Int32Rect(0, 0, size.Width, size.Height));
                            }
                            else
                            {
                                bme = img;
                            }
                        }

                        add(cd, bme, targetCategory, root);
                        count++;
                    }
                }
            }
            finally
            {
                EditorControl.DrawControlOulines = snap;
            }

            if (count > 0)
            {
                // Saving once after the loop writes all the new components together.
                targetCategory.Parent.Save();
            }
        }

        /// <summary>
        /// Finds the element to anchor a name prompt on: a popup's or context menu's placement
        /// target is used instead of the popup itself. Selecting several root controls asks for
        /// confirmation first. The command parameter, when it is a category, is the target;
        /// otherwise the user is asked for one.
        /// </summary>
        public void Cmd_AddToCustomComponentLibrary_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            object source = sender;
            if (sender is Popup p)
            {
                source = p.PlacementTarget;
            }
            else
            {
                if (sender is ContextMenu m)
                {
                    source = m.PlacementTarget;
                }
            }

            // Only roots of the selection are taken, so children of a selected control are not
            // added on their own.
            var comps = _editorControl.Selection.GetSelectedRootsOnly();
            if (comps.Count > 1)
            {
                // Multiple Selection: Get Confirmation.
                var result = MPMessageBox.Show(MPMessageBox.Outlook.Default, sender, Properties.Localizable.StrMultipleComponents, Properties.Localizable.StrMultipleComponentsAddToLibraryWarning, new string[] { Localizable.StrContinue, Localizable.StrCancel}, TaskDialogResult.Cancel, true);
                if (result != TaskDialogResult.Continue)
                    return;
            }

            var cat = e.Parameter as HMIComponentLibraryToolBoxCategory;

            AddSelectedToCustomComponentLibrary(source, comps, cat, typeof(NameEditorPopup), (cd, preview, targetCat, ri) =>
            {
                targetCat.AddCustom(cd, preview, null, ri, Validator);
            });
            e.Handled = true;
        }

        /// <summary>
        /// Returns an error text for blank names and null for valid ones, the convention the name
        /// popup and dialog expect.
        /// </summary>
        public static string CategoryNameValidator(object sender, string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                return Localizable.StrNameCannotBeEmpty;
            }
            return null;
        }

        /// <summary>
        /// Enabled when the first selected control has no outmost group, or when not every selected
        /// control shares that group. Controls A and B both in group g1 give disabled; A in g1 with
        /// B ungrouped gives enabled.
        /// </summary>
        private void Cmd_GroupSelected_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canexec;
            if (_editorControl != null && _editorControl.Selection.ControlsCount > 0)
            {
                // If all selected controls have same groupId - disable command
                var groupId = _editorControl.Selection.SelectedControls[0].OutmostGroupId;
                canexec = groupId == null || !_editorControl.Selection.SelectedControls.All(x => x.OutmostGroupId == groupId);
            }
            else
            {
                canexec = false;
            }
            e.CanExecute = canexec;
        }

        /// <summary>
        /// A bool parameter of true skips grouping and only marks the command handled. A single
        /// selected control returns before the event is marked handled. Otherwise one new group id
        /// is added to every selected control's membership, and the page is marked modified.
        /// </summary>
        private void Cmd_GroupSelected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if ((_editorControl != null) && !_editorControl.Selection.IsEmpty)
            {
                // parameter true means grouping is skipped.
                var skipGrouping = e.Parameter is bool ? (bool)e.Parameter : false;

                if (!skipGrouping)
                {
                    // a single selected control is not grouped
                    if (_editorControl.Selection.ControlsCount == 1)
                        return;

                    // Perform grouping if one of conditions is true:
                    //  - if different group exists of
                    //  - if group is not set for at least one control

                    var groupId = _editorControl.Selection.SelectedControls[0].OutmostGroupId;
                    // When every selected control already shares the same outmost group, no new
                    // group is added.
                    if (groupId != null && _editorControl.Selection.SelectedControls.All(x => x.OutmostGroupId == groupId)) return;

                    groupId = PageHost.GenerateGroupId();
                    foreach (var item in _editorControl.Selection.SelectedControls)
                    {
                        item.GroupMembership.Add(groupId);
                    }
                    _editorControl.IsPageModified = true;
                    // The undo entry is recorded after the memberships have changed.
                    _editorControl.UndoStack.AddAction(new Jalvador.HMIComponents.Editor.Undo.UndoGrouping(_editorControl, _editorControl.Selection.SelectedControls));
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Enabled when at least one selected control belongs to any group.
        /// </summary>
        private void Cmd_UnGroupSelected_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canexec;

            // Undo Group if one of selected controls have GroupId set
            canexec = _editorControl != null
                && _editorControl.Selection.ControlsCount > 0
                && _editorControl.Selection.SelectedControls.Any(x => x.GroupMembership.Count > 0);
            e.CanExecute = canexec;
        }

        /// <summary>
        /// Removes only the outmost group of the first selected control that has one. It is removed
        /// from every host on the page with that outmost group, selected or not. The undo entry is
        /// created before the memberships change.
        /// </summary>
        private void Cmd_UnGroupSelected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if ((_editorControl != null) && (_editorControl.Selection.ControlsCount > 0))
            {
                // store for undo
                var host = _editorControl.Selection.SelectedControls.FirstOrDefault(x => x.OutmostGroupId != null);
                if (host != null)
                {
                    var groupId = host.OutmostGroupId;
                    if (groupId != null)
                    {
                        _editorControl.UndoStack.AddAction(new Jalvador.HMIComponents.Editor.Undo.UndoUnGrouping(_editorControl, _editorControl.Hosts.Where(x => x.OutmostGroupId == groupId)));
                        foreach (var item in _editorControl.Hosts.Where(x => x.OutmostGroupId == groupId))
                        {
                            item.GroupMembership.Remove(groupId);
                        }
                        _editorControl.IsPageModified = true;
                    }
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// A bool parameter sets the hidden state directly. Without it, the value passed to
        /// HideForEditing is true when at least one selected control is visible in the editor, and
        /// false when none is.
        /// </summary>
        private void Cmd_HideForEditing_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_editorControl != null && !_editorControl.Selection.IsEmpty)
            {
                bool onOff;
                if (e.Parameter is bool)
                {
                    onOff = (bool)e.Parameter;
                }
                else
                {
                    onOff = _editorControl.Selection.SelectedControls.Any(ch => ch.VisibleInEditor);
                }
                _editorControl.Selection.HideForEditing(onOff);
            }
            e.Handled = true;
        }

        #endregion
        #region QuickFind related methods
        /// <summary>
        /// The status content is a string, a location object or null. The template selector
        /// installed in the constructor picks how it is shown.
        /// </summary>
        private void SetFindReplaceStatus(object status)
        {
            __FindReplaceMessage.Content = status;
        }

        /// <summary>
        /// Selects the item referenced by the find result and shows its location.
        /// </summary>
        /// <param name="result">QuickFind result</param>
        private IFindReplaceResult SelectFindReplaceResult(FindReplaceResult result)
        {
            if (result != null)
            {
                var qr = new DesignItem.FindReplaceResultBridge(Design.Project, result, false);

                qr.Select();
                SetFindReplaceStatus(qr.DocumentLocation);

                return qr;
            }
            return null;
        }

        /// <summary>
        /// Any tool unregistration clears the find/replace status.
        /// </summary>
        private void OnToolsRegistryToolUnregistered(object sender, ToolRegistryEventArgs e)
        {
            SetFindReplaceStatus(null);
        }

        /// <summary>
        /// The status is cleared when another document becomes active, so a stale location is not
        /// left showing.
        /// </summary>
        private void OnMainWindowActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
        {
            if (e.New != Container)
            {
                SetFindReplaceStatus(null);
            }
        }

        #endregion

        #region IFindReplaceTextProvider Implementation

        /// <summary>
        /// Both forward and wrapAround are ignored. QuickFind always searches forward and wraps
        /// once on its own. The selection filter applies only with Document scope and a non-empty
        /// scope. ActivateSearch sets Document scope when at most one control is selected, so one
        /// selected control limits matches to that control.
        /// </summary>
        bool IFindReplaceTextProvider.FindNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround)
        {
            result = null;
            if (!_quickFindReplace.InitializeQuickFind(search))
                return false;

            Func<IEnumerable<FindReplaceResult>, List<FindReplaceResult>> filter = null;
            if (_searchScope != null && _searchScope.Any() && search.Scope.Scope == FindReplaceScope.Document)
            {
                filter = (results) => FilterFindResultBySelection(results, _searchScope);
            }

            var qres = _quickFindReplace.QuickFind(filter);
            if (qres == null)
            {
                SetFindReplaceStatus(Properties.Localizable.MsgSearchStringNotFound);
                return false;
            }

            result = SelectFindReplaceResult(qres);
            return true;
        }

        /// <summary>
        /// Keeps the results whose innermost leading component name is among the selected names.
        /// Result order is kept.
        /// </summary>
        private List<FindReplaceResult> FilterFindResultBySelection(IEnumerable<FindReplaceResult> results, IEnumerable<string> selectedElements)
        {
            var _results = new List<FindReplaceResult>();
            foreach (var result in results)
            {
                var component = GetLastComponentInPath(result.Path);
                if (selectedElements.Contains(component))
                {
                    _results.Add(result);
                }
            }

            return _results;
        }

        /// <summary>
        /// Walks the leading "component" nodes and returns the name of the last one. The path
        /// component Panel1, component Button2, property Text gives "Button2". A path that starts
        /// with any other node gives null.
        /// </summary>
        private string GetLastComponentInPath(SearchPath path)
        {
            string component = null;

            foreach(var pathNode in path.ValuePath)
            {
                if (pathNode.NodeName != "component")
                    break;

                component = pathNode.Selected != null ? pathNode.Selected.ToString() : null;

            }

            return component;
        }

        /// <summary>
        /// Mirrors FindNext but first replaces the pending match. The status separates "no more
        /// occurrences", after at least one replacement, from "not found".
        /// </summary>
        bool IFindReplaceTextProvider.ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround)
        {
            result = null;
            if (!_quickFindReplace.InitializeQuickFind(search))
                return false;

            Func<IEnumerable<FindReplaceResult>, List<FindReplaceResult>> filter = null;
            if (_searchScope != null && _searchScope.Any() && search.Scope.Scope == FindReplaceScope.Document)
            {
                filter = (results) => FilterFindResultBySelection(results, _searchScope);
            }

            bool anyReplaced;
            var qres = _quickFindReplace.QuickReplace(out anyReplaced, filter);
            if (qres == null)
            {
                SetFindReplaceStatus(anyReplaced ? Properties.Localizable.MsgNoMoreOccurrencesOfSearchString : Properties.Localizable.MsgSearchStringNotFound);
                return false;
            }

            result = SelectFindReplaceResult(qres);
            return true;
        }

        /// <summary>
        /// Replaces every match found from the start of the page, with the same selection filter
        /// rule as FindNext, and appends each processed result to the caller's list. A count of
        /// zero sets the not-found status.
        /// </summary>
        int IFindReplaceTextProvider.ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> result)
        {
            if (!_quickFindReplace.InitializeQuickFind(search))
                return 0;

            Func<IEnumerable<FindReplaceResult>, List<FindReplaceResult>> filter = null;
            if (_searchScope != null && _searchScope.Any() && search.Scope.Scope == FindReplaceScope.Document)
            {
                filter = (results) => FilterFindResultBySelection(results, _searchScope);
            }

            var amount = _quickFindReplace.QuickReplaceAll(result, filter);
            if (amount == 0)
            {
                SetFindReplaceStatus(Properties.Localizable.MsgSearchStringNotFound);
            }
            return amount;
        }

        bool IFindReplaceTextProvider.CanReplace => true;

        /// <summary>
        /// Backward search is not offered, which matches QuickFind always moving forward.
        /// </summary>
        bool IFindReplaceTextProvider.CanSearchBackwards => false;

        /// <summary>
        /// Resets the iterator and captures the selection as the search scope. Two or more selected
        /// names switch the scope to Selection; otherwise Document is used.
        /// </summary>
        void IFindReplaceTextProvider.ActivateSearch(IFindReplaceTextParams search)
        {
            _quickFindReplace.ResetQuickFind();

            _searchScope = __PageEditor.SelectedNames;

            search.Scope = _searchScope.Count() > 1 ? SharedLibrary.TextEditing.EditorFindReplaceScopeEntry.Selection : SharedLibrary.TextEditing.EditorFindReplaceScopeEntry.Document;
            search.SupportedScopes = SupportedScopes;
            search.SupportedContentScopes = SupportedContentScopes;
        }

        void IFindReplaceTextProvider.DeactivateSearch()
        {
        }

        /// <summary>
        /// Offers the first selected control name as the initial search text. Because SelectedNames
        /// is an iterator, names is never null here, and with nothing selected FirstOrDefault gives
        /// null.
        /// </summary>
        string IFindReplaceTextProvider.SelectedText
        {
            get
            {
                var names = this.SelectedNames;
                return names == null ? string.Empty : names.FirstOrDefault();
            }
        }

        #region Walker update
        /// <summary>
        /// Implementation of the walker notification starter.
        /// </summary>
        public void BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
        {
        }

        /// <summary>
        /// Both walker notification methods do nothing.
        /// </summary>
        public void StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
        {
        }


        #endregion
        #region QuickFindReplace methods

        /// <summary>
        /// Represting a context containing quick replace data information.
        /// </summary>
        internal class ReplaceParams
        {
            /// <summary>
            /// Carries everything ReplaceValue and the Replace* helpers need: the editor, the
            /// search path to the value, the compiled search, the replacement text, the validator
            /// and the text originally matched.
            /// </summary>
            public PageEditor Editor;
            public SearchPath Path;
            public Regex Search;
            public string Replacement;
            public IValidatorContext Validator;
            public string OriginalText;
        }

        /// <summary>
        /// Chooses the text template for string status and the path template for
        /// LocationPathRepresentation status. Both are looked up by resource key from the status
        /// control. Null content gets no template.
        /// </summary>
        private class FindReplaceResultTemplateSelector : DataTemplateSelector
        {
            DataTemplate _templateText, _templatePath;
            public FindReplaceResultTemplateSelector(PageEditor editor)
            {
                _templateText = editor.__FindReplaceMessage.TryFindResource("dtTextResultRepresentation") as DataTemplate;
                _templatePath = editor.__FindReplaceMessage.TryFindResource("dtLogicalPathRepresentation") as DataTemplate;
                editor.__FindReplaceMessage.ContentTemplateSelector = this;
            }

            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if (item == null)
                {
                    return null;
                }
                if (item is string)
                {
                    return _templateText;
                }
                else if (item is LocationPathRepresentation)
                {
                    return _templatePath;
                }
                return base.SelectTemplate(item, container);
            }
        }

        /// <summary>
        /// QuicklyFind and QuicklyReplace workers.
        /// </summary>
        private class QuickFindReplace : IDisposable
        {
            /// <summary>
            /// Shared state across calls: the iterator keeps the current position, the last* fields
            /// hold the criteria that decide whether to restart, and _lastFindResult is the match
            /// that QuickReplace replaces next.
            /// </summary>
            private PageEditor _editor;
            private FindReplaceIterator _findReplaceIterator;

            /// <summary>
            /// Transient members representing if it was a search from project tree or a search through the whole project
            /// Used for the "search not found" dialog.
            /// </summary>
            private string _lastQFSearchString;
            /// <summary>
            /// Replaced on every InitializeQuickFind call, so changing only the replacement keeps
            /// the search position.
            /// </summary>
            private string _lastQFReplaceString;
            private bool _lastQFMatchCase;
            private bool _lastQFMatchWholeWord;
            /// <summary>
            /// Compiled when a new iterator is created and kept until ResetQuickFind.
            /// </summary>
            private Regex _currentSearch;
            /// <summary>
            /// Previous find result, object based. From it, we can fetch information about source and context.
            /// </summary>
            private DesignItem.FindReplaceResultBridge _lastFindResult;


            /// <summary>
            /// Keeps a back reference to the editor. Dispose nulls it.
            /// </summary>
            public QuickFindReplace(PageEditor editor)
            {
                _editor = editor;
            }

            /// <summary>
            /// Restarts an quick find and replace operation.
            /// </summary>
            public bool InitializeQuickFind(IFindReplaceTextParams search)
            {
                // save the file first if modified
                if (_editor.IsModified)
                {
                    // Pending edits are saved before searching. The flag asks SaveDocument to
                    // report any failure to the user.
                    _editor.SaveDocument(true);
                }

                // The criteria for not resetting the search iterators is that:
                // - the search and replace strings aren't changed
                if (_lastQFSearchString == null || (search.SearchString != _lastQFSearchString) || ((search.MatchCase != _lastQFMatchCase) || (search.MatchWholeWord != _lastQFMatchWholeWord)))
                {
                    //Restart search
                    ResetQuickFind();
                }

                // After a reset, or on first use, a new iterator is built and a regex is compiled
                // from the search options. For example, changing MatchCase restarts from the top,
                // while changing only the replacement text continues from the current match.
                if (_findReplaceIterator == null)
                {
                    TGDData tgd;
                    CreateIterator(out _findReplaceIterator, out tgd);
                    var r = new Regex(search.ToRegexSearchString(), search.ToRegexOptions(true));
                    _currentSearch = r;
                    _lastQFSearchString = search.SearchString;
                    _lastQFMatchCase = search.MatchCase;
                    _lastQFMatchWholeWord = search.MatchWholeWord;
                }
                _lastQFReplaceString = search.ReplaceString;

                // False when no TGD page could be found for the editor, and all three callers then
                // stop without searching.
                return _findReplaceIterator != null;
            }

            /// <summary>
            /// Creates an iterator over the TGD data of the page shown in the editor.
            /// </summary>
            /// <param name="iterator">Provides by the method created iterator for the given TGD instance.</param>
            /// <param name="tgd">Provides by the method found TGT syntax tree.</param>
            bool CreateIterator(out FindReplaceIterator iterator, out TGDData tgd)
            {
                tgd = null;
                iterator = null;

                // The TGD comes from the page owner by page name. The iterator's root path carries
                // the design name, the page's runtime object id and the page name. No iterator is
                // created when the page lookup fails.
                var root = ((RootItem)_editor.Page.Owner);
                tgd = root.GetPage(_editor.Page.Name);

                var designEx = new SearchPath
                {
                    DesignName = _editor.Design.ItemName,
                    PageID = _editor.PageItem.RuntimeObjectID,
                };
                designEx.PageName = _editor.Page.Name;

                if (tgd != null)
                {
                    iterator = new FindReplaceIterator(designEx, tgd);
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Compares two search paths for an equality of its nodes.
            /// Ignests other parameters outside of the path.
            /// </summary>
            /// <param name="A">Search path A</param>
            /// <param name="B">Search path B</param>
            /// <returns>True if both search paths are the same</returns>
            bool CompareSearchPathNodes(SearchPath A, SearchPath B)
            {
                // Paths match when they have the same length and every node agrees in name and
                // selected value. Other path fields are ignored.
                if (A.ValuePath.Count != B.ValuePath.Count)
                    return false;

                for (int i = 0; i < A.ValuePath.Count; i++)
                {
                    if (A.ValuePath[i].NodeName != B.ValuePath[i].NodeName || A.ValuePath[i].Selected != B.ValuePath[i].Selected)
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Updates an existing quickfind iterator. Necessary when somewhere else an FindReplace operation takes or has
            /// taken place. Keeps the search for references in the original branch it was started from.
            /// </summary>
            public void UpdateQuickFind()
            {
                // After a save, the old iterator may refer to replaced data. A fresh iterator is
                // advanced until its current path equals the old current path. If that node is
                // gone, it starts from the beginning. Without a current position, the search is
                // reset instead.
                if (_findReplaceIterator != null && _findReplaceIterator.Current != null)
                {
                    // Create a temporary iterator to check for node existance
                    TGDData tgd;
                    FindReplaceIterator tFindReplaceIterator;

                    if (CreateIterator(out tFindReplaceIterator, out tgd))
                    {
                        bool b = false;

                        // Transform steps until we got at the same result node with the previous search.
                        // We need this check, because the source can be changed between the last changes
                        // in the properties and this quickfind call.
                        while (tFindReplaceIterator.MoveNext())
                        {
                            if (CompareSearchPathNodes(_findReplaceIterator.Current.Path, tFindReplaceIterator.Current.Path))
                            {
                                b = true;
                                break;
                            }
                        }

                        // If there couldn't be found a node reset the quickfind iterator.
                        // This is the case, if the current element was deleted.
                        if (!b)
                            tFindReplaceIterator.Reset();

                        _findReplaceIterator = tFindReplaceIterator;
                    }
                }
                else
                    ResetQuickFind();
            }

            /// <summary>
            /// Resets the search anyway.
            /// </summary>
            public void ResetQuickFind()
            {
                // Clears the stored criteria and the pending match and disposes the iterator. The
                // next InitializeQuickFind therefore builds everything anew.
                _lastQFSearchString = null;
                _lastQFReplaceString = null;
                _currentSearch = null;
                _lastFindResult = null;

                if (_findReplaceIterator != null)
                {
                    _findReplaceIterator.Dispose();
                    _findReplaceIterator = null;
                }
            }

            /// <summary>
            /// Performs a quick find. Expects an initialized class instance.
            /// </summary>
            /// <param name="filter">Results filter.</param>
            /// <returns>Returns a the found result, or null if no result left.</returns>
            public FindReplaceResult QuickFind(Func<IEnumerable<FindReplaceResult>, List<FindReplaceResult>> filter = null)
            {
                // Search next match if there's a quickfind iterator which had been
                // initialized in the previous FindReplace.QuickFind(...) call
                bool anyFound = false;
                // Makes at most two passes. The first continues from the current position; if it
                // finds nothing, the iterator is reset and the second pass starts at the root. A
                // match before the current position is therefore found once by wrapping. With no
                // match at all, the search is reset and null is returned.
                var results = new List<FindReplaceResult>();

                // if nothing is found search again from the beginning
                for (int attempts = 0; attempts < 2; attempts++)
                {
                    while (_findReplaceIterator.MoveNext())
                    {
                        // Skip if the selected item isn't a target or doesn't contain the search string
                        var target = _findReplaceIterator.Current.Target;
                        // Targets without a match, or nodes without a target, are skipped. Find
                        // adds the matches of one target to results.
                        if (target == null || target.Find(_currentSearch, _findReplaceIterator.Current.Path, _editor.Validator, results, null, false) == 0)
                            continue;

                        anyFound = true;

                        // filter results, skip iteration if there is nothing to process
                        if (filter != null)
                        {
                            // The filter can remove every match of this target, and the walk then
                            // goes on to the next node.
                            results = filter(results);
                            anyFound = results.Any();
                        }

                        if (anyFound)
                            // Successfully found
                            break;
                    }
                    if (anyFound)
                        break;

                    // no result has been found 
                    _findReplaceIterator.Reset(); // start at root again
                }

                if (!anyFound)
                {
                    ResetQuickFind();
                    return null;
                }

                // The first match is returned and kept as a bridge, so a following QuickReplace
                // knows what to replace.
                var res = results.FirstOrDefault();
                _lastFindResult = new DesignItem.FindReplaceResultBridge(_editor.Design.Project, res, false);

                return res;
            }

            /// <summary>
            /// Quickly Replace Action.
            /// </summary>
            /// <param name="anyReplaced">True if one replace operation has been performed in the search
            /// and false if none</param>
            /// <returns>The new Find/Replace Results object.</returns>
            public FindReplaceResult QuickReplace(out bool anyReplaced, Func<IEnumerable<FindReplaceResult>, List<FindReplaceResult>> filter = null)
            {
                // The pending match is replaced only when the iterator has a current node and a
                // previous find left a result. A successful replacement is saved before the next
                // match is searched. anyReplaced reports whether that replacement happened.
                anyReplaced = false;

                if ((_findReplaceIterator.Current != null) && (_lastFindResult != null))
                {
                    anyReplaced = _lastFindResult.Replace(_lastQFReplaceString, null);
                    if (anyReplaced)
                    {
                        _editor.SaveDocument(true);
                    }
                }
                return QuickFind(filter);
            }

            /// <summary>
            /// Quickly ReplaceAll Accion.
            /// </summary>
            /// <returns>Amount of replaced results</returns>
            public int QuickReplaceAll(List<IFindReplaceResult> result, Func<IEnumerable<FindReplaceResult>, List<FindReplaceResult>> filter = null)
            {
                // Resets the iterator and collects all matches under the root in one Find call,
                // then applies the filter. Every result goes into the caller's list, but only
                // successful replacements are counted. The page is saved once when the count is
                // above zero.
                List<FindReplaceResult> qfr = new List<FindReplaceResult>();
                _findReplaceIterator.Reset(); // start at root again

                var anyFound = _findReplaceIterator.Root != null ? (_findReplaceIterator.Root.Find(_currentSearch, _findReplaceIterator.RootPath, _editor.Validator, qfr, null, true) > 0) : false;

                int resultCount = 0;
                if (anyFound)
                {
                    if (filter != null)
                    {
                        qfr = filter(qfr);
                    }

                    foreach (var r in qfr)
                    {
                        var qr = new DesignItem.FindReplaceResultBridge(_editor.Design.Project, r, false);
                        resultCount += qr.Replace(_lastQFReplaceString, null) ? 1 : 0;
                        // Add all results to the FindReplaceResult objects list.
                        result.Add(qr);
                    }
                }

                if (resultCount > 0)
                {
                    _editor.SaveDocument(true);
                }

                return resultCount;
            }

            /// <summary>
            /// Resetting disposes the iterator. Nulling the editor drops the back reference.
            /// </summary>
            public void Dispose()
            {
                ResetQuickFind();
                _editor = null;
            }
        }

        #endregion
        #endregion
        #region "Element action handling"

        /// <summary>Creates the property descriptors shared by the given hosts</summary>
        /// <returns>List of property descriptors</returns>
        IPropertyItemDescriptor[] PropertyDescriptorsProviderInternal(object[] hosts)
        {

            // Hosts that are disposed or have no content are left out, and non-host objects are
            // ignored. The descriptors therefore cover only the live hosts among the given
            // objects.
            var hs0 = from h in hosts.OfType<ContentHost>() where !h.IsDisposed && (h.Content != null) select h;
            var hs1 = hs0.ToArray();
            // Each descriptor pairs the content objects with the property hosts that share one
            // member across every given host.
            return DescriptorsProvider<ContentHost.PropertyHost, IPropertyItemDescriptor>(hs1,
                (host) => host.PropertyHosts, // This function list the public properties and the syntax nodes which are associated
                (iss, phs) => new HMIPropertyItemDescriptor(iss, phs, this, null) // Provided a list of instances, and a list of hosts. Create a descriptor item that
                //     we'll use to display the user interface.
                );
        }


        /// <summary>
        /// The event counterpart of the property provider, with the same filtering of disposed and
        /// empty hosts.
        /// </summary>
        IEventItemDescriptor[] EventDescriptorsProviderInternal(object[] hosts)
        {
            var hosts1 = from h in hosts.OfType<ContentHost>() where !h.IsDisposed && h.Content != null select h;
            var hosts2 = hosts1.ToArray();

            return DescriptorsProvider<ContentHost.EventHost, IEventItemDescriptor>(hosts2,
                (host) => host.EventHosts,
                (iss, ehs) => new HMIEventItemDescriptor(iss, ehs, this, null)
                );
        }


        /// <summary>
        /// Hands out the private builders as delegates, which the property grid calls with the
        /// objects it shows.
        /// </summary>
        Jalvador.SharedLibrary.PropertyItemDescriptorsProviderDelegate IPropertyGridDescriptorsProvider.PropertyDescriptorsProvider
        {
            get { return PropertyDescriptorsProviderInternal; }
        }
        SharedLibrary.EventItemDescriptorsProviderDelegate IPropertyGridDescriptorsProvider.EventDescriptorsProvider
        {
            get { return EventDescriptorsProviderInternal; }
        }
        #region Event passing
        public event EventHandler PropertyDescriptorsChanged;
        public event EventHandler EventDescriptorsChanged;
        void RaisePropertyDescriptorsChanged()
        {
            // Copying the delegate first avoids a null call if a handler is removed between the
            // check and the invoke.
            var pdc = PropertyDescriptorsChanged;
            if (pdc != null)
                pdc(this, EventArgs.Empty);
        }

        void RaiseEventDescriptorsChanged()
        {
            var edc = EventDescriptorsChanged;
            if (edc != null)
                edc(this, EventArgs.Empty);
        }
        #endregion

        #region descriptor list builder
        /// <summary>
        /// Builds the descriptors of the members shared by all given hosts.
        /// </summary>
        /// <typeparam name="TH">Type providing the Item and what provides a collection of items of another type</typeparam>
        /// <typeparam name="TID">Type for the descripters</typeparam>
        internal static TID[] DescriptorsProvider<TH, TID>(Jalvador.HMIComponents.Editor.ContentHost[] hosts, Func<Jalvador.HMIComponents.Editor.ContentHost, IEnumerable<TH>> provider, Func<object[] , TH[], TID> creator)
            where TH : ContentHost.MemberHost
            where TID : IMemberItemDescriptor
        {
            // Groups the members that every host has, matching them by descriptor. Each group
            // holds one member host per host. A null or empty intersection gives an empty array.
            var hss = PropertyGridInstanceHostControl.CreateMemberIntersectionCollection(hosts, provider,
                (l, r) => l.Descriptor.Equals(r.Descriptor), null
                );
            if (hss == null || hss.Count() == 0) // no selections or fatal error
                return new TID[0];

            // The content objects are passed to each descriptor in the same order as the hosts.
            var iss = hosts.Select(h => h.Content).ToArray();
            // The second orderby in query syntax sorts again instead of acting as a then-by. Since
            // OrderBy is stable, the result is grouped by category with display name order inside.
            // (Layout, Width), (Appearance, Color), (Layout, Height) come out as Appearance Color,
            // Layout Height, Layout Width.
            var propsx = from m in hss
                         let desc = m[0].Descriptor as MemberDescriptor
                         orderby desc.DisplayName
                         orderby desc.Category
                         select creator(iss, m);

            return propsx.ToArray();
        }

        #endregion

        #endregion
        /// <summary>
        /// Gets the editor control.
        /// </summary>
        /// <value>The editor control.</value>
        /// <remarks>Do not call directly</remarks>
        public HMIEditor EditorControl => _editorControl;

        /// <summary>
        /// Gets the page host.
        /// </summary>
        /// <value>The page host.</value>
        /// <remarks>Do not call directly</remarks>
        public PageHost PageHost => _editorControl.PageHost;

        /// <summary>
        /// Takes the screen under the mouse cursor, converts its working area height from device
        /// pixels to device-independent units, and subtracts the primary screen's height minus its
        /// full-screen client height minus the caption height. With 1080, 1017 and 23 that
        /// difference is 40, so a 1040-pixel working area at 96 dpi gives 1000. Returns -1 when no
        /// screen is found.
        /// </summary>
        private double GetMaxPopupHeight(UIElement element)
        {
            System.Windows.Forms.Screen s = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
            if (s != null)
            {
                double diff = SystemParameters.PrimaryScreenHeight - SystemParameters.FullPrimaryScreenHeight - SystemParameters.WindowCaptionHeight;
                var dpi = PresentationSource.FromVisual(element).CompositionTarget.TransformFromDevice;

                return dpi.Transform(new Point(0, s.WorkingArea.Height)).Y - diff;
            }
            return -1;
        }

        /// <summary>
        /// Reposition element if outside the visible area.
        /// </summary>
        /// <param name="popupSize">Popup Size</param>
        /// <param name="targetSize">Target Size</param>
        /// <param name="offset">Offset</param>
        /// <returns>Array of CustomPopupPlacemeny</returns>
        private CustomPopupPlacement[] PopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {

            // Keeps the popup at its offset unless its bottom would pass the working area of the
            // screen it opens on. Then it is moved up by the overflow: a popup at screen y 900
            // with height 300 and a working area ending at 1040 is moved up 160. The shift is
            // converted to target units and scaled by the vertical device transform.
            UIElement target = _propPopup.PlacementTarget;

            var ret = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal);

            Point  screen = target.PointToScreen(offset);

            System.Windows.Forms.Screen s = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)screen.X, (int)screen.Y));
            if (s != null)
            {
                double move = (screen.Y + popupSize.Height) - s.WorkingArea.Bottom;
                if (move > 0)
                {
                    double y = target.PointFromScreen(new Point(0, -move)).Y - target.PointFromScreen(new Point(0, 0)).Y;
                    var src = PresentationSource.FromVisual(this);
                    ret.Point = new Point(0, y * src.CompositionTarget.TransformToDevice.M22);
                }
            }

            return new CustomPopupPlacement[] { ret };

        }
        /// <summary>
        /// The properties popup currently shown. CloseContextMenu keeps or clears this field
        /// depending on the popup's state.
        /// </summary>
        PropertiesPopup _propPopup;
        // Event callbes to display/hide the event host popup from the HMIEditor's own ContextMenu
        private void OnDisplayContextMenu(object sender, EventArgs args)
        {
            // A new popup opens only when CloseContextMenu reports that nothing is left open. It
            // shows the active content hosts' properties and events at the mouse position.
            if (CloseContextMenu())
            {
                _propPopup = new PropertiesPopup();

                var content = new PropertiesPopupContent();

                var elements = EditorControl.GetActiveElements;
                if (elements != null && elements.Any())
                {
                    // Content is loaded only when there are active elements. Otherwise the popup
                    // opens without loaded data.
                    content.LoadContentData(this, elements.OfType<ContentHost>().ToArray(), Validator, true);
                }

                _propPopup.SetContent(content);

                // Set Tag because columns size set properties are stored in it and if it;s not null - stored properties are set, but second popup - first set properties are overwritten.
                _propPopup.Tag = "0";
                _propPopup.DataContext = this;
                _propPopup.PlacementTarget = this;
                _propPopup.Placement = PlacementMode.Custom;
                _propPopup.CustomPopupPlacementCallback = PopupPlacementCallback;

                // The mouse position relative to the editor becomes the offset that
                // PopupPlacementCallback receives.
                var ptt = Mouse.GetPosition(_propPopup.PlacementTarget);

                _propPopup.VerticalOffset = ptt.Y;
                _propPopup.HorizontalOffset = ptt.X;

                // A limit is set only when a positive height was computed, so the -1 for "no
                // screen" leaves MaxHeight alone.
                var maxHeight = GetMaxPopupHeight(this);
                if (maxHeight > 0)
                {
                    _propPopup.MaxHeight = maxHeight;
                }
                // The popup closes on its own when the user clicks outside it.
                _propPopup.StaysOpen = false;
                _propPopup.IsOpen = true;

            }
        }
        // Event to close the context; Ensure that it's really closed if called.
        private void OnCloseContextMenu(object sender, EventArgs args)
        {
            CloseContextMenu();
        }

        // Closes the context menu (popup) excluding any locking it might have.
        private bool CloseContextMenu()
        {
            // Returns true when no popup is left open. A null or already closed popup clears the
            // field and returns true. A locked popup stays open and returns false. An unlocked
            // open popup is closed and the method returns its IsOpen state afterwards, normally
            // false, so OnDisplayContextMenu opens nothing on that call.
            if (_propPopup == null) return true;

            if (!_propPopup.IsOpen)
            {
                _propPopup = null;
                return true;
            }

            if (!_propPopup.Locked)
            {
                var popup = _propPopup;
                _propPopup = null;

                popup.StaysOpen = false;
                if (popup.IsOpen)
                    popup.IsOpen = false;

                return popup.IsOpen;
            }
            return false;
        }

        #region IPrintContentCreator members
        /// <summary>
        /// Print content of this document
        /// </summary>
        /// <param name="printSelection">True if only selected portion of the document should be printed</param>
        /// <returns>FlowDocument content</returns>
        public FlowDocument CreateFlowDocumentToPrint(bool printSelection)
        {
            // The current selection is preserved across the snapshot. printSelection is not used,
            // which matches SupportPrintSelection being false.
            using (EditorControl.Selection.PreserveSelection())
            {
                RenderTargetBitmap renderBitmap = null;
                var old = EditorControl.DrawControlOulines;
                try
                {
                    // Outlines are hidden only while the snapshot is taken and restored in the
                    // finally block, even if it throws.
                    EditorControl.DrawControlOulines = false;
                    EditorControl.CreateSnapshot(ref renderBitmap);
                }
                finally
                {
                    EditorControl.DrawControlOulines = old;
                }

                // Without a snapshot there is nothing to print, and null is returned instead of an
                // empty document.
                if (renderBitmap == null) return null;
                Image image = new Image();
                image.Source = renderBitmap;
                var blockContainer = new BlockUIContainer(image);
                return new FlowDocument(blockContainer)
                {
                    FontFamily = this.FontFamily,
                    FontSize = this.FontSize
                };
            }
        }

        /// <summary>
        /// Return DocumentPaginator with initialization title, and other usefull for printing
        /// </summary>
        /// <param name="paginator">Paginator to Wrap</param>
        /// <param name="pageSize">Specifies page size including margins, if not set paginators current PageSize will be used for the wrapper</param>
        /// <param name="margins">Specifies margins which will be substracted from the page size, if not set current margins of the printer will be used</param>
        /// <param name="pageRanges">Page ranges for the document</param>
        public DocumentPaginator CreateDocumentPaginator(DocumentPaginator paginator, Size pageSize, Thickness margins, params PageRange[] pageRanges)
        {
            // The wrapper uses the page name as the print title and the editor's font family.
            return new DocumentPaginatorWrapper(paginator, pageSize, margins, FontFamily, pageRanges)
            {
                Title = Page.Name
            };
        }
        /// <summary>
        /// Determines default margins for this document when no user preferences are available.
        /// </summary>
        public Thickness? DefaultMargins
        {
            // 48 device-independent units, which is half an inch at WPF's 96 units per inch.
            get { return new Thickness(48); }
        }

        /// <summary>
        /// Determines default orientation for this document when no user preferences are available.
        /// </summary>
        public PageOrientation? DefaultOrientation
        {
            get { return PageOrientation.Landscape; }
        }

        /// <summary>
        /// Determines if this instance can print selection
        /// </summary>
        public virtual bool SupportPrintSelection
        {
            get { return false; }
        }
        #endregion
        /// <summary>
        /// Gets the editor child page.
        /// </summary>
        /// <value>The page.</value>
        public HMIPage Page
        {
            get { return _editorControl == null ? null : _editorControl.Page; }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="PageEditor"/> class.
        /// </summary>
        ~PageEditor()
        {
            // Finalization passes false, so the Disposing event is not raised from the finalizer
            // thread.
            OnDispose(/*isDisposing:*/false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Explicit disposal raises Disposing before the cleanup.
            OnDispose(/*isDisposing:*/true);
        }

        /// <inheritdoc/>
        protected bool IsDisposing { get; private set; } = false;

        /// <inheritdoc/>
        public bool IsDisposed { get; private set; } = false;

        /// <summary>
        /// Custom delegate for disposing
        /// </summary>
        public delegate void DisposingEventHandler(PageEditor sender, EventArgs args);

        /// <summary>
        /// Occurs when the item is about to be removed from project.
        /// </summary>
        public event DisposingEventHandler Disposing;

        /// <inheritdoc/>
        protected virtual void OnDispose(bool isDisposing)
        {
            // Repeated calls return at once. The finally block always ends with IsDisposed set,
            // even if part of the cleanup throws.
            if (IsDisposed)
                return; 

            try
            {
                // IsDisposing blocks a handler of Disposing from raising the event again while it
                // is being raised.
                if (isDisposing && !IsDisposing)
                {
                    IsDisposing = true;

                    Disposing?.Invoke(this, EventArgs.Empty);

                }

                if(__ToolBoxToolBar != null)
                { 
                    __ToolBoxToolBar.Categories = null;
                }
                // Server is cleared before _container. The Server setter removes _container from
                // the root's OpenedDocuments and needs that reference.
                Server = null;
                _container = null;

                // Handlers are removed before the editor control is disposed, so events it raises
                // while disposing do not reach this editor.
                if (_editorControl != null)
                {
                    _editorControl.Loaded -= OnEditorLoaded;
                    _editorControl.ControlHostAdded -= OnControlAddedToPage;
                    _editorControl.PageLoaded -= OnPage_Loaded;
                    _editorControl.EditModeFinished -= OnEditModeFinished;
                    _editorControl.CloseContextMenu -= OnCloseContextMenu;
                    _editorControl.DisplayContextMenu -= OnDisplayContextMenu;
                    _editorControl.Selection.SelectionChanged -= OnSelectionChanged;
                    _editorControl.GotFocus -= OnEditorControlGotFocus;
                    _editorControl.LostFocus -= OnEditorControlLostFocus;
                    _editorControl.MouseDown -= OnEditorControlMouseDown;
                    _editorControl.PropertyChanged -= OnEditorControl_PropertyChanged;
                    _editorControl.Dispose();
                }
                
                // The field is cleared before the context is disposed, so a find call reached
                // during disposal sees null.
                var tmp = _quickFindReplace;
                if (tmp != null)
                {
                    _quickFindReplace = null;
                    tmp.Dispose();
                }

                if(__FindReplaceMessage!= null)
                { 
                    __FindReplaceMessage.ContentTemplateSelector = null;
                }
            }

            finally
            {
                IsDisposing = false;
                IsDisposed = true;
            }

        }

        /// <summary>
        /// The constructor always sets this validator, so the cast matches the assigned type.
        /// </summary>
        internal PageValidatorInEditorContext Validator => (PageValidatorInEditorContext)_editorControl.Validator;

        IValidatorContext IActiveElementProviderWithValidator.Validator => _editorControl.Validator;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the property name when a setter calls this without an
        /// argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var v = PropertyChanged;
            if (v != null)
                v(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Named Object Tracking

        /// <summary>
        /// Applies the control name change.
        /// </summary>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        public virtual bool ApplyControlNameChange(string oldName, string newName)
        {
            // Applies a control rename to every reference under the page host, returning what the
            // walker reports.
            return TGDLib.Utilities.ApplyNameChangeWalker(PageHost, oldName, newName);
        }

        #endregion

        // Used when an instance is loaded from the designer.
        /// <summary>
        /// Gets the PageItem assoc with the instance
        /// </summary>
        public PageItem PageItem
        {
            // Design and Server are refreshed on every set, even when the value is the same. The
            // Server setter registers this editor's container with the design's owner. A change
            // notification is always raised.
            get { return _pageItem; }
            private set
            {
                if (_pageItem != value)
                {
                    _pageItem = value;
                }
                if (_pageItem != null)
                {
                    Design = _pageItem.Design;
                    Server = Design != null ? Design.Owner : null;
                }
                NotifyPropertyChanged();
            }
        }


        /// <summary>
        /// A page editor never reports being part of a running program.
        /// </summary>
        public bool IsIncludedByRunningProgram { get { return false ; } }

        /// <summary>
        /// Gets the Design Item assoc with the instance
        /// </summary>
        public DesignItem Design { get { return _design; }
            // Raises a change notification only when the design actually changes.
            private set
            {
                if (_design != value)
                {
                    _design = value;
                    NotifyPropertyChanged();
                }
            } }

        /// <summary>
        /// Reloads the page content if its file was changed since the last save.
        /// </summary>
        public void LoadChangesFromFile()
        {
            // Resyncs the editor when the page file's last write time differs from the time
            // recorded at the last save. A missing or unreadable file counts as time 0. For
            // example, a file that exists while this session has never saved (stored time 0) is
            // resynced.
            if (Page != null)
            {
                long oldstamp = 0;
                string name = Server.BuildFileLocation(Page.FileName);

                if (System.IO.File.Exists(name))
                {
                    try
                    {
                        oldstamp = System.IO.File.GetLastWriteTime(name).Ticks;
                    }
                    catch (Exception)
                    {
                        oldstamp = 0;
                    }
                }
                if (oldstamp != _timeWrite)
                {
                    this.EditorControl.SyncWithFile(name);
                }
            }
        }

        /// <summary>
        /// Creates a new instance by retreiving it from the specified path
        /// </summary>
        /// <param name="project">The project</param>
        /// <param name="path">The search path</param>
        /// <param name="openIfNotOpened">True if the editor should be opened</param>
        /// <returns>The instance created</returns>
        /// <remarks>Parameter openIfNotOpened set to false removes the chance to return a valid instance</remarks>
        public static PageEditor GetEditorFromPath(IProject project, SearchPath path, bool openIfNotOpened)
        {
            // Returns null at the first missing step: path, design, page, or an open editor for
            // the page. With openIfNotOpened false, a page without an open editor gives null.
            if (path == null)
                return null;
            var d = project.FindItemByName<DesignItem>(path.DesignName);
            if (d == null)
                return null;
            var p = d.FindPageByName(path.PageName);
            if (p == null) 
                return null;

            if (openIfNotOpened)
            {
                // Opening goes through the hibernation path, after which the open document is
                // looked up again.
                RequestOpenEditor(project.MainWindow, p, true);
            }

            var oTClient = project.Controller.MainWindow.HasOpenedDocumentFor(p.Page);
            if (oTClient == null)
                return null;

            return oTClient.Content as PageEditor;
        }

        /// <summary>
        /// Open the editor of the component at th path and select the relevant control.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="path"></param>
        /// <param name="selectAsError"></param>
        public static void OpenEditorAndSelect(IProject project, SearchPath path, bool selectAsError)
        {
            // Opens the page, resolves the path into (object, node) pairs, and selects the
            // innermost control host on the path. Then it opens the popup that fits the first
            // event, action, binding, variable, style or key hooks entry, passing it the path
            // nodes from that entry on.
            var peditor = PageEditor.GetEditorFromPath(project, path, true);
            if (peditor == null)
                return;
            var list = peditor.EditorControl.PageHost.ResolvePath(path.ValuePath);
            if (list == null)
                return;
            bool selected = false;
            bool hosted = false;
            ControlHost ch = peditor.EditorControl.PageHost;
            for (int i = 0; i < list.Count; i++)
            {
                // Each control host in the path replaces ch and clears selected, so the control that gets
                // selected is the innermost one named by the path.
                if (list[i].Item1 is ControlHost)
                {
                    // hosted records that the path contains at least one control host. Later
                    // entries refer to ch.
                    hosted = true;
                    ch = list[i].Item1 as ControlHost;
                    selected = false;
                    // Non-final control hosts only move ch down. The last entry goes on to
                    // selection and popup handling.
                    if (i < list.Count - 1)
                        continue;
                }
                // The control is selected once, the first time a non-host entry, or the final host
                // entry, follows a host.
                if (!selected && hosted) // select
                {
                    peditor.SelectedNames = ch != null ? new string[] { ch.ContentName } : null;
                    selected = true;
                }

                // A path that names a single control host only selects that control.
                if ((list.Count == 1) && hosted) // last and hosted 
                    break;

                // The popup is anchored on the container control of the host. The page host
                // centers it; any other host places it below.
                var host = peditor.EditorControl.ContainerControlFromHost(ch);
                var me = ch == peditor.EditorControl.PageHost ? PlacementMode.Center : PlacementMode.Bottom;

                // see if an active element item descriptor can point out
                HMIEventItemDescriptor descriptor;
                // An event host opens the event action popup directly and returns, so at most one
                // popup opens.
                if (list[i].Item1 is ContentHost.EventHost eh)
                {
                    descriptor = new HMIEventItemDescriptor(new object[] { ch.Content }, new[] { eh }, peditor, peditor.Validator);
                    OpenEventActionPopupEditor(descriptor, host, me, false, list.Skip(i).Select(p => p.Item2), selectAsError, true);
                    return;
                }
                // An action is handled when its event host sits two entries earlier. The entry
                // between them is expected to be the action list.
                if ((list[i].Item1 is EventActionBase) && i > 1)
                {
                    if (list[i - 2].Item1 is ContentHost.EventHost eh2)
                    {
                        descriptor = new HMIEventItemDescriptor(new object[] { ch.Content }, new[] { eh2 }, peditor, peditor.Validator);
                        OpenEventActionPopupEditor(descriptor, host, me, false, list.Skip(i).Select(p => p.Item2), selectAsError, true);
                        return;
                    }
                }
                else if (list[i].Item1 is PropertyDataBinding && i > 0)
                {
                    var prhost = (ContentHost.PropertyHost)(list[i - 1].Item1);
                    if (list[i - 1].Item1 is IPropertyHost && (i == 1 || (list[i - 2].Item1 == ch)))
                    {
                        OpenBindingPopupEditor(prhost, new ContentHostNameProxy(ch), peditor.Validator, host, me, false, true);
                        return;
                    }
                }
                else if (list[i].Item1 is UserVariable)
                {
                    OpenUserVariablePopup(ch, host, me, peditor.Validator, list.Skip(i).Select(p => p.Item2), selectAsError, true);
                    return;
                }
                else if (list[i].Item1 is TGDData.Style)
                {
                    OpenStyleEditorPopup(peditor, ch, host, me, list.Skip(i).Select(p => p.Item2), true);
                    return;
                }
                else if (list[i].Item1 is ContentHost.PropertyHost ph && ph.Descriptor.Name == "KeyHooks")
                {
                    OpenKeyHookEditorPopup(peditor, ch, host, me, list.Skip(i).Select(p => p.Item2), selectAsError, true);
                    return;
                }
            }
        }

        /// <summary>
        /// Find a single sibling control within the current page.
        /// </summary>
        /// <param name="name">Control name to find.</param>
        /// <returns>The instance or null if not within page.</returns>
        public object FindSiblingControl(string name)
        {
            // Only names of hosts on this page are compared. Null is returned when none matches.
            var host = EditorControl.Hosts.FirstOrDefault(h => h.ContentName == name);
            return host?.Content;
        }

        private void OpenSelectionListPopup(object sender)
        {
            // With no UIElement sender, the popup is anchored on this editor instead.
            var popup = new SelectionListPopup(this);
            popup.PlacementTarget = sender as UIElement;
            popup.Placement = PlacementMode.Left;
            if (popup.PlacementTarget == null)
            {
                popup.PlacementTarget = this;
            }
            popup.IsOpen = true;
        }

        private void SelectionList_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectionListPopup(sender);
        }

        private void ScaleCombo_FixTextMargin()
        {
            // Applying the template first lets the template's named part be found. Its margin is
            // then set to zero.
            __ScaleCombo.ApplyTemplate();
            var textBox = __ScaleCombo.Template.FindName("PART_EditableTextBox", __ScaleCombo) as TextBox;
            if (textBox != null)
            {
                textBox.Margin = new Thickness(0);
            }
        }

        #region Parametrization related methods

        #region Replacement data objects
        /// <summary>
        /// Deserializes the object from the node and applies the replacement if necessary to it to return
        /// the serialized value.
        /// </summary>
        /// <param name="env">Replacement environment</param>
        /// <param name="page">TGD page instance</param>
        /// <param name="handler">Replacement logic verification handler</param>
        /// <returns></returns>
        internal bool ReplaceValue(ReplaceParams env, PageHost page, ReplaceHandler handler)
        {
            // Entry point for a replacement on the page. A leading Name property is never
            // replaced. A leading component node is looked up among the editor's hosts and handled
            // from the next node; any other path applies to the page host. For component Btn1,
            // property Text, the call continues with node 1 on Btn1.
            int num = 0;
            var node = env.Path.ValuePath[num];
            if (node.NodeName == "property" && node.Selected.ToString() == "Name")
                return false;

            string p1 = node.Selected.ToString();
            if (node.NodeName == "component")
            {
                var ch = env.Editor.__PageEditor.EditorControl.Hosts.FirstOrDefault(x => x.ContentName == p1);
                if (ch == null) return false;
                return ReplaceComponentValue(env, ++num, ch, handler);
            }

            return ReplaceComponentValue(env, num, page, handler);
        }

        /// <summary>
        /// Dispatches on the node kind at the given index. A component node descends into a child
        /// only for control hosts. Property, event, style and variable nodes call their own
        /// handlers with the next index. For component Panel, component Button, property Caption,
        /// Panel is resolved earlier, node 1 finds Button among Panel's children, and node 2 edits
        /// Caption.
        /// </summary>
        private bool ReplaceComponentValue(ReplaceParams env, int pathNode, ContentHost c, ReplaceHandler handler)
        {
            var node = env.Path.ValuePath[pathNode];
            string p1 = (node.Selected != null ? node.Selected.ToString() : null);

            var ch = c as ControlHost;

            if (ch != null && node.NodeName == "component")
            {
                var chsub = ch.Children.FirstOrDefault(x => x.ContentName == p1);
                return chsub != null && ReplaceComponentValue(env, pathNode + 1, chsub, handler);
            }
            else if (node.NodeName == "property")
            {
                var ph = c.PropertyHosts.FirstOrDefault(x => x.Descriptor.Name == p1);
                return ph != null && ReplacePropertyValue(env, pathNode + 1, c, ph, handler);
            }
            else if (node.NodeName == "event")
            {
                var eh = c.EventHosts.FirstOrDefault(x => x.Descriptor.Name == p1);
                return eh != null && ReplaceEventAction(env, pathNode + 1, c, eh.ActionList, handler);
            }
            else if (node.NodeName == "style")
            {
                var st = c.Styles.FirstOrDefault(x => x.Name == p1);
                return st != null && ReplaceStyleValue(env, pathNode + 1, c, st, handler);
            }
            else if (node.NodeName == "variable")
            {
                var uv = c.Variables.FirstOrDefault(x => x.Name == p1);
                return uv != null && ReplaceVariableValue(env, pathNode + 1, c, uv, handler);
            }

            return false;
        }

        /// <summary>
        /// A name node renames the variable through TGDData.Replace, refusing the change when null
        /// results or another variable already has the new name. Binding and ValueChanged event
        /// nodes go to their handlers.
        /// </summary>
        private bool ReplaceVariableValue(ReplaceParams env, int pathNode, ContentHost c, UserVariable variable, ReplaceHandler handler)
        {
            var path = env.Path.ValuePath[pathNode];
            if (path.NodeName == "name")
            {
                var newName = TGDData.Replace(variable.Name, env.Search, env.Replacement, env.OriginalText, variable.Name.GetType(), handler);
                if (newName == null) return false;
                if (c.Variables.Any(value => value.Name == newName))
                    return false;
                variable.Name = newName;
            }
            else if (path.NodeName == "Value")
            {
                // The value branch needs a value whose text equals the matched original text. The
                // regex then replaces every match in that text, and the result is parsed back to
                // the value's type. Value 10 with original "10", search "1" and replacement "2"
                // gives "20", stored as 20.
                if (variable.Value == null)
                    return false;

                string result = Serializers.SerializeValue(variable.Value);

                // Restrict the handling if the OriginalText is not the expected value
                if (string.CompareOrdinal(variable.Value.ToString(), env.OriginalText) != 0)
                    return false;

                result = env.Search.Replace(env.OriginalText, env.Replacement);

                try
                {
                    // A parse failure leaves the variable's value unchanged and returns false.
                    var nval = Serializers.ParseValue(result, variable.Value.GetType(), env.Editor);
                    variable.Value = nval;
                    return true;
                }
                catch { }

                return false;
            }
            else if (path.NodeName == "binding")
            {
                return ReplacePropertyBinding(env, pathNode + 1, c, variable.Binding, handler);
            }
            else if (path.NodeName == "event" && path.Selector == "ValueChanged")
            {
                return ReplaceEventAction(env, pathNode + 1, c, variable.ActionList, handler);
            }
            return false;
        }

        private bool ReplaceStyleValue(ReplaceParams env, int pathNode, ContentHost c, TGDData.Style style, ReplaceHandler handler)
        {
            // A node named "Name" renames the style unless the result is null or another style on
            // the host already has that name. Other nodes are replaced inside the style.
            if (env.Path.ValuePath[pathNode].NodeName == "Name")
            {
                var newName = TGDData.Replace(style.Name, env.Search, env.Replacement, env.OriginalText, typeof(string), handler);
                if (newName == null)
                    return false;
                if (c.Styles.Any(value => value.Name == newName))
                    return false;

                style.Name = newName;
                return true;
            }
            return style.Replace(env.Path, pathNode, env.Search, env.Replacement, env.Validator, env.OriginalText, handler);
        }

        private bool ReplaceEventAction(ReplaceParams env, int pathNode, ContentHost c, EventActionList actions, ReplaceHandler handler)
        {
            // Expects an "@Actions" node followed by an "action" node whose selected value is the
            // action's index. Selected "2" addresses the third action. Other shapes return false.
            if (env.Path.ValuePath[pathNode].NodeName == "@Actions")
            {
                var np = env.Path.ValuePath[pathNode + 1];
                if (np.NodeName == "action")
                {
                    var index = Convert.ToInt32(Convert.ChangeType(np.Selected, typeof(int)));
                    return ReplaceEventActionValue(env, pathNode + 1, c, actions, index, handler);
                }
            }
            return false;
        }

        private bool ReplaceEventActionValue(ReplaceParams env, int pathNode, ContentHost c, EventActionList eal, int index, ReplaceHandler handler)
        {
            // An index beyond the list returns false. Otherwise the action's expression and
            // comment suffix are replaced as text and parsed back into a new action.
            if (eal == null || index >= eal.Actions.Count)
                return false;

            var eab = eal.Actions[index];
            string s = eab.ExpressionString + eab.CommentSuffix;
            s = TGDData.Replace(s, env.Search, env.Replacement, env.OriginalText, eab.GetType(), handler);
            if (s == null)
                return false;
            try
            {
                var ax = EventActionBase.FromExpression(s, 0);
                if (ax == null)
                    return false;

                // The action is replaced only after it parses. Errors or a null parse leave the
                // list unchanged.
                eal.Actions[index] = ax;
                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Handles, in order: a binding node (only when the property is bound), value host
        /// properties, values that implement IFindReplace, and plain values. A plain value is
        /// serialized, replaced, and parsed back to the property type. For the Name property the
        /// result must still be an identifier: replacing "Button" with "2" in "Button1" gives "21",
        /// which is refused.
        /// </summary>
        private bool ReplacePropertyValue(ReplaceParams env, int pathNode, ContentHost c, ContentHost.PropertyHost ph, ReplaceHandler handler)
        {
            if (env.Path.ValuePath[pathNode].NodeName == "binding")
            {
                if (!ph.IsBound)
                    return false;

                return ReplacePropertyBinding(env, pathNode + 1, c, ph.Binding, handler);
            }

            // Check if property is IValueHost
            if (ph.ValueHost != null)
            {
                return ReplaceValueHostValue(env, pathNode + 1, ph, ph.ValueHost, handler);
            }

            var value = c.GetValueThroughDescriptor(ph.Descriptor);
            if (value == null)
                return false;

            // Handles all TGD values nodes.
            var tgd = value as IFindReplace;
            if (tgd != null)
            {
                return tgd.Replace(env.Path, pathNode + 1, env.Search, env.Replacement, env.Validator, env.OriginalText, handler);
            }

            var result = Serializers.SerializeValue(value);
            result = TGDData.Replace(result, env.Search, env.Replacement, env.OriginalText, value.GetType(), handler);
            if (result == null)
                return false;

            // verify that name is a valid identifier
            if (ph.Descriptor.Name == "Name" && !TGDLib.Utilities.IsIdentifier(result))
                return false;
            
            try
            {
                // Parse or set failures are swallowed and reported as false. The property then
                // keeps its old value.
                var nv2 = Serializers.ParseValue(result, ph.Descriptor.PropertyType, env.Editor);
                c.SetValueThroughDescriptor(nv2, ph.Descriptor);
                return true;
            }
            catch { }

            return false;
        }

        private bool ReplacePropertyBinding(ReplaceParams env, int pathNode, ContentHost c, PropertyDataBinding binding, ReplaceHandler handler)
        {
            if (binding == null)
                return false;

            // Only a "mcsource" node is handled. The source's read expression is replaced as text
            // and parsed back. A null result or an exception returns false without changing the
            // binding.
            if (env.Path.ValuePath[pathNode].NodeName == "mcsource")
            {
                try
                {
                    var outxx = TGDData.Replace(binding.MCSource.ToExecRead(), env.Search, env.Replacement, env.OriginalText, binding.MCSource.GetType(), handler);
                    if (outxx == null) return false;
                    var mcsource = MCSourceBase.FromExpression(outxx, 0, true);
                    if (mcsource == null)
                        return false;

                    binding.MCSource = mcsource;
                    return true;
                }
                catch { }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Converts the value host to a TGD value, runs the replacement on that value, and writes
        /// it back with FromTGDValue. A clone is taken before the write.
        /// </summary>
        private bool ReplaceValueHostValue(ReplaceParams env, int pathNode, ContentHost.PropertyHost ph, IValueHost valueHost, ReplaceHandler handler)
        {
            if (valueHost == null)
                return false;

            var steppedPathNode = env.Path.ValuePath[pathNode];
            var step = valueHost.ToTGDValue();
            if (!((IFindReplace)step).Replace(env.Path, pathNode, env.Search, env.Replacement, env.Validator, env.OriginalText, handler))
                return false;

            var src = valueHost.Clone(env.Editor.EditorControl);

            try
            {
                valueHost.FromTGDValue(step, env.Editor.EditorControl);
                return true;
            }
            catch
            {
                valueHost = src; // Reset object.
            }

            return false;
        }

        /// <summary>
        /// Only editable sources are changed. The replaced read expression is parsed with the last
        /// argument false, and the binding's source is set only when parsing succeeds.
        /// </summary>
        private bool ReplaceMCSourceBaseValue(ReplaceParams env, int pathNode, PropertyDataBinding propertyDataBinding, MCSourceBase mcSourceBase, ReplaceHandler handler)
        {
            if (!mcSourceBase.IsEditable)
                return false;
            string s = mcSourceBase.ToExecRead();
            s = TGDData.Replace(s, env.Search, env.Replacement, env.OriginalText, mcSourceBase.GetType(), handler);
            try
            {
                var ax = MCSourceBase.FromExpression(s, 0, false);
                if (ax != null)
                {
                    propertyDataBinding.MCSource = ax;
                    return true;
                }
            }
            catch { }

            return false;
        }

        #endregion

        #endregion

        #region Popup Handlers

        /// <summary>
        /// Display a popup to edit MC event actions.
        /// </summary>
        /// <param name="eid">Event item descriptor for the action event popup.</param>
        /// <param name="placementTarget">Parent instance to place the popup on.</param>
        /// <param name="placementMode">Popup placement mode.</param>
        /// <param name="modifiedState">State of the popup, can be restored when re-opening after child popup operation.</param>
        /// <param name="subElement">Specific search path position, search path represents an action line</param>
        /// <param name="selectAsError">Select the specific action item as error color.</param>
        /// <returns>True unless an instance was awaken.</returns>
        public static bool OpenEventActionPopupEditor(IHmiEventItemDescriptor eid, UIElement placementTarget, PlacementMode placementMode, bool modifiedState, IEnumerable<SearchPath.Node> subElement = null, bool selectAsError = false, bool deferred = false)
        {
            // Needs a descriptor for exactly one instance. An "action" node with the "#" selector
            // gives the action to select, and -1 selects none. When deferred, opening is queued at
            // Background priority on the page editor's dispatcher and true is returned at once;
            // otherwise the popup's IsOpen is returned.
            if (eid == null || !eid.HasSingleInstance)
                return false;

            var selectedAction = -1;
            var seleAddition = subElement != null ? SearchPath.FindNode(subElement, "action", "#") : null;
            if (seleAddition != null)
            {
                seleAddition.SelectedToInt(out selectedAction);
            }

            if (deferred)
            {
                eid.Validator.PageEditor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OpenEventActionPopupEditorInternal(eid, selectedAction, placementTarget, placementMode, modifiedState, subElement, selectAsError);
                }), DispatcherPriority.Background);
                return true;
            }
            return OpenEventActionPopupEditorInternal(eid, selectedAction, placementTarget, placementMode, modifiedState, subElement, selectAsError).IsOpen;
        }

        /// <summary>
        /// One shared popup instance is reused. It is force-closed before new data is loaded, then
        /// placed and opened.
        /// </summary>
        static EventActionPopup OpenEventActionPopupEditorInternal(IHmiEventItemDescriptor eid, int selectedAction, UIElement placementTarget, PlacementMode placementMode, bool modifiedState, IEnumerable<SearchPath.Node> subElement, bool selectAsError)
        {
            // Acquire Popup instance.
            var popup = EventActionPopup.GetInstance(/*createOnNeed:*/true);
            popup.ForceClose(false);
            popup.PlacementTarget = placementTarget;
            popup.Placement = placementMode;
            popup.LoadData(eid, selectedAction, selectAsError);
            popup.IsModified = modifiedState;
            popup.IsOpen = true;

            return popup;
        }


        /// <summary>
        /// Per-thread binding popup. Its Closed handler clears its data context and clears the slot
        /// only when the closing popup is still the current one.
        /// </summary>
        [ThreadStatic]
        static private BindingPopup _bindingPopup;

        /// <summary>
        /// Expects _bindingPopup to be set already by GetBindingPopup. When deferred, opening is
        /// queued on the target's dispatcher.
        /// </summary>
        static void OpenBindingPopup(UIElement placementTarget, PlacementMode placementMode, bool deferred)
        {
            _bindingPopup.PlacementTarget = placementTarget;
            _bindingPopup.Placement = placementMode;
            if (deferred)
            {
                placementTarget.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _bindingPopup.IsOpen = true;
                }), DispatcherPriority.Background);
            }
            else
            {
                _bindingPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Creates or gets an instance of BindingPopup
        /// </summary>
        /// <param name="createOnNeed">Whether or not the instance should be created if none available</param>
        /// <returns>The instance of BindingPopup or null</returns>
        public static BindingPopup GetBindingPopup(bool createOnNeed)
        {
            // Creates the popup only on request and when the slot is empty. A closed popup drops
            // its data context, so it holds no binding copy.
            if (_bindingPopup == null && createOnNeed)
            {
                _bindingPopup = new BindingPopup();
                _bindingPopup.Closed += (s, a) =>
                {
                    var bp = s as BindingPopup;
                    if (bp != null)
                    {
                        bp.DataContext = null;
                        if (_bindingPopup == bp)
                        {
                            _bindingPopup = null;
                        }
                    }
                };
            }
            return _bindingPopup;
        }

        /// <summary>
        /// Display a popup to edit MC data bindings for properties.
        /// </summary>
        /// <param name="bindingHolder">Instance of a binding holder providing a data binding</param>
        /// <param name="controlNameContext">The context name</param>
        /// <param name="validator">Validator context.</param>
        /// <param name="placementTarget">Parent of popup placement.</param>
        /// <param name="placementMode">Placement mode of popup.</param>
        /// <param name="modifiedState">Modified state of popup to keep if popup may be re-opened.</param>
        public static void OpenBindingPopupEditor(IBindingHolder bindingHolder, INamed controlNameContext, IValidatorInEditorContext validator, UIElement placementTarget, PlacementMode placementMode, bool modifiedState, bool deferred = false)
        {
            // Returns without a holder or when the holder is not bindable. The popup edits a copy
            // of the binding, and Tag keeps the original holder. With no binding and DirectEdit
            // off, a menu for choosing the source type opens first, and its Closed handler opens
            // the popup. IsModified is reset in both branches.
            if (bindingHolder == null || !bindingHolder.IsBindable)
                return;

            var popup = GetBindingPopup(true);
            popup.ForceClose(false);
            ValidatorHelper.SetValidator(_bindingPopup, validator);
            popup.DataContext = bindingHolder.GetBindingCopy();
            popup.Tag = bindingHolder;

            if ((bindingHolder.Binding == null) && (!Properties.Settings.Default.DirectEdit))
            {
                var cm = _bindingPopup.__BindingEditor.__MCSource.TryFindResource("MCObjectContextMenu") as ContextMenu;
                if (cm != null)
                {
                    // Removing before adding keeps a single subscription when the same menu is
                    // opened again.
                    cm.Closed -= OnMCSourceTypeContextMenu_Closed;
                    cm.Closed += OnMCSourceTypeContextMenu_Closed;
                    cm.PlacementTarget = placementTarget;
                    cm.Placement = PlacementMode.Bottom;
                    cm.IsOpen = true;
                }
            }
            else
            {
                OpenBindingPopup(placementTarget, placementMode, deferred);
            }

            popup.__BindingEditor.IsModified = false;
        }

        /// <summary>
        /// Removes itself from the menu. When the binding copy now has a source, the popup is
        /// opened under the menu's target and the source editor's next context menu is tried.
        /// </summary>
        static void OnMCSourceTypeContextMenu_Closed(object sender, EventArgs e)
        {
            var cm = sender as ContextMenu;
            if (cm != null)
            {
                cm.Closed -= OnMCSourceTypeContextMenu_Closed;
                if (_bindingPopup != null)
                {
                    var pdb = _bindingPopup.DataContext as PropertyDataBinding;
                    if (pdb != null)
                    {
                        if (pdb.MCSource != null) // Workaround detecting if user makes a choice
                        {
                            if (_bindingPopup.Tag is IBindingHolder)
                            {
                                OpenBindingPopup(cm.PlacementTarget, PlacementMode.Bottom, false);
                            }
                            _bindingPopup.__BindingEditor.__MCSource.TryOpenNextContextMenu();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-thread variables popup. Closing clears its data and empties the slot, so the next
        /// call builds a new instance.
        /// </summary>
        [ThreadStatic]
        static private VariablesPopup _variablesPopup;
        /// <summary>
        /// Display a popup to manage user variables.
        /// </summary>
        /// <param name="ch">Target control to receive variables.</param>
        /// <param name="validator">Validator contect.</param>
        /// <param name="placementTarget">Parent of popup placement.</param>
        /// <param name="placementMode">Macement mode of popup to place.</param>
        public static void OpenUserVariablePopup(ContentHost ch, UIElement placementTarget, PlacementMode placementMode, IValidatorInEditorContext validator, IEnumerable<SearchPath.Node> subElement = null, bool selectAsError = false, bool deferred = false)
        {
            // A null validator throws before any popup is created.
            if (validator == null)
                throw new System.ArgumentNullException(nameof(validator));

            if (_variablesPopup == null)
            {
                _variablesPopup = new VariablesPopup();
                _variablesPopup.Closed += (s, a) =>
                {
                    var vp = s as VariablesPopup;
                    if (vp != null)
                    {
                        vp.LoadData(null, null, null);
                        _variablesPopup = null;
                    }
                };
            }
            // The popup is force-closed before new data is loaded, so any earlier content is
            // discarded first. IsModified starts false.
            _variablesPopup.ForceClose(false);
            _variablesPopup.LoadData(ch, validator, subElement, selectAsError);
            _variablesPopup.PlacementTarget = placementTarget;
            _variablesPopup.Placement = placementMode;
            _variablesPopup.IsModified = false;
            if (deferred)
            {
                validator.PageEditor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _variablesPopup.IsOpen = true;
                }), DispatcherPriority.Background);
            }
            else
            {
                _variablesPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Allow the user to configure a property's style settings.
        /// </summary>
        /// <param name="forControl"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        /// <param name="subElement"></param>
        public static void OpenStyleEditorPopup(PageEditor pe, ContentHost forControl, UIElement placementTarget, PlacementMode placementMode, IEnumerable<SearchPath.Node> subElement = null, bool deferred = false)
        {
            // When deferred, opening is queued at Background priority on the editor's dispatcher;
            // otherwise it opens at once.
            if (deferred)
            {
                pe.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OpenStyleEditorPopupInternal(pe, forControl, placementTarget, placementMode, subElement);
                }), DispatcherPriority.Background);
            }
            else
            {
                OpenStyleEditorPopupInternal(pe, forControl, placementTarget, placementMode, subElement);
            }
        }
        /// <summary>
        /// A new popup is built on every call after the previous one is force-closed. Its Closed
        /// handler clears the slot only while the slot still holds that popup.
        /// </summary>
        static StyleEditorPopup OpenStyleEditorPopupInternal(PageEditor pe, ContentHost forControl, UIElement placementTarget, PlacementMode placementMode, IEnumerable<SearchPath.Node> subElement = null)
        {
            if (s_StyleEditorPopup != null)
            {
                s_StyleEditorPopup.ForceClose(false);
            }
            s_StyleEditorPopup = new StyleEditorPopup(pe, forControl, subElement);
            s_StyleEditorPopup.Closed += (s, e) =>
            {
                if (s_StyleEditorPopup == s)
                {
                    s_StyleEditorPopup = null;
                }
            };
            s_StyleEditorPopup.PlacementTarget = placementTarget;
            s_StyleEditorPopup.Placement = placementMode;
            s_StyleEditorPopup.IsModified = false;
            s_StyleEditorPopup.IsOpen = true;
            return s_StyleEditorPopup;
        }
        /// <summary>
        /// Opens the library image browser popup.
        /// </summary>
        /// <param name="forControl"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        /// <param name="subElement"></param>
        public static void OpenImageLibraryBrowserPopup(PageEditor pe, ContentHost forControl, UIElement placementTarget, PlacementMode placementMode, Action<IHmiPropertyItemDescriptor,string[]> onSelectionDone, IEnumerable<SearchPath.Node> subElement = null, bool selectAsError = false, bool deferred = false)
        {
            // Wraps the control's named property host in a single-instance descriptor and forwards
            // to the descriptor overload. Nothing opens when the control lacks that property, and
            // exceptions are logged, not thrown.
            try
            {
                var ph = forControl.PropertyHosts.FirstOrDefault(x => x.Descriptor.Name == "KeyHooks");
                if (ph != null)
                {
                    OpenImageLibraryBrowserPopup(new HMIPropertyItemDescriptor(new object[] { forControl.Content }, new[] { ph }, pe, pe.Validator), placementTarget, placementMode, onSelectionDone, subElement, selectAsError, deferred);
                }
            }
            catch(Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
        }
        /// <summary>
        /// Same replacement pattern as the style popup: force-close the old one, build a new one
        /// with the selection callback, clear the slot only on its own close.
        /// </summary>
        static SelectLibraryImageEditorPopup OpenLibraryImageBrowserPopupInternal(IHmiPropertyItemDescriptor pid, UIElement placementTarget, PlacementMode placementMode, Action<IHmiPropertyItemDescriptor, string[]> onSelectionDone, IEnumerable<SearchPath.Node> subElement, bool selectAsError)
        {
            if (s_LibraryImageBrowserPopup != null)
            {
                s_LibraryImageBrowserPopup.ForceClose(false);
            }
            s_LibraryImageBrowserPopup = new SelectLibraryImageEditorPopup(pid, onSelectionDone);
            s_LibraryImageBrowserPopup.Closed += (s, e) =>
            {
                if (s_LibraryImageBrowserPopup == s)
                {
                    s_LibraryImageBrowserPopup = null;
                }
            };
            s_LibraryImageBrowserPopup.PlacementTarget = placementTarget;
            s_LibraryImageBrowserPopup.IsModified = false;
            s_LibraryImageBrowserPopup.Placement = placementMode;
            s_LibraryImageBrowserPopup.IsOpen = true;
            return s_LibraryImageBrowserPopup;
        }
        /// <summary>
        /// Opens the library image browser popup.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        /// <param name="onSelectionDone"></param>
        /// <param name="subElement"></param>
        /// <param name="selectAsError"></param>
        /// <param name="deferred"></param>
        public static void OpenImageLibraryBrowserPopup(IHmiPropertyItemDescriptor pid, UIElement placementTarget, PlacementMode placementMode, Action<IHmiPropertyItemDescriptor, string[]> onSelectionDone, IEnumerable<SearchPath.Node> subElement, bool selectAsError, bool deferred)
        {
            // Deferred opening is queued on the dispatcher of the descriptor's editor.
            if (deferred)
            {
                pid.Editor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OpenLibraryImageBrowserPopupInternal(pid, placementTarget, placementMode, onSelectionDone, subElement, selectAsError);
                }), DispatcherPriority.Background);
            }
            else
            {
                OpenLibraryImageBrowserPopupInternal(pid, placementTarget, placementMode, onSelectionDone, subElement, selectAsError);
            }
        }

        /// <summary>
        /// Opens the image selection popup.
        /// </summary>
        /// <param name="forControl"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        /// <param name="subElement"></param>
        public static void OpenSelectImageEditorPopup(PageEditor pe, ContentHost forControl, UIElement placementTarget, PlacementMode placementMode, IEnumerable<SearchPath.Node> subElement = null, bool selectAsError = false, bool deferred = false)
        {
            // Builds a descriptor from the control's named property host and forwards it. Failures
            // are logged and nothing opens.
            try
            {
                var ph = forControl.PropertyHosts.FirstOrDefault(x => x.Descriptor.Name == "KeyHooks");
                if (ph != null)
                {
                    OpenSelectImageEditorPopup(new HMIPropertyItemDescriptor(new object[] { forControl.Content }, new[] { ph }, pe, pe.Validator), placementTarget, placementMode, subElement, selectAsError, deferred);
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
        }
        /// <summary>
        /// The previous image popup is force-closed and a new one is built for the descriptor. The
        /// slot is cleared only by the current popup's close.
        /// </summary>
        static SelectImageEditorPopup OpenSelectImageEditorPopupInternal(IHmiPropertyItemDescriptor pid, UIElement placementTarget, PlacementMode placementMode, IEnumerable<SearchPath.Node> subElement, bool selectAsError)
        {
            if (s_selectImageEditorPopup != null)
            {
                s_selectImageEditorPopup.ForceClose(false);
            }
            s_selectImageEditorPopup = new SelectImageEditorPopup(pid);
            s_selectImageEditorPopup.Closed += (s, e) =>
            {
                if (s_selectImageEditorPopup == s)
                {
                    s_selectImageEditorPopup = null;
                }
            };
            s_selectImageEditorPopup.PlacementTarget = placementTarget;
            s_selectImageEditorPopup.IsModified = false;
            s_selectImageEditorPopup.Placement = placementMode;
            s_selectImageEditorPopup.IsOpen = true;
            return s_selectImageEditorPopup;
        }
        /// <summary>
        /// Opens the image selection popup.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        /// <param name="subElement"></param>
        /// <param name="selectAsError"></param>
        /// <param name="deferred"></param>
        public static void OpenSelectImageEditorPopup(IHmiPropertyItemDescriptor pid, UIElement placementTarget, PlacementMode placementMode, IEnumerable<SearchPath.Node> subElement, bool selectAsError, bool deferred = false)
        {
            // When deferred, opening is queued at Background priority on the descriptor editor's
            // dispatcher.
            if (deferred)
            {
                pid.Editor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OpenSelectImageEditorPopupInternal(pid, placementTarget, placementMode, subElement, selectAsError);
                }), DispatcherPriority.Background);
            }
            else
            {
                OpenSelectImageEditorPopupInternal(pid, placementTarget, placementMode, subElement, selectAsError);
            }
        }

        /// <summary>
        /// Opens the insert symbol editor popup.
        /// </summary>
        /// <param name="fontFamily"></param>
        /// <param name="onInsert"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        static SelectCharacterEditorPopup OpenInsertSymbolEditorPopupInternal(System.Windows.Media.FontFamily fontFamily, Action<string> onInsert, UIElement placementTarget, PlacementMode placementMode)
        {
            // The target font decides which characters the popup offers. Each selection is passed
            // to onInsert.
            if (s_selectCharEditorPopup != null)
            {
                s_selectCharEditorPopup.ForceClose(false);
            }
            s_selectCharEditorPopup = new SelectCharacterEditorPopup(onInsert);
            s_selectCharEditorPopup.TargetFontFamily = fontFamily;
            s_selectCharEditorPopup.Closed += (s, e) =>
            {
                if (s_selectCharEditorPopup == s)
                {
                    s_selectCharEditorPopup = null;
                }
            };
            s_selectCharEditorPopup.PlacementTarget = placementTarget;
            s_selectCharEditorPopup.IsModified = false;
            s_selectCharEditorPopup.Placement = placementMode;
            s_selectCharEditorPopup.IsOpen = true;
            return s_selectCharEditorPopup;
        }
        /// <summary>
        /// Opens the insert symbol editor popup.
        /// </summary>
        /// <param name="fontFamily"></param>
        /// <param name="onInsert"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        /// <param name="deferred"></param>
        public static void OpenInsertSymbolEditorPopup(FontFamily fontFamily, Action<string> onInsert, UIElement placementTarget, PlacementMode placementMode, System.Windows.Threading.Dispatcher deferred)
        {
            // A non-null dispatcher defers the open at Background priority; null opens at once.
            if (deferred != null)
            {
                deferred.BeginInvoke(new Action(() =>
                {
                    OpenInsertSymbolEditorPopupInternal(fontFamily, onInsert, placementTarget, placementMode);
                }), DispatcherPriority.Background);
            }
            else
            {
                OpenInsertSymbolEditorPopupInternal(fontFamily, onInsert, placementTarget, placementMode);
            }
        }

        /// <summary>
        /// Allow the user to configure keyboard hooks
        /// </summary>
        /// <param name="forControl"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        /// <param name="subElement"></param>
        public static void OpenKeyHookEditorPopup(PageEditor pe, ContentHost forControl, UIElement placementTarget, PlacementMode placementMode, IEnumerable<SearchPath.Node> subElement = null, bool selectAsError = false, bool deferred = false)
        {
            // Builds a descriptor from the control's KeyHooks property host and forwards it.
            // Controls without that property open nothing, and failures are logged.
            try
            {
                var ph = forControl.PropertyHosts.FirstOrDefault(x => x.Descriptor.Name == "KeyHooks");
                if (ph != null)
                {
                    OpenKeyHookEditorPopup(new HMIPropertyItemDescriptor(new object[] { forControl.Content }, new[] { ph }, pe, pe.Validator), placementTarget, placementMode, subElement, selectAsError, deferred);
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
        }
        /// <summary>
        /// The popup receives the descriptor editor's validator, the path nodes and the error flag,
        /// so the referenced hook can be selected.
        /// </summary>
        static KeyHooksPopup OpenKeyHookEditorPopupInternal(IHmiPropertyItemDescriptor pid, UIElement placementTarget, PlacementMode placementMode, IEnumerable<SearchPath.Node> subElement, bool selectAsError)
        {
            if (s_KeyHooksPopup != null)
            {
                s_KeyHooksPopup.ForceClose(false);
            }
            s_KeyHooksPopup = new KeyHooksPopup(pid, pid.Editor.Validator, subElement, selectAsError);
            s_KeyHooksPopup.Closed += (s, e) =>
            {
                if (s_KeyHooksPopup == s)
                {
                    s_KeyHooksPopup = null;
                }
            };
            s_KeyHooksPopup.PlacementTarget = placementTarget;
            s_KeyHooksPopup.IsModified = false;
            s_KeyHooksPopup.Placement = placementMode;
            s_KeyHooksPopup.IsOpen = true;
            return s_KeyHooksPopup;
        }
        /// <summary>
        /// Allow the user to configure keyboard hooks
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="placementTarget"></param>
        /// <param name="placementMode"></param>
        /// <param name="subElement"></param>
        /// <param name="selectAsError"></param>
        /// <param name="deferred"></param>
        public static void OpenKeyHookEditorPopup(IHmiPropertyItemDescriptor pid, UIElement placementTarget, PlacementMode placementMode, IEnumerable<SearchPath.Node> subElement, bool selectAsError, bool deferred)
        {
            // When deferred, opening is queued at Background priority on the descriptor editor's
            // dispatcher.
            if (deferred)
            {
                pid.Editor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OpenKeyHookEditorPopupInternal(pid, placementTarget, placementMode, subElement, selectAsError);
                }), DispatcherPriority.Background);
            }
            else
            {
                OpenKeyHookEditorPopupInternal(pid, placementTarget, placementMode, subElement, selectAsError);
            }
        }
        #endregion

        #region IDocumentControl Members

        /// <summary>
        /// Without an editor control the document counts as unmodified.
        /// </summary>
        public bool IsModified
        {
            get
            {
                if (_editorControl == null)
                    return false;
                return _editorControl.IsPageModified;
            }
        }

        public bool IsLocked
        {
            get { return false; }
        }

        private void DeveloperTestButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Focus goes to the editor control when the document is activated.
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get { return _editorControl; }
        }

        /// <summary>
        /// Group, design and page item, in that order, with nulls left out.
        /// </summary>
        public IEnumerable DataPath
        {
            get { return new object[] { Design != null ? Design.Group : null, Design, PageItem }.Where(p => p != null); }
        }

        /// <summary>
        /// One active content host gives "HMI/" plus its component's help keyword. Any other
        /// non-null set of active elements, including an empty one or a single non-host, gives the
        /// component list topic. A null set gives the page editor topic, and no editor gives "HMI".
        /// </summary>
        public string HelpKeyword
        {
            get
            {
                if (_editorControl != null)
                {
                    var elements = _editorControl.GetActiveElements;
                    if (elements != null)
                    {
                        if (elements.Count() == 1)
                        {
                            var host = elements.First() as ContentHost;
                            if (host != null)
                            {
                                var component = _editorControl.TGTFilter.ParentTGT.FindComponent(host.Content.GetType().FullName);
                                return "HMI/" + component.HelpKeyword;
                            }
                        }
                        return "HMI/Available_HMI_Components";
                    }
                    return "HMI/HMI_Page_Editor";
                }
                return "HMI";
            }
        }

        /// <summary>
        /// Saves the page to its file.
        /// </summary>
        /// <param name="messageOnError">True if an error should be reported to the user</param>
        /// <returns>False if the page could not be saved</returns>
        public bool SaveDocument(bool messageOnError)
        {
            // Ends the current edit mode before serializing. Returns false when the design, its
            // owner, or the page within that owner is missing, or when writing fails; the page
            // then stays modified. A successful save records the file time, clears the modified
            // flag, updates the elements in use, and moves the find iterator onto the new data.
            // Without an editor it returns true.
            if (_editorControl != null)
            {
                _editorControl.Mode = null;

                var design = Design;
                if (design == null)
                    return false;

                var root = design.Owner;
                if (root == null)
                    return false;

                if (!root.Pages.Any(x => x.Name == Page.Name))
                    return false;

                var tgd = _editorControl.SaveToTGD();
                // The saved data is stamped with the design's compatibility.
                tgd.UpdateCompatibility(design.Compatibility);

                string fileName = Server.BuildFileLocation(_editorControl.Page.FileName);
                try
                {
                    tgd.Save(fileName, false, null);
                    _timeWrite = System.IO.File.GetLastWriteTime(fileName).Ticks;
                }
                catch (Exception ex)
                {
                    // Write errors are shown only when messageOnError is set. Lost focus saves
                    // pass false and fail silently.
                    if (messageOnError)
                    {
                        MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Properties.Localizable.StrError, ex, Properties.Localizable.StrCannotSaveTGDFile + ex.Message);
                    }
                    return false;
                }

                _editorControl.IsPageModified = false;
                design.Owner.UpdateElementsInUse(Page.FileName);
                _quickFindReplace.UpdateQuickFind();
            }
            return true;
        }

        public IProjectItem Document
        {
            get { return _design; }
        }

        /// <summary>
        /// Creates the editor, then binds the container title to Page.Name and subscribes
        /// container_Closed. It sets Server from the page owner and activates or installs the
        /// container. Returns null when creation failed.
        /// </summary>
        internal static IDocumentControl InstallInDocumentContent(IDocumentContainer container, Hibernated hibernated, bool activate)
        {
            var editor = CreateFromHibernation(container, hibernated, activate);
            if (editor == null)
                return null;

            editor._container = container;
            container.SetTitleBinding(new Binding("Page.Name") { Source = editor });
            container.Closed += editor.container_Closed;
            container.Content = editor;

            var root = editor.Page.Owner as RootItem;
            editor.Server = root;

            if (activate) container.Activate();
            else container.Install();

            return editor;
        }

        /// <summary>
        /// Runs in this order: unsubscribe from the container, save pending changes, unload the
        /// page, remove the forwarded event handler while the editor control still exists, clear
        /// Server to unregister the container, dispose the control, drop the global subscriptions,
        /// and dispose this editor.
        /// </summary>
        private void container_Closed(object sender, EventArgs e)
        {
            if (Container != null)
            {
                Container.Closed -= container_Closed;
            }
            if (IsModified)
            {
                SaveDocument(true);
            }
            if (_editorControl != null)
            {
                _editorControl.UnloadPage();
            }
            ActiveElementChanged -= OnActiveElementChanged;
            Server = null;
            if (_editorControl != null)
            {
                _editorControl.Dispose();
            }
            Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
            MPSingletons.MainWindow.ToolsRegistry.ToolUnregistered -= OnToolsRegistryToolUnregistered;
            MPSingletons.MainWindow.ActiveDocumentChanged -= OnMainWindowActiveDocumentChanged;
            Dispose();
        }
        #endregion

        #region Page related stuff

        /// <summary>
        /// Created once per thread and shared by every page editor on that thread.
        /// </summary>
        public UIElement ToolBoxContent
        {
            get { return s_toolBoxContent ?? (s_toolBoxContent = CreateToolBoxContentControl()); }
        }

        public string ToolBoxId { get { return "HMIPageEditor"; } }

        /// <summary>
        /// Gets the enumeration of active elements being provided by the document.
        /// </summary>
        public IEnumerable<object> GetActiveElements =>
            _editorControl?.GetActiveElements;

        /// <summary>
        /// Gets the enumeration of all elements being provided by the document.
        /// </summary>
        public IEnumerable<object> GetAllElements => _editorControl.GetAllElements;

        /// <summary>
        /// Event for a change in the active element source.
        /// </summary>
        public event EventHandler ActiveElementChanged
        {
            // Forwards to the editor control's event, so subscribers attach to _editorControl. It
            // needs the control from InitializeComponent.
            add { _editorControl.ActiveElementChanged += value; }
            remove { _editorControl.ActiveElementChanged -= value; }
        }

        /// <summary>
        /// Event for a change in the collection of elements.
        /// </summary>
        public event EventHandler ElementCollectionChanged
        {
            add { _editorControl.ElementCollectionChanged += value; }
            remove { _editorControl.ElementCollectionChanged -= value; }
        }

        /// <summary>
        /// Sets a new selection providing a collection of elements
        /// </summary>
        public void SetActiveElements(IEnumerable<object> elements)
        {
            _editorControl.SetActiveElements(elements);
        }

        private RootItem _server = null;

        /// <summary>
        /// Keeps the root's OpenedDocuments in step: switching from root A to B removes the
        /// container from A and adds it to B unless B already lists it. Setting the same root does
        /// nothing.
        /// </summary>
        public RootItem Server {
            get
            {
                return _server;
            }
            set
            {
                if (_server != value)
                {
                    if (_server != null)
                    {
                        _server.OpenedDocuments.Remove(_container);
                    }
                    _server = value;
                    if (_server != null && !_server.OpenedDocuments.Contains(_container))
                    {
                        _server.OpenedDocuments.Add(_container);
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Creates the toolbox content presenter
        /// </summary>
        static ToolBoxContentControlEx CreateToolBoxContentControl()
        {
            // Builds the shared toolbox presenter. Templates come from the HMI toolbox resource
            // dictionary, and the component library resources serve as its dynamic dictionary.
            // Items can be dragged out but nothing can be dropped in.
            var converter = new ToolBoxItemContentConverter()
            {
                TemplateCustomCategory = HMIToolboxControlResourceDictionary.Instance["HMIComponentLibraryToolBoxCategory_Custom"] as DataTemplate,
                TemplateCustomComponent = HMIToolboxControlResourceDictionary.Instance["HMIToolBoxLibraryComponent_Custom"] as DataTemplate,
                TemplateStandartCategory = HMIToolboxControlResourceDictionary.Instance["HMIComponentLibraryToolBoxCategory_Standart"] as DataTemplate,
                TemplateStandartComponent = HMIToolboxControlResourceDictionary.Instance["HMIToolBoxLibraryComponent_Standart"] as DataTemplate
            };
            return new ToolBoxContentControlEx()
            {
                AllowDrag = true,
                AllowDrop = false,
                ShowInfoPanel = true,
                ShowToolSettingsButton = true,
                Config = new HMIToolBoxHelper.HMIToolBoxConfigNew(),
                SettingsButtonDataTemplate = HMIToolboxControlResourceDictionary.Instance["HMIToolBoxSettingsButtonTemplate"] as DataTemplate,
                ItemTemplateSelector = { ParentSelector = converter },
                Resources = { MergedDictionaries = { HMIToolboxControlResourceDictionary.Instance} },
                ToolBoxDynamicDictionary = ComponentLib.HMIComponentLibrary.ComponentLibraries.LibraryWpfResources
            };
        }

        /// <summary>
        /// Per-thread toolbox presenter, created lazily by ToolBoxContent.
        /// </summary>
        [ThreadStatic]
        static ToolBoxContentControlEx s_toolBoxContent = null;
        /// <summary>
        /// Computed from the first loaded design's compatibility on a thread and reused afterwards.
        /// Later pages on the same thread get the same tool set.
        /// </summary>
        [ThreadStatic]
        static HMIToolBoxHelper.ToolboxTools _lastTools = null;

        public void ResetToolBox()
        {
        }

        /// <summary>
        /// The content of each added host is registered with the TGT filter, which HelpKeyword
        /// later uses to find the component.
        /// </summary>
        void OnControlAddedToPage(object sender, ControlHostEventArgs e)
        {
            ControlHost con = e.ControlHost;
            if (con != null && con.Content != null)
            {
                this._editorControl.TGTFilter.AddComponent(con.Content);
            }
        }

        /// <summary>
        /// Sets the toolbar categories from the cached tools. The toolbox configuration is reloaded
        /// only when the tools object's hash code differs from the presenter's label, so the shared
        /// presenter loads its configuration once per tools object. Without tools, the categories
        /// are cleared and an empty configuration with label 0 is loaded.
        /// </summary>
        void OnPage_Loaded(object sender, EventArgs e)
        {
            var dpi = Design;
            if (dpi != null)
            {
                if (_lastTools == null)
                {
                    _lastTools = HMIToolBoxHelper.GetToolboxContentFor(dpi.Compatibility);
                }
                ToolBoxContentControlEx tbc = ToolBoxContent as ToolBoxContentControlEx;

                if (_lastTools != null)
                {
                    this.__ToolBoxToolBar.Categories = _lastTools.Categories;

                    var configLabel = _lastTools.GetHashCode();
                    if (configLabel != tbc.ConfigLabel)
                    {
                        tbc.Config.LoadConfig(tbc, _lastTools.Categories, configLabel);
                    }
                }
                else
                {
                    this.__ToolBoxToolBar.Categories = null;
                    tbc.Config.LoadConfig(tbc, null, 0);
                }
            }
        }

        /// <summary>
        /// Undo collection starts only after the editor control has loaded.
        /// OnEditorControl_PropertyChanged marks the design modified only while collecting.
        /// </summary>
        private void OnEditorLoaded(object sender, EventArgs e)
        {
            if (_editorControl != null)
            {
                _editorControl.IsCollectingUndo = true;
            }
        }

        /// <summary>
        /// Saves pending changes with error messages enabled.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (IsModified)
            {
                SaveDocument(true);
            }
        }

        /// <summary>
        /// Keeps the current page item, unloads, and loads it again through LoadPage, so the same
        /// unrecognized-content prompt can appear.
        /// </summary>
        internal void ReloadPage()
        {
            if (_editorControl != null)
            {
                var p = PageItem;
                UnloadPage();
                LoadPage(p);
            }
        }

        /// <summary>
        /// Fetches an image by name
        /// </summary>
        /// <param name="name">Name of the image</param>
        /// <returns>Image if found or null otherwise</returns>
        public System.Drawing.Bitmap FindImage(string name)
        {
            // Null when there is no root or no image with that name.
            if (Server != null)
            {
                var img = Server.FindImageByName(name);
                if (img != null) return img.LoadedImage;
            }
            return null;
        }

        #region Image Model

        public event ImageUpdatedHandler ImageUpdated;

        /// <summary>
        /// Raised only when there are subscribers. Both images are passed through as given.
        /// </summary>
        public void FireImageUpdated(System.Drawing.Image oldImage, System.Drawing.Image newImage)
        {
            if (ImageUpdated != null)
                ImageUpdated(oldImage, newImage);
        }

        #endregion

        #region FontModel

        public System.Drawing.Text.FontCollection FontCollection
        {
            get
            {
                return RootItem.HmiFontCollectionProviderInstance.GetCollection();
            }
        }

        #endregion

        #region Align Toolbar handling

        /// <summary>
        /// Grid snapping and object snapping are mutually exclusive. Turning the grid on switches
        /// object snapping off, then saves and propagates the settings. The settings change also
        /// reaches OnSettingsPropertyChanged in every open editor.
        /// </summary>
        void SnapGridToggleButton_Click(object sender, RoutedEventArgs e)
        {
            _editorControl.UseGrid = Properties.Settings.Default.IsEditorGridOn;
            if (Properties.Settings.Default.IsEditorGridOn)
            {
                Properties.Settings.Default.IsEditorSnapToObjectOn = false;
                Properties.Settings.Default.Save();
                MPSingletons.App.PropagateSettingsChangesCrossDomains<Jalvador.PlugIns.HMIDesigner.Properties.Settings>();
            }
        }

        /// <summary>
        /// The mirror of the grid toggle: turning object snapping on switches the grid off and
        /// saves and propagates the settings.
        /// </summary>
        void SnapToOjectToggleButton_Click(object sender, RoutedEventArgs e)
        {
            _editorControl.UseObjectSnap = Properties.Settings.Default.IsEditorSnapToObjectOn;
            if (Properties.Settings.Default.IsEditorSnapToObjectOn)
            {
                Properties.Settings.Default.IsEditorGridOn = false;
                Properties.Settings.Default.Save();
                MPSingletons.App.PropagateSettingsChangesCrossDomains<Jalvador.PlugIns.HMIDesigner.Properties.Settings>();
            }
        }
        void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the default settings instance are applied. Each known property name
            // updates the matching editor option, and a selection color change forces a redraw.
            if (sender != Properties.Settings.Default) return;

            if (e.PropertyName == "IsEditorGridOn")
            {
                _editorControl.UseGrid = Properties.Settings.Default.IsEditorGridOn;
            }
            else if (e.PropertyName == "IsEditorSnapToObjectOn")
            {
                _editorControl.UseObjectSnap = Properties.Settings.Default.IsEditorSnapToObjectOn;
            }
            else if (e.PropertyName == "EditorGridSize")
            {
                _editorControl.GridStep = (int)Properties.Settings.Default.EditorGridSize;
            }
            else if (e.PropertyName == "EditorHoverEffect")
            {
                _editorControl.IsHoverControlEffectEnabled = Properties.Settings.Default.EditorHoverEffect;
            }
            else if (e.PropertyName == "SelectionThemeColor")
            {
                _editorControl.InvalidateVisual();
            }
        }

        #endregion
        /// <summary>
        /// Gets or sets an enumeration of the selected elements
        /// </summary>
        public IEnumerable<string> SelectedNames
        {
            // An iterator: each enumeration reads the current active elements again and yields the
            // names of content hosts only. Other elements are skipped.
            get
            {
                var es = GetActiveElements;
                if (es == null)
                    yield break;
                else
                {
                    foreach (var h in es)
                    {
                        var ch = h as ContentHost;
                        if (ch != null)
                            yield return ch.ContentName;
                    }
                }
            }
            // Null clears the selection. Unknown names are ignored, so ["Btn1", "Missing"] selects
            // only Btn1.
            set
            {
                if (value == null)
                {
                    SetActiveElements(null);
                    return;
                }

                var active = new List<ContentHost>();
                foreach (var v in value)
                {
                    var o = _editorControl.FindHostByContentName(v);
                    if (o != null)
                        active.Add(o);
                }
                this.SetActiveElements(active);
            }
        }

        /// <summary>
        /// Gets an enumeration of all ContentHosts on this page
        /// </summary>
        public IEnumerable<ContentHost> GetAllHosts => _editorControl.GetAllHosts;

        #region Selection Location code

        /// <summary>
        /// After the location editor pushes a value, the control is reloaded from its binding if
        /// the editor's selection location differs from what was entered, for example when the
        /// editor adjusted it.
        /// </summary>
        void SelectionLocation_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (e.Property == InPlacePointEditorControl.ValueProperty &&
                __SelectionLocation.Value != _editorControl.Selection.Location)
            {
                var exp = __SelectionLocation.GetBindingExpression(InPlacePointEditorControl.ValueProperty);
                if (exp != null)
                    exp.UpdateTarget();
            }
        }

        #endregion

        // Event interface used for event passthrough purposes.
        #region Event passthroughs

        private DispatcherOperation _sheduledCmdUIUpdate;

        /// <summary>
        /// Coalesces requests: while an operation is pending, further calls do nothing. A burst of
        /// selection changes leads to one InvalidateRequerySuggested.
        /// </summary>
        void ScheduleCmdUIUpdate()
        {
            if (_sheduledCmdUIUpdate == null)
            {
                _sheduledCmdUIUpdate = Dispatcher.BeginInvoke(new Action(() =>
                {
                    CommandManager.InvalidateRequerySuggested();
                    _sheduledCmdUIUpdate = null;
                }));
            }
        }
        void OnEditModeFinished(object sender, EventArgs empty)
        {
            ScheduleCmdUIUpdate();
        }
        /// <summary>
        /// Besides updating command states, selection changes notify listeners bound to
        /// SelectedNames.
        /// </summary>
        void OnSelectionChanged(object sender, EventArgs args)
        {
            ScheduleCmdUIUpdate();
            NotifyPropertyChanged("SelectedNames");
        }
        /// <summary>
        /// A change of the active element closes an unlocked properties popup, so it does not show
        /// the old element.
        /// </summary>
        void OnActiveElementChanged(object sender, EventArgs args)
        {
            CloseContextMenu();
            NotifyPropertyChanged("SelectedNames");
        }
        void OnEditorControlMouseDown(object sender, EventArgs args)
        {
            CloseContextMenu();
            NotifyPropertyChanged("SelectedNames");
        }
        void OnEditorControlGotFocus(object sender, EventArgs args)
        {
            // Focus on the editor control activates this document's container.
            Activate();
        }
        void OnEditorControlLostFocus(object sender, EventArgs args)
        {
            // Unsaved changes are written when focus leaves, without error messages.
            if (IsModified)
            {
                SaveDocument(false);
            }
        }
        void OnEditorControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays the page's modified state as IsModified. The design is marked
            // content-modified only while undo is collecting and the page is modified.
            if (e.PropertyName == "IsPageModified")
            {
                NotifyPropertyChanged("IsModified");
                if (_editorControl.UndoStack.IsCollecting && _editorControl.IsPageModified)
                    Design.SetContentModified();
            }
        }
        #endregion
        #region Toolbar Access

        /// <summary>
        /// Gets the collection of tool bars attached to this instance
        /// </summary>
        public IToolBarContainer ToolBars
        {
            // This editor has no tool bar container or document settings to expose.
            get { return null; }
        }

        /// <summary>
        /// Gets or sets the special settings of this instance.
        /// </summary>
        public IDocumentControlSettings Settings { get { return null; } }

        #endregion

        #region Hibernation

        /// <summary>
        /// Hibernated state of a page editor, identifying the page by its name and design name.
        /// </summary>
        internal class Hibernated : IHibernatedContent
        {
            /// <summary>
            /// The XML element name and attribute names of the saved state. MatchKey compares
            /// against the element name.
            /// </summary>
            internal const string s_keyObj = "HMIPage";
            private const string s_keyPageName = "PageName";
            private const string s_keyDesignName = "DesignName";

            public string PageName { get; private set; }

            public string DesignName { get; private set; }

            /// <summary>
            /// Missing attributes leave the names null.
            /// </summary>
            internal Hibernated(XElement content)
            {
                FromXml(content);
            }

            /// <summary>
            /// An editor without a page or design stores empty names.
            /// </summary>
            internal Hibernated(PageEditor source)
                : this(source.Page != null ? source.Page.Name : string.Empty, source.Design != null ? source.Design.ItemName : string.Empty)
            {
            }

            internal Hibernated(string pageName, string designName)
            {
                PageName = pageName;
                DesignName = designName;
            }

            public void FromXml(XElement node)
            {
                PageName = node.GetAttributeValueOrDefault<string>(s_keyPageName, null);
                DesignName = node.GetAttributeValueOrDefault<string>(s_keyDesignName, null);
            }

            public XElement ToXml()
            {
                return new XElement(s_keyObj,
                    new XAttribute(s_keyPageName, PageName),
                    new XAttribute(s_keyDesignName, DesignName));
            }

            /// <summary>
            /// When the UserCanView capability is off, or the editor cannot be created, the
            /// container is closed and null is returned.
            /// </summary>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                if (!HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanView))
                {
                    container.Close();
                    return null;
                }

                var editor = PageEditor.InstallInDocumentContent(container, this, activate);
                if (editor == null)
                {
                    container.Close();
                }
                return editor;
            }

            /// <summary>
            /// Only another Hibernated with the same page and design names matches, and that match
            /// is always complete.
            /// </summary>
            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                completeMatch = false;
                if (obj == null)
                    return false;

                var other = obj as Hibernated;
                if (other == null)
                    return false;

                if (other.PageName != PageName || other.DesignName != DesignName)
                    return false;

                completeMatch = true;
                return true;
            }

            internal static bool MatchKey(string objKey)
            {
                return objKey == s_keyObj;
            }
        }

        /// <summary>
        /// Creates hibernated states of page editors.
        /// </summary>
        public class HibernationManager : IHibernationManager
        {
            public string EditorTitle
            {
                get { return Properties.Localizable.StrDesignEditor; }
            }

            public ResourceKey EditorIconKey
            {
                get { return null; }
            }

            /// <summary>
            /// Restores the state from saved XML.
            /// </summary>
            public IHibernatedContent CreateHibernation(XElement element)
            {
                return new Hibernated(element);
            }

            /// <summary>
            /// Only page editors can be hibernated; anything else gives null.
            /// </summary>
            public IHibernatedContent CreateHibernation(IDocumentControl parameter)
            {
                if (!(parameter is PageEditor))
                    return null;

                return new Hibernated(parameter as PageEditor);
            }

            /// <summary>
            /// Only page items whose descriptor is a page item descriptor get a state, built from
            /// the page's name and its design's name.
            /// </summary>
            public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
            {
                var pageItem = item as PageItem;
                if (pageItem == null || !IsEditorFor(pageItem.Descriptor))
                    return null;

                return new Hibernated(pageItem.ItemName, pageItem.Design.ItemName);
            }

            public bool IsHibernatorOf(IDocumentControl doc)
            {
                return doc is PageEditor;
            }

            public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
            {
                return HiberbationManangerExtensions.IsEditorFor(this, item);
            }

            /// <summary>
            /// Page item descriptors are the only items this manager edits.
            /// </summary>
            public bool IsEditorFor(IItemDescriptorBase item)
            {
                return item is PageItemDescriptor;
            }

            public bool IsTextEditor
            {
                get { return false; }
            }

            public IDocumentContentSerializer GetSerializer()
            {
                return null;
            }

            public IItemViewFactory ItemPreviewFactory
            {
                get { return null; }
            }
        }

        #endregion
    }
}
