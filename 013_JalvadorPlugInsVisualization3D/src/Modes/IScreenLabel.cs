/*
 * Declares a label drawn at a screen position. UpdateScreenPos stores the projected position in
 * LastScreenPos, RequestUpdatePos is raised to ask for recalculation, and labels can be pinned and
 * tested for parenthood.
 */
using System;
using Jalvador.Lib3D;
using Jalvador.MathLib;
using Jalvador.SharedLibrary;
using static Jalvador.Lib3D.Colors3D;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    public interface IScreenLabel
    {
        SharpDX.Vector3 LastScreenPos { get; }
        event EventHandler RequestUpdatePos;
        bool IsChildOf(IScreenLabel parent);
        /// <summary>Transform source to nav.PixelTransform and store position in LastScreenPos.</summary>
        bool UpdateScreenPos(ViewNavigator3D nav);
        object DataSource { get; }
        bool IsPinned { get; set; }
    }
}
