/*
 * Builds the device-level property lists that a host drives library shows for EtherCAT I/O
 * modules. The base extension creates firmware and FPGA version properties from the info
 * component; their editors start an upgrade wizard. It also offers helpers for a heartbeat status
 * property, a profile generator property, and one relay output property per matching controller
 * channel. Two descriptors create an RTD or thermocouple component factory and device extension
 * for their product IDs. Those extensions append the helper properties to the base list and
 * dispose what they created. Each Properties getter builds its list on first read and returns the
 * cached list until Dispose clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.DV_MAP;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.Converters;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.PlugIns.Slices.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.Slices.Models.EtherCAT
{
    /// <summary>
    /// Base extension for these modules: it builds and caches the firmware/FPGA properties, and the
    /// protected Create helpers are called by the RTD and thermocouple subclasses.
    /// </summary>
    internal class VeldeRoDeviceExtension_EtherCAT : DeviceExtension_EtherCAT
    {
        // List of all device-level properties
        private List<IIntelligentDeviceProperty> _properties = null;

        /// <summary>
        /// The public constructor uses the shared ViewFactory and the page order parsed from
        /// DriveSettings.Default.ConfigPageOrderStr. Subclasses go through the protected
        /// constructor to supply their own view factory and page order.
        /// </summary>
        public VeldeRoDeviceExtension_EtherCAT(Drive drive, IIntelligentDeviceExtensionDescriptor descriptor, IIntelligentDevice intelligentDrive,
                                                                IController controller, IControllerModuleControl moduleControl)
            : this(drive, descriptor, intelligentDrive, ViewFactory.Instance, DeviceExtension_EtherCAT.ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr), controller, moduleControl)
        {
        }

        /// <summary>
        /// The base constructor takes moduleOrder before viewFactory, so the two arguments are
        /// swapped on the way through.
        /// </summary>
        protected VeldeRoDeviceExtension_EtherCAT(Drive drive, IIntelligentDeviceExtensionDescriptor descriptor,
                                                         IIntelligentDevice intelligentDrive, IViewFactory viewFactory, IEnumerable<string> moduleOrder,
                                                         IController controller, IControllerModuleControl moduleControl)
            : base(drive, descriptor, intelligentDrive, moduleOrder, viewFactory, controller, moduleControl)
        {
        }

        /// <summary>
        /// The base is disposed first, then every cached property is disposed and the list dropped.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_properties != null)
            {
                foreach (var prop in _properties)
                {
                    prop.Dispose();
                }
                _properties.Clear();
                // With the field null again, a later read of Properties builds new property
                // objects instead of returning disposed ones.
                _properties = null;
            }
        }

        #region properties

        #region DEVICE_PROPERTIES

        public override IEnumerable<IIntelligentDeviceProperty> Properties
        {
            get
            {
                // Any non-null list counts as built, including an empty one. If the info component
                // was missing on the first read, later reads still return that empty list until
                // Dispose.
                if (_properties != null)
                {
                    return _properties;
                }

                List<IIntelligentDeviceProperty> properties = new List<IIntelligentDeviceProperty>();

                // Either component can be null. Without the info component the result is an empty
                // list; without the advanced component the version properties still appear, but
                // their editors do nothing.
                Component_Info infoModule = _module.GetComponent<Component_Info>();
                Component_Advanced advancedModule = _module.GetComponent<Component_Advanced>();

                if (infoModule != null)
                {
                    IInfoField @field = null;

                    // Fields...
                    @field = infoModule.GetField(RalvaToInfoConstants.DSP_VER, false);
                    // A field the device does not report comes back null, and its property is left
                    // out rather than added with nothing behind it.
                    if (@field != null)
                    {
                        // The property shows the DSP version field, and its editor opens the
                        // firmware upgrade wizard. The last lambda refreshes the info component
                        // once through infoModule.UpdateOnce.
                        properties.Add(new DeviceProperty(_dispatcher, "SoftwareVersion", "Firmware Version", "DeviceInfo",
                                                            @field, _module.State, null,
                                                            new DevicePropertyEditor(global::Jalvador.DrivesLib.Properties.Localizable.StrLoadFirmware_, global::Jalvador.DrivesLib.Properties.Localizable.StrUpdateDeviceFirmware_, null,
                                                                (w, fe) =>
                                                                {
                                                                    // advancedModule is captured when the list is built,
                                                                    // so a missing advanced component makes the editor a
                                                                    // silent no-op.
                                                                    if (advancedModule == null)
                                                                    {
                                                                        return;
                                                                    }
                                                                    // EnumSameDevices is passed as a delegate, so the
                                                                    // list of matching devices is read only when the
                                                                    // upgrade asks for it, not when this property is
                                                                    // created.
                                                                    global::Jalvador.DrivesLib.Views.FirmwareUpgrade.Wizard.Run(fe, advancedModule.CreateFirmwareUpgrade_DSP(() => EnumSameDevices()), w);
                                                                },
                                                                null),
                                                            true,
                                                            oc => infoModule.UpdateOnce(), true));
                    }

                    // Same pattern as the firmware entry, but for the CPLD version field; its
                    // editor starts the FPGA upgrade instead.
                    @field = infoModule.GetField(RalvaToInfoConstants.CPLD_VER, false);
                    if (@field != null)
                    {
                        properties.Add(new DeviceProperty(_dispatcher, "FpgaVersion", "FPGA Version", "DeviceInfo", @field,
                                                            _module.State, null,
                                                            new DevicePropertyEditor(global::Jalvador.DrivesLib.Properties.Localizable.StrReprogramFPGA_, global::Jalvador.DrivesLib.Properties.Localizable.StrUpdateDeviceFPGA_, null,
                                                                (w, fe) =>
                                                                {
                                                                    if (advancedModule == null)
                                                                    {
                                                                        return;
                                                                    }
                                                                    global::Jalvador.DrivesLib.Views.FirmwareUpgrade.Wizard.Run(fe, advancedModule.CreateFirmwareUpgrade_FPGA(() => EnumSameDevices()), w);
                                                                },
                                                                null),
                                                            true,
                                                            oc => infoModule.UpdateOnce(), true));
                    }
                }

                // The assignment both caches the list and returns it.
                return _properties = properties;
            }
        }

        /// <summary>
        /// Returns null when the module has no state component, so callers must check for null
        /// before adding the result.
        /// </summary>
        protected IIntelligentDeviceProperty CreateHeartbeatProperty()
        {
            Component_State componentState = _module.GetComponent<Component_State>();
            if (componentState == null)
            {
                return null;
            }

            MaskToStringConverter hbConv = new MaskToStringConverter();
            // The meaning of the status bits depends on the drive's firmware version: 2.0 and
            // later report a separate timeout per relay channel, while older firmware reports one
            // timeout bit.
            if (_module.Drive.DriveData.firmware_version >= 2.0)
            {
                // Relay timeout bits 4..7
                hbConv.MaskToStringMap[16] = Localizable.StrCH0Timeout;
                // The four channel bits are 16, 32, 64 and 128, so MainMask 240 is their sum
                // (16+32+64+128). For example, a state of 48 has both the CH0 (16) and CH1 (32)
                // bits set.
                hbConv.MaskToStringMap[32] = Localizable.StrCH1Timeout;
                hbConv.MaskToStringMap[64] = Localizable.StrCH2Timeout;
                hbConv.MaskToStringMap[128] = Localizable.StrCH3Timeout;
                hbConv.CheckMultipleValues = true;                                 // since this mask has multiple bits = 1
                hbConv.MainMask = 240;
            }
            else
            {
                // Older firmware has only the single bit 128, so the mask covers just that bit.
                hbConv.MaskToStringMap[128] = Localizable.StrTimeout;
                hbConv.MainMask = 128;
            }
            // Set after the branch, so value 0 maps to OK under either firmware layout.
            hbConv.MaskToStringMap[0] = global::Jalvador.SharedLibrary.Properties.Localizable.StrOK;

            // The property reads the module's DriveState field through the converter above and has
            // no editor.
            return new DeviceProperty(_dispatcher, "Heartbeat", Localizable.StrHeartbeat, "DeviceState",
                    componentState.DriveState, _module.State, hbConv, null, false, null, true);
        }

        /// <summary>
        /// Wraps a profile generator for this device reference and drive under the "DEVICE_IO"
        /// name. It never returns null, even though callers check for null.
        /// </summary>
        protected IIntelligentDeviceProperty CreateProfileGeneratorProperty()
        {
            return new DeviceExtensionProperty
                ("ProfileGenerator", "Profile generator", "ProfileInfo",
                new DeviceProfileGenerator_EtherCAT(_deviceRef, _module.Drive, "DEVICE_IO", true, true),
                    false, false);

        }

        /// <summary>
        /// Creates one relay output property per analog channel that is wired to this module's slot
        /// and device position. The result is an empty list when there is no controller, the query
        /// fails, or no channel matches.
        /// </summary>
        protected IEnumerable<IIntelligentDeviceProperty> CreateDvChannelProperties()
        {
            List<IIntelligentDeviceProperty> ret = new List<IIntelligentDeviceProperty>();

            if (_controller != null)
            {
                // Exceptions are logged and swallowed. If one is thrown partway through the loop,
                // the properties already added are still returned.
                try
                {
                    List<DvChannel> channels = new List<DvChannel>();

                    // get all channels
                    bool result = CancelableOperation.ExecuteWithResultInThread
                            <SimpleCommunicationsContext, bool>((oc) => { return CommunicationsLibrary.DV_MAP.ExecuteGet(_controller.CommandQueue, channels, oc); }, new SimpleCommunicationsContext(), 500);

                    // A false result (the query failed, or did not finish within the 500 given to
                    // the threaded call) leaves the list empty.
                    if (result)
                    {
                        // ch counts only matching channels. It serves as the relay number shown in
                        // the name and as the index into STATE_CH_BITS. Matches beyond
                        // STATE_CH_BITS.Length are skipped; with four state bits, a fifth matching
                        // channel gets no property.
                        uint ch = 0;
                        foreach (DvChannel dvc in channels)
                        {
                            // NOTE: Addr and SubAddr with source type 0, (ANALOG = 0) are slot + device
                            if (dvc.Source.Type == DvSourceType.ANALOG &&
                                dvc.Source.Address == _moduleControl.Module.Slot &&     // slot
                                dvc.Source.SubAddress == _deviceRef.Position && // device (Axis)
                                ch < ThermocoupleComponent_State.STATE_CH_BITS.Length)
                            {
                                // Each relay property carries the channel's DV index, its relay
                                // number, the state bit for that number, and the source slot and
                                // position. It also gets a callback that turns relay index ri into
                                // a warning text; an empty string means no warning.
                                ret.Add(DvChannelValue.CreateDvChannelValue
                                            (_dispatcher, _controller,
                                            String.Format(Localizable.StrRelay_0_, ch), Localizable.StrOutputControl,
                                            (uint)dvc.Index, ch, (int)ThermocoupleComponent_State.STATE_CH_BITS[ch],
                                            dvc.Source.Address, dvc.Source.SubAddress, Module.State,
                                            (ri) =>
                                            {
                                                // Every early return in this callback yields an
                                                // empty string, so missing components or parameters
                                                // show as no warning rather than an error.
                                                if (_module == null)
                                                {
                                                    return string.Empty;
                                                }

                                                // critical error => return an empty string
                                                Component_Parameters paramsModule = _module.GetComponent<Component_Parameters>();
                                                // Below, relay ri's heartbeat time is looked up as
                                                // the parameter with index 2 + ri*100, so relay 0
                                                // uses 2 and relay 3 uses 302.
                                                if (paramsModule == null)
                                                {
                                                    return string.Empty;
                                                }

                                                // get the heartbeat time parameter of this relay
                                                Parameter heartbeatTimeParam = paramsModule.Parameters.FirstOrDefault(
                                                    (p) => p.Index == 2 + ri * 100);
                                                // unexpected error
                                                if (heartbeatTimeParam == null)
                                                {
                                                    return string.Empty;
                                                }

                                                // looking at the value here only after it's retrieved (initialized) gives better experience - the default is 0
                                                // both of these conditions need to be checked - the HB Time could be negative, which is also not OK
                                                if (heartbeatTimeParam.Value.State == ValueState.Sync &&
                                                    int.Parse(heartbeatTimeParam.Value.Formatter.ParseValue(heartbeatTimeParam.Value.DisplayValue)) <= 0)
                                                {
                                                    // Only a synced value of 0 or less suppresses the
                                                    // warning. A value that has not been read yet falls
                                                    // through, so the default 0 does not hide a real
                                                    // timeout.
                                                    return string.Empty;
                                                }

                                                // Zero Status Bitmask was reorganized starting with firmware v2.0
                                                if (Module.Drive.DriveData.firmware_version >= 2.0)
                                                {
                                                    // Only firmware 2.0 and later reaches this branch.
                                                    // For older firmware the callback returns an empty
                                                    // string, and the single timeout shows through the
                                                    // heartbeat property instead.
                                                    Component_State componentState = _module.GetComponent<Component_State>();
                                                    if (componentState == null)
                                                    {
                                                        return string.Empty;
                                                    }

                                                    IInfoField stateField = componentState.DriveState;
                                                    // The state text is parsed as an unsigned 16-bit
                                                    // value, so the timeout bits are tested against the
                                                    // field's current raw value.
                                                    ushort state = ushort.Parse(stateField.Formatter.ParseValue(stateField.Value));

                                                    // ri is checked against the
                                                    // HEARTBEAT_TIMEOUT_CH_BITS table first, so a relay
                                                    // number outside the table yields no warning instead
                                                    // of an index error.
                                                    if (ri >= 0 && ri < ThermocoupleComponent_State.HEARTBEAT_TIMEOUT_CH_BITS.Length &&
                                                        (state & ThermocoupleComponent_State.HEARTBEAT_TIMEOUT_CH_BITS[ri]) != 0)
                                                    {
                                                        // The warning names the relay by the same index ri
                                                        // that selected its timeout bit.
                                                        return string.Format(Localizable.StrHeartbeatTimeoutRelay_0_, ri);
                                                    }
                                                }

                                                return string.Empty;
                                            }
                                            ));

                                // Incremented only inside the match, so relay numbers stay
                                // consecutive even when non-matching channels sit between matching
                                // ones.
                                ch++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception's message and the exception itself are logged; the caller
                    // still gets a list, never an exception.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }

            // ret is never null: it holds whatever was added before a failure, or nothing.
            return ret;
        }

        #endregion DEVICE_PROPERTIES

        #endregion properties
    }


    // motor / axis extension with added columns on the axis list only
    internal class VeldeRoMotorExtension_EtherCAT : DeviceExtension_EtherCAT
    {
        /// <summary>
        /// This constructor passes null as the module order and uses the shared ViewFactory.
        /// </summary>
        public VeldeRoMotorExtension_EtherCAT(Module module, IIntelligentDeviceExtensionDescriptor descriptor, IIntelligentDevice intelligentDrive,
                                                            IController controller, IControllerModuleControl moduleControl)
            : base(module, descriptor, intelligentDrive, null, ViewFactory.Instance, controller, moduleControl)
        {
        }

        #region properties

        public override IEnumerable<IIntelligentDeviceProperty> Properties
        {
            get
            {
                // Callers get null here, not an empty list.
                return null;
            }
        }

        public override bool ToXml(System.Xml.Linq.XElement xeContent)
        {
            // Writes nothing and reports false. The FromXml below likewise ignores its input, so
            // this extension keeps no saved content.
            return false;
        }

        public override void FromXml(System.Xml.Linq.XElement xeContent)
        {
        }

        #endregion properties
    }

    // -------------------------------------------------------------------
    // RTD Channels
    // -------------------------------------------------------------------
    internal class JalvadorRTDExtension_EtherCATDescriptor : VeldeRoExtension_EtherCATDescriptor
    {
        /// <summary>
        /// Product ID passed to the base descriptor along with the vendor ID.
        /// </summary>
        public const uint RTD_PID = 0x170;

        public JalvadorRTDExtension_EtherCATDescriptor(IEnumerable<driveData_t> driveData, uint vendorID,
                                                    string productName, DriveLoader driveLoader)
            : base(driveData, vendorID, RTD_PID, productName, driveLoader)
        {
        }

        /// <summary>
        /// Supplies RTD-specific components; the controller argument is not used.
        /// </summary>
        protected override IComponentFactory CreateComponentFactory(IController controller)
        {
            return new JalvadorRTDComponentsFactory();
        }

        protected override IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice,
            IController controller, IControllerModuleControl moduleControl)
        {
            // `as Drive` gives null when the module is not a Drive, and that null is passed on as
            // the drive.
            return new JalvadorRTDDeviceExtension_EtherCAT(module as Drive, this, intelligentDevice, controller, moduleControl);
        }

    }

    /// <summary>
    /// RTD extension: it uses the thermocouple view factory with the page order from
    /// P368ConfigPageOrderStr, and it adds heartbeat, profile generator and relay properties after
    /// the base ones.
    /// </summary>
    internal class JalvadorRTDDeviceExtension_EtherCAT : VeldeRoDeviceExtension_EtherCAT
    {
        private List<IIntelligentDeviceProperty> _ownProperties = null;
        private List<IIntelligentDeviceProperty> _overrideProperties = null;

        public JalvadorRTDDeviceExtension_EtherCAT(Drive drive, IIntelligentDeviceExtensionDescriptor descriptor, IIntelligentDevice intelligentDrive,
                                                IController controller, IControllerModuleControl moduleControl)
            : base(drive, descriptor, intelligentDrive, ThermocoupleViewFactory.Instance, DeviceExtension_EtherCAT.ConfigPagesFromString(DriveSettings.Default.P368ConfigPageOrderStr), controller, moduleControl)
        {
        }

        #region properties

        /// <summary>
        /// The base disposes its own firmware/FPGA properties, and this method disposes only the
        /// ones it created. The combined list holds both kinds, so it is only cleared; disposing
        /// its items again would dispose each property twice.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_ownProperties != null)
            {
                foreach (var prop in _ownProperties)
                {
                    prop.Dispose();
                }
                _ownProperties.Clear();
                _ownProperties = null;
            }

            if (_overrideProperties != null)
            {
                _overrideProperties.Clear();
                _overrideProperties = null;
            }
        }

        #region DEVICE_PROPERTIES

        /// <summary>
        /// The combined list is cached in _overrideProperties. base.Properties has its own cache,
        /// so the base items are the same objects the base later disposes.
        /// </summary>
        public override IEnumerable<IIntelligentDeviceProperty> Properties
        {
            get
            {
                if (_overrideProperties != null)
                {
                    return _overrideProperties;
                }

                List<IIntelligentDeviceProperty> properties = new List<IIntelligentDeviceProperty>();
                // Base properties come first, so the version entries precede the heartbeat,
                // profile generator and relay entries.
                properties.AddRange(base.Properties);

                // ------ own properties to be disposed in Dispose()

                _ownProperties = new List<IIntelligentDeviceProperty>();

                // CreateHeartbeatProperty returns null without a state component, and the null
                // check keeps that out of both lists.
                IIntelligentDeviceProperty heartbeat = CreateHeartbeatProperty();

                if (heartbeat != null)
                {
                    _ownProperties.Add(heartbeat);
                }

                IIntelligentDeviceProperty profileGenerator = CreateProfileGeneratorProperty();

                if (profileGenerator != null)
                {
                    _ownProperties.Add(profileGenerator);
                }

                IEnumerable<IIntelligentDeviceProperty> relayOutputProperties = CreateDvChannelProperties();

                if (relayOutputProperties != null)
                {
                    // The relay properties go into _ownProperties so that Dispose releases them
                    // along with the heartbeat and profile generator.
                    _ownProperties.AddRange(relayOutputProperties);
                }

                // default behavior
                properties.AddRange(_ownProperties);

                #endregion DEVICE_PROPERTIES

                // Caches and returns the combined list; later reads skip all of the construction
                // above.
                return _overrideProperties = properties;
            }
        }

        #endregion properties
    }

    // -------------------------------------------------------------------
    // Thermocouple Channels
    // -------------------------------------------------------------------
    internal class JalvadorThermocoupleExtension_EtherCATDescriptor : VeldeRoExtension_EtherCATDescriptor
    {
        /// <summary>
        /// Thermocouple product ID handed to the base descriptor.
        /// </summary>
        public const uint THERMOCOUPLE_PID = 0x16F;

        public JalvadorThermocoupleExtension_EtherCATDescriptor(IEnumerable<driveData_t> driveData, uint vendorID,
                                                             string productName, DriveLoader driveLoader)
            : base(driveData, vendorID, THERMOCOUPLE_PID, productName, driveLoader)
        {
        }

        /// <summary>
        /// Supplies thermocouple-specific components; the controller argument is not used.
        /// </summary>
        protected override IComponentFactory CreateComponentFactory(IController controller)
        {
            return new JalvadorThermocoupleComponentsFactory();
        }

        protected override IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice,
            IController controller, IControllerModuleControl moduleControl)
        {
            // A module that is not a Drive reaches the extension as null through `as Drive`.
            return new JalvadorThermocoupleDeviceExtension_EtherCAT(module as Drive, this, intelligentDevice, controller, moduleControl);
        }
    }


    /// <summary>
    /// Thermocouple extension, built like the RTD one but with the page order from
    /// P367ConfigPageOrderStr.
    /// </summary>
    internal class JalvadorThermocoupleDeviceExtension_EtherCAT : VeldeRoDeviceExtension_EtherCAT
    {
        private List<IIntelligentDeviceProperty> _ownProperties = null;
        private List<IIntelligentDeviceProperty> _overrideProperties = null;

        public JalvadorThermocoupleDeviceExtension_EtherCAT(Drive drive, IIntelligentDeviceExtensionDescriptor descriptor, IIntelligentDevice intelligentDrive,
                                                          IController controller, IControllerModuleControl moduleControl)
            : base(drive, descriptor, intelligentDrive, ThermocoupleViewFactory.Instance, DeviceExtension_EtherCAT.ConfigPagesFromString(DriveSettings.Default.P367ConfigPageOrderStr), controller, moduleControl)
        {
        }

        #region properties

        /// <summary>
        /// Same split as the RTD extension: the base releases its version properties, this class
        /// disposes its own, and the combined list is only emptied.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_ownProperties != null)
            {
                foreach (var prop in _ownProperties)
                {
                    prop.Dispose();
                }
                _ownProperties.Clear();
                _ownProperties = null;
            }

            if (_overrideProperties != null)
            {
                _overrideProperties.Clear();
                _overrideProperties = null;
            }
        }

        #region DEVICE_PROPERTIES

        /// <summary>
        /// Cached in _overrideProperties. After Dispose both lists are null, so the next read
        /// rebuilds the base and own properties from scratch.
        /// </summary>
        public override IEnumerable<IIntelligentDeviceProperty> Properties
        {
            get
            {
                if (_overrideProperties != null)
                {
                    return _overrideProperties;
                }

                List<IIntelligentDeviceProperty> properties = new List<IIntelligentDeviceProperty>();
                // Reading base.Properties also fills the base cache that the base Dispose later
                // releases.
                properties.AddRange(base.Properties);

                // ------ own properties to be disposed in Dispose()

                _ownProperties = new List<IIntelligentDeviceProperty>();

                // The heartbeat converter depends on the firmware version at the moment this list
                // is first built.
                IIntelligentDeviceProperty heartbeat = CreateHeartbeatProperty();

                if (heartbeat != null)
                {
                    _ownProperties.Add(heartbeat);
                }

                IIntelligentDeviceProperty profileGenerator = CreateProfileGeneratorProperty();

                if (profileGenerator != null)
                {
                    _ownProperties.Add(profileGenerator);
                }

                IEnumerable<IIntelligentDeviceProperty> relayOutputProperties = CreateDvChannelProperties();

                if (relayOutputProperties != null)
                {
                    _ownProperties.AddRange(relayOutputProperties);
                }

                // default behavior
                properties.AddRange(_ownProperties);

                #endregion DEVICE_PROPERTIES

                // The result is held until Dispose, so relay channels added on the controller
                // later are not picked up.
                return _overrideProperties = properties;
            }
        }

        #endregion properties
    }
}
