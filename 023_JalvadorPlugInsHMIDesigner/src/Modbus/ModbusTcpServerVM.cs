namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusTcpServer
    /// </summary>
    public class ModbusTcpServerVM : ModbusServerVM
    {
        /// <summary>
        /// Construct server.
        /// </summary>
        public ModbusTcpServerVM(ModbusConfigVM config, bool initDefaultParams) : base(config, initDefaultParams)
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
        public ModbusTcpServer ToDataModel()
        {
            //Construct and initialize new instance of backend object
            var instance = new ModbusTcpServer();
            // Fills in name, parameters, register ranges and bindings through the server's copy
            // routine.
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
            // Server-level checks run first, then the TCP port check. Each one only acts on its
            // own parameter name.
            base.ValidateConnParamValue(param);
            ValidateTcpConnParamValue(param);
        }
    }
}
