using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.ASCII;
using Jalvador.ModbusLib.Models.Core.Functions;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.ModbusLib.Models.RTU;
using Jalvador.ModbusLib.Models.TCP;
using Jalvador.ModbusLib.Models.Transport.Usb;

namespace Jalvador.ModbusLib.Models.Client
{
    /// <summary>
    /// The public entry point. Every call runs synchronously over one application layer and uses a
    /// fixed unit address.
    /// </summary>
    public class ModbusClient : IModbusClient
    {
        IApplicationLayer _transport;
        byte _unit;

        /// <summary>
        /// Initializes a new instance of the Modbus client.
        /// </summary>
        ModbusClient(IApplicationLayer transport, byte unit)
        {
            _transport = transport;
            _unit = unit;
        }

        /// <summary>
        /// Stops the client and free resources.
        /// </summary>
        public void Dispose()
        {
            if (_transport != null)
            {
                _transport.Dispose();
                _transport = null;
            }
        }

        public bool IsCommsOK()
        {
            return _transport != null && _transport.IsCommsOK();
        }

        public bool IsHostAccessible(ICommunicationsContext context)
        {
            return _transport != null && _transport.IsHostAccessible(context);
        }

        public void Close(ICommunicationsContext context)
        {
            if(_transport != null)
            {
                _transport.Close(context);
            }
        }

        public void Reconnect(ICommunicationsContext context)
        {
            if (_transport == null)
            {
                throw new InvalidOperationException("Transport layer not available.");
            }

            _transport.Reconnect(context);
        }

        public Capabilities Capabilities
        {
            get
            {
                if(_transport == null)
                {
                    return Capabilities.None;
                }

                return _transport.Capabilities;
            }
        }

        #region Synchronous API

        /// <summary>
        /// Sends a <code>ReadHoldingsRegister</code> (Code 0x03) request to the remote device.
        /// </summary>
        /// <param name="startAddress">First holding register to read.</param>
        /// <param name="numRegisters">Number of holding registers to read.</param>
        /// <param name="values">An array where the values read will be stored.</param>
        public void ReadHoldingRegisters(
            ushort startAddress,
            ushort numRegisters,
            ushort[] values,
            ICommunicationsContext context)
        {
            // Request takes the channel. Execute disposes the response, which frees the channel.
            // This holds only on success, because on failure Request releases the channel itself.
            Core.Request request
                = _transport.Request(new ReadHoldingRegisters(_unit, startAddress, numRegisters, values)
                , context);

            // Execute the request and wait for the response
            using (IDisposable response = request.Execute(context))
            {
            }
        }

        /// <summary>
        /// Sends a <code>WriteMultipleRegisters</code> (Code 0x10) request to the remote device.
        /// </summary>
        /// <param name="startAddress">First holding register to write.</param>
        /// <param name="numRegisters">Number of registers to write.</param>
        /// <param name="values">An array with the values to write.</param>
        public void WriteMultipleRegisters(
            ushort startAddress,
            ushort numRegisters,
            ushort[] values,
            ICommunicationsContext context)
        {
            // Check if device supports Write Multiple
            if ((Capabilities & Capabilities.MultipleWrite) != Capabilities.MultipleWrite)
            {
                throw new NotSupportedException("Modbus function 0x10 not supported by the device.");
            }

            Core.Request request
                = this._transport.Request(new WriteMultipleRegisters(_unit, startAddress, numRegisters, values)
                    , context);

            // Execute the request and wait for the response
            using (IDisposable response = request.Execute(context))
            {
            }
        }

        /// <summary>
        /// Sends a <code>WriteSingleRegister</code> (Code 0x06) request to the remote device.
        /// </summary>
        /// <param name="startAddress">Holding register to write.</param>
        /// <param name="value">The value to write.</param>
        public void WriteSingleRegister(
            ushort startAddress,
            ushort value,
            ICommunicationsContext context)
        {
            Core.Request request
                = this._transport.Request(new WriteSingleRegister(_unit, startAddress, value)
                , context);

            // Execute the request and wait for the response
            using (IDisposable response = request.Execute(context))
            {
            }
        }

        #endregion

        #region Client creation helper methods

        public static IModbusClient CreateModbusTcpClient(string ip, int port, byte unit
            , bool multiThreadedRequest
            , Capabilities capabilities
            , ICommunicationsContext context)
        {
            // TCP opens with an address and port, while the USB layers get their transport from
            // the constructor.
            ApplicationLayerTcp transport = new ApplicationLayerTcp(capabilities);
            // Create and open the transport layer
            transport.Open(ip, port, multiThreadedRequest, context);

            //
            // Create and return the Modbus client instance
            //
            return new ModbusClient(transport, unit);
        }

        public static IModbusClient CreateModbusRtuOverUsbClient(int vendorID, int productID, string devicePath, byte unit
            , Capabilities capabilities
            , ICommunicationsContext context)
        {
            ApplicationLayerRtu transport = new ApplicationLayerRtu(
                new UsbTransport(vendorID, productID, devicePath)
                , capabilities);

            // Open throws if the connection fails, and then no client is returned. The transport
            // is not disposed on that path.
            transport.Open(context);

            return new ModbusClient(transport, unit);
        }

        public static IModbusClient CreateModbusAsciiOverUsbClient(int vendorID, int productID, string devicePath, byte unit
            , Capabilities capabilities
            , ICommunicationsContext context)
        {
            ApplicationLayerASCII transport = new ApplicationLayerASCII(
                new UsbTransport(vendorID, productID, devicePath)
                , capabilities);

            transport.Open(context);

            return new ModbusClient(transport, unit);
        }
        #endregion
    }
}
