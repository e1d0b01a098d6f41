using System.IO;
using System.Net;
using System.Net.Sockets;

namespace MC400Simulator.Tests
{
    static class TestPorts
    {
        public static int Free()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The switches for a simulator on 127.0.0.1 and a free command port, the other served ports
        /// off, its files in a fresh folder.
        /// </summary>
        public static string[] Arguments(int port, params string[] more)
        {
            string folder = Path.Combine(Path.GetTempPath(), "MC400Simulator.Tests." + port);
            string[] args = {
                "/hostname=127.0.0.1", "/mpe_port=" + port, "/remote_port=0", "/text_file_loader_port=0", "/iec_port=0",
                "/flash_file=" + Path.Combine(folder, "simulator.flash"),
                "/sdcard_directory=" + Path.Combine(folder, "SDCARD") };
            string[] all = new string[args.Length + more.Length];
            args.CopyTo(all, 0);
            more.CopyTo(all, args.Length);
            return all;
        }
    }
}
