// Stands in for AvalonDock's LayoutContent (AvalonDock.Layout): the base of tool windows (anchorables) and
// documents: their content, title, state and the moves between docked and floating.
using System;
using System.ComponentModel;
using System.Linq;

namespace AvalonDock.Layout
{
    public abstract class LayoutContent : LayoutElement
    {
        private bool _isActive;
        private bool _isSelected;
        private ILayoutContainer _previousContainer;

        public object Content { get; set; }
        public string ContentId { get; set; }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        public bool CanClose { get; set; } = true;
        public double FloatingWidth { get; set; }
        public double FloatingHeight { get; set; }
        public double FloatingLeft { get; set; }
        public double FloatingTop { get; set; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    RaisePropertyChanged(nameof(IsActive));
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                    IsSelectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True while the content sits in a floating window of the layout.
        /// </summary>
        public bool IsFloating
        {
            get { return this.FindParent<LayoutFloatingWindow>() != null; }
        }

        public event EventHandler IsActiveChanged;
        public event EventHandler IsSelectedChanged;
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        /// <summary>
        /// Asks the Closing subscribers; unless one cancels, the content leaves the layout and
        /// Closed is raised.
        /// </summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            Parent?.RemoveChild(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the content into a new floating window of the layout, with the floating size
        /// and position it has; its docked container is remembered for Dock.
        /// </summary>
        public void Float()
        {
            LayoutRoot root = Root;
            if (root == null || IsFloating)
            {
                return;
            }
            _previousContainer = Parent;
            var pane = new LayoutAnchorablePane { FloatingWidth = FloatingWidth, FloatingHeight = FloatingHeight, FloatingLeft = FloatingLeft, FloatingTop = FloatingTop };
            pane.Children.Add(this as LayoutAnchorable ?? throw new InvalidOperationException("Only anchorables float."));
            root.FloatingWindows.Add(new LayoutAnchorableFloatingWindow { RootPanel = new LayoutAnchorablePaneGroup(pane) });
            RaisePropertyChanged(nameof(IsFloating));
        }

        /// <summary>
        /// Moves a floating content back to where it was docked (or to a new pane of the root
        /// panel when that container has left the layout); an emptied floating window closes.
        /// </summary>
        public void Dock()
        {
            LayoutRoot root = Root;
            LayoutFloatingWindow window = this.FindParent<LayoutFloatingWindow>();
            if (root == null || window == null)
            {
                return;
            }
            var target = _previousContainer as LayoutAnchorablePane;
            if (target != null && target.Root == root)
            {
                target.Children.Add((LayoutAnchorable)this);
            }
            else
            {
                root.RootPanel.Children.Add(new LayoutAnchorablePane((LayoutAnchorable)this));
            }
            if (!window.Descendents().OfType<LayoutContent>().Any())
            {
                root.FloatingWindows.Remove(window);
            }
            RaisePropertyChanged(nameof(IsFloating));
        }

        /// <summary>
        /// Puts the content into the main area of the layout (the first pane of the root panel).
        /// </summary>
        public void DockAsDocument()
        {
            LayoutRoot root = Root;
            if (root == null)
            {
                return;
            }
            if (IsFloating)
            {
                Dock();
                return;
            }
            LayoutAnchorablePane pane = root.RootPanel.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (pane == null)
            {
                root.RootPanel.Children.Add(new LayoutAnchorablePane((LayoutAnchorable)this));
            }
            else if (Parent != pane)
            {
                pane.Children.Add((LayoutAnchorable)this);
            }
        }
    }
}
