/*
 * Chooses a WPF data template for ControllerCommsParameters tree items by looking up keyed
 * resources from the container element. A write-only, editable parameter set takes precedence over
 * the connection-type templates, which are chosen by the item's concrete type; any other item, or
 * a container that is not a FrameworkElement, gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    public class CommunicationsTreeViewItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element && item is ControllerCommsParameters parameters)
            {
                // Checked first, so for example an Ethernet parameter set that cannot be read back
                // but is editable gets the write-only template, not the Ethernet one.
                if (!parameters.CanBeReadFromController && parameters.IsEditable)
                {
                    // FindResource searches up from the container through its resources; the as
                    // cast yields null if the key names something other than a DataTemplate.
                    return element.FindResource("ParametersWriteOnly") as DataTemplate;
                }
                if (item is ControllerCommsParameters_Ethernet)
                {
                    return element.FindResource("EthernetPropertiesItemTemplate") as DataTemplate;
                }
                if (item is ControllerCommsParameters_Serial)
                {
                    return element.FindResource("SerialPropertiesItemTemplate") as DataTemplate;
                }
                if (item is ControllerCommsParameters_PCI)
                {
                    return element.FindResource("PCIPropertiesItemTemplate") as DataTemplate;
                }
                if (item is ControllerCommsParameters_USB)
                {
                    return element.FindResource("USBPropertiesItemTemplate") as DataTemplate;
                }
            }

            return null;
        }
    }
}
