/*
 * Pans the camera while the tracked mouse button is held: each move shifts the camera by the pixel
 * distance since the previous move, and a committed end of the drag corrects the camera's pivot
 * depth.
 */
using System.Windows;
using Jalvador.SharedLibrary;
using System.Windows.Input;
using Jalvador.Lib3D.Properties;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
	public class Pan<TEngine> : ViewModeBase<ViewNavigator3DBase<TEngine>> where TEngine: EngineBase
	{
		#region Construction
		public Pan(ViewNavigator3DBase<TEngine> nav, MouseButton defaultTrackBtn, string hintLMB, string hintRMB) : base(nav, ViewCursors.Pan, defaultTrackBtn)
		{
			LMBHint = hintLMB;
			RMBHint = hintRMB;
		}
		#endregion

		#region Public Methods
		public override void OnMouseMove(MouseEventArgs e)
		{
			if (_isTrackingMouse)
			{
				Point curMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
				// Deltas are incremental, so _lastMousePos must be updated after every move.
				_nav.Engine.Camera.Pan((float)(curMousePos.X - _lastMousePos.X), (float)(curMousePos.Y - _lastMousePos.Y), false);
				_lastMousePos = curMousePos;
				e.Handled = true;
			}
			if( !e.Handled)
				base.OnMouseMove(e);
		}
		protected override void EndTracking(bool apply)
		{
			if( _isTrackingMouse)
			{
				if (apply)
				{
					Camera camera = _nav.Engine.Camera;
					camera.CorrectPivotZ();
				}
			}
			base.EndTracking(apply);
		}
		#endregion
	}
}
