/*
 * Contract for a connection layer that checks and manages the link, sends a Request built from a
 * Function, and reports its Capabilities.
 */
using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Core.Functions;

namespace Jalvador.ModbusLib.Models.Interfaces
{
    public interface IApplicationLayer : IDisposable
    {
        bool IsCommsOK();
        bool IsHostAccessible(ICommunicationsContext context);
        void Close(ICommunicationsContext context);
        void Reconnect(ICommunicationsContext context);

        Request Request(Function function, ICommunicationsContext context);
        Capabilities Capabilities { get; }
    }
}
