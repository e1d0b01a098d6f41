using System;
using System.Windows;
using System.Drawing;
using System.Windows.Controls;
using System.Collections.Generic;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Allows updating and rendering a set of curve representations
    /// </summary>
    public interface ICurvesView : IDisposable
    {
        // Pick the nearest point if the mouse if held down
        event EventHandler<Profile2DViewEventArgs> ObjectPicked;

        // Tell the caller what the mouse was hovered over, if anything
        event EventHandler<Profile2DViewEventArgs> ObjectHover;

        // Tell the caller what the mouse is hovered over, while away from other controls
        // but the mouse is not held down
        event EventHandler<Profile2DViewEventArgs> ObjectHighlight;

        // Tell the caller the help has been requested (ctrl-H, F1)
        event EventHandler HelpRequested;

        System.Drawing.Size Size { get; }
        IViewSettings ViewSettings { get; }

        /// <summary>
        /// With the default of false, only a partial update is requested.
        /// </summary>
        void Invalidate(bool fullUpdate = false);
        void DeferredInvalidate(bool fullUpdate = false);
        /// <summary>
        /// These Raise methods let outside code fire the matching events, passing the screen
        /// location, the hit coordinates and the object found.
        /// </summary>
        void RaiseObjectHoverEvent(System.Windows.Point location, double hitX, double hitY, Object hovered);
        void RaiseObjectHighlightEvent(System.Windows.Point location, double hitX, double hitY, Object hovered);
        void RaiseObjectPickedEvent(System.Windows.Point location, double hitX, double hitY, Object hovered);
        bool IsDisposed { get; }
        void LaunchHelp();
        /// <summary>
        /// Returns a System.Drawing Graphics object, even though Root is a WPF Canvas.
        /// </summary>
        Graphics RequestGraphics();

        /// <summary>
        /// Horizontal dimension to enumerate over: Time or Distance
        /// </summary>
        string HorizontalDimension { get; }
        ICurveSource CurvesSource { get; }
        /// <summary>
        /// The existing source is passed in so it can be replaced, and idOffset shifts the ids
        /// given to the new curves.
        /// </summary>
        ICurveSource CreateCurvesSource(ICurveSource existing, IEnumerable<Curve> profiles, uint idOffset);
        Canvas Root { get; }
    }

}
