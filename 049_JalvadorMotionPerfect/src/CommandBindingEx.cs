using System.Windows.Input;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A CommandBinding that also handles the tunnelling (preview) events, so a class binding on
    /// the window runs before the bindings of the controls inside it. A preview handler that marks
    /// the event handled ends the routing there.
    /// </summary>
    public class CommandBindingEx : CommandBinding
    {
        public CommandBindingEx(ICommand command, ExecutedRoutedEventHandler executed, ExecutedRoutedEventHandler previewExecuted,
                                CanExecuteRoutedEventHandler canExecute, CanExecuteRoutedEventHandler previewCanExecute)
            : base(command, executed, canExecute)
        {
            if (previewExecuted != null)
                PreviewExecuted += previewExecuted;
            if (previewCanExecute != null)
                PreviewCanExecute += previewCanExecute;
        }
    }
}
