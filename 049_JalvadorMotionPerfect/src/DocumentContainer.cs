/*
 * Wraps one document control in an AvalonDock LayoutDocument, and keeps a hibernated memo in its
 * place when no control is loaded. SetLayoutDocument links the container to a layout document: it
 * copies the title, tracks active and selected state, and forwards the closing and closed events.
 * Closing serializes the control's contents; Closed detaches the container and removes it from the
 * main window's DocumentContainers. Awake returns the live control, or rebuilds it from the memo
 * and restores its toolbars and contents. SaveLayout refreshes the memo, and CreateFromId rebuilds
 * a container from a saved content ID while a layout is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Text.RegularExpressions;

using AvalonDock;
using AvalonDock.Layout;

namespace Jalvador.MotionPerfect
{
    using CommunicationsLibrary;
    using SharedLibrary;

    public class DocumentContainer : Control, IDocumentContainer, IHelp
    {
        /// <summary>
        /// Shared by the dependency property registrations and the default style key override.
        /// </summary>
        static Type _myType = typeof(DocumentContainer);

        /// <summary>
        /// Memo used to rebuild the control. SaveLayout replaces it whenever the current control
        /// yields a hibernation, and MatchContained falls back on it.
        /// </summary>
        IHibernatedContent _hibernated;

        /// <summary>
        /// Set once in the constructor as "document_" plus 32 hex digits, then copied onto the
        /// layout document so CreateFromId can parse the Guid back.
        /// </summary>
        public string ContentId { get; private set; }

        public string HelpKeyword
        {
            // Yields null when no control is loaded.
            get => ((IHelp)Content)?.HelpKeyword;
        }

        /// <summary>
        /// DependencyProperty for whether the document control is locked</summary>
        /// <see cref="IsLocked"/>
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register("IsLocked", typeof(bool), _myType);

        /// <summary>
        /// Bound in the constructor to Content.IsLocked, so it follows the loaded control's lock
        /// state.
        /// </summary>
        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the document control</summary>
        /// <see cref="Content"/>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(IDocumentControl), _myType, new PropertyMetadata(OnContentPropertyChanged));

        public IDocumentControl Content
        {
            get { return (IDocumentControl)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentContainer dc = d as DocumentContainer;
            // Raised for every change of Content, including the reset to null in OnClosed.
            dc.ContentChanged?.Invoke(dc, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the document's control is changed
        /// </summary>
        public event EventHandler ContentChanged;

        public IHibernatedContent HibernatedContent => _hibernated;

        /// <summary>
        /// DependencyProperty for the document titlebar</summary>
        /// <see cref="Title"/>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), _myType, new PropertyMetadata(TitleChangedCallback));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public void SetTitleBinding(BindingBase binding)
        {
            // Any local title is cleared before the binding takes over; each later value still
            // reaches the layout document through TitleChangedCallback.
            ClearValue(TitleProperty);
            _ = BindingOperations.SetBinding(this, TitleProperty, binding);
        }

        static void TitleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentContainer dc = d as DocumentContainer;
            dc?.TitleChangedCallback(e);
        }

        void TitleChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            // Before a layout document is attached, the title is only stored; SetLayoutDocument
            // copies it across on attach.
            if (_ld != null)
            {
                _ld.Title = Title;
            }
        }

        LayoutDocument _ld;

        /// <summary>
        /// Unhooks the previous layout document and clears its Content and ContentId so it no
        /// longer points at this container; passing null only detaches. The new document's state
        /// goes through the private setters, so the change events fire whenever the values differ.
        /// </summary>
        public void SetLayoutDocument(LayoutDocument ld)
        {
            if (_ld != null)
            {
                _ld.IsActiveChanged -= OnIsActiveChanged;
                _ld.IsSelectedChanged -= OnIsSelectedChanged;
                _ld.Closing -= OnClosing;
                _ld.Closed -= OnClosed;
                _ld.Content = null;
                _ld.ContentId = null;
            }
            _ld = ld;
            if (_ld != null)
            {
                _ld.Content = this;
                _ld.ContentId = ContentId;
                _ld.Title     = Title;
                IsActiveContent = _ld.IsActive;
                IsSelected = _ld.IsSelected;
                _ld.Closed += OnClosed;
                _ld.Closing += OnClosing;
                _ld.IsActiveChanged += OnIsActiveChanged;
                _ld.IsSelectedChanged += OnIsSelectedChanged;
            }
        }

        void OnIsActiveChanged(object sender, EventArgs e)
        {
            IsActiveContent = _ld.IsActive;
            // Deactivation leaves focus alone, because FocusOnDefaultElement checks
            // IsActiveContent first.
            FocusOnDefaultElement();
        }

        void OnIsSelectedChanged(object sender, EventArgs e)
        {
            IsSelected = _ld.IsSelected;
        }

        void FocusOnDefaultElement()
        {
            if (IsActiveContent && Content != null && Content.DefaultFocusedElement != null)
            {
                // Focus is deferred to Input priority, and the state is checked again because
                // activation or content may change before the dispatcher runs.
                _ = Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                    {
                        if (IsActiveContent && Content != null)
                        {
                            MainWindow.SetFocusConditionally(Content.DefaultFocusedElement);
                        }
                    }
                ));
            }
        }

        public event EventHandler<CancelEventArgs> Closing;

        void OnClosing(object sender, CancelEventArgs e)
        {
            // Contents are serialized before subscribers see the event, even if one of them then
            // cancels the close.
            Serialize();
            Closing?.Invoke(this, e);
        }

        public event EventHandler Closed;

        void OnClosed(object sender, EventArgs e)
        {
            // Subscribers run while Content and the layout link still exist; after that, clearing
            // Content raises ContentChanged and ClearAllBindings also removes the IsLocked
            // binding.
            Closed?.Invoke(this, e);
            SetLayoutDocument(null);
            _ = MainWindow.Instance.DocumentContainers.Remove(this);
            Content = null;
            DataContext = null;
            BindingOperations.ClearAllBindings(this);
        }

        public void Serialize()
        {
            MainWindow.Instance.ItemContentsManager.Serialize(Content);
        }

        public void Deserialize()
        {
            // Content must be non-null here. Toolbar positions are restored before the contents.
            IToolBarContainer tbc = Content.ToolBars;
            if (tbc != null)
            {
                MainWindow.Instance.ToolBarManager.RestoreToolBarPosition(tbc);
            }
            MainWindow.Instance.ItemContentsManager.Deserialize(Content);
        }

        /// <summary>
        /// Occurs when <see cref="Activate"/> is called or the layout document
        /// containing the document's control is activated (via the docking manager)
        /// </summary>
        public event EventHandler IsActiveContentChanged;

        bool _isActiveContent;

        public bool IsActiveContent
        {
            get { return _isActiveContent; }
            private set
            {
                // Raises the event only on a real change, so repeated assignments of the same
                // value stay silent.
                if (_isActiveContent != value)
                {
                    _isActiveContent = value;
                    IsActiveContentChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the layout document containing the document's control
        /// is selected or deselected (via the docking manager)
        /// </summary>
        public event EventHandler IsSelectedChanged;

        bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            private set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    IsSelectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        static DocumentContainer()
        {
            // Makes template lookup use the style keyed by DocumentContainer.
            DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
        }

        /// <summary>
        /// Each container built this way gets a fresh Guid and so a new ContentId.
        /// </summary>
        public DocumentContainer(IHibernatedContent hibernated)
            : this(Guid.NewGuid(), hibernated)
        {
        }

        /// <summary>
        /// Matches the whole ID, case-insensitively: "document_" followed by exactly 32 hex digits,
        /// the form Guid.ToString("N") produces in the constructor.
        /// </summary>
        static readonly Regex s_DocumentContentPrefix = new Regex(@"^document_(?'id'[\da-f]{32})$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Remembers the last close permission, and answers for CanClose while no layout document
        /// is attached.
        /// </summary>
        bool _canClose = true;

        DocumentContainer(Guid id, IHibernatedContent hibernated)
        {
            ContentId = @"document_" + id.ToString("N");
            _hibernated = hibernated;
            // Source is the container itself, so the path resolves against this object rather than
            // against DataContext.
            SetBinding(IsLockedProperty, new Binding("Content.IsLocked") { Source = this });
        }

        public IDocumentControl Awake(bool activate)
        {
            return Awake(activate, true);
        }

        /// <summary>
        /// A loaded control is returned as is, after optional docking and activation. Without one,
        /// the memo is woken only when the controller is synchronized. Every failure closes the
        /// layout document and returns null.
        /// </summary>
        public IDocumentControl Awake(bool activate, bool dock)
        {
            MainWindow mainWindow = MainWindow.Instance;
            if (mainWindow is null)
            {
                // Without a main window nothing is changed, not even the layout document.
                return null;
            }
            if (Content != null)
            {
                if (_ld != null)
                {
                    if (dock)
                    {
                        _ld.DockAsDocument();
                    }

                    if (activate)
                    {
                        _ld.IsSelected = true;
                        _ld.IsActive = true;
                    }
                    FocusOnDefaultElement();
                }
                return Content;
            }
            if (_hibernated != null)
            {
                if (mainWindow.Controller.IsSynchronized)
                {
                    IDocumentControl dc = _hibernated.AwakeIn(this, activate);
                    if (dc != null)
                    {
                        // Runs only once AwakeIn has produced a control, since Deserialize needs
                        // Content.
                        Deserialize();
                        FocusOnDefaultElement();
                        return dc;
                    }
                    // A memo that produces no control closes the tab instead of leaving an empty
                    // one; the returned value is null here.
                    _ld?.Close();
                    return dc;
                }
                _ld?.Close();
                return null;
            }
            _ld?.Close();
            return null;
        }

        public bool MatchContained(IHibernatedContent memo, out bool completeMatch)
        {
            // Prefers a fresh memo of the live control, so the match reflects its current state.
            IHibernatedContent hcTemp = HibernationManagerRegistry.CreateHibernation(Content);
            if (hcTemp is null)
            {
                // The control can be null when hibernated, so if there was nothing in
                // Content --> fall back on the memo we got when the user closed the
                // document.
                hcTemp = _hibernated;
            }

            if (hcTemp != null)
            {
                return hcTemp.Match(memo, out completeMatch);
            }

            // With neither a control nor a stored memo, nothing matches.
            completeMatch = false;
            return false;
        }

        public XElement SaveLayout()
        {
            // Saving also refreshes _hibernated, so a later Awake or MatchContained sees the
            // latest state; null is returned when neither source exists.
            IHibernatedContent hc = HibernationManagerRegistry.CreateHibernation(Content);
            if (hc != null)
            {
                _hibernated = hc;
                return hc.ToXml();
            }
            if (_hibernated != null)
            {
                return _hibernated.ToXml();
            }
            return null;
        }

        public static DocumentContainer CreateFromId(LayoutDocument ld)
        {
            string contentId = ld?.ContentId;
            if (String.IsNullOrEmpty(contentId))
            {
                // Documents without an ID are not restored.
                return null;
            }

            // Each check below returns null on failure, so a malformed or unknown ID silently
            // produces no container.
            Match m = s_DocumentContentPrefix.Match(contentId);
            if (!m.Success)
            {
                return null;
            }

            if (!Guid.TryParse(m.Groups["id"].Value, out Guid id))
            {
                return null;
            }

            MainWindow mainWindow = MainWindow.Instance;
            
            XElement xe = mainWindow.HibernatedRegistry.GetXmlContent(contentId);
            // An ID registered without any child element is treated as having nothing to restore.
            if (!xe.HasElements)
            {
                // ID but no info
                return null;
            }

            XElement xeDocCon = xe.Elements().FirstOrDefault();
            if (xeDocCon == null)
            {
                return null;
            }

            IHibernatedContent hc = null;
            try
            {
                hc = HibernationManagerRegistry.CreateHibernation(xeDocCon);
            }
            catch (KeyNotFoundException)
            {
            }

            if (hc is null)
            {
                return null;
            }

            DocumentContainer dc = new DocumentContainer(id, hc);

            // The container is registered and attached before waking, so a failed Awake can close
            // its layout document through the normal Closed path.
            mainWindow.DocumentContainers.Add(dc);
            dc.SetLayoutDocument(ld);

            // Waking is deferred to the UI context; Awake(false) docks the document without
            // activating it. Any exception is logged and the document is closed.
            CancelableOperation.ExecuteInUIContext((ICommunicationsContext oc) =>
            {
                try
                {
                    _ = dc.Awake(false);
                }
                catch (Exception x)
                {
                    Logger.LogMessage(LogMessageType.Error, x.Message, x);
                    dc.Close();
                }
            }, 500);

            return dc;
        }

        IMainWindow IDocumentContainer.MainWindow => MainWindow.Instance;

        public bool CanClose
        {
            // Reading refreshes the cached value from the attached layout document, so a later
            // detach keeps the last known permission.
            get {
                    if (_ld != null)
                    {
                        return _canClose = _ld.CanClose;
                    }
                    return _canClose;
                }
            set
            {
                // Stored locally as well, so the value survives until a layout document is
                // attached.
                _canClose = value;
                if (_ld != null)
                {
                    _ld.CanClose = value;
                }
            }
        }

        /// <summary>
        /// Adds the container at most once; errors are logged rather than thrown to the caller.
        /// </summary>
        public void Install()
        {
            try
            {
                MainWindow mainWindow = MainWindow.Instance;
                if (mainWindow != null)
                {
                    if (!mainWindow.DocumentContainers.Contains(this))
                    {
                        mainWindow.DocumentContainers.Add(this);
                    }
                }
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Error, x.Message, x);
            }
        }

        /// <summary>
        /// IsActiveContent updates indirectly, through OnIsActiveChanged, once the layout document
        /// reports the change.
        /// </summary>
        public void Activate()
        {
            try
            {
                Install();
                if (_ld != null)
                {
                    _ld.IsActive = true;
                }
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Error, x.Message, x);
            }
        }

        /// <summary>
        /// Does nothing while detached; otherwise the layout document's Closing and Closed events
        /// drive serialization and cleanup.
        /// </summary>
        public void Close()
        {
            if (_ld != null)
            {
                _ld.Close();
            }
        }

        /// <summary>
        /// Exposes the element's own DataContext through the interface.
        /// </summary>
        object IDocumentContainer.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
    }
}
