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
    }
}
