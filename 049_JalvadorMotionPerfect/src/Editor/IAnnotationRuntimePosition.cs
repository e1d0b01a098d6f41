/*
 * Declares a callback that receives horizontal and vertical alignment for a line.
 */
namespace Jalvador.MotionPerfect.Editor
{
    using System.Windows;

    internal interface IAnnotationRuntimePosition
    {
        void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign);
    }

}
