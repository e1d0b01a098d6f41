namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Addressing mode of the Modbus TCP endpoint (ETHERNET function 14, parameter 6).
    /// </summary>
    /// <remarks>
    /// Nothing in the tree gives the controller's numbers: the values are this build's own, the
    /// mode numbers that the member names carry.
    /// </remarks>
    public enum ModbusOperationMode_t : int
    {
        MODBUS_OPERATIONMODE_1_NORMALADDRESSING = 1,    // this build's own value
        MODBUS_OPERATIONMODE_2_ADDRESSHALVING = 2,      // this build's own value
    }
}
