namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Number of device operations to allow time for (DriveComponent.CreateCommunicationsContext and
    /// CalculateUiTimeout), by the occasion the context is made for.
    /// </summary>
    public static class Communication_CreateContextfor
    {
        /// <summary>
        /// Disposing a component: the one operation that switches its function off.
        /// </summary>
        public const int Disposing = 1;
    }
}
