/*
 * Tests an IView for visual ancestry by treating it as a DependencyObject.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public static class ViewModelExtensions
    {
        public static bool IsVisualDescendantOf(this IView This, DependencyObject Other)
        {
            return (This as DependencyObject).IsVisualDescendantOf(Other);
        }
    }
}
