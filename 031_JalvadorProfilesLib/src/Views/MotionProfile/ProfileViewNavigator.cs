/*
 * Extends the generic curve navigator of the motion profile view with control-point picking. A
 * left click on a control point updates the selection and, if a point stays selected, starts a
 * move mode for it. A right click raises the view's object-picked event with the clicked control
 * point, the profile or the root, along with the pick position mapped back through the pick
 * transform. Both handlers pick only while the current mode is a base view mode that is not
 * tracking the mouse. Handled events invalidate the view, and unhandled ones go to the base
 * navigator.
 */
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    public class ProfileViewNavigator : CurveViewNavigator<MotionProfileView>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileViewNavigator"/> class.
        /// </summary>
        /// <param name="view">The motion profile view to navigate.</param>
        public ProfileViewNavigator(MotionProfileView view)
            : base(view, view, new ProfilePointsViewerModeFactory())
        {
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Hovering a control point shows the move mode's hand cursor; while disabled the cursor is
        /// left as it is.
        /// </summary>
        public override void UpdateMouseCursor(Cursor cursor, Cursor oldCursor)
        {
            if (!IsEnabled)
                return;
            if (Highlighted != null && Highlighted is CanvasObjectControlPoint)
            {
                Cursor = LoadCursor(ViewMode_MovePoint<MotionProfileView>.MoveCursorResourceKey);
            }
            else
            {
                base.UpdateMouseCursor(cursor, oldCursor);
            }
        }

        protected override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled while disabled keeps the base navigator from acting on it
            // as well.
            if (!IsEnabled)
            {
                e.Handled = true;
                return;
            }
            // No picking while a mode is tracking the mouse, such as during a drag; the click then
            // goes to the base handler.
            if (ModeManager.CurrentMode is ViewMode_Base<MotionProfileView> && !(ModeManager.CurrentMode as ViewMode_Base<MotionProfileView>).IsTrackingMouse)
            {
                double x, y;
                Point pos = PixelTransform.GetMousePixelPosition(e);
                ICanvasObject pick = View.Root.HitTest(View.Root.Transform, pos.X, pos.Y, out x, out y);
                if (e.ChangedButton == MouseButton.Left && pick != null && pick is CanvasObjectControlPoint)
                {
                    // Clicking the already selected point without Control keeps the selection.
                    // Otherwise the old selection is cleared; without Control the picked point
                    // becomes selected, and with Control nothing stays selected.
                    if (Selected != pick || IsControlPressed)
                    {
                        if (Selected != null)
                        {
                            Selected.IsSelected = false;
                            Selected = null;
                        }

                        if (IsControlPressed == false)
                        {
                            Selected = pick;
                            Selected.IsSelected = true;
                        }
                    }

                    // Move mode starts only when a point is selected, so a Control-click just
                    // deselects, yet the event is still handled.
                    if (Selected != null)
                        ModeManager.StartMode(new ViewMode_MovePoint<MotionProfileView>(this, MouseButton.Left, Selected as CanvasObjectControlPoint), e.ChangedButton);

                    e.Handled = true;
                }
            }
            if (e.Handled)
            {
                View.Invalidate();
            }
            else
                base.OnMouseDown(sender, e);
        }

        protected override void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled)
            {
                e.Handled = true;
                return;
            }
            if (ModeManager.CurrentMode is ViewMode_Base<MotionProfileView> && !(ModeManager.CurrentMode as ViewMode_Base<MotionProfileView>).IsTrackingMouse)
            {
                double x, y;
                Point pos = PixelTransform.GetMousePixelPosition(e);
                ICanvasObject pick = View.Root.HitTest(View.Root.Transform, pos.X, pos.Y, out x, out y);
                // Only the right button is handled here; other buttons fall through to the base
                // handler.
                if (e.ChangedButton == MouseButton.Right)
                {
                    object obj = pick;
                    // Empty space reports the root, with the pixel position converted back through
                    // the root transform. A control point reports its ProfileControlPoint, and any
                    // other hit reports the profile; if that profile is null, no event is raised
                    // and the base handler runs.
                    if (obj == null)
                    {
                        x = pos.X;
                        y = pos.Y;
                        View.Root.Transform.ConvertBack(ref x, ref y);
                        obj = View.Root;
                    }
                    else if (obj is CanvasObjectControlPoint)
                    {
                        obj = (obj as CanvasObjectControlPoint).ControlPoint;
                    }
                    else
                    {
                        obj = View.Profile;
                    }

                    if (obj != null)
                    {
                        // x and y come from HitTest or, for empty space, from the root conversion;
                        // they are then mapped back through the pick transform of the hit object,
                        // or of null when nothing was hit.
                        View.Root.PickTransform(pick).ConvertBack(ref x, ref y);
                        View.RaiseObjectPickedEvent(pos, x, y, obj);
                        e.Handled = true;
                    }
                }
            }

            if (e.Handled)
            {
                View.Invalidate();
            }
            else
                base.OnMouseUp(sender, e);
        }
        #endregion
    }
}
