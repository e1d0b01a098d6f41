/*
 * Contract for building a WPF preview element from a given data context.
 */
namespace Jalvador.SharedLibrary
{
    using System.Windows;

    public interface IItemPreviewFactory
    {
        FrameworkElement CreatePreview(object dataContext);
    }
}
