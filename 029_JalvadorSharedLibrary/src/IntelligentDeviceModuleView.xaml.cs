using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The view of an intelligent device module: its diagram, taken from the view model's
    /// DiagramViewModel.
    /// </summary>
    public class IntelligentDeviceModuleView : UserControl, IView, IXmlSerializable
    {
        public IntelligentDeviceModuleView()
        {
            var diagram = new ContentControl();
            diagram.SetBinding(ContentProperty, new Binding("DiagramViewModel"));
            Content = diagram;
        }

        /// <summary>
        /// The view keeps no layout of its own to save.
        /// </summary>
        public XElement ToXml(string elementName)
        {
            return new XElement(elementName);
        }

        public void FromXml(XElement element)
        {
        }
    }
}
