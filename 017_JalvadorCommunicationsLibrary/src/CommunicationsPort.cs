/*
 * Wraps one hardware link to a controller behind a single object that hands reads, writes, program
 * transfers, system software downloads and text file loader transfers to protocol objects. A
 * Create method picks a HardwareInterface subclass (USB, RS232, TCP, PCI or FINS), and the shared
 * Create step then builds only the protocols that port reports it can run. Open must then open the
 * wanted capabilities before any I/O succeeds. Most calls route through the MPE protocol and
 * return false while it is absent. The RS232 and TCP classes supply the byte-level open, read,
 * write and close steps, including serial framing per port mode and a timed non-blocking TCP
 * connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using Jalvador.CommunicationsLibrary;
using PROJECT_ENCRYPTION = Jalvador.CommunicationsLibrary.PROJECT_ENCRYPTION;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Holds at most one HardwareInterface at a time: each Create call replaces port and rebuilds
    /// the protocol objects, and every other member reads port or the protocols, falling back to
    /// false, none, off or -1 when they are missing.
    /// </summary>
    public class CommunicationsPort
    {
        // Lets make every port work with the same encoder
        private static System.Text.Encoding _encoding;

        /// <summary>
        /// Defaults in milliseconds; the connect default matches the initial connectTimeout field
        /// of the TCP interface below.
        /// </summary>
        public const int DefaultPollTimeoutMilliSeconds = 10;
        public const int DefaultCommandTimeoutMilliSeconds = 500;
        public const int DefaultConnectTimeoutMilliSeconds = 5000;

        private MpeProtocol mpeProtocol;
        private SystemSoftwareProtocol systemSoftwareProtocol;
        private TextFileLoaderProtocol textFileLoaderProtocol;

        private CommandQueue commandQueue;

        // Returns an encoder that everything should use to convert
        // between byte arrays and strings
        public static System.Text.Encoding GetEncoding()
        {
            // Returns the one instance built by the static constructor, so every caller gets the
            // same '*' fallback rules.
            return _encoding;
        }

        // Constructor for the class
        // that initializes _encoding
        static CommunicationsPort()
        {
            // UTF8Encoding(false) emits no byte order mark, so encoded commands start with their
            // first real character.
            System.Text.Encoding utf8wobom = new System.Text.UTF8Encoding(false);
            // Has a custom fallback that uses '*' instead of the unicode question mark
            // since some communication channels will break with non-ascii characters
            // Also, the idea of issuing commands containing unicode question marks makes no sense
            System.Text.Encoding encoding = (System.Text.Encoding)utf8wobom.Clone();
            // Clone is needed because fallbacks can only be set on a writable copy. With these
            // settings a lone surrogate char encodes to '*' and an invalid input byte decodes to
            // '*', instead of the usual replacement characters.
            encoding.EncoderFallback = new System.Text.EncoderReplacementFallback("*");
            encoding.DecoderFallback = new System.Text.DecoderReplacementFallback("*");

            _encoding = encoding;
        }

        // By setting this flag, this will cause the blocking operations to exit
        // leaving the port in an undefined state. The intent of this flag is to
        // allow multithreading applications to exit while a command operation is
        // blocked. All of the command methods must clear cancel flag.
        public bool cancel
        {
            // Forwards to the hardware interface, so the flag belongs to the port and not to this
            // wrapper; with no port, reads give false and writes are dropped.
            get { return port != null ? port.cancel : false; }
            set { if (port != null) port.cancel = value; }
        }

        // Returns which interfaces are opened
        public CommunicationsCapability_t openCapabilites
        {
            get
            {
                // With no port created yet, this reports that nothing is open rather than
                // throwing.
                if (port != null)
                    return port.openCapabilities;
                else
                    return CommunicationsCapability_t.none;
            }
        }

        // Returns which interfaces reported errors
        public CommunicationsCapability_t errorCapabilites
        {
            get
            {
                // Mirrors openCapabilites: none is returned when no port exists.
                if (port != null)
                    return port.errorCapabilities;
                else
                    return CommunicationsCapability_t.none;
            }
        }

        /// <summary>
        /// Set only by the Create methods; each call swaps in a new interface without closing the
        /// previous one here.
        /// </summary>
        public HardwareInterface port { get; private set; }
        public bool canReconnect
        {
            // Delegates to the port like cancel; with no port the setter does nothing.
            get { return port != null ? port.canReconnect : false; }
            set { if (port != null) port.canReconnect = value; }
        }

        /// <summary>
        /// Taken from the MPE protocol during Create, so it is null until a Create call succeeds.
        /// </summary>
        public CommandQueue CommandQueue { get { return commandQueue; } }

        /// <summary>
        /// Shared tail of every Create method: it clears cancel, then builds each protocol the port
        /// claims to support. A port without MPE leaves mpeProtocol null, so the commandQueue line
        /// throws, the catch records the message in context.Error, and false is returned.
        /// </summary>
        protected bool Create(ICommunicationsContext context)
        {
            // Clears cancel before any protocol starts, so a cancel raised on an earlier use does
            // not abort the new one.
            cancel = false;
            try
            {
                // Each protocol object takes the same port, so they share one link and its open
                // state.
                if (port.CanMpe()) mpeProtocol = new MpeProtocol(port);
                if (port.CanSystemSoftwareDownload()) systemSoftwareProtocol = new SystemSoftwareProtocol(port);
                if (port.CanTextFileLoader()) textFileLoaderProtocol = new TextFileLoaderProtocol(port);

                // Read relies on this queue to know whether a channel is taken by a running
                // command.
                commandQueue = mpeProtocol.commandQueue;
            }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return true;
        }

        public bool CreateUSB(int driverInstance, ICommunicationsContext context)
        {
            // The driver instance picks which USB device this port addresses.
            port = new HardwareInterface_USB(driverInstance);
            if (port == null) return false;
            return Create(context);
        }

        public bool CreateRS232(string portName, PortMode_t portMode, ICommunicationsContext context)
        {
            // The mode chosen here is applied later, when Open configures the serial framing.
            port = new HardwareInterface_RS232(portName, portMode);
            if (port == null) return false;
            return Create(context);
        }

        public bool CreateTCP(string peerName, short mpePortNumber, short remotePortNumber,
            uint keepaliveTimeout, int connectTimeout, bool naggle,
            ICommunicationsContext context)
        {
            // The TCP constructor parses peerName as a literal IP address, so a host name throws
            // from here rather than returning false.
            port = new HardwareInterface_TCP(peerName, mpePortNumber, remotePortNumber, keepaliveTimeout, connectTimeout, naggle);
            if (port == null) return false;
            return Create(context);
        }

        public bool CreatePCI(int driverInstance, ICommunicationsContext context)
        {
            port = new HardwareInterface_PCI(driverInstance);
            if (port == null) return false;
            return Create(context);
        }

        public bool CreateFINS(string peerName, short portNumber, byte destinationUnitAddress,
            ICommunicationsContext context)
        {
            // The FINS destination unit address is handed straight to that interface.
            port = new HardwareInterface_FINS(peerName, portNumber, destinationUnitAddress);
            if (port == null) return false;
            return Create(context);
        }

        public bool Open(CommunicationsCapability_t capabilities,
            ICommunicationsContext context)
        {
            if (port == null) return false;
            // Returns false without a created port; otherwise the port decides which of the
            // requested capabilities it can open.
            return port.Open(capabilities, context);
        }

        public void Close(CommunicationsCapability_t capabilities)
        {
            // With no port this is a no-op, so Close can be called before or after Create.
            if (port != null) port.Close(capabilities);
        }

        public bool Read(Channel_t channel, out string buffer,
            ICommunicationsContext context)
        {
            // Assigned first because an out parameter needs a value on every path, including the
            // busy and no-MPE returns.
            buffer = "";

            // While the command queue owns this channel, the call sleeps one poll interval and
            // reports success with an empty buffer, so polling loops treat it as "nothing yet"
            // instead of stealing the command's reply.
            if (commandQueue.IsBusy(channel))
            {
                Thread.Sleep(context.PollTimeoutMilliSeconds);
                return true;
            }

            // false is returned only when no MPE protocol exists or the protocol read fails.
            return (mpeProtocol != null) ? mpeProtocol.Read(channel, ref buffer, context) : false;
        }

        /// <summary>
        /// Same busy-channel rule as the string overload; bufferLength 0 after a true return means
        /// no data this poll.
        /// </summary>
        public bool Read(Channel_t channel, ref char[] buffer, out int bufferLength,
            ICommunicationsContext context)
        {
            bufferLength = 0;

            if (commandQueue.IsBusy(channel))
            {
                Thread.Sleep(context.PollTimeoutMilliSeconds);
                return true;
            }

            return (mpeProtocol != null) ? mpeProtocol.Read(channel, ref buffer, out bufferLength, context) : false;
        }

        /// <summary>
        /// Byte overload of the same rule; the caller owns buffer, and bufferLength tells how much
        /// of it was filled.
        /// </summary>
        public bool Read(Channel_t channel, ref byte[] buffer, out int bufferLength,
                        ICommunicationsContext context)
        {
            bufferLength = 0;

            if (commandQueue.IsBusy(channel))
            {
                Thread.Sleep(context.PollTimeoutMilliSeconds);
                return true;
            }

            return (mpeProtocol != null) ? mpeProtocol.Read(channel, ref buffer, out bufferLength, context) : false;
        }

        public bool Write(Channel_t channel, string buffer,
            ICommunicationsContext context)
        {
            bool result;

            // Without MPE there is no write lock to take, so the method returns false before
            // locking.
            if (mpeProtocol != null)
            {
                //serialize access to the write channel across thread boundaries
                lock (mpeProtocol.writeLock)
                {
                    result = mpeProtocol.Write(channel, buffer, context);
                }
            }
            else
            {
                return false;
            }

            return result;
        }

        public bool Write(Channel_t channel, char[] buffer, int bufferLength,
            ICommunicationsContext context)
        {
            bool result;

            if (mpeProtocol != null)
            {
                //serialize access to the write channel across thread boundaries
                lock (mpeProtocol.writeLock)
                {
                    // bufferLength lets the caller send only the front part of a larger char
                    // array.
                    result = mpeProtocol.Write(channel, buffer, bufferLength, context);
                }
            }
            else
            {
                return false;
            }

            return result;
        }

        public bool Write(Channel_t channel, byte[] buffer, int offset, int length,
            ICommunicationsContext context)
        {
            bool result;

            if (mpeProtocol != null)
            {
                //serialize access to the write channel across thread boundaries
                lock (mpeProtocol.writeLock)
                {
                    // offset and length select a slice of buffer; the lock is the same one used by
                    // the other Write overloads.
                    result = mpeProtocol.Write(channel, buffer, offset, length, context);
                }
            }
            else
            {
                return false;
            }

            return result;
        }

        public bool AddEventHandler(
            JalvadorEventArgs.JalvadorEventType_t eventType,
            EventHandler<JalvadorEventArgs> handler)
        {
            // Returns false when no port exists, so the handler was never registered.
            if (port != null)
            {
                port.AddEventHandler(eventType, handler);
                return true;
            }
            return false;
        }

        public bool SetChannelMode(ChannelMode_t channelMode, bool sync, bool force,
            ICommunicationsContext context)
        {
            if (mpeProtocol != null)
            {
                // sync and force are passed through unchanged; the MPE protocol decides what they
                // mean for the controller.
                return mpeProtocol.SetChannelMode(channelMode, sync, force, context);
            }
            else
            {
                return false;
            }
        }

        public void SetInternalChannelMode(ChannelMode_t channelMode, bool sync)
        {
            if (mpeProtocol != null)
            {
                // Unlike SetChannelMode this returns nothing, and does nothing silently when MPE
                // is absent.
                mpeProtocol.SetInternalChannelMode(channelMode, sync);
            }
        }

        public ChannelMode_t GetChannelMode()
        {
            // off is reported both when MPE is absent and when the protocol is actually in off
            // mode.
            if (mpeProtocol != null)
                return mpeProtocol.channelMode;
            else
                return ChannelMode_t.off;
        }

        public bool IsAnyOpen(CommunicationsCapability_t capabilities)
        {
            // Both checks report false when no port has been created.
            return port != null ? port.IsAnyOpen(capabilities) : false;
        }

        public bool AreAllOpen(CommunicationsCapability_t capabilities)
        {
            return port != null ? port.AreAllOpen(capabilities) : false;
        }

        public PortType_t portType
        {
            get
            {
                // none marks that no Create method has run.
                if (port != null)
                    return port.portType;
                else
                    return PortType_t.none;
            }
        }

        public void SetMpeReceiveChannelDispatcher(Channel_t channel, MpeReceiveChannelDispatcher dispatcher)
        {
            // Registers a dispatcher for one receive channel; without MPE the call is ignored.
            if (mpeProtocol != null)
                mpeProtocol.SetDispatchControllerToPcChannel(channel, dispatcher);
        }

        public bool MpeDispatchControllerToPc(ICommunicationsContext context)
        {
            // Runs one dispatch pass through the MPE protocol; false when MPE is absent or the
            // pass fails.
            return (mpeProtocol != null) ?
                mpeProtocol.DispatchControllerToPc(context) : false;
        }

        public bool ProgramFromPcToController(IEnumerable<ProgramProtocol.ProgramEntry> programList,
            PROJECT_ENCRYPTION.KeyType_t keyType, string key, bool newAll,
            ProgramProtocol.ProgramTransferType_t programTransferType,
            ICommunicationsContext context)
        {
            // Two nested checks: program transfers need both the MPE protocol and its program
            // protocol, and either missing yields false.
            return (mpeProtocol != null) ? (((mpeProtocol.programProtocol == null) ? false :
                mpeProtocol.programProtocol.ProgramLoad(programList, keyType, key, newAll, programTransferType,
                context))) : false;
        }

        public bool ProgramFromPcToController(ProgramProtocol.ProgramEntry[] programArray,
            PROJECT_ENCRYPTION.KeyType_t keyType, string key, bool newAll,
            ProgramProtocol.ProgramTransferType_t programTransferType,
            ICommunicationsContext context)
        {
            // Array overload: the array is copied into a List with ToList so the same ProgramLoad
            // path runs.
            return (mpeProtocol != null) ? (((mpeProtocol.programProtocol == null) ? false :
                mpeProtocol.programProtocol.ProgramLoad(programArray.ToList(), keyType, key, newAll, programTransferType,
                context))) : false;
        }

        public bool ProgramFromControllerToPc(IEnumerable<ProgramProtocol.ProgramEntry> programList,
            ProgramProtocol.ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            // Reads programs from the controller back into the entries given, under the same two
            // null checks.
            return (mpeProtocol != null) ? (((mpeProtocol.programProtocol == null) ? false :
                mpeProtocol.programProtocol.ProgramSave(programList, programTransferType, context))) : false;
        }

        public bool ProgramComparePcAndController(IEnumerable<ProgramProtocol.ProgramEntry> programList, 
            ProgramProtocol.ProgramTransferType_t programTransferType, 
            ICommunicationsContext context)
        {
            // Compares the PC entries with what the controller holds; false also covers a missing
            // protocol.
            return (mpeProtocol != null) ? (((mpeProtocol.programProtocol == null) ? false :
                mpeProtocol.programProtocol.ProgramCheck(programList, programTransferType, context))) : false;
        }

        public bool GetProgramCRC(string programName, ProgramProtocol.ProgramTransferType_t programTransferType, out UInt16 crc, ICommunicationsContext context)
        {
            // crc is set to 0 up front because the false branches do not assign it, and out
            // parameters must be assigned before returning.
            crc = 0;
            return (mpeProtocol != null) ? (((mpeProtocol.programProtocol == null) ? false :
                mpeProtocol.programProtocol.GetProgramCRC(programName, programTransferType, out crc,
                context))) : false;
        }

        public bool GetProgramCRC(ProgramProtocol.ProgramEntry program, ProgramProtocol.ProgramTransferType_t programTransferType, out UInt16 crc, ICommunicationsContext context)
        {
            // Same as the name-based overload, but identifies the program by its entry.
            crc = 0;
            return (mpeProtocol != null) ? (((mpeProtocol.programProtocol == null) ? false :
                mpeProtocol.programProtocol.GetProgramCRC(program, programTransferType, out crc,
                context))) : false;
        }

        public bool SystemSoftwareFromPcToController(string filename, ICommunicationsContext context)
        {
            // The protocol exists only when the port reported CanSystemSoftwareDownload during
            // Create.
            return (systemSoftwareProtocol != null) ?
                systemSoftwareProtocol.Load(filename, context) : false;
        }

        public Int64 systemSoftwareChecksum
        {
            get
            {
                // -1 distinguishes "no system software protocol" from any checksum the protocol
                // reports.
                return (systemSoftwareProtocol == null) ?
                    -1 : systemSoftwareProtocol.checksum;
            }
        }

        // Start a text file loader transfer
        public bool TextFileLoader(
            Stream pc_stream,
            TextFileLoaderProtocol.transfer_mc_area mc_area,
            string mc_file,
            TextFileLoaderProtocol.transfer_protocol protocol,
            bool compression,
            int compression_level,
            bool decompression,
            bool timeout,
            int timeout_seconds,
            TextFileLoaderProtocol.transfer_direction direction,
            bool send_char_back_on_receive,
            ICommunicationsContext context,
            ManualResetEvent done
            )
        {
            // All transfer options pass straight through; done is handed on so the caller can wait
            // for the transfer's end, and false comes back at once when the port had no text file
            // loader capability.
            return (textFileLoaderProtocol != null) ?
                textFileLoaderProtocol.Transfer(pc_stream, mc_area, mc_file, protocol,
                compression, compression_level, decompression, timeout,
                timeout_seconds, direction, send_char_back_on_receive,
                context, done) : false;
        }

        // Behave like there was no running transfer and
        // a timeout if so
        public void AbortTextFileLoader()
        {
            if (textFileLoaderProtocol != null)
            {
                // Ignored when the port has no text file loader protocol.
                textFileLoaderProtocol.AbortPreviousTransfer();
            }
        }
    }

    /// <summary>
    /// Serial implementation: it can run only MPE and system software download, over a single
    /// SerialPort whose framing is reprogrammed when the port mode changes.
    /// </summary>
    internal class HardwareInterface_RS232 : HardwareInterface // hide type internal
    {
        /// <summary>
        /// currentFifoLength is set to one of these by SetPortMode; both values are 16 here.
        /// </summary>
        private const int mpeFifoLength = 16;
        private const int downloadFifoLength = 16;

        private string portName;
        private System.IO.Ports.SerialPort port;
        /// <summary>
        /// Each value is an index into serialParameters, so the enum order and the table order must
        /// stay aligned.
        /// </summary>
        private enum SerialParameterIndex_t
        {
            mpeSlow = 0, mpeFast = 1, remoteSlow = 2, remoteFast = 3, downloadSlow = 4, downloadFast = 5
        };
        private class SerialParameter_t
        {
            public int baudrate { get; private set; }
            public byte dataBits { get; private set; }
            public Char parity { get; private set; }
            public byte stopBits { get; private set; }
            public bool xonxoff { get; private set; }
            public SerialParameter_t(int baudrate, byte dataBits, char parity, byte stopBits, bool xonxoff)
            {
                this.baudrate = baudrate;
                this.dataBits = dataBits;
                this.parity = parity;
                this.stopBits = stopBits;
                this.xonxoff = xonxoff;
            }
        };
        /// <summary>
        /// Worked examples: index 0 (mpeSlow) is 9600 baud, 7 data bits, even parity, 2 stop bits
        /// with XOn/XOff; index 4 (downloadSlow) is 9600 baud, 8 data bits, no parity, 2 stop bits
        /// without handshake.
        /// </summary>
        private SerialParameter_t[] serialParameters = new SerialParameter_t[]
        {
            new SerialParameter_t(9600, 7, 'e', 2, true), new SerialParameter_t(38400, 8, 'e', 1, true),
            new SerialParameter_t(9600, 7, 'e', 2, false), new SerialParameter_t(38400, 8, 'e', 1, false),
            new SerialParameter_t(9600, 8, 'n', 2, false), new SerialParameter_t(38400, 8, 'e', 1, false)
        };
        /// <summary>
        /// -1 means no table entry has been applied yet, so the first SetupConnection never hits
        /// the "same index" shortcut.
        /// </summary>
        private int currentPortParameterIndex = -1;

        /// <summary>
        /// Remembers whether slow or fast was chosen last; normal and download reuse that speed.
        /// </summary>
        private PortMode_t underlyingPortMode = PortMode_t.none;

        /// <summary>
        /// Signalled by the DataReceived handler and reset by ReadPort, letting a read wait for
        /// data instead of spinning.
        /// </summary>
        private System.Threading.ManualResetEvent receiveEvent = new System.Threading.ManualResetEvent(false);

        public HardwareInterface_RS232(string portName, PortMode_t portMode)
        {
            this.portType = PortType_t.rs232;
            this.portName = portName;
            this.portMode = portMode;
        }

        /// <summary>
        /// Requires the MPE interface to be open. If the new mode cannot be applied, the previous
        /// mode is applied again, and currentFifoLength is always updated from whichever mode is
        /// now stored.
        /// </summary>
        public override bool SetPortMode(PortMode_t portMode, ICommunicationsContext context)
        {
            if (!IsAnyOpen(CommunicationsCapability_t.mpe)) return false;

            bool result = SetupConnection(portMode, context);
            if (result)
            {
                this.portMode = portMode;
            }
            else
            {
                // The result of this restore attempt is ignored; the method still reports the
                // failed switch.
                SetupConnection(this.portMode, context);
            }
            if (this.portMode == PortMode_t.download)
            {
                currentFifoLength = downloadFifoLength;
                return result;
            }
            else
            {
                currentFifoLength = mpeFifoLength;
                return result;
            }
        }

        /// <summary>
        /// Only one open is allowed for each instance: any open capability makes this fail with an
        /// error.
        /// </summary>
        private bool OpenPort(ICommunicationsContext context)
        {
            if (IsAnyOpen(CommunicationsCapability_t.all))
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(),
                        Properties.Resources.ErrSerialPortCanOnlyBeOpenedOnce));
                return false;
            }

            try { port = new System.IO.Ports.SerialPort(portName); }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }

            // Set some parameters needed for proper operation
            port.ReadBufferSize = 1024;
            port.WriteBufferSize = 1024;

            // Hooked before opening so no incoming data goes unsignalled.
            port.DataReceived += port_DataReceived;

            // Runs before Open, so SetupConnection only sets parameters. Because
            // underlyingPortMode starts as none, opening in normal or download mode fails here
            // until slow or fast has been chosen.
            if (!SetupConnection(portMode, context)) return false;

            // And open the port
            port.Open();
            // Reads and discards whatever arrived before the port was ready.
            port.ReadExisting(); // Flush

            return true;
        }
        private void port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // Runs on the SerialPort's event thread; it only sets the event, and ReadPort does the
            // reading.
            receiveEvent.Set();
        }
        protected override bool OpenMPE(ICommunicationsContext context)
        {
            // Opening MPE opens the whole serial port; the other capabilities below are not
            // offered.
            return OpenPort(context);
        }
        protected override bool OpenMemory(ICommunicationsContext context)
        {
            return false;
        }
        protected override bool OpenTextFileLoader(ICommunicationsContext context)
        {
            return false;
        }
        protected override bool OpenTextFileLoaderNP(ICommunicationsContext context)
        {
            return false;
        }

        private void ClosePort()
        {
            // Sets port to null after closing, so a later OpenPort builds a new SerialPort.
            if (port != null)
            {
                port.Close();
                port = null;
            }
        }
        protected override void CloseMPE()
        {
            // Closes only while MPE counts as open.
            if (IsAnyOpen(CommunicationsCapability_t.mpe))
                ClosePort();
        }
        protected override void CloseMemory()
        {
            // Nothing needed
        }
        protected override void CloseTextFileLoader()
        {
            // Nothing needed
        }
        protected override void CloseTextFileLoaderNP()
        {
            // Nothing needed
        }

        public override bool CanMemory()
        {
            return false;
        }
        public override bool CanMpe()
        {
            return true;
        }
        public override bool CanTextFileLoader()
        {
            return false;
        }
        public override bool CanTextFileLoaderNP()
        {
            return false;
        }
        public override bool CanSystemSoftwareDownload()
        {
            return true;
        }

        /// <summary>
        /// The event is reset before checking BytesToRead, so data that arrives after the check
        /// still wakes the wait. If nothing is buffered and the wait times out, bufferLength is 0
        /// and true is returned; otherwise up to buffer.Length bytes are read and bufferOffset is
        /// set to 0.
        /// </summary>
        private bool ReadPort(
            ref byte[] buffer, ref int bufferOffset, ref int bufferLength,
            ICommunicationsContext context)
        {
            try
            {
                receiveEvent.Reset();
                // The wait lasts the context's poll timeout; any exception is logged to
                // context.Error and turns into false.
                if (port.BytesToRead == 0 && !receiveEvent.WaitOne(context.PollTimeoutMilliSeconds))
                    bufferLength = 0;
                else
                    bufferLength = port.Read(buffer, bufferOffset = 0, buffer.Length);
            }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return true;
        }
        protected override bool ReadMPE(
            ref byte[] buffer, ref int bufferOffset, ref int bufferLength,
            ICommunicationsContext context)
        {
            // Refuses to read unless MPE is open.
            if (!IsAnyOpen(CommunicationsCapability_t.mpe)) return false;

            return ReadPort(ref buffer, ref bufferOffset, ref bufferLength, context);
        }
        protected override bool ReadTextFileLoader(ref byte[] buffer, ref int bufferOffset,
            ref int bufferLength, ICommunicationsContext context)
        {
            return false;
        }
        protected override bool ReadTextFileLoaderNP(ref byte[] buffer, ref int bufferOffset,
            ref int bufferLength, ICommunicationsContext context)
        {
            return false;
        }

        private bool WritePort(
            byte[] buffer, int bufferOffset, int bufferLength,
            ICommunicationsContext context)
        {
            try
            {
                // A failed or timed-out write is reported through context.Error and turns into
                // false.
                port.Write(buffer, bufferOffset, bufferLength);
            }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return true;
        }
        protected override bool WriteMPE(
            byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            // Refuses to write unless MPE is open.
            if (!IsAnyOpen(CommunicationsCapability_t.mpe)) return false;

            return WritePort(buffer, bufferOffset, bufferLength, context);
        }
        protected override bool WriteTextFileLoader(byte[] buffer, int bufferOffset,
            int bufferLength, ICommunicationsContext context)
        {
            return false;
        }
        protected override bool WriteTextFileLoaderNP(byte[] buffer, int bufferOffset,
            int bufferLength, ICommunicationsContext context)
        {
            return false;
        }

        /// <summary>
        /// Maps a port mode to a serialParameters entry and applies it. Example: slow picks index 0
        /// and stores slow; a later download then picks index 4 (downloadSlow). normal or download
        /// with no earlier slow or fast returns false. If the port is already open with the same
        /// entry, nothing is changed.
        /// </summary>
        private bool SetupConnection(PortMode_t portMode, ICommunicationsContext context)
        {
            // Setup serial parameters in conjunction with the specified port mode
            if (port.IsOpen && underlyingPortMode == portMode)
                return true; // Nothing to do
            // Every switch case either assigns this index or returns false.
            int newPortParameterIndex = 0;
            switch (portMode)
            {
                case PortMode_t.normal:
                    switch (underlyingPortMode)
                    {
                        case PortMode_t.slow:
                            newPortParameterIndex = (int)SerialParameterIndex_t.mpeSlow;
                            break;
                        case PortMode_t.fast:
                            newPortParameterIndex = (int)SerialParameterIndex_t.mpeFast;
                            break;
                        default: return false;
                    }
                    break;
                case PortMode_t.slow:
                    newPortParameterIndex = (int)SerialParameterIndex_t.mpeSlow;
                    underlyingPortMode = PortMode_t.slow;
                    break;
                case PortMode_t.fast:
                    newPortParameterIndex = (int)SerialParameterIndex_t.mpeFast;
                    underlyingPortMode = PortMode_t.fast;
                    break;
                case PortMode_t.download:
                    switch (underlyingPortMode)
                    {
                        case PortMode_t.slow:
                            newPortParameterIndex = (int)SerialParameterIndex_t.downloadSlow;
                            break;
                        case PortMode_t.fast:
                            newPortParameterIndex = (int)SerialParameterIndex_t.downloadFast;
                            break;
                        default: return false;
                    }
                    break;
            }
            // Different modes can share an entry (normal after slow is mpeSlow again), so
            // reopening is skipped when the entry does not change.
            if (port.IsOpen && currentPortParameterIndex == newPortParameterIndex)
                return true; // Nothing to do
            // The index is stored before parameters are applied, so a failure on an invalid stop
            // bit count below still leaves it updated.
            currentPortParameterIndex = newPortParameterIndex;
            bool wasOpen = port.IsOpen;
            if (wasOpen)
            {
                // An open port is closed while its parameters change, then reopened at the end.
                port.Close();
                //free any memory from the thread that is no longer using the port
                System.GC.Collect();
                //wait for any remaining finalization to take place before re-using the port
                System.GC.WaitForPendingFinalizers();
            }
            // Setup the parameter based upon the index
            port.BaudRate = serialParameters[newPortParameterIndex].baudrate;
            // Stop bits in the table are 1, 2 or 15; any other value logs ErrInvalidStopBits and
            // returns false.
            port.DataBits = serialParameters[newPortParameterIndex].dataBits;
            switch (serialParameters[newPortParameterIndex].stopBits)
            {
                case 1:
                    port.StopBits = System.IO.Ports.StopBits.One;
                    break;
                case 15:
                    port.StopBits = System.IO.Ports.StopBits.OnePointFive;
                    break;
                case 2:
                    port.StopBits = System.IO.Ports.StopBits.Two;
                    break;
                default:
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(),
                        Properties.Resources.ErrInvalidStopBits));
                    return false;
            }
            // Parity letters are accepted in upper or lower case.
            switch (serialParameters[newPortParameterIndex].parity)
            {
                case 'E':
                case 'e':
                    port.Parity = System.IO.Ports.Parity.Even;
                    break;
                case 'O':
                case 'o':
                    port.Parity = System.IO.Ports.Parity.Odd;
                    break;
                case 'N':
                case 'n':
                    port.Parity = System.IO.Ports.Parity.None;
                    break;
                case 'M':
                case 'm':
                    port.Parity = System.IO.Ports.Parity.Mark;
                    break;
                case 'S':
                case 's':
                    port.Parity = System.IO.Ports.Parity.Space;
                    break;
            }
            // The table's xonxoff flag selects software flow control; no hardware handshake is
            // used.
            port.Handshake = serialParameters[newPortParameterIndex].xonxoff ?
                System.IO.Ports.Handshake.XOnXOff : System.IO.Ports.Handshake.None;
            // Both modem control lines are held low on every setup.
            port.DtrEnable = false;
            port.RtsEnable = false;
            if (wasOpen)
            {
                // Only a port that was open before is reopened and flushed; during OpenPort the
                // caller opens it.
                port.Open();
                port.ReadExisting(); // Flush
            }

            return true;
        }

    }

    /// <summary>
    /// TCP implementation: each capability gets its own socket and port number, connected on demand
    /// by OpenTCP and closed independently.
    /// </summary>
    internal class HardwareInterface_TCP : HardwareInterface
    {
        /// <summary>
        /// Explicit layout places the three 32-bit fields at offsets 0, 4 and 8, giving the 12-byte
        /// block that the KeepAliveValues IOControl expects.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        class tcp_keepalive
        {
            [System.Runtime.InteropServices.FieldOffset(0)] public uint onoff;
            [System.Runtime.InteropServices.FieldOffset(4)] public uint keepalivetime;
            [System.Runtime.InteropServices.FieldOffset(8)] public uint keepaliveinterval;
            /// <summary>
            /// Marshals this object into unmanaged memory and copies those 12 bytes into a managed
            /// array, freeing the unmanaged block afterward.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] buffer = new byte[12];
                IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(12);
                System.Runtime.InteropServices.Marshal.StructureToPtr(this, ptr, false);
                System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, 12);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                return buffer;
            }
            public tcp_keepalive(uint onoff, uint keepalivetime, uint keepaliveinterval)
            {
                this.onoff = onoff;
                this.keepalivetime = keepalivetime;
                this.keepaliveinterval = keepaliveinterval;
            }
        };

        // Utilized based upon peerName.
        private System.Net.IPAddress peerAddress;

        /// <summary>
        /// Each socket stays null until its Open call succeeds and is reset to null by CloseTCP.
        /// </summary>
        protected System.Net.Sockets.Socket mpeSocket, remoteSocket, tflSocket, tflnpSocket;

        /// <summary>
        /// Selected by SetPortMode: 128 outside download mode and 64 in download mode.
        /// </summary>
        private const int mpeFifoLength = 128;
        private const int downloadFifoLength = 64;

        /// <summary>
        /// Defaults for each port; the constructor overrides only the MPE and remote ports, and
        /// only with non-zero values.
        /// </summary>
        protected short mpePortNumber = JalvadorData_t.TcpMPEPort;
        protected short remotePortNumber = JalvadorData_t.TcpREMOTEPort;
        protected short tflPortNumber = JalvadorData_t.TcpTFLPort;
        protected short tflnpPortNumber = JalvadorData_t.TcpTFLNPPort;
        /// <summary>
        /// Replaced by the constructor argument; 0 turns off the keepalive setup in OpenTCP.
        /// </summary>
        protected uint keepaliveTimeout = 500;
        protected int connectTimeout = 5000;

        /// <summary>
        /// Passed inverted to OpenTCP for MPE: true keeps Nagle buffering on the MPE socket.
        /// </summary>
        private bool naggle;

        public HardwareInterface_TCP(string peerName,
            short mpePortNumber, short remotePortNumber,
            uint keepaliveTimeout, int connectTimeout, bool naggle)
        {
            this.portType = PortType_t.ethernetIpv4Tcp;
            // forceACK_timeout and blocking_mode come from the base class; their effect is decided
            // there.
            forceACK_timeout = 10;

            this.keepaliveTimeout = keepaliveTimeout;
            this.connectTimeout = connectTimeout;
            this.naggle = naggle;
            blocking_mode = true;

            // Parse accepts only a numeric IP address, so peerName cannot be a host name.
            peerAddress = System.Net.IPAddress.Parse(peerName);

            // A port argument of 0 keeps the default from JalvadorData_t.
            this.mpePortNumber = mpePortNumber == 0 ? this.mpePortNumber : mpePortNumber;
            this.remotePortNumber = remotePortNumber == 0 ? this.remotePortNumber : remotePortNumber;
        }
        /// <summary>
        /// Connects the given socket slot with a connect timeout: the socket is made non-blocking,
        /// the connect is started, Poll is repeated until the socket is writable, and blocking mode
        /// is restored. If the slot already holds a socket, true is returned without checking its
        /// connection. On any failure the socket is closed, the slot reset to null, and the reason
        /// added to context.Error.
        /// </summary>
        protected bool OpenTCP(ref System.Net.Sockets.Socket socket,
            short port,
            // Without mpe control channel, disabling nagle is enough for TFL
            // and remote command without slowing them down too much
            bool disable_nagle,
            ICommunicationsContext context)
        {
            if (socket != null) return true;

            try
            {
                socket = new System.Net.Sockets.Socket(
                    System.Net.Sockets.AddressFamily.InterNetwork,
                    System.Net.Sockets.SocketType.Stream,
                    System.Net.Sockets.ProtocolType.IP);

                // After any socket is open, let the TCP stack send keep alives
                // to close down any connections for someone just going away without
                // closing them gracefully. Not too aggresive.
                if (keepaliveTimeout > 0)
                {
                    // This appears to work confidently with the KeepAliveValues case
                    // Did not study the boolean case though.
                    socket.IOControl(System.Net.Sockets.IOControlCode.KeepAliveValues,
                            new tcp_keepalive(1, keepaliveTimeout, keepaliveTimeout).GetBytes(), null);
                }

                socket.Blocking = false; // Connect with a timer to override any TCP stack's problems.

                //The NoDelay option disables the buffering of the send buffer (Nagle algorithm).
                socket.NoDelay = disable_nagle;

                // The 4-byte integer value 1 passed as the ioctl's input.
                byte[] keepAlive = BitConverter.GetBytes((int)1);
                int bytesReturned = 0;
                // This raw socket ioctl is issued on the native handle with a 4-byte integer value
                // of 1. Its return value and bytesReturned are ignored, and a host without Winsock
                // is skipped, so a failure here does not stop the connect.
                try
                {
                    Windows.Native.Winsock.WSAIoctl(socket.Handle, 0x98000017, keepAlive, keepAlive.Length, null,
                                            0, out bytesReturned, IntPtr.Zero, IntPtr.Zero);
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                }

                // Ports above 32767 arrive as negative shorts; read back as unsigned they are 0..65535.
                System.Net.IPEndPoint ep = new System.Net.IPEndPoint(peerAddress, (ushort)port);

                try
                {
                    socket.Connect(ep);
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    // Only error code 10035 is tolerated here; any other connect exception closes
                    // the socket and returns false, and the poll loop below decides the outcome.
                    if (!e.ErrorCode.Equals(10035))
                    {
                        context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                        CloseTCP(ref socket);
                        return false;
                    }
                }

                // Environment.TickCount is in milliseconds, so the deadline is connectTimeout from
                // now.
                int expire = Environment.TickCount + connectTimeout;
                bool success = false;
                do
                {
                    // 500000 microseconds is half a second per poll, so a 5000 ms connectTimeout
                    // allows about ten polls. A forced cancel is noticed only between polls.
                    success = socket.Poll(500000, System.Net.Sockets.SelectMode.SelectWrite);
                }
                while (!success && !context.CancelReasons.IsForced() && Environment.TickCount < expire);

                if (!success)
                {
                    // A forced cancel and a timeout are reported with different messages.
                    if (context.CancelReasons.IsForced())
                        context.Error.Add(new ErrorContext.MinoLinError(ToString(),
                            Properties.Resources.StrCommandCancelledWhileWaitingForResponse));
                    else
                        context.Error.Add(new ErrorContext.MinoLinError(ToString(),
                            Properties.Resources.ErrTimeoutWaitingForConnect));
                    CloseTCP(ref socket);
                    return false;
                }

                // Some hosts also report a refused connect as writable; the socket error tells.
                int connectError = (int)socket.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Error);
                if (connectError != 0)
                {
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), new System.Net.Sockets.SocketException(connectError).Message));
                    CloseTCP(ref socket);
                    return false;
                }

                // Reads and writes after the connect use blocking mode; ReadTCP still polls first.
                socket.Blocking = true;
            }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                CloseTCP(ref socket);
                return false;
            }
            return true;
        }

        protected override bool OpenMPE(ICommunicationsContext context)
        {
            // MPE disables Nagle unless naggle was requested; both text file loader sockets below
            // always disable it.
            return OpenTCP(ref mpeSocket, mpePortNumber, !naggle, context);
        }

        protected override bool OpenMemory(ICommunicationsContext context)
        {
            return false;
        }

        protected override bool OpenTextFileLoader(ICommunicationsContext context)
        {
            // The text file loader ports are never overridden by the constructor, so they always
            // use the JalvadorData_t defaults.
            return OpenTCP(ref tflSocket, tflPortNumber, true, context);
        }

        protected override bool OpenTextFileLoaderNP(ICommunicationsContext context)
        {
            return OpenTCP(ref tflnpSocket, tflnpPortNumber, true, context);
        }


        /// <summary>
        /// Takes the slot by ref so it can null it, which lets OpenTCP reconnect that slot later;
        /// already-null slots are left alone.
        /// </summary>
        protected void CloseTCP(ref System.Net.Sockets.Socket socket)
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
                //free any memory from the thread that is no longer using the socket
                System.GC.Collect();
                //wait for any remaining finalization to take place before using the socket again
                System.GC.WaitForPendingFinalizers();
            }
        }

        protected override void CloseMPE()
        {
            CloseTCP(ref mpeSocket);
        }

        protected override void CloseTextFileLoader()
        {
            CloseTCP(ref tflSocket);
        }

        protected override void CloseTextFileLoaderNP()
        {
            CloseTCP(ref tflnpSocket);
        }

        protected override void CloseMemory()
        {
            // Nothing needed
        }

        // Note if any TCP functions fail, the socket becomes invalid and must be re-opened
        private bool WriteTCP(System.Net.Sockets.Socket s,
            byte[] buffer, int bufferOffset, int bufferLength,
            ICommunicationsContext context)
        {
            // A null or disconnected socket is reported as ErrSocketClosed rather than throwing.
            if (s == null || !s.Connected)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(),
                            Properties.Resources.ErrSocketClosed));
                return false;
            }

            try
            {
                // A Send that transfers fewer bytes than requested is treated as an error and goes
                // through the same catch.
                if (bufferLength != s.Send(buffer, bufferOffset, bufferLength,
                        System.Net.Sockets.SocketFlags.None))
                    throw new Exception(Properties.Resources.ErrUnknownErrorSendingData);
            }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return true;
        }
        protected override bool WriteMPE(
            byte[] buffer, int bufferOffset, int bufferLength,
            ICommunicationsContext context)
        {
            return WriteTCP(mpeSocket, buffer, bufferOffset, bufferLength, context);
        }
        protected override bool WriteTextFileLoader(byte[] buffer, int bufferOffset,
            int bufferLength, ICommunicationsContext context)
        {
            return WriteTCP(tflSocket, buffer, bufferOffset, bufferLength, context);
        }
        protected override bool WriteTextFileLoaderNP(byte[] buffer, int bufferOffset,
            int bufferLength, ICommunicationsContext context)
        {
            return WriteTCP(tflnpSocket, buffer, bufferOffset, bufferLength, context);
        }

        /// <summary>
        /// Polls the socket for up to the context's poll timeout (milliseconds times 1000 gives the
        /// microseconds Poll takes). If nothing is readable it returns true without touching
        /// bufferOffset or bufferLength, so callers see the values they passed in.
        /// </summary>
        protected bool ReadTCP(System.Net.Sockets.Socket s,
            ref byte[] buffer, ref int bufferOffset, ref int bufferLength,
            ICommunicationsContext context)
        {
            if (s == null || !s.Connected)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(),
                            Properties.Resources.ErrSocketClosed));
                return false;
            }

            try
            {
                if (!s.Poll(context.PollTimeoutMilliSeconds*1000, System.Net.Sockets.SelectMode.SelectRead))
                    return true;
                bufferOffset = 0;
                // Receive fills buffer from its start, up to its full length.
                bufferLength = s.Receive(buffer);
                // A Read operation takes care of its own error handling
                if (bufferLength <= 0)
                {
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(),
                            Properties.Resources.ErrErrorInReceive));
                    return false;
                }
            }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return true;
        }
        protected override bool ReadMPE(
            ref byte[] buffer, ref int bufferOffset, ref int bufferLength,
            ICommunicationsContext context)
        {
            return ReadTCP(mpeSocket, ref buffer, ref bufferOffset, ref bufferLength, context);
        }
        protected override bool ReadTextFileLoader(ref byte[] buffer, ref int bufferOffset,
            ref int bufferLength, ICommunicationsContext context)
        {
            return ReadTCP(tflSocket, ref buffer, ref bufferOffset, ref bufferLength, context);
        }
        protected override bool ReadTextFileLoaderNP(ref byte[] buffer, ref int bufferOffset,
            ref int bufferLength, ICommunicationsContext context)
        {
            return ReadTCP(tflnpSocket, ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        /// <summary>
        /// TCP reports system software download, both text file loader channels and MPE, but not
        /// memory access.
        /// </summary>
        public override bool CanSystemSoftwareDownload()
        {
            return true;
        }
        public override bool CanTextFileLoader()
        {
            return true;
        }
        public override bool CanTextFileLoaderNP()
        {
            return true;
        }
        public override bool CanMpe()
        {
            return true;
        }
        public override bool CanMemory()
        {
            return false;
        }

        /// <summary>
        /// Only the FIFO length changes with the mode; the sockets stay as they are, and the call
        /// always returns true.
        /// </summary>
        public override bool SetPortMode(PortMode_t mode, ICommunicationsContext context)
        {
            // Mostly these don't care about port modes
            if (mode == PortMode_t.download)
                currentFifoLength = downloadFifoLength;
            else
                currentFifoLength = mpeFifoLength;
            return true;
        }
    }
}
