namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusClient and abstract base for ModbusTcpClient and ModbusSerialMaster
    /// </summary>
    public abstract class ModbusClientVM : ModbusDeviceVM
    {
        //
        //This is common abstraction to Modbus Client and Modbus Server
        //in both Modbus/TCO and Modbus/RTU variants
        //
        //Usually has 1 connection port, and NO values at all

        /// <summary>
        /// Construct client.
        /// </summary>
        /// <param name="config">Parent ModbusConfiguration instance.</param>
        /// <param name="initDefaultParams">Should default parameters be initialized</param>
        public ModbusClientVM(ModbusConfigVM config, bool initDefaultParams) : base(config, initDefaultParams)
        {
            // Runs after the base constructor and before the subclass adds transport defaults, so
            // timeout and retries come first in the parameter list.
            if(initDefaultParams) AddClientOnlyParams();
        }

        /// <summary>
        /// View model
        /// </summary>
        public override bool IsServer => false;

        /// <summary>
        /// Requests execution of per-connection parameter validation.
        /// </summary>
        /// <param name="param">Parameter view model object to validate.</param>
        public override void ValidateConnParamValue(ModbusConnParamVM param)
        {
            //Validate by param
            if(param.Name == KnownParam_Timeout)
            {
                // A non-numeric value leaves timeout at 0, so only the integer error is shown.
                // Zero itself is allowed.
                param.AddOrRemoveValueError(!int.TryParse(param.Value, out var timeout), Properties.Localizable.StrIntegerValueExpected);
                param.AddOrRemoveValueError(timeout < 0, Properties.Localizable.StrTimeoutShouldBe0OrPositive);
            }
            // Retries follow the same rule as the timeout: an integer of 0 or more.
            if(param.Name == KnownParam_NumRetries)
            {
                // A failed parse leaves retr at 0, which passes the range test.
                param.AddOrRemoveValueError(!int.TryParse(param.Value, out var retr), Properties.Localizable.StrIntegerValueExpected);
                param.AddOrRemoveValueError(retr < 0, Properties.Localizable.StrNumberOfRetriesShouldBe0OrPositive);
            }
        }
    }
}
