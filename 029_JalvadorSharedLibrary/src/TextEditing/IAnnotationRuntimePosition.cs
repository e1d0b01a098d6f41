/*
 * Receives a horizontal and a vertical WPF alignment for line placement.
 */
using System.Windows;

namespace Jalvador.SharedLibrary.TextEditing
{
  public interface IAnnotationRuntimePosition
  {
    void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign);
  }
}
