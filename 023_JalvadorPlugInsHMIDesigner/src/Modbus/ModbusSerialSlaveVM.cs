namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusSerialSlave
    /// </summary>
    public class ModbusSerialSlaveVM : ModbusServerVM
    {
        /// <summary>
        /// Construct slave.
        /// </summary>
        public ModbusSerialSlaveVM(ModbusConfigVM config, bool initDefaultParams) : base(config, initDefaultParams)
        {
            //Initialize connection parameters
            if(initDefaultParams) AddSerialConnParams();
        }

        /// <summary>
        /// View model
        /// </summary>
        public override bool IsSerial => true;

        /// <summary>
        /// Instantiate and return new instance of backend associated data model from this instance.
        /// </summary>
        public ModbusSerialSlave ToDataModel()
        {
            //Construct and initialize new instance of backend object
            var instance = new ModbusSerialSlave();
            // Same copy routine as the TCP server. Only the type of data model object differs.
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
            // Station address is checked first, then the serial parameters.
            base.ValidateConnParamValue(param);
            ValidateSerialConnParamValue(param);
        }
    }
}
