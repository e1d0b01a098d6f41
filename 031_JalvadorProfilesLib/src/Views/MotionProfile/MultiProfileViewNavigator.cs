/*
 * Handles the mouse for the multi-profile view. Left-clicking a control point selects it and
 * starts a move-point mode for it. A right-button release raises an object-picked event for the
 * model of a control point, another hit object, or the empty plot area. Both handlers act only
 * while the current mode is a ViewMode_Base that is not tracking the mouse. Events they do not
 * handle go to the base navigator, and when the navigator is disabled every event is marked
 * handled and dropped.
 */
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Views.MotionProfile;

namespace Jalvador.ProfilesLib.Views.MotionProfile;

public class MultiProfileViewNavigator : CurveViewNavigator<MotionMultiProfileView>
{
    public MultiProfileViewNavigator(MotionMultiProfileView view)
        : base(view, view, new MultiProfilePointsViewerModeFactory())
    {
    }

    /// <summary>
    /// The move cursor appears while a control point is highlighted. All other cases use the base
    /// cursor logic.
    /// </summary>
    public override void UpdateMouseCursor(Cursor cursor, Cursor oldCursor)
    {
        if (IsEnabled)
        {
            if (Highlighted != null && (object)Highlighted is CanvasObjectControlPoint)
            {
                base.Cursor = LoadCursor(ViewMode_MovePoint<MotionMultiProfileView>.MoveCursorResourceKey);
            }
            else
            {
                base.UpdateMouseCursor(cursor, oldCursor);
            }
        }
    }

    protected override void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (!IsEnabled)
        {
            e.Handled = true;
            return;
        }

        // A mode of another type yields null, which skips this handling and passes the event to
        // the base.
        ViewMode_Base<MotionMultiProfileView> viewMode_Base = base.ModeManager.CurrentMode as ViewMode_Base<MotionMultiProfileView>;
        if (viewMode_Base != null && !viewMode_Base.IsTrackingMouse)
        {
            double x;
            double y;
            Point mousePixelPosition = base.PixelTransform.GetMousePixelPosition(e);
            ICanvasObject canvasObject = View.Root.HitTest(View.Root.Transform, mousePixelPosition.X, mousePixelPosition.Y, out x, out y);
            if (e.ChangedButton == MouseButton.Left && canvasObject != null && (object)canvasObject is CanvasObjectControlPoint)
            {
                // When a different point is clicked, or Ctrl is held, the current selection is
                // cleared first. With Ctrl, nothing new is selected, so Ctrl-clicking a point only
                // deselects. Clicking the already selected point without Ctrl keeps it selected.
                if (Selected != canvasObject || CurveViewNavigator<MotionMultiProfileView>.IsControlPressed)
                {
                    if (Selected != null)
                    {
                        Selected.IsSelected = false;
                        Selected = null;
                    }

                    if (!CurveViewNavigator<MotionMultiProfileView>.IsControlPressed)
                    {
                        Selected = canvasObject;
                        Selected.IsSelected = true;
                    }
                }

                // After a Ctrl-click, Selected is null, so no drag starts, but the click is still
                // consumed.
                if (Selected != null)
                {
                    base.ModeManager.StartMode(new ViewMode_MovePoint<MotionMultiProfileView>(this, MouseButton.Left, Selected as CanvasObjectControlPoint), e.ChangedButton);
                }

                e.Handled = true;
            }
        }

        // A handled click redraws the view so the selection change shows.
        if (e.Handled)
        {
            View.Invalidate(false);
        }
        else
        {
            base.OnMouseDown(sender, e);
        }
    }

    protected override void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (!IsEnabled)
        {
            e.Handled = true;
            return;
        }

        ViewMode_Base<MotionMultiProfileView> viewMode_Base = base.ModeManager.CurrentMode as ViewMode_Base<MotionMultiProfileView>;
        if (viewMode_Base != null && !viewMode_Base.IsTrackingMouse)
        {
            double x;
            double y;
            Point mousePixelPosition = base.PixelTransform.GetMousePixelPosition(e);
            ICanvasObject canvasObject = View.Root.HitTest(View.Root.Transform, mousePixelPosition.X, mousePixelPosition.Y, out x, out y);
            // Only the right button picks objects.
            if (e.ChangedButton == MouseButton.Right)
            {
                object baseItem = canvasObject;
                // A miss converts the pixel position to data units with the root transform and
                // reports the root itself as the picked object.
                if (baseItem == null)
                {
                    x = mousePixelPosition.X;
                    y = mousePixelPosition.Y;
                    View.Root.Transform.ConvertBack(ref x, ref y);
                    baseItem = View.Root;
                }
                else if (baseItem is CanvasObjectControlPoint)
                {
                    // A control point is reported as its model. A disposed point has no model, and
                    // then no event is raised.
                    baseItem = (baseItem as CanvasObjectControlPoint).ControlPoint;
                }

                if (baseItem != null)
                {
                    // Before the event is raised, the coordinates are converted with the transform
                    // the root returns for the hit object.
                    View.Root.PickTransform(canvasObject).ConvertBack(ref x, ref y);
                    View.RaiseObjectPickedEvent(mousePixelPosition, x, y, baseItem);
                    e.Handled = true;
                }
            }
        }

        if (e.Handled)
        {
            View.Invalidate(false);
        }
        else
        {
            base.OnMouseUp(sender, e);
        }
    }
}
