/*
 * Builds MS_BUS command strings, runs them through Execute, and turns the text replies into typed
 * results. Each public Execute method calls ExecuteLowLevel, which formats the function code and
 * parameters, executes the command and splits the reply into lines. A parser then reads those
 * lines: the network listing becomes DeviceInfo_t records, the bus state becomes State_e, and the
 * error report becomes ErrorInfo_t. The parsers share static compiled regular expressions and a
 * static module-name table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    public class MS_BUS:Command
    {
		/// <summary>
		/// Each member's numeric value is sent as the function code: START_NETWORK through
		/// PRINT_NETWORK are 0 to 4, then BUS_STATE is 6 and PRINT_ERRORS is 7, and no member has
		/// the value 5.
		/// </summary>
		public enum Function_e
		{
			START_NETWORK,
			STOP_NETWORK,
			CHECK_SLAVE_ONLINE,
			GET_NUM_SLAVES,
			PRINT_NETWORK,
			BUS_STATE = 6,
			PRINT_ERRORS,
		}

		/// <summary>
		/// The result is the prefix, the code as two uppercase hex digits, each parameter's
		/// ToString after a comma, and a closing parenthesis; STOP_NETWORK with slot 2 gives
		/// "?MS_BUS($01,2)", and no parameters gives "?MS_BUS($01)".
		/// </summary>
		public static string PrepareCommandString(Function_e function, object[] parameters)
		{
			var sb = new StringBuilder("?MS_BUS($");

			sb.Append(((int)function).ToString("X2"));
			if (parameters != null && parameters.Length > 0)
			{
				for (var i = 0; i < parameters.Length; i++)
				{
					sb.Append(',');
					sb.Append(parameters[i].ToString());
				}
			}
			sb.Append(')');
			return sb.ToString();
		}

		/// <summary>
		/// When Execute fails, the result is false with response still null; otherwise the reply in
		/// cd.data is split into lines and the success check runs only when checkForSuccess is set.
		/// </summary>
		public static bool ExecuteLowLevel(CommandQueue commandQueue, Channel_t channel, 
			ICommunicationsContext context, out string[] response, bool checkForSuccess, Function_e function, 
			params object[] parameters)
		{
			response = null;

			var cmd = PrepareCommandString(function, parameters);

			var cd = new CommandData(cmd);

			if (!Execute(commandQueue, channel, ref cd, context))
				return false;

			return SplitAnswerToLinesAndCheckForSuccess(cd.data, out response, checkForSuccess, cd.command, context);
		}

		/// <summary>
		/// Same flow as the overload above, but Execute is called without a channel argument.
		/// </summary>
		public static bool ExecuteLowLevel(CommandQueue commandQueue, ICommunicationsContext context, out string[] response, 
			bool checkForSuccess, Function_e function, params object[] parameters)
		{
			response = null;

			var cmd = PrepareCommandString(function, parameters);

			var cd = new CommandData(cmd);

			if (!Execute(commandQueue, ref cd, context))
				return false;

			return SplitAnswerToLinesAndCheckForSuccess(cd.data, out response, checkForSuccess, cd.command, context);
		}

		/// <summary>
		/// For callers that need only the success flag; the reply lines are discarded.
		/// </summary>
		public static bool ExecuteLowLevel(CommandQueue commandQueue, ICommunicationsContext context, bool checkForSuccess, 
			Function_e function, params object[] parameters)
		{
			var answer = new string[] { };

			return ExecuteLowLevel(commandQueue, context, out answer, checkForSuccess, function, parameters);
		}

		private static void ReportError(ICommunicationsContext context, Function_e function, string errorMessage)
		{
			// Tags the message with the command and its hex code, so BUS_STATE is reported as
			// "MS_BUS($06)".
			ReportError(context, $"{nameof(MS_BUS)}(${(int)function:X2})", errorMessage);
		}

		public static bool ExecuteStopNetwork(CommandQueue commandQueue, int slot, ICommunicationsContext context)
		{
			return ExecuteLowLevel(commandQueue, context, out _, false,  Function_e.STOP_NETWORK, slot);
		}

		/// <summary>
		/// Start replies use the same listing format as PRINT_NETWORK, so both go through one
		/// parser.
		/// </summary>
		public static bool ExecuteStartNetwork(CommandQueue commandQueue, int slot, out IEnumerable<DeviceInfo_t> devices, ICommunicationsContext context)
		{
			devices = null;
			if (!ExecuteLowLevel(commandQueue, context, out var answer, false, Function_e.START_NETWORK, slot))
				return false;  

			return ParsePrintNetworkResponse0(answer, out devices);
		}

		/// <summary>
		/// Filled by ParsePrintNetworkResponse0; the version fields stay 0 when the reply has no
		/// matching version lines for that slice.
		/// </summary>
		public class DeviceInfo_t
		{
			public uint position;
			public ModuleType_e type;
			public uint fpgaVersion;
			public uint fwVersion;
			public uint hwVersion;
		}

		public static bool ExecutePrintNetwork(CommandQueue commandQueue, int slot, out IEnumerable<DeviceInfo_t> devices, ICommunicationsContext context)
		{
			devices = null;
			if (!ExecuteLowLevel(commandQueue, context, out var answer, false, Function_e.PRINT_NETWORK, slot))
				return false;

			return ParsePrintNetworkResponse0(answer, out devices);
		}

		/// <summary>
		/// Every trimmed line is tested against all four patterns. The count line must come first
		/// and only once, a slice index must be below that count, and version lines attach to the
		/// slice seen last. For example, "Number of Slices: 2", "Slice 0 : Digital Input 16 NPN"
		/// and "FPGA Version: 3.12" give dev[0] with type P001_MSDI16N, FPGA 3 and firmware 12.
		/// dev[1] stays null. Without a count line the result is true with devices null.
		/// </summary>
		private static bool ParsePrintNetworkResponse0(string[] response, out IEnumerable<DeviceInfo_t> devices)
		{
			devices = null;

			DeviceInfo_t[] dev = null;
			DeviceInfo_t lastDevice = null;

			foreach (var r in response)
			{
				var line = r.Trim();

				// Number of slaves
				var m = s_NumSlices.Match(line);
				if (m.Success)
				{
					if (dev != null)
						return false;

					dev = new DeviceInfo_t[int.Parse(m.Groups[1].Value)];
				}

				// Slave
				m = s_Slice.Match(line);
				if (m.Success)
				{
					var slotInd = uint.Parse(m.Groups[1].Value);
					if (dev == null || slotInd >= dev.Length)
						return false;
					// lastDevice also tracks the most recent slice, so the following version lines
					// update this entry.
					dev[slotInd] = lastDevice = new DeviceInfo_t()
					{
						position = slotInd,
						type =  TypeFromName(m.Groups[2].Value)
					};
				}

				// FPGA / FW version
				m = s_FPGAVer.Match(line);
				if (m.Success)
				{
					if (lastDevice == null)
						return false;
					lastDevice.fpgaVersion = uint.Parse(m.Groups[1].Value);
					lastDevice.fwVersion = uint.Parse(m.Groups[2].Value);
				}

				// HW version
				m = s_HwVer.Match(line);
				if (m.Success)
				{
					if (lastDevice == null)
						return false;
					lastDevice.hwVersion = uint.Parse(m.Groups[1].Value);
				}
			}

			devices = dev;

			return true;
		}

		/// <summary>
		/// Matches the slice's display name case-insensitively. With no match, FirstOrDefault
		/// yields a default pair whose Key is 0, that is None.
		/// </summary>
		private static ModuleType_e TypeFromName(string value)
		{
			return _moduleNames.FirstOrDefault(kv => string.Equals(kv.Value, value, System.StringComparison.OrdinalIgnoreCase)).Key;
		}

		/// <summary>
		/// Only None and P001 to P015 have names here, so TypeFromName never returns the MSBUS_ or
		/// MSB_ values.
		/// </summary>
		private static Dictionary<ModuleType_e, string> _moduleNames = new Dictionary<ModuleType_e, string>()
		{
			{ ModuleType_e.None, "Unknown type" },
			{ ModuleType_e.P001_MSDI16N, "Digital Input 16 NPN" },
			{ ModuleType_e.P002_MSDI16P, "Digital Input 16 PNP" },
			{ ModuleType_e.P003_MSDO16N, "Digital Output 16 NPN" },
			{ ModuleType_e.P004_MSDO16P, "Digital Output 16 PNP" },
			{ ModuleType_e.P005_MSAI4S, "Analogue Input 4" },
			{ ModuleType_e.P006_MSAO4SV, "Analogue Output 4 Voltage" },
			{ ModuleType_e.P007_MSAO4SC, "Analogue Output 4 Current" },
			{ ModuleType_e.P008_MSDI8DO8N, "Digital Input(8) and Output(8) NPN" },
			{ ModuleType_e.P009_MSDI8DO8P, "Digital Input(8) and Output(8) PNP" },
			{ ModuleType_e.P010_MSDI8N, "Digital Input 8 NPN" },
			{ ModuleType_e.P011_MSDO8N, "Digital Output 8 NPN" },
			{ ModuleType_e.P012_MSDI8P, "Digital Input 8 PNP" },
			{ ModuleType_e.P013_MSDO8P, "Digital Output 8 PNP" },
			{ ModuleType_e.P014_MSAI4D, "Analogue Input 4D" },
			{ ModuleType_e.P015_MSAO4DV, "Analogue Output 4DV" },
		};

		public enum ModuleType_e
		{
			None = 0,               // "Unknown type"
			P001_MSDI16N,           // "Digital Input 16 NPN"
			P002_MSDI16P,           // "Digital Input 16 PNP"
			P003_MSDO16N,           // "Digital Output 16 NPN"
			P004_MSDO16P,           // "Digital Output 16 PNP"
			P005_MSAI4S,            // "Analogue Input 4"
			P006_MSAO4SV,           // "Analogue Output 4 Voltage"
			P007_MSAO4SC,           // "Analogue Output 4 Current"
			P008_MSDI8DO8N,         // "Digital Input(8) and Output(8) NPN"
			P009_MSDI8DO8P,         // "Digital Input(8) and Output(8) PNP"
			P010_MSDI8N,            // "Digital Input 8 NPN"
			P011_MSDO8N,            // "Digital Output 8 NPN"
			P012_MSDI8P,            // "Digital Input 8 PNP"
			P013_MSDO8P,            // "Digital Output 8 PNP"
			P014_MSAI4D,            // "Analogue Input 4D"
			P015_MSAO4DV,           // "Analogue Output 4DV"

			// Module names of the MS-bus plug-in; their codes are not in the name table above,
			// so they follow on (the unknown module is None).
			MSBUS_UNKNOWN_MODULE = None,
			/// <summary>
			/// Restarting at 16 continues right after P015_MSAO4DV (15), so the range runs from 16
			/// to MSBUS_ANALOG_MODULE_2_SIN_COS at 30.
			/// </summary>
			MSBUS_DIGITAL_MODULE_8_8 = 16,
			MSBUS_DIGITAL_MODULE_2_16,
			MSBUS_DIGITAL_MODULE_2_16_PLUS,
			MSBUS_DIGITAL_MODULE_12_12,
			MSBUS_DIGITAL_MODULE_4_21_INC_ENCODER,
			MSBUS_DIGITAL_MODULE_8_I,
			MSBUS_DIGITAL_MODULE_8_D,
			MSBUS_DIGITAL_MODULE_16_I,
			MSBUS_DIGITAL_MODULE_16_D,
			MSBUS_DIGITAL_MODULE_3_16_L,
			MSBUS_ANALOG_MODULE_2_IN_2_OUT,
			MSBUS_ANALOG_MODULE_4_IN_2_OUT,
			MSBUS_ANALOG_MODULE_2_IN_4_OUT,
			MSBUS_ANALOG_MODULE_2_PWM_OUT,
			MSBUS_ANALOG_MODULE_2_SIN_COS,

			// Modules behind a bus coupler, as the coupler lists them.
			MSB_8DI,
			/// <summary>
			/// MSB_8DI follows on at 31, so this is 32 and the list ends with MSB_8TO_2 at 45.
			/// </summary>
			MSB_16DI,
			MSB_8DO,
			MSB_16DO,
			MSB_4AI,
			MSB_4AI_TEMP,
			MSB_4AO,
			MSB_4AO_CURRENT,
			MSB_4AO_2,
			MSB_8DI8DO,
			MSB_8DI8DO_SR,
			MSB_8TI,
			MSB_8TI_2,
			MSB_8TO,
			MSB_8TO_2,
		};

		/// <summary>
		/// None of the patterns is anchored, so each matches anywhere in a trimmed line; the slice
		/// pattern needs whitespace after "Slice", so it skips the "Number of Slices" line.
		/// </summary>
		private static Regex s_NumSlices = new Regex(@"Number of Slices\s*:\s*(\d+)", RegexOptions.Compiled);
		private static Regex s_Slice = new Regex(@"Slice\s+(\d+)\s*:\s*(.+)", RegexOptions.Compiled);
		private static Regex s_FPGAVer = new Regex(@"FPGA Version\s*:\s*(\d+)\.(\d+)", RegexOptions.Compiled);
		private static Regex s_HwVer = new Regex(@"Hardware Version\s*:\s*(\d+)", RegexOptions.Compiled);

		/// <summary>
		/// Only the first reply line is read; state stays Unknown on every failure path.
		/// </summary>
		public static bool ExecuteGetBusState(CommandQueue commandQueue, int slot, out State_e state, ICommunicationsContext context)
		{
			state = State_e.Unknown;
			if (!ExecuteLowLevel(commandQueue, context, out var answer, false, Function_e.BUS_STATE, slot))
				return false;

			if (answer == null || answer.Length < 1)
			{
				ReportError(context, Function_e.BUS_STATE, Properties.Resources.StrInvalidResponse);
				return false;
			}

			if (!int.TryParse(answer[0], out var value))
			{
				ReportError(context, Function_e.BUS_STATE,Properties.Resources.StrInvalidResponse_ + answer[0]);
				return false;
			}

			// The cast does not check the value, so a number with no member name, such as 5, is
			// returned as is.
			state = (State_e)value;
			return true;
		}

		public enum State_e
		{
			Unknown = -1, // This is not defined by the module
			Init = 0,
			Configured = 1,
			Active = 3,
			Bootstrap = 4,

			// Names of the MS-bus plug-in: the master's states as the module reports them, and
			// the states offered as targets (pre-operational stops the network, operational
			// starts it).
			Stopped = Init,
			Configuring = Configured,
			/// <summary>
			/// Reset (2) has no name in the first group, which jumps from Configured (1) to Active
			/// (3).
			/// </summary>
			Reset = 2,
			Operational = Active,
			/// <summary>
			/// Each alias shares a number with a first-group member, so PRE_OPERATIONAL equals Init
			/// (0), OPERATIONAL equals Configured (1), and comparisons cannot tell them apart.
			/// </summary>
			PRE_OPERATIONAL = Stopped,
			OPERATIONAL = Configuring,
		}

		public static bool ExecutePrintErrors(CommandQueue commandQueue, int slot, out ErrorInfo_t errorInfo, ICommunicationsContext context)
		{
			if (!ExecuteLowLevel(commandQueue, context, out var answer, false, Function_e.PRINT_ERRORS, slot))
			{
				// On failure, errorInfo is the default struct, with all counts zero and all flags
				// false.
				errorInfo = new ErrorInfo_t();
				return false;
			}

			return ParsePrintErrorsResponse0(answer, out errorInfo);
		}

		/// <summary>
		/// A value type, so the parser fills a local copy that the caller receives through the out
		/// parameter.
		/// </summary>
		public struct ErrorInfo_t
		{
			public uint TotalErrorCount;
			public uint ErrorSnapshot;
			public bool CRCError;
			public bool FrameError;
			public bool BreakError;
			public bool TimeoutError;
			public byte ErrorCount;
		}

		/// <summary>
		/// Returns true on every path. Lines that match no pattern are ignored, fields with no line
		/// stay zero or false, and a later matching line overwrites an earlier one. Each flag
		/// becomes true for any non-zero number, so "CRC Error : 2" sets CRCError.
		/// </summary>
		private static bool ParsePrintErrorsResponse0(string[] response, out ErrorInfo_t errorInfo)
		{
			errorInfo = new ErrorInfo_t();

			foreach(var r in response)
			{
				var line = r.Trim();
				var m = s_TotalErrors.Match(line);
				if (m.Success)
				{
					errorInfo.TotalErrorCount = uint.Parse(m.Groups[1].Value);
				}
				m = s_ErrorSnapshot.Match(line);
				if (m.Success)
				{
					errorInfo.ErrorSnapshot = uint.Parse(m.Groups[1].Value);
				}

				m = s_LastCRCErr.Match(line);
				if (m.Success)
				{
					errorInfo.CRCError = uint.Parse(m.Groups[1].Value) != 0;
				}

				m = s_LastFrameErr.Match(line);
				if (m.Success)
				{
					errorInfo.FrameError = uint.Parse(m.Groups[1].Value) != 0;
				}

				m = s_LastBreakErr.Match(line);
				if (m.Success)
				{
					errorInfo.BreakError = uint.Parse(m.Groups[1].Value) != 0;
				}

				m = s_LastTimeoutErr.Match(line);
				if (m.Success)
				{
					errorInfo.TimeoutError = uint.Parse(m.Groups[1].Value) != 0;
				}

				m= s_LastErrCounter.Match(line);
				if (m.Success)
				{
					// byte.Parse throws for values above 255, and uint.Parse does the same for
					// values above uint.MaxValue, instead of returning false.
					errorInfo.ErrorCount = byte.Parse(m.Groups[1].Value);
				}

			}
			return true;
		}

		private static Regex s_TotalErrors = new Regex(@"Total Errors\s*:\s*(\d+)", RegexOptions.Compiled);
		/// <summary>
		/// Unlike the other patterns, this one has no colon: only spaces may come between "number"
		/// and the digits.
		/// </summary>
		private static Regex s_ErrorSnapshot = new Regex(@"Error Latched on read number \s*(\d+)", RegexOptions.Compiled);
		private static Regex s_LastCRCErr = new Regex(@"CRC Error\s*:\s*(\d+)", RegexOptions.Compiled);
		private static Regex s_LastFrameErr = new Regex(@"Frame Error\s*:\s*(\d+)", RegexOptions.Compiled);
		private static Regex s_LastBreakErr = new Regex(@"Break Error\s*:\s*(\d+)", RegexOptions.Compiled);
		private static Regex s_LastTimeoutErr = new Regex(@"Timeout Error\s*:\s*(\d+)", RegexOptions.Compiled);
		private static Regex s_LastErrCounter = new Regex(@"Error Counter\s*:\s*(\d+)", RegexOptions.Compiled);
    }
}
