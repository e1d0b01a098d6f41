/*
 * Packs and unpacks a 32-bit bus address, with the coupler in the upper 16 bits, the slot in bits
 * 8–15 and the device position in the low byte. ToString leaves the coupler out when it is zero.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.JalraZo
{
	class MSBusDeviceAddress
	{
		public uint CombinedAddress { get; }

		public uint DevicePosition { get; }
		public int SlotIndex { get; }
		public uint CouplerAddress { get; }

		public MSBusDeviceAddress(uint combinedAddress)
		{
			this.CombinedAddress = combinedAddress;
			this.CouplerAddress = (combinedAddress >> 16) & 0xFFFF;
			// The slot byte is read as signed. For example, 0x0001FF03 gives coupler 1, slot -1
			// and position 3.
			this.SlotIndex = (sbyte)((combinedAddress >> 8) & 0xFF);
			this.DevicePosition = (combinedAddress & 0xFF);
		}

		public MSBusDeviceAddress(uint devicePosition, int slotIndex, uint couplerAddress = 0)
		{
			this.DevicePosition = devicePosition;
			this.SlotIndex = slotIndex;
			this.CouplerAddress = couplerAddress;
			// Each part is masked to its own field, so slot -1 packs back as 0xFF00 and oversized
			// values are truncated.
			this.CombinedAddress = ((devicePosition & 0xFF) + ((uint)(slotIndex << 8) & 0xFF00) + ((couplerAddress << 16) & 0xFFFF0000));
		}

		public override string ToString()
		{
			return this.CouplerAddress == 0
				? string.Format("#{0}, Slot #{1}", DevicePosition, SlotIndex)
				: string.Format("#{0}, Slot #{1}, Coupler #{2}", DevicePosition, SlotIndex, this.CouplerAddress);
		}
	}
}
