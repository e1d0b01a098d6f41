/*
 * A base view mode for the profile view: it keeps the view taken from the navigator, zooms around
 * the mouse cursor on the wheel, and turns Escape or Cancel into ending the current mouse track or
 * the whole mode. End stops an active track before it hands over to the inherited End. Subclasses
 * override EndTracking to apply or discard their own edits.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Rendering {
    /// <summary>
    /// Basic class for view modes. It does basic camera control and handles mouse wheel zoom.
    /// </summary>
    internal class ViewMode_Base : ViewModeBase<CamGenViewNavigator> {
        /// <summary>
        /// Taken from nav.View at construction; subclasses reach the profile, the canvas root and
        /// repainting through it.
        /// </summary>
        protected IProfileView _view;

        protected ViewMode_Base(CamGenViewNavigator nav, string cursorName, System.Windows.Input.MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursorName, defaultTrackBtn) {
            _view = nav.View;
            // Stored on the inherited AutoEnd; ViewMode_MovePoint checks it after a drag to end
            // the mode by itself.
            AutoEnd = autoEnd;
        }

        protected ViewMode_Base(CamGenViewNavigator nav, System.Windows.Input.Cursor cursor, System.Windows.Input.MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursor, defaultTrackBtn) {
            _view = nav.View;
            AutoEnd = autoEnd;
        }

        public virtual bool IsTrackingMouse {
            get { return _isTrackingMouse; }
        }

        /// <summary>
        /// An active track is closed first: a normal end applies it (EndTracking(true)) and a
        /// cancelled end discards it (EndTracking(false)), and only then does the inherited End
        /// run.
        /// </summary>
        public override void End(bool cancel) {
            if (IsTrackingMouse) {
                EndTracking(!cancel);
            }

            base.End(cancel);
        }

        /// <summary>
        /// A positive delta passes -0.1 and any other delta, zero included, passes 0.1, both around
        /// the cursor's pixel position; the view is repainted and the event marked handled so it
        /// goes no further.
        /// </summary>
        public override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e) {
            // Zoom around mouse cursor.
            if (e.Delta > 0) {
                _view.Root.Viewport.Zoom(-0.1, _nav.PixelTransform.GetMousePixelPosition(e));
            }
            else {
                _view.Root.Viewport.Zoom(0.1, _nav.PixelTransform.GetMousePixelPosition(e));
            }

            _view.Invalidate();
            e.Handled = true;
        }

        public virtual void Render(ICoordTransform transform, System.Drawing.Graphics g) {
            // By default a mode draws nothing extra.
        }

        /// <summary>
        /// Called when the mouse cursor should be updated.
        /// </summary>
        public override void UpdateMouseCursor() {
            _nav.UpdateMouseCursor(_cursor, _oldCursor);
        }

        public override void OnKeyUp(System.Windows.Input.KeyEventArgs e) {
            // While a track is running, a first Escape only stops it without applying it; a second
            // Escape, or one with no track running, ends the mode as cancelled. Either way the key
            // is marked handled and the inherited handler never sees it.
            if (IsCancelKey(e)) {
                if (IsTrackingMouse) {
                    EndTracking(false);
                }
                else {
                    this.End(true);
                }

                e.Handled = true;
                return;
            }

            base.OnKeyUp(e);
        }

        protected bool IsCancelKey(System.Windows.Input.KeyEventArgs e) {
            return e.Key == System.Windows.Input.Key.Cancel || e.Key == System.Windows.Input.Key.Escape;
        }
    }
}
