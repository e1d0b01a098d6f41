/*
 * Internal contract for a byte transport: connect and disconnect, wait for incoming data with a
 * timeout, expose read and write streams, and scope I/O through BeginIO.
 */
using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.ModbusLib.Models.Transport
{
    internal interface ITransport : IDisposable
    {
        bool IsConnected { get; }

        bool CanConnect(ICommunicationsContext context);
        void Connect(ICommunicationsContext context);
        void Disconnect();
        bool WaitForRead(uint milliseconds);
        System.IO.Stream Reader { get; }
        System.IO.Stream Writer { get; }
        IDisposable BeginIO(ICommunicationsContext context);
    }
}
