/*
 * Converts between interaction mode instances and ViewerModes values. ToEnum tests the instance
 * type in a fixed order and returns Unknown for anything else. FromEnum builds a new mode for each
 * known value, always with the left mouse button and with autoEnd false where the constructor
 * takes it, and returns null for any other value.
 */
using Jalvador.ProfilesLib;
using  Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views
{
    internal static class ViewerModeToEnumConverter
    {
        /// <summary>
        /// ViewMode_ZoomRect is tested before ViewMode_Zoom because it derives from it; in the
        /// reverse order a rectangle zoom would be reported as Zoom.
        /// </summary>
        public static ViewerModes ToEnum(IViewMode viewMode)
        {
            if(viewMode is ViewMode_MovePoint)
                return ViewerModes.MovePoint;
            
            if(viewMode is ViewMode_InsertPoint)
                return ViewerModes.InsertPoint;

            if(viewMode is ViewMode_InsertLine)
                return ViewerModes.InsertLine;
            
            if(viewMode is ViewMode_ZoomRect)
                return ViewerModes.ZoomRect;
            
            if(viewMode is ViewMode_Zoom)
                return ViewerModes.Zoom;
            
            if(viewMode is ViewMode_Pan)
                return ViewerModes.Pan;

            return ViewerModes.Unknown;
        }

        /// <summary>
        /// Each call returns a new instance; ViewerModes.Unknown and any unlisted value give null,
        /// which callers must handle.
        /// </summary>
        public static IViewMode FromEnum(ViewerModes viewMode, CamGenViewNavigator navigator)
        {
            switch(viewMode)
            {
                case ViewerModes.Pan:
                    return new ViewMode_Pan(navigator, System.Windows.Input.MouseButton.Left);
                case ViewerModes.Zoom:
                    return new ViewMode_Zoom(navigator, System.Windows.Input.MouseButton.Left, false);
                case ViewerModes.ZoomRect:
                    return new ViewMode_ZoomRect(navigator, System.Windows.Input.MouseButton.Left, false);
                case ViewerModes.MovePoint:
                    return new ViewMode_MovePoint(navigator, System.Windows.Input.MouseButton.Left);
                case ViewerModes.InsertPoint:
                    return new ViewMode_InsertPoint(navigator, System.Windows.Input.MouseButton.Left);
                case ViewerModes.InsertLine:
                    return new ViewMode_InsertLine(navigator, System.Windows.Input.MouseButton.Left);
                default:
                    return null;
            
            }
            
           
        }
        
    }
}
