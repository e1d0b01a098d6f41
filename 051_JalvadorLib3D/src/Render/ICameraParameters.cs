/*
 * Camera contract with a settable scene center, volume, depth extend factor and front-view up
 * axis. It exposes read-only derived pivot, matrices, clip distances and pixel scale, conversions
 * between screen, view and world space, and a CameraUpdated event.
 */
using SharpDX;
using System;

namespace Jalvador.Lib3D.Render
{
    public interface ICameraParameters
    {
        Vector3 SceneCenter { get; set; }
        Vector3 SceneVolume { get; set; }
        float DepthExtendFactor { get; set; }
        CoordAxis FrontViewUpAxis { get; set; }

        Vector3 Pivot { get; }
        Size2 ViewSize { get; }
        float PixelToWorldScale { get; }
        Matrix Viewport { get; }
        Matrix Projection { get; }
        Matrix Combined { get; }
        float ZNear { get; }
        float ZFar { get; }
        bool DebugMode { get; }

        Vector3 ScreenToView(Vector3 pt);
        Vector3 ScreenToWorld(Vector3 pt);
        Vector3 ViewToScreen(Vector3 pt);
        Vector3 WorldToScreen(Vector3 pt);

        event EventHandler CameraUpdated;
    }
}
