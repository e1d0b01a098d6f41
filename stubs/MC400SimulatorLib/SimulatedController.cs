// Stands in for the motion controller (a device) and for the simulator engine of the same name: a controller
// that listens on the address and ports it is given - the command line, optionally the text-file loader and the
// remote port (which also carries the command line), the HMI port, the IEC runtime's port - and keeps its VR, TABLE, system variables, programs and
// files in memory for as long as the object lives. A restart (RUN_SYSTEM) drops every connection; the ports stay open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MC400SimulatorLib
{
    public sealed class SimulatedController : IDisposable
    {
        private readonly IPAddress address;
        private readonly ControllerMemory memory;
        private readonly CommandInterpreter interpreter;
        private readonly object sync = new object();
        private readonly List<Action> closers = new List<Action>();
        private readonly List<ControllerSession> sessions = new List<ControllerSession>();
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<Thread> acceptThreads = new List<Thread>();

        private int commandPort;
        private int textFileLoaderPort = -1;
        private int remotePort = -1;
        private int hmiPort = -1;
        private int iecPort = -1;
        private readonly Dictionary<string, string> iecVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public SimulatedController(IPAddress address, int commandPort)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            if (commandPort < 0 || commandPort > IPEndPoint.MaxPort)
                throw new ArgumentOutOfRangeException(nameof(commandPort));
            this.address = address;
            this.commandPort = commandPort;
            FirmwareVersion = "2.0100";
            Product = DefaultProduct;
            memory = new ControllerMemory(() => FirmwareVersion, () => Product);
            interpreter = new CommandInterpreter(memory);
            memory.Firmware.WriteChannel = WriteChannel;
            memory.Firmware.Restarted = CloseConnections;
        }

        /// <summary>The command-line port; 0 before Start picks a free one.</summary>
        public int CommandPort => commandPort;

        /// <summary>The text-file loader port: 0 picks a free one, -1 (default) leaves it off.</summary>
        public int TextFileLoaderPort
        {
            get { return textFileLoaderPort; }
            set { SetPort(ref textFileLoaderPort, value); }
        }

        /// <summary>The remote port: 0 picks a free one, -1 (default) leaves it off.</summary>
        public int RemotePort
        {
            get { return remotePort; }
            set { SetPort(ref remotePort, value); }
        }

        /// <summary>The HMI port (TECP, see HmiServer): 0 picks a free one, -1 (default) leaves it off.</summary>
        public int HmiPort
        {
            get { return hmiPort; }
            set { SetPort(ref hmiPort, value); }
        }

        /// <summary>The IEC runtime's port (see IecRuntimeSession): 0 picks a free one, -1 (default) leaves it off.</summary>
        public int IecPort
        {
            get { return iecPort; }
            set { SetPort(ref iecPort, value); }
        }

        /// <summary>What the controller reports as its VERSION.</summary>
        public string FirmwareVersion { get; set; }

        /// <summary>The product number the controller reports as its CONTROL.</summary>
        public const int DefaultProduct = 480;     // this build's own

        /// <summary>What the controller reports as its CONTROL (its product); DefaultProduct unless set.</summary>
        public int Product { get; set; }

        public bool IsRunning { get; private set; }

        private void SetPort(ref int port, int value)
        {
            if (value < -1 || value > IPEndPoint.MaxPort)
                throw new ArgumentOutOfRangeException(nameof(value));
            if (IsRunning)
                throw new InvalidOperationException("The controller is running.");
            port = value;
        }

        /// <summary>Plugs an EtherCAT slave into the master at a slot and address.</summary>
        public void PlugEtherCATSlave(int slot, uint address)
        {
            PlugEtherCATSlave(slot, address, 0, 0);
        }

        /// <summary>Plugs an EtherCAT slave of a vendor and product, driving the axes given, into the master at a slot
        /// and address; it takes the next bus position of the slot.</summary>
        public void PlugEtherCATSlave(int slot, uint address, uint vendorId, uint productId, params int[] axes)
        {
            lock (memory.Sync)
            {
                memory.EtherCAT.Plug(slot, address, vendorId, productId, axes);
                // the slot's module is then the EtherCAT one
                memory.SetSystemVariable(memory.FindSystemVariable("COMMSTYPE"), slot, (double)EtherCATMaster.EtherCATModuleType);
            }
        }

        /// <summary>Binds the ports; afterwards the port properties hold the ports actually bound.</summary>
        public void Start()
        {
            lock (sync)
            {
                if (IsRunning)
                    return;
                try
                {
                    commandPort = Listen(commandPort, AcceptCommandLine);
                    if (textFileLoaderPort >= 0)
                        textFileLoaderPort = Listen(textFileLoaderPort, AcceptTextFileLoader);
                    if (remotePort >= 0)
                        remotePort = Listen(remotePort, AcceptCommandLine);
                    if (hmiPort >= 0)
                        hmiPort = Listen(hmiPort, AcceptHmi);
                    if (iecPort >= 0)
                        iecPort = Listen(iecPort, AcceptIec);
                }
                catch
                {
                    StopListeners();
                    throw;
                }
                KeepEthernetSettings();
                IsRunning = true;
            }
        }

        // The built-in Ethernet interface (slot -1) holds the address and the ports the controller serves; the
        // rest (mask, gateway, MAC, addressing and data configuration, Modbus port, interface firmware, reset) are
        // this build's own until ETHERNET sets them.
        private void KeepEthernetSettings()
        {
            lock (memory.Sync)
            {
                var settings = memory.EthernetSettings;
                settings["-1,0"] = address.ToString();
                settings["-1,4"] = commandPort.ToString();
                settings["-1,5"] = Math.Max(remotePort, 0).ToString();
                foreach (var setting in new Dictionary<string, string>
                {
                    { "-1,1", "0" }, { "-1,2", "255.255.255.0" }, { "-1,3", "00:00:00:00:00:00" }, { "-1,6", "0;0" },
                    { "-1,8", "0.0.0.0" }, { "-1,9", "0" }, { "-1,10", "0" }, { "-1,102", "0" },
                })
                    if (!settings.ContainsKey(setting.Key))
                        settings[setting.Key] = setting.Value;
            }
        }

        private int Listen(int port, Action<Socket> accept)
        {
            var listener = new TcpListener(address, port);
            listener.Start();
            listeners.Add(listener);
            var thread = new Thread(() => AcceptLoop(listener, accept)) { IsBackground = true, Name = "Controller port " + port };
            acceptThreads.Add(thread);
            thread.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void AcceptLoop(TcpListener listener, Action<Socket> accept)
        {
            try
            {
                while (true)
                {
                    var socket = listener.AcceptSocket();
                    socket.NoDelay = true;
                    accept(socket);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private void AcceptCommandLine(Socket socket)
        {
            var session = new ControllerSession(socket, interpreter, memory);
            Track(session.Close, h => session.Closed += h);
            lock (sync)
                sessions.Add(session);
            session.Closed += (s, e) => { lock (sync) sessions.Remove(session); };
            session.Start();
        }

        private void AcceptTextFileLoader(Socket socket)
        {
            var session = new TextFileLoaderSession(socket, memory);
            Track(session.Close, h => session.Closed += h);
            session.Start();
        }

        private void AcceptHmi(Socket socket)
        {
            var server = new HmiServer(socket, interpreter, memory, WriteChannel);
            Track(server.Close, h => server.Closed += h);
            server.Start();
        }

        private void AcceptIec(Socket socket)
        {
            EventHandler closed = null;
            Track(socket.Close, h => closed += h);
            new Thread(() =>
            {
                IecRuntimeSession.Serve(socket, iecVariables);
                socket.Close();
                closed?.Invoke(this, EventArgs.Empty);
            }) { IsBackground = true, Name = "Controller IEC runtime" }.Start();
        }

        // a line the controller writes on a channel of every command-line connection (channel 0 only, where a
        // connection is not in channel mode)
        private void WriteChannel(int channel, string text)
        {
            ControllerSession[] open;
            lock (sync)
                open = sessions.ToArray();
            foreach (var session in open.Where(c => c.ChannelMode || channel == 0))
                session.Send(channel, text);
        }

        // the controller restarts: every connection drops
        private void CloseConnections()
        {
            Action[] open;
            lock (sync)
                open = closers.ToArray();
            foreach (var close in open)
                close();
        }

        private void Track(Action close, Action<EventHandler> onClosed)
        {
            lock (sync)
                closers.Add(close);
            onClosed((s, e) => { lock (sync) closers.Remove(close); });
        }

        /// <summary>Closes the ports and every connection; what the controller holds in memory stays.</summary>
        public void Stop()
        {
            Action[] open;
            lock (sync)
            {
                if (!IsRunning)
                    return;
                IsRunning = false;
                StopListeners();
                open = closers.ToArray();
                closers.Clear();
            }
            foreach (var close in open)
                close();
            foreach (var thread in acceptThreads)
                thread.Join(1000);
            acceptThreads.Clear();
        }

        private void StopListeners()
        {
            foreach (var listener in listeners)
                listener.Stop();
            listeners.Clear();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
