/*
 * Returns a UI object fetched from a WPF DependencyObject container.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public delegate object FetchUIObjectDelegate(DependencyObject container);
}
