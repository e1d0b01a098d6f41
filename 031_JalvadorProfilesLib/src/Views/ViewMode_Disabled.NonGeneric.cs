/*
 * Frozen mode that the navigator installs as its default while disabled. It draws nothing,
 * swallows mouse-wheel events and lets the navigator choose the cursor from its own and the
 * previous cursor. On a cancel key it stops mouse tracking if tracking, otherwise ends itself;
 * other key releases go to the base mode.
 */
using Jalvador.ProfilesLib.Logic;
using System.Windows.Input;

namespace Jalvador.ProfilesLib.Views
{
    using System.Drawing;

    /// <summary>
    /// Represents a mode that can be used to freeze mode handling.
    /// </summary>
    internal class ViewMode_Disabled : ViewMode_Base
    {
        public ViewMode_Disabled(CamGenViewNavigator nav, string cursorName, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursorName, defaultTrackBtn, autoEnd)
        {
        }

        public ViewMode_Disabled(CamGenViewNavigator nav, Cursor cursor, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursor, defaultTrackBtn, autoEnd)
        {
        }

        /// <summary>
        /// Any pending tracking is stopped first and applied only when not cancelling; then the
        /// mode ends.
        /// </summary>
        public override void End(bool cancel)
        {
            if (_isTrackingMouse == true)
                EndTracking(!cancel);
            base.End(cancel);
        }

        public override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        public override void Render(ICoordTransform transform, Graphics g)
        {
        }

        public override void UpdateMouseCursor()
        {
            _nav.UpdateMouseCursor(_cursor, _oldCursor);
        }

        public override void OnKeyUp(KeyEventArgs e)
        {
            if (IsCancelKey(e) == true)
            {
                if (_isTrackingMouse == true)
                    EndTracking(false);
                else
                    End(true);
                e.Handled = true;
            }
            else
                base.OnKeyUp(e);
        }
    }
}
