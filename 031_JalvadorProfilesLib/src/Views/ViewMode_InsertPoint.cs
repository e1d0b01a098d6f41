using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;
using System;
using System.Windows.Input;

namespace Jalvador.ProfilesLib.Views
{
    internal class ViewMode_InsertPoint : ViewMode_Base
    {
        private const string InsertCursorName = "Cross";
        private const string NoInsertCursorName = "No";


        public ViewMode_InsertPoint(CamGenViewNavigator nav, MouseButton defaultTrackBtn)
            : base(nav, InsertCursorName, defaultTrackBtn, false)
        {
            LMBHint = Localizable.StrInsertPoint;
        }


        /// <summary>
        /// Only the tracking button inserts; other buttons are left unhandled. With no profile or
        /// interpolator nothing happens, but the click is still marked handled.
        /// </summary>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == _defaultTrackBtn)
            {
                try
                {
                    var profile = _view.Profile;
                    if (profile != null && profile.Interpolator != null)
                    {
                        System.Windows.Point p = _nav.PixelTransform.GetMousePixelPosition(e);

                        double x = p.X;
                        double y = p.Y;
                        _view.Root.Transform.ConvertBack(ref x, ref y);
                        _view.Root.PickTransform(null).ConvertBack(ref x, ref y);

                        // Events are suppressed and the profile is held in an editable-object
                        // scope only for the duration of the insert.
                        using (_view.Profile.SuppressEvents(true))
                        using (new EditableObjectScopeHelper(profile))
                        {
                            _view.Profile.Interpolator.InsertControlPoint(x, y, ProfilePointType.Point);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while converting or inserting is shown in an error report over
                    // the main window instead of propagating out of the handler.
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, "Can not insert new point here.", ex);
                }

                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            // With no profile or interpolator the cursor is left as it was.
            if ((_view.Profile != null) && (_view.Profile.Interpolator != null))
            {
                System.Windows.Point p = _nav.PixelTransform.GetMousePixelPosition(e);

                double x = p.X;
                double y = p.Y;
                _view.Root.Transform.ConvertBack(ref x, ref y);
                _view.Root.PickTransform(null).ConvertBack(ref x, ref y);

                string cursorName = string.Empty;

                if (_view.Profile.Interpolator.CanInsertControlPoint(x, y, ProfilePointType.Point))
                    cursorName = InsertCursorName;
                else
                    cursorName = NoInsertCursorName;

                // The cursor is reloaded by name on every move, so it follows whether the current
                // position allows an insert.
                _cursor = _nav.LoadCursor(cursorName);
                UpdateMouseCursor();
            }
        }
    }
}
