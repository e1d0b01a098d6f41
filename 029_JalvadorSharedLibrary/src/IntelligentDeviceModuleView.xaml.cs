using System.Windows.Controls;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The view of an intelligent device module: the views of its view model's diagram, device
    /// lists and buttons bar, and the errors of its device tree.
    /// </summary>
    public partial class IntelligentDeviceModuleView : UserControl, IView, IXmlSerializable
    {
        public IntelligentDeviceModuleView()
        {
            InitializeComponent();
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
