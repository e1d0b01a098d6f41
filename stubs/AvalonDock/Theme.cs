// Stands in for AvalonDock's Theme (AvalonDock.Themes): the base of the docking control's themes.
using System.Windows;

namespace AvalonDock.Themes
{
    public abstract class Theme : DependencyObject
    {
    }
}
