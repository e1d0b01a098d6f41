using System.Windows;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Interface for any object that provides a UI Element that can be used to build a
    /// label. Used by ObjectLabelPlotters to build label areas for various graphical
    /// objects used in the GraphicsCanvas.
    /// </summary>
    public interface IObjectLabel
    {
        /// <summary>
        /// A WPF UIElement is used for the label, not a System.Drawing object.
        /// </summary>
        UIElement Label { get; }
    }
}
