/*
 * Picks an image list entry's template by the kind of data. Null uses Null and a string uses
 * Browse. The Type object ImageVariant itself, compared by reference and not as an instance, uses
 * Library. An HMIImage uses Item, and any other value returns null.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.ImageLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class ImageItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Browse { get; set; }
        public DataTemplate Library { get; set; }
        public DataTemplate Item { get; set; }
        public DataTemplate Null { get; set; }

        public override DataTemplate
          SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
                return Null;

            if (item is string)
                return Browse;
            if (item == typeof(ImageVariant))
                return Library;
            else if (item is HMIImage)
                return Item;
            else
                return null;
        }
    }
}
