/*
 * Services that view modes and views rely on: mouse button state, a pixel transform, mouse
 * capture, and loading or setting the cursor.
 */
using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
  public interface IViewNavigator
  {
    #region Delegates for ViewMode
    bool IsMouseButtonPressed(MouseButton button);
    IPixelTransform PixelTransform { get; }
    #endregion
    #region Used by Views
    bool CaptureMouse();
    void ReleaseMouseCapture();
    Cursor LoadCursor(ComponentResourceKey cursorKey);
    Cursor Cursor { get; set; }
    #endregion
  }
}
