namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// The kinds of global data type handled by the editor controls.
    /// </summary>
    internal enum ControlDataType
    {
        /// <summary>
        /// The kinds of global data type the editor controls can edit.
        /// </summary>
        Structure,
        Union,
        Enum,
        BitField
    }
}
