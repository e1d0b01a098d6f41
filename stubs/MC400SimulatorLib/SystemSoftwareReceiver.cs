// Stands in for the motion controller (a device): receives its system software after LOADSYSTEM, byte by byte
// as the PC sends it. The controller waits for the key that answers "Continue [Y/N] ?": N leaves the system
// running, Y stops it (the boot loader runs from then on) and the sections follow, each as its size and its
// address (32-bit words, most significant byte first) and its bytes; the controller echoes every word and byte it
// takes. A size of 0 ends the load: the sections wait in memory for STORE. A section that overlaps an earlier
// one, or runs past the end of the address space, is refused: its address is echoed inverted and the load ends.
using System.Collections.Generic;
using System.IO;

namespace MC400SimulatorLib
{
    internal sealed class SystemSoftwareReceiver
    {
        private enum State { Confirm, Size, Address, Data }

        private readonly ControllerMemory memory;
        private readonly ControllerSession session;
        private readonly List<SystemSoftwareSection> sections = new List<SystemSoftwareSection>();
        private readonly byte[] word = new byte[4];
        private int wordLength;
        private State state;
        private uint size;
        private MemoryStream data;

        public SystemSoftwareReceiver(ControllerMemory memory, ControllerSession session)
        {
            this.memory = memory;
            this.session = session;
        }

        public bool Done { get; private set; }

        // Takes bytes from the offset on until the load ends; returns how many it took.
        public int Feed(byte[] buffer, int offset, int count)
        {
            var echo = new MemoryStream();
            int taken = 0;
            while (taken < count && !Done)
            {
                byte b = buffer[offset + taken++];
                switch (state)
                {
                    case State.Confirm:
                        Confirm((char)b);
                        break;
                    case State.Size:
                    case State.Address:
                        word[wordLength++] = b;
                        if (wordLength == 4)
                            Word(echo);
                        break;
                    case State.Data:
                        data.WriteByte(b);
                        echo.WriteByte(b);
                        if (data.Length == size)
                        {
                            sections[sections.Count - 1].Data = data.ToArray();
                            state = State.Size;
                        }
                        break;
                }
            }
            if (echo.Length > 0)
                session.SendBytes(echo.ToArray());
            return taken;
        }

        // other keys than Y and N are not taken
        private void Confirm(char key)
        {
            if (key == 'N' || key == 'n')
            {
                session.Send(0, key + "\r\n" + memory.Firmware.Prompt);
                Done = true;
            }
            else if (key == 'Y' || key == 'y')
            {
                lock (memory.Sync)
                    memory.Firmware.BootMode = true;
                session.Send(0, key + "\b\r\nSystem will shut down in 5 seconds.");
                state = State.Size;
            }
        }

        private void Word(MemoryStream echo)
        {
            uint value = (uint)(word[0] << 24 | word[1] << 16 | word[2] << 8 | word[3]);
            wordLength = 0;
            if (state == State.Size)
            {
                Echo(echo, value);
                if (value == 0)
                {
                    lock (memory.Sync)
                        memory.Firmware.Loaded = sections;
                    Done = true;
                    return;
                }
                size = value;
                state = State.Address;
                return;
            }
            ulong end = (ulong)value + size;
            if (end > 1UL << 32 || sections.Exists(s => value < s.Address + (ulong)s.Data.Length && s.Address < end))
            {
                Echo(echo, ~value);
                Done = true;
                return;
            }
            Echo(echo, value);
            sections.Add(new SystemSoftwareSection { Address = value });
            data = new MemoryStream();
            state = State.Data;
        }

        private static void Echo(MemoryStream echo, uint value)
        {
            echo.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }
    }
}
