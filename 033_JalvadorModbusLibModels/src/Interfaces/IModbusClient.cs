using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.ModbusLib.Models.Interfaces
{
    /// <summary>
    /// Capabilities hints;
    /// some clients may not support all capabilities.
    /// </summary>
    public enum Capabilities
    {
        None    = 0x00,
        MultipleWrite = 0x01,
        /// <summary>
        /// Every capability an I/O provider's client has: MultipleWrite is the only one.
        /// </summary>
        AllIoProvider = MultipleWrite,
        /// <summary>
        /// Sets every flag bit, so it includes MultipleWrite.
        /// </summary>
        All     = 0xFF
    }

    public interface IModbusClient : IDisposable
    {
        bool IsCommsOK();
        bool IsHostAccessible(ICommunicationsContext context);
        void Close(ICommunicationsContext context);
        void Reconnect(ICommunicationsContext context);

        /// <summary>
        /// values must hold at least numRegisters entries.
        /// </summary>
        void ReadHoldingRegisters(ushort startAddress, ushort numRegisters, ushort[] values, ICommunicationsContext context);
        void WriteMultipleRegisters(ushort startAddress, ushort numRegisters, ushort[] values, ICommunicationsContext context);
        /// <summary>
        /// Used when the client lacks MultipleWrite or the register is excluded from multi-write.
        /// </summary>
        void WriteSingleRegister(ushort startAddress, ushort value, ICommunicationsContext context);

        Capabilities Capabilities { get; }
    }
}
