using System.ComponentModel;
using System.Configuration;
using System.Drawing;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Interface for class containing a view settings model. Includes
    /// color and scaling preferences.
    /// </summary>
    public interface IViewSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The color and visibility lookups take the property names that ICurveDisplayInfo and
        /// ICurve.DisplayColorName supply.
        /// </summary>
        Color GetColor( string colorName );

        bool GetVisibility( string propertyName );

        event SettingsLoadedEventHandler SettingsLoaded;
    }
}
