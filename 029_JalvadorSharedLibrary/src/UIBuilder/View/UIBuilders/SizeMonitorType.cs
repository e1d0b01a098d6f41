namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System;

    /// <summary>
    /// Defines which sizes are monitored.
    /// </summary>
    [Flags]
    public enum SizeMonitorType
    {
        /// <summary>
        /// No size is monitored.
        /// </summary>
        None = 0,

        /// <summary>
        /// Width is monitored.
        /// </summary>
        Width = 1,

        /// <summary>
        /// Height is monitored.
        /// </summary>
        Height = 2,

        /// <summary>
        /// Width and height are monitored.
        /// </summary>
        All = Width | Height
    }
}
