/*
 * An ItemsControl whose item containers are themselves ControlHostControl instances, so nested
 * items form a recursive host tree; PageHostControl only subclasses it.
 */
namespace Jalvador.HMIComponents.Editor
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    
    public class ControlHostControl : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ControlHostControl();
        }
    }

    public class PageHostControl : ControlHostControl
    {

    }
}
