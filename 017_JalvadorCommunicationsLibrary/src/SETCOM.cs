using System;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator SETCOM command
    /// </summary>
    public class SETCOM : Command
    {
        /// <summary>
        /// The reply must contain eight comma-separated unsigned integers in this order; with
        /// ExplicitCapture only the named groups are captured.
        /// </summary>
        private static Regex responseParser = new Regex(@"(?<baudrate>[0-9]+),(?<databits>[0-9]+),(?<stopbits>[0-9]+),(?<parity>[0-9]+),(?<mode>[0-9]+),(?<variable>[0-9]+),(?<timeout>[0-9]+),(?<portmode>[0-9]+)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Communication port's modbus map variable
        /// </summary>
        public enum CommunicationsModbusDestination_t : int
        {
            /// <summary>
            /// Communication port's modbus map variable
            /// </summary>
            Modbus_VR = 0,
            /// <summary>
            /// Communication port's modbus map variable
            /// </summary>
            Modbus_TABLE = 1
        }
        
        /// <summary>
        /// Communication port's modes
        /// </summary>
        public enum CommunicationsMode_t : int
        {
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Disable_XonXoff = 0,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Enable_XonXoff = 1,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Break_On = 2,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Break_Off = 3,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Modbus_16_Integer = 4,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            HostLink_Slave = 5,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Hostlink_Master = 6,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Modbus_32_Float = 7,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Jalvador_Remote = 8,
            /// <summary>
            /// Communication port's modes
            /// </summary>
            Modbus_32_Int = 9
        }

        /// <summary>
        /// Whether RS-485 port should use two or four wires to connect
        /// </summary>
        public enum CommunicationsRS485Mode_t : int
        {
            /// <summary>
            /// Whether RS-485 port should use two or four wires to connect
            /// </summary>
            RS485_4_Wire = 0,
            /// <summary>
            /// Whether RS-485 port should use two or four wires to connect
            /// </summary>
            RS485_2_Wire = 1
        }

        /// <summary>
        /// SETCOM parameters structure
        /// </summary>
        public struct CommunicationsParameters_t
        {
            /// <summary>
            /// baud rate
            /// </summary>
            public int baudRate;
            /// <summary>
            /// number of data bits per character
            /// can be 7 or 8 on all ports
            /// </summary>
            public int dataBits;
            /// <summary>
            /// number of stop bits
            /// 0, 1 or 2
            /// </summary>
            public int stopBits;
            /// <summary>
            /// 0, 1, 2 for M210, M220 or M230 USB which are zero, even and odd
            /// M213, M214, M215, M216, M314, M315 and M316 have the additional options of 3 or 4 corresponding to mark and space
            /// </summary>
            public int parity;
            /// <summary>
            /// enables or disables XON/XOFF or changes port mode to modbus.
            /// commloss enables or disables the setting of comm loss status bits.
            /// </summary>
            public CommunicationsMode_t mode;
            /// <summary>
            /// defines the variables for modbus communications
            /// </summary>
            public CommunicationsModbusDestination_t variable;
            /// <summary>
            /// defines the communication timeout in milli seconds
            /// 0 means no communications watchdog
            /// </summary>
            public int timeout;
            /// <summary>
            /// switches between 4-wire and 2-wire mode (only on the M215, M216, M315, M316 and USB-485)
            /// </summary>
            public CommunicationsRS485Mode_t portMode;
        }

        /// <summary>
        /// Execute SETCOM command to read the current port parameters
        /// </summary>
        /// <param name="commandQueue">Command queue</param>
        /// <param name="port">The port being queried</param>
        /// <param name="parameters">It's current parameters</param>
        /// <param name="context">The context</param>
        /// <returns>True iff command successfully executed</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, int port, out CommunicationsParameters_t parameters, ICommunicationsContext context)
        {
            // Initialize
            parameters.baudRate = 0;
            // Out parameters must be assigned before the early returns; every field is zeroed so a
            // failed read gives a fully defined structure.
            parameters.dataBits = 0;
            parameters.stopBits = 0;
            parameters.parity = 0;
            parameters.mode = CommunicationsMode_t.Disable_XonXoff;
            parameters.variable = CommunicationsModbusDestination_t.Modbus_VR;
            parameters.timeout = 0;
            parameters.portMode = CommunicationsRS485Mode_t.RS485_4_Wire;

            // Attempt to execute 
            string command = $"SETCOM({port})";
            // Passing only the port reads the settings instead of changing them.
            if (!Execute(commandQueue, command, out String response, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(response))
            {
                return false;
            }

            // Parse the result out.
            if (!responseParser.IsMatch(response))
            {
                return false;
            }
            var groups = responseParser.Match(response).Groups;
            // Nine groups are the whole match plus the eight named fields.
            if (groups.Count != 9)
            {
                return false;
            }
            try
            {
                // int.Parse can still throw on a field too large for an int; any such failure
                // returns false with earlier fields already filled in.
                parameters.baudRate = int.Parse(groups["baudrate"].ToString());
                parameters.dataBits = int.Parse(groups["databits"].ToString());
                parameters.stopBits = int.Parse(groups["stopbits"].ToString());
                parameters.parity = int.Parse(groups["parity"].ToString());
                // The enum casts do not check range, so an undefined mode, variable or port mode
                // value passes through unchanged.
                parameters.mode = (CommunicationsMode_t) int.Parse(groups["mode"].ToString());
                parameters.variable = (CommunicationsModbusDestination_t) int.Parse(groups["variable"].ToString());
                parameters.timeout = int.Parse(groups["timeout"].ToString());
                parameters.portMode = (CommunicationsRS485Mode_t) int.Parse(groups["portmode"].ToString());
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Execute control type command, not expecting any response
        /// </summary>
        /// <param name="commandQueue">Command queue</param>
        /// <param name="port">The port we want to adjust</param>
        /// <param name="parameters">the parameter to set</param>
        /// <param name="context">The context</param>
        /// <returns>True iff command successfully executed</returns>
        public static bool ExecuteSet(CommandQueue commandQueue, int port, CommunicationsParameters_t parameters, ICommunicationsContext context)
        {
            return Execute(commandQueue, GenerateSetCommand(port, parameters), context);
        }

        /// <summary>
        /// A quick static method to generate the command string to set the Comm port
        /// </summary>
        /// <param name="port"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static string GenerateSetCommand(int port, CommunicationsParameters_t parameters)
        {
            // The port number goes fifth, after the parity, not first as in the read form; e.g.
            // 9600,8,1,0 on port 1 gives "SETCOM(9600,8,1,0,1,...)".
            return $"SETCOM({parameters.baudRate},{parameters.dataBits},{parameters.stopBits},{parameters.parity},{port},{(int) parameters.mode},{(int) parameters.variable},{parameters.timeout},{(int) parameters.portMode})";
        }
    }
}
