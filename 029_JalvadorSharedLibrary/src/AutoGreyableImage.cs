/*
 * An image subclass whose static constructor makes WPF look up its default style by this type.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
  public class AutoGreyableImage : AlignedImage
  {
    static AutoGreyableImage()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(typeof(AutoGreyableImage)));
    }
  }
}
