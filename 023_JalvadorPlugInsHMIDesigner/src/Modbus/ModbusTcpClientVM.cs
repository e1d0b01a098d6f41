namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusTcpClient
    /// </summary>
    public class ModbusTcpClientVM : ModbusClientVM
    {
        /// <summary>
        /// Construct client.
        /// </summary>
        /// <param name="config">Parent ModbusConfiguration instance.</param>
        /// <param name="initDefaultParams">Should default parameters be initialized</param>
        public ModbusTcpClientVM(ModbusConfigVM config, bool initDefaultParams) : base(config, initDefaultParams)
        {
            //Initialize connection parameters
            if(initDefaultParams) AddTcpConnParams();
        }

        /// <summary>
        /// View model
        /// </summary>
        public override bool IsSerial => false;

        /// <summary>
        /// Instantiate and return new instance of backend associated data model from this instance.
        /// </summary>
        public ModbusTcpClient ToDataModel()
        {
            //Construct and initialize new instance of backend object
            var instance = new ModbusTcpClient();
            // Fills in only the name and connection parameters. Clients carry no bindings.
            CopyToDataModel(instance);

            //Return instance
            return instance;
        }

        /// <summary>
        /// Requests execution of per-connection parameter validation.
        /// </summary>
        /// <param name="param">Parameter view model object to validate.</param>
        public override void ValidateConnParamValue(ModbusConnParamVM param)
        {
            // Timeout and retries are checked first, then the network port.
            base.ValidateConnParamValue(param);
            ValidateTcpConnParamValue(param);
        }
    }
}
