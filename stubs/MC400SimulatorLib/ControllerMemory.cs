// Stands in for the motion controller (a device): what the controller keeps in memory - VR and TABLE values,
// system variables (its product, CONTROL, among them; an axis' MPOS follows its DPOS, ENCODER, read only, is MPOS
// times UNITS; TICKS counts down one a servo period from what it was set to; PROJECT_NAME and ROBOT_PROJECT_NAME
// hold text, empty until set; IP_ADDRESS, IP_NETMASK and IP_GATEWAY, read only, are the built-in Ethernet
// interface's address, mask and gateway), the analogue inputs and outputs, the
// program directory, the files of its memory card, the Ethernet interface's settings and the Ethernet endpoints'
// parameters, its run state (RunState.cs) and what its firmware keeps (ControllerFirmware).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace MC400SimulatorLib
{
    internal sealed class ControllerProgram
    {
        public string Name;
        public int Type;          // the controller's program type number (0 = BASIC)
        public int Storage;       // 0 = internal, 1 = memory card
        public List<string> Lines = new List<string>();
        public byte[] Data;       // content of programs that are not line based
        public DateTime Stored = DateTime.UtcNow;     // when its content was stored
        public ushort? CompiledChecksum;              // the content COMPILE last compiled
        // values of the program's variables set through the HMI port
        public readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        private static readonly Regex dim = new Regex(@"^\s*DIM\s+(\w+)\s+AS\s+(\w+)", RegexOptions.IgnoreCase);

        public bool IsText => Data == null;
        public int CodeSize => IsText ? Lines.Sum(l => l.Length + 1) : Data.Length;
        public ushort Checksum => IsText ? Crc16.OfLines(Lines) : Crc16.OfBytes(Data);
        // compiled while its content is what COMPILE compiled
        public bool Compiled => CompiledChecksum == Checksum;
        public int CompiledSize => Compiled ? CodeSize : 0;

        // the type that a "DIM name AS type" line of the program gives the variable (upper case), or null
        public string DeclaredType(string variable)
        {
            var lines = IsText ? (IEnumerable<string>)Lines : Crc16.Encoding.GetString(Data).Split('\r', '\n');
            return lines.Select(l => dim.Match(l)).Where(m => m.Success && string.Equals(m.Groups[1].Value, variable, StringComparison.OrdinalIgnoreCase))
                .Select(m => m.Groups[2].Value.ToUpperInvariant()).FirstOrDefault();
        }
    }

    internal sealed class SystemVariableInfo
    {
        public readonly string Name;
        public readonly bool ReadOnly;
        public readonly string Modifier;  // AXIS, PROC or SLOT for per-axis / per-process / per-slot values, else null
        public readonly object Default;
        public readonly bool Integer;     // the controller keeps it as an integer and prints it without decimals

        public SystemVariableInfo(string name, object value, bool readOnly = false, string modifier = null, bool integer = false)
        {
            Name = name;
            Default = value;
            ReadOnly = readOnly;
            Modifier = modifier;
            Integer = integer;
        }
    }

    internal sealed class ControllerMemory
    {
        public const int VrCount = 65536;
        public const int TableSize = 512000;
        public const int AxisCount = 64;
        public const int ProcessCount = 32;
        public const int OutputCount = 1024;
        public const int AnalogueInputCount = 8;     // channels 0-7: this build's own
        public const int AnalogueOutputCount = 4;    // channels 8-11, after the inputs: this build's own
        public const int AnalogueBits = 12;          // bipolar: this build's own
        public const int SlotCount = 8;       // slots -1 (the built-in one) to 6

        public readonly object Sync = new object();

        public readonly double[] Vr = new double[VrCount];
        private readonly Dictionary<int, double> table = new Dictionary<int, double>();
        private readonly Dictionary<string, object> systemValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, SystemVariableInfo> systemVariables = new Dictionary<string, SystemVariableInfo>(StringComparer.OrdinalIgnoreCase);

        public readonly List<ControllerProgram> Programs = new List<ControllerProgram>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, DateTime> FileTimes = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        public readonly bool[] Outputs = new bool[OutputCount];
        public readonly int[] AnalogueInputs = new int[AnalogueInputCount];      // nothing is wired to them
        public readonly int[] AnalogueOutputs = new int[AnalogueOutputCount];
        public readonly RobotMemory Robot = new RobotMemory();
        public readonly Dictionary<string, int> EthernetEndpoints = new Dictionary<string, int>();  // "slot,14,endpoint,parameter"
        public readonly Dictionary<string, string> EthernetSettings = new Dictionary<string, string>();  // "slot,function": as ETHERNET prints it
        public string SelectedProgram;
        public readonly EtherCATMaster EtherCAT = new EtherCATMaster();
        public readonly RunState RunState = new RunState();
        public readonly ControllerFirmware Firmware = new ControllerFirmware();    // keys, system software, boot loader

        public ControllerMemory(Func<string> firmwareVersion, Func<int> product)
        {
            this.firmwareVersion = firmwareVersion;
            this.product = product;
            foreach (var v in new[]
            {
                new SystemVariableInfo("CONTROL", null, true, null, true),
                new SystemVariableInfo("VERSION", null, true),
                new SystemVariableInfo("SERIAL_NUMBER", 480001.0, true, null, true),   // this build's own
                new SystemVariableInfo("FREE", 0.0, true),
                new SystemVariableInfo("TICKS", 0.0, false, null, true),
                new SystemVariableInfo("WDOG", 0.0),
                new SystemVariableInfo("SCOPE_DELAY", 0.0),
                new SystemVariableInfo("SCOPE_POS", 0.0, true),
                new SystemVariableInfo("SCOPE_CYCLE_COUNT", 0.0, true, null, true),   // ranges filled since SCOPE(ON)
                new SystemVariableInfo("LIMIT_BUFFERED", 1.0),
                new SystemVariableInfo("SERVO_PERIOD", 1000.0, true, null, true),    // microseconds: this build's own
                new SystemVariableInfo("MOTION_ERROR", 0.0, true, null, true),
                new SystemVariableInfo("SYSTEM_ERROR", 0.0, true, null, true),
                new SystemVariableInfo("UNIT_ERROR", 0.0, true, null, true),
                new SystemVariableInfo("FLASH_STATUS", 0.0, true, null, true),
                new SystemVariableInfo("AXISSTATUS", 0.0, true, "AXIS", true),
                new SystemVariableInfo("SLOT_NUMBER", -1.0, true, "AXIS", true),   // the axes are on no module
                new SystemVariableInfo("ATYPE", 0.0, false, "AXIS"),
                new SystemVariableInfo("UNITS", 1.0, false, "AXIS"),
                new SystemVariableInfo("SPEED", 1000.0, false, "AXIS"),
                new SystemVariableInfo("ACCEL", 1000.0, false, "AXIS"),
                new SystemVariableInfo("DECEL", 1000.0, false, "AXIS"),
                new SystemVariableInfo("CREEP", 200.0, false, "AXIS"),
                new SystemVariableInfo("JOGSPEED", 200.0, false, "AXIS"),
                new SystemVariableInfo("FE_LIMIT", 2000.0, false, "AXIS"),
                new SystemVariableInfo("SERVO", 0.0, false, "AXIS", true),
                new SystemVariableInfo("AXIS_ENABLE", 0.0, false, "AXIS", true),
                new SystemVariableInfo("DPOS", 0.0, true, "AXIS"),
                new SystemVariableInfo("MPOS", 0.0, true, "AXIS"),
                new SystemVariableInfo("ENCODER", 0.0, true, "AXIS", true),      // the axis' position in encoder counts
                new SystemVariableInfo("FE", 0.0, true, "AXIS"),
                new SystemVariableInfo("MTYPE", 0.0, true, "AXIS", true),
                new SystemVariableInfo("AXIS_ENABLE_OVERRIDE", 0.0, false, "AXIS", true),
                new SystemVariableInfo("FWD_START", 0.0, false, "AXIS", true),
                new SystemVariableInfo("REV_START", 0.0, false, "AXIS", true),
                new SystemVariableInfo("FWD_JOG", -1.0, false, "AXIS", true),
                new SystemVariableInfo("REV_JOG", -1.0, false, "AXIS", true),
                new SystemVariableInfo("DRIVE_FE_LIMIT", 0.0, false, "AXIS"),
                new SystemVariableInfo("ERRORMASK", 0.0, false, "AXIS", true),
                // the rest of the axis parameters tool's rows (AxisParametersLayout.xml); their defaults are this build's own
                new SystemVariableInfo("REP_DIST", 200000.0, false, "AXIS"),
                new SystemVariableInfo("FS_LIMIT", 200000000.0, false, "AXIS"),
                new SystemVariableInfo("RS_LIMIT", -200000000.0, false, "AXIS"),
                new SystemVariableInfo("DATUM_IN", -1.0, false, "AXIS", true),   // -1: no input
                new SystemVariableInfo("FWD_IN", -1.0, false, "AXIS", true),
                new SystemVariableInfo("REV_IN", -1.0, false, "AXIS", true),
                new SystemVariableInfo("FHOLD_IN", -1.0, false, "AXIS", true),
                new SystemVariableInfo("P_GAIN", 1.0, false, "AXIS"),
                new SystemVariableInfo("I_GAIN", 0.0, false, "AXIS"),
                new SystemVariableInfo("D_GAIN", 0.0, false, "AXIS"),
                new SystemVariableInfo("OV_GAIN", 0.0, false, "AXIS"),
                new SystemVariableInfo("VFF_GAIN", 0.0, false, "AXIS"),
                new SystemVariableInfo("DAC", 0.0, false, "AXIS"),
                new SystemVariableInfo("DAC_MIN", -32768.0, false, "AXIS", true),
                new SystemVariableInfo("DAC_MAX", 32767.0, false, "AXIS", true),
                new SystemVariableInfo("BASE", 0.0, false, "PROC"),
                new SystemVariableInfo("COMMSTYPE", 0.0, true, "SLOT", true),     // the module in a slot, 0: none
                new SystemVariableInfo("PROJECT_NAME", string.Empty),          // text, kept as set
                new SystemVariableInfo("ROBOT_PROJECT_NAME", string.Empty),
                new SystemVariableInfo("IP_ADDRESS", null, true),               // as ETHERNET(0,-1,0) prints it
                new SystemVariableInfo("IP_NETMASK", null, true),               // ETHERNET(0,-1,2)
                new SystemVariableInfo("IP_GATEWAY", null, true),               // ETHERNET(0,-1,8)
            })
                systemVariables.Add(v.Name, v);
        }

        // the IP variables and the built-in Ethernet interface's settings ("slot,function") that they read
        private static readonly Dictionary<string, string> ipSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "IP_ADDRESS", "-1,0" }, { "IP_NETMASK", "-1,2" }, { "IP_GATEWAY", "-1,8" },
        };

        private readonly Func<string> firmwareVersion;
        private readonly Func<int> product;
        private double ticks;                                           // TICKS as last set
        private readonly Stopwatch ticksClock = Stopwatch.StartNew();  // since it was set

        public IEnumerable<SystemVariableInfo> SystemVariables => systemVariables.Values;

        public SystemVariableInfo FindSystemVariable(string name)
        {
            SystemVariableInfo info;
            return systemVariables.TryGetValue(name, out info) ? info : null;
        }

        private static string Key(SystemVariableInfo info, int index)
        {
            return info.Modifier == null ? info.Name : info.Name + "#" + index;
        }

        public object GetSystemVariable(SystemVariableInfo info, int index)
        {
            if (string.Equals(info.Name, "CONTROL", StringComparison.OrdinalIgnoreCase))
                return (double)product();
            if (string.Equals(info.Name, "VERSION", StringComparison.OrdinalIgnoreCase))
            {
                double d;
                string version = firmwareVersion() ?? string.Empty;
                return double.TryParse(version, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (object)d : version;
            }
            if (string.Equals(info.Name, "FREE", StringComparison.OrdinalIgnoreCase))
                return (double)Math.Max(0, 1000000 - Programs.Sum(p => p.CodeSize));
            if (string.Equals(info.Name, "MPOS", StringComparison.OrdinalIgnoreCase))
                return GetSystemVariable(FindSystemVariable("DPOS"), index);
            if (string.Equals(info.Name, "TICKS", StringComparison.OrdinalIgnoreCase))
                return ticks - Math.Floor(ticksClock.Elapsed.TotalMilliseconds * 1000 / (double)GetSystemVariable(FindSystemVariable("SERVO_PERIOD"), 0));
            if (string.Equals(info.Name, "ENCODER", StringComparison.OrdinalIgnoreCase))
                return Math.Round((double)GetSystemVariable(FindSystemVariable("MPOS"), index) * (double)GetSystemVariable(FindSystemVariable("UNITS"), index));
            string setting;
            if (ipSettings.TryGetValue(info.Name, out setting))
                return EthernetSettings[setting];
            object value;
            return systemValues.TryGetValue(Key(info, index), out value) ? value : info.Default;
        }

        public void SetSystemVariable(SystemVariableInfo info, int index, object value)
        {
            if (string.Equals(info.Name, "TICKS", StringComparison.OrdinalIgnoreCase))
            {
                ticks = (double)value;
                ticksClock.Restart();
                return;
            }
            systemValues[Key(info, index)] = value;
        }

        public double GetTable(int index)
        {
            double value;
            return table.TryGetValue(index, out value) ? value : 0.0;
        }

        public void SetTable(int index, double value)
        {
            table[index] = value;
        }

        public ControllerProgram FindProgram(string name)
        {
            return Programs.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public ControllerProgram GetOrCreateProgram(string name, int type)
        {
            var program = FindProgram(name);
            if (program == null)
            {
                program = new ControllerProgram { Name = name, Type = type };
                Programs.Add(program);
                DirectoryChanged("CREATE", name);
            }
            return program;
        }

        public void RemoveProgram(ControllerProgram program)
        {
            Programs.Remove(program);
            DirectoryChanged("DELETE", program.Name);
        }

        public void DeleteAllPrograms()
        {
            foreach (var program in Programs)
                DirectoryChanged("DELETE", program.Name);
            Programs.Clear();
            SelectedProgram = null;
        }

        // a program made or removed: "%[DIRECTORY CREATE|DELETE] ram:NAME" on channel 9 of the connections in
        // channel mode
        public void DirectoryChanged(string change, string name)
        {
            Firmware.WriteLine(9, "%[DIRECTORY " + change + "] ram:" + name);
        }
    }
}
