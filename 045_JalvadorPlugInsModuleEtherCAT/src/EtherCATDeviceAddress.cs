using System;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// CoE suspected device address.
    /// </summary>
    public struct EtherCATDeviceAddress : IEquatable<EtherCATDeviceAddress>, IComparable<EtherCATDeviceAddress>
    {
        #region Public Fields

        /// <summary>
        /// Slot index.
        /// </summary>
        public readonly int slotIndex;

        /// <summary>
        /// Device address.
        /// </summary>
        /// <remarks>Set to zero when the address reference a whole slot instead of a device.</remarks>
        public readonly uint deviceAddress;

        /// <summary>
        /// Axis index. Default to -1 when the device is not a servo/stepper axis.
        /// </summary>
        public readonly int axisIndex;

        /// <summary>
        /// Concatenation of slot index, device address and axis index. In the format:
        /// axisIndex    24 bit
        /// slotIndex    16 bit
        /// deviceAddress bit 0 - 15.
        /// </summary>
        /// <remarks>axisIndex will be set negative when it is not applicable, and will be (sbyte)(value &gt;&gt; 24).</remarks>
        public readonly uint combinedAddress;

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Constructor from combined address.
        /// </summary>
        public EtherCATDeviceAddress(uint combinedAddress)
        {
            this.combinedAddress = combinedAddress;
            this.deviceAddress = (uint)(combinedAddress & 0x0000_FFFF);
            // The slot byte is also read as signed, so slot bytes 0x80-0xFF unpack as negative
            // values.
            this.slotIndex = (sbyte)(combinedAddress >> 16 & 0x0000_00FF);
            // The top byte is read as a signed byte, so 0xFF unpacks to axisIndex -1. This lets
            // "no axis" round-trip through the packed form.
            this.axisIndex = (sbyte)(combinedAddress >> 24 & 0x0000_00FF);
        }

        /// <summary>
        /// Constructor from detailed address.
        /// </summary>
        public EtherCATDeviceAddress(int slotIndex, uint deviceAddress, int axisIndex = -1)
        {
            this.slotIndex = slotIndex;
            this.deviceAddress = deviceAddress;
            this.axisIndex = axisIndex;
            // Only the low 16 bits of deviceAddress and the low 8 bits of slot and axis are
            // packed. For example, slot 2, device 0x1001 and axis -1 give 0xFF02_1001. The fields
            // keep the values as given, even when they are wider than their packed bits.
            this.combinedAddress = (deviceAddress & 0x0000_FFFF) | (uint)(slotIndex << 16 & 0x00FF_0000) | (uint)(axisIndex << 24 & 0xFF00_0000);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Equals.
        /// </summary>
        public bool Equals(EtherCATDeviceAddress other)
        {
            // This compares the separate fields, not combinedAddress, so it follows whatever the
            // fields hold.
            return this.slotIndex == other.slotIndex && this.deviceAddress == other.deviceAddress && this.axisIndex == other.axisIndex;
        }

        /// <summary>
        /// CompareTo.
        /// </summary>
        public int CompareTo(EtherCATDeviceAddress other)
        {
            // Addresses sort by slot, then device, then axis, so a device's axes stay together. An
            // axis of -1 sorts before axis 0.
            if (this.slotIndex < other.slotIndex)
                return -1;
            if (this.slotIndex > other.slotIndex)
                return 1;
            if (this.deviceAddress < other.deviceAddress)
                return -1;
            if (this.deviceAddress > other.deviceAddress)
                return 1;
            if (this.axisIndex < other.axisIndex)
                return -1;
            if (this.axisIndex > other.axisIndex)
                return 1;
            return 0;
        }
        #endregion Public Methods
    }
}
