using System.Windows.Input;

namespace Jalvador.PlugIns.IEC61131_3.Views.Ladder.Commands
{
    /// <summary>
    /// The way the mouse wheel turns: Up away from the user (a positive delta), Down toward.
    /// None matches either way.
    /// </summary>
    public enum WheelDirection
    {
        None,
        Up,
        Down
    }

    /// <summary>
    /// A mouse wheel turn with modifier keys, in one direction: Ctrl with the wheel turned up
    /// zooms the ladder in, turned down out.
    /// </summary>
    public class MouseWheelGesture : MouseGesture
    {
        public MouseWheelGesture()
            : base(MouseAction.WheelClick)
        {
        }

        public MouseWheelGesture(ModifierKeys modifiers)
            : base(MouseAction.WheelClick, modifiers)
        {
        }

        public WheelDirection Direction { get; set; }

        /// <summary>
        /// A wheel event with the gesture's modifiers, turned the gesture's way.
        /// </summary>
        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            MouseWheelEventArgs args = inputEventArgs as MouseWheelEventArgs;
            if (args == null || Keyboard.Modifiers != Modifiers)
                return false;
            switch (Direction)
            {
                case WheelDirection.Up:
                    return args.Delta > 0;
                case WheelDirection.Down:
                    return args.Delta < 0;
                default:
                    return true;
            }
        }
    }
}
