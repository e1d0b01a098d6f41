// Stands in for the motion controller (a device): one connection to its text-file loader port. The PC asks with
// "TFL direction,area,protocol,compression,level,decompression,timeout,send_char_back,name" CR LF; the controller
// answers "OK" CR LF (or "ERROR text" CR LF), sends the named text file or program and then EOT. With
// send_char_back the PC acknowledges each block with ACK before the next is sent; CAN ends the transfer early.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MC400SimulatorLib
{
    internal sealed class TextFileLoaderSession
    {
        private const byte EOT = 0x04, ACK = 0x06, CAN = 0x18;
        private const int BlockSize = 512;

        private readonly Socket socket;
        private readonly ControllerMemory memory;
        private readonly Thread thread;

        public TextFileLoaderSession(Socket socket, ControllerMemory memory)
        {
            this.socket = socket;
            this.memory = memory;
            thread = new Thread(Run) { IsBackground = true, Name = "Controller text-file loader" };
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

        private void Run()
        {
            try
            {
                string request;
                while ((request = ReadLine()) != null)
                    Transfer(request);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                Close();
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        private string ReadLine()
        {
            var sb = new StringBuilder();
            var one = new byte[1];
            while (socket.Receive(one) == 1)
            {
                if (one[0] == '\n')
                    return sb.ToString().TrimEnd('\r');
                if (one[0] != CAN && one[0] != ACK)
                    sb.Append((char)one[0]);
            }
            return null;
        }

        private void Send(string text)
        {
            socket.Send(Crc16.Encoding.GetBytes(text));
        }

        private void Transfer(string request)
        {
            var fields = request.StartsWith("TFL ") ? request.Substring(4).Split(new[] { ',' }, 9) : new string[0];
            int direction;
            if (fields.Length != 9 || !int.TryParse(fields[0], out direction))
            {
                Send("ERROR Invalid request\r\n");
                return;
            }
            if (direction != 1)
            {
                Send("ERROR Direction not supported\r\n");
                return;
            }
            bool sendCharBack = fields[7].Trim() == "1";
            string name = fields[8];

            byte[] data;
            lock (memory.Sync)
            {
                if (!memory.Files.TryGetValue(name, out data))
                {
                    var program = memory.FindProgram(name);
                    if (program != null)
                        data = program.IsText ? Crc16.Encoding.GetBytes(string.Concat(program.Lines.ConvertAll(l => l + "\r\n"))) : program.Data;
                }
            }
            if (data == null)
            {
                Send("ERROR File not found\r\n");
                return;
            }
            Send("OK\r\n");
            for (int offset = 0; offset < data.Length; offset += BlockSize)
            {
                socket.Send(data, offset, Math.Min(BlockSize, data.Length - offset), SocketFlags.None);
                if (sendCharBack && offset + BlockSize < data.Length && !WaitForAck())
                    break;
                if (!sendCharBack && socket.Poll(0, SelectMode.SelectRead) && Peek() == CAN)
                    break;
            }
            socket.Send(new[] { EOT });
        }

        // True on ACK; false on CAN, a closed connection or no answer within 5 s.
        private bool WaitForAck()
        {
            if (!socket.Poll(5000000, SelectMode.SelectRead))
                return false;
            var one = new byte[1];
            return socket.Receive(one) == 1 && one[0] == ACK;
        }

        private int Peek()
        {
            var one = new byte[1];
            return socket.Receive(one) == 1 ? one[0] : -1;
        }
    }
}
