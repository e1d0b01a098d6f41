/*
 * Runs a drag mode that moves one IMoveable scope element with the mouse, falling back to the base
 * snapping mode when no element was given. Absolute elements receive the current pixel position,
 * and relative ones receive the pixel delta since the previous move.
 */
using Jalvador.ProfilesLib.Views;
using System.Windows;
using System.Windows.Input;
using Jalvador.DrivesLib.Properties;
using System.Windows.Media;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Views.Scope
{
   internal class ViewMode_MoveCursor : ViewMode_WithSnapping<ScopeDisplay>
   {
      private IMoveable _dragObject;
      private double? _lastX;
      private double? _lastY;

      public ViewMode_MoveCursor(CurveViewNavigator<ScopeDisplay> navigator, IMoveable cursor = null)
         : base(navigator, new ComponentResourceKey(typeof(ViewMode_MoveCursor), "Hand"), MouseButton.Left, true)
      {
         _dragObject = cursor;
      }

      protected override bool StartTracking()
      {
         if (_dragObject != null)
         {
            // When an element is being dragged, tracking starts without the base class.
            _isTrackingMouse = true;
            return true;
         }

         return base.StartTracking();
      }

      protected override void EndTracking(bool apply)
      {
         _view.Invalidate();
         // Clearing the last position gives the next drag a fresh reference point.
         _lastX = _lastY = null;
         base.EndTracking(apply);
      }

      public override void OnMouseMove(MouseEventArgs e)
      {
         if (_dragObject != null)
         {
            ClearSnapInfo();
            var mousePos = _nav.PixelTransform.GetMousePixelPosition(e);
            double dX = mousePos.X, dY = mousePos.Y;
            if (!_dragObject.IsAbsolute)
            {
               // The first move only records a reference point; for example, last (100,50) and now
               // (104,47) then gives a Move with 4 and -3.
               if(!_lastX.HasValue || !_lastY.HasValue)
               {
                  _lastX = dX;
                  _lastY = dY;
                  return;
               }
               var x = dX - _lastX.Value;
               var y = dY - _lastY.Value;
               _lastX = dX;
               _lastY = dY;
               dX = x;
               dY = y;
            }
            _dragObject.Move(_view.Root.Transform, dX, dY);
            _view.Invalidate();
            e.Handled = true;
         }
         else
         {
            base.OnMouseMove(e);
         }
      }
   }
}
