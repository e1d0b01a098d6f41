using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Creates new module configurations based on the module description of drive modules. 
    /// </summary>
    internal class DeviceModuleConfigTemplate
    {
        /// <summary>
        /// The template keeps only references; module data is read again each time
        /// CreateModuleConfig runs.
        /// </summary>
        private Module _module = null;
        private int _axisOffset;
        private int _minOffset;
        private int _maxOffset;
        private IIntelligentDevice _root = null;
        
        /// <summary>
        /// Initializes a new template instance.
        /// </summary>
        /// <param name="root">The drive root (controller / master device)</param>
        /// <param name="module">The module description.</param>
        /// <param name="axisOffset">The EtherCAT axis offset.</param>
        /// <param name="minOffset">The minimum instance index for the drive module.</param>
        /// <param name="maxOffset">The maximum instance index for the drive module.</param>
        public DeviceModuleConfigTemplate(IIntelligentDevice root, Module module, int axisOffset, int minOffset, int maxOffset)
        {
            _root = root;
            _module = module;
            _axisOffset = axisOffset;
            _minOffset = minOffset;
            _maxOffset = maxOffset;
        }
        
        /// <summary>
        /// Creates a new EtherCAT module configuration from the configuration based on this template.
        /// </summary>
        /// <param name="device">The device connection.</param>
        /// <param name="moduleIndex">The slot index.</param>
        public IDeviceModuleConfig CreateModuleConfig(EtherCATLib.Models.Device device, int moduleIndex) => new DeviceModuleConfig_EtherCAT(
            _module.ModuleID,
            _module.ModuleData.IsMandatory,
            _module.ModuleData.DefaultIsUsed,
            _module.ModuleData.DefaultControlMode,
            _module.ModuleData.ControlModeValues,
            _module,
            _root,
            device,
            _module.ModuleData.RxPdoMapping,
            _module.ModuleData.TxPdoMapping,
            _axisOffset, _minOffset, _maxOffset,
            slotPdoOffset: _module.ModuleData.AbsoluteAddressing ? 0 : moduleIndex * (int) device.SlotPdoIncrement,
            maxRxPdoObjects: _module.ModuleData.MaxRxPdoObjects, maxTxPdoObjects: _module.ModuleData.MaxTxPdoObjects,
            maxRxPdoLength: _module.ModuleData.MaxRxPdoLength, maxTxPdoLength: _module.ModuleData.MaxTxPdoLength);
    }
}
