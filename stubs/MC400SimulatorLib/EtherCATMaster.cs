// Stands in for the motion controller's EtherCAT master (a device): the slaves plugged into its slots (their bus
// position, configured address, alias, vendor, product, axes and drive profile), their EtherCAT state, their ESC
// registers and SII EEPROM words, the CoE objects written to them ($40, read back with $41, described with $44) and the
// file access over EtherCAT (FoE) between the controller's files and a slave's mailbox, as
// "?ETHERCAT($function, slot, ...)" asks for it. A slave is named by its configured address or else by its bus
// position. A slave keeps the files it is sent with the password they were sent with. The reply is the function's
// lines, then -1 (done) or 0 (failed, for FoE the reason kept as the slave's last FoE error). A slave whose reset
// object is written with the reset value restarts: it is off the bus for the restart time, then back in the state it
// held.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed class EtherCATMaster
    {
        private const int InitProtocol = 0x00;
        private const int CloseProtocol = 0x01;
        private const int CheckSlaveOnline = 0x02;
        private const int GetNumBusSlaves = 0x03;
        private const int GetMasterState = 0x06;
        private const int SetRingState = 0x21;
        private const int GetRingState = 0x22;
        private const int SetSlaveEsc = 0x30;
        private const int GetSlaveEsc = 0x31;
        private const int SetCoEObject = 0x40;
        private const int GetCoEObject = 0x41;
        private const int GetCoEObjectInfo = 0x44;
        private const int SetSlaveEsi = 0x60;
        private const int GetSlaveEsi = 0x61;
        private const int ResetSlaveError = 0x64;
        private const int SetSlaveState = 0x69;
        private const int GetSlaveState = 0x75;
        private const int DisplayConfig = 0x87;
        private const int GetLinkStatus = 0x90;
        private const int FoESendFile = 0x140;
        private const int FoEReceiveFile = 0x141;
        private const int FoESendProgress = 0x142;
        private const int FoELastError = 0x143;

        // the module a slot holding EtherCAT slaves reports as its COMMSTYPE (045's EtherCATPlugIn.ID)
        public const int EtherCATModuleType = 42;

        // the states as the functions take and give them (Bootstrap -1, Init 0, Pre-Op 1, Safe-Op 2, Op 3)
        private const int Bootstrap = -1, Init = 0, PreOperational = 1, SafeOperational = 2, Operational = 3;

        // ESC registers the master keeps itself: station address, alias, AL status, AL status code
        private const int EscConfiguredAddress = 0x10, EscAlias = 0x12, EscAlStatus = 0x130, EscAlStatusCode = 0x134;

        // the CoE object (index 0x2F00, sub-index 0) a drive restarts on, as the drive descriptions give it (this
        // build's own), and the value that asks for the restart (the one 039's STARTUP export writes)
        private const long ResetObject = 0x2F00L << 8;
        private const int ResetValue = 0x5354;

        // how long a restarting slave stays off the bus
        private static readonly TimeSpan RestartTime = TimeSpan.FromMilliseconds(500);     // this build's own

        private sealed class Slave
        {
            public int Slot;
            public uint Address;
            public uint Position;
            public uint Alias;
            public uint VendorId;
            public uint ProductId;
            public int[] Axes = new int[0];
            public int Profile;
            public int State = PreOperational;
            public int AlStatusCode;
            public readonly Dictionary<long, byte> Esc = new Dictionary<long, byte>();
            public readonly Dictionary<long, byte> Esi = new Dictionary<long, byte>();
            public readonly Dictionary<string, KeyValuePair<string, byte[]>> Files = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<long, string> CoEObjects = new Dictionary<long, string>();
            public readonly Dictionary<long, int> CoETypes = new Dictionary<long, int>();
            public int Progress;
            public string LastError = string.Empty;
            public DateTime OffBusUntil;

            public bool OnBus
            {
                get { return DateTime.UtcNow >= OffBusUntil; }
            }
        }

        private readonly List<Slave> slaves = new List<Slave>();

        public void Plug(int slot, uint address)
        {
            Plug(slot, address, 0, 0, new int[0]);
        }

        /// <summary>Plugs a slave in at the end of the slot's bus (its position is the number of slaves before it).</summary>
        public void Plug(int slot, uint address, uint vendorId, uint productId, int[] axes)
        {
            if (slaves.Any(s => s.Slot == slot && s.Address == address))
                return;
            slaves.Add(new Slave
            {
                Slot = slot, Address = address, Position = (uint)slaves.Count(s => s.Slot == slot),
                VendorId = vendorId, ProductId = productId, Axes = axes ?? new int[0],
            });
        }

        /// <summary>The drive profile the controller runs the slave at the slot and position with (NODE_PROFILE).</summary>
        public bool TryGetProfile(int slot, uint position, out int profile)
        {
            Slave slave = slaves.FirstOrDefault(s => s.Slot == slot && s.Position == position);
            profile = slave == null ? 0 : slave.Profile;
            return slave != null;
        }

        /// <summary>Sets the drive profile the controller runs the slave at the slot and position with.</summary>
        public bool SetProfile(int slot, uint position, int profile)
        {
            Slave slave = slaves.FirstOrDefault(s => s.Slot == slot && s.Position == position);
            if (slave != null)
                slave.Profile = profile;
            return slave != null;
        }

        // args: the function number, then its parameters
        public void Call(ControllerMemory memory, IList<object> args, StringBuilder output)
        {
            int function = Scanner.ToInteger(args[0]);
            switch (function)
            {
                case InitProtocol:
                case CloseProtocol:
                case GetNumBusSlaves:
                case GetMasterState:
                case GetRingState:
                case DisplayConfig:
                case GetLinkStatus:
                case SetRingState:
                    BusFunction(function, args, output);
                    return;
                case ResetSlaveError:
                    ResetError(args, output);
                    return;
                case CheckSlaveOnline:
                case SetSlaveEsc:
                case GetSlaveEsc:
                case SetCoEObject:
                case GetCoEObject:
                case GetCoEObjectInfo:
                case SetSlaveEsi:
                case GetSlaveEsi:
                case SetSlaveState:
                case GetSlaveState:
                case FoESendFile:
                case FoEReceiveFile:
                case FoESendProgress:
                case FoELastError:
                    break;
                default:
                    throw ControllerError.OutOfRange();
            }
            if (args.Count < 3)
                throw ControllerError.OperandExpected();
            Slave slave = Find(Scanner.ToInteger(args[1]), (uint)Scanner.ToInteger(args[2]));
            if (function == CheckSlaveOnline)
            {
                output.Append(slave != null ? "1" : "0").Append("\r\n-1\r\n");
                return;
            }
            if (slave == null)
            {
                output.Append("0\r\n");
                return;
            }
            switch (function)
            {
                case SetCoEObject:
                case GetCoEObject:
                    CoEObject(function == SetCoEObject, slave, args, output);
                    return;
                case GetCoEObjectInfo:
                    CoEObjectInfo(slave, args, output);
                    return;
                case SetSlaveEsc:
                case GetSlaveEsc:
                    Memory(function == SetSlaveEsc, slave, slave.Esc, args, output);
                    return;
                case SetSlaveEsi:
                case GetSlaveEsi:
                    Memory(function == SetSlaveEsi, slave, slave.Esi, args, output);
                    return;
                case SetSlaveState:
                    if (args.Count < 4)
                        throw ControllerError.OperandExpected();
                    output.Append(ChangeState(slave, Scanner.ToInteger(args[3])) ? "-1\r\n" : "0\r\n");
                    return;
                case GetSlaveState:
                    output.Append(slave.State.ToString(CultureInfo.InvariantCulture)).Append("\r\n-1\r\n");
                    return;
                case FoESendProgress:
                    output.Append(slave.Progress.ToString(CultureInfo.InvariantCulture)).Append("\r\n-1\r\n");
                    return;
                case FoELastError:
                    output.Append(slave.LastError).Append("\r\n-1\r\n");
                    return;
            }
            if (args.Count < 6)
                throw ControllerError.OperandExpected();
            string controllerFile = Text(args[3]), slaveFile = Text(args[4]), password = Text(args[5]);
            bool done = function == FoESendFile ? Send(memory, slave, controllerFile, slaveFile, password) : Receive(memory, slave, controllerFile, slaveFile, password);
            output.Append(done ? "-1\r\n" : "0\r\n");
        }

        // A slave on the bus by its configured address, else by its bus position on the slot.
        private Slave Find(int slot, uint slave)
        {
            var bus = slaves.Where(s => s.Slot == slot && s.OnBus).ToList();
            return bus.FirstOrDefault(s => s.Address == slave) ?? bus.FirstOrDefault(s => s.Position == slave);
        }

        // args: function, slot[, ...]: the functions on the slot's bus as a whole
        private void BusFunction(int function, IList<object> args, StringBuilder output)
        {
            if (args.Count < 2)
                throw ControllerError.OperandExpected();
            int slot = Scanner.ToInteger(args[1]);
            var bus = slaves.Where(s => s.Slot == slot && s.OnBus).OrderBy(s => s.Position).ToList();
            switch (function)
            {
                case InitProtocol:
                    // the bus is scanned and brought up: each slave answers with its line and goes to Operational
                    foreach (var slave in bus)
                        ChangeState(slave, Operational);
                    DeviceLines(bus, output);
                    break;
                case CloseProtocol:
                    foreach (var slave in bus)
                        ChangeState(slave, Init);
                    break;
                case DisplayConfig:
                    DeviceLines(bus, output);
                    break;
                case GetNumBusSlaves:
                    output.Append(bus.Count.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
                    break;
                case GetMasterState:
                case GetRingState:
                    // the lowest state of the slaves; a bus without slaves stays in Init
                    output.Append((bus.Count == 0 ? Init : bus.Min(s => s.State)).ToString(CultureInfo.InvariantCulture)).Append("\r\n");
                    break;
                case GetLinkStatus:
                    output.Append(bus.Count != 0 ? "1\r\n" : "0\r\n");
                    break;
                case SetRingState:
                    if (args.Count < 3)
                        throw ControllerError.OperandExpected();
                    int state = Scanner.ToInteger(args[2]);
                    if (!bus.All(s => ChangeState(s, state)))
                    {
                        output.Append("0\r\n");
                        return;
                    }
                    break;
            }
            output.Append("-1\r\n");
        }

        // "D:vid,pid,pos,alias,conf,(axes),()": a slave as the master lists it
        private static void DeviceLines(IEnumerable<Slave> bus, StringBuilder output)
        {
            foreach (var slave in bus)
                output.AppendFormat(CultureInfo.InvariantCulture, "D:{0},{1},{2},{3},{4},({5}),()\r\n", slave.VendorId, slave.ProductId, slave.Position, slave.Alias, slave.Address,
                    string.Join(",", slave.Axes.Select(a => a.ToString(CultureInfo.InvariantCulture))));
        }

        // A state the functions know is taken at once; any other is refused.
        private static bool ChangeState(Slave slave, int state)
        {
            if (state < Bootstrap || state > Operational)
                return false;
            slave.State = state;
            return true;
        }

        // args: function, axis[, mode, timeout]: clears the error of the slave that drives the axis
        private void ResetError(IList<object> args, StringBuilder output)
        {
            if (args.Count < 2)
                throw ControllerError.OperandExpected();
            int axis = Scanner.ToInteger(args[1]);
            Slave slave = slaves.FirstOrDefault(s => s.Axes.Contains(axis));
            if (slave == null)
            {
                output.Append("0\r\n");
                return;
            }
            slave.AlStatusCode = 0;
            output.Append("-1\r\n");
        }

        // args: function, slot, slave, offset, size[, value]: a little-endian value of size bytes at the offset;
        // the ESC registers the master keeps itself read from the slave
        private static void Memory(bool set, Slave slave, Dictionary<long, byte> memory, IList<object> args, StringBuilder output)
        {
            if (args.Count < (set ? 6 : 5))
                throw ControllerError.OperandExpected();
            long offset = Scanner.ToInteger(args[3]);
            int size = Scanner.ToInteger(args[4]);
            if (size < 1 || size > 4)
                throw ControllerError.OutOfRange();
            if (set)
            {
                long value = (long)Scanner.ToNumber(args[5]);
                for (int i = 0; i < size; i++)
                    memory[offset + i] = (byte)(value >> (8 * i));
                output.Append("-1\r\n");
                return;
            }
            long read = 0;
            if (memory == slave.Esc && KeptRegister(slave, offset, out read))
                read &= size == 4 ? 0xFFFFFFFFL : (1L << (8 * size)) - 1;
            else
                for (int i = 0; i < size; i++)
                {
                    byte b;
                    memory.TryGetValue(offset + i, out b);
                    read |= (long)b << (8 * i);
                }
            output.Append(read.ToString(CultureInfo.InvariantCulture)).Append("\r\n-1\r\n");
        }

        private static bool KeptRegister(Slave slave, long offset, out long value)
        {
            switch (offset)
            {
                case EscConfiguredAddress: value = slave.Address; return true;
                case EscAlias: value = slave.Alias; return true;
                case EscAlStatus: value = AlState(slave.State); return true;
                case EscAlStatusCode: value = slave.AlStatusCode; return true;
            }
            value = 0;
            return false;
        }

        // the AL status register's state code (ETG.1000: Init 1, Pre-Op 2, Bootstrap 3, Safe-Op 4, Op 8)
        private static int AlState(int state)
        {
            switch (state)
            {
                case Bootstrap: return 3;
                case PreOperational: return 2;
                case SafeOperational: return 4;
                case Operational: return 8;
                default: return 1;
            }
        }

        // args: function, slot, address, index, sub-index, data type[, value]; an object never written reads 0; the
        // reset value written to the reset object restarts the slave
        private static void CoEObject(bool set, Slave slave, IList<object> args, StringBuilder output)
        {
            if (args.Count < (set ? 7 : 6))
                throw ControllerError.OperandExpected();
            long key = ((long)Scanner.ToInteger(args[3]) << 8) | (uint)Scanner.ToInteger(args[4]);
            if (set && key == ResetObject && !(args[6] is string) && Scanner.ToInteger(args[6]) == ResetValue)
            {
                slave.OffBusUntil = DateTime.UtcNow + RestartTime;
                output.Append("-1\r\n");
                return;
            }
            if (set)
            {
                slave.CoEObjects[key] = Text(args[6]);
                slave.CoETypes[key] = Scanner.ToInteger(args[5]);
                output.Append("-1\r\n");
                return;
            }
            string value;
            output.Append(slave.CoEObjects.TryGetValue(key, out value) ? value : "0").Append("\r\n-1\r\n");
        }

        // args: function, slot, address, 0, list type | 1, index | 2, index, sub-index, 0: the list of the objects the
        // slave holds (those written to it), an object's description, an entry's description
        private static void CoEObjectInfo(Slave slave, IList<object> args, StringBuilder output)
        {
            if (args.Count < 5)
                throw ControllerError.OperandExpected();
            int what = Scanner.ToInteger(args[3]);
            uint index = (uint)Scanner.ToInteger(args[4]);
            var entries = slave.CoETypes.Where(e => (e.Key >> 8) == index).OrderBy(e => e.Key).ToList();
            switch (what)
            {
                case 0:
                    // the list type echoed first, then the indices
                    output.AppendFormat(CultureInfo.InvariantCulture, "0x{0:X} ", index);
                    foreach (long objectIndex in slave.CoETypes.Keys.Select(k => k >> 8).Distinct().OrderBy(i => i))
                        output.AppendFormat(CultureInfo.InvariantCulture, "0x{0:X4} ", objectIndex);
                    output.Append("\r\n-1\r\n");
                    return;
                case 1:
                    if (entries.Count == 0)
                        break;
                    output.AppendFormat(CultureInfo.InvariantCulture, "Index: 0x{0:X4}\r\nData Type: {1}\r\nMax subindex: {2}\r\nObject Code: {3}\r\nName: Object 0x{0:X4}\r\n-1\r\n",
                        index, entries[0].Value, entries.Max(e => e.Key & 0xFF), entries.Count == 1 && (entries[0].Key & 0xFF) == 0 ? 7 : 9);
                    return;
                case 2:
                    if (args.Count < 6)
                        throw ControllerError.OperandExpected();
                    uint subIndex = (uint)Scanner.ToInteger(args[5]);
                    int type;
                    if (!slave.CoETypes.TryGetValue(((long)index << 8) | subIndex, out type))
                        break;
                    output.AppendFormat(CultureInfo.InvariantCulture, "Index: 0x{0:X4}\r\nSubindex: {1}\r\nData Type {2}\r\nBit Length: {3}\r\nObject Access: 0x{4:X}\r\n-1\r\n",
                        index, subIndex, type, BitLength(type), 0x3F);
                    return;
                default:
                    throw ControllerError.OutOfRange();
            }
            output.Append("0\r\n");
        }

        // the bits of a CoE data type (CO.DataType); strings and others count as none
        private static int BitLength(int type)
        {
            switch (type)
            {
                case 0x01: return 1;
                case 0x02: case 0x05: return 8;
                case 0x03: case 0x06: return 16;
                case 0x04: case 0x07: case 0x08: return 32;
                case 0x11: case 0x15: case 0x1B: return 64;
                default: return 0;
            }
        }

        private static string Text(object value)
        {
            return value as string ?? Scanner.ToNumber(value).ToString(CultureInfo.InvariantCulture);
        }

        private static bool Send(ControllerMemory memory, Slave slave, string controllerFile, string slaveFile, string password)
        {
            byte[] data;
            if (!memory.Files.TryGetValue(controllerFile, out data))
            {
                var program = memory.FindProgram(controllerFile);
                data = program == null ? null : program.IsText ? Crc16.Encoding.GetBytes(string.Join("\r", program.Lines)) : program.Data;
            }
            if (data == null)
            {
                slave.Progress = -1;
                slave.LastError = "File not found: " + controllerFile;
                return false;
            }
            slave.Files[slaveFile] = new KeyValuePair<string, byte[]>(password, (byte[])data.Clone());
            slave.Progress = 100;
            slave.LastError = string.Empty;
            return true;
        }

        private static bool Receive(ControllerMemory memory, Slave slave, string controllerFile, string slaveFile, string password)
        {
            KeyValuePair<string, byte[]> file;
            if (!slave.Files.TryGetValue(slaveFile, out file))
                slave.LastError = "FoE file not found: " + slaveFile;
            else if (file.Key != password)
                slave.LastError = "FoE access denied: wrong password";
            else
            {
                memory.Files[controllerFile] = (byte[])file.Value.Clone();
                memory.FileTimes[controllerFile] = DateTime.UtcNow;
                slave.LastError = string.Empty;
                return true;
            }
            return false;
        }
    }
}
