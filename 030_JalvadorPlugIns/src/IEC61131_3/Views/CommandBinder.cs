using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Binds the shortcuts of a view's commands (edit, snippet, tool, debug and control commands)
    /// and its command bindings to the view's element, so that they work while it has the focus.
    /// </summary>
    public class CommandBinder
    {
        private readonly IItemView _view;

        public CommandBinder(IItemView view)
        {
            _view = view;
            UIElement element = view as UIElement;
            if (element == null)
                return;
            FrameworkElement framework = element as FrameworkElement;
            if (framework != null && !framework.IsLoaded)
                framework.Loaded += (s, e) => Bind(element);
            else
                Bind(element);
        }

        private IEnumerable<IControlCommand> Commands
        {
            get
            {
                return new[] { _view.EditCommands, _view.SnippetCommands, _view.ToolCommands, _view.DebugCommands, _view.ControlCommands }
                       .Where(list => list != null)
                       .SelectMany(list => list.OfType<IControlCommand>());
            }
        }

        private void Bind(UIElement element)
        {
            foreach (CommandBinding binding in _view.CommandBindings ?? Enumerable.Empty<CommandBinding>())
            {
                if (!element.CommandBindings.Contains(binding))
                    element.CommandBindings.Add(binding);
            }
            foreach (IControlCommand command in Commands)
            {
                foreach (InputGesture gesture in command.Shortcuts ?? Enumerable.Empty<InputGesture>())
                {
                    if (!element.InputBindings.OfType<InputBinding>().Any(b => b.Command == command && b.Gesture == gesture))
                        element.InputBindings.Add(new InputBinding(command, gesture));
                }
            }
        }
    }
}
