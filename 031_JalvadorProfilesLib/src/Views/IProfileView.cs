/*
 * Contract for a disposable view of a Curve profile. It exposes the current curve, a drawing root,
 * a navigator, the size, plot scale settings and visibility flags for position, speed,
 * acceleration and jerk. It also declares pick, hover and help events, together with the raise
 * methods that fire them. Callers hand a new curve to Update and force a repaint with Invalidate.
 * RequestGraphics gives a GDI+ Graphics on the view's drawing surface.
 */
using System;

using System.Windows;
using System.Windows.Media;
using System.Drawing;

using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

using Jalvador.ProfilesLib.Resources.Strings.Label;

namespace Jalvador.ProfilesLib.Views
{
    public interface IProfileView : IDisposable
    {
        event EventHandler<Profile2DViewEventArgs> ObjectPicked;
        event EventHandler<Profile2DViewEventArgs> ObjectHover;

        event EventHandler HelpRequested;
        Curve Profile
        {
            get;
        }

        Canvas Root
        {
            get;
        }

        CamGenViewNavigator Navigator
        {
            get;
        }

        System.Drawing.Size Size
        {
            get;
        }

        void Update(Curve sector);
        void Invalidate();

        /// <summary>
        /// The hit coordinates are passed as two doubles; ProfileView_WPF packs them into a Point
        /// in the event arguments.
        /// </summary>
        void RaiseObjectHoverEvent(System.Windows.Point location, double hitX, double hitY, object hovered);

        void RaiseObjectPickedEvent(System.Windows.Point location, double hitX, double hitY, object hovered);

        void AddLabel(ICanvasObject target, IObjectLabel label);

        PlotScaleSettings PlotSettings
        {
            get;
            set;
        }

        bool IsDisposed
        {
            get;
        }

        void LaunchHelp();

        bool IsPositionVisible
        {
            get;
        }
        bool IsSpeedVisible
        {
            get;
        }
        bool IsAccelerationVisible
        {
            get;
        }
        bool IsJerkVisible { get; }

        /// <summary>
        /// ProfileView_WPF returns a new Graphics, which the caller must dispose, or null while it
        /// has no backing bitmap.
        /// </summary>
        System.Drawing.Graphics RequestGraphics();


        uint VerticalLinesSkipCount
        {
            get;
        }

        uint HorizontalLinesSkipCount
        {
            get;
        }
    }



}
