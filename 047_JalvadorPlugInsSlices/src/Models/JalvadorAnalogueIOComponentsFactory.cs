/*
 * Builds the UI components for an analogue I/O slice module. CreateComponentsFor adds the info and
 * advanced components only when the module is a Drive. It then adds a read-only parameters
 * component and a basic setup component when the module has at least one parameter descriptor.
 * Each component is handed to the inherited TryAddModule as a factory lambda, and the setup file
 * is picked by the product id passed to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.Slices.Models
{
    public class JalvadorAnalogueIOComponentsFactory : VeldeRoComponentsFactory
    {
        const string P378_BasicSetupConfigurationFilePathName = "Jalvador.PlugIns.Slices.XMLData.DriveData.Slices.JalvadorP378BasicSetup.xml";
        const string P379_BasicSetupConfigurationFilePathName = "Jalvador.PlugIns.Slices.XMLData.DriveData.Slices.JalvadorP379BasicSetup.xml";

        /// <summary>
        /// Product id that selects the setup configuration: 378 picks the P378 file, and any other
        /// value picks the P379 file.
        /// </summary>
        private uint _productId;

        public JalvadorAnalogueIOComponentsFactory(uint productId)
        {
            _productId = productId;
        }

        public override void CreateComponentsFor(Module module, ModuleState state, IList<DriveComponent> components, int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            Drive drive = module as Drive;
            if (drive != null)
            {
                TryAddModule(components, drive, state,
                    (d, s) => CreateInfoComponent(d, s, asyncHelper)
                );

                TryAddModule(components, drive, state,
                    (d, s) => new Component_Advanced(d, s, ioTimeout));
            }

            // When the parameter descriptors are null or empty, both the parameters component and
            // the setup component are skipped.
            if ((module.ModuleData.ParameterDescriptors != null) && module.ModuleData.ParameterDescriptors.Any())
            {
                TryAddModule(components, module, state,
                    ((d, s) => new Component_Parameters(d, state, new ParameterResources(false, RTDParameters.ResourceManager), readOnly: true, asyncHelper)));
            }

            if ((module.ModuleData.ParameterDescriptors != null) && module.ModuleData.ParameterDescriptors.Any())
            {
                TryAddModule(components, module, state,
                    (d, s) => new Component_Setup(d,
                         UISetupConfigurationLoader.GetUISetupConfiguration<BasicSetupConfiguration>(this.GetType().Assembly, (_productId == 378) ? P378_BasicSetupConfigurationFilePathName : P379_BasicSetupConfigurationFilePathName, null)
                     , new BasicProgramExportP37X()));
            }
        }
    }
}
