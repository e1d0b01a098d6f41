using System;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Result of a hit test; ViewSquaredDistance holds the best squared screen distance so far, and
    /// later tests must beat it.
    /// </summary>
    public class HitResult
    {
        /// It could be any type of IRenderTarget (<see cref="RenderMesh"/>, <see cref="RenderTarget3D"/>)
        public IRenderTarget Object;
        /// It could be any type of IRenderTarget (<see cref="RenderNode"/>, <see cref="RenderTarget3D"/>)
        public IRenderTarget Parent;
        /// for IRenderTarget3D and RenderNode the value of the VertexIndex is -1
        public int VertexIndex;
        public Vector3 HitPoint;
        public float ViewSquaredDistance;

        public void Initialize(IRenderTarget hitObject, RenderNode node, int vertexIndex, Vector3 hitPoint, float viewSquaredDistance)
        {
            Parent = node;
            Object = hitObject;
            VertexIndex = vertexIndex;
            HitPoint = hitPoint;
            ViewSquaredDistance = viewSquaredDistance;
        }

        /// <summary>
        /// Clears the result but keeps a distance limit, so only hits closer than it count.
        /// </summary>
        public void Initialize(float viewSquaredDistance)
        {
            Parent = null;
            Object = null;
            VertexIndex = -1;
            ViewSquaredDistance = viewSquaredDistance;
        }

        /// <summary>
        /// True once an object or parent has been recorded.
        /// </summary>
        public Boolean Succeeded { get { return (Object != null || Parent != null); } }
    }

}
