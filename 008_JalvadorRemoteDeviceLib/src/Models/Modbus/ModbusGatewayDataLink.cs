/*
 * Connects drive parameter values to the registers of one Modbus device reached through a gateway,
 * converting typed values to and from 16-bit holding registers for single, batched and deferred
 * reads and writes. Each request made by LowLevelRead and LowLevelWrite first takes the shared
 * _busy flag in AcquireTcpChannel and releases it in a finally block; a waiting writer makes a
 * reader that grabbed the flag give it back. Read paths set each DriveValue's State to Invalid and
 * then to OK or Unknown, raising errors per value. Suspension makes the link report its medium
 * unavailable, so its own transfers refuse to run while a caller uses the client directly.
 * Deferral scopes from DeferWriteRequests stack on the link, and when disposed they replay the
 * queued writes in a background operation under the link's lock. The client and both performance
 * trackers are protected fields that a derived class assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.CommunicationsLibrary;
using System.IO;
using Jalvador.ModbusLib.Models.Client;
using Jalvador.ModbusLib.Models.Core;
using Encoder = Jalvador.ModbusLib.Models.Core.Encoder;

namespace Jalvador.RemoteDeviceLib.Models.Modbus
{
    /// <summary>
    /// Logically communicates with a drive parameter.
    /// </summary>
    internal abstract class ModbusGatewayDataLink : IDataLink, IDisposable
    {
        /// <summary>
        /// Node address given at construction. Address reports it, and GetObjectAddressInfo returns
        /// it under the "node_addres" key.
        /// </summary>
        private uint _address;
        /// <summary>
        /// Gateway this link registers with in the constructor and unregisters from in Dispose.
        /// LowLevelRead sends a request only while this is set.
        /// </summary>
        private ModbusDeviceGateway _gateway;
        
        /// <summary>
        /// Active deferred-write scope, or null when writes go straight to the device.
        /// DeferredWriteRequestQueue installs itself here and later restores the previous value, so
        /// nested scopes form a stack. It is only read or replaced under the lock on this link.
        /// </summary>
        private DeferredWriteRequestQueue _deferredWriteRequests;

        /// <summary>
        /// Assigned only by derived classes and cleared in Dispose. All transfers go through it,
        /// and IsMediumAvailable reports false while it is null.
        /// </summary>
        protected IModbusClient _client;
        /// <summary>
        /// Times each register read inside LowLevelRead and is used there without a null check, so
        /// it must be set before any read. The Timestamp calls after reads do tolerate null.
        /// </summary>
        protected PerformanceTrackerWithHistory _readTracker;
        /// <summary>
        /// Times each register write in LowLevelWrite without a null check, so it must be set
        /// before any write.
        /// </summary>
        protected PerformanceTrackerWithHistory _writeTracker;

        
        public abstract string ConnectionInfo { get; }

        /// <summary>
        /// Count of threads currently waiting in AcquireTcpChannel, indexed by priority: slot 0
        /// counts readers and slot 1 counts writers. A thread that wins the busy flag gives it back
        /// while any slot above its own is nonzero.
        /// </summary>
        private volatile int[] _prioritiesWaitingCounters = new int[3];
        /// <summary>
        /// Takes the single channel flag _busy for the calling thread, spinning in 1 ms sleeps
        /// until it is free. Writers use priority 1 and readers use 0, so a reader that grabs the
        /// flag while a writer waits releases it and tries again. While waiting, it throws
        /// OperationCanceledException if the client is gone, comms are down or the context carries
        /// a forced cancel; an ordinary cancel does not end the wait. On return the caller owns the
        /// channel and must call ReleaseTcpChannel.
        /// </summary>
        private void AcquireTcpChannel(ICommunicationsContext context, bool forWrite)
        {
            int priority = forWrite ? 1 : 0; 
            try
            {
                // Registering as a waiter before the first attempt lets lower-priority threads see
                // this one and back off. The finally block removes the registration on success and
                // also when the wait throws.
                Interlocked.Increment(ref _prioritiesWaitingCounters[priority]);

                // repeat while busy
                bool forceAcquire = false;
                while (!forceAcquire)
                {
                    // CompareExchange moves _busy from 0 to 1 and returns the previous value, so a
                    // result of 1 means another thread holds the channel.
                    while (Interlocked.CompareExchange(ref _busy, 1, 0) == 1)
                    {
                        // give other threads a chance to grab the worker
                        Thread.Sleep(1);

                        // recheck GATEWAY connection
                        if (_client == null || !_client.IsCommsOK() || (context.Cancel && (context.CancelReasons & CancelReasons.Forced) == CancelReasons.Forced))
                        {
                            // This throw only happens while the flag is not held in this pass, so
                            // _busy is left alone; the finally block still removes the waiter
                            // count.
                            throw new OperationCanceledException();
                        }
                    }

                    // The flag is owned now; it is kept unless a higher-priority waiter is found
                    // below.
                    forceAcquire = true;

                    // Are there other threads waiting with higher priority?
                    for (int i = priority + 1; forceAcquire && i < _prioritiesWaitingCounters.Length; forceAcquire = _prioritiesWaitingCounters[i] == 0, i++) ;
                    // Handing the flag back and looping gives the waiting writer a chance to win
                    // its CompareExchange during this thread's next sleep.
                    if (!forceAcquire)
                    {
                        // give up => continue waiting
                        ReleaseTcpChannel();
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref _prioritiesWaitingCounters[priority]);
            }
        }

        private void ReleaseTcpChannel()
        {
            // Callers release in a finally block only after AcquireTcpChannel has succeeded, so
            // a channel held by another thread is never freed here.
            Interlocked.Exchange(ref _busy, 0);
        }

        // Buffered-reading support for the Modbus protocol
        public Stream BeginRead(uint address, uint size, ushort request_offset_register, ushort request_size_register, ushort request_max_registers, ICommunicationsContext context)
        {
            // uses client from DataLink
            return new ModbusBufferRead(_client,
                                        address,
                                        size,
                                        request_offset_register,
                                        request_size_register,
                                        request_max_registers,
                                        context,
                                        null,
                                        false,
                                        new Func<uint, bool>(reg => { return UseMultiWriteForAddress(reg); } ),
                                        false);
        }

        /// <summary>
        /// Forwards to the client when there is one, so after Dispose it does nothing.
        /// </summary>
        public void Close(ICommunicationsContext context)
        {
            if (_client != null)
                _client.Close(context);
        }

        public uint Address
        {
            get
            {
                return _address;
            }
        }
        
        /// <summary>
        /// True only when the client advertises the MultipleWrite capability, and false when there
        /// is no client. It is virtual so a derived link can decide per register address.
        /// LowLevelWrite and the buffered reader built in BeginRead both consult it.
        /// </summary>
        protected virtual bool UseMultiWriteForAddress(uint address)
        {
            return _client != null && (_client.Capabilities & Capabilities.MultipleWrite) == Capabilities.MultipleWrite;
        }

        /// <summary>
        /// Channel ownership flag: 0 means free and 1 means held. Only the Interlocked calls in
        /// AcquireTcpChannel and ReleaseTcpChannel change it.
        /// </summary>
        private volatile int _busy = 0;
        private Encoding _encoding = new UTF8Encoding();
        
        /// <summary>
        /// Registers with the gateway immediately, which runs before the body of any derived
        /// constructor that sets _client. Dispose is the counterpart that unregisters.
        /// </summary>
        protected ModbusGatewayDataLink(uint address, ModbusDeviceGateway gateway)
        {
            _address = address;
            _gateway = gateway;
            _gateway.RegisterDataLink(this);
        } 

        /// <summary>
        /// Releases the client, the gateway registration and both trackers, nulling each field
        /// afterwards so a second call does nothing. From then on IsMediumAvailable is false, and
        /// the LowLevel reads and writes throw ApplicationException.
        /// </summary>
        public void Dispose() {
            if (_client != null) {
                ((IDisposable)_client).Dispose();
                _client = null;
            }

            if (_gateway != null) {
                _gateway.UnregisterDataLink(this);
                _gateway = null;
            }

            if (_readTracker != null) {
                _readTracker.Dispose();
                _readTracker = null;
            }

            if (_writeTracker != null) {
                _writeTracker.Dispose();
                _writeTracker = null;
            }
        }

        /// <summary>
        /// True while a Suspender scope is alive. IsMediumAvailable then reports false, so the
        /// link's own LowLevel reads and writes refuse to run.
        /// </summary>
        private bool _isSuspended;
        /// <summary>
        /// Scope behind Suspend. It records the flag at creation, sets it, and puts the recorded
        /// value back on Dispose, so nested suspensions unwind in order: the inner Dispose restores
        /// true and the outer one restores false. Dispose acts only once.
        /// </summary>
        private class Suspender : IDisposable {
            private bool _oldState;
            private ModbusGatewayDataLink _link;
            public Suspender(ModbusGatewayDataLink link)
            {
                _oldState = link._isSuspended;
                link._isSuspended = true;
                _link = link;
            }
            public void Dispose()
            {
                if (_link != null)
                {
                    _link._isSuspended = _oldState;
                    _link = null;
                }
            }
        }

        /// <summary>
        /// Returns a scope that keeps the link suspended until it is disposed;
        /// AcquireTransportLayer builds on it.
        /// </summary>
        public IDisposable Suspend()
        {
            return new Suspender(this);
        }


        /// <summary>
        /// Forwards to the client, which must be set here; unlike Close there is no null guard.
        /// </summary>
        public bool IsHostAccessible(ICommunicationsContext context) {
            return _client.IsHostAccessible(context);
        }

        /// <summary>
        /// Returns false with a localized message when the client is missing or not connected, and
        /// true with an empty message otherwise. Suspension is not considered here;
        /// IsMediumAvailable adds that check.
        /// </summary>
        public bool CheckConnection(out string message)
        {
            message = string.Empty;
            if (_client == null)
            {
                message = Localizable.StrDataLinkNotInitialized_;
                return false; 
            }

            if (!_client.IsCommsOK())
            {
                message = Localizable.StrNotConnectedToRemoteHost_;
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// True only when a client exists, its comms are OK and the link is not suspended. Every
        /// LowLevel read and write checks this first.
        /// </summary>
        public bool IsMediumAvailable
        {
            get {
                string message = string.Empty;
                return CheckConnection(out message) && !_isSuspended;
            }
        }

        /// <summary>
        /// Upper bound on how many items ReadMultipleValues combines into one block read; larger
        /// sets are read item by item.
        /// </summary>
        public uint MaxBatchReadCount
        {
            get { return 10; }
        }

        /// <summary>
        /// Suspends this link and hands its current client to the caller through a bridge, so the
        /// link's own reads and writes fail until the bridge is disposed. Calls through the bridge
        /// do not take the _busy flag.
        /// </summary>
        public IDisposable AcquireTransportLayer()
        {
            return new ModbusTransportLayerBridge(Suspend(), _client);
        }

        /// <summary>
        /// Wraps another disposable and disposes it at most once.
        /// </summary>
        private class BufferReadSuspender : IDisposable {

            private IDisposable _suspender;
            public BufferReadSuspender(IDisposable suspender) {
                _suspender = suspender;
            }

            public void Dispose() {
                if (_suspender != null) {
                    _suspender.Dispose();
                    _suspender = null;
                }
            }
        }

        /// <summary>
        /// Client wrapper returned by AcquireTransportLayer. After Dispose it drops the client
        /// reference: capability checks then report None or false, transfer calls throw
        /// InvalidOperationException and Close does nothing, so a holder of the bridge can no
        /// longer reach the client.
        /// </summary>
        private class ModbusTransportLayerBridge : IModbusClient, IDisposable {
            private IDisposable _suspendedDataLink;
            private IModbusClient _client;

            public ModbusTransportLayerBridge(IDisposable suspendedDataLink, IModbusClient client)
            {
                _suspendedDataLink = suspendedDataLink;
                _client = client;
            }
            public Capabilities Capabilities {
                get {
                    if (_client is null) {
                        return Capabilities.None;
                    } else {
                        return _client.Capabilities;
                    }
                }
            }
        
            /// <summary>
            /// Ends the suspension, but does not close or dispose the client, which stays owned by
            /// the link.
            /// </summary>
            public void Dispose() {
                if (_suspendedDataLink != null) {
                    _suspendedDataLink.Dispose();
                    _suspendedDataLink = null;
                }
                _client = null;
            }
        
            public bool IsCommsOK() {
                if (_client is null) {
                    return false;
                }
                return _client.IsCommsOK();
            }
        
            public bool IsHostAccessible(ICommunicationsContext context) {
                if (_client is null) {
                    return false;
                }
                return _client.IsHostAccessible(context);
            }
        
            public void Close(ICommunicationsContext context) {
                if (!(_client is null)) {
                    _client.Close(context);
                }
            }
        
            public void Reconnect(ICommunicationsContext context) {
                if (_client is null) {
                    throw new InvalidOperationException("Transport layer not available.");
                }
                _client.Reconnect(context);
            }
        
            public void ReadHoldingRegisters(ushort startAddress, ushort numRegisters, ushort[] values, ICommunicationsContext context) {
                if (_client is null) {
                    throw new InvalidOperationException("Transport layer not available.");
                }
                _client.ReadHoldingRegisters(startAddress, numRegisters, values, context);
            }

            public void WriteMultipleRegisters(ushort startAddress, ushort numRegisters, ushort[] values, ICommunicationsContext context) {
                if (_client is null) {
                    throw new InvalidOperationException("Transport layer not available.");
                }
                _client.WriteMultipleRegisters(startAddress, numRegisters, values, context);
            }
        
            public void WriteSingleRegister(ushort startAddress, ushort value, ICommunicationsContext context) {
                if (_client is null) {
                    throw new InvalidOperationException("Transport layer not available.");
                }
                _client.WriteSingleRegister(startAddress, value, context);
            }
        }

        /// <summary>
        /// Number of 16-bit Modbus registers one value of the type occupies. 8- and 16-bit types
        /// take one register, 32-bit integers and REAL32 take two, and 64-bit types take four; for
        /// example, a UINT64 read spans 4 registers. Any other type throws NotSupportedException
        /// with a localized message.
        /// </summary>
        public static ushort ModbusDataSize(paramDataType_t type)
        {
            switch (type)
            {
                case paramDataType_t.UINT8:
                case paramDataType_t.UINTBITFIELD8:
                    return 1;
                case paramDataType_t.INT8:
                    return 1;
                case paramDataType_t.INT16:
                    return 1;
                case paramDataType_t.UINT16:
                    return 1;
                case paramDataType_t.INT32:
                    return 2;
                case paramDataType_t.UINT32:
                    return 2;
                case paramDataType_t.REAL32:
                    return 2;
                case paramDataType_t.INT64:
                    return 4;
                case paramDataType_t.UINT64:
                    return 4;
                default:
                    throw new NotSupportedException(string.Format(Localizable.StrDataType_0_IsNotSupported_, type.ToString()));
            }
        }

        /// <summary>
        /// Turns a value's text into the registers to write: it parses the text as the CLR type
        /// matching dataType and lets Encoder split the result. Parse uses the current culture and
        /// throws FormatException or OverflowException on bad text; for example, "300" for UINT8
        /// overflows byte. Unsupported types throw NotSupportedException.
        /// </summary>
        public ushort [] ModbusDataOutput(paramDataType_t dataType, string value) {

            switch (dataType)
            {
                case paramDataType_t.UINT8:
                case paramDataType_t.UINTBITFIELD8:
                    return Encoder.GetRegisterValues(byte.Parse(value));
                case paramDataType_t.INT8:
                    return Encoder.GetRegisterValues(sbyte.Parse(value));
                case paramDataType_t.INT16:
                    return Encoder.GetRegisterValues(short.Parse(value));
                case paramDataType_t.UINT16:
                    return Encoder.GetRegisterValues(ushort.Parse(value));
                case paramDataType_t.INT32:
                    return Encoder.GetRegisterValues(int.Parse(value));
                case paramDataType_t.UINT32:
                    return Encoder.GetRegisterValues(uint.Parse(value));
                case paramDataType_t.REAL32:
                    return Encoder.GetRegisterValues(float.Parse(value));
                case paramDataType_t.INT64:
                    return Encoder.GetRegisterValues(long.Parse(value));
                case paramDataType_t.UINT64:
                    return Encoder.GetRegisterValues(ulong.Parse(value));
                default:
                    throw new NotSupportedException(string.Format(Localizable.StrDataType_0_IsNotSupported_, dataType.ToString()));
            }
        }

        /// <summary>
        /// Decodes one value of dataType starting at register offset with the matching Encoder
        /// reader, then formats it with ToString in the current culture.
        /// </summary>
        private string ModbusDataInput(ushort [] values, int offset, paramDataType_t dataType)
        {
            switch (dataType)
            {
                case paramDataType_t.UINT8:
                case paramDataType_t.UINTBITFIELD8:
                    return Encoder.ToUInt8(values, offset).ToString();
                case paramDataType_t.INT8:
                    return Encoder.ToInt8(values, offset).ToString();
                case paramDataType_t.INT16:
                    return Encoder.ToInt16(values, offset).ToString();
                case paramDataType_t.UINT16:
                    return Encoder.ToUInt16(values, offset).ToString();
                case paramDataType_t.INT32:
                    return Encoder.ToInt32(values, offset).ToString();
                case paramDataType_t.UINT32:
                    return Encoder.ToUInt32(values, offset).ToString();
                case paramDataType_t.REAL32:
                    return Encoder.ToSingle(values, offset).ToString();
                case paramDataType_t.INT64:
                    return Encoder.ToInt64(values, offset).ToString();
                case paramDataType_t.UINT64:
                    return Encoder.ToUInt64(values, offset).ToString();

                default:
                    throw new NotSupportedException(string.Format(Localizable.StrDataType_0_IsNotSupported_, dataType));
            }
        }


        /// <summary>
        /// A scalar is decoded from register 0. An array is decoded in strides of ModbusDataSize,
        /// and the values are joined with single spaces, which the block LowLevelMultipleRead
        /// splits apart again. Example: 4 registers of INT32 decode at offsets 0 and 2 into two
        /// space-separated numbers.
        /// </summary>
        public string ModbusDataInput(ushort[] values, paramDataType_t dataType, bool isArray)
        {
            if (!isArray)
            {
                return ModbusDataInput(values, 0, dataType);
            }
            else
            {
                int len = ModbusDataSize(dataType);
                // Initial capacity only; the builder grows as values are appended.
                StringBuilder sb = new StringBuilder(values.Length / len);
                bool first = true;
                for (int i = 0; i < values.Length; i += len)
                {
                    if (!first)
                    {
                        sb.Append(' ');
                    }
                    first = false;
                    sb.Append(ModbusDataInput(values, i, dataType));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Reads numRegisters holding registers starting at address under read priority and decodes
        /// them with ModbusDataInput. The channel is held only around the client call and is
        /// released in finally, also when the read throws. Address and count are narrowed to ushort
        /// for the request.
        /// </summary>
        protected virtual string LowLevelRead(uint address, uint numRegisters, paramDataType_t dataType, bool isArray, ICommunicationsContext context)
        {
            if (!IsMediumAvailable)
                throw new ApplicationException(DrivesLib.Properties.Localizable.StrCanNotReadObjectInThisNetworkState);

            // Zero-filled buffer. When _gateway is null no request is sent, and these zeros are
            // what gets decoded.
            ushort [] tmp = new ushort[numRegisters];
            if (_gateway != null)
            {
                this.AcquireTcpChannel(context, false);
                try
                {
                    using (_readTracker.BeginUpdateValue())
                    {
                        _client.ReadHoldingRegisters((ushort)address, (ushort)numRegisters, tmp, context);
                    }
                }
                finally
                {
                    ReleaseTcpChannel();
                }
            }

            return ModbusDataInput(tmp, dataType, isArray);
        }

        /// <summary>
        /// Reads each item separately through LowLevelRead. A failing item gets string.Empty and
        /// its exception message in errors[i], so the caller must size errors to address.Length.
        /// Only the medium check before the loop throws out of this method.
        /// </summary>
        protected virtual string[] LowLevelMultipleRead(
            uint[] address,
            uint[] numRegisters,
            paramDataType_t[] dataTypes,
            string[] errors,
            ICommunicationsContext context)
        {
            if (!IsMediumAvailable)
                throw new ApplicationException(DrivesLib.Properties.Localizable.StrCanNotReadObjectsInThisNetworkState);

            string[] retVal = new string[address.Length];
            for (int i = 0; i < address.Length; ++i)
            {
                try
                {
                    retVal[i] = LowLevelRead((ushort)address[i], numRegisters[i], dataTypes[i], false, context);
                    // The exception thrown for cancellation is caught below like any read error,
                    // so the item is marked failed with an empty value and the loop goes on to the
                    // remaining items.
                    context.CheckForCancelAndThrow();
                }
                catch (Exception ex)
                {
                    errors[i] = ex.Message;
                    retVal[i] = string.Empty;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads a contiguous block as an array and splits the space-separated text into one string
        /// per value. A count other than numValues only sets error; the split values are still
        /// returned, even if there are fewer or more of them. Example: address 100, 3 registers,
        /// UINT16, numValues 3 gives one request and three strings.
        /// </summary>
        protected virtual string [] LowLevelMultipleRead(
            uint address,
            uint numRegisters,
            uint numValues,
            paramDataType_t dataType,
            out string error,
            ICommunicationsContext context)
        {
            error = string.Empty;

            if (!IsMediumAvailable)
                throw new ApplicationException(DrivesLib.Properties.Localizable.StrCanNotReadObjectsInThisNetworkState);

            string [] retVal = LowLevelRead((ushort)address, numRegisters, dataType, true, context).Split(new char[] { ' ' });
            if (retVal.Length != numValues)
            {
                error = Localizable.StrUnexpectedNumberOfValuesReturnedByDevice_;
            }
            return retVal;
        }

        /// <summary>
        /// Writes each item through LowLevelWrite in turn. result[i] is true on success; otherwise
        /// it is false and errors[i] holds the message. A failure does not stop the loop, and
        /// earlier writes are not undone.
        /// </summary>
        protected virtual bool[] LowLevelMultipleWrite(
            uint[] address,
            ushort[][] values,
            string[] errors,
            ICommunicationsContext context)
        {
            if (!IsMediumAvailable)
                throw new ApplicationException(DrivesLib.Properties.Localizable.StrCanNotWriteObjectInThisNetworkState);

            bool [] retVal = new bool[address.Length];
            for (uint i = 0; i < address.Length; ++i)
            {
                try
                {
                    this.LowLevelWrite(address[i], values[i], context);
                    retVal[i] = true;
                }
                catch (Exception ex)
                {
                    retVal[i] = false;
                    errors[i] = ex.Message;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Writes values to consecutive registers from address under write priority, which makes
        /// waiting readers yield. One register is sent as a single-register write. More registers
        /// go out as one multi-register request when UseMultiWriteForAddress allows it, or
        /// otherwise as one single-register request each. Example: an INT32 at 200 without
        /// MultipleWrite sends values[0] to 200 and values[1] to 201 in two requests.
        /// </summary>
        protected virtual void LowLevelWrite(uint address, ushort [] values, ICommunicationsContext context)
        {
            if (!IsMediumAvailable)
                throw new ApplicationException(DrivesLib.Properties.Localizable.StrCanNotWriteObjectsInThisNetworkState);

            AcquireTcpChannel(context, true);
            try
            {
                using (_writeTracker.BeginUpdateValue())
                {
                    if (values.Length == 1)
                    {
                        _client.WriteSingleRegister((ushort)address, values[0], context);
                    }
                    else if (UseMultiWriteForAddress(address))
                    {
                        _client.WriteMultipleRegisters((ushort)address, (ushort)values.Length, values, context);
                    }
                    else
                    {
                        for (uint i = 0; i < values.Length; i++)
                        {
                            _client.WriteSingleRegister((ushort)(address + i), values[i], context);
                        }
                    }
                }
            }
            finally
            {
                ReleaseTcpChannel();
            }
        }

        #region IDataLink methods

        /// <summary>
        /// Reads one parameter and updates its value. State is Invalid during the read, becomes OK
        /// with the new RawValue on a non-blank result, and becomes Unknown with an error raised on
        /// a blank result or a failure. Failures are rethrown wrapped with the display name,
        /// address and register count. A null pn or missing Modbus configuration throws before any
        /// state changes.
        /// </summary>
        public void ReadObjectValue(DriveValue pn, ICommunicationsContext context)
        {
            if (pn == null)
            {
                throw new ArgumentNullException("Parameter");
            }

            if (pn.Info.modbusAddressInfo == null)
            {
                throw new ApplicationException(string.Format(DrivesLib.Properties.Localizable.StrMissingModbusConfigurationFor_0_, pn.DisplayName));
            }


            // The register index is narrowed to ushort before reading.
            ushort address = (ushort)pn.Info.modbusAddressInfo.index;
            ushort numRegisters = ModbusDataSize(pn.Info.dataType);            
            
            try
            {
                pn.Value.State = ValueState.Invalid;
                string value = this.LowLevelRead(address, numRegisters, pn.Info.dataType, false, context);
                if (_readTracker != null)
                {
                    _readTracker.Timestamp();
                }

                if (!String.IsNullOrWhiteSpace(value))
                {
                    pn.Value.RawValue = value;
                    pn.Value.State = ValueState.OK;
                }
                else
                {
                    // A blank result counts as a failed read but is not thrown.
                    pn.RaiseError(DrivesLib.Properties.Localizable.StrFailedToReadValueFromDrive);
                    pn.Value.State = ValueState.Unknown;
                }
            }
            catch (Exception ex)
            {
                pn.RaiseError(ex.Message);
                pn.Value.State = ValueState.Unknown;

                throw new Exception(string.Format(DrivesLib.Properties.Localizable.StrFailedToRead_0_0x_1_2_FromDrive, pn.DisplayName, address, numRegisters), ex);
            }
        }

        /// <summary>
        /// Reads a set of parameters either as one block request or item by item, and reports each
        /// outcome on its DriveValue instead of throwing read errors. The block path needs every
        /// item to have the same one-register type at consecutive addresses in enumeration order,
        /// with at most MaxBatchReadCount items. Example: UINT16 values at 100, 101 and 102 become
        /// one 3-register read at 100, while indices 100 and 102, or an INT32 item, fall back to
        /// separate reads. An empty sequence throws from First().
        /// </summary>
        public void ReadMultipleValues(
            IEnumerable<DriveValue> pn, 
            ICommunicationsContext context)
        {

            {
                // check consecutive addresses
                int cnt = (int)pn.First().Info.modbusAddressInfo.index;
                paramDataType_t dataType = pn.First().Info.dataType;
                bool fullsequence = false;
                int size = ModbusDataSize(dataType);
                // Batching is tried only for one-register types. The first item is measured from
                // one register before itself, and each later item must be exactly one register
                // after the previous one and of the same type.
                if (size == 1) 
                {
                    // Starting the chain one register before the first item lets the first check
                    // pass: a first index of 100 gives cnt 99 and delta 1.
                    fullsequence = true;
                    cnt -= size;
                    foreach (var i in pn) {
                        if (i.Info.modbusAddressInfo == null)
                        {
                            throw new ApplicationException(string.Format(DrivesLib.Properties.Localizable.StrMissingModbusConfigurationFor_0_, i.DisplayName));
                        }
                        int delta = (int)i.Info.modbusAddressInfo.index - cnt;
                        if (delta != size) {
                            fullsequence = false;
                            break;
                        } else if (i.Info.dataType != dataType) {
                            fullsequence = false;
                            break;
                        }
                        cnt = (int)i.Info.modbusAddressInfo.index;
                        dataType = i.Info.dataType;
                    }
                } else {
                    // Types wider than one register are never batched; this loop only validates
                    // configuration so that a missing entry throws before any state changes.
                    foreach (var i in pn)
                    {
                        if (i.Info.modbusAddressInfo == null)
                        {
                            throw new ApplicationException(string.Format(DrivesLib.Properties.Localizable.StrMissingModbusConfigurationFor_0_, i.DisplayName));
                        }
                    }
                }

                // pn is enumerated several times below, so it has to yield the same items in the
                // same order each time.
                uint recordCnt = (uint)pn.Count();                
                // Now call the multiple-value reader.
                if ((fullsequence) && (recordCnt <= MaxBatchReadCount))
                {                
                    uint firstAddr = pn.First().Info.modbusAddressInfo.index;
                    // The register count equals the item count because every item on this path
                    // takes exactly one register.
                    uint regCount = (uint)(recordCnt * size);
                    string error = string.Empty;
                    paramDataType_t dtEntry = dataType;
                    int paramCont = 0;

                    foreach (DriveValue dvEntry in pn)
                    {
                        // Every item is marked Invalid before the request, so an item not later
                        // set to OK shows the failed read.
                        dvEntry.Value.State = ValueState.Invalid;
                    }
                    
                    try
                    {
                        var values = this.LowLevelMultipleRead(firstAddr, regCount, recordCnt, dtEntry, out error, context);
                        if (_readTracker != null)
                        {
                            _readTracker.Timestamp();
                        }

                        paramCont = 0;
                        foreach (var dvEntry in pn)
                        {
                            try
                            {
                                // When the device returns fewer values than items, indexing past
                                // the end throws and the catch below marks only that item Unknown.
                                // Example: two values for three items makes the third item fail on
                                // its own.
                                if (values != null && !String.IsNullOrWhiteSpace(values[paramCont]))
                                {
                                    dvEntry.Value.RawValue = values[paramCont];
                                    dvEntry.Value.State = ValueState.OK;
                                }
                                else
                                {
                                    // The count-mismatch message from the block read is preferred
                                    // over the generic read-failure message.
                                    if (!String.IsNullOrEmpty(error))
                                    {
                                        dvEntry.RaiseError(error);
                                    }
                                    else
                                    {
                                        dvEntry.RaiseError(DrivesLib.Properties.Localizable.StrFailedToReadValueFromDrive);
                                    }
                                    dvEntry.Value.State = ValueState.Unknown;
                                }
                            }
                            catch (Exception ex)
                            {
                                dvEntry.RaiseError(ex.Message);
                                dvEntry.Value.State = ValueState.Unknown;
                            }
                            paramCont++;
                        }
                    }
                    catch (Exception oEx)
                    {
                        // A failure of the whole request, including the medium check, marks every
                        // item Unknown with the same message and is not rethrown.
                        foreach(var dvEntry in pn)
                        {
                            dvEntry.RaiseError(oEx.Message);
                            dvEntry.Value.State = ValueState.Unknown;
                        }
                    }
                }
                else
                {
                    uint[] addresses = new uint[recordCnt];
                    uint[] numRegisters = new uint[recordCnt];
                    string[] errors = new string[recordCnt];
                    paramDataType_t[] datatypes = new paramDataType_t[recordCnt];
                    // Materialized once so that both loops walk the same items in the same order
                    // as the parallel arrays.
                    var entries = pn as DriveValue[] ?? pn.ToArray();
                    int j = 0;
                    foreach (var pnEntry in entries)
                    {
                        uint address = pnEntry.Info.modbusAddressInfo.index;
                        ushort numReg = ModbusDataSize(pnEntry.Info.dataType);
                        paramDataType_t dataTypeEntry = pnEntry.Info.dataType;

                        addresses[j] = address;
                        numRegisters[j] = numReg;
                        datatypes[j] = dataTypeEntry;

                        j++;

                        pnEntry.Value.State = ValueState.Invalid;
                    }

                    try
                    {
                        var values = this.LowLevelMultipleRead(addresses, numRegisters, datatypes, errors, context);
                        if (_readTracker != null)
                        {
                            _readTracker.Timestamp();
                        }

                        j = 0;
                        foreach (var pnEntry in entries)
                        {
                            try
                            {
                                if (values != null && !String.IsNullOrWhiteSpace(values[j]))
                                {
                                    pnEntry.Value.RawValue = values[j];
                                    pnEntry.Value.State = ValueState.OK;
                                }
                                else
                                {
                                    if (!String.IsNullOrEmpty(errors[j]))
                                    {
                                        pnEntry.RaiseError(errors[j]);
                                    }
                                    else
                                    {
                                        pnEntry.RaiseError(DrivesLib.Properties.Localizable.StrFailedToReadValueFromDrive);
                                    }
                                    pnEntry.Value.State = ValueState.Unknown;
                                }
                            }
                            catch (Exception ex)
                            {
                                pnEntry.RaiseError(ex.Message);
                                pnEntry.Value.State = ValueState.Unknown;
                            }

                            j++;
                        }
                    }
                    catch (Exception ex)
                    {
                        foreach (var pnEntry in entries)
                        {
                            pnEntry.RaiseError(ex.Message);
                            pnEntry.Value.State = ValueState.Unknown;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Under the link lock, either queues the values into the active deferral scope and
        /// returns, or writes them now. DeferredWriteRequestQueue uses the same lock, so a write
        /// cannot fall between a flush emptying the queue and the scope being removed.
        /// </summary>
        public void WriteMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext context)
        {  
            lock(this) {
                if (DeferredWrite(pn)) {
                    return;
                }
                WriteMultipleValuesCore(pn, context);
            }
        }

        /// <summary>
        /// Converts each value's display text into registers, writes the items one by one, then
        /// raises errors on failed items and sets State OK on written ones; a failed write leaves
        /// State unchanged. Missing Modbus configuration throws ApplicationException from the first
        /// loop before anything is written. All other errors are reported per item and not
        /// rethrown.
        /// </summary>
        internal void WriteMultipleValuesCore(IEnumerable<DriveValue> pn, ICommunicationsContext context)
        {

            int entries = pn.Count();

            uint[] address = new uint[entries];
            ushort[][] values = new ushort[entries][];
            string[] errors = new string[entries];

            int j = 0;
            foreach (var pnEntry in pn)
            {
                // Empty Tag causes a unhandled ApplicationException
                if (pnEntry.Info.modbusAddressInfo == null)
                {
                    // Modbus-TCP not Supported
                    throw new ApplicationException(string.Format(DrivesLib.Properties.Localizable.StrMissingModbusConfigurationFor_0_, pnEntry.DisplayName));
                }

                try
                {
                    uint tmpAddr = pnEntry.Info.modbusAddressInfo.index;
                    ushort[] tmpValues = this.ModbusDataOutput(pnEntry.Info.dataType, pnEntry.Value.Formatter.ParseValue(pnEntry.Value.DisplayValue));

                    address[j] = tmpAddr;
                    values[j] = tmpValues;
                }
                catch (Exception ex)
                {
                    // This item's address slot stays 0 and its values slot stays null, so its
                    // write attempt also fails and the item gets a second error from the write
                    // pass.
                    pnEntry.RaiseError(ex.Message);
                }
                j++;
            }

            try
            {
                // One write timestamp covers the whole batch.
                bool[] writeOk = this.LowLevelMultipleWrite(address, values, errors, context);
                if (_writeTracker != null)
                {
                    _writeTracker.Timestamp();
                }

                j = 0;
                foreach (var pnEntry in pn)
                {
                    if (!writeOk[j])
                    {
                        if (!String.IsNullOrEmpty(errors[j]))
                        {
                            pnEntry.RaiseError(errors[j]);
                        }
                        else
                        {
                            pnEntry.RaiseError(DrivesLib.Properties.Localizable.StrFailedToWriteValueToDrive);
                        }
                    }
                    else
                    {
                        pnEntry.Value.State = ValueState.OK;
                    }
                    j++;
                }
            }
            catch (Exception ex)
            {
                // A failure of the whole batch, such as an unavailable medium, raises the same
                // message on every item.
                foreach (var pnEntry in pn)
                {
                    pnEntry.RaiseError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same locking and deferral as WriteMultipleValues, for a single value. When the write is
        /// deferred, nothing reaches the device until the scope is disposed.
        /// </summary>
        public void WriteObjectValue(DriveValue pn, ICommunicationsContext context)
        {
            lock(this) {
                if(DeferredWrite(pn)) {
                    return;
                }
                WriteObjectValueCore(pn, context);
            }
        }

        /// <summary>
        /// Writes one value immediately without deferral; the deferred-queue replay calls it as
        /// well. Conversion errors from ModbusDataOutput propagate unwrapped and leave the value
        /// untouched. Write failures raise the error on pn and are rethrown wrapped with the name,
        /// address and register count. Success sets State OK.
        /// </summary>
        internal void WriteObjectValueCore(DriveValue pn, ICommunicationsContext context)
        {
            if (((IDriveParamValueInfo)pn.Value).Info.modbusAddressInfo == null)
            {
                // Modbus-TCP not Supported
                throw new ApplicationException(string.Format(DrivesLib.Properties.Localizable.StrMissingModbusConfigurationFor_0_, pn.DisplayName));
            }

            uint address = ((IDriveParamValueInfo)pn.Value).Info.modbusAddressInfo.index;
            ushort[] values = this.ModbusDataOutput(((IDriveParamValueInfo)pn.Value).Info.dataType, pn.Value.Formatter.ParseValue(pn.Value.DisplayValue));

            try
            {
                this.LowLevelWrite(address, values, context);
                pn.Value.State = ValueState.OK;
                if (_writeTracker != null)
                {
                    _writeTracker.Timestamp();
                }
            }
            catch (Exception ex)
            {
                pn.RaiseError(ex.Message);

                throw new Exception(string.Format(DrivesLib.Properties.Localizable.StrFailedToWrite_0_0x_1_2_ToDrive, pn.DisplayName, address, values.Length), ex);
            }
        }

        /// <summary>
        /// True only when the value, its Info and its Modbus address info all exist.
        /// </summary>
        public bool IsObjectSupported(DriveValue pn)
        {
            return pn != null && pn.Value != null && ((IDriveParamValueInfo)pn.Value).Info != null && IsObjectSupported(((IDriveParamValueInfo)pn.Value).Info);
        }
        
        public bool IsObjectSupported(deviceParameter_t pn)
        {
            return (pn != null) && (pn.modbusAddressInfo != null);            
        }

        /// <summary>
        /// Builds the location of a value: "slot" is always "0", "node_addres" holds the link
        /// address, and "index" holds the register index when pn is given. A pn without Modbus
        /// configuration throws ApplicationException.
        /// </summary>
        public IDictionary<string, string> GetObjectAddressInfo(DriveValue pn = null)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            ret.Add("slot", "0");
            ret.Add("node_addres", _address.ToString());
            
            if (pn != null)
            {                
                if (((IDriveParamValueInfo)pn.Value).Info.modbusAddressInfo == null)
                {
                    // Modbus-TCP not Supported
                    throw new ApplicationException(string.Format(DrivesLib.Properties.Localizable.StrMissingModbusConfigurationFor_0_, pn.DisplayName));
                }

                ret.Add("index", ((IDriveParamValueInfo)pn.Value).Info.modbusAddressInfo.index.ToString());               
            }
            return ret;
        }
        #endregion


        #region IDataLink buffered access support ('Defer', 'DeferWriteRequests')

        /// <summary>
        /// Queues the value into the active scope, if there is one, and returns true so the caller
        /// skips the immediate write. Callers hold the link lock.
        /// </summary>
        private bool DeferredWrite(DriveValue value)
        {
            if (_deferredWriteRequests != null)
            {
                _deferredWriteRequests.Push(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queues every value and returns true without writing any of them while a scope is active.
        /// </summary>
        private bool DeferredWrite(IEnumerable<DriveValue> values)
        {
            if (_deferredWriteRequests != null)
            {
                foreach (DriveValue value in values) {
                    _deferredWriteRequests.Push(value);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens a deferral scope. Until the returned object is disposed, WriteObjectValue and
        /// WriteMultipleValues only queue, and disposing replays the queued writes in order.
        /// </summary>
        public IDisposable DeferWriteRequests()
        {
            return new DeferredWriteRequestQueue(this);
        }

        private class DeferredWriteRequestQueue : IDisposable
        {
            private ModbusGatewayDataLink _dataLink;
            private DeferredWriteRequestQueue _oldValue;
            /// <summary>
            /// Pairs each DriveValue with its display text at push time. The same object may be
            /// pushed again or edited before the flush, and the replay restores that text before
            /// writing, so each queued write sends the value it had when requested.
            /// </summary>
            private Queue<Tuple<DriveValue, String>> _queue = new Queue<Tuple<DriveValue, String>>();

            public DeferredWriteRequestQueue(ModbusGatewayDataLink dataLink)
            {
                // Installing under the link lock keeps this from interleaving with another scope's
                // flush that is restoring the previous value.
                lock(dataLink)
                {
                    _dataLink = dataLink;
                    _oldValue = _dataLink._deferredWriteRequests; // pushed onto a stack
                    _dataLink._deferredWriteRequests = this;
                }
            }

            public void Push(DriveValue request) {
                _queue.Enqueue(Tuple.Create(request, request.Value?.DisplayValue));
            }

            /// <summary>
            /// Runs once. It replays the queue in a cancelable operation and then makes sure the
            /// previous scope is active again.
            /// </summary>
            public void Dispose()
            {
                if (_dataLink != null)
                {
                    // restore original state and process stored requests
                    ModbusGatewayDataLink dataLink = _dataLink;
                    // Clearing _dataLink first makes a second Dispose a no-op.
                    _dataLink = null;
                    bool needsRestore = true;
                    try
                    {
                        // process deferment in a separate thread independent of the user feedback
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                            (oc) =>
                            {
                                // The loop continues while requests remained after the last
                                // dequeue.
                                int count = 0;
                                do
                                {
                                    // Cancelling stops the replay; requests still queued are not
                                    // written.
                                    if (oc.Cancel)
                                    {
                                        break;
                                    }
                                    Tuple<DriveValue, String> request = null;
                                    lock(dataLink)
                                    {
                                        // Dequeuing and, once the queue is empty, restoring the
                                        // previous scope happen in the same lock. Writes that
                                        // arrive during the flush are therefore still pushed here
                                        // and picked up by this loop, and none are queued after
                                        // this scope is detached.
                                        if(_queue.Count > 0) {
                                            request = _queue.Dequeue();
                                            count = _queue.Count;
                                            if(count == 0) {
                                                needsRestore = false;
                                                dataLink._deferredWriteRequests = _oldValue;
                                            }
                                        }
                                        if(request != null && request.Item1 != null) {
                                            try {
                                                if(request.Item1.Value != null) {
                                                    request.Item1.Value.DisplayValue = request.Item2;
                                                }
                                                // The write runs while the link lock is held, so
                                                // other writers wait for it. A failure is logged as
                                                // a warning and the replay goes on to the next
                                                // request.
                                                dataLink.WriteObjectValueCore(request.Item1, oc);
                                            } catch(Exception ex) {
                                                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
                                            }
                                        }
                                    }

                                } while (count > 0);
                            },
                            new SimpleCommunicationsContext(), 500
                        );
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
                    }
                    finally
                    {
                        // Restores the previous scope when the worker did not: for example, when
                        // the queue was empty from the start, the replay was cancelled, or
                        // ExecuteInThread threw.
                        lock(dataLink)
                        {
                            if (needsRestore)
                            {
                                dataLink._deferredWriteRequests = _oldValue;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
