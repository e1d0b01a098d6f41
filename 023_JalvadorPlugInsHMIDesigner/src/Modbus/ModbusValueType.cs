/*
 * Ways a value is laid out in Modbus registers, with Invalid as the zero default. No member has an
 * explicit number, so inserting or reordering members shifts the integer value of every member
 * after it.
 */
namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public enum ModbusValueType
    {
        Invalid,
        Bool,
        Int16,
        UInt16,
        /// <summary>
        /// Each type wider than 16 bits appears twice, once with an _LSWF suffix and once with
        /// _MSWF.
        /// </summary>
        Int32_LSWF,
        Int32_MSWF,
        UInt32_LSWF,
        UInt32_MSWF,
        Int64_LSWF,
        Int64_MSWF,
        UInt64_LSWF,
        UInt64_MSWF,
        Float_LSWF,
        Float_MSWF,
        Double_LSWF,
        Double_MSWF,
        /// <summary>
        /// Each bit index from 0 to 15 has a plain member and an MW member.
        /// </summary>
        Bit0,
        Bit0MW,
        Bit1,
        Bit1MW,
        Bit2,
        Bit2MW,
        Bit3,
        Bit3MW,
        Bit4,
        Bit4MW,
        Bit5,
        Bit5MW,
        Bit6,
        Bit6MW,
        Bit7,
        Bit7MW,
        Bit8,
        Bit8MW,
        Bit9,
        Bit9MW,
        Bit10,
        Bit10MW,
        Bit11,
        Bit11MW,
        Bit12,
        Bit12MW,
        Bit13,
        Bit13MW,
        Bit14,
        Bit14MW,
        Bit15,
        Bit15MW
    }
}
