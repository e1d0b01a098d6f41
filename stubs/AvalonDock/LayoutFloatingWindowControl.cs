// Stands in for AvalonDock's LayoutFloatingWindowControl and LayoutAnchorableFloatingWindowControl
// (AvalonDock.Controls): the windows that show a floating window of the layout. Plain stand-ins.
using System.Windows;
using AvalonDock.Layout;

namespace AvalonDock.Controls
{
    public abstract class LayoutFloatingWindowControl : Window
    {
        protected LayoutFloatingWindowControl(ILayoutElement model)
        {
            Model = model;
        }

        public ILayoutElement Model { get; private set; }
    }

    public class LayoutAnchorableFloatingWindowControl : LayoutFloatingWindowControl
    {
        public LayoutAnchorableFloatingWindowControl(LayoutAnchorableFloatingWindow model)
            : base(model)
        {
        }

        public new LayoutAnchorableFloatingWindow Model
        {
            get { return (LayoutAnchorableFloatingWindow)base.Model; }
        }
    }
}
