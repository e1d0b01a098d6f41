using System;
using System.Drawing;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Draws a curve in a graphics object.
    /// </summary>
    public interface ICurve : IDisposable
    {
        uint Id { get; }
 
        /// <summary>
        /// Returns the ICoordTransform object used to transform logical coordinates
        /// to physical coordinates.
        /// </summary>
        ICoordTransform CoordTransform { get; }

        /// <summary>
        /// Returns true if the curve has at least 1 valid point with actual coordinates. If every
        /// point in the curve is invalid, set to false. Null form point list is considered invalid
        /// </summary>
        bool IsValid { get; }
        /// <summary>
        /// Returns true if the curve has at least 1 point whose control value contains a valid coordinate
        /// </summary>
        bool IsControlValid { get; }
        /// <summary>
        /// Controls whether this curve will be drawn in the 2D Profile editor,
        /// where all the curves drawn here are drawn.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Return the name of the data, typically "Position", "Velocity"...
        /// </summary>
        string DisplayName { get; }
        /// <summary>
        /// Return the measurement units, if appropriate for the curve.
        /// </summary>
        string Units { get; }
        /// <summary>
        /// Color name corresponding to the points. This name should be registered
        /// with the IGlobals object so that individual values can be programmed by
        /// the user.
        /// </summary>
        string DisplayColorName { get; }

        /// <summary>
        /// Apply Scaling setting
        /// </summary>
        void ApplyScalingSettings(ICoordTransform anchorTransform, ref double anchorStep, bool horizontalOnly);

        /// <summary>
        /// Create a polyline from this curve (collection of points to plot.)
        /// If a polyline exists (already plotted), just move the points into the coordinate system
        /// </summary>
        ICanvasObject BuildPolyline( ICanvasObject existingObject, ICurvesView view, IViewSettings viewSettings,
            Graphics g );

        /// <summary>
        /// Enumerate the points in the curve with a control valid calculation
        /// </summary>
        void EnumPoints(System.Func<double, double, bool, bool> enumerator, bool includeControlPoints);

        PlotScaleSetting ScaleSetting { get; }
    }
}
