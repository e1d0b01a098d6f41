/*
 * Models one device behind an MS-bus coupler and works out which of the coupler's EtherCAT IO
 * lines belong to it. At construction it picks an IO category from its module type, takes the next
 * offset in the shared IOOffsets record passed by ref, and advances that record. Devices built in
 * bus order therefore get consecutive, non-overlapping slices per category. OwnedIOLines filters
 * the coupler's lines by position, digital flag and direction, then applies that offset and size.
 * Addressing combines the device's position with the coupler's slot and address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.JalraZo
{
    using System.Windows.Controls;

    using BaseLib;
    using CommunicationsLibrary;
    using static CommunicationsLibrary.IOSPACE;
    using static CommunicationsLibrary.MS_BUS;
    using DrivesLib.Views.FirmwareUpgrade;
    using SharedLibrary;
    using Properties;

    class MSBusDeviceOnCoupler : MSBusDeviceBase
    {
        /// <summary>
        /// Running offsets per category, counted in IO lines; one record is shared by all children
        /// of a coupler during the extension's Initialize.
        /// </summary>
        public struct IOOffsets
        {
            public Int32 DI; // Digital Inputs
            public Int32 DO; // Digital Outputs
            public Int32 AI; // Analog Inputs
            public Int32 AO; // Analog Outputs
        }

        private MSBusCouplerDeviceExtension _couplerExtension;

        /// <summary>
        /// Start of this device's slice within its category; together with _ioSize it stays zero
        /// for types not handled below.
        /// </summary>
        private Int32                   _ioOffset;
        private Int32                   _ioSize;
        private Direction               _ioDirection;
        private Boolean                 _ioIsDigital;

        public MSBusDeviceOnCoupler(MSBusCouplerDeviceExtension couplerExtension, DeviceInfo_t deviceInfo, ref IOOffsets offsets)
        : base(couplerExtension?.Device, deviceInfo)
        {
            _couplerExtension = couplerExtension ?? throw new ArgumentNullException(nameof (couplerExtension));

            InitIOInfo(ref offsets);
        }

        /// <summary>
        /// For example, with 16DI, then 4AI, then 8DI8DO: the first takes DI offset 0 and size 16,
        /// and DI becomes 16. The 4AI takes AI offset 0 and size 4. The 8DI8DO takes DI offset 16
        /// and size 8, then DI becomes 24 and DO becomes 8.
        /// </summary>
        private void InitIOInfo(ref IOOffsets offsets)
        {
            switch (Type)
            {
                case ModuleType_e.MSB_8DI:
                case ModuleType_e.MSB_16DI:
                    _ioDirection = Direction.Input;
                    _ioIsDigital = true;
                    _ioOffset = offsets.DI;
                    _ioSize = 2 * 8;    // Digital Input Word size is 16 bytes
                    offsets.DI += _ioSize;
                    break;
                case ModuleType_e.MSB_8DO:
                case ModuleType_e.MSB_16DO:
                    _ioDirection = Direction.Output;
                    _ioIsDigital = true;
                    _ioOffset = offsets.DO;
                    _ioSize = 2 * 8;    // Digital Output Word size is 16 bytes
                    offsets.DO += _ioSize;
                    break;
                case ModuleType_e.MSB_4AI:
                case ModuleType_e.MSB_4AI_TEMP:
                    _ioDirection = Direction.Input;
                    _ioIsDigital = false;
                    _ioOffset = offsets.AI;
                    _ioSize = 2 * 2;    // Analog Input Word size is 4 bytes - 2 Words
                    offsets.AI += _ioSize;
                    break;
                case ModuleType_e.MSB_4AO:
                case ModuleType_e.MSB_4AO_CURRENT:
                case ModuleType_e.MSB_4AO_2:
                    _ioDirection = Direction.Output;
                    _ioIsDigital = false;
                    _ioOffset = offsets.AO;
                    _ioSize = 2 * 2;    // Analog Output Word size is 4 bytes - 2 Words
                    offsets.AO += _ioSize;
                    break;
                // Mixed modules take their offset from DI but advance DI and DO by the same size;
                // their Input_Output direction means OwnedIOLines matches only banks with that
                // direction.
                case ModuleType_e.MSB_8DI8DO:
                case ModuleType_e.MSB_8DI8DO_SR:
                    _ioDirection = Direction.Input_Output;
                    _ioIsDigital = true;
                    _ioOffset = offsets.DI;
                    _ioSize = 2 * 4;    // Digital Input/Output Word size is 8 bytes - one from InPuts and one for Outputs
                    offsets.DI += _ioSize;
                    offsets.DO += _ioSize;
                    break;
                case ModuleType_e.MSB_8TI:
                case ModuleType_e.MSB_8TI_2:
                    _ioDirection = Direction.Input;
                    _ioIsDigital = true;
                    _ioOffset = offsets.DI;
                    _ioSize = 2 * 4;    // Digital Input/Output Word size is 8 bytes - one from InPuts and one for Outputs
                    offsets.DI += _ioSize;
                    break;
                case ModuleType_e.MSB_8TO:
                case ModuleType_e.MSB_8TO_2:
                    _ioDirection = Direction.Output;
                    _ioIsDigital = true;
                    _ioOffset = offsets.DO;
                    _ioSize = 2 * 4;    // Digital Input/Output Word size is 8 bytes - one from InPuts and one for Outputs
                    offsets.DO += _ioSize;
                    break;
                // Unknown types keep size 0, so OwnedIOLines returns no lines for them, and the
                // shared offsets are left unchanged.
                default:
                    break;
            }
        }

        protected override MSBusDeviceAddress GetDeviceAddress()
        {
            // Children of the same coupler share its slot and address and differ only in position.
            return new MSBusDeviceAddress(Position, 
                                          _couplerExtension.Module.Module.Slot, 
                                          _couplerExtension.Device.Address);
        }

        public override IEnumerable<IIOLine> OwnedIOLines(IEnumerable<IIOLine> lines)
        {
            // A null input gives a null result.
            if (lines == null ) return null;

            // Lines are matched on the coupler's auto-increment position, because the IO banks
            // belong to the coupler.
            var couplerPos = _couplerExtension.Device.Position;

            // Filtering keeps the input order before Skip and Take cut out the slice; offset 16
            // and size 8 return the 17th to 24th matching lines, or fewer if not enough lines
            // match. ToArray fixes the result at call time.
            return lines.Select(line => new { line = line, ebank = line.Bank as EtherCATBank })
                        .Where(d => d.ebank != null &&
                                    d.ebank.auto_inc_address == couplerPos &&
                                    d.ebank.isDigital == _ioIsDigital &&
                                    d.ebank.direction == _ioDirection)
                        .Select(d => d.line)
                        .Skip(_ioOffset)
                        .Take(_ioSize)
                        .ToArray();
        }
    }
}
