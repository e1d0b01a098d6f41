/*
 * Declares the contract for a 3D engine that owns a render device and a scene, renders frames and
 * hit-tests a window point within a pixel radius. It also declares a provider of that engine and
 * spatial objects whose geometry can be transformed in place.
 */
using System;
using SharpDX;

namespace Jalvador.Lib3D
{
    public interface I3DEngine : SharedLibrary.IModifiable
    {        
        Render.RenderDevice Device { get; }

        bool NeedToRender { get; }
        bool RenderFrame ();

        Model.IScene Scene { get; set; }

        Render.IRenderTarget RenderScene { get; }
        Render.IRenderTarget RenderRoot { get; }

        HitTestParams RenderForHitTest (Render.HitMode mode, float wndX, float wndY, int wndAreaRadius, Render.TraverseContentDelegate filter);
    }


    public interface I3DEngineProvider
    {
        I3DEngine Engine { get; }
    }

    public enum InteractiveRotationMode
    {
        XY,
        XYZ
    }

    public interface IEditableSpatialObject : ISpatialObject, IDisposable
    {
        /// <summary>
        /// In the implementations shown here (DrawImage and Sphere), only the anchor point is moved
        /// through the matrix; sizes stay as they are.
        /// </summary>
        void TransformGeometry (MathLib.DMatrix transform);
    }

}
