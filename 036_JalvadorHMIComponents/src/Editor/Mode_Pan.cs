namespace Jalvador.HMIComponents.Editor
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Scrolls the editor while the mouse is dragged with Space held down (see HMIEditor.ReadyToPan).
    /// Releasing the button or losing the mouse ends it.
    /// </summary>
    internal class Mode_Pan : ModeAnchor
    {
        private Point _last;

        public Mode_Pan(HMIEditor editor)
            : base(editor)
        {
        }

        /// <summary>
        /// mouseInEditor is in the editor's coordinates, as the mouse events that follow.
        /// </summary>
        public IMode Start(Point mouseInEditor)
        {
            Start(null);
            _last = mouseInEditor;
            Cursor = Cursors.ScrollAll;
            CaptureMouse();
            return this;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsEnded)
                return;

            Point pos = e.GetPosition(_editor);
            var scroller = _editor.__Scroller;
            scroller.ScrollToHorizontalOffset(scroller.HorizontalOffset - (pos.X - _last.X));
            scroller.ScrollToVerticalOffset(scroller.VerticalOffset - (pos.Y - _last.Y));
            _last = pos;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            e.Handled = true;
            Stop(false);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            Stop(true);
        }

        public override void Stop(bool cancel)
        {
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            base.Stop(cancel);
        }
    }
}
