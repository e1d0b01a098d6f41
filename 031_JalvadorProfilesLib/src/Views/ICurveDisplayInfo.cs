/*
 * For a given Curve, each method returns four names through out parameters, one each for position,
 * speed, acceleration and jerk. The names are display names, visibility property names or color
 * property names.
 */
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Views
{
    public interface ICurveDisplayInfo
    {
        void GetDisplayNames( Curve curve,
            out string positionName, out string speedName, out string accelName, out string jerkName );
        void GetVisibilityPropertyNames( Curve curve,
            out string positionName, out string speedName, out string accelName, out string jerkName );
        void GetColorPropertyNames( Curve curve,
            out string positionName, out string speedName, out string accelName, out string jerkName );
    }

}
