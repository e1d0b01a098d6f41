/*
 * Wraps the native WinEcatMaster.dll ECAT master for .NET: P/Invoke declarations bind the DLL
 * entry points, and thin static wrappers expose them, most returning the DLL's int status
 * unchanged. All state is static and shared by every instance: the adapter handle written by
 * Start, an open flag, a tick counter and three timers built on first use. A caller lists
 * adapters, either through the DLL's WinPcap lists or through the .NET network interface API, then
 * passes an adapter id to OpenProtocol. OpenProtocol starts the master and a micro timer whose
 * ticks call DispatchProtocol and so the DLL's Scheduler. Slave, ESC memory, CoE SDO, FoE and PDO
 * calls go straight to the DLL with the handle, and CloseProtocol stops the timer before it stops
 * the master.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using MicroLibrary;

namespace BellaDex.WinECAT
{

# region Public Classes (outside WinECAT)

    public class WinECAT
    {
#region WinECAT.Dll helper functions
        /// <summary>
        /// Every native entry point below is bound to WinEcatMaster.dll with the Cdecl convention.
        /// Most public wrappers further down return the int result unchanged. Where the code
        /// inspects a result at all, as in OpenProtocol, CloseProtocol and the adapter list
        /// readers, zero counts as success.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetAdapterStatistic(int nParam);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int StartCtrlThread(int nAdapterIndex);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int StopCtrlThread();

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int CtrlThreadCounter();

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetLibVersion();

        /// <summary>
        /// Start receives the adapter id as an ANSI char buffer and writes two outputs: the adapter
        /// handle and a separate error code. OpenProtocol passes m_nAdapterHandle itself as the
        /// first out argument, so the handle lands directly in shared state.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int Start([MarshalAs(UnmanagedType.LPStr)]StringBuilder AdapterId, out int nAdapterIndex, out int nStatus);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int Stop(int nAdapterIndex);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int Scheduler(int nAdapterIndex);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetMasterState(int nAdapterIndex, out ushort State);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int SetMasterState(int nAdapterIndex, int State, int options);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int RescanNetwork(int nAdapterIndex);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetLibStatus();

        /// <summary>
        /// GetAdapterList hands back a DLL-allocated block of adapter_count fixed-width records,
        /// each adapter_length bytes long. It fills adapter_addr with one address per adapter and
        /// writes a text message into the caller's byte buffer. The block has to be given back
        /// through FreeAdapterList.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetAdapterList(out IntPtr adapter_list, out int adapter_count, out int adapter_length, uint[] adapter_addr, byte[] message, int message_length);

        /// <summary>
        /// Same contract as GetAdapterList, but with two blocks, names and descriptions, that share
        /// one record length. Each block needs its own FreeAdapterList call.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetAdapterListDetails(out IntPtr adapter_name, out IntPtr adapter_description, out int adapter_count, out int adapter_length, uint[] adapter_addr, byte[] message, int message_length);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int FreeAdapterList(IntPtr adapter_list);

        /// <summary>
        /// With [In, Out] and ref, the struct goes to the DLL and the DLL's writes come back into
        /// the managed copy.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetSlave(int nAdapterIndex, ushort nPos, [In, Out] ref SlaveDataNet_t pSlave);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetSlaveCount(int nAdapterIndex, ref ushort pCount);

        /// <summary>
        /// Len travels by reference in both directions, and pData is a caller-owned buffer, read
        /// into or written from.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int ReadEscMem(int nAdapterIndex, int AddrMode, uint Addr, uint Offset, ref int Len, byte[] pData);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int WriteEscMem(int nAdapterIndex, int AddrMode, uint Addr, uint Offset, ref int Len, byte[] pData);

        /// <summary>
        /// SizeParamIndex = 1 tells the marshaller that dataLen holds the number of bytes in data,
        /// so each callback receives an array of exactly that length. A function pointer made from
        /// a delegate stays valid only while the delegate object is reachable, so the caller has to
        /// keep a reference until the segmented read has ended.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ReadCoeSdoSegmentedCallback([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] data, int dataLen);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int BeginReadCoeSdoSegmented(
            int nAdapterIndex, 
            int AddrMode, 
            uint Addr, 
            uint Index, 
            uint SubIndex, 
            int dataType, 
            [MarshalAs(UnmanagedType.FunctionPtr)]ReadCoeSdoSegmentedCallback cb);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int EndReadCoeSdoSegmented(int nAdapterIndex);

        /// <summary>
        /// ReadCoeSdo takes Len by reference, so the buffer size goes in and the DLL can report a
        /// different length back. WriteCoeSdo takes Len by value.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int ReadCoeSdo(int nAdapterIndex, int AddrMode, uint Addr, uint Index, uint SubIndex, ref uint Len, byte[] Data);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int WriteCoeSdo(int nAdapterIndex, int AddrMode, uint Addr, uint Index, uint SubIndex, uint Len, byte[] Data);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetObjDictionary(int nAdapterIndex, uint Addr, ref uint Len, byte[] Data);

        /// <summary>
        /// Each StringBuilder is filled by the DLL, and the int after it tells the DLL that
        /// buffer's length.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetPdoConfig(int nAdapterIndex, int AddrMode, uint Addr, [MarshalAs(UnmanagedType.LPStr)]StringBuilder strTxPdo, int nTxPdoLen, [MarshalAs(UnmanagedType.LPStr)]StringBuilder strRxPdo, int nRxPdoLen);

        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetStats(int nAdapterIndex, ref int stat_length, int[] stat_list);

        /// <summary>
        /// CharSet.Ansi makes the two filename strings marshal as single-byte char pointers;
        /// ReadFile below uses the same setting.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int WriteFile(int nAdapterIndex, int AddrMode, uint Addr, string strFilenameLocal, string strFilenameRemote, uint password);

        [DllImport("WinEcatMaster.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int ReadFile(int nAdapterIndex, int AddrMode, uint Addr, string strFilename, string strFilenameRemote, uint password);

        /// <summary>
        /// All four ref values are outputs written by the DLL: state, status code, progress and
        /// error of the file transfer. AddrMode is uint here but int in WriteFile and ReadFile.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int FileTransferStatus(int nAdapterIndex, uint AddrMode, uint Addr, ref uint pStatus, ref uint pStatusCode, ref uint pProgress, ref uint pError);

        [DllImport("WinEcatMaster.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int FileErrorMessage(int nAdapterIndex, uint AddrMode, uint Addr, StringBuilder pMsg, ref int pLen);


        /// <summary>
        /// The ecat_* entry points address a slave by its position instead of by AddrMode and Addr.
        /// </summary>
        [DllImport("WinEcatMaster.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int ecat_is_slave_online(int nAdapterIndex, ushort position, ref uint pbOnline, ref ushort puALStatus);

        [DllImport("WinEcatMaster.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int ecat_get_slave_state(int nAdapterIndex, ushort position, ref ushort state);

        [DllImport("WinEcatMaster.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int ecat_set_slave_state(int nAdapterIndex, ushort position, ushort state);

        [DllImport("WinEcatMaster.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int ecat_get_slave_axes_info(int nAdapterIndex, ushort position, ref int firstAxis, ref int axisCount);

        [DllImport("WinEcatMaster.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int ecat_get_axis_data(int axis, ref int controlWord, ref int statusWord);

        //it is important that this structure is in platform independent format
        public struct NetworkCardInfo_t
        {
            /// <summary>
            /// U4 pins each numeric field to four bytes, and the two strings marshal as pointers to
            /// ANSI text.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint dwOSVersionInfoSize;

            [MarshalAs(UnmanagedType.U4)]
            public uint dwMajorVersion;

            [MarshalAs(UnmanagedType.U4)]
            public uint dwMinorVersion;

            [MarshalAs(UnmanagedType.U4)]
            public uint dwBuildNumber;

            [MarshalAs(UnmanagedType.U4)]
            public uint dwPlatformId;

            [MarshalAs(UnmanagedType.LPStr)]
            public String szAdapterName;

            [MarshalAs(UnmanagedType.LPStr)]
            public String szMacAddr;
        }

        /// <summary>
        /// StartMicroTimer uses this value as microseconds. The queued and system timers get
        /// MC_SERVO_PERIOD / 1000 instead, which is 4000 / 1000 = 4 by integer division. A period
        /// under 1000 would therefore give those two timers an interval of 0.
        /// </summary>
        const uint MC_SERVO_PERIOD = 4000;	// Modify desired update time in uS (125us up to 16ms), current value 4ms in here
        /// <summary>
        /// StartScheduler passes this value to SetSystemTimerResolution, and StopScheduler passes
        /// the same value to ResetSystemTimerResolution, so the two calls stay paired.
        /// </summary>
        const uint SYSTEM_TIMER_RESOLUTION = 2;	// Modify accuracy resolution in ms for system timer (increase if to slow with test application)

        /// <summary>
        /// Set to the micro timer, which is the same timer StartScheduler and StopScheduler drive.
        /// </summary>
        const TimerTypeEnum_t m_kTimer = TimerTypeEnum_t.MICRO_TIMER ;

        // Slave info struct
	    public struct SlaveDataNet_t
	    {
		    /// <summary>
		    /// GetSlave receives this struct by ref, and C# structs default to sequential layout.
		    /// The order and types of these fields therefore form the layout the DLL writes into,
		    /// so reordering or retyping them changes what each field receives.
		    /// </summary>
		    public string ProductName;
		    public string VendorName;	
		    public uint ProductCode;
		    public uint VendorID;

            public ushort Position;
		    public ushort ConfiguredAddress;
		    public ushort AliasAddress;
		    public ushort AlStatus;
		    public ushort AlStatusCode;
	    }
        // private members
        private static int m_nAdapterHandle = 0;
        /// <summary>
        /// True only after Start has returned zero. It blocks a second OpenProtocol, and
        /// DispatchProtocol and the master state calls check it before calling the DLL.
        /// m_nAdapterHandle on the line above holds the handle Start wrote, and it becomes -1 after
        /// CloseProtocol.
        /// </summary>
        private static bool m_bProtocolOpen = false;

        /// <summary>
        /// Incremented by all three timer callbacks on every tick. The constructor resets it to
        /// zero while no protocol is open.
        /// </summary>
        private static int m_nTimerCounter;

        /// <summary>
        /// At most one instance of each timer exists at a time. Each Start method creates its timer
        /// on first use and afterwards only re-enables it, while the Stop methods leave the
        /// instance allocated.
        /// </summary>
        private static MicroTimer m_microTimer = null;
        private static QueuedTimer m_queuedTimer = null;
        private static SystemTimer m_systemTimer = null;

        //----------------------------------------------------------------------------
        public WinECAT()
        {
            // Creating an instance resets the shared static state, the handle and timer
            // references, unless a protocol is already running.
            if (!m_bProtocolOpen)
            {
                // The constructor puts the handle at 0, whereas CloseProtocol leaves it at -1. The
                // timer callbacks dispatch for any handle above -1.
                m_nAdapterHandle = 0;
                // Clearing the references makes the next Start*Timer call build a fresh timer
                // instead of re-enabling an old one. This happens only while no protocol is open.
                m_microTimer = null;
                m_queuedTimer = null;
                m_systemTimer = null;
                m_nTimerCounter = 0;
            }
        }
        //----------------------------------------------------------------------------
        ~WinECAT()
        {
        }

        //----------------------------------------------------------------------------
        // Timer callback functions 
        //---------------------------------------------------------------------------- 
        private static void OnTimedEvent(object sender, MicroTimerEventArgs timerEventArgs)
        {
            // Runs on each micro timer tick, every MC_SERVO_PERIOD microseconds.
            m_nTimerCounter++;
            // A handle of -1 means CloseProtocol has run, so no dispatch happens. Even with a
            // valid handle, DispatchProtocol returns -1 without calling Scheduler while
            // m_bProtocolOpen is false.
            if (m_nAdapterHandle > -1)
            {
                WinECAT.DispatchProtocol(m_nAdapterHandle);
            }		
        }
        //----------------------------------------------------------------------------
        private static void StartMicroTimer()
        {
            // The first call builds the timer and attaches OnTimedEvent. Later calls, after
            // StopMicroTimer, only re-enable the same instance, so the handler stays attached
            // exactly once and ticks never dispatch twice per period.
            if (m_microTimer == null)
            {
                //Create a new timer using the interval passed from the calling method.
                m_microTimer = new MicroTimer();
                //Tell the timer what to do when it elapses. Thus is the fuction handler
                m_microTimer.MicroTimerElapsed += new MicroTimer.MicroTimerElapsedEventHandler(OnTimedEvent);

                //Set it to go off 4000 microseconds (4 milliseconds) from now.
                m_microTimer.Interval = MC_SERVO_PERIOD;
                //Start the timer.
                m_microTimer.Enabled = true;
            }
            else
            {
                m_microTimer.Enabled = true;
            }
        }
        //----------------------------------------------------------------------------
        private static void StopMicroTimer()
        {
            if (m_microTimer != null)
            {
                  // Disabling stops the timer and waits for a running tick; it stays allocated for the next StartMicroTimer.
                  m_microTimer.Enabled = false;
            }
        }

        //----------------------------------------------------------------------------
        // Timer callback functions 
        //---------------------------------------------------------------------------- 	
        private static void Callback(IntPtr lpParameter, bool TimerOrWaitFired)
        {
            // Queued-timer counterpart of OnTimedEvent, with the same counter and the same handle
            // check.
            m_nTimerCounter++;
            if (m_nAdapterHandle > -1)
            {
                WinECAT.DispatchProtocol(m_nAdapterHandle);
            }	    
        }
        //----------------------------------------------------------------------------
        private static void StartQueuedTimer()
        {
            // The interval is set once, at creation, to 4 from MC_SERVO_PERIOD / 1000. A restart
            // reuses that interval and the same callback.
            if (m_queuedTimer == null )
            {
                m_queuedTimer = new QueuedTimer();
                m_queuedTimer.SetTimerInterval(MC_SERVO_PERIOD / 1000);

                //Tell the timer what to do when it elapses. Thus is the fuction handler
                m_queuedTimer.SetCallback(new QueuedTimer.WAITORTIMERCALLBACK(Callback));
                //Start the timer.
                m_queuedTimer.Start();
            }
            else
            {
                m_queuedTimer.Start();
            }
        }
        //----------------------------------------------------------------------------
        private static void StopQueuedTimer()
        {
            if (m_queuedTimer != null)
            {
                // Stop leaves m_queuedTimer allocated, so StartQueuedTimer can start it again.
                m_queuedTimer.Stop();
            }
        }

        //----------------------------------------------------------------------------
        // Timer callback functions 
        //---------------------------------------------------------------------------- 	
        private static void TimerCallback(object state)
        {
            // System timer counterpart of OnTimedEvent, with the same counter and the same handle
            // check.
            m_nTimerCounter++;
            if (m_nAdapterHandle > -1)
            {
                WinECAT.DispatchProtocol(m_nAdapterHandle);
            }	    
        }
        //----------------------------------------------------------------------------
        private static void StartSystemTimer()
        {
            // Built once, with an interval of MC_SERVO_PERIOD / 1000 = 4 and TimerCallback
            // attached; later calls only restart it.
            if (m_systemTimer == null)
            {
                m_systemTimer = new SystemTimer();
                m_systemTimer.SetTimerInterval(MC_SERVO_PERIOD / 1000);

                //Tell the timer what to do when it elapses. Thus is the fuction handler
                m_systemTimer.SetCallback(new System.Threading.TimerCallback(TimerCallback));
                //Start the timer.
                m_systemTimer.Start();
            }
            else
            {
                m_systemTimer.Start();
            }
        }
        //----------------------------------------------------------------------------
        private static void StopSystemTimer()
        {
            if (m_systemTimer != null)
            {
                m_systemTimer.Stop();
            }
        }
        //----------------------------------------------------------------------------
        // Protocol scheduler and timer functions
        // We need a repeated timer to dispatch the scheduler function in the WinEcat.Dll
        //----------------------------------------------------------------------------
        private static void StartScheduler()
        {
            // Modify accuracy resolution in ms (increase value if scheduler is to slow)
            QueuedTimer.SetSystemTimerResolution(SYSTEM_TIMER_RESOLUTION);
            // The resolution is raised before the first tick can fire. The scheduler always uses
            // the micro timer, whatever the other two timers are doing.
            WinECAT.StartMicroTimer();
        }
        //----------------------------------------------------------------------------
        private static void StopScheduler()
        {
            // CloseProtocol calls this before Stop, so with the timer disabled no tick can call
            // Scheduler while the master is shutting down.
            QueuedTimer.ResetSystemTimerResolution(SYSTEM_TIMER_RESOLUTION);
            WinECAT.StopMicroTimer();
        }

        //----------------------------------------------------------------
        // Convert uint to byte array
        //----------------------------------------------------------------
        public static byte[] GetBytes(uint value)
        {
            byte[] result = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                result[i] = (Byte)((value >> (i * 8)) & 255);
            }
            return result;
        }


        //----------------------------------------------------------------
        // Get a List of active WinPcap network adapters and IP addresses 
        //----------------------------------------------------------------
        public static bool GetAdapterListWinpcap1(out List<string> adapter, uint[] adapter_addr, out string error_message)
        {
            bool ret_value = false;
            adapter = null;

            // Any exception lands in the catch, which returns false with the exception's message.
            // That includes an adapter_addr array shorter than adapter_count. If the exception
            // comes after the list was created, adapter holds the entries added so far.
            try
            {
                IntPtr list;
                int adapter_count, adapter_length;
                byte[] mess = new byte[256];

                // A zero result means the pointer, count and record length are valid. On a nonzero
                // result the method goes straight to the message and returns false with adapter
                // still null.
                if (GetAdapterList(out list, out adapter_count, out adapter_length, adapter_addr , mess, mess.Length) == 0)
                {
                    /* copy data to local list */
                    int nBytes = adapter_count * adapter_length;
                    // Records are fixed width: with 3 adapters of 128 bytes, 384 bytes are copied,
                    // and adapter i starts at byte i * 128.
                    byte[] data = new byte[nBytes];
                    // The copy has to come first, because the next call releases list and every
                    // later read uses data instead.
                    Marshal.Copy(list, data, 0, nBytes);

                    /* Free the adapter list that was allocated by the DLL */
                    FreeAdapterList(list);

                    adapter = new List<string>();

                    /* create list of adapter strings*/
                    for (int i = 0; i < adapter_count; i++)
                    {
                        // adapter_addr[i] is the address the DLL filled in for adapter i, turned
                        // into dotted text through GetBytes.
                        string ip_address = new System.Net.IPAddress(WinECAT.GetBytes(adapter_addr[i])).ToString();

                        adapter.Add(System.Text.Encoding.ASCII.GetString(data, i * adapter_length, adapter_length).Trim(new char[] { '\0' }) + " (" + ip_address +")");
                    }

                    ret_value = true;
                }

                // The DLL's message is returned after success and after a nonzero result alike; a
                // buffer of NULs gives an empty string.
                error_message = System.Text.Encoding.ASCII.GetString(mess).Trim(new char[] { '\0' });
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
            }

            return ret_value;
        }
        //----------------------------------------------------------------
        // Get a List of active WinPcap network adapters, names, descriptions and IP addresses 
        //----------------------------------------------------------------
        public static bool GetAdapterListWinpcap2(out List<string> adapter_name, out List<string> adapter_description, uint[] adapter_addr, out string error_message)
        {
            bool ret_value = false;
            adapter_name = null;
            adapter_description = null;

            try
            {
                IntPtr adapter_name1, adapter_description1;
                int adapter_count, adapter_length;
                byte[] mess = new byte[256];

                // Same flow as GetAdapterListWinpcap1, but two blocks come back and both are
                // copied before being freed.
                if (GetAdapterListDetails(out adapter_name1, out adapter_description1, out adapter_count, out adapter_length, adapter_addr, mess, mess.Length) == 0)
                {
                    /* copy data to local list */
                    int nBytes = adapter_count * adapter_length;
                    // Names and descriptions share adapter_length, so both buffers are
                    // adapter_count * adapter_length bytes.
                    byte[] data1 = new byte[nBytes];
                    byte[] data2 = new byte[nBytes];
                    Marshal.Copy(adapter_name1, data1, 0, nBytes);
                    Marshal.Copy(adapter_description1, data2, 0, nBytes);

                    /* Free the adapter lists that were allocated by the DLL */
                    FreeAdapterList(adapter_name1);
                    // Each block is released separately once both copies are made.
                    FreeAdapterList(adapter_description1);

                    adapter_name = new List<string>();
                    adapter_description = new List<string>();

                    /* create list of adapter strings*/
                    for (int i = 0; i < adapter_count; i++)
                    {
                        string ip_address = new System.Net.IPAddress(WinECAT.GetBytes(adapter_addr[i])).ToString();

                        // The lists hold only the name and the description. Addresses stay in the
                        // caller's adapter_addr array at the same index, which must have at least
                        // adapter_count entries because each one is read.
                        adapter_name.Add(System.Text.Encoding.ASCII.GetString(data1, i * adapter_length, adapter_length).Trim(new char[] { '\0' }));
                        adapter_description.Add(System.Text.Encoding.ASCII.GetString(data2, i * adapter_length, adapter_length).Trim(new char[] { '\0' }));
                    }

                    ret_value = true;
                }

                // As in GetAdapterListWinpcap1, the DLL's message comes back whether or not the
                // call succeeded.
                error_message = System.Text.Encoding.ASCII.GetString(mess).Trim(new char[] { '\0' });
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
            }

            return ret_value;
        }
        //----------------------------------------------------------------
        // Get a List of active network adapters, names and IP addresses 
        //----------------------------------------------------------------
        public static bool GetAdapterListNet(out List<string> adapter, out List<string> adapter_addr, out List<string> id, out List<string> mac_addr, out string error_message)
        {
            bool ret_value = false;
            adapter = null;
            adapter_addr = null;
            id = null;
            mac_addr = null;
            error_message = null;

            try
            {
                // This reader uses the .NET network interface API instead of the DLL, so it needs
                // no open protocol and no WinPcap list.
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

                // After each qualifying card this is the index of the entry just added, so
                // adapter_addr can be updated in step with the other three lists.
                int nValidCardCount = 0;	//count of cards whose status is UP

                int nAdapterCount = nics.Count();

                adapter = new List<string>();
                adapter_addr = new List<string>();
                mac_addr = new List<string>();
                id = new List<string>();

                foreach (NetworkInterface nic in nics)
                {
                    // Only interfaces that are Up and report the Ethernet type qualify, so
                    // wireless, loopback and down interfaces are skipped.
                    if (nic.OperationalStatus == OperationalStatus.Up
                        && nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet/*valid ethernet card*/)
                    {
                        adapter.Add(nic.Name + " " + nic.Description);
                        id.Add(nic.Id);
                        // PhysicalAddress.ToString gives the MAC as hex digits without separators.
                        mac_addr.Add(nic.GetPhysicalAddress().ToString());
                        // An empty placeholder keeps all four lists the same length, even for a
                        // card with no IPv4 address.
                        adapter_addr.Add("");

                        foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                        {
                            // Only IPv4 addresses are kept. If a card has several, each one
                            // overwrites the last, so the final IPv4 address in the enumeration
                            // wins.
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                adapter_addr[nValidCardCount] = ip.Address.ToString();
                            }
                        }

                        nValidCardCount++;
                    }
                }

                // error_message stays null on success. After an exception the lists may hold only
                // part of the cards.
                ret_value = true;
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
            }

            return ret_value;
        }
        //----------------------------------------------------------------
        public static int GetVersion()
        {
            return GetLibVersion();
        }
        //----------------------------------------------------------------
        public static int StartThread(int nAdapterIndex)
        {
            return StartCtrlThread(nAdapterIndex);
        }
        //----------------------------------------------------------------
        public static int StopThread()
        {
            return StopCtrlThread();
        }
        //----------------------------------------------------------------
        public static int ThreadCounter()
        {
            return CtrlThreadCounter();
        }
        //----------------------------------------------------------------
        /// <summary>Returns an adapter statistic value from the master library.</summary>
        /// <param name="nParam">Parameter to return</param>
        ///  <returns>return value</returns>
	    public static int GetAdapterParam(int nParam)
        {
            return GetAdapterStatistic(nParam);
        }
        //----------------------------------------------------------------
        /// <summary>Starts the ECAT master protocol and starts the protocol scheduler.</summary>
        /// <param name="strAdapterId">Reference to a C# string.</param>
        /// <param name="nAdapterIndex">Reference to an integer receiving the adapter index.</param>
        /// <param name="strStatus">Reference to the status string.</param>
        /// <returns>Function status, zero means no error.</returns>
        public static int OpenProtocol(String strAdapterId, ref int nAdapterIndex, ref String strStatus)
        {
            int nStatus = -1;
            int nErrorCode = 0;		/* Protocol status */

            // nAdapterIndex is -1 on every failure path and takes the handle only after Start
            // returns 0.
            nAdapterIndex = -1;
            try
            {
                strStatus = "";


                // Guard against a second open. It returns -1 with a message and leaves the running
                // master and the timer untouched.
                if (m_bProtocolOpen)
                {
                    strStatus = "Error: Protocol is already running.";
                    return nStatus;
                }

                /* 
                 * Connect to internal process access channel.  This command reads the
                 * slaves and gets them ready for CiA402 use.
                 */
                nStatus = Start(new StringBuilder(strAdapterId, 256), out m_nAdapterHandle, out nErrorCode);

                // The 256-character StringBuilder gives Start a writable ANSI copy of the id. On
                // success the scheduler starts before m_bProtocolOpen is set, so a tick arriving
                // in between finds DispatchProtocol returning -1 and Scheduler is not called.
                if (nStatus == 0)
                {
                    StartScheduler();
                    nAdapterIndex = m_nAdapterHandle;
                }

                // strStatus carries Start's error code as decimal text, for example "0", whether
                // or not Start succeeded.
                strStatus = nErrorCode.ToString();

                // The flag becomes true only on success, so after a failed Start, OpenProtocol can
                // be called again.
                m_bProtocolOpen = nStatus == 0;
            }
            catch (Exception ex)
            {
                // After an exception nStatus keeps its last value, which is -1 unless Start had
                // already returned.
                strStatus = "Error: " + ex.Message;
            }

            return nStatus;
        }
        //----------------------------------------------------------------
        /// <summary>Closes the ECAT master protocol and stops the protocol scheduler.
        /// <para>Make sure to call this when done or the process will not unload.</para>
        /// </summary>
        /// <param name="nAdapterIndex"> Reference to the integer received from OpenProtocol above.</param>
        /// <returns>Function status, zero means no error.</returns>
        public static int CloseProtocol(int nAdapterIndex, ref String strStatus)
        {
            int nStatus = -1;
            try
            {
                // Each of the three checks returns -1 with a message and leaves the timer, the
                // flag and the handle as they were.
                if (! m_bProtocolOpen)
                {
                    strStatus = "Error: Protocol is not running.";
                    return nStatus;
                }

                // Only the handle that OpenProtocol stored is accepted.
                if (m_nAdapterHandle != nAdapterIndex)
                {
                    strStatus = "Error: invalid given adapter index.";
                    return nStatus;
                }

                // This check catches -1 being passed in while -1 is stored, a case the match above
                // lets through.
                if (m_nAdapterHandle == -1)
                {
                    strStatus = "Error: invalid stored adapter index.";
                    return nStatus;
                }

                // The scheduler stops before Stop, whatever Stop returns.
                StopScheduler();

                /* Close the communication channel to the IPA */
                nStatus = Stop(m_nAdapterHandle);

                // m_bProtocolOpen stays true if Stop returns nonzero, but the handle becomes -1
                // either way, so the timer callbacks stop dispatching.
                m_bProtocolOpen = nStatus != 0;
                m_nAdapterHandle = -1;
            }
            catch (Exception ex)
            {
                strStatus = "Error: " + ex.Message;
            }

            return nStatus;
        }
        //----------------------------------------------------------------
        /// <summary>Dispatches the ECAT master protocol and dispatches all ECAT functions 
        /// <para>for both cyclic and acyclic communications.</para>
        /// </summary>
        /// <param name="nAdapterIndex"> Reference to the integer received from OpenProtocol above.</param>
        /// <returns>Function status, zero means no error.</returns>
        public static int DispatchProtocol(int nAdapterIndex)
        {
            int nStatus = -1;

            // The timer callbacks call this with the stored handle on every tick, and it can also
            // be called directly. It returns Scheduler's status, or -1 while no protocol is open.
            if (m_bProtocolOpen)
            {
                nStatus = Scheduler(nAdapterIndex);
            }

            return nStatus;
        }
        //----------------------------------------------------------------
        // Trigger a change in the ECAT network, like slave new/removed, scan for errors, etc..
        //----------------------------------------------------------------
        public static int RescanEcatNetwork(int nAdapterIndex)
        {
            return RescanNetwork(nAdapterIndex);
        }
        //----------------------------------------------------------------
        // Returns the state of the ECAT master state.
        //----------------------------------------------------------------
        public static int GetProtocolMasterState(int nAdapterIndex, ref ushort nState)
        {
            int nStatus = -1;

            // When the protocol is closed, nState is left as the caller passed it and the result
            // is -1.
            if (m_bProtocolOpen)
            {
                nStatus = GetMasterState(nAdapterIndex, out nState);
            }

            return nStatus;
        }
        //----------------------------------------------------------------
        // Sets target state for the master state change. Valid values are: 1 = INIT, 2 = PreOp
        // 4 = Safe OP and 8 = OP, default is 8
        //----------------------------------------------------------------
        public static int SetProtocolMasterState(int nAdapterIndex, int nState, int options)
        {
            int nStatus = -1;

            // options goes to the DLL unchanged; with the protocol closed, the result is -1 and
            // the DLL is not called.
            if (m_bProtocolOpen)
            {
                nStatus = SetMasterState(nAdapterIndex, nState, options);
            }

            return nStatus;
        }
        //----------------------------------------------------------------
        // Returns detail a slave  based on position
        //----------------------------------------------------------------
	    public static int EcatGetSlave(int nAdapterIndex, ushort SlavePos, ref SlaveDataNet_t pSlave)
	    {
            // pSlave is filled in place through GetSlave's [In, Out] ref. No open-protocol check
            // is made here, unlike the master state calls.
            return GetSlave(nAdapterIndex, SlavePos, ref pSlave);
	    }
        //----------------------------------------------------------------
        // Returns the slave count from the ECAT network
        //----------------------------------------------------------------
	    public static int EcatGetSlaveCount(int nAdapterIndex, ref ushort Count)
	    {
		    return GetSlaveCount(nAdapterIndex, ref Count);
	    }
        //----------------------------------------------------------------
        // Returns whether a slave is online and its AL status
        //----------------------------------------------------------------
	    public static int EcatIsSlaveOnline(int nAdapterIndex, ushort position, ref uint pbOnline, ref ushort puALStatus)
	    {
            // Both outputs come back from one native call: a uint online flag and the AL status.
            return ecat_is_slave_online(nAdapterIndex, position, ref pbOnline, ref puALStatus);
	    }
        //----------------------------------------------------------------
        // Returns detail a slaves state based on position
        //----------------------------------------------------------------
	    public static int EcatGetSlaveState(int nAdapterIndex, ushort position, ref ushort state)
	    {
            return ecat_get_slave_state(nAdapterIndex, position, ref state);
	    }
        //----------------------------------------------------------------
        // Tries to set a state for a slave given by the position
        //----------------------------------------------------------------
	    public static int EcatSetSlaveState(int nAdapterIndex, ushort position, ushort state)
	    {
            // Passes the requested state straight through; this wrapper does not check the result.
            return ecat_set_slave_state(nAdapterIndex, position, state);
	    }
        //----------------------------------------------------------------
        // Returns the number of CiA402 axes configured for the slave
        //----------------------------------------------------------------
	    public static int EcatGetSlaveAxisCount(int nAdapterIndex, ushort position, ref int firstAxis, ref int axisCount)
	    {
            // firstAxis and axisCount are both written by the single ecat_get_slave_axes_info
            // call.
            return ecat_get_slave_axes_info(nAdapterIndex, position, ref firstAxis, ref axisCount);
	    }
        //----------------------------------------------------------------
        // Returns control and status word of the specified axis
        //----------------------------------------------------------------
	    public static int EcatGetAxisData(int axis, ref int controlWord, ref int statusWord)
	    {
            // Takes only an axis number, with no adapter index or slave position.
            return ecat_get_axis_data(axis, ref controlWord, ref statusWord);
	    }
        //----------------------------------------------------------------
        // Read the ESC memory
        //----------------------------------------------------------------
	    public static int EcatReadEscMem(int nAdapterIndex, int AddrMode, uint Addr, uint Offset, ref int Len, ref byte[] Data)
	    {
		    // Data is passed straight through as the caller's buffer and the array reference
		    // itself is never replaced; Len comes back from the DLL.
		    return ReadEscMem(nAdapterIndex, AddrMode, Addr, Offset, ref Len, Data);
	    }
        //----------------------------------------------------------------
        // Writes the ESC memory
        //----------------------------------------------------------------
        public static int EcatWriteEscMem(int nAdapterIndex, int AddrMode, uint Addr, uint Offset, ref int Len, ref byte[] Data)
	    {
		    return WriteEscMem(nAdapterIndex, AddrMode, Addr, Offset, ref Len, Data);
	    }
        //----------------------------------------------------------------
        // Read coe sdo segmented
        //----------------------------------------------------------------
        public static int EcatBeginReadCoeSdoSegmented(int nAdapterIndex, int AddrMode, uint Addr, uint Index, uint SubIndex, int dataType, ReadCoeSdoSegmentedCallback cb)
	    {
		    // cb has to stay referenced by the caller until EcatEndReadCoeSdoSegmented has run,
		    // because native code calls through a pointer whose life is tied to the delegate
		    // object.
		    return BeginReadCoeSdoSegmented(nAdapterIndex, AddrMode, Addr, Index, SubIndex, dataType, cb);
	    }
        //----------------------------------------------------------------
        // Stops the segmented COE SDO read
        //----------------------------------------------------------------
        public static int EcatEndReadCoeSdoSegmented(int nAdapterIndex)
	    {
		    // Ends the segmented read that EcatBeginReadCoeSdoSegmented started on the same
		    // adapter.
		    return EndReadCoeSdoSegmented(nAdapterIndex);
	    }
        //----------------------------------------------------------------
        // Read the SDO object via acyclic COE route
        //----------------------------------------------------------------
        public static int EcatReadCoeSdo(int nAdapterIndex, int AddrMode, uint Addr, uint Index, uint SubIndex, ref uint Len, ref byte[] Data)
	    {
		    // Len carries the buffer size in and may come back changed by the DLL; Data is written
		    // in place.
		    return ReadCoeSdo(nAdapterIndex, AddrMode, Addr, Index, SubIndex, ref Len, Data);
	    }
        //----------------------------------------------------------------
        // Writes the SDO object via acyclic COE route
        //----------------------------------------------------------------
        public static int EcatWriteCoeSdo(int nAdapterIndex, int AddrMode, uint Addr, uint Index, uint SubIndex, uint Len, ref byte[] Data)
	    {
		    // Unlike EcatReadCoeSdo, Len is passed by value here, because the write length only
		    // needs to go to the DLL.
		    return WriteCoeSdo(nAdapterIndex, AddrMode, Addr, Index, SubIndex, Len, Data);
	    }
        //----------------------------------------------------------------
        // Writes a file to the slave using FoE mailboxes
        //----------------------------------------------------------------
	    public static int FoEWriteFile(int nAdapterIndex, int AddrMode, uint Addr, string strFilenameLocal, string strFilenameRemote, uint password)
	    {
		    // Both filenames marshal as ANSI strings, and password is passed as a plain uint.
		    return  WriteFile(nAdapterIndex, AddrMode, Addr, strFilenameLocal, strFilenameRemote, password);
	    }
        //----------------------------------------------------------------
        // Reads a file from the slave using FoE mailboxes
        //----------------------------------------------------------------
	    public static int FoEReadFile(int nAdapterIndex, int AddrMode, uint Addr, string strFilename, string strFilenameRemote, uint password)
	    {
		    return ReadFile(nAdapterIndex, AddrMode, Addr, strFilename, strFilenameRemote, password);
	    }
        //----------------------------------------------------------------
        // Returns general status of the current ongoing file transfer operation
        //----------------------------------------------------------------
	    public static int FoEFileTransferStatus(int nAdapterIndex, uint AddrMode, uint Addr, ref uint pStatus, ref uint pStatusCode, ref uint pProgress, ref uint pError)
	    {
            // Reports on the transfer started with FoEWriteFile or FoEReadFile for the same slave
            // address. All four outputs are written by the DLL.
            return FileTransferStatus(nAdapterIndex, AddrMode, Addr, ref pStatus, ref pStatusCode, ref pProgress, ref pError);
	    }
        //----------------------------------------------------------------
        // Returns detailed error message of the file transfer operation as a string
        //----------------------------------------------------------------
        public static int FoEFileErrorMessage(int nAdapterIndex, uint AddrMode, uint Addr, StringBuilder pMsg, ref int pLen)
	    {
		    // pMsg is a caller-owned StringBuilder, and pLen passes its length by reference.
		    return  FileErrorMessage(nAdapterIndex, AddrMode, Addr, pMsg, ref pLen);
	    }
        //----------------------------------------------------------------
        // Load the ECAT EEPROM object dictionary into the IPA for device identification
        //----------------------------------------------------------------
	    public static int EcatGetObjDictionary(int nAdapterIndex, uint Addr, ref uint Len, byte[] Data)
	    {
		    // Len carries the size of Data in, and the DLL's value comes back out.
		    return GetObjDictionary(nAdapterIndex, Addr, ref Len, Data);
	    }
        //----------------------------------------------------------------
        // Returns detailed info of a slaves PDO configuration (PDO mapping and content)
        //----------------------------------------------------------------
	    public static int EcatGetPdoConfig(int nAdapterIndex, int AddrMode, uint Addr, ref string strTxPdo, ref string strRxPdo)
	    {
		    int nStatus;

		    // Both buffers are sized to 256 characters, and the same 256 is passed to the DLL as
		    // each one's length.
		    StringBuilder strTmp1 = new StringBuilder(256);
		    StringBuilder strTmp2 = new StringBuilder(256);

		    nStatus = GetPdoConfig(nAdapterIndex, AddrMode, Addr, strTmp1, 256, strTmp2, 256);

		    // The strings are copied out whatever nStatus is.
		    strTxPdo = strTmp1.ToString();
		    strRxPdo = strTmp2.ToString();

		    return nStatus;
	    }
        //----------------------------------------------------------------
        // Returns detailed master statistics used to monitor IPA state
        //----------------------------------------------------------------
	    public static int EcatGetStats(int nAdapterIndex, ref int StatLen, int[] StatList)
	    {
            // StatLen goes to the DLL by reference along with the caller-owned StatList array.
            return GetStats(nAdapterIndex, ref StatLen, StatList);
	    }
        //----------------------------------------------------------------
        // This is just a demo, an example on how to start the process to handle the scheduler
        //----------------------------------------------------------------
	    public static int TimerStart()
	    {
		    // Only sets TimerOn; nStatus keeps its initial -1.
		    int nStatus = -1;

		    if (! TimerOn)
		    {
			    TimerOn = true;
		    }

		    return nStatus;
	    }
        //----------------------------------------------------------------
        // This is just a demo, an example on how to stop the process to handle the scheduler
        //----------------------------------------------------------------
	    public static int TimerStop()
	    {
		    // Only clears TimerOn; nStatus keeps its initial -1.
		    int nStatus = -1;

		    if (TimerOn)
		    {
			    TimerOn = false;
		    }

		    return nStatus;
	    }
        //----------------------------------------------------------------
        enum TimerTypeEnum_t
	    {
		    /// <summary>
		    /// Values are 0, 1 and 2, in declaration order.
		    /// </summary>
		    MICRO_TIMER = 0,
		    QUEUED_TIMER,
		    SYSTEM_TIMER
	    };
        //----------------------------------------------------------------
	    static bool TimerOn = false;
#endregion

    }
#endregion
}
