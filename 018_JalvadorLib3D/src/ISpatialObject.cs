/*
 * Defines the scene-graph node contract. Each object has a name, visibility and hit-test flags, a
 * local transform, a parent and children with change events, an owning kinematic group and a scene
 * root, and it contributes to bounding extents. The file also declares the handler signature for
 * child-collection changes and small enums for render type, coordinate axes and coordinate planes.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using Jalvador.MathLib;

namespace Jalvador.Lib3D
{
    public delegate void ChildCollectionChangedHandler (ISpatialObject parent, ISpatialObject child, bool added);

    public interface ISpatialObject : IDisposable
    {
        string Name { get; set; }
        bool Hidden { get; set; }
        bool ParentLocked { get; set; }
        bool HitTestVisible { get; set; }

        /// <summary>
        /// Grows the extents passed by reference instead of returning new ones. Sphere, for
        /// example, adds its bounding cube and then the base contribution.
        /// </summary>
        void AddExtents (ref Extents3D ext);

        SharpDX.Matrix LocalTransform { get; set; }

        bool HasContent { get; }

        long CustomState { get; set; }
        /// <summary>
        /// Kept apart from CustomState; what the mask selects is decided by implementers.
        /// </summary>
        long PropagatedStateMask { get; set; }

        System.Collections.Generic.IEnumerable<ISpatialObject> Children { get; }
        bool HasChildren { get; }

        void AddChild (ISpatialObject child);
        void RemoveChild (ISpatialObject child);

        bool HasChild (ISpatialObject child);

        event ChildCollectionChangedHandler ChildCollectionChanged;

        ISpatialObject Parent { get; set; }

        Model.IKinematicGroup KinematicGroup { get; set; }

        Model.IScene Root { get; }

        event EventHandler<ParentChangedEventArgs> ParentChanged;

        bool IsDisposed { get; }
    }

    public enum RenderType
    {
        Points,
        Faces,
    }


    public enum CoordAxis
    {
        X,
        Y,
        Z,
    }

    public enum CoordPlane
    {
        oZX,
        oYX,
        oXY,
        oZY,
        oYZ,
        oXZ,
    }
}
