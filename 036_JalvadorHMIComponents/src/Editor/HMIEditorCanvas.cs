/*
 * An empty Canvas subclass that serves as the editor's canvas type; ModeAnchor adorners attach to
 * its adorner layer, and it adds no behaviour.
 */
namespace Jalvador.HMIComponents.Editor
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    using Drawing = System.Drawing;

    using Jalvador.TGDLib;
    using Jalvador.HMIComponents;
    using Jalvador.HMIComponents.Editor.Undo;

    using OwnResources = Jalvador.HMIComponents.Editor.Resources;

    public class HMIEditorCanvas : Canvas
    {
    }
}
