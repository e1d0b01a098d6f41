/*
 * Restores saved settings from one XML element into a drive component. Deserialize calls the
 * component's AcceptModuleVisitor, which dispatches to the Visit overload for the component's
 * concrete type. Only the monitor and scope components read the element. Every other overload
 * returns it untouched, so those component types keep their current settings.
 */
using System.Xml.Linq;
using Jalvador.DrivesLib.Models;

namespace Jalvador.RemoteDeviceLib.Models
{
    internal class RemoteDeviceDeserializer: IComponentVisitor<XElement>
    {
        #region Keys
        private const string _keyParameter = "Parameter";
        private const string _keyParameterId = "Id";
        private const string _keyParameterValue = "Value";
        #endregion

        /// <summary>
        /// The saved-settings element given at construction. Every Visit overload returns this same
        /// element.
        /// </summary>
        private XElement _element;
        public RemoteDeviceDeserializer(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// The component picks the overload. The XElement that the visitor returns is discarded
        /// here.
        /// </summary>
        public void Deserialize(DriveComponent component)
        {
            component.AcceptModuleVisitor<XElement>(this);
        }

        public XElement Visit(Component_Parameters module)
        {
            return _element;
        }

        public XElement Visit(Component_Monitor module)
        {
            // The monitor component parses its own settings out of the whole element.
            module.LoadMonitorsSettings(_element);
            return _element;
        }

        public XElement Visit(Component_Alarms module)
        {
            return _element;
        }

        public XElement Visit(Component_Advanced module)
        {
            return _element;
        }

        public XElement Visit(Component_Tuning module)
        {
            return _element;
        }

        public XElement Visit(Component_Jog module)
        {
            return _element;
        }

        public XElement Visit(Component_PJog module)
        {
            return _element;
        }

        public XElement Visit(Component_Encoder module)
        {
            return _element;
        }

        public XElement Visit(Component_Info module)
        {
            return _element;
        }

        public XElement Visit(Component_State module)
        {
            return _element;
        }


        public XElement Visit(Component_Setup module)
        {
            return _element;
        }

        public XElement Visit(Component_Scope module)
        {
            // The scope component reads its configuration from the same element that the monitor
            // overload uses.
            module.LoadConfiguration(_element);
            return _element;
        }

        public XElement Visit(Component_CableBreakProtection module)
        {
            return _element;
        }

        public XElement Visit(Component_LED module)
        {
            return _element;
        }
    }
}
