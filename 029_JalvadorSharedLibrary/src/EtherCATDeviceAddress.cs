using System;

namespace Jalvador.SharedLibrary
{
    public struct EtherCATDeviceAddress : IEquatable<EtherCATDeviceAddress>, IComparable<EtherCATDeviceAddress>
    {
        /// <summary>
        /// Only the low byte is stored in combinedAddress, and it is read back as signed, so values
        /// above 127 or below -128 do not round-trip.
        /// </summary>
        public readonly int slotIndex;
        public readonly uint deviceAddress;
        /// <summary>
        /// -1 marks a device that is not part of a combined device; it is encoded as byte 0xFF.
        /// </summary>
        public readonly int axisIndex;

        // Uniquely identifies the location of the device on the ethercat network
        // 0xCC BB AA AA
        //   - AA AA = DeviceAddress
        //   - BB = Slot Index of device
        //   - CC = Axis Index of combined device
        public readonly uint combinedAddress;
        /// <summary>
        /// Bytes 2 and 3 are read as sbyte, so 0xFF decodes back to -1; e.g. 0xFF02_0010 gives
        /// device 0x10, slot 2, axis -1.
        /// </summary>
        public EtherCATDeviceAddress(UInt32 combinedAddress)
        {
            this.combinedAddress = combinedAddress;
            this.deviceAddress = combinedAddress & 0xFFFF;
            this.slotIndex = (sbyte)((combinedAddress >> 16) & 0xff);
            this.axisIndex = (sbyte)((combinedAddress >> 24) & 0xff);
        }

        /// <summary>
        /// The device address is cut to 16 bits in combinedAddress while deviceAddress keeps the
        /// full value, so the two can disagree above 0xFFFF.
        /// </summary>
        public EtherCATDeviceAddress(Int32 slotIndex, UInt32 deviceAddress, Int32 axisIndex = -1)
        {
            this.slotIndex = slotIndex;
            this.deviceAddress = deviceAddress;
            this.axisIndex = axisIndex;
            this.combinedAddress = (deviceAddress & 0xFFFF) | (uint)((slotIndex << 16) & 0x00FF0000) | (uint)((axisIndex << 24) & 0xFF000000);
        }

        /// <summary>
        /// Compares the three fields, not combinedAddress, so the values passed in, not the packed
        /// bits, decide equality.
        /// </summary>
        public bool Equals(EtherCATDeviceAddress other)
        {
            return slotIndex == other.slotIndex && deviceAddress == other.deviceAddress && axisIndex == other.axisIndex;
        }

        /// <summary>
        /// Sorts by slot, then device address, then axis index.
        /// </summary>
        public int CompareTo(EtherCATDeviceAddress other)
        {
            // Normal comparison
            if (slotIndex < other.slotIndex)
            {
                // Left is smaller
                return -1;
            }

            if (slotIndex > other.slotIndex)
            {
                return 1;
            }

            // Slot indexes are the same. Compare the rest of the comparables
            if (deviceAddress < other.deviceAddress)
            {
                return -1;
            }

            if (deviceAddress > other.deviceAddress)
            {
                return 1;
            }

            if (axisIndex < other.axisIndex)
            {
                return -1;
            }

            return (axisIndex <= other.axisIndex) ? 0 : 1;
        }
    }
}
