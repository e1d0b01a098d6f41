/*
 * Serves drive parameter reads and writes for one node address by mapping each DriveValue's
 * CANopen index, subindex and data type to CoE types and converting between text and byte buffers.
 * Reads here decode a zero-filled buffer of the type's width, and writes only pass the
 * availability guard; their outcome drives each value's state, error reporting and the read and
 * write performance trackers. Writes can be deferred: DeferWriteRequests installs a queue under
 * the instance lock, WriteObjectValue and WriteMultipleValues then push into it instead of
 * writing, and disposing the queue replays the entries through WriteObjectValueCore before putting
 * back the queue it replaced. The link registers itself with its gateway on construction and
 * unregisters in Dispose.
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

namespace Jalvador.RemoteDeviceLib.Models.OfflineFile
{
    internal class OfflineFileGatewayDataLink : IDataLink
    {
        /// <summary>
        /// Sets the link's suspended flag for its lifetime and puts back the value it found, so
        /// nested suspensions unwind to the earlier state when disposed innermost-first; a second
        /// Dispose does nothing because the link reference is cleared.
        /// </summary>
        private class Suspender : IDisposable
        {
            private bool _oldState;
            private OfflineFileGatewayDataLink _link;

            public Suspender(OfflineFileGatewayDataLink link)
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
        /// Node address, used in the tracker names and reported under "node_addres" by
        /// GetObjectAddressInfo.
        /// </summary>
        uint _address;
        OfflineFileRemoteDeviceGateway _gateway = null;
        /// <summary>
        /// Currently installed deferral queue; null means writes go straight through. It is set and
        /// restored only by DeferredWriteRequestQueue, under the lock on this instance.
        /// </summary>
        private DeferredWriteRequestQueue _deferredWriteRequests;
        private PerformanceTrackerWithHistory _readTracker;
        private PerformanceTrackerWithHistory _writeTracker;
        private bool _isSuspended = false;

        /// <summary>
        /// Tracker names come from localized format strings filled with the node address;
        /// registering comes last, so the gateway holds this link from here until Dispose
        /// unregisters it.
        /// </summary>
        public OfflineFileGatewayDataLink(uint address, OfflineFileRemoteDeviceGateway gateway)
        {
            _address = address;
            _gateway = gateway;
            _readTracker = new PerformanceTrackerWithHistory(string.Format(Localizable.StrSlot0_Pos_0_ReadOperations, _address));
            _writeTracker = new PerformanceTrackerWithHistory(string.Format(Localizable.StrSlot0_Pos_0_WriteOperations, _address));
            _gateway.RegisterDataLink(this);
        }

        /// <summary>
        /// Each field is cleared after release, so a second Dispose is harmless, and the tracker
        /// null checks in the read and write methods skip timestamping afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_gateway != null)
            {
                _gateway.UnregisterDataLink(this);
                _gateway = null;
            }
            if (_readTracker != null)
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
        /// Disposing the returned object restores whatever suspended state was in force before this
        /// call.
        /// </summary>
        public IDisposable Suspend()
        {
            return new Suspender(this);
        }

        /// <summary>
        /// Always true, so the IsMediumAvailable guards in the low-level methods never throw in
        /// this class.
        /// </summary>
        public bool IsMediumAvailable { get { return true; } }

        public string ConnectionInfo { get { return string.Empty; } }

        public uint MaxBatchReadCount { get { return 100; } }

        /// <summary>
        /// Acquiring the transport layer is the same as suspending: the returned handle restores
        /// the previous suspended state when disposed.
        /// </summary>
        public IDisposable AcquireTransportLayer() { return Suspend(); }

        /// <summary>
        /// paramDataType_t.INTEGER8 maps to UNSIGNED8 while INT8 maps to INTEGER8; every unlisted
        /// type falls back to VISIBLE_STRING, which the converters below treat as UTF-8 text with a
        /// 32-byte length.
        /// </summary>
        public static DataType DriveDataTypeToCoE(paramDataType_t type)
        {
            switch (type)
            {
                case paramDataType_t.BOOLEAN:
                    return DataType.BOOLEAN;
                case paramDataType_t.INTEGER8:
                    return DataType.UNSIGNED8;
                case paramDataType_t.INT8:
                    return DataType.INTEGER8;
                case paramDataType_t.INTEGER16:
                    return DataType.INTEGER16;
                case paramDataType_t.UNSIGNED16:
                    return DataType.UNSIGNED16;
                case paramDataType_t.INTEGER32:
                    return DataType.INTEGER32;
                case paramDataType_t.UNSIGNED32:
                    return DataType.UNSIGNED32;
                case paramDataType_t.INTEGER64:
                    return DataType.INTEGER64;
                case paramDataType_t.UNSIGNED64:
                    return DataType.UNSIGNED64;
                case paramDataType_t.FLOAT64:
                    return DataType.REAL64;
                case paramDataType_t.FLOAT32:
                    return DataType.REAL32;
                default:
                    return DataType.VISIBLE_STRING;
            }
        }

        /// <summary>
        /// Parses with the current culture's rules and returns the count of meaningful bytes, which
        /// is not always data.Length. Parse throws FormatException or OverflowException on bad
        /// text, e.g. "300" for UNSIGNED8.
        /// </summary>
        public uint CoeDataOutput(DataType dataType, string value, ref byte[] data)
        {
            switch (dataType)
            {
                case DataType.BOOLEAN:
                    // Null, empty or "0" gives false; any other text, including "false", gives
                    // true; the bool converts to one byte.
                    data = BitConverter.GetBytes(string.IsNullOrEmpty(value) || value == "0" ? false : true);
                    return 1;
                case DataType.UNSIGNED8:
                    // The 8-bit types are widened to Int16, so data holds two bytes while 1 is
                    // returned; e.g. "200" yields a two-byte array of which only one byte counts.
                    data = BitConverter.GetBytes((Int16)byte.Parse(value));
                    return 1;
                case DataType.INTEGER8:
                    data = BitConverter.GetBytes((Int16)sbyte.Parse(value));
                    return 1;
                case DataType.INTEGER16:
                    data = BitConverter.GetBytes(Int16.Parse(value));
                    return 2;
                case DataType.UNSIGNED16:
                    data = BitConverter.GetBytes(UInt16.Parse(value));
                    return 2;
                case DataType.INTEGER32:
                    data = BitConverter.GetBytes(Int32.Parse(value));
                    return 4;
                case DataType.UNSIGNED32:
                    data = BitConverter.GetBytes(UInt32.Parse(value));
                    return 4;
                case DataType.INTEGER64:
                    data = BitConverter.GetBytes(Int64.Parse(value));
                    return 8;
                case DataType.UNSIGNED64:
                    data = BitConverter.GetBytes(UInt64.Parse(value));
                    return 8;
                case DataType.REAL64:
                    data = BitConverter.GetBytes(Double.Parse(value));
                    return 8;
                case DataType.REAL32:
                    data = BitConverter.GetBytes(Single.Parse(value));
                    return 4;
                default:
                    // Fallback types are UTF-8 encoded and the length is the encoded byte count,
                    // so "é" returns 2.
                    data = _encoding.GetBytes(value);
                    return (uint)data.Length;
            }
        }

        /// <summary>
        /// Fixed widths matching CoeDataOutput; string types get a flat 32 bytes whatever their
        /// content.
        /// </summary>
        public uint CoeDataLength(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.BOOLEAN:
                    return 1;
                case DataType.UNSIGNED8:
                    return 1;
                case DataType.INTEGER8:
                    return 1;
                case DataType.INTEGER16:
                    return 2;
                case DataType.UNSIGNED16:
                    return 2;
                case DataType.INTEGER32:
                    return 4;
                case DataType.UNSIGNED32:
                    return 4;
                case DataType.INTEGER64:
                    return 8;
                case DataType.UNSIGNED64:
                    return 8;
                case DataType.REAL64:
                    return 8;
                case DataType.REAL32:
                    return 4;
                default:
                    return 32;
            }
        }

        /// <summary>
        /// Decodes from offset 0 in the machine's byte order, so data must hold at least the type's
        /// width or BitConverter throws. Booleans come back as "1" or "0", forms CoeDataOutput
        /// accepts again.
        /// </summary>
        public string CoeDataInput(DataType dataType, byte[] data, uint dataLen)
        {
            switch (dataType)
            {
                case DataType.BOOLEAN:
                    return BitConverter.ToBoolean(data, 0) ? "1" : "0";
                case DataType.UNSIGNED8:
                    return data[0].ToString();
                case DataType.INTEGER8:
                    return ((sbyte)data[0]).ToString();
                case DataType.INTEGER16:
                    return BitConverter.ToInt16(data, 0).ToString();
                case DataType.UNSIGNED16:
                    return BitConverter.ToUInt16(data, 0).ToString();
                case DataType.INTEGER32:
                    return BitConverter.ToInt32(data, 0).ToString();
                case DataType.UNSIGNED32:
                    return BitConverter.ToUInt32(data, 0).ToString();
                case DataType.INTEGER64:
                    return BitConverter.ToInt64(data, 0).ToString();
                case DataType.UNSIGNED64:
                    return BitConverter.ToUInt64(data, 0).ToString();
                case DataType.REAL64:
                    return BitConverter.ToDouble(data, 0).ToString();
                case DataType.REAL32:
                    return BitConverter.ToSingle(data, 0).ToString();
                default:
                    // The whole array is decoded as UTF-8, so trailing zero bytes become NUL
                    // characters in the result.
                    return new string(_encoding.GetChars(data));
            }
        }

        /// <summary>
        /// Shared UTF-8 encoding for the string fallback in both conversion directions.
        /// </summary>
        private Encoding _encoding = new UTF8Encoding();

        protected virtual string LowLevelRead(uint address, uint subAddress, DataType dataType, ICommunicationsContext context)
        {
            if (!IsMediumAvailable)
                throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCanNotReadObjectInThisNetworkState);

            // Get the length of the object information
            uint dataLen = CoeDataLength(dataType);
            // A new array is zero-filled, so the decoded result is "0" for numeric and boolean
            // types and 32 NUL characters for strings, which is non-empty and so counts as a
            // successful read.
            byte[] writeData = new byte[dataLen];
            var gateway = _gateway;
            return CoeDataInput(dataType, writeData, dataLen);
        }

        /// <summary>
        /// Reads item by item over parallel arrays, so subAddress and dataType must be at least as
        /// long as address.
        /// </summary>
        protected virtual string[] LowLevelMultipleRead(uint[] address, uint[] subAddress, DataType[] dataType, ICommunicationsContext context)
        {
            if (!IsMediumAvailable)
                throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCanNotReadObjectsInThisNetworkState);

            var ret = new string[address.Length];

            for (int i = 0; i < address.Length; i++)
            {
                try
                {
                    ret[i] = LowLevelRead(address[i], subAddress[i], dataType[i], context);
                }
                catch (Exception)
                {
                    // A per-item exception becomes an empty string, which ReadMultipleValues
                    // treats as a failed read, so one bad object does not abort the batch.
                    ret[i] = string.Empty;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same per-item pattern for writes over parallel arrays, values included; a slot is true
        /// only if LowLevelWrite returned without throwing.
        /// </summary>
        protected virtual bool[] LowLevelMultipleWrite(uint[] address, uint[] subAddress, DataType[] dataType, string[] values, ICommunicationsContext context)
        {
            if (!IsMediumAvailable)
                throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCanNotWriteObjectInThisNetworkState);

            bool[] ret = new bool[address.Length];

            for (uint i = 0; i < address.Length; i++)
            {
                try
                {
                    LowLevelWrite(address[(int)i], subAddress[i], dataType[i], values[i], context);
                    ret[i] = true;
                }
                catch (Exception)
                {
                    ret[i] = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// In this class only the availability guard runs; the value is not stored or sent here, so
        /// callers reaching this method see success.
        /// </summary>
        protected virtual void LowLevelWrite(uint address, uint subAddress, DataType dataType, string value, ICommunicationsContext context)
        {
            if (!IsMediumAvailable)
                throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCanNotWriteObjectsInThisNetworkState);
        }

        /// <summary>
        /// Missing CANopen address info throws before the state changes; otherwise the state goes
        /// Fetching then Sync, and a read failure is reported through RaiseError and leaves the
        /// value Unknown instead of propagating.
        /// </summary>
        public void ReadObjectValue(DriveValue pn, ICommunicationsContext context)
        {
            if (pn.Value.Info.canOpenAddressInfo == null)
                throw new ApplicationException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));

            var address = pn.Value.Info.canOpenAddressInfo.index;
            var subAddress = pn.Value.Info.canOpenAddressInfo.subIndex;
            var dataType = DriveDataTypeToCoE(pn.Value.Info.dataType);

            // Read the object
            try
            {
                pn.Value.State = ValueState.Fetching;
                pn.Value.RawValue = LowLevelRead(address, subAddress, dataType, context);
                pn.Value.State = ValueState.Sync;

                // The tracker is null after Dispose, hence the check.
                if (_readTracker != null)
                    _readTracker.Timestamp();
            }
            catch (Exception ex)
            {
                pn.RaiseError(ex.Message);
                pn.Value.State = ValueState.Unknown;
            }
        }

        /// <summary>
        /// pn is enumerated three times (Count and two loops) and results are matched by position,
        /// so the sequence must yield the same items in the same order each time. A missing CANopen
        /// configuration throws out of the method before any read is made.
        /// </summary>
        public void ReadMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext context)
        {
            var valCount = pn.Count();
            var address = new uint[valCount];
            var subAddress = new uint[valCount];
            var dataType = new DataType[valCount];

            int index = 0;
            foreach (var p in pn)
            {
                if (p.Info.canOpenAddressInfo == null)
                    throw new ApplicationException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrMissingCoEConfigurationFor_0_, p.DisplayName));

                address[index] = p.Info.canOpenAddressInfo.index;
                subAddress[index] = p.Info.canOpenAddressInfo.subIndex;
                dataType[index] = DriveDataTypeToCoE(p.Info.dataType);
                p.Value.State = ValueState.Fetching;
                index++;
            }

            try
            {
                var values = LowLevelMultipleRead(address, subAddress, dataType, context);

                if (_readTracker != null)
                    _readTracker.Timestamp();

                index = 0;
                foreach (var pl in pn)
                {
                    // An empty slot is a failed read of that object.
                    if (!string.IsNullOrEmpty(values[index]))
                    {
                        pl.Value.RawValue = values[index];
                        pl.Value.State = ValueState.Sync;
                    }
                    else
                    {
                        pl.RaiseError(Jalvador.DrivesLib.Properties.Localizable.StrFailedToReadValueFromDrive);
                        pl.Value.State = ValueState.Unknown;
                    }

                    index++;
                }
            }
            catch (Exception ex1)
            {
                // If the batch read itself throws, every item gets the same message and the
                // Unknown state.
                foreach (var pl in pn)
                {
                    pl.RaiseError(ex1.Message);
                    pl.Value.State = ValueState.Unknown;
                }
            }
        }

        /// <summary>
        /// The instance lock makes the deferral check and the queuing or writing one step,
        /// serialized with DeferWriteRequests installing a queue and with its replay restoring the
        /// previous one.
        /// </summary>
        public void WriteMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext context)
        {
            lock (this)
            {
                if (DeferredWrite(pn))
                    return;
                WriteMultipleValuesCore(pn, context);
            }
        }

        /// <summary>
        /// Skips the deferral check, so calling it directly always attempts the write.
        /// </summary>
        internal void WriteMultipleValuesCore(IEnumerable<DriveValue> pn, ICommunicationsContext context)
        {
            var valCount = pn.Count();
            var address = new uint[valCount];
            var subAddress = new uint[valCount];
            var dataType = new DataType[valCount];
            var values = new string[valCount];

            int index = 0;
            foreach (var p in pn)
            {
                if (p.Info.canOpenAddressInfo == null)
                    throw new ApplicationException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrMissingCoEConfigurationFor_0_, p.DisplayName));

                try
                {
                    var am = p.Info.canOpenAddressInfo.index;
                    var asb = p.Info.canOpenAddressInfo.subIndex;
                    var adt = DriveDataTypeToCoE(p.Info.dataType);

                    address[index] = am;
                    subAddress[index] = asb;
                    dataType[index] = adt;
                    //This is to prevent issue when user left mouse key on ParamMap textbox
                    //if u click empty area then the textbox's value will reset to initial value
                    values[index] = p.Value.Formatter.ParseValue(p.Value.DisplayValue);
                }
                catch (Exception ex)
                {
                    // A formatter failure raises an error on that item and leaves its value slot
                    // null, while the batch still goes ahead with the other items.
                    p.RaiseError(ex.Message);
                }

                index++;
            }

            try
            {
                var states = LowLevelMultipleWrite(address, subAddress, dataType, values, context);

                if (_writeTracker != null)
                    _writeTracker.Timestamp();


                // Results are matched by position: a failed item gets an error but keeps its
                // current state, a successful one becomes Loaded.
                index = 0;
                foreach (var pl in pn)
                {
                    if (!states[index])
                    {
                        pl.RaiseError(Jalvador.DrivesLib.Properties.Localizable.StrFailedToWriteValueToDrive);
                    }
                    else
                    {
                        pl.Value.State = ValueState.Loaded;
                    }

                    index++;
                }
            }
            catch (Exception ex1)
            {
                // An exception from the batch call reports its message on every item without
                // changing any state.
                foreach (var pl in pn)
                {
                    pl.RaiseError(ex1.Message);
                }
            }
        }
		
        /// <summary>
        /// Same locking and deferral as WriteMultipleValues, for a single value.
        /// </summary>
        public void WriteObjectValue(DriveValue pn, ICommunicationsContext context)
        {
            lock (this)
            {
                if (DeferredWrite(pn))
                    return;
                WriteObjectValueCore(pn, context);
            }
        }

        /// <summary>
        /// Unlike the batch path, failures propagate: after RaiseError it throws a new exception
        /// naming the value, index and subindex, with the original as inner exception; the state
        /// becomes Loaded only on success. The deferred replay calls this directly and logs what it
        /// throws.
        /// </summary>
        internal void WriteObjectValueCore(DriveValue pn, ICommunicationsContext context)
        {
            if (pn.Value.Info.canOpenAddressInfo == null)
                throw new ApplicationException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));

            var address = pn.Value.Info.canOpenAddressInfo.index;
            var subAddress = pn.Value.Info.canOpenAddressInfo.subIndex;
            var dataType = DriveDataTypeToCoE(pn.Value.Info.dataType);

            // Write the object
            try
            {
                LowLevelWrite(address, subAddress, dataType, pn.Value.Formatter.ParseValue(pn.Value.DisplayValue), context);
                pn.Value.State = ValueState.Loaded;

                if (_writeTracker != null)
                    _writeTracker.Timestamp();
            }
            catch (Exception ex)
            {
                pn.RaiseError(ex.Message);
                throw new Exception(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrFailedToWrite_0_0x_1_2_ToDrive, pn.DisplayName, address, subAddress), ex);
            }
        }

        /// <summary>
        /// Null-safe at each step; a value counts as supported exactly when its parameter info
        /// carries CANopen address info.
        /// </summary>
        public bool IsObjectSupported(DriveValue pn)
        {
            return pn != null && pn.Value != null && pn.Value.Info != null && IsObjectSupported(pn.Value.Info);
        }

        public bool IsObjectSupported(deviceParameter_t pn)
        {
            return pn != null && pn.canOpenAddressInfo != null;
        }

        /// <summary>
        /// Always holds slot "0" and the node address; with a value it adds index, sub_index and
        /// the CoE type as its integer enum value, and throws if that value has no CANopen address
        /// info.
        /// </summary>
        public IDictionary<string, string> GetObjectAddressInfo(DriveValue pn = null)
        {
            var dict = new Dictionary<string, string>();
            dict.Add("slot", "0");
            dict.Add("node_addres", _address.ToString());
            if (pn != null)
            {
                if (pn.Value.Info.canOpenAddressInfo == null)
                    throw new ApplicationException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));
                dict.Add("index", pn.Value.Info.canOpenAddressInfo.index.ToString());
                dict.Add("sub_index", pn.Value.Info.canOpenAddressInfo.subIndex.ToString());
                dict.Add("type", ((int)DriveDataTypeToCoE(pn.Value.Info.dataType)).ToString());
            }
            return dict;
        }

        /// <summary>
        /// Called only under the lock on this instance; when a queue is installed the value is
        /// queued with its current display text, and true tells the caller to skip the real write.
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
        /// Each item becomes its own queue entry, so the replay writes them one at a time through
        /// WriteObjectValueCore rather than as a batch.
        /// </summary>
        private bool DeferredWrite(IEnumerable<DriveValue> values)
        {
            if (_deferredWriteRequests != null)
            {
                foreach (var value in values)
                {
                    _deferredWriteRequests.Push(value);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes issued while the returned object is alive are queued and replayed in order when
        /// it is disposed; nested calls stack, each queue remembering the one it replaced.
        /// </summary>
        public IDisposable DeferWriteRequests()
        {
            return new DeferredWriteRequestQueue(this);
        }

        private class DeferredWriteRequestQueue : IDisposable
        {
            private OfflineFileGatewayDataLink _dataLink;
            /// <summary>
            /// Each entry pairs the value with the DisplayValue captured at push time, so the
            /// replay writes the text shown when the write was requested even if the display
            /// changed since; pushing the same value twice writes it twice.
            /// </summary>
            private Queue<Tuple<DriveValue, string>> _queue = new Queue<Tuple<DriveValue, string>>();
            /// <summary>
            /// Queue installed before this one, put back once this queue is finished so an outer
            /// deferral scope resumes.
            /// </summary>
            private DeferredWriteRequestQueue _oldValue;

            public DeferredWriteRequestQueue(OfflineFileGatewayDataLink dataLink)
            {
                // Installing under the data link lock keeps this from interleaving with a write
                // that is between its deferral check and its write.
                lock (dataLink)
                {
                    _dataLink = dataLink;
                    _oldValue = _dataLink._deferredWriteRequests;
                    _dataLink._deferredWriteRequests = this;
                }
            }

            public void Push(DriveValue request)
            {
                // Not locked itself; it relies on callers holding the data link lock, as
                // DeferredWrite's callers do. A value with no Value captures null.
                _queue.Enqueue(Tuple.Create(request, request.Value?.DisplayValue));
            }

            /// <summary>
            /// Clearing _dataLink first makes a second Dispose a no-op. The replay runs through
            /// CancelableOperation.ExecuteInThread with a fresh SimpleCommunicationsContext, and
            /// each pass dequeues and writes one entry while holding the data link lock.
            /// </summary>
            public void Dispose()
            {
                if (_dataLink != null)
                {
                    var dataLink = _dataLink;
                    _dataLink = null;
                    bool needsRestore = true;
                    try
                    {
                        CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
                        {                            
                            int queueCount = 0;
                            // queueCount holds the entries left after the dequeue; with three
                            // entries the passes leave 2, 1, 0, and on the third pass the old
                            // queue is reinstated before the last write, ending the loop. An empty
                            // queue makes the first pass find nothing, so the loop exits and the
                            // finally block restores.
                            do
                            {
                                // On cancellation the loop stops and the remaining entries are not
                                // written; the finally block still restores the previous queue.
                                if (oc.Cancel)
                                    break;
                                Tuple<DriveValue, string> request = null;
                                lock (dataLink)
                                {
                                    if (_queue.Count > 0)
                                    {
                                        request = _queue.Dequeue();
                                        queueCount = _queue.Count;
                                        if (queueCount == 0)
                                        {
                                            // Clearing needsRestore makes the finally block skip
                                            // its own restore once the queue has drained.
                                            needsRestore = false;
                                            dataLink._deferredWriteRequests = _oldValue;
                                        }
                                    }
                                    if (request != null && request.Item1 != null)
                                    {
                                        try
                                        {
                                            if (request.Item1.Value != null)
                                                request.Item1.Value.DisplayValue = request.Item2;
                                            dataLink.WriteObjectValueCore(request.Item1, oc);
                                        }
                                        catch (Exception ex)
                                        {
                                            // WriteObjectValueCore throws on failure; logging here
                                            // lets the remaining entries still be written.
                                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                        }
                                    }
                                }
                            }
                            while (queueCount > 0);
                        }, new SimpleCommunicationsContext(), 500);
                    }
                    catch (Exception ex)
                    {
                        // Failures of the threaded operation are logged, not rethrown, so Dispose
                        // does not throw from here.
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                    finally
                    {
                        // Runs after a drained, cancelled or failed replay alike, so in each of
                        // these cases the data link points at the previous queue again.
                        lock (dataLink)
                        {
                            if (needsRestore)
                                dataLink._deferredWriteRequests = _oldValue;
                        }
                    }
                }
            }
        }
    }
}
