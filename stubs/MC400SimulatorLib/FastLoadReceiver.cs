// Stands in for the motion controller (a device): receives a fast program load. Per program the PC sends
// SOH name FS type [GS download storage] ETX crc STX, the controller answers ACK (or NAK on a bad checksum), then
// the content follows, ended by ETX crc, answered ACK or NAK; BS first deletes every program, EOT ends the load.
using System;
using System.Linq;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed class FastLoadReceiver
    {
        private enum State { Idle, Header, HeaderCrc, Data, DataCrc }

        private const char SOH = '\x01', STX = '\x02', ETX = '\x03', EOT = '\x04', ACK = '\x06', BS = '\x08', NAK = '\x15';
        private const char FS = '\x1C', GS = '\x1D';

        public readonly int Channel;
        private readonly ControllerMemory memory;
        private readonly ControllerSession session;
        private readonly StringBuilder buffer = new StringBuilder();
        private readonly StringBuilder crc = new StringBuilder();
        private State state;

        private string name;
        private int type;
        private int storage;
        private bool withStorage;

        public FastLoadReceiver(int channel, ControllerMemory memory, ControllerSession session)
        {
            Channel = channel;
            this.memory = memory;
            this.session = session;
        }

        // False once the load has ended.
        public bool Feed(char c)
        {
            switch (state)
            {
                case State.Idle:
                    if (c == SOH)
                    {
                        buffer.Clear();
                        state = State.Header;
                    }
                    else if (c == BS)
                        lock (memory.Sync)
                            memory.DeleteAllPrograms();
                    else if (c == EOT)
                        return false;
                    break;
                case State.Header:
                    if (c == ETX)
                    {
                        crc.Clear();
                        state = State.HeaderCrc;
                    }
                    else
                        buffer.Append(c);
                    break;
                case State.HeaderCrc:
                    if (c != STX)
                    {
                        crc.Append(c);
                        break;
                    }
                    if (ParseHeader(buffer.ToString()))
                    {
                        session.Send(Channel, ACK.ToString());
                        buffer.Clear();
                        state = State.Data;
                    }
                    else
                    {
                        session.Send(Channel, NAK.ToString());
                        state = State.Idle;
                    }
                    break;
                case State.Data:
                    if (c == ETX)
                    {
                        crc.Clear();
                        state = State.DataCrc;
                    }
                    else
                        buffer.Append(c);
                    break;
                case State.DataCrc:
                    crc.Append(c);
                    if (crc.Length == 3)
                    {
                        session.Send(Channel, (Store() ? ACK : NAK).ToString());
                        state = State.Idle;
                    }
                    break;
            }
            return true;
        }

        private bool ParseHeader(string header)
        {
            var check = new Crc16();
            check.Add(header);
            if (Crc16.EncodeChecksum(check.Value) != crc.ToString())
                return false;
            int fs = header.IndexOf(FS);
            if (fs <= 0)
                return false;
            name = header.Substring(0, fs);
            string rest = header.Substring(fs + 1);
            int gs = rest.IndexOf(GS);
            withStorage = gs >= 0;
            storage = 0;
            if (withStorage)
            {
                if (rest.Length < gs + 3)
                    return false;
                storage = rest[gs + 2] - '0';
                rest = rest.Substring(0, gs);
            }
            return int.TryParse(rest, out type);
        }

        // How the PC sends each program type: lines, characters as they are, or bytes in 6-bit characters.
        private bool IsEncoded => new[] { 4, 6, 7, 8, 10, 11, 14, 21, 22, 25 }.Contains(type) || (withStorage && storage == 1);

        private bool Store()
        {
            string data = buffer.ToString();
            var check = new Crc16();
            byte[] bytes = null;
            if (IsEncoded)
            {
                if (data.Length < 4)
                    return false;
                int size = 0;
                for (int i = 0; i < 4; i++)
                    size |= (data[i] - 0x20) << (6 * i);
                bytes = Crc16.Decode64(data, 4, size);
                check.Add(bytes);
            }
            else
                check.Add(data);
            if (Crc16.EncodeChecksum(check.Value) != crc.ToString())
                return false;

            lock (memory.Sync)
            {
                if (withStorage && storage == 1)
                {
                    memory.Files[name] = bytes;
                    memory.FileTimes[name] = DateTime.UtcNow;
                    return true;
                }
                var program = memory.GetOrCreateProgram(name, type);
                program.Type = type;
                program.Storage = storage;
                program.Stored = DateTime.UtcNow;
                program.Lines.Clear();
                program.Data = null;
                if (bytes != null)
                    program.Data = bytes;
                else if (type == 1 || type == 13 || type == 24)
                    program.Data = Crc16.Encoding.GetBytes(data);
                else
                {
                    var lines = data.Split('\r').ToList();
                    if (lines[lines.Count - 1].Length == 0)
                        lines.RemoveAt(lines.Count - 1);
                    program.Lines.AddRange(lines);
                }
            }
            return true;
        }
    }
}
