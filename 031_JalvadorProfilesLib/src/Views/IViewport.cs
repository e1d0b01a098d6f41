using System;
using System.Windows;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Provides an interface to control the projection from logical to physical coordinates
    /// that serve as the basis for display of objects in a plotting pane.
    /// 
    /// Includes support for keeping track of key points in the navigation (base-, local- and screen-space
    /// coordinate systems) for use by various rendering aids.
    /// 
    /// Fires events when updates are triggered by set operations on any
    /// of the properties. Note that events are not generated if the objects returned
    /// by the property get requests are modified behind the back of this class,
    /// such as if the vector returned by a Center get call were modified, because
    /// modifying the contents of a vector having reference semantics is not really
    /// a "set" operation. All test/set operations on the Center vector itself are tracked
    /// however.
    /// 
    /// Note: while this version still supports rotations, the setting is not exported into
    /// the UI or the FixViewPort call. This feature is not used in current releases of Profile,
    /// but the support is here and could be restored.
    /// </summary>
    public interface IViewport
    {
        /// <summary>
        /// Navigation methods return the new transform, so callers should use the returned value
        /// instead of one they stored earlier.
        /// </summary>
        ICoordTransform FixViewport();

        ICoordTransform UpdateCanvasSize( int width, int height );

        /// <summary>
        /// The extents are given in the coordinate system of relativeTo.
        /// </summary>
        void GetVisibleExtents( ICoordTransform relativeTo, out double left, out double top,
             out double right, out double bottom );

        ICoordTransform ZoomAll();

        ICoordTransform ZoomToRect( double left, double top, double right, double bottom );

        /// <summary>
        /// Pan deltas are in screen units, not logical units.
        /// </summary>
        ICoordTransform Pan( double screenDeltaX, double screenDeltaY );

        /// <summary>
        /// A null pivot leaves the choice of zoom centre to the implementation.
        /// </summary>
        ICoordTransform Zoom( double amount, Point? pivot );

        // Notify that a view navigation operation has occured.
        event EventHandler Update;
    }

}
