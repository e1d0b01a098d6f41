using System.Drawing;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Mode that consumes wheel input and draws nothing, so the view does not react while it is
    /// active.
    /// </summary>
    class ViewMode_Disabled<TView> : ViewMode_Base<TView> where TView : ICurvesView
    {
        /// <summary>
        /// Construct class
        /// </summary>
        /// <param name="nav">The parent view navigator object.</param>
        /// <param name="cursorKey">The resource key of the mouse cursor to use in this mode.</param>
        /// <param name="defaultTrackBtn">The default mouse button that begins dragging.</param>
        /// <param name="autoEnd">True if the mode should automatically terminate when the
        /// tracked mouse button is released. False if it should remain active.</param>
        public ViewMode_Disabled(CurveViewNavigator<TView> nav, ComponentResourceKey cursorKey,
            MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursorKey, defaultTrackBtn, autoEnd)
        { }
        public ViewMode_Disabled(CurveViewNavigator<TView> nav, Cursor cursor, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursor, defaultTrackBtn, autoEnd)
        { }

        public override void End(bool cancel)
        {
            // Any active drag ends first so tracking state is not left open; a cancel discards it.
            if (IsTrackingMouse)
                EndTracking(!cancel);
            base.End(cancel);
        }

        public override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
        } //override

        public override void Render(Logic.ICoordTransform transform, System.Drawing.Graphics g)
        {
        } // override

        public override void UpdateMouseCursor()
        {
            _nav.UpdateMouseCursor(_cursor, _oldCursor);
        } // override

        public override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            // The first cancel key press only stops dragging; a second one leaves the mode.
            if (IsCancelKey(e))
            {
                if (IsTrackingMouse)
                    EndTracking(false);
                else
                    End(true);
                e.Handled = true;
                return;
            }

            base.OnKeyUp(e);
        }

    } // class ViewMode_Disabled        
}
