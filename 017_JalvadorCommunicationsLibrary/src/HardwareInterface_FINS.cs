/*
 * Exchanges FINS-framed UDP datagrams with one IPv4 controller. The constructor matches the remote
 * address against the Windows IPv4 route table through WMI (FindInterfaceIndex, then
 * FindInterface) to choose the local address to bind, and takes the FINS source node from that
 * address. OpenMPE must run before any write or read, since WriteFINS and ReadFINS use the socket
 * it creates. WriteMPE, ReadMPE and WritePacket each send a frame built by WriteHeader and
 * WriteFINS, poll for a reply through ReadFINS, retry on "connection already open" end codes, and
 * decode the end code with IsResponseError. All of them serialize on a monitor held on this
 * instance.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Management; // Requires reference to System.Management

namespace Jalvador.CommunicationsLibrary
{
    public class HardwareInterface_FINS : HardwareInterface
    {
        #region Constants

        /// <summary>
        /// Default size of the response buffer WritePacket allocates, and the FIFO length
        /// SetPortMode applies outside download mode.
        /// </summary>
        private const int mpeFifoLength = 514;
        /// <summary>
        /// FIFO length SetPortMode assigns in download mode.
        /// </summary>
        private const int downloadFifoLength = 0;

        #endregion



        /// <summary>
        ///     Destination unit address argument passed to select the required station or group.
        /// </summary>
        public byte destinationUnitAddress;

        // FINS protocol defined node address
        private byte destinationNodeAddress;
        /// <summary>
        /// Last octet of the local IPv4 address, written into header byte 7 (SA1) of every frame.
        /// </summary>
        private byte sourceNodeAddress;

        /// <summary>
        /// remoteEP is the controller every datagram goes to. localEP is the address OpenUDP binds,
        /// and it uses the same port as remoteEP.
        /// </summary>
        private IPEndPoint remoteEP;
        private IPEndPoint localEP;

        // Socket used for UDP communications
        private Socket socket;

        // Comment field for OpenMPE command. This value seems to be used to determine
        // whether Enable Power command has been called. It is only relevant after port has been closed.
        private byte openCommand;

        protected int FindInterfaceIndex(IPAddress remoteAddress)
        {
            // bestDestinationMetric holds the prefix length of the best row, not a route metric.
            // metric1 holds that row's Metric1 value and is used only to break ties.
            int bestDestinationMetric = 0;   // Track metric of the best match destinations
            int interfaceIndex = -1;
            int metric1 = 0;

            /*
             * Generate bit map of remote address
             * */
            byte[] destination = remoteAddress.GetAddressBytes();
            // An IPv6 address yields 16 bytes and is rejected here.
            if (destination.Length != 4) {
                throw new Exception("Address must be IPv4");
            }
            // Whatever the machine byte order, ToInt32 followed by NetworkToHostOrder leaves the
            // first octet in the top byte, so masks compare as plain numbers.
            UInt32 destinationBitMap = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(destination, 0));

            // https://docs.microsoft.com/en-us/dotnet/api/system.management.managementclass.getinstances#examples

            /* 
             * Read routing table
             * */
            ManagementClass mgmtClass = new ManagementClass("Win32_IP4RouteTable");
            foreach (ManagementObject mgmt_object in mgmtClass.GetInstances())
            {
                Console.WriteLine(mgmt_object.ToString());
                IPAddress ip = IPAddress.Parse(mgmt_object["Destination"].ToString());
                IPAddress subnetMask = IPAddress.Parse(mgmt_object["Mask"].ToString());
                UInt32 ipBitMap = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ip.GetAddressBytes(), 0));
                UInt32 subnetBitMap = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(subnetMask.GetAddressBytes(), 0));
                if ((destinationBitMap & subnetBitMap) == (ipBitMap & subnetBitMap))
                {
                    // Address matches subnet
                    int bits = 0;
                    for (UInt32 mask = 0x1; bits < 32 && ((mask & subnetBitMap) == 0); bits++, mask <<= 1) { } // Count bits in the subnet mask
                    bits = 32 - bits;
                    int metric = int.Parse(mgmt_object["Metric1"].ToString());
                    // Found better match
                    if (bits > bestDestinationMetric || (bits == bestDestinationMetric && metric >= metric1)) {
                        // This WMI InterfaceIndex is the value FindInterface matches against
                        // adapter configurations.
                        interfaceIndex = int.Parse(mgmt_object["InterfaceIndex"].ToString());
                        bestDestinationMetric = bits;
                        metric1 = metric;
                    }
                }
            }

            /*
             * Return interface index for adapter that should be bound to receive traffic for the 
             * remote address
             * */
            return interfaceIndex;
        }

        /// <summary>
        /// Scans adapter configurations for one that has ipEnabled set and the given
        /// InterfaceIndex, and returns the first IPv4 entry in its IPAddress list. Returns null
        /// when no adapter or no IPv4 entry matches, which includes an index of -1 from
        /// FindInterfaceIndex.
        /// </summary>
        protected IPAddress FindInterface(int index)
        {
            /* 
             * Get IP address from IP adapter specified by index:
             * https://docs.microsoft.com/en-us/dotnet/api/system.management.managementclass.getinstances#examples
             * */
            ManagementClass mgmtClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mgmt_object in mgmtClass.GetInstances())
            {
                Console.WriteLine(mgmt_object.ToString());
                if ((bool)mgmt_object["ipEnabled"] && index == int.Parse(mgmt_object["InterfaceIndex"].ToString()))
                {
                    // The list can mix IPv4 and IPv6 strings. Entries whose parsed form is not 4
                    // bytes are skipped.
                    foreach (string address_string in (string[])mgmt_object["IPAddress"])
                    {
                        IPAddress trial = IPAddress.Parse(address_string);
                        if (trial.GetAddressBytes().Length == 4)
                            return trial; // Accept first IPv4 that is found from interface that is up
                    }
                }
            }
            return null;
        }

        #region Constructors and Destructor

        /// <summary>
        /// portNumber 0 selects 9600. p_hostname must be an IPv4 literal, because IPAddress.Parse
        /// resolves no names. Construction queries WMI twice, so it needs System.Management and the
        /// Windows WMI classes it reads.
        /// </summary>
        public HardwareInterface_FINS(string p_hostname, Int16 portNumber, byte destinationUnitAddress)
        {
            portType = PortType_t.ethernetIpv4UdpFins;

            portNumber = portNumber == 0 ? Int16.Parse("9600") : portNumber;

            // IPAddress.Parse throws FormatException on anything that is not an address literal,
            // so a host name fails here.
            remoteEP = new IPEndPoint(IPAddress.Parse(p_hostname), portNumber);
            if (remoteEP == null || remoteEP.Address.GetAddressBytes().Length != 4) {
                throw new Exception("Remote address must be IPv4");
            }

            // FINS node address is host order of last byte of IPv4 address
            IPAddress localAddress = FindInterface(FindInterfaceIndex(remoteEP.Address));
            // Binding to the same port number as the controller's (for example 9600 on both ends)
            // makes that the port the controller's replies arrive on.
            localEP = new IPEndPoint(localAddress, portNumber);
            if (localEP == null || remoteEP.Address.GetAddressBytes().Length != 4) {
                throw new Exception("Local address must be IPv4");
            }

            sourceNodeAddress = (byte)(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(localEP.Address.GetAddressBytes(), 0)) & 0xFF);

            destinationNodeAddress = remoteEP.Address.GetAddressBytes()[0];

            // WriteMPE and ReadMPE address this unit. WritePacket and WriteResponse take the unit
            // per call instead.
            this.destinationUnitAddress = destinationUnitAddress;
        }

        #endregion


        /// <summary>
        /// Does nothing and returns true if the socket already exists. Otherwise it creates a
        /// datagram socket, binds it to localEP and resets openCommand. It either returns true or
        /// throws. Bind raises a SocketException if the local address and port cannot be bound, for
        /// example when another socket holds them.
        /// </summary>
        protected bool OpenUDP(ref Socket socket, ICommunicationsContext context)
        {
            if (socket != null)
            {
                return true;
            }

            bool rv = false;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
                socket.Bind(localEP);
                // Default open command is turn on power. This may depend on the version the controller.
                openCommand = 0x01;
                rv = true;
            }
            catch (Exception e)
            {
                // Clearing the ref parameter leaves the caller's field null, so the next OpenMPE
                // call builds a new socket instead of returning true early.
                CloseUDP(socket);
                socket = null;
                throw e;
            }

            return rv;
        }

        protected override bool OpenMPE(ICommunicationsContext context)
        {
            // Passing the field by ref lets OpenUDP store the new socket directly in it.
            return OpenUDP(ref socket, context);
        }

        /// <summary>
        /// Memory and text file loader modes are not implemented. Their open, close, read and write
        /// overrides throw NotSupportedException, and the matching Can* methods report false.
        /// </summary>
        protected override bool OpenMemory(ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        protected override bool OpenTextFileLoader(ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        protected override bool OpenTextFileLoaderNP(ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Resets openCommand so the next OpenUDP call starts from the same value, closes the
        /// socket, and then forces a full garbage collection and waits for finalizers. Setting the
        /// parameter to null does not clear the caller's field.
        /// </summary>
        protected void CloseUDP(Socket socket)
        {
            if (socket != null)
            {
                openCommand = 0x01;  // Ensure default is Enable Power if this is the first reopening after close
                socket.Close();
                socket = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        protected override void CloseMPE()
        {
            CloseUDP(socket);
            // Needed because CloseUDP clears only its own parameter. Without this line, OpenUDP
            // would see a non-null closed socket and return true without reopening.
            socket = null;
        }

        protected override void CloseMemory()
        {
            throw new NotSupportedException();
        }

        protected override void CloseTextFileLoader()
        {
            throw new NotSupportedException();
        }

        protected override void CloseTextFileLoaderNP()
        {
            throw new NotSupportedException();
        }

        /*
         * 0  ICF message type: 0x80 request, 0xC0 response
         * 1  RSV Reserved
         * 2  GCT Permissible number of gateways -- 2? for 1 switch
         * 3  DNA Destination network address
         * 4  DA1 Destination node address
         * 5  DA2 Destination unit address
         * 6  SNA Source network address
         * 7  SA1 Source node address
         * 8  SA2 Source unit address
         * 9  PELRORIX Service ID -- seems to be arbitrary (used 0x55)
         * */
        private int WriteHeader(Boolean request, byte unit, ref Byte[] packet, ICommunicationsContext context)
        {
            // Requires room for the 10 header bytes laid out above. It returns -1 without writing
            // when the array is too short, and otherwise fills bytes 0 to 9 and returns 10, the
            // offset where the command bytes start.
            if (packet.Length < 10)
            {
                return -1;
            }

            packet[0] = (byte)(request ? 0x80 : 0xC0);
            packet[1] = 0x00;
            packet[2] = 0x02;
            packet[3] = 0x00;
            // Use same network address as source destination address is on a different network
            packet[4] = destinationNodeAddress;
            packet[4] = 0x00;
            packet[5] = unit;
            packet[6] = 0x00;
            // SA1 is the local node number taken from the local address in the constructor.
            packet[7] = sourceNodeAddress;
            packet[8] = 0x00;
            // Every frame carries the same service ID, and ReadFINS accepts any datagram without
            // checking it against the request.
            packet[9] = 0x55;
            return 10;
        }

        /// <summary>
        /// Builds one datagram: header, then the optional command bytes, then bufferLength bytes
        /// taken from buffer at bufferOffset. For example, WriteMPE with its 5-byte command and 100
        /// data bytes sends 115 bytes. The socket must already be open. ConstrainedCopy throws when
        /// the slice runs past the end of buffer.
        /// </summary>
        private bool WriteFINS(Boolean request, byte unit, byte[] command, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            // Buffer bytes count only when buffer is non-null, so a null buffer adds nothing even
            // if bufferLength is non-zero.
            byte[] packet = new byte[10 + (command == null ? 0 : command.Length) + (buffer == null ? 0 : bufferLength)];
            int index = WriteHeader(request, unit, ref packet, context);
            if (index != 10)
            {
                return false;
            }
            if (command != null)
            {
                Array.ConstrainedCopy(command, 0, packet, index, command.Length);
                index += command.Length;
            }
            if (buffer != null)
            {
                Array.ConstrainedCopy(buffer, bufferOffset, packet, index, bufferLength);
            }
            // If fewer bytes are sent than the datagram holds, the text of the last Win32 error is
            // recorded in context.Error and the call reports failure.
            if (packet.Length != socket.SendTo(packet, remoteEP)) 
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a response frame (ICF 0xC0) carrying the given bytes with no command prefix. It
        /// holds the instance lock and waits for no reply.
        /// </summary>
        public Boolean WriteResponse(byte unit, byte[] response, int responseLength, ICommunicationsContext context)
        {
            Monitor.Enter(this);
            try
            {
                if (!WriteFINS(false, unit, null, response, 0, responseLength, context))
                {
                    return false;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }

            return true;
        }

        public Boolean WritePacket(byte unit, byte[] request, out byte[] response, out int responseLength, ICommunicationsContext context)
        {
            return WritePacket(unit, request, out response, out responseLength, mpeFifoLength, context);
        }

        /// <summary>
        /// Sends request unchanged after the header, so the caller supplies the command bytes. It
        /// then polls until a non-empty datagram arrives or cancel is set, and resends while the
        /// end code is 0x220F, pausing PollTimeoutMilliSeconds each time. The lock is released in
        /// finally even on the early returns, and the end code is judged after release. response is
        /// replaced by a fresh responseSize array on every call.
        /// </summary>
        public Boolean WritePacket(byte unit, byte[] request, out byte[] response, out int responseLength, int responseSize, ICommunicationsContext context)
        {
            Monitor.Enter(this);
            int responseCode = -1;
            response = new byte[responseSize];
            responseLength = 0;

            try
            {
                do
                {
                    if (!WriteFINS(true, unit, null, request, 0, request.Length, context))
                    {
                        return false;
                    }

                    do
                    {
                        // ReadFINS returns true with length 0 when the poll times out, so this
                        // loop keeps waiting until data arrives or cancel becomes true.
                        if (!ReadFINS(ref response, out responseLength, context))
                        {
                            return false;
                        }
                    } while (responseLength == 0 && cancel == false);

                    // A reply needs at least 14 bytes to carry the end code in bytes 12 and 13.
                    if (responseLength >= 14)
                    {
                        // The main code goes in the high byte and the sub code in the low byte.
                        // For example, bytes 0x22 and 0x0F give 0x220F.
                        responseCode = (response[12] << 8) | response[13];
                        if (responseCode == 0x220F) // Connection already open
                        {
                            Thread.Sleep(context.PollTimeoutMilliSeconds); // Retry 
                        }
                    }
                    else
                    {
                        // With a reply under 14 bytes the retry condition is false, and
                        // IsResponseError then reports the reply as too short.
                        responseCode = -1;
                    }
                } while (responseCode == 0x220F && cancel == false); // Connection already open - Retry
            }
            finally
            {
                Monitor.Exit(this);
            }

            string message;
            // If cancel ended the wait with nothing received, responseLength is 0 and this reports
            // "response too short".
            if (IsResponseError(response, responseLength, out message))
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the caller's bytes behind a fixed five-byte command whose last byte is
        /// openCommand. It retries on 0x220F (connection already open) and on 0x204 (destination
        /// node busy, main 0x02, sub 0x04). The reply is read into a 20-byte array and only its end
        /// code is checked; its data is discarded.
        /// </summary>
        protected override bool WriteMPE(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            Monitor.Enter(this);

            int responseCode = -1;
            byte[] response = new byte[20];
            int responseLength;
            try
            {
                // The command is built once, before the loop, so every retry sends the openCommand
                // value read at entry.
                byte[] command = new byte[] { 0x04, 0x01, 0x54, 0x30, openCommand };
                do
                {
                    if (!WriteFINS(true, destinationUnitAddress, command, buffer, bufferOffset, bufferLength, context))
                    {
                        return false;
                    }
                    do
                    {
                        if (!ReadFINS(ref response, out responseLength, context))
                        {
                            return false;
                        }
                    } while (responseLength == 0 && cancel == false);

                    if (responseLength >= 14)
                    {
                        responseCode = (response[12] << 8) | response[13];
                        if (responseCode == 0x220F || responseCode == 0x204) // Connection already open, Destination node busy
                        {
                            // The sleep paces the resend when the outer loop repeats.
                            Thread.Sleep(context.PollTimeoutMilliSeconds); // Retry 
                        }
                    }
                    else
                    {
                        responseCode = -1;
                    }
                } while ((responseCode == 0x220F || responseCode == 0x204) && cancel == false); // Connection already open, destination node busy - Retry
            }
            finally
            {
                Monitor.Exit(this);
            }

            string message;
            if (IsResponseError(response, responseLength, out message))
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), message));
                return false;
            }

            return true;
        }

        protected override bool WriteTextFileLoader(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        protected override bool WriteTextFileLoaderNP(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true, meaning error, unless the reply is at least 14 bytes and bytes 12 and 13
        /// are both 0x00. message is set in every case. Codes not in the tables keep the "unknown"
        /// text for category or code.
        /// </summary>
        private bool IsResponseError(byte[] packet, int packetLength, out string message)
        {
            // Starts as an error, and only the 0x00/0x00 branch clears it. Normal-completion
            // category with sub code 0x01 (service cancelled) or any other sub code still counts
            // as an error.
            bool rv = true;

            if (packetLength < 14)
            {
                message = Properties.Resources.StrResponseTooShort;
            }
            else
            {
                string category = Properties.Resources.StrUnknown;
                string code = Properties.Resources.StrUnknown;

                byte mainCode = packet[12];
                switch (mainCode)
                {
                    case 0x00:
                        category = Properties.Resources.StrNormalCompletion;
                        switch (packet[13])
                        {
                            case 0x00:
                                code = Properties.Resources.StrNormalCompletion;
                                rv = false;
                                break;
                            case 0x01:
                                code = Properties.Resources.StrServiceCancelled;
                                break;
                        }
                        break;
                    case 0x01:
                        category = Properties.Resources.StrLocalNodeError;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrLocalNodeNotInNetwork;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrTokenTimeout;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrRetriesFailed;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrTooManySendFrames;
                                break;
                            case 0x05:
                                code = Properties.Resources.StrNodeAddressRangeError;
                                break;
                            case 0x06:
                                code = Properties.Resources.StrNodeAddressDuplication;
                                break;
                        }
                        break;
                    case 0x02:
                        category = Properties.Resources.StrDestinationNodeError;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrDestinationNodeNotInNetwork;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrUnitMissing;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrThirdNodeMissing;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrDestinationNodeBusy;
                                break;
                            case 0x05:
                                code = Properties.Resources.StrResponseTimeout;
                                break;
                        }
                        break;
                    case 0x03:
                        category = Properties.Resources.StrControllerError;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrCommunicationsControllerError;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrCPUUnitError;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrController;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrUnitNumberError;
                                break;
                        }
                        break;
                    case 0x04:
                        category = Properties.Resources.StrServiceUnsupported;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrUndefinedCommand;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrNotSupportedByModel_version;
                                break;
                        }
                        break;
                    case 0x05:
                        category = Properties.Resources.StrRoutingTableError;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrDestinationAddressSettingError;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrNoRoutingTables;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrRoutingTableError;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrTooManyRelays;
                                break;
                        }
                        break;
                    case 0x10:
                        category = Properties.Resources.StrCommandFormatError;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrCommandTooLong;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrCommandTooShort;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrElements_dataDoNotMatch;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrCommandFormatError;
                                break;
                            case 0x05:
                                code = Properties.Resources.StrHeaderError;
                                break;
                        }
                        break;
                    case 0x11:
                        category = Properties.Resources.StrParameterError;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrAreaClasificationMissing;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrAccessSizeError;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrAddressRangeError;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrAddressRangeExceeded;
                                break;
                            case 0x06:
                                code = Properties.Resources.StrProgramMissing;
                                break;
                            case 0x09:
                                code = Properties.Resources.StrRelationalError;
                                break;
                            case 0x0A:
                                code = Properties.Resources.StrDuplicateDataAccess;
                                break;
                            case 0x0B:
                                code = Properties.Resources.StrResponseTooLong;
                                break;
                            case 0x0C:
                                code = Properties.Resources.StrParameterError;
                                break;
                        }
                        break;
                    case 0x20:
                        category = Properties.Resources.StrReadNotPossible;
                        switch (packet[13])
                        {
                            case 0x02:
                                code = Properties.Resources.StrProtected;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrTableMissing;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrDataMissing;
                                break;
                            case 0x05:
                                code = Properties.Resources.StrProgramMissing;
                                break;
                            case 0x06:
                                code = Properties.Resources.StrFileMissing;
                                break;
                            case 0x07:
                                code = Properties.Resources.StrDataMismatch;
                                break;
                        }
                        break;
                    case 0x21:
                        category = Properties.Resources.StrWriteNotPossible;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrReadOnly;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrProtected;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrCannotRegister;
                                break;
                            case 0x05:
                                code = Properties.Resources.StrProgramMissing;
                                break;
                            case 0x06:
                                code = Properties.Resources.StrFileMissing;
                                break;
                            case 0x07:
                                code = Properties.Resources.StrFileNameAlreadyExists;
                                break;
                            case 0x08:
                                code = Properties.Resources.StrCannotChange;
                                break;
                        }
                        break;
                    case 0x22:
                        category = Properties.Resources.StrNotExecutableInCurrentMode;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrNotPossibleDuringExecution;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrNotPossibleWhileRunning;
                                break;
                            case 0x03:
                            case 0x04:
                            case 0x05:
                            case 0x06:
                                code = Properties.Resources.StrWrongPLCMode;
                                break;
                            case 0x07:
                                code = Properties.Resources.StrSpecifiedNodeNotPollingNode;
                                break;
                            case 0x08:
                                code = Properties.Resources.StrStepCannotBeExecuted;
                                break;
                            case 0x0F:
                                code = Properties.Resources.StrConnectionAlreadyOpen;
                                break;
                        }
                        break;
                    case 0x23:
                        category = Properties.Resources.StrNoSuchDevice;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrFileDeviceMissing;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrMemoryMissing;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrClockMissing;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrUnitMissing;
                                break;
                        }
                        break;
                    case 0x24:
                        category = Properties.Resources.StrCannotStart_stop;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrTableMissing;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrFileMissing;
                                break;
                        }
                        break;
                    case 0x25:
                        category = Properties.Resources.StrUnitError;
                        switch (packet[13])
                        {
                            case 0x02:
                                code = Properties.Resources.StrMemoryContentsError;
                                break;
                            case 0x03:
                                code = Properties.Resources.StrI_OSettingError;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrTooManyI_OPoints;
                                break;
                            case 0x05:
                                code = Properties.Resources.StrCPUBusError;
                                break;
                            case 0x06:
                                code = Properties.Resources.StrI_ODuplication;
                                break;
                            case 0x07:
                                code = Properties.Resources.StrI_OBusError;
                                break;
                            case 0x09:
                                code = Properties.Resources.StrSYSMACBUSError;
                                break;
                            case 0x0A:
                                code = Properties.Resources.StrCPUBUSUnitError;
                                break;
                            case 0x0D:
                                code = Properties.Resources.StrSYSMACBUSNumberDuplication;
                                break;
                            case 0x0F:
                                code = Properties.Resources.StrMemoryStatusError;
                                break;
                            case 0x10:
                                code = Properties.Resources.StrSYSMACBUSTerminatorError;
                                break;
                        }
                        break;
                    case 0x26:
                        category = Properties.Resources.StrCommandError;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrNoProtection;
                                break;
                            case 0x02:
                                code = Properties.Resources.StrIncorrectPassword;
                                break;
                            case 0x04:
                                code = Properties.Resources.StrProtected;
                                break;
                            case 0x05:
                                code = Properties.Resources.StrServiceAlreadyExecuting;
                                break;
                            case 0x06:
                                code = Properties.Resources.StrServiceStopped;
                                break;
                            case 0x07:
                                code = Properties.Resources.StrNoExecutionRight;
                                break;
                            case 0x08:
                                code = Properties.Resources.StrSettingsNotComplete;
                                break;
                            case 0x09:
                                code = Properties.Resources.StrNecessaryItemsNotSet;
                                break;
                            case 0x0A:
                                code = Properties.Resources.StrNumberAlreadyDefined;
                                break;
                            case 0x0B:
                                code = Properties.Resources.StrErrorWillNotClear;
                                break;
                        }
                        break;
                    case 0x30:
                        category = Properties.Resources.StrAccessRightError;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrNoAccessRight;
                                break;
                        }
                        break;
                    case 0x40:
                        category = Properties.Resources.StrServiceAborted;
                        switch (packet[13])
                        {
                            case 0x01:
                                code = Properties.Resources.StrServiceAborted;
                                break;
                        }
                        break;
                }
                // For example, bytes 0x02 and 0x04 give "02:" followed by the
                // destination-node-error text, "-04:", and the node-busy text.
                message = string.Format("{0:X2}:{1}-{2:X2}:{3}", packet[12], category, packet[13], code);
            }
            return rv;
        }

        /// <summary>
        /// Waits up to PollTimeoutMilliSeconds for the socket to become readable, then receives one
        /// datagram into the start of buffer. A timeout leaves bufferLength 0 and still returns
        /// true, so callers loop on length. Any exception is recorded in context.Error and turns
        /// into false. The buffer is not resized, so its existing length caps what is read.
        /// </summary>
        private bool ReadFINS(ref byte[] buffer, out int bufferLength, ICommunicationsContext context)
        {
            bufferLength = 0;
            try
            {
                // Poll takes microseconds. For example, a 100 ms timeout becomes 100000.
                if (socket.Poll(context.PollTimeoutMilliSeconds * 1000, SelectMode.SelectRead))
                {
                    bufferLength = socket.Receive(buffer);
                }
            }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses TryEnter, so if another call holds the lock it returns true at once and leaves
        /// buffer, offset and length as the caller passed them. Otherwise it sends the MPE command
        /// with no data and waits for a reply or cancel. On success it moves bufferOffset past the
        /// 14 bytes of header, echoed command and end code. For example, a 64-byte datagram gives
        /// offset 14 and length 50.
        /// </summary>
        protected override bool ReadMPE(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            if (!Monitor.TryEnter(this))
            {
                // Prevent reading
                return true;
            }

            string message;
            try
            {
                // This is the same prefix WriteMPE sends, here with no data after it.
                byte[] command = new byte[] { 0x04, 0x01, 0x54, 0x30, openCommand };
                if (!WriteFINS(true, destinationUnitAddress, command, null, 0, 0, context))
                {
                    return false;
                }

                do
                {
                    if (!ReadFINS(ref buffer, out bufferLength, context))
                    {
                        return false;
                    }
                } while (cancel == false && bufferLength == 0);
            }
            finally
            {
                Monitor.Exit(this);
            }

            // The end code is decoded after the lock is released. A reply under 14 bytes,
            // including the 0 left by cancel, is reported as too short.
            if (!IsResponseError(buffer, bufferLength, out message))
            {
                bufferOffset = 14;
                bufferLength = bufferLength - 14;
            }
            else
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), message));
                return false;
            }

            return true;
        }

        protected override bool ReadTextFileLoader(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        protected override bool ReadTextFileLoaderNP(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Of the transfer modes, only MPE is reported as supported. This matches the overrides
        /// that throw NotSupportedException.
        /// </summary>
        public override bool CanSystemSoftwareDownload()
        {
            return false;
        }

        public override bool CanMpe()
        {
            return true;
        }

        public override bool CanMemory()
        {
            return false;
        }

        public override bool CanTextFileLoader()
        {
            return false;
        }

        public override bool CanTextFileLoaderNP()
        {
            return false;
        }

        /// <summary>
        /// Only download mode selects downloadFifoLength. Every other mode selects mpeFifoLength,
        /// and the method always reports success.
        /// </summary>
        public override bool SetPortMode(PortMode_t mode, ICommunicationsContext context)
        {
            // Set max packet size for download mode
            if (PortMode_t.download == mode)
            {
                currentFifoLength = downloadFifoLength;
            }
            else
            {
                currentFifoLength = mpeFifoLength;
            }
            return true;
        }
    }
}
