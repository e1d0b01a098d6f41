// Stands in for AvalonDock's LayoutAnchorable (AvalonDock.Layout): a tool window of the layout.
namespace AvalonDock.Layout
{
    public class LayoutAnchorable : LayoutContent
    {
        private bool _isHidden;

        public bool IsHidden
        {
            get { return _isHidden; }
            private set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    RaisePropertyChanged(nameof(IsHidden));
                }
            }
        }

        /// <summary>
        /// Hides the tool window; it keeps its place in the layout.
        /// </summary>
        public void Hide()
        {
            IsHidden = true;
        }

        public void Show()
        {
            IsHidden = false;
        }

        /// <summary>
        /// Hides the tool window; this stand-in has no Hiding event, so there is nothing to cancel.
        /// </summary>
        public void Hide(bool cancelable)
        {
            Hide();
        }

        /// <summary>
        /// Shows the tool window and, when asked, makes it the active one.
        /// </summary>
        public void Show(bool activate)
        {
            Show();
            if (activate)
            {
                IsActive = true;
            }
        }

        /// <summary>
        /// True while the tool window is in the layout and not hidden.
        /// </summary>
        public bool IsVisible
        {
            get { return !IsHidden && Parent != null; }
        }
    }
}
