// Stands in for the motion controller (a device): one connection to its command-line port. With channel mode off
// every byte is channel 0 (ESC + '0'..'9' is dropped); MPE(4)/MPE(5) turn channel mode on, where ESC + '0'..'9'
// (or '/' for -1) switches the channel and a doubled ESC is a literal ESC. A command line is echoed, then its
// output follows and the prompt ">>" (the boot loader's "BOOT>" while it runs; it takes RUN_SYSTEM as soon as it
// is typed, without CR); on the synchronised channels 8 and 9 the lines end in LF 0x14 and so does the reply.
// After LOADSYSTEM the bytes go to the system software load (SystemSoftwareReceiver) as they come, until it ends.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MC400SimulatorLib
{
    internal sealed class ControllerSession
    {
        private const char ESC = '\x1B';

        private readonly Socket socket;
        private readonly CommandInterpreter interpreter;
        private readonly ControllerMemory memory;
        private readonly object sendLock = new object();
        private readonly Dictionary<int, StringBuilder> lines = new Dictionary<int, StringBuilder>();
        private readonly Dictionary<int, bool> lastWasCR = new Dictionary<int, bool>();
        private readonly List<Action> afterReply = new List<Action>();
        private readonly Thread thread;

        private bool channelMode;
        private bool escapePending;
        private int inputChannel;
        private int outputChannel;
        private FastLoadReceiver fastLoad;
        private SystemSoftwareReceiver systemLoad;

        public ControllerSession(Socket socket, CommandInterpreter interpreter, ControllerMemory memory)
        {
            this.socket = socket;
            this.interpreter = interpreter;
            this.memory = memory;
            thread = new Thread(Run) { IsBackground = true, Name = "Controller command line" };
        }

        public event EventHandler Closed;

        public void Start()
        {
            thread.Start();
        }

        public void Close()
        {
            try { socket.Close(); } catch (Exception) { }
        }

        public bool ChannelMode
        {
            get { return channelMode; }
            set
            {
                lock (sendLock)
                {
                    channelMode = value;
                    outputChannel = 0;
                    escapePending = false;
                }
            }
        }

        public void AfterReply(Action action)
        {
            afterReply.Add(action);
        }

        private void Run()
        {
            var decoder = Crc16.Encoding.GetDecoder();
            var buffer = new byte[4096];
            var chars = new char[4096];
            try
            {
                int n;
                while ((n = socket.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < n; )
                    {
                        if (systemLoad != null)
                        {
                            i += systemLoad.Feed(buffer, i, n - i);
                            if (systemLoad.Done)
                                systemLoad = null;
                            continue;
                        }
                        int count = decoder.GetChars(buffer, i++, 1, chars, 0);
                        for (int j = 0; j < count; j++)
                            Input(chars[j]);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                Close();
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Input(char c)
        {
            if (!channelMode)
            {
                // a channel select (ESC + '0'..'9') changes nothing; the line after it runs
                bool select = escapePending && c >= '0' && c <= '9';
                if (escapePending && !select)
                    Deliver(0, ESC);
                escapePending = c == ESC && fastLoad == null;
                if (!select && !escapePending)
                    Deliver(0, c);
                return;
            }
            if (escapePending)
            {
                escapePending = false;
                if (c == '/' || (c >= '0' && c <= '9'))
                {
                    inputChannel = c - '0';
                    return;
                }
                if (c != ESC)
                    Deliver(inputChannel, ESC);
                Deliver(inputChannel, c);
                return;
            }
            if (c == ESC)
            {
                escapePending = true;
                return;
            }
            Deliver(inputChannel, c);
        }

        private void Deliver(int channel, char c)
        {
            if (fastLoad != null && fastLoad.Channel == channel)
            {
                if (!fastLoad.Feed(c))
                    fastLoad = null;
                return;
            }
            if (channel < 0)
                return;     // channel -1 only carries program transfers

            StringBuilder line;
            if (!lines.TryGetValue(channel, out line))
                lines[channel] = line = new StringBuilder();
            bool afterCR;
            lastWasCR.TryGetValue(channel, out afterCR);
            lastWasCR[channel] = c == '\r';
            switch (c)
            {
                case '\x03':    // abandons a part-typed line
                    line.Clear();
                    break;
                case '\x14':    // marks the end of a synchronised line
                    break;
                case '\n':
                    if (!afterCR)
                        RunLine(channel, line);
                    break;
                case '\r':
                    RunLine(channel, line);
                    break;
                default:
                    line.Append(c);
                    if (memory.Firmware.BootMode && line.ToString() == "RUN_SYSTEM")
                        RunLine(channel, line);
                    break;
            }
        }

        private void RunLine(int channel, StringBuilder lineBuffer)
        {
            string line = lineBuffer.ToString();
            lineBuffer.Clear();
            string output = interpreter.Execute(line, this);
            string reply;
            if (channelMode && (channel == 8 || channel == 9))
            {
                if (output.EndsWith("\r\n"))
                    output = output.Substring(0, output.Length - 2) + "\r\x14";
                reply = line + "\n\x14" + output + "\n\x14";
            }
            else
                reply = line + "\r\n" + output + (systemLoad != null ? string.Empty : memory.Firmware.Prompt);
            Send(channel, reply);

            var actions = afterReply.ToArray();
            afterReply.Clear();
            foreach (var action in actions)
                action();
        }

        // Sends text on a channel; with channel mode on it switches channel first and doubles ESC.
        public void Send(int channel, string text)
        {
            lock (sendLock)
            {
                var sb = new StringBuilder();
                if (channelMode)
                {
                    if (channel != outputChannel)
                    {
                        sb.Append(ESC).Append((char)('0' + channel));
                        outputChannel = channel;
                    }
                    sb.Append(text.Replace(ESC.ToString(), new string(ESC, 2)));
                }
                else
                    sb.Append(text);
                SendBytes(Crc16.Encoding.GetBytes(sb.ToString()));
            }
        }

        // Sends bytes as they are (also a system software load's echo).
        public void SendBytes(byte[] bytes)
        {
            lock (sendLock)
            {
                try
                {
                    socket.Send(bytes);
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        // LOADSYSTEM: the bytes that follow are the key that answers its prompt and the system software.
        public void StartSystemLoad()
        {
            systemLoad = new SystemSoftwareReceiver(memory, this);
        }

        // The controller is ready for a fast program load: ENQ, then the transfer is read on that channel.
        public void StartFastLoad(int channel)
        {
            fastLoad = new FastLoadReceiver(channel, memory, this);
            Send(channel, "\x05");
        }
    }
}
