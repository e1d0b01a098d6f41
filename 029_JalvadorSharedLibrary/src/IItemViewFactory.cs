/*
 * Creates a view for a data context, and an editor over that view, each with the main window at
 * hand.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IItemViewFactory
    {
        FrameworkElement CreateView(object dataContext, IMainWindow mainWindow);
        IViewManipulator CreateEditor(FrameworkElement view, IMainWindow mainWindow);
    }
}
