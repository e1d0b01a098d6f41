namespace Jalvador.SharedLibrary.ToolBox
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Jalvador.BaseLib;

    /// <summary>
    /// Predefines available sizing for tool box commands visualization.
    /// </summary>
    public enum IconSizing
    {
        /// <summary>
        /// Do not resize an icon.
        /// </summary>
        None,

        /// <summary>
        /// Provided icon will be resized to 16x16 pixels.
        /// </summary>
        Small,

        /// <summary>
        /// Provided icon will be resized to 32x32 pixels.
        /// </summary>
        Large,

        /// <summary>
        /// Provided icon will be resized to its maximum size.
        /// </summary>
        RealSize,

        /// <summary>
        /// Provided icon will be resized to 24x24 pixels (this build's own size, between Small and Large).
        /// </summary>
        Medium,
    }

    /// <summary>
    /// <see cref="ToolBoxItem"/> that allows editing of name and icon.
    /// </summary>
    public interface ICustomizableToolBoxItem : IToolBoxItem, INamed
    {
        /// <summary>
        /// Gets or sets the tool box item name.
        /// </summary>
        new String Name { get; set; }

        /// <summary>
        /// Gets or sets the tool box item icon.
        /// </summary>
        BitmapImage Icon { get; set; }

        /// <summary>
        /// Gets maximum size of icon.
        /// </summary>
        System.Drawing.Size MaxIconSize { get; }
    }
}
