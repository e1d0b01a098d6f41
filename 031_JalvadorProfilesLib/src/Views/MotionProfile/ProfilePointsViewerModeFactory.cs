/*
 * Two factories translate between the ViewerModes enum and viewer mode objects, one for the
 * multi-profile view and one for the single-profile view. ToEnum tests a mode's runtime type and
 * returns Unknown when nothing matches. FromEnum builds a new mode bound to the given navigator
 * with the left mouse button and returns null for values it does not handle. InsertPoint and
 * InsertLine appear only in the single-profile factory.
 */
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    /// <summary>
    /// Handles Pan, Zoom, ZoomRect and MovePoint; InsertPoint or InsertLine give null from FromEnum
    /// here, and their mode objects map to Unknown in ToEnum.
    /// </summary>
    internal class MultiProfilePointsViewerModeFactory : IViewerModeFactory<MotionMultiProfileView>
    {
        public ViewerModes ToEnum(IViewMode viewMode)
        {
            // The first matching type test decides the result, so if one mode type derives from
            // another, the more specific test has to come first.
            if (viewMode is ViewMode_MovePoint<MotionMultiProfileView>)
            {
                return ViewerModes.MovePoint;
            }
            else if (viewMode is ViewMode_ZoomRect<MotionMultiProfileView>)
            {
                return ViewerModes.ZoomRect;
            }
            else if (viewMode is ViewMode_Zoom<MotionMultiProfileView>)
            {
                return ViewerModes.Zoom;
            }
            else if (viewMode is ViewMode_Pan<MotionMultiProfileView>)
            {
                return ViewerModes.Pan;
            }
            else
            {
                return ViewerModes.Unknown;
            }
        }

        public IViewMode FromEnum(ViewerModes viewMode, CurveViewNavigator<MotionMultiProfileView> navigator)
        {
            // Each call creates a fresh mode object, so modes are not shared between navigators or
            // calls.
            switch (viewMode)
            {
                case ViewerModes.Pan: return new ViewMode_Pan<MotionMultiProfileView>(navigator, MouseButton.Left);
                case ViewerModes.Zoom: return new ViewMode_Zoom<MotionMultiProfileView>(navigator, MouseButton.Left, false);
                case ViewerModes.ZoomRect: return new ViewMode_ZoomRect<MotionMultiProfileView>(navigator, MouseButton.Left, false);
                case ViewerModes.MovePoint: return new ViewMode_MovePoint<MotionMultiProfileView>(navigator, MouseButton.Left);
                default: return null;
            }
        }
    }

    internal class ProfilePointsViewerModeFactory : IViewerModeFactory<MotionProfileView>
    {
        public ViewerModes ToEnum(IViewMode viewMode)
        {
            if (viewMode is ViewMode_MovePoint<MotionProfileView>)
            {
                return ViewerModes.MovePoint;
            }
            else if (viewMode is ViewMode_InsertPoint)
            {
                return ViewerModes.InsertPoint;
            }
            else if (viewMode is ViewMode_InsertLine)
            {
                return ViewerModes.InsertLine;
            }
            else if (viewMode is ViewMode_ZoomRect<MotionProfileView>)
            {
                return ViewerModes.ZoomRect;
            }
            else if (viewMode is ViewMode_Zoom<MotionProfileView>)
            {
                return ViewerModes.Zoom;
            }
            else if (viewMode is ViewMode_Pan<MotionProfileView>)
            {
                return ViewerModes.Pan;
            }
            else
            {
                return ViewerModes.Unknown;
            }
        }

        /// <summary>
        /// Covers six modes; Unknown and any other value give null, so callers must handle a
        /// missing mode.
        /// </summary>
        public IViewMode FromEnum(ViewerModes viewMode, CurveViewNavigator<MotionProfileView> navigator)
        {
            switch (viewMode)
            {
                case ViewerModes.Pan: return new ViewMode_Pan<MotionProfileView>(navigator, MouseButton.Left);
                case ViewerModes.Zoom: return new ViewMode_Zoom<MotionProfileView>(navigator, MouseButton.Left, false);
                case ViewerModes.ZoomRect: return new ViewMode_ZoomRect<MotionProfileView>(navigator, MouseButton.Left, false);
                case ViewerModes.MovePoint: return new ViewMode_MovePoint<MotionProfileView>(navigator, MouseButton.Left);
                case ViewerModes.InsertPoint: return new ViewMode_InsertPoint(navigator, MouseButton.Left);
                case ViewerModes.InsertLine: return new ViewMode_InsertLine(navigator, MouseButton.Left);
                default: return null;
            }
        }
    }
}
