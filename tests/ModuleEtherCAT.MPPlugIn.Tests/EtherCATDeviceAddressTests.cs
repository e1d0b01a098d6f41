using Jalvador.PlugIns.ModuleEtherCAT;
using Xunit;

namespace ModuleEtherCAT.MPPlugIn.Tests
{
    /// <summary>
    /// The combined address that names a slot, an EtherCAT device on it and an axis of that device
    /// in one 32-bit value (axis: top byte, slot: next byte, device: low 16 bits).
    /// </summary>
    public class EtherCATDeviceAddressTests
    {
        [Fact]
        public void PacksAndUnpacksSlotDeviceAndAxis()
        {
            var address = new EtherCATDeviceAddress(2, 0x1001);
            Assert.Equal(0xFF02_1001u, address.combinedAddress);

            var unpacked = new EtherCATDeviceAddress(address.combinedAddress);
            Assert.Equal(2, unpacked.slotIndex);
            Assert.Equal(0x1001u, unpacked.deviceAddress);
            // "no axis" (-1) survives the round trip
            Assert.Equal(-1, unpacked.axisIndex);
            Assert.True(unpacked.Equals(address));

            // a device's axes sort after the device itself, and slots before devices
            Assert.True(address.CompareTo(new EtherCATDeviceAddress(2, 0x1001, 0)) < 0);
            Assert.True(new EtherCATDeviceAddress(1, 0x2000).CompareTo(address) < 0);
        }
    }
}
