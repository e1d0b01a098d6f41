namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Controller axis types (an axis' Type) that the drive components test for.
    /// </summary>
    public static class JalvadorObjectType
    {
        /// <summary>
        /// The axis type of a drive the controller drives over CANopen/CoE, the type the external PJog also tests for.
        /// </summary>
        public const int JALVADOR_OBJECT_CAN_CANOPEN_120 = 65;
    }
}
