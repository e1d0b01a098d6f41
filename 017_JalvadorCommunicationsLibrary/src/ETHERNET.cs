using System;
using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Parses JALVADOR Motion Coordinator ETHERNET command
    /// </summary>
    public class ETHERNET : Command
    {
        /// <summary>
        /// The functions which can be read or set for an ethernet communication port
        /// </summary>
        public enum Function_t : int
        {
            /// <summary>
            /// The numeric values are sent to the controller as the function code, so they must
            /// match what the controller expects; 7 is not defined here.
            /// </summary>
            IPAddress = 0,
            AddressingMode = 1,
            IPSubnetMask = 2,
            MACAddress = 3,
            DefaultPort = 4,
            TokenPort = 5,
            FirmwareVersion = 6,
            IPDefaultGateway = 8,
            DataConfiguration = 9,
            ModbusTCPPort = 10,
            // the remote unit's identity, the interfaces it supports, and the reset of the
            // settings; nothing gives their function codes
            REMOTE_ID = 100,        // this build's own value
            SUPPORTED_IF = 101,     // this build's own value
            RESET = 102,            // this build's own value
        }

        /// <summary>
        /// Firmware 3.10 and later enables configuration of Ethernet Endpoints
        /// </summary>
        public enum EndpointID_t : int
        {
            /// <summary>
            /// These values are passed as endpoint_id to the endpoint parameter commands, which
            /// take a plain int.
            /// </summary>
            ModbusTCP = 0,
            EthernetIPInput = 1,
            EthernetIPOutput = 2
        }

        /// <summary>
        /// A structure encompassing all of the possible values which are being provided
        /// </summary>
        public struct Value_t
        {
            public enum Type_t : byte
            {
                Integer = 0, // Holds an integer value
                IP = 1, // Holds an IP value
                MAC = 2, // Holds a MAC value
                FirmwareVer = 3 // Holds an FV value
            }
            /// <summary>
            /// Decides how ToString formats the parts; each constructor and each FromString branch
            /// sets it together with the parts it uses.
            /// </summary>
            private Type_t _type;

            /// <summary>
            /// Unused parts are always zero after construction, so the set commands never carry
            /// leftover values from an earlier type.
            /// </summary>
            public int _part1;
            public int _part2;
            public int _part3;
            public int _part4;
            public int _part5;
            public int _part6;

            /// <summary>
            /// Constructor for ModbusTCPPort, TokenPort and DefaultPort)
            /// </summary>
            /// <param name="value"></param>
            public Value_t(int value)
            {
                // A single integer is kept in _part1, e.g. a port of 502 gives "502" from
                // ToString.
                _part1 = value;
                _part2 = _part3 = _part4 = _part5 = _part6 = 0;
                _type = Type_t.Integer;
            }

            /// <summary>
            /// Constructor for Firmware version
            /// </summary>
            /// <param name="part1"></param>
            /// <param name="part2"></param>
            public Value_t(int part1, int part2)
            {
                // Kept as two integers and formatted as "major;minor", e.g. 3 and 10 give "3;10".
                _part1 = part1;
                _part2 = part2;
                _part3 = _part4 = _part5 = _part6 = 0;
                _type = Type_t.FirmwareVer;
            }

            /// <summary>
            /// Constructor for IPAddress, IPSubnetMask and IPDefaultGateway
            /// </summary>
            /// <param name="part1"></param>
            /// <param name="part2"></param>
            /// <param name="part3"></param>
            /// <param name="part4"></param>
            public Value_t(int part1, int part2, int part3, int part4)
            {
                _part1 = part1;
                _part2 = part2;
                _part3 = part3;
                _part4 = part4;
                _part5 = _part6 = 0;
                _type = Type_t.IP;
            }

            /// <summary>
            /// Constructor for MACAddress
            /// </summary>
            /// <param name="part1"></param>
            /// <param name="part2"></param>
            /// <param name="part3"></param>
            /// <param name="part4"></param>
            /// <param name="part5"></param>
            /// <param name="part6"></param>
            public Value_t(int part1, int part2, int part3, int part4, int part5, int part6)
            {
                _part1 = part1;
                _part2 = part2;
                _part3 = part3;
                _part4 = part4;
                _part5 = part5;
                _part6 = part6;
                _type = Type_t.MAC;
            }

            /// <summary>
            /// Attempt to parse a string into data we can use, right on the spot if needs be
            /// </summary>
            /// <param name="type"></param>
            /// <param name="value"></param>
            /// <exception cref="System.ApplicationException">When value is not valid</exception>
            public void FromString(Function_t type, string value)
            {
                // On any exception the fields already written stay as they were, so a failed parse
                // leaves the earlier value and type unchanged.
                switch (type)
                {
                    case Function_t.ModbusTCPPort:
                    case Function_t.TokenPort:
                    case Function_t.DefaultPort:
                        int port;
                        if (!int.TryParse(value, out port))
                        {
                            throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrNotAnIntegerValue);
                        }
                        // Ports must fit in 16 bits, 0 to 65535 inclusive.
                        if (port < 0 || port >= 65_536)
                        {
                            throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrInvalidTCPPort);
                        }
                        _part1 = port;
                        _type = Type_t.Integer;
                        break;

                    case Function_t.DataConfiguration:
                    case Function_t.AddressingMode:
                    case Function_t.RESET:
                        int mode;
                        if (!int.TryParse(value, out mode))
                        {
                            throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrNotAnIntegerValue);
                        }
                        // These functions accept only the flag values 0 and 1.
                        if (mode != 0 && mode != 1)
                        {
                            throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrInvalidValue);
                        }
                        _part1 = mode;
                        _type = Type_t.Integer;
                        break;

                    case Function_t.IPDefaultGateway:
                    case Function_t.IPSubnetMask:
                    case Function_t.IPAddress:
                        int ip1, ip2, ip3, ip4;
                        string[] parts = value.Split('.');
                        if ((parts.Length != 4)
                        || (!int.TryParse(parts[0], out ip1)) || ip1 < 0 || ip1 > 255
                        || (!int.TryParse(parts[1], out ip2)) || ip2 < 0 || ip2 > 255
                        || (!int.TryParse(parts[2], out ip3)) || ip3 < 0 || ip3 > 255
                        || (!int.TryParse(parts[3], out ip4)) || ip4 < 0 || ip4 > 255)
                        {
                            throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrInvalidIP4Address);
                        }
                        _part1 = ip1;
                        _part2 = ip2;
                        _part3 = ip3;
                        _part4 = ip4;
                        _type = Type_t.IP;
                        break;

                    case Function_t.MACAddress:
                        int mac1, mac2, mac3, mac4, mac5, mac6;
                        // Each of the six colon-separated parts is parsed as hexadecimal, e.g.
                        // "00:1A:FF:..." gives 0, 26 and 255, matching the X2 format used by
                        // ToString.
                        parts = value.Split(':');
                        if ((parts.Length != 6)
                        || (!int.TryParse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mac1)) || mac1 < 0 || mac1 > 255
                        || (!int.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mac2)) || mac2 < 0 || mac2 > 255
                        || (!int.TryParse(parts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mac3)) || mac3 < 0 || mac3 > 255
                        || (!int.TryParse(parts[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mac4)) || mac4 < 0 || mac4 > 255
                        || (!int.TryParse(parts[4], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mac5)) || mac5 < 0 || mac5 > 255
                        || (!int.TryParse(parts[5], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mac6)) || mac6 < 0 || mac6 > 255)
                        {
                            throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrInvalidMACAddress);
                        }
                        _part1 = mac1;
                        _part2 = mac2;
                        _part3 = mac3;
                        _part4 = mac4;
                        _part5 = mac5;
                        _part6 = mac6;
                        _type = Type_t.MAC;
                        break;

                    case Function_t.FirmwareVersion:
                        // An empty reply is accepted and read as version 0;0 rather than treated
                        // as an error.
                        int fw1 = 0, fw2 = 0;
                        if (value != "")
                        {
                            // The firmware reply separates major and minor with ';', not '.'.
                            parts = value.Split(';');
                            if ((parts.Length != 2) || !int.TryParse(parts[0], out fw1) || !int.TryParse(parts[1], out fw2))
                            {
                                throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrInvalidFwVersion);
                            }
                        }
                        _part1 = fw1;
                        _part2 = fw2;
                        _type = Type_t.FirmwareVer;
                        break;

                    default:
                        throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrUnknownEthernetFunctionType);
                }
            }

            public override string ToString()
            {
                switch (_type)
                {
                    case Type_t.Integer: return _part1.ToString();
                    case Type_t.IP: return $"{_part1}.{_part2}.{_part3}.{_part4}";
                    case Type_t.MAC: return $"{_part1:X2}:{_part2:X2}:{_part3:X2}:{_part4:X2}:{_part5:X2}:{_part6:X2}";
                    case Type_t.FirmwareVer: return $"{_part1};{_part2}";
                }
                // Only reached if _type holds a value outside Type_t.
                return null;
            }
        }

        /// <summary>
        /// Executes ETHERNET command on the controller and returns command result.
        /// Generates error if no response to avoid blocking.
        /// </summary>
        /// <param name="commandQueue">Command queue</param>
        /// <param name="slot">The ETHERNET slot to query</param>
        /// <param name="type">The function to read</param>
        /// <param name="value">The parsed value</param>
        /// <param name="rawValue">The result as a string</param>
        /// <param name="context">The context</param>
        /// <returns>True iff command successfully executed</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, int slot, Function_t type, out Value_t value, out string rawValue, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Out parameters must be assigned before any return; on failure the caller gets a
            // default Value_t and possibly the raw reply.
            value = new Value_t();
            rawValue = null;

            // Attempt to execute 
            string sCommand = $"ETHERNET(0,{slot},{(int)type})";
            if (!Execute(commandQueue, sCommand, out rawValue, context))
            {
                return false;
            }

            // Trimmed so line endings in the reply do not make the integer or IP parse fail.
            rawValue = rawValue.Trim();

            // Attempt to parse the value right on the spot
            try
            {
                // Parse failures are turned into an error on the context rather than passed on to
                // the caller.
                value.FromString(type, rawValue);
                return true;
            }
            catch (Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError("ETHERNET", -1, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Executes ETHERNET command on the controller to set a value.
        /// Generates error if the function cannot be set.
        /// </summary>
        /// <param name="commandQueue">Command queue</param>
        /// <param name="slot">The ETHERNET slot to query</param>
        /// <param name="type">The function to read</param>
        /// <param name="to_ram">True to write the value to ram, false to write to flash on devices that support both</param>
        /// <param name="value">The value to set</param>
        /// <param name="context"></param>
        /// <returns>True iff command successfully executed</returns>
        public static bool ExecuteSet(CommandQueue commandQueue, int slot, Function_t type, bool to_ram, ref Value_t value, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Attempt to execute 
            string command = GenerateSetCommand(slot, type, to_ram, value);
            // Only FirmwareVersion and unknown types produce no command; FirmwareVersion is
            // reported separately because it can be read but not set.
            if (command == null)
            {
                if (type == Function_t.FirmwareVersion)
                {
                    context.Error.Add(new ErrorContext.MinoLinError("ETHERNET", -1, Jalvador.CommunicationsLibrary.Properties.Resources.ErrReadOnlyEthernetFunctionType));
                }
                else
                {
                    context.Error.Add(new ErrorContext.MinoLinError("ETHERNET", -1, Jalvador.CommunicationsLibrary.Properties.Resources.ErrUnknownEthernetFunctionType));
                }
                return false;
            }
            return Execute(commandQueue, command, context);
        }

        /// <summary>
        /// A static helper to generate and return the formatted command
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="type"></param>
        /// <param name="to_ram"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GenerateSetCommand(int slot, Function_t type, bool to_ram, Value_t value)
        {
            string command = null;
            switch (type)
            {
                case Function_t.ModbusTCPPort:
                case Function_t.TokenPort:
                case Function_t.DefaultPort:
                case Function_t.DataConfiguration:
                case Function_t.AddressingMode:
                    // The first argument is 2 when writing to RAM and 1 for flash, e.g. port 502
                    // on slot 0 to RAM gives "ETHERNET(2,0,4,502)".
                    command = $"ETHERNET({(to_ram ? 2:1)},{slot},{(int)type},{value._part1})";
                    break;
                case Function_t.IPDefaultGateway:
                case Function_t.IPSubnetMask:
                case Function_t.IPAddress:
                    // IP values are sent as four separate decimal arguments, not as a dotted
                    // string.
                    command = $"ETHERNET({(to_ram ? 2 : 1)},{slot},{(int)type},{value._part1},{value._part2},{value._part3},{value._part4})";
                    break;
                case Function_t.MACAddress:
                    // The MAC bytes are sent as decimal arguments, not in the hexadecimal form
                    // used by ToString.
                    command = $"ETHERNET({(to_ram ? 2 : 1)},{slot},{(int)type},{value._part1},{value._part2},{value._part3},{value._part4},{value._part5},{value._part6})";
                    break;
            }

            // Null for FirmwareVersion and any other function without a set form; callers must
            // check for it.
            return command;
        }


        /// <summary>
        /// Executes ETHERNET command on the controller and returns command result.
        /// Generates error if no response.
        /// </summary>
        /// <param name="commandQueue">Command queue</param>
        /// <param name="slot">The ETHERNET slot to query</param>
        /// <param name="endpoint_id"></param> ETHERNET endpoint to configure
        /// <param name="parameter_index"></param> ETHERNET endpoint parameter to read
        /// <param name="parameter_value"></param> The parsed parameter value
        /// <param name="context">The context</param>
        /// <returns>True iff command successfully executed</returns>
        public static bool ExecuteGetEndpointParameter(CommandQueue commandQueue, int slot, int endpoint_id, int parameter_index, out int parameter_value, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Attempt to execute 
            string sCommand = $"ETHERNET(0,{slot},14,{endpoint_id},{parameter_index})";
            String rawValue;
            if (!Execute(commandQueue, sCommand, out rawValue, context))
            {
                // -1 marks failure so the out value is never left as a parsed-looking number.
                parameter_value = -1;
                return false;
            }

            rawValue = rawValue.Trim();
            if (string.IsNullOrEmpty(rawValue))
            {
                context.Error.Add(new ErrorContext.MinoLinError(sCommand, -1, Jalvador.CommunicationsLibrary.Properties.Resources.StrUnexpectedEmptyResponse));
                parameter_value = -1;
                return false;
            }

            if (!int.TryParse(rawValue, out parameter_value))
            {
                context.Error.Add(new ErrorContext.MinoLinError(sCommand, -1, Jalvador.CommunicationsLibrary.Properties.Resources.ErrNotAnIntegerValue));
                parameter_value = -1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes ETHERNET command on the controller and returns command result.
        /// </summary>
        /// <param name="commandQueue">Command queue</param>
        /// <param name="slot">The ETHERNET slot to query</param>
        /// <param name="endpoint_id"></param> ETHERNET endpoint to configure
        /// <param name="parameter_index"></param> ETHERNET endpoint parameter to set
        /// <param name="parameter_value"></param> The parameter value to set
        /// <param name="context">The context</param>
        /// <returns>True iff command successfully executed</returns>
        public static bool ExecuteSetEndpointParameter(CommandQueue commandQueue, int slot, int endpoint_id, int parameter_index, int parameter_value, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            return Execute(commandQueue, GenerateSetEndpointParameterCommand(slot, endpoint_id, parameter_index, parameter_value), context);
        }

        /// <summary>
        /// A static helper to generate and return the formatted command
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="endpoint_id"></param>
        /// <param name="parameter_index"></param>
        /// <param name="parameter_value"></param>
        /// <returns></returns>
        public static string GenerateSetEndpointParameterCommand(int slot, int endpoint_id, int parameter_index, int parameter_value)
        {
            // Mirrors the read form with 1 as the first argument, which the ETHERNET set commands
            // use for the flash write.
            return $"ETHERNET(1,{slot},14,{endpoint_id},{parameter_index}, {parameter_value})";
        }
    }
}
