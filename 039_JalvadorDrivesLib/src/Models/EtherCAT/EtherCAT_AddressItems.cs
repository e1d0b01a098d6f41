/*
 * Lower-case key names for the parts of an EtherCAT object address.
 */
using System;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
	public static class EtherCAT_AddressItems
	{
		public const string Slot = "slot";
		public const string NodeAddress = "node_addres";
		public const string Index = "index";
		public const string SubIndex = "sub_index";
		public const string Type = "type";
	}
}
