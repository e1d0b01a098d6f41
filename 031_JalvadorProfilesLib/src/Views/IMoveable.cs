/*
 * Objects that can be moved to x, y under a local-to-screen transform.
 */
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    public interface IMoveable
    {
        void Move( ICoordTransform localToScreen, double x, double y );

        bool IsAbsolute { get; }
    }

}
