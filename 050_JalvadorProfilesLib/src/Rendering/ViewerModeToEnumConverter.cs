/*
 * Maps view-mode objects to ViewerModes values and back: ToEnum reads the object's runtime type,
 * and FromEnum builds a fresh mode object for a given value.
 */
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Rendering
	{
	internal static class ViewerModeToEnumConverter
		{
		public static ViewerModes ToEnum(IViewMode viewMode)
			{
			// These type tests run in this order and the first match wins, so an object passing
			// several maps to the earlier mode; null or any unmatched type yields Unknown.
			if (viewMode is ViewMode_MovePoint)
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
			else if (viewMode is ViewMode_ZoomRect)
				{
				return ViewerModes.ZoomRect;
				}
			else if (viewMode is ViewMode_Zoom)
				{
				return ViewerModes.Zoom;
				}
			else if (viewMode is ViewMode_Pan)
				{
				return ViewerModes.Pan;
				}
			else
				{
				return ViewerModes.Unknown;
				}
			}

		public static IViewMode FromEnum(ViewerModes viewMode, CamGenViewNavigator navigator)
			{
			// Each new mode takes the given navigator and the left mouse button; Unknown or any
			// other unlisted value returns null.
			switch(viewMode)
				{
				case ViewerModes.Pan: return new ViewMode_Pan(navigator, MouseButton.Left);
				case ViewerModes.Zoom: return new ViewMode_Zoom(navigator, MouseButton.Left, false);
				case ViewerModes.ZoomRect: return new ViewMode_ZoomRect(navigator, MouseButton.Left, false);
				case ViewerModes.MovePoint: return new ViewMode_MovePoint(navigator, MouseButton.Left);
				case ViewerModes.InsertPoint: return new ViewMode_InsertPoint(navigator, MouseButton.Left);
				case ViewerModes.InsertLine: return new ViewMode_InsertLine(navigator, MouseButton.Left);
				default: return null;
				}
			}
		}
	}
