/*
 * Declares a scene-graph object contract. Each object is disposable and carries a name, hidden and
 * hit-test flags, a local transform, and custom and propagated state bits. It also has a
 * parent/child hierarchy that raises ParentChanged. AddExtents takes the extents by reference, so
 * an implementation can widen the caller's value in place across several objects.
 * SpatialObjectHandler is a callback shape that receives such an object together with its sender.
 */
using System;
using SharpDX;
using Jalvador.Lib3D.Model;

namespace Jalvador.Lib3D.Model
{
    public delegate void SpatialObjectHandler(object sender, ISpatialObject o);
}

namespace Jalvador.Lib3D
{
    public interface ISpatialObject : IDisposable
    {
        #region Basic properties

        String Name { get; set; }
        bool Hidden { get; set; }
        bool HitTestVisible { get; set; }

        #endregion Basic properties

        #region Spatial properties

        void AddExtents(ref Extents3D ext);

        Matrix LocalTransform { get; set; }
        bool HasContent { get; }
        long CustomState { get; set; }
        long PropagatedStateMask { get; set; }

        #endregion Spatial properties

        #region Hierarchy

        bool HasChildren { get; }
        System.Collections.Generic.IEnumerable<ISpatialObject> Children { get; }
        void AddChild(ISpatialObject child);
        void RemoveChild(ISpatialObject child);

        ISpatialObject Parent { get; set; }

        event EventHandler<ParentChangedEventArgs> ParentChanged;

        #endregion Hierarchy

        #region IDisposable Members

        bool IsDisposed { get; }

        #endregion IDisposable Members
    }
}
