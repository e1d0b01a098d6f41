namespace Jalvador.HMIComponents.Editor
{
    using System;

    /// <summary>
    /// Specifies the direction of a DesignCanvas, used to determine
    /// how a operation is to be performed.
    /// </summary>
    [Flags]
    public enum Direction : byte
    {
        /// <summary>
        /// Indicates the center of the control; the default Direction.
        /// </summary>
        Center = 0,
        /// <summary>
        /// Indicates the North, or Top, of the control
        /// </summary>
        North = 1,
        /// <summary>
        /// Indicates the South, or Bottom, of the control
        /// </summary>
        South = 2,
        /// <summary>
        /// Indicates the center of the East, or Right, of the control
        /// </summary>
        East = 4,
        /// <summary>
        /// Indicates the center of the West, or Left, of the control
        /// </summary>
        West = 8
    }
}
