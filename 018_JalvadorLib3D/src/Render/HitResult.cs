using System;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Shared result that the hit-test walk fills. Later hits can overwrite earlier ones.
    /// </summary>
    public class HitResult
    {
        /// <summary>
        /// The child in which a hit occured.
        /// </summary>
        public IRenderTarget Object;
        /// <summary>
        /// The parent where the hit occured.
        /// </summary>
        /// <remarks>
        /// if Parent == Object, then the child/parent are the same.
        /// </remarks>
        public IRenderTarget Parent;
        /// <summary>
        /// The vertex index in the child that needed to be hit.
        /// </summary>
        public int VertexIndex;
        /// <summary>
        /// Where (in 3d space) the hit object was found.
        /// </summary>
        public Vector3 HitPoint;
        /// <summary>
        /// The screen space distance from the camera.
        /// </summary>
        public float ViewSquaredDistance;
        /// <summary>
        /// Initialize the result object.
        /// </summary>
        /// <param name="hitObject"></param>
        /// <param name="node"></param>
        /// <param name="vertexIndex"></param>
        /// <param name="hitPoint"></param>
        /// <param name="viewSquaredDistance"></param>
        public void Initialize(IRenderTarget hitObject, RenderNode node, int vertexIndex, Vector3 hitPoint, float viewSquaredDistance)
        {
            // The node argument is stored as the parent.
            Parent = node;
            Object = hitObject;
            VertexIndex = vertexIndex;
            HitPoint = hitPoint;
            ViewSquaredDistance = viewSquaredDistance;
        }
        /// <summary>
        /// Resets the result for a new search. HitPoint is left as it was, and the distance is
        /// seeded, usually as the limit a hit must beat.
        /// </summary>
        public void Initialize(float viewSquaredDistance)
        {
            // Clearing both references makes Succeeded false until a hit is stored.
            Parent = Object = null;
            // A vertex index of -1 means no vertex.
            VertexIndex = -1;
            ViewSquaredDistance = viewSquaredDistance;
        }
        /// <summary>
        /// A parent alone also counts as success.
        /// </summary>
        public bool Succeeded => Object != null || Parent != null;
    }
}
