using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Views;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Mouse and keyboard handler to allow navagation around a curve display (mouse is smart)
  /// </summary>
  internal class CommunicationsWatchNavigator : CurveViewNavigator<CommunicationsWatchDisplay>
  {
    public CommunicationsWatchNavigator(
      FrameworkElement uiElement,
      CommunicationsWatchDisplay view,
      IViewerModeFactory<CommunicationsWatchDisplay> viewModeFactory)
      : base(uiElement, view, viewModeFactory)
    {
    }

    /// <summary>
    /// Left empty, so this navigator never changes the mouse cursor.
    /// </summary>
    public override void UpdateMouseCursor(Cursor cursor, Cursor oldCursor)
    {

    }

    /// <summary>
    /// Overrides without calling base, so a mouse-down does nothing in this display.
    /// </summary>
    protected override void OnMouseDown(object sender, MouseButtonEventArgs e)
    {

    }
  }
}
