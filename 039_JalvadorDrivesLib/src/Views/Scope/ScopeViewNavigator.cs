/*
 * Handles the mouse for the scope display. A left click on a moveable element selects it and
 * starts a ViewMode_MoveCursor drag, and a hand cursor is shown while a moveable element is
 * highlighted. Other clicks and cursor updates fall through to the base navigator.
 */
using Jalvador.ProfilesLib.Views;
using System.Windows;
using System.Windows.Input;

namespace Jalvador.DrivesLib.Views.Scope
{
   internal class ScopeViewNavigator : CurveViewNavigator<DrivesLib.Views.Scope.ScopeDisplay>
   {
      private Cursor _cursorHand;
      public ScopeViewNavigator(System.Windows.FrameworkElement uiElement, ScopeDisplay view, IViewerModeFactory<ScopeDisplay> viewModeFactory)
         :base(uiElement, view, viewModeFactory)
      {
         _cursorHand = LoadCursor(new ComponentResourceKey(typeof(ViewMode_MoveCursor), "Hand"));
      }

      public override void UpdateMouseCursor(Cursor cursor, Cursor oldCursor)
      {
         // While the navigator is disabled, the cursor is left unchanged.
         if (!IsEnabled)
         {
            return;
         }

         if (this.Highlighted != null && this.Highlighted is IMoveable)
         {
            Cursor = _cursorHand;
         }
         else
         {
            base.UpdateMouseCursor(cursor, oldCursor);
         }
      }

      protected override void OnMouseDown(object sender, MouseButtonEventArgs e)
      {
         if (!IsEnabled)
         {
            e.Handled = true;
            return;
         }

         // The click is intercepted only when the current mode is a scope view mode that is not
         // already tracking the mouse; otherwise the base class handles it.
         if (ModeManager.CurrentMode is ViewMode_Base<ScopeDisplay> mode && !mode.IsTrackingMouse)
         {
            double snapX; double snapY;
            var mousePos = PixelTransform.GetMousePixelPosition(e);
            var element = View.Root.HitTest(View.Root.Transform, mousePos.X, mousePos.Y, out snapX, out snapY);
            if (e.ChangedButton == MouseButton.Left && element != null && element is IMoveable)
            {
               // Example: clicking the element that is already selected keeps it and starts
               // dragging, while a Ctrl-click clears the selection without selecting anything, so
               // no drag starts even though the click is still marked handled.
               if (Selected != element || IsControlPressed)
               {
                  if (Selected != null)
                  {
                     Selected.IsSelected = false;
                     Selected = null;
                  }

                  if (!IsControlPressed)
                  {
                     Selected = element;
                     Selected.IsSelected = true;
                  }
               }
               if (Selected != null)
               {
                  ModeManager.StartMode(new ViewMode_MoveCursor(this, Selected as IMoveable), e.ChangedButton);
               }
               e.Handled = true;
            }
         }

         if (e.Handled)
         {
            View.Invalidate();
         }
         else
         {
            base.OnMouseDown(sender, e);
         }
      }
   }
}
