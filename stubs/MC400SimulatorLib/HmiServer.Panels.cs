// Stands in for the motion controller (a device): the HMI port's panel, as the controller's HMI server knows it. IN
// registers it (session, version, address, platform, OS version, display size) among the connected panels until its
// connection closes; CS keeps the status it reports and SE the error, for HMI_SERVER(3,...) and HMI_SERVER(1,...).
// An event that HMI_SERVER(2,...) raises answers the panel's pending AR (or waits for its next one): the event's bit
// and the text "HMI file;its size;poll timeout;TGI or firmware file;its size;page".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace MC400SimulatorLib
{
    internal sealed partial class HmiServer
    {
        private readonly object sendLock = new object();
        private readonly Queue<Tuple<int, string>> events = new Queue<Tuple<int, string>>();
        private int? pendingRequest;
        private short session;
        private string version, platform, osVersion, display;

        public IPAddress Address { get; private set; }

        // "session;version;address;platform;os version;display size", the last two in hex
        public string ClientLine => string.Join(";", session, version, Address, platform, osVersion, display);

        private void Send(byte[] reply)
        {
            lock (sendLock)
                socket.Send(reply);
        }

        // what a panel reports: IN (engine version, TECP version, platform, OS version, display size, CRC, address),
        // CS (status, number, text), SE (error number, text, program, process)
        private void Report(string cmd, List<object> d)
        {
            var state = memory.RunState;
            lock (memory.Sync)
            {
                switch (cmd)
                {
                    case "IN":
                        IPAddress address;
                        Address = IPAddress.TryParse(Convert.ToString(d[8]), out address) ? address : ((IPEndPoint)socket.RemoteEndPoint).Address;
                        version = string.Join(".", d.Take(4));
                        platform = Convert.ToString(d[4], CultureInfo.InvariantCulture);
                        osVersion = Convert.ToInt32(d[5]).ToString("X");
                        display = Convert.ToInt32(d[6]).ToString("X");
                        if (!state.Panels.Contains(this))
                        {
                            session = ++state.LastPanelSession;
                            state.Panels.Add(this);
                        }
                        break;
                    case "CS":
                        state.PanelStatus[Convert.ToInt32(d[0])] = new object[] { Convert.ToInt32(d[1]), Convert.ToString(d[2]) };
                        break;
                    case "SE":
                        d.CopyTo(0, state.PanelError, 0, state.PanelError.Length);
                        break;
                }
            }
        }

        private void Unregister()
        {
            lock (memory.Sync)
                memory.RunState.Panels.Remove(this);
        }

        // AR: answered at once when an event waits, else when the next one comes
        private byte[] AsyncRequest(int id)
        {
            lock (sendLock)
            {
                if (events.Count == 0)
                {
                    pendingRequest = id;
                    return null;
                }
                var e = events.Dequeue();
                return Message(id, "ar", DF_INT32, e.Item1, DF_STRING, e.Item2);
            }
        }

        // An event of HMI_SERVER(2, bit[, file or value]): 1 the HMI design changed, 2 the TGI file is asked for, 4 it
        // changed, 8 the firmware changed, 16 the poll timeout, 32 a page to show.
        public void RaiseEvent(int bit, object argument)
        {
            var fields = new string[6];
            string text = Convert.ToString(argument, CultureInfo.InvariantCulture);
            if ((bit & 1) != 0)
            {
                var design = Design();
                fields[0] = design?.Name;
                fields[1] = design == null ? "0" : Content(design).Length.ToString(CultureInfo.InvariantCulture);
            }
            if ((bit & 14) != 0)
            {
                DateTime stored;
                fields[3] = text;
                fields[4] = (FindFile(text, out stored)?.Length ?? 0).ToString(CultureInfo.InvariantCulture);
            }
            if ((bit & 16) != 0)
                fields[2] = text;
            if ((bit & 32) != 0)
                fields[5] = text;
            lock (sendLock)
            {
                events.Enqueue(Tuple.Create(bit, string.Join(";", fields)));
                if (pendingRequest.HasValue)
                {
                    var reply = AsyncRequest(pendingRequest.Value);
                    pendingRequest = null;
                    try { Send(reply); }
                    catch (System.Net.Sockets.SocketException) { }
                    catch (ObjectDisposedException) { }
                }
            }
        }
    }
}
