// Stands in for the motion controller (a device): one connection to its HMI port (TECP, the HMI client's protocol,
// 038). A message is a 12-byte header - little-endian int32 length (8 + payload), int32 message id, two ASCII command
// letters, a version byte, an item count - then per item a format code and its value; the reply carries the same id
// and the command in lower case, "er" (code, text) on an error. It answers from the controller's memory: the HMI
// design program (type 11) for IN/LP/FG/FH, files sent with FS/FT, variables with VS/VG/VI/EX through the command
// line, a program's variables (the type its "DIM name AS type" line gives, the value VS set), parameter blocks
// P0/P1/P2/P3/P4/P7/P8 from VR, TABLE and system variables; OP sets outputs through the command line and WC writes
// its message on that channel of the command-line connections. The panel it serves (IN, CS, SE) and the events that
// answer its asynchronous requests (AR) are in HmiServer.Panels.cs; AS requests stay pending.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MC400SimulatorLib
{
    internal sealed partial class HmiServer
    {
        // TECP data formats
        private const byte DF_INT32 = 1, DF_NUMBER = 2, DF_STRLEN = 3, DF_WSTRLEN = 4, DF_RAW = 5, DF_BOOL = 6,
            DF_ARRAY = 7, DF_LIST = 8, DF_TIME = 9, DF_STRING = 10, DF_RANGE = 11;
        private const int HeaderSize = 12;
        private const int MaxPayload = 5000;
        private const int BlockSize = 4096;
        private const int HmiDesignType = 11;
        private const int PollTimeout = 1000;
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly Socket socket;
        private readonly CommandInterpreter interpreter;
        private readonly ControllerMemory memory;
        private readonly Action<int, string> writeChannel;
        private readonly Thread thread;
        private readonly Dictionary<int, MemoryStream> reads = new Dictionary<int, MemoryStream>();
        private readonly Dictionary<int, Tuple<string, int, DateTime, MemoryStream>> writes = new Dictionary<int, Tuple<string, int, DateTime, MemoryStream>>();
        private readonly Dictionary<int, ParamBlock> blocks = new Dictionary<int, ParamBlock>();
        private int nextHandle = 1;

        private sealed class ParamBlock
        {
            public int Type;                        // 0 axis, 1 system, 2 VR, 3 TABLE, 4 program
            public readonly List<object> Items = new List<object>();   // int, "a..b" or a name
            public readonly Dictionary<int, object[]> LastValues = new Dictionary<int, object[]>();
        }

        public HmiServer(Socket socket, CommandInterpreter interpreter, ControllerMemory memory, Action<int, string> writeChannel)
        {
            this.socket = socket;
            this.interpreter = interpreter;
            this.memory = memory;
            this.writeChannel = writeChannel;
            thread = new Thread(Run) { IsBackground = true, Name = "Controller HMI port" };
        }

        public event EventHandler Closed;

        public void Start()
        {
            thread.Start();
        }

        public void Close()
        {
            Unregister();
            try { socket.Close(); } catch (Exception) { }
        }

        private void Run()
        {
            try
            {
                var header = new byte[HeaderSize];
                var payload = new byte[MaxPayload];
                while (ReadFully(header, HeaderSize))
                {
                    int length = BitConverter.ToInt32(header, 0) - 8;
                    if (length < 0 || length > MaxPayload || !ReadFully(payload, length))
                        break;
                    int id = BitConverter.ToInt32(header, 4);
                    string cmd = Latin1.GetString(header, 8, 2);
                    var reader = new Reader(payload, length);
                    var items = new List<object>();
                    for (int i = 0; i < header[11]; i++)
                        items.Add(reader.Item());
                    byte[] reply;
                    try
                    {
                        reply = Answer(id, cmd, items);
                    }
                    catch (ControllerError e)
                    {
                        reply = Error(id, e.Code, e.Message);
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is IndexOutOfRangeException || e is ArgumentException)
                    {
                        reply = Error(id, 2, "Bad parameters: " + e.Message);
                    }
                    if (reply != null)
                        Send(reply);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (IOException) { }
            finally
            {
                Close();
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = socket.Receive(buffer, got, count - got, SocketFlags.None);
                if (n <= 0)
                    return false;
                got += n;
            }
            return true;
        }

        private byte[] Answer(int id, string cmd, List<object> d)
        {
            string reply = cmd.ToLowerInvariant();
            Report(cmd.ToUpperInvariant(), d);
            switch (cmd.ToUpperInvariant())
            {
                case "IN":
                    {
                        var design = Design();
                        return Message(id, reply, DF_INT32, 2, DF_INT32, 1, DF_INT32, 0, DF_INT32, 2, DF_INT32, 32,
                            DF_TIME, DateTime.UtcNow, DF_STRING, design?.Name ?? string.Empty, DF_INT32, design == null ? 0 : Content(design).Length,
                            DF_INT32, PollTimeout);
                    }
                case "CS":
                case "AS":
                    return null;
                case "AR":
                    return AsyncRequest(id);
                case "PL": case "TS": case "SE": case "AE":
                    return Message(id, reply);
                case "WC":
                    writeChannel(Convert.ToInt32(d[0]), (string)d[1]);
                    return Message(id, reply);
                case "OP":
                    Run(string.Format(CultureInfo.InvariantCulture, "OP({0},{1},{2})", d[0], d[1], d[2]));
                    return Message(id, reply);
                case "LP":
                    return ListPrograms(id);
                case "FG":
                    return FileGet(id, (string)d[3], Convert.ToBoolean(d[0]), Convert.ToInt32(d[1]), Convert.ToInt32(d[2]));
                case "FH":
                    return FileNext(id, "fh", Convert.ToInt32(d[0]), Convert.ToInt32(d[1]));
                case "FA":
                    reads.Remove(Convert.ToInt32(d[1]));
                    writes.Remove(Convert.ToInt32(d[1]));
                    return Message(id, "fa", DF_INT32, d[0], DF_INT32, d[1], DF_STRLEN, "Aborted");
                case "FS":
                    {
                        int handle = nextHandle++;
                        writes[handle] = Tuple.Create(Unprefixed((string)d[0]), Convert.ToInt32(d[1]), (DateTime)d[4], new MemoryStream());
                        return FileWrite(id, reply, Convert.ToInt32(d[2]), handle, Convert.ToBoolean(d[5]), (byte[])d[6]);
                    }
                case "FT":
                    return FileWrite(id, reply, Convert.ToInt32(d[0]), Convert.ToInt32(d[1]), Convert.ToBoolean(d[2]), (byte[])d[3]);
                case "FD":
                    lock (memory.Sync)
                    {
                        string name = Unprefixed((string)d[0]);
                        var programs = memory.Programs.Where(p => Same(p.Name, name)).ToList();
                        programs.ForEach(memory.RemoveProgram);
                        if (memory.Files.Remove(name) | programs.Count > 0)
                            return Message(id, reply);
                    }
                    throw ControllerError.FileNotFound();
                case "EX":
                    return Message(id, reply, DF_STRLEN, Run((string)d[0]));
                case "VS":
                    {
                        var program = VariableProgram(d);
                        if (program != null)
                        {
                            lock (memory.Sync)
                                program.Variables[Name(d)] = Convert.ChangeType(d[3], ClrType(Format(program, Name(d))), CultureInfo.InvariantCulture);
                        }
                        else
                            Run(string.Format(CultureInfo.InvariantCulture, "{0}={1}", Name(d), d[3] is string ? "\"" + d[3] + "\"" : Convert.ToString(d[3], CultureInfo.InvariantCulture)));
                        return Message(id, reply);
                    }
                case "VG":
                    {
                        var program = VariableProgram(d);
                        if (program != null)
                        {
                            byte format = Format(program, Name(d));
                            object value;
                            lock (memory.Sync)
                                if (!program.Variables.TryGetValue(Name(d), out value))
                                    value = format == DF_STRING ? (object)string.Empty : Convert.ChangeType(0, ClrType(format), CultureInfo.InvariantCulture);
                            return Message(id, reply, format, value);
                        }
                        object global = GlobalValue(Name(d));
                        return Message(id, reply, global is string ? DF_STRING : DF_NUMBER, global);
                    }
                case "VI":
                    {
                        var program = VariableProgram(d);
                        return Message(id, reply, DF_INT32, program != null ? Format(program, Name(d)) : GlobalValue(Name(d)) is string ? DF_STRING : DF_NUMBER);
                    }
                case "P0":
                case "P1":
                    return DefineBlock(id, reply, d, cmd.ToUpperInvariant() == "P0");
                case "P2":
                    return Message(id, reply, DF_INT32, Block(d).Items.Count);
                case "P3":
                case "P4":
                    return BlockValues(id, reply, Block(d), Convert.ToInt32(d[1]), cmd.ToUpperInvariant() == "P3");
                case "P8":
                    blocks.Remove(Convert.ToInt32(d[0]));
                    return Message(id, reply);
                default:
                    return Error(id, 1, "Command not recognised: " + cmd);
            }
        }

        // Runs a command line; a controller error comes back as an "er" reply.
        private string Run(string line)
        {
            string output = interpreter.Execute(line, null);
            if (output.StartsWith("%[", StringComparison.Ordinal))
            {
                int close = output.IndexOf(']');
                int code;
                int.TryParse(output.Substring(2, Math.Max(0, close - 2)).Split(' ').Last(), out code);
                throw new ControllerError(code, output.Substring(close + 1).Trim());
            }
            return output;
        }

        // a global variable's value, as the command line prints it: a number, else text
        private object GlobalValue(string name)
        {
            string text = Run("?" + name).Trim();
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (object)value : text;
        }

        // the program that holds the variable VS/VG/VI name, or null for a global one; a program that does not
        // declare it is an error
        private ControllerProgram VariableProgram(List<object> d)
        {
            string name = d.Count > 1 ? d[1] as string : null;
            if (string.IsNullOrEmpty(name))
                return null;
            ControllerProgram program;
            lock (memory.Sync)
                program = memory.FindProgram(name);
            if (program == null)
                throw ControllerError.ProgramNotFound();
            if (program.DeclaredType(Name(d)) == null)
                throw new ControllerError(2, "Variable not found: " + Name(d));
            return program;
        }

        // the data format of a program variable's declared type
        private static byte Format(ControllerProgram program, string name)
        {
            switch (program.DeclaredType(name))
            {
                case "INTEGER": return DF_INT32;
                case "BOOLEAN": return DF_BOOL;
                case "STRING": return DF_STRING;
                default: return DF_NUMBER;
            }
        }

        private static Type ClrType(byte format)
        {
            return format == DF_INT32 ? typeof(int) : format == DF_BOOL ? typeof(bool) : format == DF_STRING ? typeof(string) : typeof(double);
        }

        private static string Name(List<object> d)
        {
            string name = (string)d[0];
            if (name.Length == 0)
                throw new ControllerError(4, "Operand expected");
            return name;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // "RAM:NAME.EXT" and "NAME.EXT" name the same file
        private static string Unprefixed(string name)
        {
            return (name ?? string.Empty).Substring((name ?? string.Empty).LastIndexOf(':') + 1);
        }

        private ControllerProgram Design()
        {
            lock (memory.Sync)
                return memory.Programs.FirstOrDefault(p => p.Type == HmiDesignType);
        }

        private static byte[] Content(ControllerProgram p)
        {
            return p.IsText ? Crc16.Encoding.GetBytes(string.Join("\r\n", p.Lines)) : p.Data;
        }

        // a file's content and when it was stored
        private byte[] FindFile(string name, out DateTime stored)
        {
            name = Unprefixed(name);
            lock (memory.Sync)
            {
                byte[] data;
                if (memory.Files.TryGetValue(name, out data))
                {
                    memory.FileTimes.TryGetValue(name, out stored);
                    return data;
                }
                var program = memory.FindProgram(name) ?? memory.Programs.FirstOrDefault(p => Same(Path.GetFileNameWithoutExtension(name), p.Name));
                stored = program?.Stored ?? default(DateTime);
                return program == null ? null : Content(program);
            }
        }

        private byte[] ListPrograms(int id)
        {
            ControllerProgram[] programs;
            lock (memory.Sync)
                programs = memory.Programs.ToArray();
            var w = new Writer();
            w.Byte(DF_ARRAY);
            w.Int(programs.Length);
            w.Int(6);
            foreach (var p in programs)
            {
                int size = Content(p).Length;
                w.Item(DF_STRING, p.Name);
                w.Item(DF_INT32, p.Type);
                w.Item(DF_INT32, size);
                w.Item(DF_INT32, p.CompiledSize);
                w.Item(DF_BOOL, p.Compiled);
                w.Item(DF_BOOL, false);
            }
            return Frame(id, "lp", 1, w);
        }

        private byte[] FileGet(int id, string name, bool crcSent, int crc, int clientHandle)
        {
            DateTime stored;
            byte[] data = FindFile(name, out stored);
            if (data == null)
                throw ControllerError.FileNotFound();
            int fileCrc = Crc16.OfBytes(data);
            if (crcSent && crc == fileCrc)
                return Message(id, "fg", DF_BOOL, true, DF_INT32, fileCrc);
            int handle = nextHandle++;
            var stream = new MemoryStream(data, false);
            byte[] block = ReadBlock(stream);
            bool eof = stream.Position >= stream.Length;
            if (!eof)
                reads[handle] = stream;
            return Message(id, "fg", DF_BOOL, false, DF_INT32, clientHandle, DF_INT32, handle, DF_BOOL, eof,
                DF_INT32, data.Length, DF_INT32, fileCrc, DF_INT32, 0, DF_TIME, stored, DF_RAW, block);
        }

        private byte[] FileNext(int id, string reply, int clientHandle, int handle)
        {
            MemoryStream stream;
            if (!reads.TryGetValue(handle, out stream))
                throw new ControllerError(2, "Bad file handle");
            byte[] block = ReadBlock(stream);
            bool eof = stream.Position >= stream.Length;
            if (eof)
                reads.Remove(handle);
            return Message(id, reply, DF_INT32, clientHandle, DF_INT32, handle, DF_BOOL, eof, DF_RAW, block);
        }

        private static byte[] ReadBlock(Stream stream)
        {
            var block = new byte[Math.Min(BlockSize, stream.Length - stream.Position)];
            stream.Read(block, 0, block.Length);
            return block;
        }

        // FS and FT: the block is kept; at the end of the file it becomes a program of the given type
        private byte[] FileWrite(int id, string reply, int clientHandle, int handle, bool eof, byte[] block)
        {
            Tuple<string, int, DateTime, MemoryStream> file;
            if (!writes.TryGetValue(handle, out file))
                throw new ControllerError(2, "Bad file handle");
            file.Item4.Write(block, 0, block.Length);
            if (eof)
            {
                writes.Remove(handle);
                lock (memory.Sync)
                {
                    var program = memory.GetOrCreateProgram(file.Item1, file.Item2);
                    program.Data = file.Item4.ToArray();
                    program.Lines.Clear();
                    program.Stored = file.Item3;
                }
            }
            return Message(id, reply, DF_INT32, clientHandle, DF_INT32, handle);
        }

        private ParamBlock Block(List<object> d)
        {
            ParamBlock block;
            if (!blocks.TryGetValue(Convert.ToInt32(d[0]), out block))
                throw new ControllerError(2, "Parameter block not defined");
            return block;
        }

        // P0/P1: block, a list (its first item the data type), a list of items (numbers, ranges or names)
        private byte[] DefineBlock(int id, string reply, List<object> d, bool define)
        {
            int number = Convert.ToInt32(d[0]);
            var type = (List<object>)d[1];
            var items = (List<object>)d[2];
            ParamBlock block;
            if (define || !blocks.TryGetValue(number, out block))
                blocks[number] = block = new ParamBlock();
            block.Type = Convert.ToInt32(type[0]);
            block.LastValues.Clear();
            block.Items.AddRange(items);
            return Message(id, reply);
        }

        // P3 (all) / P4 (changed since the last read): rows of item index and value
        private byte[] BlockValues(int id, string reply, ParamBlock block, int axis, bool all)
        {
            var values = new List<object>();
            foreach (var item in block.Items)
                values.AddRange(Values(block.Type, item, axis));
            object[] last;
            block.LastValues.TryGetValue(axis, out last);
            block.LastValues[axis] = values.ToArray();
            var w = new Writer();
            var rows = new List<int>();
            for (int i = 0; i < values.Count; i++)
            {
                if (all || last == null || i >= last.Length || !Equals(last[i], values[i]))
                    rows.Add(i);
            }
            w.Byte(DF_ARRAY);
            w.Int(rows.Count);
            w.Int(2);
            foreach (int i in rows)
            {
                w.Item(DF_INT32, i);
                if (values[i] is string)
                    w.Item(DF_STRING, values[i]);
                else
                    w.Item(DF_NUMBER, values[i]);
            }
            return Frame(id, reply, 1, w);
        }

        private List<object> Values(int type, object item, int axis)
        {
            var values = new List<object>();
            var range = item as string;
            if (range != null && range.Contains(".."))
            {
                var ends = range.Split(new[] { ".." }, StringSplitOptions.None);
                int from = int.Parse(ends[0], CultureInfo.InvariantCulture), to = int.Parse(ends[1], CultureInfo.InvariantCulture);
                for (int i = from; i <= to; i++)
                    values.AddRange(Values(type, i, axis));
                return values;
            }
            if (type == 2 || type == 3)
            {
                int n = Convert.ToInt32(item, CultureInfo.InvariantCulture);
                lock (memory.Sync)
                    values.Add(type == 3 ? memory.GetTable(n) : n >= 0 && n < ControllerMemory.VrCount ? memory.Vr[n] : 0.0);
                return values;
            }
            // system (1), axis (0) and program (4) items are names read through the command line
            string text = Run(type == 0 ? string.Format(CultureInfo.InvariantCulture, "?{0} AXIS({1})", item, axis) : "?" + item).Trim();
            double value;
            values.Add(double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (object)value : text);
            return values;
        }

        private static byte[] Error(int id, int code, string text)
        {
            return Message(id, "er", DF_INT32, code, DF_STRLEN, text);
        }

        // format/value pairs
        private static byte[] Message(int id, string cmd, params object[] items)
        {
            var w = new Writer();
            for (int i = 0; i + 1 < items.Length; i += 2)
                w.Item((byte)items[i], items[i + 1]);
            return Frame(id, cmd, items.Length / 2, w);
        }

        private static byte[] Frame(int id, string cmd, int count, Writer data)
        {
            var w = new Writer();
            w.Int(8 + data.Length);
            w.Int(id);
            w.Byte((byte)cmd[0]);
            w.Byte((byte)cmd[1]);
            w.Byte(0);
            w.Byte((byte)count);
            w.Bytes(data.ToArray());
            return w.ToArray();
        }

        private sealed class Writer
        {
            private readonly MemoryStream stream = new MemoryStream();

            public int Length => (int)stream.Length;
            public byte[] ToArray() => stream.ToArray();
            public void Byte(byte b) => stream.WriteByte(b);
            public void Bytes(byte[] b) => stream.Write(b, 0, b.Length);
            public void Int(int v) => Bytes(BitConverter.GetBytes(v));

            public void Item(byte format, object value)
            {
                Byte(format);
                switch (format)
                {
                    case DF_INT32: Int(Convert.ToInt32(value)); break;
                    case DF_NUMBER: Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); break;
                    case DF_BOOL: Byte((byte)(Convert.ToBoolean(value) ? 1 : 0)); break;
                    case DF_TIME: Bytes(BitConverter.GetBytes((long)((DateTime)value - Epoch).TotalSeconds)); break;
                    case DF_STRING: Bytes(Latin1.GetBytes((string)value)); Byte(0); break;
                    case DF_STRLEN: { var b = Latin1.GetBytes((string)value); Int(b.Length); Bytes(b); break; }
                    case DF_RAW: { var b = (byte[])value; Int(b.Length); Bytes(b); break; }
                    default: throw new ArgumentException("format " + format);
                }
            }
        }

        // reads one item: numbers, strings, bools, raw blocks; a list or array as a List<object>
        private sealed class Reader
        {
            private readonly byte[] data;
            private readonly int length;
            private int index;

            public Reader(byte[] data, int length)
            {
                this.data = data;
                this.length = length;
            }

            private void Need(int n)
            {
                if (index + n > length)
                    throw new IOException("TECP item runs past the message");
            }

            private int Int()
            {
                Need(4);
                int v = BitConverter.ToInt32(data, index);
                index += 4;
                return v;
            }

            public object Item()
            {
                Need(1);
                byte format = data[index++];
                switch (format)
                {
                    case DF_INT32: return Int();
                    case DF_NUMBER: Need(8); index += 8; return BitConverter.ToDouble(data, index - 8);
                    case DF_BOOL: Need(1); return data[index++] != 0;
                    case DF_TIME: Need(8); index += 8; return Epoch.AddSeconds(BitConverter.ToInt64(data, index - 8));
                    case DF_STRLEN: { int n = Int(); Need(n); index += n; return Latin1.GetString(data, index - n, n); }
                    case DF_WSTRLEN: { int n = Int() * 2; Need(n); index += n; return Encoding.Unicode.GetString(data, index - n, n); }
                    case DF_RAW: { int n = Int(); Need(n); var b = new byte[n]; Array.Copy(data, index, b, 0, n); index += n; return b; }
                    case DF_STRING:
                        {
                            int end = Array.IndexOf(data, (byte)0, index, length - index);
                            if (end < 0)
                                throw new IOException("TECP string is not terminated");
                            string s = Latin1.GetString(data, index, end - index);
                            index = end + 1;
                            return s;
                        }
                    case DF_RANGE: { int from = Int(), to = Int(); return string.Format(CultureInfo.InvariantCulture, "{0}..{1}", from, to); }
                    case DF_LIST:
                        {
                            int n = Int();
                            var list = new List<object>();
                            for (int i = 0; i < n; i++)
                                list.Add(Item());
                            return list;
                        }
                    case DF_ARRAY:
                        {
                            int n = Int() * Int();
                            var list = new List<object>();
                            for (int i = 0; i < n; i++)
                                list.Add(Item());
                            return list;
                        }
                    default: throw new IOException("Unknown TECP format " + format);
                }
            }
        }
    }
}
