/*
 * Extension for modules that are not the drive itself. Its Properties list is built once and
 * cached, and holds an error-info entry when an alarms component exists and motor properties from
 * the plug-in helper. It adds a visual identification action when an LED parameter exists, and a
 * parameter editor factory localised from two basic-setup resource sets. It writes nothing to XML
 * and restores nothing from it. Dispose releases every cached property.
 */
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.PlugIns.AgileDrive.Views;
using Jalvador.SharedLibrary;
using System.Collections.Generic;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Views.BasicSetup;
using System.Resources;

namespace Jalvador.PlugIns.AgileDrive.Models.EtherCAT
{
   internal class SolnoZoMotorExtension_EtherCAT : DeviceExtension_EtherCAT
   {
      /// <summary>
      /// Cache for the Properties getter; null until first access and again after Dispose.
      /// </summary>
      List<IIntelligentDeviceProperty> m_properties;
      private const ulong DX5_ERRORMASK_OVERRIDE = 0x40000000;

      public SolnoZoMotorExtension_EtherCAT(Module module, IIntelligentDeviceExtensionDescriptor descriptor, IIntelligentDevice intelligentDrive, IController controller, IControllerModuleControl moduleControl)
         : base(module, descriptor, intelligentDrive, ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr), ViewFactory.Instance, controller, moduleControl)
      {
      }

      public override IEnumerable<IIntelligentDeviceProperty> Properties
      {
         get
         {
            if (m_properties != null)
               return m_properties;

            List<IIntelligentDeviceProperty> properties = new List<IIntelligentDeviceProperty>();

            Component_Alarms alarmsComponent = _module.GetComponent<Component_Alarms>();

            // Error info is offered only when the module has an alarms component.
            if (alarmsComponent != null)
            {
               properties.Add(new DeviceExtensionProperty("ErrorInfo", "Error Info", "DeviceState",
                  new RemoteDriveErrorInfo_EtherCAT(_deviceRef, _module.State, alarmsComponent, null), false, false));
            }

            SolnoZoPlugIn.CreateDX5MotorEcatProperties(properties, _module, _dispatcher);

            // Visual Identification
            Component_LED ledComponent = base.Module.GetComponent<Component_LED>();
            // Both the LED component and its parameter must exist, or no identification property
            // is added.
            if (ledComponent != null && ledComponent.LEDParameter != null)
            {
               properties.Add(new DeviceProperty(_dispatcher, "VisualIdentification", "VisualIdentification", "DeviceInfo",
                  new InfoField(_module, ledComponent.LEDParameter), _module.State, null,
                  new DevicePropertyEditor("Visual Identification", DrivesLib.Properties.Localizable.StrIdentifyDevice_, null,
                     (d, fe) =>
                     {
                        // Runs the LED toggle through CancelableOperation with a new
                        // communications context, as the drive extension does for its restart
                        // action.
                        CancelableOperation.ExecuteInThread((oc) =>
                        {
                           ledComponent.TurnOnOffLEDLight();
                        },
                        new SimpleCommunicationsContext(), 500);
                     },
                     null), true, null, true) { Showable = false});
            }

            // Parameter editor factory
            properties.Add(new DeviceExtensionProperty("ParameterEditorFactory", "Parameter Editor Factory", "Parameter editing", 
               new DeviceParameterEditorFactory(_deviceRef, _module, ViewFactory.Instance, new BasicProgramExportDrive(),
               new BasicSetupConfigurationLocalizer(
                  new[] 
                  { 
                     BasicSetup.ResourceManager, DrivesLib.Properties.DXBasicSetup.ResourceManager 
                  })),
               false, false));

            // Stores the list in the cache and returns it in one step.
            return m_properties = properties;
         }
      }

      /// <summary>
      /// Returns false and writes nothing, so this extension adds no saved content.
      /// </summary>
      public override bool ToXml(XElement xeContent)
      {
         return false;
      }

      /// <summary>
      /// Ignores any stored content; nothing is restored.
      /// </summary>
      public override void FromXml(XElement xeContent)
      {
      }

      /// <summary>
      /// Disposes the base first, then each cached property, and clears the cache so a later access
      /// builds a new list.
      /// </summary>
      public override void Dispose()
      {
         base.Dispose();

         if (m_properties != null)
         {
            foreach (var p in m_properties)
               p.Dispose();

            m_properties.Clear();
            m_properties = null;
         }
      }
   }
}
