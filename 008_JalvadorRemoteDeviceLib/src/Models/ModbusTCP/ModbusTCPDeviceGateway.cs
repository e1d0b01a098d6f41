/*
 * Modbus gateway for devices reached over TCP. It is configured by a colon-separated string of
 * vendor ID, product ID, host, and optional port, unit and multithreading flag. Open parses the
 * string into connection fields, adds one device at address 0, sets IsInitialized and starts
 * background updates. CreateDataLink then opens a TCP client link from those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.ModbusLib;
using Jalvador.ModbusLib.Models;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.RemoteDeviceLib.Models.Modbus;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.RemoteDeviceLib.Models.ModbusTCP
{
    internal class ModbusTCPDeviceGateway : ModbusDeviceGateway
    {
        private string _ip;
        private int _port;
        private byte _unit;
        private int _multiThreaded;

        public override string DisplayName
        {
            get
            {
                String configInfo = Localizable.Str_notConfigured_;

                String[] args = Configuration.Split(':');

                if (args.Length < 3)
                {
                    configInfo = Localizable.Str_invalidConfig_;
                }
                else
                {
                    String ip = args[2];
                    // A missing port shows as 'auto'. For example, '1:2:host' displays
                    // 'host:auto', while '1:2:host:1502' displays 'host:1502'.
                    String port = args.Length > 3 ? args[3] : "auto";

                    configInfo = ip + ":" + port;
                }

                return String.Format("{0}@{1}",
                                     base.DisplayName,
                                     configInfo);
            }
        }

        public override IDataLink CreateDataLink(uint address, ICommunicationsContext context)
        {
            ModbusTCPGatewayDataLink link = new ModbusTCPGatewayDataLink(address, this);

            // Any nonzero multithreading field turns on multithreaded requests in the client.
            link.Open(_ip,
                      _port,
                      _unit,
                      _multiThreaded != 0,
                      _capabilities,
                      context);

            return link;
        }

        public override void Open(String configuration, bool open, ICommunicationsContext oc)
        {
            // Skipped when the gateway is already open or still initializing.
            if (IsInitialized == false)
            {
                using (new RemoteDeviceGateway.Initializer(this))
                {
                    bool initialized = false;

                    try
                    {
                        Configuration = configuration;

                        if (open)
                        {
                            // Expect "VId:PId:IPORHOSTNAME:Port:Unit".
                            String[] args = configuration.Split(':');

                            if (args.Length < 3)
                            {
                                throw new Exception("Invalid configuration.");
                            }

                            // The vendor and product IDs are used only to create the device and
                            // are not kept.
                            uint vid = uint.Parse(args[0]);
                            uint pid = uint.Parse(args[1]);
                            _ip = args[2];
                            // Defaults are port 502 (the standard Modbus TCP port), unit 0 and
                            // multithreading off.
                            _port = args.Length > 3 ? int.Parse(args[3]) : 502;
                            _unit = args.Length > 4 ? byte.Parse(args[4]) : (byte)0;
                            _multiThreaded = args.Length > 5 ? int.Parse(args[5]) : 0;

                            IRemoteDevice dev = null;
                            try
                            {
                                dev = AddDevice(CreateDevice(vid, pid, 0, oc), new Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>>());
                                initialized = true;
                            }
                            catch (Exception exp)
                            {
                                RemoveDevice(dev);
                                Logger.LogMessage(LogMessageType.Error, exp.Message, exp);
                                // A failure to add the device is logged and rethrown as a
                                // localized ApplicationException that wraps the original.
                                throw new System.ApplicationException(string.Format(SharedLibrary.Properties.Localizable.StrFailedToEstablishConnection_0_, exp.Message), exp);
                            }
                        }
                    }
                    finally
                    {
                        _isInitialized = initialized;
                        NotifyPropertyChanged("IsInitialized");

                        // Background updates start even when the open failed or open was false.
                        BeginBackgroundUpdate();
                    }
                }
            }
        }

        public ModbusTCPDeviceGateway(IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory)
            : base(owner,
                   "EoE",
                   IconSet.Port_16,
                   Capabilities.All,
                   factory)
        {
        }
    }
}
