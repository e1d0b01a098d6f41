/*
 * Connects drive parameters (DriveValue) to one EtherCAT node behind a PCEcatRemoteDeviceGateway,
 * reading and writing them as CoE SDO objects through WinECAT. Each value's CANopen index,
 * sub-index and data type select the object. Values travel as strings, and the Coe* helpers
 * convert them to and from byte buffers. The public read and write methods build parallel address
 * arrays and call the LowLevel* methods, which take the gateway's SDO channel for each object,
 * then set each value's State and errors. Writes can be parked in a DeferredWriteRequestQueue and
 * flushed on a worker thread when it is disposed, and Suspend makes the link report its medium as
 * unavailable until the returned handle is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.CO;
using Jalvador.DrivesLib.Models;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using BellaDex.WinECAT;
using DrivesLocalizable = Jalvador.DrivesLib.Properties.Localizable;

namespace Jalvador.RemoteDeviceLib.Models.PCEcat
{
    #region IDataLink Class Implementation
    /// <summary>
    /// Implements IDataLink for a single node address, registering with the gateway on construction
    /// and unregistering on Dispose. The instance itself is the lock that guards
    /// _deferredWriteRequests.
    /// </summary>
    internal class PCEcatGatewayDataLink : IDataLink
    {
        /// <summary>
        /// Handle returned by Suspend: it sets _isSuspended on construction and puts back the
        /// previous flag on Dispose, so nested suspensions unwind correctly; an inner Suspender
        /// created while already suspended restores true, not false.
        /// </summary>
        private class Suspender : IDisposable
        {
            private Boolean                _oldState;
            private PCEcatGatewayDataLink _link;
           
            public Suspender(PCEcatGatewayDataLink link)
            {
                _oldState = link._isSuspended;
                link._isSuspended = true;
                _link = link;
            }

            #region IDisposable Members

            public void Dispose()
            {
                // Clearing _link makes a second Dispose a no-op, so it cannot overwrite a flag set
                // by a later Suspender.
                if (_link != null)
                {
                    _link._isSuspended = _oldState;
                    _link          = null;
                }
            }

            #endregion
        }

        #region IDataLink Members

        /// <summary>
        /// Unregisters before dropping the gateway reference; afterwards IsMediumAvailable is false
        /// because _gateway is null. The trackers are nulled too, which is why the Timestamp calls
        /// elsewhere use the ?. operator.
        /// </summary>
        public void Dispose()
        {
            if (_gateway != null)
            {
                _gateway.UnregisterDataLink(this);
                _gateway = null;
            }
            if(_readTracker != null)
            {
                _readTracker.Dispose();
                _readTracker = null;
            }
            if (_writeTracker != null)
            {
                _writeTracker.Dispose();
                _writeTracker = null;
            }
        }

        /// <summary>
        /// While the returned handle is alive, IsMediumAvailable is false, so every LowLevel* call
        /// throws before touching the bus.
        /// </summary>
        public IDisposable Suspend()
        {
            return new Suspender(this);
        }
        #endregion

        /// <summary>
        /// Collects writes made while it is the link's active queue and replays them in arrival
        /// order on Dispose. Queues stack: each remembers the one it replaced in _oldValue and
        /// reinstates it once drained.
        /// </summary>
        private class DeferredWriteRequestQueue : IDisposable
        {
            private PCEcatGatewayDataLink _dataLink;
            private DeferredWriteRequestQueue _oldValue;
            private Queue<Tuple<DriveValue, String>> _queue = new Queue<Tuple<DriveValue, String>>();

            public DeferredWriteRequestQueue(PCEcatGatewayDataLink dataLink)
            {
                // Installing under the link's lock pairs with DeferredWrite, which locks the same
                // object, so a concurrent write sees either the previous queue or this one, never
                // a half-installed state.
                lock (dataLink)
                {
                    _dataLink                         = dataLink;
                    _oldValue                         = _dataLink._deferredWriteRequests;
                    _dataLink._deferredWriteRequests  = this;
                }
            }

            /// <summary>
            /// Callers hold the link's lock (DeferredWrite), so Enqueue does not race the drain
            /// loop, which dequeues under the same lock.
            /// </summary>
            public void Push(DriveValue request)
            {
                // Remember the value of the display field as it will be overridden
                // when storing the value.
                _queue.Enqueue(Tuple.Create(request, request.Value?.DisplayValue));
            }

            /// <summary>
            /// Drains on a worker thread via CancelableOperation.ExecuteInThread, using the
            /// operation context oc as the communications context for each write. Items go through
            /// WriteObjectValueCore rather than WriteObjectValue, so they are sent to the drive
            /// instead of being queued again.
            /// </summary>
            public void Dispose()
            {
                if (_dataLink != null)
                {
                    // Nulling _dataLink first makes a second Dispose do nothing.
                    var dataLink = _dataLink;
                    _dataLink    = null;

                    bool needsRestore = true;

                    try
                    {
                        CancelableOperation.ExecuteInThread(oc =>
                            {
                                int remainingItemCount = 0;

                                // Writes pushed while draining still land in this queue, because
                                // it stays active until the last dequeue, and remainingItemCount
                                // counts them so the loop keeps going. With an empty queue the
                                // body runs once, finds nothing and exits, leaving the restore to
                                // the finally block.
                                do
                                {
                                    // On cancellation the loop stops and items still queued are
                                    // not written; the finally block reinstates the previous
                                    // queue.
                                    if (oc.Cancel)
                                        break;

                                    Tuple<DriveValue, String> tuple = null;

                                    lock (dataLink)
                                    {
                                        if (_queue.Count > 0)
                                        {
                                            tuple = _queue.Dequeue();
                                            remainingItemCount = _queue.Count;

                                            // Restoring in the same locked step as the last
                                            // dequeue means a write arriving right after goes to
                                            // the previous target instead of into a queue whose
                                            // drain has already finished.
                                            if (remainingItemCount == 0)
                                            {
                                                needsRestore = false;
                                                dataLink._deferredWriteRequests = _oldValue;
                                            }
                                        }
                                    }

                                    if (tuple != null && tuple.Item1 != null)
                                    {
                                        try
                                        {
                                            // Puts back the display text captured by Push, since
                                            // WriteObjectValueCore parses DisplayValue and storing
                                            // a later value may have replaced it.
                                            if (tuple.Item1.Value != null)
                                            {
                                                tuple.Item1.Value.DisplayValue = tuple.Item2;
                                            }

                                            dataLink.WriteObjectValueCore(tuple.Item1, oc);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failing item is logged and skipped so later items
                                            // are still written.
                                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                        }
                                    }
                                } while (remainingItemCount > 0);

                            }, new SimpleCommunicationsContext(), 500);
                    }
                    catch (Exception ex)
                    {
                        // Failures of the worker itself are logged rather than thrown, so Dispose
                        // does not raise.
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                    finally
                    {
                        lock (dataLink)
                        {
                            // needsRestore is still true when the queue was empty, the loop was
                            // cancelled or the worker failed before the last dequeue; in those
                            // cases the previous queue is reinstated here.
                            if (needsRestore)
                            {
                                dataLink._deferredWriteRequests = _oldValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared by CoeDataOutput and CoeDataInput, so string objects are UTF-8 in both
        /// directions.
        /// </summary>
        Encoding _encoding = new UTF8Encoding();

        #region Precondition Checks
        public bool IsMediumAvailable
        {
            get
            {
                // False after Dispose (no gateway), when the gateway reports no medium, or while a
                // Suspend handle is alive; the LowLevel* methods check it both before and after
                // taking the SDO channel.
                return _gateway != null && _gateway.IsMediumAvailable && _isSuspended == false;
            }
        }

        public string ConnectionInfo { get { return _gateway.Configuration; } }

        #endregion

        #region Property
        /// <summary>
        /// Fixed batch size reported to callers; ReadMultipleValues does not itself split its input
        /// by this value.
        /// </summary>
        public uint MaxBatchReadCount { get { return 25; } }
        public PCEcatGatewayDataLink(uint address, PCEcatRemoteDeviceGateway gateway)
        {
            _address    = address;
            _gateway    = gateway;
            // Tracker names include the node address so read and write statistics of different
            // nodes can be told apart.
            _readTracker  = new PerformanceTrackerWithHistory(String.Format(Localizable.StrSlot0_Pos_0_ReadOperations, _address));
            _writeTracker = new PerformanceTrackerWithHistory(String.Format(Localizable.StrSlot0_Pos_0_WriteOperations, _address));

            // Registration comes last, after every field the gateway might use is set.
            _gateway.RegisterDataLink(this);
        }
        #endregion

        #region Interface IDataLink
        public IDisposable AcquireTransportLayer()
        {
            // Exclusive transport use is expressed as a suspension: normal reads and writes fail
            // until the returned handle is disposed.
            return Suspend();
        }
        /// <summary> Converts a drive data type to corresponding CoE Data Type</summary>
        /// <param name="type"> Data type to be converted</param>
        /// <returns>Corresponding CoE data type</returns>
        public static DataType DriveDataTypeToCoE(paramDataType_t type)
        {
            // Any drive type not listed, strings included, falls back to NMCY_VISIBLE_STRING,
            // which CoeDataLength sizes at 32 bytes for reads.
            switch (type)
            {
                case paramDataType_t.DT_BOOL:
                    return DataType.NMCY_BOOLEAN;
                case paramDataType_t.DT_SBYTE:
                    return DataType.NMCY_BYTE;
                case paramDataType_t.DT_INT8:
                    return DataType.NMCY_INT8;
                case paramDataType_t.DT_INT16:
                    return DataType.NMCY_INT16;
                case paramDataType_t.DT_UINT16:
                    return DataType.NMCY_UINT16;
                case paramDataType_t.DT_INT32:
                    return DataType.NMCY_INT32;
                case paramDataType_t.DT_UINT32:
                    return DataType.NMCY_UINT32;
                case paramDataType_t.DT_INT64:
                    return DataType.NMCY_INT64;
                case paramDataType_t.DT_UINT64:
                    return DataType.NMCY_UINT64;
                case paramDataType_t.DT_FP64:
                    return DataType.NMCY_REAL64;
                case paramDataType_t.DT_FP32:
                    return DataType.NMCY_REAL32;

                default:
                    return DataType.NMCY_VISIBLE_STRING;
            }
        }
        /// <summary> Converts data to byte stream </summary>
        /// <param name="dataType"> Data type of data</param>
        /// <param name="value"> Data </param>
        /// <param name="data"> Byte stream</param>
        /// <returns> Length of Data</returns>
        public uint CoeDataOutput(DataType dataType, string value, ref byte[] data)
        {
            // The returned length, not data.Length, is what LowLevelWrite passes to the SDO write
            // as the object size. Parse failures (FormatException, OverflowException, or
            // ArgumentNullException for a null string) propagate to the caller; the batch paths
            // catch them and record them per item.
            switch (dataType)
            {
                case DataType.NMCY_BOOLEAN:

                    // Null, empty and "0" give false; any other text is true, so "1", "2" and even
                    // "false" all send true.
                    var v1 = (!String.IsNullOrEmpty(value) && value != "0") ? 1 : 0;
                    data = BitConverter.GetBytes(v1 != 0);
                    return 1;

                case DataType.NMCY_BYTE:

                    // The value is widened to 16 bits and BitConverter yields 2 bytes, but the
                    // returned length of 1 limits the object to the first byte, which on a
                    // little-endian host is the low byte: "200" gives C8 00 and C8 is sent.
                    var byte1 = Convert.ToUInt16(byte.Parse(value));
                    data = BitConverter.GetBytes((Int16)byte1);
                    return 1;

                case DataType.NMCY_INT8:

                    // Same one-byte scheme for signed values: "-1" becomes Int16 -1, bytes FF FF,
                    // and FF is sent; "200" throws OverflowException in sbyte.Parse.
                    var nmcyByte = Convert.ToInt16(sbyte.Parse(value));
                    data = BitConverter.GetBytes((Int16)nmcyByte);
                    return 1;

                case DataType.NMCY_INT16:

                    var nmcyInt16 = Int16.Parse(value);
                    data = BitConverter.GetBytes(nmcyInt16);
                    return 2;

                case DataType.NMCY_UINT16:

                    var nmcyUint16 = UInt16.Parse(value);
                    data = BitConverter.GetBytes(nmcyUint16);
                    return 2;

                case DataType.NMCY_INT32:

                    var nmcyInt32 = Int32.Parse(value);
                    data = BitConverter.GetBytes(nmcyInt32);
                    return 4;

                case DataType.NMCY_UINT32:

                    var nmcyUint32 = UInt32.Parse(value);
                    data = BitConverter.GetBytes(nmcyUint32);
                    return 4;

                case DataType.NMCY_INT64:

                    var nmcyInt64 = Int64.Parse(value);
                    data = BitConverter.GetBytes(nmcyInt64);
                    return 8;

                case DataType.NMCY_UINT64:

                    var ulongvalue = UInt64.Parse(value);
                    data = BitConverter.GetBytes(ulongvalue);
                    return 8;

                case DataType.NMCY_REAL64:

                    // Double.Parse and float.Parse use the current culture, so the decimal
                    // separator depends on the machine's settings; CoeDataInput formats with the
                    // same culture on the way back.
                    var doubleValue = Double.Parse(value);
                    data = BitConverter.GetBytes(doubleValue);
                    return 8;

                case DataType.NMCY_REAL32:

                    var floatvalue = float.Parse(value);
                    data = BitConverter.GetBytes(floatvalue);
                    return 4;

                default:

                    // String objects send their UTF-8 bytes with the byte count as length, e.g.
                    // "Ab" gives 2 bytes; this length is not capped at the 32 bytes used for
                    // reads.
                    data = _encoding.GetBytes(value);
                    return (uint)data.Length;
            }
        }
        /// <summary> Length of data</summary>
        /// <param name="dataType"> Data type of data</param>
        /// <returns> Length of Data</returns>
        public uint CoeDataLength(DataType dataType)
        {
            // Buffer size for reads: LowLevelRead allocates this many bytes and passes the number
            // as the expected length. Numeric sizes match the counts returned by CoeDataOutput,
            // and every string-typed object gets 32 bytes.
            switch (dataType)
            {
                case DataType.NMCY_BOOLEAN:
                    return 1;
                case DataType.NMCY_BYTE:
                    return 1;
                case DataType.NMCY_INT8:
                    return 1;
                case DataType.NMCY_INT16:
                    return 2;
                case DataType.NMCY_UINT16:
                    return 2;
                case DataType.NMCY_INT32:
                    return 4;
                case DataType.NMCY_UINT32:
                    return 4;
                case DataType.NMCY_INT64:
                    return 8;
                case DataType.NMCY_UINT64:
                    return 8;
                case DataType.NMCY_REAL64:
                    return 8;
                case DataType.NMCY_REAL32:
                    return 4;
                default:
                    return 32;
            }
        }
        /// <summary> Converts array of bytes to string for display</summary>
        /// <param name="dataType"> Data type of data</param>
        /// <param name="data"> Byte steam data </param>
        /// <param name="dataLen"> Length of data</param>
        /// <returns> Converted valid data string</returns>
        public string CoeDataInput(DataType dataType, byte[] data, uint dataLen)
        {
            // Decodes the buffer filled by LowLevelRead in host byte order; dataLen matters only
            // for the string case. Boolean yields "1" for any non-zero first byte and "0"
            // otherwise.
            switch (dataType)
            {
                case DataType.NMCY_BOOLEAN:
                {
                    var v1 = BitConverter.ToBoolean(data, 0);
                    return (v1) ? "1" : "0";
                }
                // NMCY_BYTE prints the first byte unsigned (0 to 255), while NMCY_INT8
                // reinterprets the same byte as signed, so 0xFF reads as "-1".
                case DataType.NMCY_BYTE:
                {
                    return data[0].ToString();
                }
                case DataType.NMCY_INT8:
                {
                    return ((SByte)data[0]).ToString();
                }
                case DataType.NMCY_INT16:
                {
                    var value = BitConverter.ToInt16(data, 0);
                    return value.ToString();
                }
                case DataType.NMCY_UINT16:
                {
                    var value = BitConverter.ToUInt16(data, 0);
                    return value.ToString();
                }
                case DataType.NMCY_INT32:
                {
                    var value = BitConverter.ToInt32(data, 0);
                    return value.ToString();
                }
                case DataType.NMCY_UINT32:
                {
                    var value = BitConverter.ToUInt32(data, 0);
                    return value.ToString();
                }
                case DataType.NMCY_INT64:
                {
                    var value = BitConverter.ToInt64(data, 0);
                    return value.ToString();
                }
                case DataType.NMCY_UINT64:
                {
                    var value = BitConverter.ToUInt64(data, 0);
                    return value.ToString();
                }
                case DataType.NMCY_REAL64:
                {
                    var value = BitConverter.ToDouble(data, 0);
                    return value.ToString();
                }
                case DataType.NMCY_REAL32:
                {
                    var value = BitConverter.ToSingle(data, 0);
                    return value.ToString();
                }
                default:
                    // Decodes only the first dataLen bytes of the 32-byte string buffer, so unused
                    // bytes do not appear in the result.
                    return new string(_encoding.GetChars(data, 0, (int)dataLen));
            }
        }

        protected virtual String LowLevelRead(
            UInt32       address, 
            UInt32       subAddress, 
            DataType     dataType, 
            ICommunicationsContext communicationsContext)
        {
            // Checked once up front to fail fast, and again after AcquireSdoChannel, because a
            // suspension or loss of medium can happen while waiting for the channel.
            if (!IsMediumAvailable)
            {
                throw new ApplicationException(DrivesLocalizable.StrCanNotReadObjectInThisNetworkState);
            }

            var length = CoeDataLength(dataType);
            var data   = new byte [length];
            // A local copy keeps acquire, transfer and release on the same gateway even if Dispose
            // clears _gateway mid-read.
            var gw     = _gateway;
            if (gw != null)
            {
                gw.AcquireSdoChannel(communicationsContext, false);
                try
                {
                    if (!IsMediumAvailable)
                    {
                        throw new InvalidOperationException("Protocol not running.");
                    }

                    // The tracker times only the SDO transfer, not the wait for the channel.
                    using (_readTracker.BeginUpdateValue())
                    {
                        // length goes in as the buffer size and is passed by ref; its value after
                        // the call is what CoeDataInput receives as dataLen to trim string
                        // results.
                        var wecStatus = WinECAT.EcatReadCoeSdo(gw.Handle, 0, _address, address, subAddress, ref length, ref data);
                        if (wecStatus != 0)
                        {
                            throw new Exception(string.Format(Resources.StrReadFailedWithStatus_0_, wecStatus));
                        }
                    }
                }
                finally
                {
                    // Released in finally so a failing transfer does not keep the channel held.
                    gw.ReleaseSdoChannel();
                }
            }

            return CoeDataInput(dataType, data, length);
        }

        /// <summary>
        /// Reads one object at a time through LowLevelRead, so the channel is taken once per item.
        /// The arrays are parallel, and errors must be allocated by the caller at least as long as
        /// address. A failing item gets its message in errors[i] and an empty string in results[i],
        /// which ReadMultipleValues treats as a failure, while the remaining items still run.
        /// </summary>
        protected virtual String[] LowLevelMultipleRead(
            UInt32[]                 address, 
            UInt32[]                 subAddress, 
            DataType[]               dataType,
            String[]                 errors,
            ICommunicationsContext   communicationsContext)
        {
            if (!IsMediumAvailable)
            {
                throw new ApplicationException(DrivesLocalizable.StrCanNotReadObjectsInThisNetworkState);
            }

            var  results = new String[address.Length];
            
            for (int i = 0; i < address.Length; ++i)
            {
                try
                {
                    results[i] = LowLevelRead(address[i], subAddress[i], dataType[i], communicationsContext);
                }
                catch (Exception ex)
                {
                    errors[i]  = ex.Message;
                    results[i] = string.Empty;
                }
            }

            return results;
        }

        /// <summary>
        /// Write counterpart of LowLevelMultipleRead: each item goes through LowLevelWrite,
        /// results[i] is true only when that call returned without throwing, and otherwise
        /// errors[i] holds the exception message.
        /// </summary>
        protected virtual Boolean[] LowLevelMultipleWrite(
            UInt32[] address, 
            UInt32[] subAddress,  
            DataType[] dataType, 
            String[] values, 
            String[] errors,
            ICommunicationsContext communicationsContext)
        {
            if (!IsMediumAvailable)
            {
                throw new ApplicationException(DrivesLocalizable.StrCanNotWriteObjectInThisNetworkState);
            }

            var results = new Boolean[address.Length];
            for (uint i = 0; i < address.Length; ++i)
            {
                try
                {
                    LowLevelWrite(address[i], subAddress[i], dataType[i], values[i], communicationsContext);
                    results[i] = true;
                } 
                catch (Exception ex)
                {
                    errors[i]  = ex.Message;
                    results[i] = false;
                }
            }

            return results;
        }

        protected virtual void LowLevelWrite(
            UInt32       address, 
            UInt32       subAddress, 
            DataType     dataType, 
            String       value, 
            ICommunicationsContext communicationsContext)
        {
            if (!IsMediumAvailable)
            {
                throw new ApplicationException(DrivesLocalizable.StrCanNotWriteObjectsInThisNetworkState);
            }

            // data starts null; CoeDataOutput fills it through its ref parameter.
            var data   = (byte[])null;
            _gateway.AcquireSdoChannel(communicationsContext, true);
            try
            {
                if (!IsMediumAvailable)
                {
                    throw new InvalidOperationException("Protocol not running.");
                }

                using(_writeTracker.BeginUpdateValue())
                {
                    // C# evaluates arguments left to right, so CoeDataOutput runs and sets data
                    // before data is passed by ref as the last argument, and its return value is
                    // the byte count sent. A parse error thrown there is inside the try, so the
                    // channel is still released.
                    var wecStatus = WinECAT.EcatWriteCoeSdo(_gateway.Handle, 0, _address, address, subAddress, CoeDataOutput(dataType, value, ref data), ref data);
                    if (wecStatus != 0)
                    {
                        throw new ApplicationException(string.Format(Resources.StrWriteFailedWithStatus_0_, wecStatus));
                    }}
            }
            finally
            {
                _gateway.ReleaseSdoChannel();
            }
        }

        /// <summary>
        /// State goes Updating, then Cached on a non-blank result or Error otherwise. Unlike
        /// ReadMultipleValues, a failure is rethrown wrapped in a message naming the parameter,
        /// index and sub-index, after the value's error has been raised.
        /// </summary>
        public void ReadObjectValue(DriveValue pn, ICommunicationsContext communicationsContext)
        {
            #region Pre-condition Checks
            if (pn == null)
            {
                throw new ArgumentNullException("Parameter");
            }

            if (pn.Info.canOpenAddressInfo == null)
            {
                throw new ApplicationException(String.Format(DrivesLocalizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));
            }
            #endregion
            var index   = pn.Info.canOpenAddressInfo.index;
            var subIndx = pn.Info.canOpenAddressInfo.subIndex;
            var cdt     = DriveDataTypeToCoE(pn.Info.dataType);

            try
            {
                pn.Value.State     = ValueState.Updating;
                var v              = LowLevelRead(index, subIndx, cdt, communicationsContext);
                _readTracker?.Timestamp();
                // A blank or whitespace-only result, e.g. a string object whose bytes decode to
                // spaces, counts as a failed read and leaves RawValue unchanged.
                if (!String.IsNullOrWhiteSpace(v))
                {
                    pn.Value.RawValue  = v;
                    pn.Value.State     = ValueState.Cached;
                }
                else
                {
                    pn.RaiseError(DrivesLocalizable.StrFailedToReadValueFromDrive);
                    pn.Value.State     = ValueState.Error;
                }
            }
            catch (Exception ex)
            {
                pn.RaiseError(ex.Message);
                pn.Value.State = ValueState.Error;
                throw new Exception(string.Format(DrivesLocalizable.StrFailedToRead_0_0x_1_2_FromDrive, pn.DisplayName, index, subIndx), ex);
            }
        }
        
        /// <summary>
        /// pn is enumerated three times (Count and two foreach loops), so it must yield the same
        /// items in the same order each time; index ties each item to its slot in the parallel
        /// arrays. A missing CoE configuration throws before any bus access.
        /// </summary>
        public void ReadMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext communicationsContext)
        {
            var count  = pn.Count();
            var add    = new uint[count];
            var subAdd = new uint[count];
            var cdt    = new DataType[count];
            var errors = new String[count];

            int index = 0;
            
            foreach (var p in pn)
            {
                #region Pre-condition Checks
                if (p.Info.canOpenAddressInfo == null)
                {
                    throw new ApplicationException(String.Format(DrivesLocalizable.StrMissingCoEConfigurationFor_0_, p.DisplayName));
                }
                #endregion
                var pi       = p.Info.canOpenAddressInfo.index;
                var subIndx  = p.Info.canOpenAddressInfo.subIndex;
                var datatype = DriveDataTypeToCoE(p.Info.dataType);
                
                add[index]   = pi;
                subAdd[index] = subIndx;
                cdt[index]    = datatype;
                index        += 1;
                // Marked Updating before the bus is touched; the second loop moves each item to
                // Cached or Error.
                p.Value.State = ValueState.Updating;
            }

            try
            {
                var values= LowLevelMultipleRead(add, subAdd, cdt, errors, communicationsContext);
                _readTracker?.Timestamp();
                index     = 0;

                foreach (var value in pn)
                {
                    try
                    { 
                        // A blank entry means LowLevelMultipleRead caught an error for that slot,
                        // and that message is preferred over the generic one.
                        if (values != null && !String.IsNullOrWhiteSpace(values[index]))
                        {
                            value.Value.RawValue  = values[index];
                            value.Value.State     = ValueState.Cached;
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(errors[index]))
                            {
                                value.RaiseError(errors[index]);
                            }
                            else
                            {
                                value.RaiseError(DrivesLocalizable.StrFailedToReadValueFromDrive);
                            }
                            value.Value.State = ValueState.Error;
                        }
                    }
                    catch (Exception ex)
                    {
                        value.RaiseError(ex.Message);
                        value.Value.State = ValueState.Error;
                    }
                    index += 1;
                }
            }
            catch (Exception ex)
            {
                // A batch-level failure, such as the medium being unavailable, marks every value
                // as Error and is not rethrown.
                foreach (DriveValue value in pn)
                {
                    value.RaiseError(ex.Message);
                    value.Value.State = ValueState.Error;
                }
            }
        }

        public void WriteMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext communicationsContext)
        {
            // While a DeferWriteRequests handle is active the values are only queued and the
            // method returns at once; otherwise they are written now.
            if (DeferredWrite(pn))
                return;

            WriteMultipleValuesCore(pn, communicationsContext);
        }

        /// <summary>
        /// Values are converted from their DisplayValue through each value's Formatter. Items that
        /// succeed become Cached; items that fail get an error raised but keep their State, and a
        /// batch-level exception raises the error on every value without rethrowing.
        /// </summary>
        internal void WriteMultipleValuesCore(IEnumerable<DriveValue> pn, ICommunicationsContext communicationsContext)
        {
            var count  = pn.Count();
            var add    = new uint[count];
            var subAdd = new uint[count];
            var cdt    = new DataType[count];
            var values = new String[count];
            var errs   = new String[count];
            
            int index = 0;

            foreach (var p in pn)
            {
                #region Pre-condition Checks
                if (p.Info.canOpenAddressInfo == null)
                {
                    throw new ApplicationException(String.Format(DrivesLocalizable.StrMissingCoEConfigurationFor_0_, p.DisplayName));
                }
                #endregion
                // A conversion failure raises the error on that value and the loop goes on, so one
                // bad entry does not stop the rest of the batch.
                try
                {
                    var pi       = p.Info.canOpenAddressInfo.index;
                    var subIndx  = p.Info.canOpenAddressInfo.subIndex;
                    var datatype = DriveDataTypeToCoE(p.Info.dataType);
                    add[index]     = pi;
                    subAdd[index]  = subIndx;
                    cdt[index]     = datatype;
                    values[index]  = p.Value.Formatter.ParseValue(p.Value.DisplayValue);
                }
                catch (Exception ex)
                {
                    p.RaiseError(ex.Message);
                }

                index += 1;
            }

            try
            {
                var status= LowLevelMultipleWrite(add, subAdd, cdt, values, errs, communicationsContext);
                _writeTracker?.Timestamp();
                index     = 0;

                foreach (var value in pn)
                {
                   if (!status[index])
                    {
                        if (!String.IsNullOrEmpty(errs[index]))
                        {
                            value.RaiseError(errs[index]);
                        }
                        else
                        {
                            value.RaiseError(DrivesLocalizable.StrFailedToWriteValueToDrive);
                        }
                    }
                    else
                    {
                        value.Value.State = ValueState.Cached;
                    }
                    index += 1;
                }
            }
            catch (Exception ex)
            {
                foreach (DriveValue value in pn)
                {
                    value.RaiseError(ex.Message);
                }
            }
        }

        public void WriteObjectValue(DriveValue pn, ICommunicationsContext communicationsContext)
        {
            // Same deferral check as WriteMultipleValues, for a single value.
            if (DeferredWrite(pn))
                return;

            WriteObjectValueCore(pn, communicationsContext);
        }

        /// <summary>
        /// Also called directly by the deferred-queue drain, so queued writes are not queued again.
        /// On success State becomes Cached and the write is timestamped; on failure the error is
        /// raised and rethrown, wrapped with the name, index and sub-index, leaving State
        /// unchanged.
        /// </summary>
        internal void WriteObjectValueCore(DriveValue pn, ICommunicationsContext communicationsContext)
        { 
            #region Pre-condition Checks
            if (pn.Value.Info.canOpenAddressInfo == null)
            {
                throw new ApplicationException(String.Format(DrivesLocalizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));
            }
            #endregion
            var index    = pn.Value.Info.canOpenAddressInfo.index;
            var subIndx  = pn.Value.Info.canOpenAddressInfo.subIndex;
            var datatype = DriveDataTypeToCoE(pn.Value.Info.dataType);

            try
            {
                LowLevelWrite(index, subIndx, datatype, pn.Value.Formatter.ParseValue(pn.Value.DisplayValue), communicationsContext);
                pn.Value.State     = ValueState.Cached;
                _writeTracker?.Timestamp();
            }
            catch (Exception ex)
            {
                pn.RaiseError(ex.Message);
                throw new Exception(string.Format(DrivesLocalizable.StrFailedToWrite_0_0x_1_2_ToDrive, pn.DisplayName, index, subIndx), ex);
            }
        }

        public bool IsObjectSupported(DriveValue pn)
        {
            // The null checks run left to right, so a value without Value or Info reports false
            // instead of throwing.
            return pn != null && pn.Value != null && pn.Value.Info != null && IsObjectSupported(pn.Value.Info);
        }

        /// <summary> Supported object information </summary>
        /// <param name="pn"> Parameter</param>
        /// <returns>Object supported or not</returns>
        public bool IsObjectSupported(deviceParameter_t pn)
        {
            return pn != null && pn.canOpenAddressInfo != null;
        }

        public IDictionary<String, String> GetObjectAddressInfo(DriveValue pn = null)
        {
            // Keys are fixed strings used as written. slot is always "0", and type is the numeric
            // value of the DataType chosen by DriveDataTypeToCoE. Without pn, only slot and node
            // address are returned.
            var info = new Dictionary<String, String>();
            
            info.Add("slot", "0");
            info.Add("node_addres", _address.ToString());

            if(pn != null)
            {
                #region pre-condition checks
                if (pn.Value.Info.canOpenAddressInfo == null)
                {
                    throw new ApplicationException(String.Format(DrivesLocalizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));
                }
                #endregion
                info.Add("index", pn.Value.Info.canOpenAddressInfo.index.ToString());
                info.Add("sub_index", pn.Value.Info.canOpenAddressInfo.subIndex.ToString());
                info.Add("type", ((int)DriveDataTypeToCoE(pn.Value.Info.dataType)).ToString());
            }

            return info;
        }

        private bool DeferredWrite(DriveValue value)
        {
            // Both overloads lock the instance, the same monitor the queue's constructor and drain
            // use, so checking for an active queue and pushing into it cannot interleave with
            // installing or restoring a queue.
            lock (this)
            {
                if (_deferredWriteRequests != null)
                {
                    _deferredWriteRequests.Push(value);
                    return true;
                }
            }
            return false;
        }

        private bool DeferredWrite(IEnumerable<DriveValue> values)
        {
            // The whole batch is queued under one lock, so either all the values are deferred or
            // none are; the drain later replays them one by one through WriteObjectValueCore.
            lock (this)
            {
                if (_deferredWriteRequests != null)
                {
                    foreach (var value in values)
                    {
                        _deferredWriteRequests.Push(value);
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Public Methods

        /// <summary> Suspends immediate write requests and queues it for postponed writes.</summary>
        /// <returns>Object to stop defer.</returns>
        public IDisposable DeferWriteRequests()
        {
            // Typical use is a using block around a series of writes; disposing the handle flushes
            // them in order on a worker thread and reinstates any outer queue.
            return new DeferredWriteRequestQueue(this);
        }
        #endregion

        #region member variables
        /// <summary>
        /// Node address passed to every SDO call and used in the tracker names.
        /// </summary>
        UInt32                        _address;
        PCEcatRemoteDeviceGateway     _gateway;
        /// <summary>
        /// Active deferral queue, or null when writes go straight to the drive; it is read and
        /// replaced only while the instance is locked.
        /// </summary>
        DeferredWriteRequestQueue     _deferredWriteRequests;
        PerformanceTrackerWithHistory _readTracker;
        PerformanceTrackerWithHistory _writeTracker;
        /// <summary>
        /// Set and restored only by Suspender; while true, IsMediumAvailable is false.
        /// </summary>
        Boolean                       _isSuspended;

        #endregion
    }
    #endregion
}
