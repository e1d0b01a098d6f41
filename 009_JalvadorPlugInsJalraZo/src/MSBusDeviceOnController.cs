using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.JalraZo
{
    using static CommunicationsLibrary.IOSPACE;
    using static CommunicationsLibrary.MS_BUS;
    using SharedLibrary;

    /// <summary>
    /// A device reported by the bus scan of one module; its address and owned IO lines are derived
    /// from that module's slot.
    /// </summary>
    internal class MSBusDeviceOnController : MSBusDeviceBase
    {
        MSBusModuleControl _msBusModuleControl;

        public MSBusDeviceOnController(MSBusModuleControl msBusModuleControl, DeviceInfo_t deviceInfo)
            : base(msBusModuleControl, deviceInfo)
        {
            // The module control is required because the address and line ownership both read its
            // slot.
            _msBusModuleControl = msBusModuleControl ?? throw new ArgumentNullException(nameof(msBusModuleControl));
        }

        protected override MSBusDeviceAddress GetDeviceAddress()
        {
            // The address combines the device position with the module slot, with a zero third
            // component.
            return new MSBusDeviceAddress(Position, _msBusModuleControl.Module.Slot, 0u);
        }

        /// <summary>
        /// Returns null for null input; otherwise an array of lines whose bank is an MSBusBank
        /// matching both this slot and this device's address.
        /// </summary>
        public override IEnumerable<IIOLine> OwnedIOLines(IEnumerable<IIOLine> lines)
        {
            // A device on the MS_BUS might own an IO-Line if the line is mapped to the address of this module
            // and the slot of the MS_BUS module is the same as the MASTER_SLOT to which the device is attached.
            if (lines == null)
                return null;
            return lines.Where(line =>
            {
                MSBusBank bank = line.Bank as MSBusBank;
                if(bank == null)
                    return false;
                return _msBusModuleControl.Module.Slot == bank.slot && Address == bank.address;
            }).ToArray();
        }
    }
}
