namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusSerialMaster
    /// </summary>
    public class ModbusSerialMasterVM : ModbusClientVM
    {
        /// <summary>
        /// Construct
        /// </summary>
        public ModbusSerialMasterVM(ModbusConfigVM config, bool initDefaultParams) : base(config, initDefaultParams)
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
        public ModbusSerialMaster ToDataModel()
        {
            //Construct and initialize new instance of backend object
            var instance = new ModbusSerialMaster();
            // Only the name and parameters are copied to the serial master model.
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
            // Timeout and retries are checked first, then the serial parameters.
            base.ValidateConnParamValue(param);
            ValidateSerialConnParamValue(param);
        }
    }
}
