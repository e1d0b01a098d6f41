/*
 * Modbus gateway for devices reached over USB. It is configured by a colon-separated string of
 * vendor ID, product ID, device path, and optional unit and framing mode. Open stores the
 * configuration, parses it into fields and adds one device at address 0. It then sets
 * IsInitialized and starts background updates. CreateDataLink later uses those parsed fields to
 * open an ASCII or RTU client link, so it relies on Open having parsed a configuration first.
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

namespace Jalvador.RemoteDeviceLib.Models.ModbusRTU
{
    internal class ModbusRTUDeviceGateway : ModbusDeviceGateway
    {
        private uint _vid;
        private uint _pid;
        private string _devicePath;
        private byte _unit;
        private bool _ascii = true;

        public override string DisplayName
        {
            get
            {
                String configInfo = Localizable.Str_notConfigured_;

                // The third field is shown; for example, '10:20:bus1' gives configInfo 'bus1'. A
                // string with fewer than three fields shows the invalid-configuration text.
                String[] args = Configuration.Split(':');

                if (args.Length < 3)
                {
                    configInfo = Localizable.Str_invalidConfig_;
                }
                else
                {
                    configInfo = args[2];
                }

                return String.Format("{0}@{1}",
                                     base.DisplayName,
                                     configInfo);
            }
        }

        public override IDataLink CreateDataLink(uint address, ICommunicationsContext context)
        {
            ModbusRTUGatewayDataLink link = new ModbusRTUGatewayDataLink(address, this);

            // Announces the vendor and product IDs before the link opens.
            RaiseGatewayOpen(_vid, _pid);

            link.Open((Int32)_vid,
                      (Int32)_pid,
                      _devicePath,
                      _unit,
                      _ascii,
                      _capabilities,
                      context);

            return link;
        }

        public override void Open(String configuration, bool open, ICommunicationsContext oc)
        {
            // Does nothing while the gateway is open or still initializing.
            if (IsInitialized == false)
            {
                using (new RemoteDeviceGateway.Initializer(this))
                {
                    bool initialized = false;

                    try
                    {
                        // The configuration is stored even when open is false; in that case
                        // nothing is parsed and the gateway stays uninitialized.
                        Configuration = configuration;

                        if (open)
                        {
                            // Expect "VId:PId:LocationOnBus".
                            String[] args = configuration.Split(':');

                            if (args.Length < 3)
                            {
                                throw new Exception("Invalid configuration.");
                            }

                            // Number parse errors pass through unwrapped, and the finally block
                            // still reports the gateway as not initialized.
                            _vid = uint.Parse(args[0]);
                            _pid = uint.Parse(args[1]);
                            _devicePath = args[2];
                            // Unit defaults to 1 and framing to ASCII. The fifth field picks RTU
                            // or ASCII without regard to case, and any other text keeps ASCII. For
                            // example, '10:20:bus1:3:rtu' gives unit 3 with RTU framing.
                            _unit = args.Length > 3 ? byte.Parse(args[3]) : (byte)1;
                            _ascii = true;

                            if (args.Length > 4)
                            {
                                if (String.Compare(args[4], "ASCII", true) == 0)
                                {
                                    _ascii = true;
                                }
                                else if (String.Compare(args[4], "RTU", true) == 0)
                                {
                                    _ascii = false;
                                }
                            }

                            IRemoteDevice dev = null;
                            try
                            {
                                dev = AddDevice(CreateDevice(_vid, _pid, 0, oc), new Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>>());
                                initialized = true;
                            }
                            catch (Exception exp)
                            {
                                RemoveDevice(dev);
                                Logger.LogMessage(LogMessageType.Error, exp.Message, exp);
                                // A failure to add the device is logged and rethrown as an
                                // ApplicationException with a localized message, with the original
                                // as the inner exception.
                                throw new System.ApplicationException(string.Format(SharedLibrary.Properties.Localizable.StrFailedToEstablishConnection_0_, exp.Message), exp);
                            }
                        }
                    }
                    finally
                    {
                        _isInitialized = initialized;
                        NotifyPropertyChanged("IsInitialized");

                        // Background updates start whether or not the open succeeded. The
                        // IsInitialized notification above also makes ModbusGatewayControl refresh
                        // its drives.
                        BeginBackgroundUpdate();
                    }
                }
            }
        }

        public ModbusRTUDeviceGateway(IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory)
                              : base(owner,
                                     "USB",
                                     IconSet.Port_16,
                                     Capabilities.All,
                                     factory)
        {
        }
    }
}
