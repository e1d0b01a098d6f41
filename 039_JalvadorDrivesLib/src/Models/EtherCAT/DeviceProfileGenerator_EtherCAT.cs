using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// The EC_EXTEND profile generator a drive family hands out with its EtherCAT device (its "ProfileGenerator"
    /// property): profiles carry the family's slave type, and where the family configures its modules, the used
    /// modules' PDO mapping objects, axes, control mode and VR mapping come from a device configuration built
    /// from the drive's modules (<see cref="CreateDeviceConfig"/>).
    /// </summary>
    public class DeviceProfileGenerator_EtherCAT : ProfileGenerator
    {
        #region Private Members

        private readonly IIntelligentDevice _deviceRef;
        private readonly Drive _drive;
        private readonly string _slaveType;
        private readonly bool _canAutoGenerate;
        private readonly bool _useModuleConfig;
        private DeviceConfigTemplate _template;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new generator.
        /// </summary>
        /// <param name="deviceRef">The intelligent device (drive or axis) the profile is for.</param>
        /// <param name="drive">The drive whose modules make up the device configuration.</param>
        /// <param name="slaveType">The EC_EXTEND slave type of the profiles ("SERVO", "DEVICE_IO" ...).</param>
        /// <param name="canAutoGenerate">Whether profiles may be generated without the user's PDO choice.</param>
        /// <param name="useModuleConfig">Whether the family configures the device per module (modular and multi-axis drives).</param>
        public DeviceProfileGenerator_EtherCAT(IIntelligentDevice deviceRef, Drive drive, string slaveType, bool canAutoGenerate, bool useModuleConfig)
        {
            _deviceRef = deviceRef;
            _drive = drive;
            _slaveType = slaveType;
            _canAutoGenerate = canAutoGenerate;
            _useModuleConfig = useModuleConfig;
        }

        #endregion

        #region Properties

        public string SlaveType => _slaveType;

        public Drive Drive => _drive;

        public IIntelligentDevice DeviceRef => _deviceRef;

        #endregion

        #region ProfileGenerator

        /// <summary>
        /// A servo generates for a POSITION, SPEED or TORQUE axis type, any other slave type for "NONE"; both need a
        /// Rx and a Tx setup that match the device.
        /// </summary>
        public override bool CanAutoGenerate(Device device, IEnumerable<IPDOSimpleSetup> simpleRxPDOSetups, IEnumerable<IPDOSimpleSetup> simpleTxPDOSetups)
        {
            if (!_canAutoGenerate || device == null || simpleRxPDOSetups == null || simpleTxPDOSetups == null)
                return false;

            bool typeFits = _slaveType == "SERVO"
                ? device.AType == "POSITION" || device.AType == "SPEED" || device.AType == "TORQUE"
                : device.AType == "NONE";

            return typeFits
                && simpleRxPDOSetups.Any(s => s.Match(device))
                && simpleTxPDOSetups.Any(s => s.Match(device));
        }

        /// <summary>
        /// Stores the device under the family's slave type, after applying the device configuration where one is given.
        /// </summary>
        public override EtherCAT_t Generate(Device device, IDeviceConfig deviceConfig = null, EtherCAT_t existing = null, bool includeRevision = false)
        {
            device.SlaveType = _slaveType;

            var config = deviceConfig as DeviceConfig_EtherCAT;
            if (config != null)
            {
                Apply(device, config.Modules.OfType<DeviceModuleConfig_EtherCAT>(), config.ActiveMapping, config.VrInputMapping, config.VrOutputMapping);
            }

            return base.Generate(device, deviceConfig, existing, includeRevision);
        }

        #endregion

        #region Members

        /// <summary>
        /// A new configuration of the drive's modules for the device, or null where the family configures none.
        /// </summary>
        public IDeviceConfig CreateDeviceConfig(Device device)
        {
            if (!_useModuleConfig || _drive == null)
                return null;

            if (_template == null)
            {
                _template = new DeviceConfigTemplate(_drive, _deviceRef);
            }

            return _template.CreateDeviceConfig(device);
        }

        /// <summary>
        /// Uses the used modules' PDO channels (under the active mapping group's objects where it names any) and
        /// no others, counts their axes, takes the first axis' control mode and the VR mapping offsets.
        /// </summary>
        internal void Apply(Device device, IEnumerable<DeviceModuleConfig_EtherCAT> modules, IPdoMappingGroup group, int vrInputMapping, int vrOutputMapping)
        {
            foreach (var module in modules)
            {
                Use(module, group?.RxPdoMapping, module.RxPdoMapping, true);
                Use(module, group?.TxPdoMapping, module.TxPdoMapping, false);
            }

            var axes = modules.Where(m => m.IsUsed && m.AxisOffset >= 0).ToList();
            if (axes.Any())
            {
                device.AxesCount = axes.Count.ToString();

                string controlMode = axes.Select(m => m.ControlMode).FirstOrDefault(m => !string.IsNullOrEmpty(m));
                if (controlMode != null && device.AType != controlMode)
                {
                    device.AType = controlMode;
                    ProcessDeviceChange(device, new PropertyChangedEventArgs(nameof(Device.AType)));
                }
            }

            device.VRInAddress = vrInputMapping.ToString();
            device.VROutAddress = vrOutputMapping.ToString();
        }

        /// <summary>
        /// Uses the module's channel under the group's mapping object (its own where the group names none); the
        /// module's own channel gives way first, as the two may exclude each other.
        /// </summary>
        private static void Use(DeviceModuleConfig_EtherCAT module, string groupMapping, string moduleMapping, bool rxPdo)
        {
            string mapping = PdoMappingGroup.Select(groupMapping, moduleMapping);
            if (mapping != moduleMapping)
            {
                SetUsed(module.FindChannel(moduleMapping, rxPdo), false);
            }

            SetUsed(module.FindChannel(mapping, rxPdo), module.IsUsed);
        }

        /// <summary>
        /// A channel taken into use wins over the channels it excludes.
        /// </summary>
        private static void SetUsed(PDOMapping channel, bool isUsed)
        {
            if (channel != null)
            {
                if (isUsed && channel.HasMutuallyExclusiveChannels)
                {
                    foreach (var other in channel.ExcludedBy)
                    {
                        other.IsUsed = false;
                    }
                }

                channel.IsUsed = isUsed;
            }
        }

        #endregion
    }
}
