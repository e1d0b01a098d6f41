/*
 * Declares the contract for a disposable profile view drawn on a WPF Canvas. It exposes the
 * current Sector, a navigator and plot scale settings, and raises events for picking, hovering and
 * help requests.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows;
namespace Jalvador.ProfilesLib.Rendering {
    public interface IProfileView : IDisposable {
        event EventHandler<Profile2DViewEventArgs> ObjectPicked;
        event EventHandler<Profile2DViewEventArgs> ObjectHover;
        event EventHandler HelpRequested;

        Sector Profile { get; }
        Canvas Root { get; }
        CamGenViewNavigator Navigator { get; }
        System.Drawing.Size Size { get; }

        void Update(Sector sector);
        void Invalidate();

        /// <summary>
        /// Each raise method takes a screen Point plus separate hit coordinates, so handlers
        /// receive both.
        /// </summary>
        void RaiseObjectHoverEvent(Point location, double hitX, double hitY, object hovered);
        void RaiseObjectPickedEvent(Point location, double hitX, double hitY, object hovered);
        PlotScaleSettings PlotSettings { get; set; }

        bool IsDisposed { get; }
        void LaunchHelp();
    }
}
