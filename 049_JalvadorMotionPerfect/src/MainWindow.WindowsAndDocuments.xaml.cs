/*
 * Connects the AvalonDock layout of the main window to the application's tool windows, document
 * windows and child dialogs. When AvalonDock is about to show an anchorable, the layout update
 * strategy calls CreateAndAssignToolControl, which finds the factory registered for the
 * anchorable's ContentId, checks permissions, limits and connection state, creates the tool
 * control and hooks title, close and hibernate handling. Layout change handlers follow the
 * FloatingWindows collection so that each floating window control gets an owner and size,
 * visibility and close handlers. Documents are opened by matching hibernated content against
 * existing DocumentContainers, and the active document is kept in _lastActiveDocument together
 * with a Closed subscription. Child dialogs and windows opened with closeOnDisconnect are recorded
 * as weak references in _currentModalWindows or _currentModelessWindows.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using AvalonDock;
using AvalonDock.Controls;
using AvalonDock.Layout;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : TWindow, INotifyPropertyChanged, ILayoutUpdateStrategy, IMainWindow
    {
        /// <summary>
        /// Returns the tool control for an anchorable, creating it through the factory registered
        /// under its ContentId when the anchorable holds no IToolControl yet. The result is null
        /// when the container is null, no factory exists, the factory refuses to open, the drive
        /// tool limit is reached, the connection state is too low, or creation fails. The factory
        /// checks run before the existing Content is examined, so an anchorable that already holds
        /// a control still gets null if its factory now refuses.
        /// </summary>
        IToolControl CreateAndAssignToolControl(LayoutAnchorable toolContainer, bool isRestoringLayout)
        {
            if (toolContainer == null)
                return null;

            // The registry is keyed by ContentId, so the anchorable's ContentId alone selects the
            // factory.
            var registry = App.ToolFactoryRegistry;

            // determine tool control based on toolcontainer's contentid (we assume it can be cast to IToolControl)
            string contentId = toolContainer.ContentId;

            // HasFactory is checked first, and the result of GetFactory is still tested for null,
            // so an unknown id and a registered-but-null factory both end with null.
            if (!registry.HasFactory(contentId))
                return null;

            var factory = registry.GetFactory(contentId);
            if (factory == null)
                return null;

            // A layout restore uses CanOpenOnLayoutRestore and an interactive open uses CanOpen,
            // so a tool can be allowed in one case and refused in the other.
            if (isRestoringLayout)
            {
                if (!factory.CanOpenOnLayoutRestore)
                    return null;
            }
            else
            {
                if (!factory.CanOpen)
                    return null;
            }

            // When the anchorable already carries an IToolControl, the whole creation block is
            // skipped and only the title and the container handlers below are refreshed.
            var toolControl = toolContainer.Content as IToolControl;
            if (toolControl == null)
            {
                // Intelligent feature
                if (factory.IsDriveTool)
                {
                    // only a limited number of instances is allowed
                    var found = Instance.ToolsRegistry.Count(t => t.Factory.IsDriveTool);
                    // Counts every registered tool whose factory is a drive tool. With
                    // MaxDriveToolWindows set to 2 and two drive tools already registered, found
                    // is 2, so a third is refused. The warning is shown only when
                    // _notDeserializingLayout is set; during layout deserialization the refusal is
                    // silent.
                    if (found >= Settings.Default.MaxDriveToolWindows)
                    {
                        if (_notDeserializingLayout)
                        {
                            MPMessageBox.Show(MPMessageBox.Outlook.Warning, Instance,
                                StringTable.StrOpeningDriveControlToolWindow,
                                StringTable.StrWarningIntelligentDriveControlToolWindows___,
                                showDontShowAgain: true);
                        }
                        return null;
                    }
                }

                // Any exception raised by GetRequiredState, CreateInstance or the connection check
                // below is logged and turned into null, so callers see the same result as a
                // refused open.
                try
                {
                    // Some factories require the connection, hence this test.
                    var requiredConnectionState = factory.GetRequiredState(contentId);
                    // Compares connection states by their order: the controller must be at or
                    // above the state the factory needs for this id, or creation is abandoned
                    // through the exception.
                    if (Controller.ConnectionState < requiredConnectionState)
                        throw new ApplicationException(StringTable.StrConnectionStateBelowRequired);

                    toolControl = factory.CreateInstance(contentId);

                    if (toolControl == null)
                        return null;

                    // Removing before adding keeps exactly one OnToolPropertyChanged subscription,
                    // even if the factory hands back an instance that was subscribed before.
                    toolControl.Tool.PropertyChanged -= OnToolPropertyChanged;
                    toolControl.Tool.PropertyChanged += OnToolPropertyChanged;
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e);

                    return null;
                }

                // Placing the control in the container's Content lets later calls take the reuse
                // path. _toolsMap is keyed by the tool object, so the indexer overwrites any
                // earlier entry for the same tool.
                toolContainer.Content = toolControl;
                toolContainer.CanClose = factory.CanClose;
                _toolsMap[toolControl.Tool] = toolContainer;
            }

            // update tool title
            toolContainer.Title = toolControl.Tool.Title;
            // setup position callback
            toolContainer.PropertyChanged -= OnToolContainerPropertyChanged;
            // Remove-then-add keeps one subscription per container even though this method runs
            // again every time the anchorable is shown.
            toolContainer.PropertyChanged += OnToolContainerPropertyChanged;
            toolContainer.Closed -= OnToolContainerClosed;
            // Closing the anchorable hibernates its tool through OnToolContainerClosed.
            toolContainer.Closed += OnToolContainerClosed;

            return toolControl;
        }

        /// <summary>
        /// Hibernates the tool shown in a closed anchorable. It is subscribed only to
        /// LayoutAnchorable.Closed by CreateAndAssignToolControl, so the sender is read as a
        /// LayoutAnchorable. Content that is not an IToolControl is ignored.
        /// </summary>
        static void OnToolContainerClosed(object sender, EventArgs e)
        {
            LayoutAnchorable lac = sender as LayoutAnchorable;
            IToolControl toolControl = lac.Content as IToolControl;
            if (toolControl != null)
                toolControl.Tool.Hibernate();
        }

        #region Implementation of ILayoutUpdateStrategy

        /// <summary>Called before <see cref="LayoutRoot"/> restores an anchorable in the destination container.</summary>
        bool ILayoutUpdateStrategy.BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer)
        {
            // The anchorable is passed as a non-restore open, so CanOpen applies.
            var toolControl = CreateAndAssignToolControl(anchorableToShow, false);
            // Returning true reports the insertion as handled, so AvalonDock does not insert an
            // anchorable whose tool could not be created.
            if (toolControl == null)
                return true;

            // Without a destination, the window places the anchorable itself through AddToLayout
            // and reports it handled.
            if (destinationContainer == null)
            {
                AddToLayout(anchorableToShow, toolControl);
                return true;
            }

            // With a destination container, false lets AvalonDock insert the anchorable there in
            // its default way.
            return false;
        }

        /// <summary>Called after <see cref="LayoutRoot"/> inserted an anchorable.</summary>
        void ILayoutUpdateStrategy.AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
        {
        }

        /// <summary>Called before <see cref="LayoutRoot"/> restores a document in the destination container.</summary>
        bool ILayoutUpdateStrategy.BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer)
        {
            // Documents always take AvalonDock's default insertion.
            return false;
        }

        /// <summary>Called after <see cref="LayoutRoot"/> inserted a document.</summary>
        void ILayoutUpdateStrategy.AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
        {
            // Gives a DocumentContainer its LayoutDocument once it is in the layout; any other
            // document content is left alone.
            DocumentContainer docContainer = anchorableShown.Content as DocumentContainer;
            if (docContainer != null)
                docContainer.SetLayoutDocument(anchorableShown);
        }

        #endregion Implementation of ILayoutUpdateStrategy

        /// <summary>
        /// Called when the <see cref="DockingManager.Layout">main layout of the docking manager</see> has changed.
        /// </summary>
        private void OnLayoutChanged(object sender, EventArgs e)
        {
            // Subscribes to the new layout's FloatingWindows collection and also attaches to the
            // floating windows it already holds, since a restored layout can arrive with floating
            // windows in place.
            LayoutRoot layout = MainDockingManager.Layout;
            if (layout != null)
            {
                layout.FloatingWindows.CollectionChanged -= OnFloatingWindowsCollectionChanged;
                // Remove-then-add avoids a second subscription when the same layout object is
                // reported again.
                layout.FloatingWindows.CollectionChanged += OnFloatingWindowsCollectionChanged;

                AttachToFloatingWindows(layout.FloatingWindows);
            }
        }

        /// <summary>
        /// Called when the <see cref="DockingManager.Layout">main layout of the docking manager</see> changing.
        /// </summary>
        private void OnLayoutChanging(object sender, EventArgs e)
        {
            // Detaches from the outgoing layout's collection before it is replaced, pairing with
            // the subscription in OnLayoutChanged.
            LayoutRoot layout = MainDockingManager.Layout;
            if (layout != null)
                layout.FloatingWindows.CollectionChanged -=
                    OnFloatingWindowsCollectionChanged;
        }

        private void OnFloatingWindowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled. The attach is queued at Input priority instead of
            // running inside the collection change, and OfType is evaluated lazily over NewItems
            // when the queued call runs. A model whose control is not yet in
            // MainDockingManager.FloatingWindows at that moment is skipped by
            // AttachToFloatingWindows.
            if (e.Action == NotifyCollectionChangedAction.Add)
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Input,
                    new Action<IEnumerable<LayoutFloatingWindow>>(AttachToFloatingWindows),
                    e.NewItems.OfType<LayoutFloatingWindow>());
        }

        /// <summary>
        /// For each floating window model, finds the matching window control, makes the main window
        /// its owner if it has none, and attaches the visibility, close and size handlers. An
        /// anchorable floating window also gets its size-to-content and resize mode set from its
        /// tool. The handlers are removed before being added because the same window can be
        /// attached both from OnLayoutChanged and from a collection addition.
        /// </summary>
        private void AttachToFloatingWindows(IEnumerable<LayoutFloatingWindow> fws)
        {
            foreach (var nfw in fws)
            {
                LayoutFloatingWindowControl fwc =
                    MainDockingManager.FloatingWindows.FirstOrDefault(fwc_ => fwc_.Model == nfw);
                if (fwc != null)
                {
                    // An owner that is already set is kept.
                    if (fwc.Owner == null)
                        fwc.Owner = this;

                    // The visibility change subscription goes through _dpdVisibility per window
                    // control and is undone in OnFloatingWindowClosed.
                    _dpdVisibility.RemoveValueChanged(fwc, OnFloatingWindowVisibilityChanged);
                    _dpdVisibility.AddValueChanged(fwc, OnFloatingWindowVisibilityChanged);
                    fwc.Closed -= OnFloatingWindowClosed;
                    fwc.Closed += OnFloatingWindowClosed;
                    fwc.SizeChanged -= OnFloatingWindowSizeChanged;
                    fwc.SizeChanged += OnFloatingWindowSizeChanged;

                    if (fwc is LayoutAnchorableFloatingWindowControl afwc &&
                        afwc.Model is LayoutAnchorableFloatingWindow lafw)
                    {
                        // pervasive searching (descendants could include sub panes...
                        LayoutAnchorable anchorable = lafw.RootPanel.Descendents().OfType<LayoutAnchorable>().FirstOrDefault();
                        if (anchorable != null)
                        {
                            var toolControl = anchorable.Content as IToolControl;
                            if (toolControl != null)
                                FixSizeToContentAndResizeMode(afwc, toolControl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After a floating window is resized, its actual width and height are written to fwidth
        /// and fheight on each hosted tool's LastPosition settings, and locally set MinWidth and
        /// MinHeight are removed from the tool element. Size changes are ignored for a control
        /// flagged through GetSkipSizeChanged.
        /// </summary>
        private void OnFloatingWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            LayoutFloatingWindowControl lfwCtrl = sender as LayoutFloatingWindowControl;
            if (lfwCtrl == null)
                return;

            if (GetSkipSizeChanged(lfwCtrl))
                return;

            // pervasive searching (descendants could include sub panes...
            // NOTE: in order to make it work correctly on resizing, we need
            // to take lfw.Model instead of sender
            foreach (LayoutAnchorable lac in lfwCtrl.Model.Descendents().OfType<LayoutAnchorable>())
            {
                IToolControl toolControl = lac.Content as IToolControl;
                if (toolControl != null && toolControl.Tool != null)
                {
                    // Every LayoutAnchorable under the model gets the same outer window size, so
                    // tools sharing a floating window all report its full dimensions.
                    ToolPositionSettings lim = toolControl.Tool.LastPosition;
                    lim.fwidth = lfwCtrl.ActualWidth;
                    lim.fheight = lfwCtrl.ActualHeight;
                    FrameworkElement fe = toolControl as FrameworkElement;
                    if (fe != null)
                    {
                        // ClearValue drops only local values, so the tool falls back to any style
                        // or default minimums and is no longer bounded by minimums set on the
                        // element itself.
                        fe.ClearValue(MinWidthProperty);
                        fe.ClearValue(MinHeightProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the three subscriptions made in AttachToFloatingWindows and returns focus to the
        /// main window.
        /// </summary>
        private void OnFloatingWindowClosed(object sender, EventArgs e)
        {
            LayoutFloatingWindowControl lfwCtrl = sender as LayoutFloatingWindowControl;
            if (lfwCtrl == null)
                return;

            _dpdVisibility.RemoveValueChanged(lfwCtrl, OnFloatingWindowVisibilityChanged);
            lfwCtrl.Closed -= OnFloatingWindowClosed;
            lfwCtrl.SizeChanged -= OnFloatingWindowSizeChanged;
            Focus();
        }

        /// <summary>
        /// Once a floating window is no longer Visible (hidden or collapsed), focus moves back to
        /// the main window.
        /// </summary>
        private void OnFloatingWindowVisibilityChanged(object sender, EventArgs e)
        {
            LayoutFloatingWindowControl lfwCtrl = sender as LayoutFloatingWindowControl;
            if (lfwCtrl == null)
                return;

            if (lfwCtrl.Visibility != Visibility.Visible)
                Focus();
        }

        #region IMainWindow interface and related members & properties

        #region Implementation of IMainWindow

        /// <summary>
        /// The explicit interface members expose the window's own properties; the app title is the
        /// title including the build.
        /// </summary>
        string IMainWindow.AppTitle => TitleWithBuild;

        IController IMainWindow.Controller => Controller;

        IProject IMainWindow.Project => Project;

        IProgressIndicator IMainWindow.Progress => Progress;

        /// <summary>
        /// The settings page is identified by the full name of its type.
        /// </summary>
        public void DisplaySettingsPage<T>() where T : ISettingsPage
        {
            Solution.Instance.DisplayApplicationSettings(typeof(T).FullName);
        }

        /// <summary>
        /// Shows a modal dialog and returns its ShowDialog result, or null without showing anything
        /// when there is no Solution or the session is ending. The main window becomes owner only
        /// when it has a window handle; otherwise the dialog appears in the taskbar. With
        /// closeOnDisconnect the dialog is pushed as a weak reference on _currentModalWindows, and
        /// the finally block pops it again.
        /// </summary>
        public bool? ShowChildDialog(FrameworkElement sender, Window dlg,
            bool closeOnDisconnect = true, WindowLocation windowLocation = WindowLocation.BottomRight)
        {
            var solution = Solution.Instance;
            if (solution == null || solution.IsSessionEnding)
                return null;

            try
            {
                if (dlg.Icon == null)
                    dlg.Icon = Icon;

                // A zero handle means the main window has no native window yet; WPF does not
                // accept as Owner a window that has never been shown, so the dialog stands alone
                // in the taskbar instead.
                if (new WindowInteropHelper(this).Handle != IntPtr.Zero)
                {
                    dlg.Owner = this;
                }
                else
                    dlg.ShowInTaskbar = true;

                // The repositioning handler is removed before it is added and removed again in
                // finally, so it runs at most once per show.
                dlg.Loaded -= new RoutedEventHandler(UIExtensions.OnOneTimeWndLoadedRepositionOnScreen);
                dlg.Loaded += new RoutedEventHandler(UIExtensions.OnOneTimeWndLoadedRepositionOnScreen);
                if (closeOnDisconnect)
                    _currentModalWindows.Push(new WeakReference(dlg));

                // A tool-window style dialog that stands in the taskbar is switched to no border
                // style.
                if (dlg.WindowStyle == WindowStyle.ToolWindow && dlg.ShowInTaskbar)
                    dlg.WindowStyle = WindowStyle.None;

                // Dialogs derived from TWindow get ClampSize and are placed beside the sender
                // element at the requested WindowLocation.
                TWindow tw = dlg as TWindow;
                if (tw != null)
                {
                    tw.ClampSize = true;
                    tw.CenterWindowOnFrameworkElement(sender, windowLocation);
                }
                return dlg.ShowDialog();
            }
            finally
            {
                // The finally block runs whether ShowDialog returns or throws.
                if (dlg != null)
                    dlg.Loaded -= UIExtensions.OnOneTimeWndLoadedRepositionOnScreen;

                // only if I created it, pop it
                while (_currentModalWindows.Count > 0)
                {
                    WeakReference wr = _currentModalWindows.Peek();
                    if (wr.IsAlive && wr.Target != dlg)
                        break;

                    _currentModalWindows.Pop();
                }
                // Focus returns to the main window after every dialog, whatever its result.
                Focus();
            }
        }

        /// <summary>
        /// Opens a modal dialog next to the header of the tree view item
        /// </summary>
        /// <param name="dlg">The DLG.</param>
        /// <param name="sender">The treeview item</param>
        public bool? ShowTreeViewItemChildDialog(System.Windows.Controls.TreeViewItem sender, Window dlg, bool closeOnDisconnect = true)
        {
            // The dialog is placed to the right of the item's PART_Header presenter. When the
            // sender is null or has no such part, the fallback passes only this window and the
            // dialog, so closeOnDisconnect takes its default of true and the location is
            // BottomRight.
            System.Windows.Controls.ContentPresenter cp = sender != null ? sender.FindVisualChildByName<System.Windows.Controls.ContentPresenter>("PART_Header") : null;
            if (cp != null)
                return ShowChildDialog(cp, dlg, closeOnDisconnect, WindowLocation.Right);

            return ShowChildDialog(this, dlg);
        }

        /// <summary>
        /// Opens a modeless dialog, automatically closed on disconnections
        /// </summary>
        /// <param name="wnd">The WND.</param>
        public void ShowChildWindow(Window wnd)
        {
            // Modeless windows opened through this overload are always recorded with
            // closeOnDisconnect set to true.
            ShowChildWindow(wnd, true);
        }

        /// <summary>
        /// Opens a modeless dialog
        /// </summary>
        /// <param name="wnd">The WND.</param>
        /// <param name="closeOnDisconnect">if set to <c>true</c> [close on connection reset].</param>
        public void ShowChildWindow(Window wnd, bool closeOnDisconnect)
        {
            // Unlike ShowChildDialog, the owner is set without checking the main window's handle,
            // and the modeless window is recorded in a list rather than a stack because it does
            // not end in call order.
            if (wnd.Icon == null)
                wnd.Icon = Icon;

            wnd.Owner = this;

            // fix position if not visible (maybe because the old display configuration)
            if (!WindowLocationCorrector.IsAccessibleFromAnyDisplay(wnd))
                WindowLocationCorrector.CenterWindowOnPrimaryScreen(wnd);

            if (closeOnDisconnect)
                _currentModelessWindows.Add(new WeakReference(wnd));
            // Show returns at once; the weak reference leaves the window free to be collected
            // after it closes.
            wnd.Show();
        }

        /// <summary>
        /// Opens the document described by the hibernated content, reusing an already opened
        /// document container when one matches.
        /// </summary>
        /// <param name="hibernated">The hibernate content description.</param>
        public IDocumentControl OpenDocumentContent(IHibernatedContent hibernated, bool activate, bool canUseAlternative = false)
        {
            // With canUseAlternative, any matching container is accepted, preferring one whose
            // match flag is true. Without it, only a container with a true flag counts. Example
            // with canUseAlternative, activate true and no match: a new container is woken with
            // activate false and isNew true, isNew then becomes false, and Awake runs again with
            // activate true and isNew false. When nothing matches and activate is false, the
            // container is created below and woken once with isNew true.
            DocumentContainer container = null;
            bool isNew;

            if (canUseAlternative)
            {
                IDictionary<IDocumentContainer, bool> dictionary = FindDocumentContents(hibernated);
                if (dictionary != null && dictionary.Count > 0)
                {
                    // When no value is true, FirstOrDefault yields the default pair whose Key is
                    // null, so the first key is taken instead.
                    container = dictionary.FirstOrDefault(item => item.Value).Key as DocumentContainer;
                    if (container == null)
                        container = dictionary.Keys.First() as DocumentContainer;
                }

                if (activate)
                {
                    if (container == null)
                    {
                        container = new DocumentContainer(hibernated);
                        container.Awake(false, true);
                    }
                }

                isNew = container == null;
            }
            else
            {
                container = FindDocumentContent(hibernated) as DocumentContainer;
                isNew = container == null;
            }

            if (container == null)
                container = new DocumentContainer(hibernated);

            // The result of Awake decides what is returned; no match, no new document and a null
            // control all end in null.
            IDocumentControl docControl = container.Awake(activate, isNew);

            if (docControl != null)
            {
                // Listeners hear of the document only when Awake produced a control.
                DocumentContentOpened?.Invoke(this, docControl);
            }

            return docControl;
        }

        /// <summary>
        /// Project items whose type is not editable are refused, while items that are not project
        /// items pass. Without a memo, the hibernation registry builds a default editor
        /// description, and a null result ends the call. The editor is always opened with
        /// activation.
        /// </summary>
        public IDocumentControl OpenProgramEditor(IItemBase item, EditorOpenArgs args, IHibernatedContent memo, bool canUseAlternative = false)
        {
            if (item != null && item is IProjectItem && !((item as IProjectItem).Type.IsEditableType()))
                return null;

            if (memo == null)
                memo = HibernationManagerRegistry.CreateDefaultEditorFor(item, args);

            if (memo == null)
                return null;

            return OpenDocumentContent(memo, true, canUseAlternative);
        }

        /// <summary>
        /// Returns the first container whose MatchContained succeeds with its any flag set; a match
        /// with any false is passed over. Returns null when there is no docking manager or no
        /// description.
        /// </summary>
        public IDocumentContainer FindDocumentContent(IHibernatedContent hibernated)
        {
            if (MainDockingManager != null && hibernated != null)
            {
                foreach (DocumentContainer cc in DocumentContainers)
                {
                    bool any;
                    if (cc.MatchContained(hibernated, out any) && any)
                        return cc;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every container that MatchContained accepts, with its any flag as the value.
        /// When nothing matches, the result is an empty dictionary; when the manager or the
        /// description is missing, it is null. OpenDocumentContent handles both.
        /// </summary>
        public IDictionary<IDocumentContainer, bool> FindDocumentContents(IHibernatedContent hibernated)
        {
            if (MainDockingManager != null && hibernated != null)
            {
                var matches = new Dictionary<IDocumentContainer, bool>();
                foreach (DocumentContainer cc in DocumentContainers)
                {
                    bool any;
                    if (cc.MatchContained(hibernated, out any))
                        matches.Add(cc, any);
                }
                return matches;
            }
            return null;
        }

        public event DocumentContentOpenedHandler DocumentContentOpened;

        #region Tool windows

        /// <summary>
        /// Opens a tool window.
        /// </summary>
        /// <param name="toolName">Name of the tool.</param>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <param name="create">if set to <c>false</c>, only a tool window already open is returned (null otherwise).</param>
        /// <returns></returns>
        public IToolControl OpenToolWindow(string toolName, bool activate = true, bool create = true)
        {
            // Names that are null, empty or only whitespace throw. When create is false, the call
            // only looks up an open tool window and never creates one.
            if (string.IsNullOrWhiteSpace(toolName))
                throw new ArgumentException(StringTable.StrNullOrEmptyToolName, "toolName");

            if (!create)
                return FindToolWindow(toolName);

            return OpenOrCreateToolControl(toolName, activate);
        }

        /// <summary>
        /// Opens a tool window.
        /// </summary>
        /// <param name="factory">Tool factory</param>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <returns></returns>
        public IToolControl OpenToolWindow(ToolFactory factory, bool activate = true)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            // The factory supplies the tool name, and the window is always opened or created.
            return OpenOrCreateToolControl(factory.CreateToolName(), activate);
        }

        /// <summary>
        /// Finds the tool window. Returns null if not found. May throw TimeoutException interacting with the thread dispatcher.
        /// </summary>
        /// <param name="toolName">Name of the tool.</param>
        /// <returns></returns>
        public IToolControl FindToolWindow(string toolName)
        {
            IToolControl toolControl = null;
            // The lookup runs through ExecuteInUIContext and stores its result in the captured
            // local, so the method can be called from another thread; before the docking manager
            // exists it returns null.
            this.ExecuteInUIContext(() =>
            {
                if (MainDockingManager == null)
                    return; // not yet running standalone

                LayoutAnchorable lac = GetToolContainer(toolName);
                if (lac != null)
                    toolControl = lac.Content as IToolControl;
            });
            return toolControl;
        }

        /// <summary>
        /// A tool without a container counts as not floating.
        /// </summary>
        public bool IsToolFloating(IToolControl toolControl)
        {
            if (toolControl == null)
                throw new ArgumentNullException("toolControl");

            LayoutAnchorable lac = GetToolContainer(toolControl);
            if (lac != null)
                return lac.IsFloating;

            return false;
        }

        /// <summary>
        /// Float or Dock is called only when the state differs from the one asked for; a tool
        /// without a container is left alone.
        /// </summary>
        public void SetToolFloating(IToolControl toolControl, bool floating)
        {
            if (toolControl == null)
                throw new ArgumentNullException("toolControl");

            LayoutAnchorable lac = GetToolContainer(toolControl);
            if (lac != null)
            {
                if (floating)
                {
                    if (!lac.IsFloating)
                        lac.Float();
                    return;
                }

                if (lac.IsFloating)
                    lac.Dock();
            }
        }

        /// <summary>
        /// Close the tool window.
        /// </summary>
        /// <param name="toolControl">The tool control.</param>
        public void CloseToolWindow(IToolControl toolControl)
        {
            // A tool with no container is ignored.
            LayoutAnchorable lac = GetToolContainer(toolControl);
            if (lac != null)
                lac.Close();
        }

        /// <summary>
        /// Closes the document that shows the editor; with force it closes even a document marked
        /// as not closable.
        /// </summary>
        public void CloseProgramEditor(IDocumentControl editor, bool force)
        {
            // Works on a copy of DocumentContainers, so closing containers, which can change the
            // collection, does not disturb the loop. Every container showing this editor is
            // closed. With force, CanClose is set to true first so the close is not refused.
            foreach (IDocumentContainer container in DocumentContainers.ToArray())
            {
                if (container.Content == editor)
                {
                    if (force)
                        container.CanClose = true;
                    container.Close();
                }
            }
        }

        /// <summary>
        /// Opens the settings dialog of one of the controller's communications interfaces (Ethernet
        /// and serial have one; the others have nothing to set here), modal or beside the main window.
        /// </summary>
        public void OpenCommInterfaceParametersDlg(ControllerCommsParameters parameters, bool modal)
        {
            // Only the Ethernet and serial parameter types get a dialog; any other type returns
            // without showing one. The dialog does not go through ShowChildDialog, so it is not
            // recorded for closing on disconnect, and the modal result is not used.
            Window dlg = null;
            if (parameters is ControllerCommsParameters_Ethernet ethernet)
                dlg = new InterfaceConfigurationDlg_Ethernet(ethernet);
            else if (parameters is ControllerCommsParameters_Serial serial)
                dlg = new InterfaceConfigurationDlg_Serial(serial);
            if (dlg == null)
                return;
            dlg.Owner = this;
            if (modal)
                dlg.ShowDialog();
            else
                dlg.Show();
        }

        /// <summary>
        /// Adjusts sizing only when the tool sits in a floating window holding a single pane;
        /// docked tools and shared floating windows stay as they are.
        /// </summary>
        public void AdjustFloatingWindowSizeToToolContent(IToolControl toolControl)
        {
            if (toolControl == null)
                throw new ArgumentNullException("toolControl");

            LayoutAnchorable lac = GetToolContainer(toolControl);
            if (lac != null)
            {
                LayoutAnchorableFloatingWindow lafw = lac.FindParent<LayoutAnchorableFloatingWindow>();
                if (lafw != null && lafw.IsSinglePane)
                {
                    AdjustFloatingWindowFromToolSettings(lac, toolControl);
                }
            }
        }
        #endregion Tool windows

        /// <summary>
        /// Returns the first container that has content and whose DataContext is the given object.
        /// Both sides are typed object, so == compares references.
        /// </summary>
        public IDocumentContainer HasOpenedDocumentFor(object dataContext)
        {
            foreach (DocumentContainer dc in DocumentContainers)
            {
                if (dc.Content != null && (FrameworkElement)dc.Content != null)
                {
                    if (dc.DataContext == dataContext)
                        return dc;
                }
            }
            return null;
        }

        /// <summary>
        /// Subscriptions go directly to MainDockingManager, so the docking manager must exist when
        /// a handler is added or removed.
        /// </summary>
        public event EventHandler ActiveContentChanged
        {
            add { MainDockingManager.ActiveContentChanged += value; }
            remove { MainDockingManager.ActiveContentChanged -= value; }
        }

        /// <summary>
        /// Reads and writes the docking manager's active content directly; setting it raises
        /// ActiveContentChanged there, which leads to UpdateActiveDocument.
        /// </summary>
        public object ActiveContent
        {
            get { return MainDockingManager.ActiveContent; }
            set { MainDockingManager.ActiveContent = value; }
        }

        /// <summary>
        /// Only the autorun and run-on-process window types open a dialog; any other value does
        /// nothing.
        /// </summary>
        public void ShowRunnableCfgWindow(IRunnableItem selectedProgram,
            RunnableCFGWindow windowType, object parameter)
        {
            switch (windowType)
            {
                case RunnableCFGWindow.RW_AUTORUN:
                    ShowProgramAutorunDialog(selectedProgram);
                    break;
                case RunnableCFGWindow.RW_RUNONPROCESS:
                    ShowProgramRunOnProcessDialog(selectedProgram);
                    break;
            }
        }

        #region Active Document, i.e. IDocumentContainer

        /// <summary>
        /// Each change of the docking manager's active content recomputes the active document.
        /// </summary>
        private void OnActiveContentChanged(object sender, EventArgs e)
        {
            UpdateActiveDocument();
        }

        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

        /// <summary>
        /// Holds the last active document container, which stays set while focus is on tools or
        /// other content until that document closes.
        /// </summary>
        public IDocumentContainer ActiveDocument => _lastActiveDocument;

        private void RaiseActiveDocumentChanged(IDocumentContainer oldDoc, IDocumentContainer newDoc)
        {
            ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(oldDoc, newDoc));
        }

        /// <summary>
        /// Raises the event with the same old and new document so listeners can refresh without any
        /// change of document.
        /// </summary>
        public void ForceActiveDocumentChanged()
        {
            RaiseActiveDocumentChanged(_lastActiveDocument, _lastActiveDocument);
        }

        /// <summary>
        /// Only the current active document keeps a Closed subscription: the old one loses it and
        /// the new one gains it, removed first so that it is not added twice. Active content that
        /// is not a document leaves _lastActiveDocument unchanged and raises nothing.
        /// </summary>
        private void UpdateActiveDocument()
        {
            IDocumentContainer newDoc = MainDockingManager.ActiveContent as IDocumentContainer;

            // If the doc hasn't changed or doesn't implement IDocumentContainer stop processing
            if (newDoc == null || newDoc == _lastActiveDocument)
                return;

            IDocumentContainer oldDoc = _lastActiveDocument;
            if (oldDoc != null)
                oldDoc.Closed -= OnDoc_Closed;
            _lastActiveDocument = newDoc;

            newDoc.Closed -= OnDoc_Closed;
            newDoc.Closed += OnDoc_Closed;

            RaiseActiveDocumentChanged(oldDoc, newDoc);
        }

        /// <summary>
        /// Removes the Closed subscription. Only when the closed document is the current active one
        /// is _lastActiveDocument cleared and the change raised with null as the new document.
        /// </summary>
        private void OnDoc_Closed(object sender, EventArgs e)
        {
            // If the sender doesn't implement IDocumentContainer stop processing
            var doc = sender as IDocumentContainer;
            if (doc == null)
                return;

            doc.Closed -= OnDoc_Closed;
            if (_lastActiveDocument != doc)
                return;

            _lastActiveDocument = null;
            RaiseActiveDocumentChanged(doc, null);
        }

        #endregion Active Document, i.e. IDocumentContainer

        #region Select name and Storage controls methods

        /// <summary>
        /// Asks for an item name, and optionally a storage, through a ProgramAddControl dialog. On
        /// cancel, only itemStorage is reset to null and false is returned, leaving itemName and
        /// descriptorChain as they were. On OK, the name, the storage and the path are written
        /// back. The item type can be changed only when descriptorChain is empty. The using block
        /// spans the whole dialog and ends on both return paths.
        /// </summary>
        public bool SelectItemNameUI(FrameworkElement sender, string title, ref string itemName,
           IList<IItemDescriptorBase> descriptorChain,
           ref ProgramStorage_t? itemStorage, bool canSelectStorage, SelectItemGroupInfo groupInfo, WindowLocation windowLocation = WindowLocation.Right,
           NameDialog.NameCheckerDelegate nameCheckerDelegate = null)
        {
            using (Project.DefferPurgeGroups(false))
            {
                IItemDescriptorBase lastDescriptor = descriptorChain.LastOrDefault();
                ProgramAddControl pac = new ProgramAddControl(Project, false, groupInfo, false, nameCheckerDelegate: nameCheckerDelegate);

                if (!string.IsNullOrEmpty(title))
                    pac.NameDialog.Title = title;

                pac.SelectPath(descriptorChain);
                pac.NameDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // A non-empty chain fixes the item descriptor to its last element.
                pac.CanChangeItemDescriptor = lastDescriptor == null;
                pac.ItemDescriptor = lastDescriptor;
                pac.ItemName = itemName;
                pac.ItemStorage = itemStorage;
                pac.CanSelectStorage = canSelectStorage;
                // The dialog goes through ShowChildDialog, so it is recorded for closing on
                // disconnect by default, and any result other than true counts as a cancel.
                var dialogResult = ShowChildDialog(sender, pac.NameDialog, windowLocation: windowLocation);
                if (dialogResult != true)
                {
                    itemStorage = null;
                    return false;
                }

                itemName = pac.ItemName;
                // The caller's list is cleared and refilled in place rather than replaced, so the
                // same list instance holds the chosen path.
                descriptorChain.Clear();
                foreach (var item in pac.SelectedPath)
                {
                    descriptorChain.Add(item);
                }
                itemStorage = pac.ItemStorage;
                return true;
            }
        }

        #endregion Select name and Storage controls methods
        #endregion IMainWindow
        #endregion IMainWindow interface and related members & properties
    }
}
