using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusDevice
    /// </summary>
    public abstract class ModbusDeviceVM : ModbusNamedBaseVM
    {
        //
        //This is common abstraction to Modbus Client and Modbus Server
        //in both Modbus/TCO and Modbus/RTU variants
        //

        public const string KnownParam_NetworkAddress = "NetworkAddress";
        /// <summary>
        /// Keys under which connection parameters are stored and looked up. The match in the
        /// indexer is exact and case-sensitive, so a parameter saved under a differently cased name
        /// becomes a separate entry and is not checked by the validators below.
        /// </summary>
        public const string KnownParam_NetworkPort = "NetworkPort";
        public const string KnownParam_SerialPortName = "SerialPortName";
        public const string KnownParam_SerialPortMode = "SerialPortMode";
        public const string KnownParam_SerialBaudRate = "SerialBaudRate";
        public const string KnownParam_SerialParity = "SerialParity";
        public const string KnownParam_SerialDataBits = "SerialDataBits";
        public const string KnownParam_SerialStopBits = "SerialStopBits";
        public const string KnownParam_Timeout = "Timeout";
        public const string KnownParam_NumRetries = "NumRetries";
        public const string KnownParam_ServerAddress = "ServerAddress";

        /// <summary>
        /// Choice lists for the editor. The validators also use the port modes, baud rates,
        /// parities, data bits and stop bits as the only accepted values. Port names are checked by
        /// pattern instead, so for example "COM7" passes even though it is not listed here.
        /// </summary>
        public static string[] SerialPorts = { "COM1", "COM2", "COM3", "ttyS0", "ttyS1", "ttyS2" };
        public static string[] SerialPortModes = { "RS232", "RS485", "RS422" };
        public static string[] SerialParities = { "None", "Even", "Odd" };
        public static int[] SerialBaudRates = { 115200, 57600, 38400, 19200, 9600, 4800, 2400, 1200 };
        public static int[] SerialDataBits = { 8, 7, 6, 5 };
        public static string[] SerialStopBits = { "1", "1.5", "2" };

        /// <summary>
        /// Construct device
        /// </summary>
        /// <param name="config">Parent config view model object.</param>
        /// <param name="initDefaultParams">Should default parameters be initialized.</param>
        public ModbusDeviceVM(ModbusConfigVM config, bool initDefaultParams)
        {
            //Validate/set parent reference
            this.Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Device is server (slave)?
        /// </summary>
        public abstract bool IsServer { get; }

        /// <summary>
        /// Device is Modbus/RTU?
        /// </summary>
        public abstract bool IsSerial { get; }

        /// <summary>
        /// Initialize device from data model object
        /// </summary>
        /// <param name="device">Data model object that holds Modbus device configuration.</param>
        public virtual void FromDataModel(ModbusDevice device)
        {
            //Validate parameter
            if(device != null)
            {
                //Copy device name
                this.Name = device.Name;

                //Add connection parameters
                if(device.Params != null && device.Params.Length != 0)
                    foreach(var param in device.Params)
                        this.AddConnParam(param);
            }
        }

        /// <summary>
        /// Copy values to backend data model object.
        /// </summary>
        /// <param name="device">Backend data model object.</param>
        protected void CopyToDataModel(ModbusDevice device)
        {
            //Null check
            if(device != null)
            {
                //Copy device name
                device.Name = Name;

                //Any connection parameter?
                if(this._params.Any())
                {
                    //Copy as array
                    device.Params = new ModbusConnParam[this._params.Count];
                    // The array is sized to the current count and filled in order, so saved
                    // parameters keep the order in which they were first added. With no
                    // parameters, device.Params is left as it was.
                    for(int i = 0; i < this._params.Count; i++)
                        device.Params[i] = this._params[i].ToDataModel();
                }
            }
        }

        /// <summary>
        /// Add or update connection parameter.
        /// </summary>
        /// <param name="name">Connection parameter name.</param>
        /// <param name="value">Connection parameter value.</param>
        /// <returns>New or updated connection parameter.</returns>
        public ModbusConnParamVM AddConnParam(string name, string value)
        {
            //Find first existing, if exists override its value
            var item = this[name];
            // The indexer creates the entry when it is missing, so item is only null when name is
            // null or empty. In that case nothing is added and null is returned.
            if(item != null)
                item.Value = value;

            //Return instance
            return item;
        }

        /// <summary>
        /// Add or overwrite connection parameter.
        /// </summary>
        /// <param name="param">Connection parameter data model object.</param>
        /// <returns>New or updated connection parameter.</returns>
        public ModbusConnParamVM AddConnParam(ModbusConnParam param) => AddConnParam(param.Name, param.Value);

        /// <summary>
        /// Add connection parameters for TCP / IP transport.
        /// </summary>
        protected void AddTcpConnParams()
        {
            // Defaults for a new TCP device: loopback address and port 502. These only go in when
            // the constructor is called with initDefaultParams set.
            AddConnParam(KnownParam_NetworkAddress, "127.0.0.1");
            AddConnParam(KnownParam_NetworkPort, "502");
        }

        /// <summary>
        /// Add connection parameters for serial transport (RTU).
        /// </summary>
        protected void AddSerialConnParams()
        {
            // Defaults for a new serial device: COM1, RS485, 9600 baud, no parity, 8 data bits, 1
            // stop bit. Each value is also accepted by ValidateSerialConnParamValue.
            AddConnParam(KnownParam_SerialPortName, "COM1");
            AddConnParam(KnownParam_SerialPortMode, "RS485");
            AddConnParam(KnownParam_SerialBaudRate, "9600");
            AddConnParam(KnownParam_SerialParity, "None");
            AddConnParam(KnownParam_SerialDataBits, "8");
            AddConnParam(KnownParam_SerialStopBits, "1");
        }

        /// <summary>
        /// Add connection parameters that are relevant for client only.
        /// </summary>
        protected void AddClientOnlyParams()
        {
            // Client defaults: a timeout of 1000 and 3 retries. Both pass the non-negative checks
            // in ModbusClientVM.
            AddConnParam(KnownParam_Timeout, "1000");
            AddConnParam(KnownParam_NumRetries, "3");
        }

        /// <summary>
        /// Add connection parameters that are relevant for server only.
        /// </summary>
        protected void AddServerOnlyParams()
        {
            // Server default station address is 1, which falls inside 0..ModbusMaxServerAddress.
            AddConnParam(KnownParam_ServerAddress, "1");
        }

        /// <summary>
        /// Validate serial port parameter value. This method is helper for ValidateConnParamValue() method.
        /// </summary>
        /// <param name="param">Parameter view model object to validate.</param>
        protected void ValidateSerialConnParamValue(ModbusConnParamVM param)
        {
            //Save value locally
            var value = param.Value;

            //Validate by param
            var result = 0;
            // An empty name is an error. Otherwise the name must be "COM" in any case followed by
            // an integer, or "ttyS" with exact case followed by an integer. For example "com3" and
            // "ttyS0" pass, while "TTYS0" and "COM" fail.
            if(param.Name == KnownParam_SerialPortName)
                param.AddOrRemoveValueError(
                    string.IsNullOrEmpty(value) ||
                     (value.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(value.Substring(3), out result) ||
                      value.StartsWith("ttyS") && int.TryParse(value.Substring(4), out result)) == false, Localizable.StrExpectedPortNameInFormatCOMnOrTtySn);
            // Mode, parity and stop bits are compared without regard to case. Baud rate and data
            // bits must parse as integers and appear in their lists.
            if(param.Name == KnownParam_SerialPortMode)
                param.AddOrRemoveValueError(SerialPortModes.Any(pm => pm.Equals(value, StringComparison.OrdinalIgnoreCase)) == false, Localizable.StrSupportedPortModesAreRS232_RS485OrRS442);
            if(param.Name == KnownParam_SerialBaudRate)
                param.AddOrRemoveValueError(!int.TryParse(value, out result) || !SerialBaudRates.Contains(result), Localizable.StrUnsupportedSerialBaudRate);
            if(param.Name == KnownParam_SerialParity)
                param.AddOrRemoveValueError(!SerialParities.Contains(value, StringComparer.OrdinalIgnoreCase), Localizable.StrUnsupportedSerialParity);
            if(param.Name == KnownParam_SerialDataBits)
                param.AddOrRemoveValueError(!int.TryParse(value, out result) || !SerialDataBits.Contains(result), Localizable.StrUnsupportedSerialDataBits);
            if(param.Name == KnownParam_SerialStopBits)
                param.AddOrRemoveValueError(!SerialStopBits.Contains(value, StringComparer.OrdinalIgnoreCase), Localizable.StrUnsupportedSerialStopBits);
        }

        /// <summary>
        /// Validate TCP port parameter value. This method is helper for ValidateConnParamValue() method.
        /// </summary>
        /// <param name="param">Parameter view model object to validate.</param>
        protected void ValidateTcpConnParamValue(ModbusConnParamVM param)
        {
            //Validate by param
            if(param.Name == KnownParam_NetworkPort)
            {
                // Each check adds or clears its own message, so a non-numeric port reports both
                // errors. That happens because TryParse leaves port at 0, which also fails the
                // range test.
                param.AddOrRemoveValueError(!int.TryParse(param.Value, out var port), Localizable.StrIntegerValueExpected);
                param.AddOrRemoveValueError(port <= 0 || port > 65535, Localizable.StrTCPPortOutOfRange_1_65535_);
            }
        }

        /// <summary>
        /// Configuration connection parameter by index in collection.
        /// </summary>
        public IEnumerable<ModbusConnParamVM> Params => this._params;

        /// <summary>
        /// Indexer to configuration connection parameter, based on its name.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <returns>Configuration connection parameter or null if does not exist.</returns>
        public ModbusConnParamVM this[string name]
        {
            // This getter has a side effect. Reading an unknown name adds an empty parameter to
            // the collection, which raises a collection change and will later be copied to the
            // data model.
            get
            {
                //If there is no name specified return null
                if(string.IsNullOrEmpty(name))
                    return null;

                //Try to find existing item, if not found create and insert
                var item = this._params.FirstOrDefault(p => p.Name.Equals(name));
                if(item == null)
                    this._params.Add(item = new ModbusConnParamVM(this, name, null));

                //Return item
                return item;
            }
        }

        /// <summary>
        /// This collection is the only store of connection parameters. Params exposes it read-only,
        /// and AddConnParam and the indexer are the only ways to add to it.
        /// </summary>
        private ObservableCollectionEx<ModbusConnParamVM> _params = new ObservableCollectionEx<ModbusConnParamVM>();

        //
        //OVERRIDES
        //

        /// <summary>
        /// Gets the parent ModbusConfigVM object.
        /// </summary>
        public ModbusConfigVM Config { get; }

        /// <summary>
        /// Are there any errors
        /// </summary>
        public override bool HasErrors => base.HasErrors || this._params.Any(p => p.HasErrors);

        /// <summary>
        /// Requests execution of per-connection parameter validation.
        /// </summary>
        /// <param name="param">Parameter view model object to validate.</param>
        public abstract void ValidateConnParamValue(ModbusConnParamVM param);

        /// <summary>
        /// Gets all error records.
        /// </summary>
        public override IEnumerable<Inline> AllErrors
        {
            // Errors from the device's own properties come first, then each parameter's errors in
            // collection order.
            get
            {
                //Yield all locally generated errors
                foreach(var error in base.AllErrors)
                    yield return error;

                //Yield connection parameters errors
                foreach(var item in this._params)
                    foreach(var error in item.AllErrors)
                        yield return error;
            }
        }

        /// <summary>
        /// Reqeusts that <see cref="HasErrors"/> and <see cref="AllErrors"/> properties values are re-evaluated.
        /// </summary>
        public override void RaiseHasErrorsChanged()
        {
            // The change is passed upward so the parent configuration's error summary is
            // recalculated too.
            base.RaiseHasErrorsChanged();
            Config?.RaiseHasErrorsChanged();
        }
    }
}
