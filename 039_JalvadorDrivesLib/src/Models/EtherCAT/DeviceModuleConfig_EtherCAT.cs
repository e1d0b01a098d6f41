using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Properties;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// The EtherCAT configuration of one drive module: whether it is used, its control mode, its axis offset and
    /// the Rx/Tx PDO mapping objects that carry its process data, with the limits its description sets.
    /// </summary>
    internal class DeviceModuleConfig_EtherCAT : NotifyPropertyChangedBase, IDeviceModuleConfig
    {
        #region Private Members

        private bool _isUsed;
        private string _controlMode;
        private int _axisOffset;
        private string _mappingGroup = string.Empty;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new module configuration; a negative limit means "no limit" (the description's default).
        /// </summary>
        public DeviceModuleConfig_EtherCAT(string moduleId, bool isMandatory, bool defaultIsUsed, string defaultControlMode,
            IEnumerable<string> controlModeValues, Module module, IIntelligentDevice root, EtherCATLib.Models.Device device,
            string rxPdoMapping, string txPdoMapping, int axisOffset, int minOffset, int maxOffset,
            int slotPdoOffset, int maxRxPdoObjects, int maxTxPdoObjects, int maxRxPdoLength, int maxTxPdoLength)
        {
            ModuleID = moduleId;
            IsMandatory = isMandatory;
            _isUsed = defaultIsUsed;
            _controlMode = defaultControlMode;
            ControlModeValues = controlModeValues ?? Enumerable.Empty<string>();
            Module = module;
            Root = root;
            Device = device;
            RxPdoMapping = rxPdoMapping;
            TxPdoMapping = txPdoMapping;
            _axisOffset = axisOffset;
            MinOffset = minOffset;
            MaxOffset = maxOffset;
            SlotPdoOffset = slotPdoOffset;
            MaxRxPdoObjects = maxRxPdoObjects;
            MaxTxPdoObjects = maxTxPdoObjects;
            MaxRxPdoLength = maxRxPdoLength;
            MaxTxPdoLength = maxTxPdoLength;
        }

        #endregion

        #region Properties

        public string ModuleID { get; }

        public Module Module { get; }

        /// <summary>
        /// The module root (controller / master device).
        /// </summary>
        public IIntelligentDevice Root { get; }

        /// <summary>
        /// The EtherCAT device the module belongs to.
        /// </summary>
        public EtherCATLib.Models.Device Device { get; }

        public bool IsMandatory { get; }

        /// <summary>
        /// Gets or sets whether the module takes part in the communication; a mandatory module always does.
        /// </summary>
        public bool IsUsed
        {
            get => IsMandatory || _isUsed;
            set
            {
                if (_isUsed != value)
                {
                    _isUsed = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public IEnumerable<string> ControlModeValues { get; }

        public string ControlMode
        {
            get => _controlMode;
            set
            {
                if (_controlMode != value)
                {
                    _controlMode = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The EtherCAT axis offset of the module; -1 for a device without modules.
        /// </summary>
        public int AxisOffset
        {
            get => _axisOffset;
            set
            {
                if (_axisOffset != value)
                {
                    _axisOffset = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public int MinOffset { get; }

        public int MaxOffset { get; }

        /// <summary>
        /// The display name of the device's active PDO mapping group.
        /// </summary>
        public string MappingGroup
        {
            get => _mappingGroup;
            set
            {
                if (_mappingGroup != value)
                {
                    _mappingGroup = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string RxPdoMapping { get; }

        public string TxPdoMapping { get; }

        /// <summary>
        /// Added to the mapping objects' indexes for relatively addressed modules (module index * slot PDO increment).
        /// </summary>
        public int SlotPdoOffset { get; }

        public int MaxRxPdoObjects { get; }

        public int MaxTxPdoObjects { get; }

        public int MaxRxPdoLength { get; }

        public int MaxTxPdoLength { get; }

        #endregion

        #region Members

        /// <summary>
        /// The device's PDO mapping (channel) that carries this module's Rx or Tx process data under the given
        /// mapping object, or null when the device has none there.
        /// </summary>
        public PDOMapping FindChannel(string mapping, bool rxPdo)
        {
            var assignment = rxPdo ? Device?.RxPDO : Device?.TxPDO;
            if (assignment == null || string.IsNullOrWhiteSpace(mapping))
                return null;

            uint address = EtherCATLib.Models.Device.ParseHexDecValue(mapping) + (uint)SlotPdoOffset;
            return assignment.Channels.FirstOrDefault(c => EtherCATLib.Models.Device.ParseHexDecValue(c.AddressEffective) == address);
        }

        /// <summary>
        /// Checks an used module: its control mode is one the module offers, its axis offset lies in its range and
        /// its PDO mapping objects exist on the device and stay within the module's limits.
        /// </summary>
        public bool Validate(out string errorMessage)
        {
            errorMessage = string.Empty;

            if (!IsUsed)
                return true;

            if (ControlModeValues.Any() && !ControlModeValues.Contains(ControlMode))
            {
                errorMessage = string.Format(Localizable.StrInvalidControlMode_0_Specified, ControlMode);
                return false;
            }

            if (AxisOffset >= 0)
            {
                if (AxisOffset < MinOffset)
                {
                    errorMessage = string.Format(Localizable.StrAxisOffsetCanNotBeLessThan_0_, MinOffset);
                    return false;
                }

                if (AxisOffset > MaxOffset)
                {
                    errorMessage = string.Format(Localizable.StrAxisOffsetCanNotBeGreaterThan_0_, MaxOffset);
                    return false;
                }
            }

            return ValidatePdo(true, out errorMessage) && ValidatePdo(false, out errorMessage);
        }

        private bool ValidatePdo(bool rxPdo, out string errorMessage)
        {
            errorMessage = string.Empty;
            string mapping = rxPdo ? RxPdoMapping : TxPdoMapping;

            // A module without a mapping object of this direction sends or receives nothing in it.
            if (string.IsNullOrWhiteSpace(mapping))
                return true;

            uint index;
            if (!TryParseMapping(mapping, out index))
            {
                errorMessage = string.Format(rxPdo ? Localizable.StrModule_0_HasInvalidRxPDOMappingAddress_1_Specified
                                                   : Localizable.StrModule_0_HasInvalidTxPDOMappingAddress_1_Specified, ModuleID, mapping);
                return false;
            }

            // The device must offer the Rx channel the module writes to; a Tx channel it lacks leaves nothing to check.
            PDOMapping channel = FindChannel(mapping, rxPdo);
            if (channel == null)
            {
                if (!rxPdo)
                    return true;

                errorMessage = string.Format(Localizable.StrDeviceDoesNotHaveRxPDOChannelWithAddress_0_, $"0x{index + (uint)SlotPdoOffset:X4}");
                return false;
            }

            int objects = channel.Entries.Count();
            if (objects == 0)
            {
                errorMessage = Localizable.StrSelectAtLeastOneObjectToTransmitOrRemoveTheCheckBoxForThisModule_;
                return false;
            }

            int maxObjects = rxPdo ? MaxRxPdoObjects : MaxTxPdoObjects;
            if (maxObjects >= 0 && objects > maxObjects)
            {
                errorMessage = string.Format(rxPdo ? Localizable.StrExceededMaximumNumberOfRxPDOObjects_0_
                                                   : Localizable.StrExceededMaximumNumberOfTxPDOObjects_0_, maxObjects);
                return false;
            }

            // Lengths are in bytes; the entries give bits.
            int bytes = channel.Entries.Sum(e => int.Parse(e.BitLenLocal)) / 8;
            int maxBytes = rxPdo ? MaxRxPdoLength : MaxTxPdoLength;
            if (maxBytes >= 0 && bytes > maxBytes)
            {
                errorMessage = string.Format(rxPdo ? Localizable.StrExceededMaximumLengthOfRxPDOObjects_0_Bytes_
                                                   : Localizable.StrExceededMaximumLengthOfTxPDOObjects_0_Bytes_, maxBytes);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A mapping object is a non-zero index, hex ("0x1600") or decimal.
        /// </summary>
        private static bool TryParseMapping(string mapping, out uint index)
        {
            index = 0;
            try
            {
                index = EtherCATLib.Models.Device.ParseHexDecValue(mapping);
            }
            catch (System.FormatException)
            {
                return false;
            }
            catch (System.OverflowException)
            {
                return false;
            }
            return index != 0;
        }

        public override string ToString()
        {
            return ModuleID;
        }

        #endregion
    }
}
