/*
 * Declares a renderable scene-graph node contract. Render receives the accumulated local-to-world
 * matrix by reference plus inherited DeviceState flags, and returns a DeviceState mask. Children
 * can be added singly or in bulk and removed, and each change is reported through
 * ChildCollectionChangedHandler with an added flag. BuildRenderObjects and DestroyRenderObjects
 * manage device objects, and DataOrigin links back to the source spatial object.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using Jalvador.Lib3D.Model;

namespace Jalvador.Lib3D.Render
{
    public delegate void ChildCollectionChangedHandler(IRenderTarget parent, IRenderTarget child, bool added);

    public interface IRenderTarget : IDisposable
    {
        ISpatialObject DataOrigin { get; }
        DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates);
        void GetTransformation(out Matrix t);
        void BuildRenderObjects();
        void DestroyRenderObjects();

        RenderOrder RenderOrder { get; set; }
        bool Hidden { get; set; }
        long CustomState { get; set; }

        void AddChild(IRenderTarget child);
        void AddChild(System.Collections.Generic.IEnumerable<IRenderTarget> child);
        void RemoveChild(IRenderTarget child);

        event ChildCollectionChangedHandler ChildCollectionChanged;

        IEnumerable<IRenderTarget> Children { get; }
        bool HasChildren { get; }
        bool HasChild(IRenderTarget child);

        bool IsDisposed { get; }
    }
}
