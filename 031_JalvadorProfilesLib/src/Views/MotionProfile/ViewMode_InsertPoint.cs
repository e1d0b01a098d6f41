/*
 * Inserts plain control points with single clicks. Each press of the tracking button converts the
 * pixel position to data coordinates and inserts a Point straight into the real profile, with
 * events suppressed and inside an edit scope; any exception is reported to the user. Mouse moves
 * only switch the cursor to show whether the interpolator would accept a point there. No preview
 * or tracking state is kept.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    /// <summary>
    /// Represents the mode for profile point insertion.
    /// </summary>
    internal class ViewMode_InsertPoint : ViewMode_Base<MotionProfileView>
    {
        /// <summary>
        /// The keys are built on ViewMode_InsertLine's type, so both modes resolve the same Cross
        /// and No cursor resources.
        /// </summary>
        private static readonly ComponentResourceKey InsertCursorKey = new ComponentResourceKey(typeof(ViewMode_InsertLine), "Cross");
        private static readonly ComponentResourceKey NoInsertCursorKey = new ComponentResourceKey(typeof(ViewMode_InsertLine), "No");


        public ViewMode_InsertPoint(CurveViewNavigator<MotionProfileView> nav, MouseButton defaultTrackBtn)
            : base(nav, InsertCursorKey, defaultTrackBtn, false)
        {
            LMBHint = Localizable.StrInsertPoint;
        }

        #region Overrides
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == _defaultTrackBtn)
            {
                try
                {
                    // Without a profile or interpolator nothing is inserted, but the click is
                    // still marked handled.
                    if (_view.Profile != null && _view.Profile.Interpolator != null)
                    {
                        Point pos = _nav.PixelTransform.GetMousePixelPosition(e);
                        double x = pos.X, y = pos.Y;
                        _view.Root.Transform.ConvertBack(ref x, ref y);
                        _view.Root.PickTransform(null).ConvertBack(ref x, ref y);
                        using (_view.Profile.SuppressEvents())
                        {
                            using (new EditableObjectScopeHelper(_view.Profile))
                            {
                                _view.Profile.Interpolator.InsertControlPoint(x, y, ProfilePointType.Point);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrCanNotInsertNewPointHere_, ex);
                }
                e.Handled = true;
            }
            else
            {
                // Other buttons are left unhandled, and the base handler is not called.
                e.Handled = false;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_view.Profile != null && _view.Profile.Interpolator != null)
            {
                // The same conversion as a click, so the cursor reflects exactly what a click here
                // would try to insert.
                Point pos = _nav.PixelTransform.GetMousePixelPosition(e);
                double x = pos.X, y = pos.Y;
                _view.Root.Transform.ConvertBack(ref x, ref y);
                _view.Root.PickTransform(null).ConvertBack(ref x, ref y);
                ComponentResourceKey cursor = null;
                if (_view.Profile.Interpolator.CanInsertControlPoint(x, y, ProfilePointType.Point))
                {
                    cursor = InsertCursorKey;
                }
                else
                {
                    cursor = NoInsertCursorKey;
                }
                _cursor = _nav.LoadCursor(cursor);
                UpdateMouseCursor();
            }
        }
        #endregion

    }
}
