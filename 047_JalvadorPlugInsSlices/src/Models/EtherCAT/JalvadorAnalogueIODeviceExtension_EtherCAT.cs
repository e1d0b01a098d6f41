using System.Collections.Generic;
using System.Linq;

using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.Slices.Views;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models.EtherCAT;

namespace Jalvador.PlugIns.Slices.Models.EtherCAT
{
    /// <summary>
    /// IIntelligentDeviceExtension implementation.
    /// 
    /// This class is the intelligent device extension for the analogue I/O slice modules.
    /// </summary>
    class JalvadorAnalogueIODeviceExtension_EtherCAT : VeldeRoDeviceExtension_EtherCAT
    {
        /// <summary>
        /// Lazily built cache of Properties; null means not built yet, or disposed.
        /// </summary>
        private List<IIntelligentDeviceProperty> _overrideProperties;

        #region constructor

        /// <summary>
        /// Creates a new basic intelligent device extension.
        /// </summary>
        /// <param name="drive">The drive the extension is for.</param>
        /// <param name="descriptor">The extension descriptor.</param>
        /// <param name="intelligentDrive">The IIntelligentDevice this extension will control</param>
        /// <param name="controller">The controller used to create the device</param>
        /// <param name="moduleControl">The Controller ModleControl used to create the device</param>
        public JalvadorAnalogueIODeviceExtension_EtherCAT(Drive drive, IIntelligentDeviceExtensionDescriptor descriptor, 
            IIntelligentDevice intelligentDrive, IController controller, IControllerModuleControl moduleControl)
            : base(drive, descriptor, intelligentDrive, AnalogueIOViewFactory.Instance, DeviceExtension_EtherCAT.ConfigPagesFromString(DriveSettings.Default.P37XConfigPageOrderStr), controller, moduleControl)
        {
        }

        #endregion constructor

        #region IIntelliegentDeviceExtension Implementation

        /// <summary>
        /// Base is disposed first, then the cached list is dropped. A later read of Properties
        /// after Dispose would rebuild it from base.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_overrideProperties != null)
            {
                _overrideProperties.Clear();
                _overrideProperties = null;
            }
        }

        /// <summary>
        /// The device properties, built once from the base properties and then cached.
        /// </summary>
        public override IEnumerable<IIntelligentDeviceProperty> Properties
        {
            // The first read snapshots base.Properties; later changes in base are not seen until
            // the cache is cleared.
            get
            {
                if (_overrideProperties != null)
                {
                    return _overrideProperties;
                }

                List<IIntelligentDeviceProperty> properties = new List<IIntelligentDeviceProperty>();

                properties.AddRange(base.Properties);

                // Assigns and returns in one step, so every later call returns the same list
                // instance.
                return _overrideProperties = properties;
            }
        }

        #endregion IIntelliegentDeviceExtension Implementation
    }
}
