/*
 * Receives mouse and keyboard events for a view and holds the current view mode. It also provides
 * mouse hints. StartMode starts a mode, optionally tracking a mouse button, and returns a bool.
 */
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    public interface IModeManager : IMouseFunctionHintProvider
    {
        bool StartMode(IViewMode mode, MouseButton? trackbutton);
        IViewMode CurrentMode { get; }
        void OnMouseDown(MouseButtonEventArgs e);
        void OnMouseUp(MouseButtonEventArgs e);
        void OnMouseMove(MouseEventArgs e);
        void OnMouseWheel(MouseWheelEventArgs e);
        void OnKeyDown(KeyEventArgs e);
        void OnKeyUp(KeyEventArgs e);
        void OnLostMouseCapture(MouseEventArgs e);
    }
}
