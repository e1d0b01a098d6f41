using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Sends a routed command to a view: to the view itself when it is an element, else to the
    /// element that hosts it, else to the element that has the keyboard focus; gives the task the
    /// view's program belongs to.
    /// </summary>
    internal static class ControlCommandRouting
    {
        public static IInputElement Target(IItemView view)
        {
            return (view as IInputElement) ?? (view?.Owner as IInputElement) ?? Keyboard.FocusedElement;
        }

        public static bool CanExecute(RoutedCommand command, IItemView view)
        {
            IInputElement target = Target(view);
            return command != null && target != null && command.CanExecute(null, target);
        }

        public static void Execute(RoutedCommand command, IItemView view)
        {
            IInputElement target = Target(view);
            if (command != null && target != null)
                command.Execute(null, target);
        }

        public static ContainerTask Task(IItemView view)
        {
            return view?.Model?.Container as ContainerTask;
        }
    }
}
