using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.Models;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using DataType = Jalvador.CommunicationsLibrary.CO.DataType;
using Access = Jalvador.CommunicationsLibrary.ETHERCAT.CoE.Access;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// What the ESI import makes of a device of 025's model: its EtherCAT profile (the EC_EXTEND
    /// content the controller reads) and its object dictionary as CoE object details.
    /// </summary>
    internal static class EsiDeviceExport
    {
        /// <summary>
        /// The device's profile, merged into <paramref name="existing"/> when given, the new
        /// profile taking <paramref name="preferredProfileIndex"/> where it is free.
        /// </summary>
        public static EtherCAT_t GenerateProfile(Device device, EtherCAT_t existing, int preferredProfileIndex)
        {
            if (!(ProfileGenerator.GetProfileGenerator(device) is ProfileGenerator generator))
                throw new InvalidOperationException(Properties.Localizable.StrInvalidDeviceSpecified);
            generator.PreferredProfileIndex = preferredProfileIndex;
            return generator.Generate(device, null, existing);
        }

        /// <summary>
        /// The device's object dictionary as CoE object details: one per entry (the first of an
        /// address), and one category, named after the device, that holds all of them.
        /// </summary>
        public static CoEInfo_t CreateDictionary(Device device)
        {
            var infos = new List<ObjectInfo_t>();
            foreach (var entry in device.ActiveDictionary ?? Enumerable.Empty<ObjectEntry>())
            {
                var address = ParseAddress(entry.Address);
                if (address == null || infos.Any(i => i.Index == address.Index && i.SubIndex == address.SubIndex))
                    continue;
                infos.Add(new ObjectInfo_t
                {
                    Index = address.Index,
                    SubIndex = address.SubIndex,
                    DataType = (int)ToDataType(entry.DataType),
                    Access = (int)ToAccess(entry.Access),
                    AccessSpecified = true,
                    Name = entry.Name
                });
            }

            return new CoEInfo_t
            {
                ObjectInfos = infos.Any() ? infos.ToArray() : null,
                Categories = infos.Any()
                    ? new[] { new Category_t { Name = device.ProfileName ?? device.DisplayName, IsSelected = true, Objects = infos.Select(i => new Object_t(i.Index, i.SubIndex)).ToArray() } }
                    : null
            };
        }

        /// <summary>
        /// "#x6040", "0x6040:1" or "6040:1" as an address; null when it is none.
        /// </summary>
        internal static Object_t ParseAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
                return null;
            var parts = address.Split(':');
            try
            {
                uint index = Device.ParseHexDecValue(parts[0].StartsWith("#x", StringComparison.OrdinalIgnoreCase) || parts[0].StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? parts[0] : "0x" + parts[0]);
                uint subIndex = parts.Length > 1 ? Device.ParseHexDecValue(parts[1]) : 0;
                return new Object_t(index, subIndex);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// The CANopen data type of an ESI data type name.
        /// </summary>
        internal static DataType ToDataType(string dataType)
        {
            switch ((dataType ?? string.Empty).ToUpperInvariant())
            {
                case "BOOL": case "BIT": return DataType.BOOLEAN;
                case "SINT": return DataType.INTEGER8;
                case "INT": return DataType.INTEGER16;
                case "DINT": return DataType.INTEGER32;
                case "LINT": return DataType.INTEGER64;
                case "USINT": case "BYTE": return DataType.UNSIGNED8;
                case "UINT": case "WORD": return DataType.UNSIGNED16;
                case "UDINT": case "DWORD": return DataType.UNSIGNED32;
                case "ULINT": case "LWORD": return DataType.UNSIGNED64;
                case "REAL": return DataType.REAL32;
                case "LREAL": return DataType.REAL64;
            }
            return (dataType ?? string.Empty).StartsWith("STRING", StringComparison.OrdinalIgnoreCase) ? DataType.VISIBLE_STRING : DataType.OCTET_STRING;
        }

        private static Access ToAccess(ObjectAccessMode access)
        {
            Access result = 0;
            if (access.HasFlag(ObjectAccessMode.Read))
                result |= Access.R_All;
            if (access.HasFlag(ObjectAccessMode.Write))
                result |= Access.W_All;
            return result;
        }
    }
}
