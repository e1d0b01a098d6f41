// Stands in for the motion controller's EtherCAT master (a device): the slaves plugged into its slots, the CoE
// objects written to them ($40, read back with $41) and the file access over EtherCAT (FoE) between the
// controller's files and a slave's mailbox, as "?ETHERCAT($function, slot, address, ...)" asks for it. A slave keeps the files it is sent with the password they were sent with; the
// reply is the function's lines, then -1 (done) or 0 (failed, the reason kept as the slave's last FoE error).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed class EtherCATMaster
    {
        private const int SetCoEObject = 0x40;
        private const int GetCoEObject = 0x41;
        private const int FoESendFile = 0x140;
        private const int FoEReceiveFile = 0x141;
        private const int FoESendProgress = 0x142;
        private const int FoELastError = 0x143;

        private sealed class Slave
        {
            public readonly Dictionary<string, KeyValuePair<string, byte[]>> Files = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<long, string> CoEObjects = new Dictionary<long, string>();
            public int Progress;
            public string LastError = string.Empty;
        }

        private readonly Dictionary<long, Slave> slaves = new Dictionary<long, Slave>();

        private static long Key(int slot, uint address)
        {
            return ((long)slot << 32) | address;
        }

        public void Plug(int slot, uint address)
        {
            if (!slaves.ContainsKey(Key(slot, address)))
                slaves.Add(Key(slot, address), new Slave());
        }

        // args: the function number, then its parameters
        public void Call(ControllerMemory memory, IList<object> args, StringBuilder output)
        {
            int function = Scanner.ToInteger(args[0]);
            if ((function < FoESendFile || function > FoELastError) && function != SetCoEObject && function != GetCoEObject)
                throw ControllerError.OutOfRange();
            if (args.Count < 3)
                throw ControllerError.OperandExpected();
            Slave slave;
            if (!slaves.TryGetValue(Key(Scanner.ToInteger(args[1]), (uint)Scanner.ToInteger(args[2])), out slave))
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

        // args: function, slot, address, index, sub-index, data type[, value]; an object never written reads 0
        private static void CoEObject(bool set, Slave slave, IList<object> args, StringBuilder output)
        {
            if (args.Count < (set ? 7 : 6))
                throw ControllerError.OperandExpected();
            long key = ((long)Scanner.ToInteger(args[3]) << 8) | (uint)Scanner.ToInteger(args[4]);
            if (set)
            {
                slave.CoEObjects[key] = Text(args[6]);
                output.Append("-1\r\n");
                return;
            }
            string value;
            output.Append(slave.CoEObjects.TryGetValue(key, out value) ? value : "0").Append("\r\n-1\r\n");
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
                slave.LastError = string.Empty;
                return true;
            }
            return false;
        }
    }
}
