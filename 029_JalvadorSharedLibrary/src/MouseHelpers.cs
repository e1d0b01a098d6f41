/*
 * Adds an extension method that reports whether a given mouse button is pressed during a mouse
 * event, by reading that button's own state from the event arguments.
 */
using System.Windows.Input;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public static class MouseHelpers
    {
        public static bool IsPressed(this MouseEventArgs args, MouseButton btn)
        {
            switch (btn)
            {
                case MouseButton.Left:
                    return args.LeftButton == MouseButtonState.Pressed;

                case MouseButton.Right:
                    return args.RightButton == MouseButtonState.Pressed;

                case MouseButton.Middle:
                    return args.MiddleButton == MouseButtonState.Pressed;

                case MouseButton.XButton1:
                    return args.XButton1 == MouseButtonState.Pressed;

                case MouseButton.XButton2:
                    return args.XButton2 == MouseButtonState.Pressed;
            }

            // Reached only for a MouseButton value outside the five handled cases, and such a
            // button is reported as not pressed.
            return false;
        }
    }
}
