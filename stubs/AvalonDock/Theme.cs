// Stands in for AvalonDock's Theme (AvalonDock.Themes): the base of the docking control's themes.
using System;
using System.Windows;

namespace AvalonDock.Themes
{
    public abstract class Theme : DependencyObject
    {
        public abstract Uri GetResourceUri();
    }
}
