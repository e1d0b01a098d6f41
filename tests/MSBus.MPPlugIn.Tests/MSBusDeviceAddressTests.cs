using Jalvador.PlugIns.JalraZo;
using Xunit;

namespace MSBus.MPPlugIn.Tests
{
    /// <summary>
    /// An MS-bus device is keyed (tool reference name, tool parameter) by one 32-bit address:
    /// coupler in bits 16-31, slot in bits 8-15, position in bits 0-7.
    /// </summary>
    public class MSBusDeviceAddressTests
    {
        [Fact]
        public void PacksAndUnpacksCouplerSlotAndPosition()
        {
            var packed = new MSBusDeviceAddress(3, 2, 1);
            Assert.Equal(0x00010203u, packed.CombinedAddress);

            var unpacked = new MSBusDeviceAddress(packed.CombinedAddress);
            Assert.Equal(3u, unpacked.DevicePosition);
            Assert.Equal(2, unpacked.SlotIndex);
            Assert.Equal(1u, unpacked.CouplerAddress);
            Assert.Equal("#3, Slot #2, Coupler #1", unpacked.ToString());
        }

        [Fact]
        public void KeepsANegativeSlotThroughTheCombinedAddress()
        {
            // slot -1 is stored as the byte 0xFF and read back sign-extended
            var unpacked = new MSBusDeviceAddress(new MSBusDeviceAddress(5, -1).CombinedAddress);
            Assert.Equal(-1, unpacked.SlotIndex);
            Assert.Equal("#5, Slot #-1", unpacked.ToString());
        }
    }
}
