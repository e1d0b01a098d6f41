namespace Jalvador.SharedLibrary.ToolBox
{
    using System;
    using System.Windows;
    using Jalvador.BaseLib;

    /// <summary>
    /// Describes operations with tool box item.
    /// </summary>
    public interface IToolBoxItem : INamed
    {
        /// <summary>
        /// Gets icon key.
        /// </summary>
        /// <value>
        /// The icon key.
        /// </value>
        ResourceKey IconKey { get; }

        /// <summary>
        /// Gets tool box item ID.
        /// </summary>
        /// <value>
        /// The item ID.
        /// </value>
        String Id { get; }
    }
}
