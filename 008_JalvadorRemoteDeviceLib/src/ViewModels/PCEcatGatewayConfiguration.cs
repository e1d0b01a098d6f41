/*
 * Builds a list of network adapters that an EtherCAT gateway can open, and keeps the user's choice
 * as SelectedInterface. The constructor asks the adapter-list library for adapter names, comments
 * and packed IPv4 values, puts an "auto" entry first, and enriches each adapter with the name,
 * description and link state of the matching .NET NetworkInterface. The configuration string is
 * just the selected adapter's Id: FromString looks it up, ToString returns it, and Apply opens the
 * gateway with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.RemoteDeviceLib.Models.PCEcat;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.RemoteDeviceLib.ViewModels
{
    public class PCEcatGatewayConfiguration :
        NotifyPropertyChangedBase, IGatewayConfiguration
    {
        public bool HasConfiguration => SelectedInterface != null;

        /// <summary>
        /// Filled only by the constructor; the first entry is "auto" when adapters were found, or a
        /// single placeholder when the list call reports failure.
        /// </summary>
        private List<PCEcatAdapter> _interfaces = new List<PCEcatAdapter>();
        public IEnumerable<PCEcatAdapter> Interfaces => _interfaces;

        private PCEcatAdapter _interface = null;
        public PCEcatAdapter SelectedInterface
        {
            get => _interface;
            set
            {
                if (_interface != value)
                {
                    _interface = value;
                    NotifyPropertyChanged(nameof(SelectedInterface));
                    NotifyPropertyChanged(nameof(HasConfiguration));
                }
            }
        }

        /// <summary>
        /// Construct the list of network interfaces we can try to use.
        /// </summary>
        public PCEcatGatewayConfiguration()
        {
            List<string> names = null;
            List<string> comments = null;
            try
            {
                string deviceType = string.Empty;
                uint[] ipAddresses = new uint[32];
                // ipAddresses is a fixed 32-slot buffer filled in parallel with names and
                // comments, so entry i of each describes the same adapter.
                if (!BellaDex.WinECAT.WinECAT.GetAdapterListWinpcap2(out names, out comments, ipAddresses, out deviceType))
                {
                    // The placeholder has an empty Id and is selected, which makes
                    // HasConfiguration report true.
                    _interfaces.Add(new PCEcatAdapter()
                    {
                        Id = string.Empty,
                        DisplayName = Resources.StrNoAdaptersAvailable_,
                        Description = deviceType,
                        Up = false
                    });
                    SelectedInterface = _interfaces.First();
                    return;
                }

                // Index -1 marks the entry that is not one of the listed adapters; as the first
                // item it becomes the default selection.
                _interfaces.Add(new PCEcatAdapter()
                {
                    Id = "auto",
                    DisplayName = Resources.StrAuto_detect,
                    Description = Resources.StrAuto_detectConnectedDevices,
                    MacAddress = string.Empty,
                    Index = -1,
                    Up = true
                });
                NetworkInterface[] ifaces = NetworkInterface.GetAllNetworkInterfaces();
                int i = 0;
                foreach (string adapterName in names)
                {
                    // Backslashes are stripped so the name can be tested for containing a
                    // NetworkInterface Id; the first interface whose Id occurs in the name is
                    // used.
                    string name = 
                        adapterName.Replace(@"\", string.Empty);
                    IPAddress ipAddress = new IPAddress(GetBytes(ipAddresses[i]));
                    NetworkInterface iface = 
                        ifaces.FirstOrDefault(candidate => name.Contains(candidate.Id));
                    // Without a matching interface, the raw name, the library's comment and Up =
                    // true are used.
                    _interfaces.Add(new PCEcatAdapter()
                    {
                        Id = name,
                        DisplayName = iface != null ? iface.Name : name,
                        Description = iface != null ? iface.Description : comments[i],
                        MacAddress = ipAddress.ToString(),
                        Index = i,
                        Up = iface != null ? iface.OperationalStatus == OperationalStatus.Up : true
                    });
                    ++i;
                }
                SelectedInterface = _interfaces.First();
            }
            catch (Exception)
            {
            }
        }
        public void Load(IRemoteDeviceGateway gateway, ICommunicationsContext context)
        {
            if (!(gateway is PCEcatRemoteDeviceGateway g))
            {
                throw new ArgumentException("Expected PC EtherCAT gateway.");
            }
            FromString(g.Configuration);
        }
        public void Apply(IRemoteDeviceGateway gateway, ICommunicationsContext context)
        {
            if (!(gateway is PCEcatRemoteDeviceGateway g))
            {
                throw new ArgumentException("Expected PC EtherCAT gateway.");
            }
            if (SelectedInterface == null)
            {
                throw new InvalidOperationException("Ethernet interface not selected.");
            }
            g.Open(SelectedInterface.Id, true, context);
        }
        /// <summary>
        /// Null or empty selects the "auto" entry; any other value must equal an Id exactly, and no
        /// match sets SelectedInterface to null, which makes HasConfiguration false and Apply throw
        /// InvalidOperationException.
        /// </summary>
        public void FromString(string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
            {
                SelectedInterface = Interfaces.FirstOrDefault(i => i.Id == "auto");
            } else
            {
                SelectedInterface = Interfaces.FirstOrDefault(
                    i => i.Id == configuration);
            }
        }
        /// <summary>
        /// Returns an empty string when nothing is selected, which FromString maps back to "auto".
        /// </summary>
        public override string ToString()
        {
            if (SelectedInterface == null)
            {
                return string.Empty;
            }
            return SelectedInterface.Id;
        }
        /// <summary>
        /// Splits the value least significant byte first: 0x0102A8C0 gives C0 A8 02 01, which
        /// IPAddress reads as 192.168.2.1.
        /// </summary>
        public static byte[] GetBytes(uint value)
        {
            byte[] bytes = new byte[sizeof(uint)];
            for (int i = 0; i < sizeof(uint); i++)
            {
                bytes[i] =
                    (byte)((value >> (i * 8)) & 0xFF);
            }
            return bytes;
        }
    }
}
