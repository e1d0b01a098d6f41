/*
 * Registers support for DX4 and DX3 (including FS02) servo drives with the host application and
 * builds the remote-device plugins that represent them. On initialization it groups the
 * configurations found by one shared DriveLoader by vendor and product ID. For each supported
 * product it installs an intelligent-device descriptor and registers factories for EtherCAT,
 * offline-file and Modbus gateways. Each factory callback loads a configuration and builds a
 * Drive, or the Modbus subclass, that shares one ModuleState with the RemoteDevicePlugin it
 * returns, plus a DXPropertiesFactory that supplies the info, state, alarm, restart and update
 * properties. The Modbus drive hands firmware updates to RalvaToFirmwareFile's register sequence,
 * and DX3ModbusDriveLoaderFilter picks and patches configurations by matching model patterns
 * against the servo model read from the device. The factories exist only after OnInitialize, and
 * OnDispose removes them together with the RTU gateway-open handler.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Modbus;
using Jalvador.DrivesLib.Views.Converters;
using Jalvador.DrivesLib.Views.FirmwareUpgrade;
using Jalvador.EtherCATLib;
using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.PlugIns.ComboDrive.Models;
using Jalvador.PlugIns.ComboDrive.Models.Communication;
using Jalvador.PlugIns.ComboDrive.Models.EtherCAT;
using Jalvador.PlugIns.ComboDrive.Properties;
using Jalvador.PlugIns.ComboDrive.Themes;
using Jalvador.PlugIns.ComboDrive.Views;
using Jalvador.PlugIns.ComboDrive.Views.Converters;
using Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard;
using Jalvador.RemoteDeviceLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ComboDrive
{
  /// <summary>
  /// Plugin entry point; the creation callbacks handed to the remote-device factories are instance
  /// methods, so every callback uses this instance's _driveLoader.
  /// </summary>
  public class RalvaToPlugIn : PlugInBase
  {
    /// <summary>
    /// CoE object index (0x2005) from which the EtherCAT creation path reads the firmware version
    /// string while it loads the configuration.
    /// </summary>
    public const uint DX_COMBO_COE_FW_VER_ADDRESS = (uint)8197;
    /// <summary>
    /// Modbus register index from which the Modbus creation path reads the firmware version string,
    /// used there in place of the CoE index.
    /// </summary>
    public const uint DX4_MODBUS_FW_VER_ADDRESS = (uint)47;

    /// <summary>
    /// Descriptors installed into App.IntelligentDevice by OnInitialize; OnDispose uninstalls
    /// exactly the entries in this list, so every installed descriptor must be added here.
    /// </summary>
    private List<IIntelligentDeviceExtensionDescriptor> _registeredDescriptors;
    /// <summary>
    /// Every factory registered with RemoteDevicePluginFactoryRegistry, kept so that OnDispose can
    /// unregister exactly those.
    /// </summary>
    private List<RemoteDevicePluginFactory> _registeredRemoteDeviceFactories;
    /// <summary>
    /// Single loader over the DriveData\Combo folder, used both to list the supported drives at
    /// initialization and to load configurations in every creation path.
    /// </summary>
    private DriveLoader _driveLoader = new DriveLoader(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\Combo"));
    /// <summary>
    /// Repository over the ESI subfolder; it is disposed and set to null in OnDispose.
    /// </summary>
    private EtherCATSlaveInformationRepository _esiFileRepository = new EtherCATSlaveInformationRepository(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\Combo\ESI"), true);
    /// <summary>
    /// Product IDs that decide which registrations OnInitialize performs; configurations with any
    /// other product ID get no registration. DX3 and FS02 share every DX3 path and differ only in
    /// the display name.
    /// </summary>
    private const uint DX4_PRODUCT_ID = (uint)4096;
    private const uint DX3_PRODUCT_ID = (uint)4098;
    private const uint DX3_FS02_PRODUCT_ID = (uint)4099;

    #region Create methods for Remote Device Plugins

    #region EtherCAT

    #region Drive

    #region DX4

    /// <summary>
    /// DX4 over EtherCAT: standard components, a null filter (which falls back to the EtherCAT
    /// drive filter), and both firmware and FPGA update actions enabled.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePlugin_PCEcat_DX4(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
      => CreateRemoteDevicePlugin_PCEcat<RalvaToComponentsFactory>(vendorId, productId, address, gateway, dataLink, gatewayControl, null, true, true, oc);

    #endregion

    #region DX3

    /// <summary>
    /// DX3 over EtherCAT: the DX3 filter, restricted to EtherCAT configurations, picks the
    /// configuration by the servo model read from the device; FPGA update is off.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePlugin_PCEcat_DX3(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
      => CreateRemoteDevicePlugin_PCEcat<JalvadorDX3DriveComponentsFactory>(vendorId, productId, address, gateway, dataLink, gatewayControl, new DX3ModbusDriveLoaderFilter(deviceType_t.EtherCAT), true, false, oc);

    #endregion

    /// <summary>
    /// Shared EtherCAT creation path; T is the component factory that decides which drive
    /// components get built.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePlugin_PCEcat<T>(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, DriveLoader.IDriveLoaderFilter filter, bool supportsFirmwareUpdate, bool supportsFpgaUpdate, ICommunicationsContext oc) where T : class, IComponentFactory, new()
    {
      var fwVersion = string.Empty;
      // In one pass, LoadConfigFile picks this vendor's and product's configuration through the
      // filter and reads one extra String parameter at CoE index DX_COMBO_COE_FW_VER_ADDRESS,
      // formatted by FirmwareVersionConverter into fwVersion.
      var driveData = DriveLoader.LoadConfigFile(_driveLoader, vendorId, productId, filter ?? Singleton<DriveLoader.EtherCATDriveFilter>.Instance, dataLink, new deviceParameter_t[] { new deviceParameter_t { canOpenAddressInfo = new addressInfo_t { index = DX_COMBO_COE_FW_VER_ADDRESS }, dataType = paramDataType_t.String } }, Singleton<FirmwareVersionConverter>.Instance, oc, out fwVersion);

      // The same ModuleState goes to the Drive and to the RemoteDevicePlugin, so the plugin and
      // its properties see the state changes the drive makes.
      var state = new ModuleState();
      // 500 is the I/O timeout. The poll monitor timeout is taken from settings unchanged, whereas
      // the Modbus path doubles it; fwVersion and the configuration name become the drive's
      // version and product name.
      var drive = new Drive(dataLink, driveData, _driveLoader, gatewayControl, state, new T(), null, 500, DriveSettings.Default.PollMonitorTimeoutMS, fwVersion, driveData.Name, null);
      // The drive is initialized at its bus address before the plugin is built, so ProductName in
      // the display string below is read after initialization.
      drive.CtrlInitialize(oc, address);

      // The update flags are captured per plugin; CreateDXProperties is the callback the plugin
      // uses to build its property list.
      var mp = new DXPropertiesFactory(supportsFpgaUpdate, supportsFirmwareUpdate);
      // The config page order comes from a settings string. The display name has the form
      // "ProductName, ver.X (node N)": product P with version 105.2 at address 1001 gives "P,
      // ver.105.2 (node 1001)".
      return new RemoteDevicePlugin(gateway, drive, state, ViewFactory.Instance, DeviceExtension_EtherCAT.ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr), supportsFirmwareUpdate, gateway.Configuration, address, new Func<IRemoteDeviceModule, Module, IEnumerable<IIntelligentDeviceProperty>>(mp.CreateDXProperties), string.Format("{0}, ver.{1} (node {2})", drive.ProductName, fwVersion, address));
    }
    /// <summary>
    /// The warning box is owned by the window that contains the element, so it appears over the
    /// view that raised it.
    /// </summary>
    private static void DisplayWarning(string title, string warning, FrameworkElement element)
    {
      MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(element), title, warning, true);
    }

    /// <summary>
    /// Runs an editor action with an optional confirmation; a null or empty confirmation skips the
    /// prompt entirely, which is how the encoder error clear runs without asking.
    /// </summary>
    private static void DisplayConfirmation(string confirmation, string successMessage, Func<string> function, FrameworkElement element)
    {
      if (!string.IsNullOrEmpty(confirmation))
      {
        // Yes/No prompt that defaults to Yes; any answer other than Yes returns without running
        // the function.
        if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(element), confirmation, Jalvador.DrivesLib.Properties.Localizable.StrAreYouSureYouWantToContinue, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
          return;
      }
      // The function's returned string is passed in the same argument slot DisplayWarning uses for
      // its title, and successMessage goes in the next one.
      var result = function();
      MPMessageBox.Show(MPMessageBox.Outlook.Information, Window.GetWindow(element), result, successMessage, true);
    }

    /// <summary>
    /// Builds the drive list for the FPGA wizard from the sibling drives given by enumSameDevices,
    /// keeping only those whose firmware passes DriveSupportsFpgaUpdate. The enumeration runs on
    /// each call, so the list reflects the drives present when the wizard asks.
    /// </summary>
    private static IEnumerable<Drive> FilterDrivesForFPGA(Func<IEnumerable<Drive>> enumSameDevices)
    {
      var drives = new List<Drive> { };
      foreach (var drive in enumSameDevices())
        if (DriveSupportsFpgaUpdate(drive.FirmwareVersion))
          drives.Add(drive);
      return drives;
    }
    /// <summary>
    /// Parses the version as an invariant-culture floating-point number and requires at least 105.
    /// "105.0" and "110" pass and "104.9" fails. A null, empty or unparsable string such as "105,0"
    /// makes TryParse fail, so the method returns false.
    /// </summary>
    private static bool DriveSupportsFpgaUpdate(string fw_version)
    {
      var fw = 0.0;
      var b = double.TryParse(fw_version, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fw);
      return b && fw >= 105;
    }

    #endregion

    #region Modbus

    /// <summary>
    /// Shared Modbus creation path. It differs from the EtherCAT path in three ways: it fills in
    /// missing Modbus addresses, it builds an RalvaTo_Modbus drive, and it doubles the poll monitor
    /// timeout.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePluginModbus<T>(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, DriveLoader.IDriveLoaderFilter filter, IDataLink dataLink, IDriveControl gatewayControl, bool supportsFirmwareUpdate, bool supportsFpgaUpdate, ICommunicationsContext oc) where T : class, IComponentFactory, new()
    {
      // Reads the same firmware version string as the EtherCAT path, but addresses it by Modbus
      // register DX4_MODBUS_FW_VER_ADDRESS. Here the filter always comes from the caller, with no
      // fallback.
      var fwVersion = string.Empty;
      var driveData = DriveLoader.LoadConfigFile(_driveLoader, vendorId, productId, filter, dataLink, new deviceParameter_t[] { new deviceParameter_t { modbusAddressInfo = new addressInfo_t { index = DX4_MODBUS_FW_VER_ADDRESS }, dataType = paramDataType_t.String } }, Singleton<FirmwareVersionConverter>.Instance, oc, out fwVersion);

      // Each Direct parameter without a Modbus address gets one from its number, spaced two
      // registers apart from 0x01F0: number 5 gets 0x01F0 + 0x0A = 0x01FA. Parameters that already
      // have an address, and non-Direct ones, keep what was loaded.
      foreach (var p in driveData.parameters)
        if (p.modbusAddressInfo == null && p.type == deviceParameterType_t.Direct)
          p.modbusAddressInfo = new addressInfo_t { index = 0x01F0 + 0x02 * p.number };

      var state = new ModuleState();
      // The Modbus subclass makes firmware load, send, bootstrap and reconnect follow the
      // register-based sequence; the poll monitor timeout is twice the configured value.
      var drive = new RalvaTo_Modbus(dataLink, driveData, _driveLoader, gatewayControl, state, new T(), null, 500, DriveSettings.Default.PollMonitorTimeoutMS * 2, fwVersion, driveData.Name);
      drive.CtrlInitialize(oc, address);

      // Same property factory and page order as EtherCAT, but the display name has no node suffix.
      var mp = new DXPropertiesFactory(supportsFpgaUpdate, supportsFirmwareUpdate);
      return new RemoteDevicePlugin(gateway, drive, state, ViewFactory.Instance, DeviceExtension_EtherCAT.ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr), supportsFirmwareUpdate, gateway.Configuration, address, new Func<IRemoteDeviceModule, Module, IEnumerable<IIntelligentDeviceProperty>>(mp.CreateDXProperties), string.Format("{0}, ver.{1}", drive.ProductName, fwVersion));
    }

    /// <summary>
    /// DX4 over Modbus reuses the EtherCAT drive filter to pick the configuration and enables both
    /// firmware and FPGA updates.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePluginModbus_DX4(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
      => CreateRemoteDevicePluginModbus<RalvaToComponentsFactory>(vendorId, productId, address, gateway, Singleton<DriveLoader.EtherCATDriveFilter>.Instance, dataLink, gatewayControl, true, true, oc);

    /// <summary>
    /// DX3 over Modbus RTU: the DX3 filter with no drive type accepts any configuration type and
    /// decides by servo model alone; FPGA update is off.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePluginModbus_DX3(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
      => CreateRemoteDevicePluginModbus<JalvadorDX3DriveComponentsFactory>(vendorId, productId, address, gateway, new DX3ModbusDriveLoaderFilter(null), dataLink, gatewayControl, true, false, oc);

    /// <summary>
    /// DX3 over Modbus TCP: it has its own component factory and gets neither firmware nor FPGA
    /// update actions.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePluginModbusTCP_DX3(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
      => CreateRemoteDevicePluginModbus<JalvadorDX3DriveComponentsFactoryModbusTCP>(vendorId, productId, address, gateway, new DX3ModbusDriveLoaderFilter(null), dataLink, gatewayControl, false, false, oc);

    /// <summary>
    /// Builds the property list for a drive or motor module; the two flags decide whether the
    /// firmware and FPGA version properties carry an action.
    /// </summary>
    public class DXPropertiesFactory
    {
      private bool _supporstFpga;
      private bool _supportsFirmware;
      public DXPropertiesFactory(bool supportsFpga, bool supportsFirmware)
      {
        _supporstFpga = supportsFpga;
        _supportsFirmware = supportsFirmware;
      }

      /// <summary>
      /// Drive modules get the drive property set and every other module the motor set. For drives,
      /// siblings under the plugin's gateway with the same vendor and product ID are passed on for
      /// the update wizards; if the plugin is not an IRemoteDevice, the enumerator gets a null
      /// gateway.
      /// </summary>
      public IEnumerable<IIntelligentDeviceProperty> CreateDXProperties(IRemoteDeviceModule plugin, Module module)
      {
        var properties = new List<IIntelligentDeviceProperty> { };
        var drive = module as Drive;
        if (drive != null)
        {
          var rdPlugin = plugin as IRemoteDevice;
          var gateway = rdPlugin != null ? rdPlugin.Gateway : null;
          var enumerator = new GatewayChildrenEnumerator(gateway, drive.DriveData.vendorID, drive.DriveData.productID);

          CreateDX4DriveEcatProperties(properties, module, module.AsyncHelper, enumerator.EnumSaveDevices);
        }
        else
          CreateDX4MotorEcatProperties(properties, module, module.AsyncHelper);

        return properties;
      }

      /// <summary>
      /// A property is added only when the module has the component or encoder entry behind it; a
      /// missing component or ID just leaves that property out.
      /// </summary>
      public void CreateDX4MotorEcatProperties(List<IIntelligentDeviceProperty> properties, Module module, AsyncActionHelper dispatcher)
      {
        #region Encoder Information (0, 1, 2)

        // Encoder entries are found by their numeric Id; each lookup scans GetEncoderInfos again
        // and takes the first match.
        var encoderModule = module.GetComponent<Component_Encoder>();
        if (encoderModule != null)
        {
          var encCommFail = encoderModule.GetEncoderInfos().FirstOrDefault(e => e.Id == 29);
          if (encCommFail != null)
          {
            // Read-only property whose refresh callback refills the encoder information from the
            // device.
            properties.Add(new DeviceProperty(dispatcher, encCommFail.DisplayName, encCommFail.DisplayName, "Encoder", encCommFail, module.State, null, null, true, oc => encoderModule.FillEncoderInformation(oc), true));
          }

          var encClearCommError = encoderModule.GetEncoderInfos().FirstOrDefault(e => e.Id == 30);
          if (encClearCommError != null)
          {
            // The clear action passes an empty confirmation, so it runs without a Yes/No prompt
            // and then reports the component's success description. The availability check returns
            // an empty string when clearing is allowed and the component's error text otherwise.
            properties.Add(new DeviceProperty(dispatcher, encClearCommError.DisplayName, encClearCommError.DisplayName, "Encoder", encClearCommError, module.State, null,
              new DevicePropertyEditor(Jalvador.DrivesLib.Properties.Localizable.StrAbsoluteEncoderAlarmsResetTitle, Jalvador.DrivesLib.Properties.Localizable.StrClearAllEncoderErrors_, null,
              (w, fe) => DisplayConfirmation(string.Empty, encoderModule.DescriptionSuccessMessage(), () => encoderModule.ClearEncoderErrors(), fe),
              () => { var error = string.Empty; return encoderModule.CanClearEncoderErrors(out error) ? string.Empty : error; }), true,
              oc => encoderModule.FillEncoderInformation(oc), true));
          }

          var encMtReset = encoderModule.GetEncoderInfos().FirstOrDefault(e => e.Id == 31);
          if (encMtReset != null)
          {
            // The multi-turn reset, unlike the error clear, passes the component's description as
            // the confirmation, so the user must answer Yes before ClearMultiTurnError runs.
            properties.Add(new DeviceProperty(dispatcher, encMtReset.DisplayName, encMtReset.DisplayName, "Encoder", encMtReset, module.State, null,
              new DevicePropertyEditor(Jalvador.DrivesLib.Properties.Localizable.StrAbsoluteEncoderMultiTurnResetTitle, Jalvador.DrivesLib.Properties.Localizable.StrClearEncoderMulti_turnErrors_, null,
              (w, fe) => DisplayConfirmation(encoderModule.DescriptionClearMultiTurn(), Jalvador.DrivesLib.Properties.Localizable.StrOperationCompletedSuccessfully, () => encoderModule.ClearMultiTurnError(), fe),
              () => { var error = string.Empty; return encoderModule.CanClearMultiTurnError(out error) ? string.Empty : error; }), true,
              oc => encoderModule.FillEncoderInformation(oc), true));
          }

          var encParam = encoderModule.GetEncoderInfos().FirstOrDefault(e => e.Id == 58);
          if (encParam != null)
          {
            properties.Add(new DeviceProperty(dispatcher, encParam.DisplayName, encParam.DisplayName, "Encoder", encParam, module.State, null, null, true,
              oc => encoderModule.FillEncoderInformation(oc), true));
          }
        }
        #endregion

        #region Info
        
        var infoModule = module.GetComponent<Component_Info>();
        if (infoModule != null)
        {
          // The motor model field is looked up by its first-character constant and refreshed
          // through UpdateOnce on the info component.
          var motorModel = infoModule.GetField(RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR);
          if (motorModel != null)
          {
            properties.Add(new DeviceProperty(dispatcher, "Motor Model", Localizable.StrMotorModel, "DeviceInfo", motorModel, module.State, null, null, true,
              oc => infoModule.UpdateOnce(), true));
          }
        }
        #endregion

        // Exposes the servo-on flag of the shared ModuleState.
        properties.Add(new DeviceStateProperty("IsSON", module.State.IsSON, module.State));
      }

      /// <summary>
      /// Drive property set: serial number, info fields with update actions, the decoded state
      /// word, the first active alarm, advanced mode and, where the drive can reset, a restart
      /// action. enumSameDevices is passed on so the update wizards can act on sibling drives of
      /// the same type.
      /// </summary>
      public void CreateDX4DriveEcatProperties(List<IIntelligentDeviceProperty> properties, Module module, AsyncActionHelper dispatcher, Func<IEnumerable<Drive>> enumSameDevices)
      {
        properties.Add(new DeviceExtensionProperty("SerialNo", Localizable.StrSerialNumber, "DeviceInfo", null, false, true));
        var infoModule = module.GetComponent<Component_Info>();
        var advancedModule = module.GetComponent<Component_Advanced>();

        #region Info

        if (infoModule != null)
        {
          IInfoField item;

          #region FW version

          // item is reset before each lookup, so a field the info component lacks stays null and
          // its property is skipped.
          item = null;
          item = infoModule.GetField(RalvaToInfoConstants.DSP_VER);
          if (item != null)
          {

            // With _supportsFirmware false the editor's action is null and the property offers no
            // firmware load; with it true the DSP upgrade wizard runs over the siblings from
            // enumSameDevices.
            properties.Add(new DeviceProperty(dispatcher, "SoftwareVersion", Localizable.StrFirmwareVersion, "DeviceInfo", item, module.State, null,
              new DevicePropertyEditor(Localizable.StrLoadFirmware_, Jalvador.DrivesLib.Properties.Localizable.StrUpdateDeviceFirmware_, null, _supportsFirmware ? (w, fe) => { Wizard.Run(fe, advancedModule.CreateFirmwareUpgrade_DSP(enumSameDevices), w); } : (Action<IMainWindow, FrameworkElement>)null), true,
              oc => infoModule.UpdateOnce(), true));
          }
          #endregion

          #region FPGA version
          item = null;
          item = infoModule.GetField(RalvaToInfoConstants.CPLD_VER);
          if (item != null)
          {
            // FPGA reprogramming has two gates. The factory flag decides whether an action exists
            // at all, and at click time the drive's own firmware must be 105 or newer, or only a
            // warning is shown. The wizard then gets only the siblings that also pass that check.
            properties.Add(new DeviceProperty(dispatcher, "FpgaVersion", Localizable.StrFPGAVersion, "DeviceInfo", item, module.State, null,
              new DevicePropertyEditor(Localizable.StrReprogramFPGA_, Jalvador.DrivesLib.Properties.Localizable.StrUpdateDeviceFPGA_, null,
          _supporstFpga ?
              (w, fe) =>
              {
                if (DriveSupportsFpgaUpdate(module.Drive.FirmwareVersion))
                  Wizard.Run(fe, advancedModule.CreateFirmwareUpgrade_FPGA(() => FilterDrivesForFPGA(enumSameDevices)), w);
                else
                  RalvaToPlugIn.DisplayWarning(Jalvador.DrivesLib.Properties.Localizable.StrDriveFirmwareNeedsToBeUpdatedFirst_, Jalvador.DrivesLib.Properties.Localizable.StrFPGAReprogrammingRequiresFirmwareVersion105_0OrGreater_, fe);
              } : (Action<IMainWindow, FrameworkElement>)null, null), true,
              oc => infoModule.UpdateOnce(), true));
          }
          #endregion

          #region BOOT version
          item = null;
          item = infoModule.GetField(RalvaToInfoConstants.BOOT_FW_VER);
          if (item != null)
          {
            properties.Add(new DeviceProperty(dispatcher, "BOOT Version", Localizable.StrBOOTVersion, "DeviceInfo", item, module.State, null, null, true,
              oc => infoModule.UpdateOnce(), true));
          }
          #endregion

          #region Servo Model
          item = infoModule.GetField(RalvaToInfoConstants.DRIVE_MODEL_FIRST_CHAR);
          if (item != null)
          {
            properties.Add(new DeviceProperty(dispatcher, "Servo Model", Localizable.StrServoModel, "DeviceInfo", item, module.State, null, null, true,
              oc => infoModule.UpdateOnce(), true));
          }
          #endregion

          #region Motor Model
          item = infoModule.GetField(RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR);
          if (item != null)
          {
            properties.Add(new DeviceProperty(dispatcher, "Motor Model", Localizable.StrMotorModel, "DeviceInfo", item, module.State, null, null, true,
              oc => infoModule.UpdateOnce(), true));
          }
          #endregion

          #region Parameter firmware version
          item = infoModule.GetField(RalvaToInfoConstants.TABLE_VERSION);
          if (item != null)
          {
            properties.Add(new DeviceProperty(dispatcher, "Parameters Version", Localizable.StrParametersVersion, "DeviceInfo", item, module.State, null, null, true,
              oc => infoModule.UpdateOnce(), true));
          }
          #endregion
        }
        #endregion

        #region State
        // Status, main power and overtravel all read the same DriveState value from the state
        // component, each through its own converter.
        var stateModule = module.GetComponent<Component_State>();
        if (stateModule != null)
        {
          var driveStatusConverter = new MaskToStringConverter();
          driveStatusConverter.MaskToStringMap[0] = "NRDY";
          driveStatusConverter.MaskToStringMap[1] = "DIS";
          driveStatusConverter.MaskToStringMap[2] = "RDY";
          driveStatusConverter.MaskToStringMap[3] = "RUN";
          driveStatusConverter.MaskToStringMap[4] = "STP";
          driveStatusConverter.MaskToStringMap[5] = "OFF";
          driveStatusConverter.MaskToStringMap[6] = "FLTR";
          driveStatusConverter.MaskToStringMap[7] = "FLT";
          driveStatusConverter.MaskToStringMap[8] = "FNRDY";
          driveStatusConverter.MaskToStringMap[9] = "SAF";
          // 30720 is 0x7800, covering bits 11 to 14, and 11 is the matching shift; the map names
          // values 0 to 9. A state word of 0x1800 masked with 0x7800 and shifted right by 11 gives
          // 3, which the map names RUN.
          driveStatusConverter.MainMask = 30720;
          driveStatusConverter.MainShift = 11;
          driveStatusConverter.CheckExactValue = true;
          properties.Add(new DriveStatusProperty(dispatcher, "Status", Localizable.StrStatus, "DeviceState", stateModule.DriveState, module.State, driveStatusConverter, null, true));

          var drivePowerStateConverter = new MaskToStringConverter();
          // Main power uses bit 5 (mask 32), so the masked value is either 32 or 0, and both are
          // mapped.
          drivePowerStateConverter.MaskToStringMap[32] = "ON";
          drivePowerStateConverter.MaskToStringMap[0] = "OFF";
          drivePowerStateConverter.MainMask = 32;
          properties.Add(new DeviceProperty(dispatcher, "Main Power", Localizable.StrMainPower, "DeviceState", stateModule.DriveState, module.State, drivePowerStateConverter, null, false, null, true));

          var alarmModule = module.GetComponent<Component_Alarms>();
          if (alarmModule != null)
          {
            // Only the first alarm active when the list is built gets a property, and its Clear
            // action keeps that alarm object captured. With no active alarm, no alarm property is
            // added.
            var currentAlarm = alarmModule.CurrentAlarms.FirstOrDefault();
            if (currentAlarm != null)
            {
              properties.Add(new DeviceProperty(dispatcher, "Alarm", Localizable.StrAlarm, "DeviceState", new InfoField(module, currentAlarm), module.State,
                new AlarmShortNameConverter(alarmModule.Resources), new DevicePropertyEditor(Localizable.StrClear, Jalvador.DrivesLib.Properties.Localizable.StrClearActiveAlarm_, null, (w, fe) => alarmModule.ClearCurrentAlarm(currentAlarm, true), null), false, null, true));
            }
          }

          // Overtravel uses the low two bits: 1 and 2 name a single direction, 3 both at once, and
          // 0 none.
          var overtravelConverter = new MaskToStringConverter();
          overtravelConverter.MaskToStringMap[1] = "POT";
          overtravelConverter.MaskToStringMap[2] = "NOT";
          overtravelConverter.MaskToStringMap[3] = "P/N OT";
          overtravelConverter.MaskToStringMap[0] = "-";
          overtravelConverter.MainMask = 3;
          properties.Add(new DeviceProperty(dispatcher, "Overtravel", Localizable.StrOver_travel, "DeviceState", stateModule.DriveState, module.State, overtravelConverter, null, false, null, true));

          properties.Add(new AdvancedModeProperty(dispatcher, stateModule, advancedModule, module));
        }
        #endregion

        #region Restart device

        // The null-conditional comparison adds the restart property only when a drive exists and
        // reports it can reset; a null module or drive skips it. Its availability check returns a
        // message while the servo is on and an empty string otherwise.
        if (module?.Drive?.CtrlCanReset == true)
        {
          properties.Add(new DeviceStateProperty("NeedRestart", module.State.NeedRestart, module.State,
                        new DevicePropertyEditor(Localizable.StrRestart, Jalvador.DrivesLib.Properties.Localizable.StrRestartDevice_, null, (_, fe) =>
                        {
                          // The reset runs on a worker thread through CancelableOperation. The
                          // disposable returned by CtlReset is disposed as soon as that call
                          // returns, with nothing done inside the using block.
                          CancelableOperation.ExecuteInThread(new Action<SimpleCommunicationsContext>(oc =>
                          {
                            using (module.Drive.CtlReset(oc, string.Format(Jalvador.DrivesLib.Properties.Localizable.StrRestartingDevice_0_, module.Drive.DataLink.ConnectionInfo)))
                            {
                            }
                          }), new SimpleCommunicationsContext(), 500);
                        }, () => module.Drive.State.IsSON ? Jalvador.DrivesLib.Properties.Localizable.StrCanNotPerformAResetWhileServoIsON_ : string.Empty)));
        }
        #endregion
      }
    }

    /// <summary>
    /// Modbus drive variant that replaces firmware loading, sending and reconnect with the
    /// register-based update sequence in RalvaToFirmwareFile.
    /// </summary>
    private class RalvaTo_Modbus : Drive
    {
      /// <summary>
      /// Passes every argument to Drive and null for its last constructor parameter.
      /// </summary>
      public RalvaTo_Modbus(IDataLink connection, driveData_t driveData, DriveLoader driveLoader, IDriveControl master, ModuleState driveState, IComponentFactory componentFactory, Func<module_t, bool> isModuleSupportedCheck, int ioTimeout, int pollMonitorsTimeoutMs, string fwVersion, string productName) : base(connection, driveData, driveLoader, master, driveState, componentFactory, isModuleSupportedCheck, ioTimeout, pollMonitorsTimeoutMs, fwVersion, productName, null)
      { }

      /// <summary>
      /// Opens the image directly as an RalvaToFirmwareFile without using the context; the file
      /// stays open until that object is disposed.
      /// </summary>
      public override IDriveFirmwareFile CtlLoadFirmware(bool isDSP, string path, ICommunicationsContext context)
      => new RalvaToFirmwareFile(path, this, DataLink, isDSP);

      /// <summary>
      /// Accepts only an RalvaToFirmwareFile and throws ArgumentException for anything else, null
      /// included. The transfer runs synchronously, and loadCompleted, when given, runs only after
      /// the transfer returns without throwing.
      /// </summary>
      public override void CtlSendFirmware(IDriveFirmwareFile file, string fileOnDevice, string password, Action loadCompleted, bool deviceNeedsRestart, ICommunicationsContext context)
      {
        var firmwareFile = file as RalvaToFirmwareFile;
        if (!(file is RalvaToFirmwareFile))
          throw new ArgumentException("Invalid firmware file specified.");
        firmwareFile.TransferToDevice(context);
        if (loadCompleted != null)
          loadCompleted();
      }

      /// <summary>
      /// Returns a disposable whose Dispose does nothing, so a caller's using block around
      /// bootstrap has no effect when it ends.
      /// </summary>
      public override IDisposable CtlBootstrap(ICommunicationsContext context, string displayText)
      {
        return new DummyDisposable();
      }

      /// <summary>
      /// Hides the base PostFwUpdate. It waits until the first DFU state word stops reporting busy,
      /// then writes 1 to the finish command register to start the user program.
      /// </summary>
      internal new static void PostFwUpdate(IModbusClient modbusClient, bool resetFlag, ICommunicationsContext context)
      {
        var regBuffer = new ushort[0x40];
        // Start user program 
        FirmwareUpdate.WaitWhileBusy(modbusClient, context, regBuffer, RalvaToFirmwareFile.DFU_STATE_REG1_ADDR);
        try
        {
          regBuffer[0] = 1;
          modbusClient.WriteMultipleRegisters(RalvaToFirmwareFile.DFU_FINISH_CMD_ADDR, 1, regBuffer, context);
        }
        catch (Exception err)
        {
          // Ignore, drive will be reset now...
          Logger.LogMessage(LogMessageType.Warning, err.Message, err);
        }
      }

      /// <summary>
      /// Reopens the Modbus connection after an update and sends the finish command, then releases
      /// the transport. The connected flag is set afterwards whether or not the transport was a
      /// Modbus client.
      /// </summary>
      public override void CtlReconnect(ICommunicationsContext context)
      {
        using (var interf = DataLink.AcquireTransportLayer())
        {
          var modbus = interf as IModbusClient;
          if (modbus != null)
          {
            modbus.Reconnect(context);

            //For DX MB has to reset and to send START command after FW update is done
            PostFwUpdate(modbus, true, context);
          }
        }
        _state.UpdateIsConnected(true);
      }

      private class DummyDisposable : IDisposable
      {
        public void Dispose()
        { }
      }
    }

    /// <summary>
    /// Holds an open firmware image and runs the register-level update sequence over Modbus. The
    /// constructor opens the file and measures it, TransferToDevice sends it, and Dispose closes
    /// the stream.
    /// </summary>
    private class RalvaToFirmwareFile : IDriveFirmwareFile, IDisposable
    {
      /// <summary>
      /// The status register is read only for the servo-on check. The DFU registers from 0x0050 to
      /// 0x009C hold the boot version, two state words, a data window and one register per command.
      /// </summary>
      public const ushort DRV_STATUS_ADDR = 0x0F01;
      public const ushort DFU_BOOT_VERSION_ADDR = 0x0050;
      public const ushort DFU_STATE_REG1_ADDR = 0x0051;
      public const ushort DFU_STATE_REG2_ADDR = 0x0052;
      /// <summary>
      /// The data window spans 0x0053 to 0x0092 inclusive, which is 64 registers or 128 bytes; the
      /// transfer buffers below are sized 0x40 registers and 0x80 bytes to match.
      /// </summary>
      public const ushort DFU_BUFFER_ADDR_START = 0x0053;
      public const ushort DFU_BUFFER_ADDR_END = 0x0092;
      public const ushort DFU_MODE_REG_ADDR = 0x0093;
      public const ushort DFU_BIN_LEN_L_ADDR = 0x0094;
      public const ushort DFU_BIN_LEN_H_ADDR = 0x0095;
      public const ushort DFU_SIZE_CHECK_CMD_ADDR = 0x0096;
      public const ushort DFU_INFO_CHECK_CMD_ADDR = 0x0097;
      public const ushort DFU_ERASE_CMD_ADDR = 0x0098;
      public const ushort DFU_PROG_CMD_ADDR = 0x0099;
      public const ushort DFU_CRC_CHECK_CMD_ADDR = 0x009A;
      public const ushort DFU_COPY_CMD_ADDR = 0x009B;
      public const ushort DFU_FINISH_CMD_ADDR = 0x009C;

      private Drive _drive;
      private IDataLink _dataLink;
      private Stream _stream;
      private string _path;
      private int _fileSize;
      private bool _isDSP;


      /// <summary>
      /// The file is opened at once, so a missing or unreadable path throws here rather than at
      /// transfer time.
      /// </summary>
      public RalvaToFirmwareFile(string path, Drive drive, IDataLink dataLink, bool isDSP)
      {
        _path = path;
        _drive = drive;
        _dataLink = dataLink;
        _isDSP = isDSP;

        _stream = File.OpenRead(_path);
        // The size comes from seeking to the end and casting the position to int, after which the
        // stream is rewound; the size is later sent to the drive as two 16-bit words.
        _stream.Seek(0, SeekOrigin.End);
        _fileSize = (int)_stream.Position;
        _stream.Seek(0, SeekOrigin.Begin);
      }

      /// <summary>
      /// Steps run in a fixed order: servo-on and busy checks, mode selection, size check, info
      /// check, erase, chunked programming, CRC check, copy, then waiting for the reset. Each step
      /// writes a command register and waits on the state register before testing a result bit, and
      /// a missing bit throws, so later steps are never sent. Nothing happens if the transport is
      /// not a Modbus client.
      /// </summary>
      public void TransferToDevice(ICommunicationsContext context)
      {
        CancelableOperation.Progress.LogMessage(Jalvador.DrivesLib.Properties.Localizable.StrSendingToDrive_);
        using (var interf = _dataLink.AcquireTransportLayer())
        {
          var modbus = interf as IModbusClient;
          if (modbus != null)
          {
            var regBuffer = new ushort[0x40];
            var byteBuffer = new byte[0x80];
            // Bit 10 (0x400) of the status register is the servo-on test.
            modbus.ReadHoldingRegisters(DRV_STATUS_ADDR, 1, regBuffer, context);
            if ((regBuffer[0] & 0x400) != 0)
            {
              // Can not update while servo is ON
              throw new InvalidOperationException("Can not update firmware while servo is ON.");
            }
            // Bit 0 of the first state word, when already set, marks an update in progress.
            modbus.ReadHoldingRegisters(DFU_STATE_REG1_ADDR, 1, regBuffer, context);
            if ((regBuffer[0] & 0x1) != 0)
            {
              // Some other update process is in place
              throw new InvalidOperationException("Other update process is being executed.");
            }
            // Mode 0 selects the DSP image and 1 the other one. After the write, bit 0 of the
            // first state word must be on, and the same read supplies the flags checked next: bits
            // 2 and 3 (0xC) for DSP, bit 4 (0x10) otherwise.
            regBuffer[0] = (ushort)(_isDSP ? 0 : 1);
            modbus.WriteMultipleRegisters(DFU_MODE_REG_ADDR, 1, regBuffer, context);
            modbus.ReadHoldingRegisters(DFU_STATE_REG1_ADDR, 1, regBuffer, context);
            if ((regBuffer[0] & 0x1) == 0)
            {
              // Dfu process is still not initiated
              throw new InvalidOperationException("Failed to initiate update procedure.");
            }
            if (_isDSP)
            {
              if ((regBuffer[0] & 0xC) != 0xC)
              {
                // Dfu Flash Protection or Version Compare flags are off
                throw new InvalidOperationException("Update procedure initiated but unexpected state reported by drive.");
              }
            }
            else
            {
              if ((regBuffer[0] & 0x10) != 0x10)
              {
                // Dfu Flash Protection flags is off
                throw new InvalidOperationException("Update procedure initiated but unexpected state reported by drive.");
              }
            }
            // Set file size
            regBuffer[0] = Jalvador.ModbusLib.Models.Core.Encoder.LowWord((uint)_fileSize);
            // The size goes out low word then high word in a single two-register write starting at
            // DFU_BIN_LEN_L_ADDR; 70000 bytes (0x11170) is sent as 0x1170 and 0x0001.
            regBuffer[1] = Jalvador.ModbusLib.Models.Core.Encoder.HighWord((uint)_fileSize);
            modbus.WriteMultipleRegisters(DFU_BIN_LEN_L_ADDR, 2, regBuffer, context);
            // Do Size Check
            regBuffer[0] = 1;
            modbus.WriteMultipleRegisters(DFU_SIZE_CHECK_CMD_ADDR, 1, regBuffer, context);
            // The checks after each WaitWhileBusy read regBuffer[0] and regBuffer[1], so they rely
            // on that call leaving the first and second state words there. The size check expects
            // bit 7 (0x80) of the first word.
            FirmwareUpdate.WaitWhileBusy(modbus, context, regBuffer, DFU_STATE_REG1_ADDR);
            if ((regBuffer[0] & 0x80) != 0x80)
            {
              // Size check failed
              throw new ArgumentException("Invalid file size specified.");
            }
            // Send File Info into the Drive
            // Read Info from file
            FirmwareUpdate.ReadIntoByteBuffer(byteBuffer, _stream, 32, context);
            // The 32-byte read comes first, then the 128-byte read. The conversion takes 128 bytes
            // from offset 0 of the byte buffer and writes them as 64 registers to the data window,
            // and the info check that follows must set bit 9 (0x200).
            FirmwareUpdate.ReadIntoByteBuffer(byteBuffer, _stream, 128, context);
            FirmwareUpdate.BytesToModbusRegisters(byteBuffer, 0, 128, regBuffer, 0);
            modbus.WriteMultipleRegisters(DFU_BUFFER_ADDR_START, 64, regBuffer, context);
            regBuffer[0] = 1;
            modbus.WriteMultipleRegisters(DFU_INFO_CHECK_CMD_ADDR, 1, regBuffer, context);
            // Check File Info
            FirmwareUpdate.WaitWhileBusy(modbus, context, regBuffer, DFU_STATE_REG1_ADDR);
            if ((regBuffer[0] & 0x200) != 0x200)
            {
              // Info check failed
              throw new ArgumentException("Invalid file info specified.");
            }
            // Flash Erase
            regBuffer[0] = 0x01;
            modbus.WriteMultipleRegisters(DFU_ERASE_CMD_ADDR, 1, regBuffer, context);
            FirmwareUpdate.WaitWhileBusy(modbus, context, regBuffer, DFU_STATE_REG1_ADDR);
            // Erase success is read from bit 0 of the second state word, not the first.
            if ((regBuffer[1] & 0x1) != 0x1)
            {
              // Flash Erase Failed
              throw new ApplicationException("Erase flash failed.");
            }
            // Going one by one and transfer the file
            var oldProgressState = CancelableOperation.Progress.IsVisible;
            // Visibility is saved here and restored in the finally block, so a failure
            // mid-transfer still puts it back; the bar switches to percentage mode for the chunks.
            CancelableOperation.Progress.IsVisible = true;
            CancelableOperation.Progress.IsIndeterminate = false;
            CancelableOperation.Progress.Percentage = 0;

            // The stream is rewound after the info read, so programming sends the whole file from
            // byte 0, including the bytes already sent for the info check.
            _stream.Seek(0, SeekOrigin.Begin);
            var remSize = _fileSize;
            var initSize = remSize;
            int counter = 0;
            try
            {
              while (remSize > 0)
              {
                // Chunks are at most 128 bytes, and the register count rounds up, so an odd
                // 45-byte tail becomes 23 registers. A 300-byte file goes out as 128, 128 and 44
                // bytes, that is 64, 64 and 22 registers, with block counters 0, 1 and 2.
                var transferSize = Math.Min(128, remSize);
                FirmwareUpdate.ReadIntoByteBuffer(byteBuffer, _stream, transferSize, context);
                FirmwareUpdate.BytesToModbusRegisters(byteBuffer, 0, transferSize, regBuffer, 0);
                modbus.WriteMultipleRegisters(DFU_BUFFER_ADDR_START, (ushort)((transferSize + 1) / sizeof(ushort)), regBuffer, context);
                // The counter goes into register 0 of the reused buffer only after the data write,
                // so the chunk is not overwritten; the ushort cast wraps after 65536 blocks, which
                // is 8 MiB of data.
                regBuffer[0] = (ushort)counter++;
                remSize -= transferSize;
                modbus.WriteMultipleRegisters(DFU_PROG_CMD_ADDR, 1, regBuffer, context);
                FirmwareUpdate.WaitWhileBusy(modbus, context, regBuffer, DFU_STATE_REG1_ADDR);
                // Each programmed block must set bit 4 (0x10) of the second state word.
                if ((regBuffer[1] & 0x10) != 0x10)
                {
                  // Flash program failed
                  throw new ApplicationException("Programming of flash failed.");
                }
                // The percentage is the share of bytes already sent: after the first chunk of a
                // 300-byte file, remSize is 172 and the value is (1 - 172/300) × 100, about 42.7.
                var percentage = (1 - (double)remSize / (double)initSize) * 100;
                CancelableOperation.Progress.Percentage = percentage;
              }
            }
            finally
            {
              CancelableOperation.Progress.IsVisible = oldProgressState;
            }
            // CRC Check
            regBuffer[0] = 0x01;
            modbus.WriteMultipleRegisters(DFU_CRC_CHECK_CMD_ADDR, 1, regBuffer, context);
            FirmwareUpdate.WaitWhileBusy(modbus, context, regBuffer, DFU_STATE_REG1_ADDR);
            // CRC success is bit 8 (0x100) of the second state word.
            if ((regBuffer[1] & 0x100) != 0x100)
            {
              // Flash Crc fail
              throw new ApplicationException("CRC mismatch reported by drive.");
            }
            // We do not check for device resonse to this one
            // Appearently after completing the operation it will report FAIL
            // indicating that drive has been reset and reset state
            regBuffer[0] = 0x01;
            try
            {
              modbus.WriteMultipleRegisters(DFU_COPY_CMD_ADDR, 1, regBuffer, context);
            }
            catch (Exception err)
            {
              // No response since the device will be reset
              Logger.LogMessage(LogMessageType.Warning, err.Message, err);
            }
            // A second, indeterminate progress phase covers the wait for the drive to come back
            // from reset; visibility is again restored in a finally block.
            oldProgressState = CancelableOperation.Progress.IsVisible;
            CancelableOperation.Progress.IsVisible = true;
            CancelableOperation.Progress.IsIndeterminate = true;
            CancelableOperation.Progress.LogMessage(Jalvador.DrivesLib.Properties.Localizable.StrStoring_);
            try
            {
              // The object returned by WaitForReset is disposed at once; the waiting is done by
              // that call on the Drive that created this file.
              using (_drive.WaitForReset(context))
              { }
            }
            finally
            {
              CancelableOperation.Progress.IsVisible = oldProgressState;
            }
            // Drive should be reset at this point
            modbus.Close(context);
            // The Modbus client is closed and the thread pauses one second before returning;
            // reconnecting and the finish command are left to CtlReconnect and PostFwUpdate.
            System.Threading.Thread.Sleep(1000);
          }
        }
      }
      #region IDriveFirmwareFile Members
      /// <summary>
      /// The stream is closed only once: a second Dispose finds it null. The data link and path are
      /// dropped, while _drive is kept.
      /// </summary>
      public void Dispose()
      {
        if (_stream != null)
        {
          _stream.Dispose();
          _stream = null;
        }
        _dataLink = null;
        _path = null;
      }
      #endregion
    }

    /// <summary>
    /// Accepts a configuration when its model pattern matches the servo model read from the
    /// connected device, and may return a patched copy with per-model parameter updates. Returning
    /// null rejects the configuration.
    /// </summary>
    public class DX3ModbusDriveLoaderFilter : DriveLoader.IDriveLoaderFilter
    {
      /// <summary>
      /// Optional type restriction; null accepts configurations of every type.
      /// </summary>
      private deviceType_t? _driveType;
      /// <summary>
      /// _dataLink and _servoModel act as a cache: the servo model is read once per data link and
      /// reused for every configuration the loader passes in.
      /// </summary>
      private IDataLink _dataLink;
      private string _servoModel;

      public DX3ModbusDriveLoaderFilter(deviceType_t? driveType)
      {
        _driveType = driveType;
      }

      public driveData_t PassFilter(driveData_t driveData, IDataLink dataLink, ICommunicationsContext context, IEnumerable<deviceDataUpdate_t> devicesDataUpdate = null)
      {
        // When a type is set, a configuration of any other type is rejected before the device is
        // read.
        if (_driveType != null)
        {
          if (_driveType != driveData.Type)
            return null;
        }
        // A different data link clears the cached model, so each new connection forces a fresh
        // read.
        if (_dataLink != dataLink)
        {
          _servoModel = null;
          _dataLink = dataLink;
        }
        // The model string is assembled from the Info parameters numbered 0x06 to 0x0F, ten
        // parameters wrapped as direct values. A failed read is logged and leaves _servoModel
        // null, so the next call on the same link tries again.
        if (_servoModel == null)
        {
          var parameters = new List<DriveValue>();
          foreach (var d in driveData.parameters.Where(p =>
            (p.type == deviceParameterType_t.Info) && (p.number >= 0x06) && (p.number <= 0x0F)))
          {
            var dv = new DriveValue(d, new ParameterValue_Direct(d, null), null);
            parameters.Add(dv);
          }
          try
          {
            _servoModel = RalvaToInfoStringField.ReadValue(parameters, _dataLink, context); // Modbus device
          }
          catch (Exception err)
          {
            Logger.LogMessage(LogMessageType.Warning, err.Message, err);
          }
        }
        // If either the servo model or the configuration's model is empty, the configuration is
        // accepted unchanged, so a failed model read lets every configuration of the allowed type
        // through.
        if (!string.IsNullOrEmpty(_servoModel) && !string.IsNullOrEmpty(driveData.model))
        {
          // The configuration's model field is the regular expression and the servo model is the
          // input, matched ignoring case: a pattern "DX3-.*" accepts a servo model "dx3-000afa".
          var m = Regex.Match(_servoModel, driveData.model, RegexOptions.IgnoreCase | RegexOptions.Singleline);
          if (!m.Success)
            return null;

          // Append new part to FirmwarePar.dat with right model
          var updateDataBin = devicesDataUpdate != null ? devicesDataUpdate.FirstOrDefault(device => Regex.IsMatch(_servoModel, device.model)) : null;

          if (updateDataBin != null)
          {
            // Updates are applied to a clone, whose parameter array is replaced afterwards by the
            // edited list.
            var driveDataPatch = driveData.clone() as driveData_t;
            var newParameters = driveDataPatch.parameters.ToList();
            // Each parameter update applies only if its own model pattern matches the servo model.
            // A parameter is identified by number, index and isSubParameter together.
            foreach (var parameterUpdate in updateDataBin.parametersUpdate)
            {
              if (Regex.Match(_servoModel, parameterUpdate.model, RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
              {
                deviceParameter_t parameterToUpdate = null;

                switch (parameterUpdate.action)
                {
                  // updateOrCreate overwrites the fields UpdateDataBin copies on an existing
                  // parameter, or appends a new one. create appends only when no match exists.
                  // remove deletes the first match and does nothing when there is none.
                  case actionList_t.updateOrCreate:
                    parameterToUpdate = newParameters.FirstOrDefault(p => p.number == parameterUpdate.number && p.index == parameterUpdate.index && p.isSubParameter == parameterUpdate.isSubParameter);
                    if (parameterToUpdate != null)
                    {
                      UpdateDataBin(parameterToUpdate, parameterUpdate);
                    }
                    else
                    {
                      var newParameter = NewData(parameterUpdate);
                      newParameters.Add(newParameter);
                    }
                    break;

                  case actionList_t.create:
                    parameterToUpdate = newParameters.FirstOrDefault(p => p.number == parameterUpdate.number && p.index == parameterUpdate.index && p.isSubParameter == parameterUpdate.isSubParameter);
                    if (parameterToUpdate == null)
                    {
                      var newParameter = NewData(parameterUpdate);
                      newParameters.Add(newParameter);
                    }
                    break;

                  case actionList_t.remove:
                    parameterToUpdate = newParameters.FirstOrDefault(p => p.number == parameterUpdate.number && p.index == parameterUpdate.index && p.isSubParameter == parameterUpdate.isSubParameter);
                    if (parameterToUpdate != null)
                    {
                      newParameters.Remove(parameterToUpdate);
                    }
                    break;
                }
              }
            }
            driveDataPatch.parameters = newParameters.ToArray();
            return driveDataPatch;
          }
          else
          {
            // A matching configuration with no update list, or with no matching update entry, is
            // returned as it is.
            return driveData;
          }
        }
        else
          return driveData;
      }

      /// <summary>
      /// Copies only the advanced flag, presentation, Item and reset requirement; the existing
      /// parameter keeps its name, number, data type, units and addresses.
      /// </summary>
      private void UpdateDataBin(deviceParameter_t parameterToUpdate, deviceParameterUpdate_t parameterUpdate)
      {
        parameterToUpdate.isAdvancedParameter = parameterUpdate.isAdvancedParameter;
        parameterToUpdate.presentation = parameterUpdate.presentation;
        parameterToUpdate.Item = parameterUpdate.Item;
        parameterToUpdate.requiresReset = parameterUpdate.requiresReset;
      }

      /// <summary>
      /// New parameters are always Direct and carry only the CANopen address from the update, with
      /// no Modbus address. The Modbus creation path gives Direct parameters without one an address
      /// of 0x01F0 + 2 × number.
      /// </summary>
      private deviceParameter_t NewData(deviceParameterUpdate_t parameterUpdate)
      {
        var parameter = new deviceParameter_t()
        {
          module = parameterUpdate.module,
          number = parameterUpdate.number,
          group = parameterUpdate.group,
          dataType = parameterUpdate.dataType,
          isSubParameter = parameterUpdate.isSubParameter,
          index = parameterUpdate.index,
          isAdvancedParameter = parameterUpdate.isAdvancedParameter,
          presentation = parameterUpdate.presentation,
          name = parameterUpdate.name,
          Item = parameterUpdate.Item,
          description = parameterUpdate.description,
          requiresReset = parameterUpdate.requiresReset,
          units = parameterUpdate.units,
          type = deviceParameterType_t.Direct,
          canOpenAddressInfo = parameterUpdate.canOpenAddressInfo
        };

        return parameter;
      }
    }
    #endregion
    #endregion

    #endregion

    /// <summary>
    /// Passes the plugin theme and the online tuning and driver installer menu factories to the
    /// base plugin.
    /// </summary>
    public RalvaToPlugIn()
      : base(new ResourceDictionary[] { Theme.Instance }, new IFactoryBase[] { OnlineTuningControlToolFactory_EtherCAT.Instance, Singleton<DriverInstallerMenuFactory>.Instance })
    { }

    protected override void OnInitialize()
    {
      // Generic.xaml resources are added before base initialization and before any descriptor or
      // factory is registered.
      MPSingletons.App.AddResources(new ResourceDictionary { Source = new Uri("/RalvaTo.MPPlugIn;component/Themes/Generic.xaml", UriKind.RelativeOrAbsolute) });
      base.OnInitialize();

      #region EtherCAT

      #region Load supported drives
      // Groups the loader's configurations by vendor ID, then product ID; each product list keeps
      // them in loader order, so several variants can share one product ID.
      var suppDevices = new Dictionary<uint, Dictionary<uint, List<driveData_t>>>();
      foreach (var drive in _driveLoader.SupportedDrives)
      {
        if (!suppDevices.ContainsKey(drive.vendorID))
          suppDevices[drive.vendorID] = new Dictionary<uint, List<driveData_t>>();
        if (!suppDevices[drive.vendorID].ContainsKey(drive.productID))
          suppDevices[drive.vendorID][drive.productID] = new List<driveData_t>();
        suppDevices[drive.vendorID][drive.productID].Add(drive);
      }
      #endregion

      _registeredDescriptors = new List<IIntelligentDeviceExtensionDescriptor>();
      _registeredRemoteDeviceFactories = new List<RemoteDevicePluginFactory>();
      var deviceNameDX4 = "Jalvador DX4";
      var deviceNameDX3 = "Jalvador DX3";
      var deviceNameDX3_FS02 = "Jalvador DX3 FS02";
      var iconResource = Jalvador.SharedLibrary.Themes.IconSet.ServoDrive_16;
      foreach (var vendorId in suppDevices.Keys)
      {
        foreach (var productId in suppDevices[vendorId].Keys)
        {
          // The product ID picks the registration set; other product IDs are grouped but never
          // registered.
          if (productId == DX4_PRODUCT_ID)
          {
            #region Register Intelligent Device module
            // The descriptor gets every configuration for the product and takes its name from the
            // first one in the list.
            var esiExtension = new RalvaToExtension_EtherCATDescriptor<RalvaToComponentsFactory>(suppDevices[vendorId][productId], vendorId, productId, suppDevices[vendorId][productId].First().Name, _driveLoader, Singleton<DriveLoader.EtherCATDriveFilter>.Instance, true, true);
            MPSingletons.App.InstallComponent("App.IntelligentDevice", esiExtension, esiExtension);
            _registeredDescriptors.Add(esiExtension);
            #endregion

            #region Register OnlineTuningControl
            // The online tuning control is registered only for the DX4 descriptor.
            esiExtension.RegisterCtlFromPlugin();
            #endregion

            #region Register Platform 
            // DX4 registers three gateway kinds: EtherCAT master, offline file and Modbus, each
            // recorded for OnDispose.
            var esiPlatform = new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, deviceNameDX4, iconResource, RemoteDeviceGatewayManager.FactoryPCEcat,
              CreateRemoteDevicePlugin_PCEcat_DX4);
            RemoteDevicePluginFactoryRegistry.RegisterFactory(esiPlatform);
            _registeredRemoteDeviceFactories.Add(esiPlatform);

            esiPlatform = new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, deviceNameDX4, iconResource, RemoteDeviceGatewayManager.FactoryOfflineFile, CreateRemoteDevicePlugin_File_DX4);
            RemoteDevicePluginFactoryRegistry.RegisterFactory(esiPlatform);
            _registeredRemoteDeviceFactories.Add(esiPlatform);

            esiPlatform = new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, deviceNameDX4, iconResource, RemoteDeviceGatewayManager.FactoryModbus, CreateRemoteDevicePluginModbus_DX4);
            RemoteDevicePluginFactoryRegistry.RegisterFactory(esiPlatform);
            _registeredRemoteDeviceFactories.Add(esiPlatform);
            #endregion
          }
          else if (productId == DX3_PRODUCT_ID || productId == DX3_FS02_PRODUCT_ID)
          {
            // DX3 and FS02 share the DX3 component factory and creation callbacks and differ only
            // in this display name.
            var fullName = (productId == DX3_PRODUCT_ID) ? deviceNameDX3 : deviceNameDX3_FS02;

            #region Register Intelligent Device module
            // The DX3 descriptor uses the filter restricted to EtherCAT configurations, so its
            // configuration is chosen by the device's servo model.
            var esiExtension = new RalvaToExtension_EtherCATDescriptor<JalvadorDX3DriveComponentsFactory>(
              suppDevices[vendorId][productId],
              vendorId,
              productId,
              suppDevices[vendorId][productId].First().Name,
              _driveLoader,
              new DX3ModbusDriveLoaderFilter(deviceType_t.EtherCAT),
              false,
              true);
            MPSingletons.App.InstallComponent("App.IntelligentDevice", esiExtension, esiExtension);
            _registeredDescriptors.Add(esiExtension);
            #endregion

            #region Register Platform 
            var esiPlatform = new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, fullName, iconResource, RemoteDeviceGatewayManager.FactoryPCEcat,
              CreateRemoteDevicePlugin_PCEcat_DX3);
            RemoteDevicePluginFactoryRegistry.RegisterFactory(esiPlatform);
            _registeredRemoteDeviceFactories.Add(esiPlatform);

            esiPlatform = new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, fullName, iconResource, RemoteDeviceGatewayManager.FactoryOfflineFile, CreateRemoteDevicePlugin_File_DX3);
            RemoteDevicePluginFactoryRegistry.RegisterFactory(esiPlatform);
            _registeredRemoteDeviceFactories.Add(esiPlatform);

            // DX3 registers four gateway kinds: EtherCAT master, offline file, Modbus RTU, and the
            // generic Modbus factory, which is served by the TCP variant.
            esiPlatform = new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, fullName, iconResource, RemoteDeviceGatewayManager.FactoryModbusRTU, CreateRemoteDevicePluginModbus_DX3);
            RemoteDevicePluginFactoryRegistry.RegisterFactory(esiPlatform);
            _registeredRemoteDeviceFactories.Add(esiPlatform);

            esiPlatform = new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, fullName, iconResource, RemoteDeviceGatewayManager.FactoryModbus, CreateRemoteDevicePluginModbusTCP_DX3);
            RemoteDevicePluginFactoryRegistry.RegisterFactory(esiPlatform);
            _registeredRemoteDeviceFactories.Add(esiPlatform);
            #endregion
          }
        }
      }

      // The handler is attached once, after all registrations, and OnDispose detaches it first.
      RemoteDeviceGatewayManager.FactoryModbusRTU.OnGatewayOpen += FactoryModbusRTU_OnGatewayOpen;

      #endregion
    }

    /// <summary>
    /// When a Modbus RTU gateway opens for a DX3 or FS02 product, checks for a USB device without
    /// an installed driver and offers the driver wizard; other products are ignored.
    /// </summary>
    private void FactoryModbusRTU_OnGatewayOpen(object sender, GatewayOpenEventArgs e)
    {
      if (e.ProductID == DX3_PRODUCT_ID || e.ProductID == DX3_FS02_PRODUCT_ID)
      {
        bool driversInstalled = true;

        // The USB check runs on a worker thread, and driversInstalled is read right after
        // ExecuteInThread returns, so the result only counts if that call has finished the action
        // by then. If no device path is found, the flag stays true and nothing is shown.
        CancelableOperation.ExecuteInThread(new Action<SimpleCommunicationsContext>((oc) =>
        {
          if (!string.IsNullOrEmpty(UsbDeviceFinder.FindDevicePath(0, 0, oc)))
          {
            if (!UsbDeviceFinder.IsDriverInstalled(oc))
            {
              driversInstalled = false;
            }
          }
        }), new SimpleCommunicationsContext(), 500);

        if (!driversInstalled)
        {
          // The question is shown in the UI context; a Yes starts the wizard for the gateway that
          // raised the event, owned by the main window.
          CancelableOperation.ExecuteInUIContext(oc => { ShowQuestion(); }, 500);

          // Show users question if they want to install drivers via wizard
          void ShowQuestion()
          {
            var mw = MPSingletons.MainWindow;
            if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mw.Window, Localizable.StrNoDriversInstalled, Localizable.StrDriversForThisDriveHaveNotBeenInstalled_DoYouWantToInstallThemNow_, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.Yes)
            {
              DriversInstallWizard.Run(MPSingletons.MainWindow, e.Gateway);
            }
          }
        }
      }
    }

    /// <summary>
    /// Undoes OnInitialize: it detaches the handler, uninstalls each recorded descriptor and
    /// unregisters each recorded factory, then releases the ESI repository and runs the base
    /// disposal.
    /// </summary>
    protected override void OnDispose()
    {
      RemoteDeviceGatewayManager.FactoryModbusRTU.OnGatewayOpen -= FactoryModbusRTU_OnGatewayOpen;
      foreach (var esiExtension in _registeredDescriptors)
      {
        MPSingletons.App.UninstallComponent("App.IntelligentDevice", esiExtension);
      }
      foreach (var plugin in _registeredRemoteDeviceFactories)
      {
        RemoteDevicePluginFactoryRegistry.UnregisterFactory(plugin);
      }
      // The null check and reset make a second OnDispose skip the repository.
      if (_esiFileRepository != null)
      {
        _esiFileRepository.Dispose();
        _esiFileRepository = null;
      }
      base.OnDispose();
    }

    /// <summary>
    /// Offline-file callbacks for DX4 and DX3; no device is read, so the configuration is chosen
    /// from the loaded data alone.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePlugin_File_DX4(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
      => CreateRemoteDevicePlugin_File<RalvaToComponentsFactory>(vendorId, productId, address, gateway, dataLink, gatewayControl, oc);

    private RemoteDevicePlugin CreateRemoteDevicePlugin_File_DX3(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
      => CreateRemoteDevicePlugin_File<JalvadorDX3DriveComponentsFactory>(vendorId, productId, address, gateway, dataLink, gatewayControl, oc);

    /// <summary>
    /// The configuration with the highest firmware_version for this vendor and product wins, and on
    /// a tie the first one found is kept.
    /// </summary>
    private RemoteDevicePlugin CreateRemoteDevicePlugin_File<T>(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc) where T : class, IComponentFactory, new()
    {
      // Need to chose drive with maximum version
      driveData_t driveDataChosen = null;
      // For the DX3 product ID, only configurations whose model pattern matches the fixed text
      // DX3-000AFA qualify; other product IDs, FS02 included, accept every configuration with the
      // right IDs.
      var driveDatas = _driveLoader.SupportedDrives.Where(d => d.vendorID == vendorId && d.productID == productId && (productId != DX3_PRODUCT_ID || Regex.IsMatch("DX3-000AFA", d.model)));
      foreach (var driveData in driveDatas)
        if (driveDataChosen == null || driveDataChosen.firmware_version < driveData.firmware_version)
          driveDataChosen = driveData;
      // No qualifying configuration means the offline device cannot be built, so
      // ApplicationException is thrown.
      if (driveDataChosen == null)
        throw new ApplicationException("Configuration file is missing!");

      var state = new ModuleState();
      // The version passed to the drive is the chosen configuration's firmware_version converted
      // to text.
      var drive = new Drive(dataLink, driveDataChosen, _driveLoader, gatewayControl, state, new T(), null, 500, DriveSettings.Default.PollMonitorTimeoutMS, driveDataChosen.firmware_version.ToString(), driveDataChosen.Name, null);
      drive.CtrlInitialize(oc, address);

      // Both update flags are false, so the firmware and FPGA properties carry no actions; the
      // page list is fixed to parameters and scope, and the display name is the product name
      // alone.
      var mp = new DXPropertiesFactory(false, false);
      return new RemoteDevicePlugin(gateway, drive, state, ViewFactory.Instance, new string[] { "Component_Parameters", "RalvaToComponent_Scope" }, false, gateway.Configuration, address, new Func<IRemoteDeviceModule, Module, IEnumerable<IIntelligentDeviceProperty>>(mp.CreateDXProperties), drive.ProductName);
    }
  }
}
