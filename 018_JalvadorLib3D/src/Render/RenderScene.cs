/*
 * Wraps a model Scene as a graph node that draws nothing itself. Render hands the inherited states
 * back unchanged, so all output comes from child nodes visited by the tree walk, and DataOrigin
 * exposes the wrapped scene.
 */
using System;
using SharpDX;

using Jalvador.Lib3D.Model;

namespace Jalvador.Lib3D.Render
{
    public class RenderScene : RenderNode
    {
        private Jalvador.Lib3D.Model.Scene _scene = null;
        private Matrix _renderMatrix = Matrix.Identity;

        /// <summary>
        /// Construct a new scene object.
        /// </summary>
        public RenderScene(Jalvador.Lib3D.Model.Scene scene, I3DEngine engine) : base(scene, engine)
        {
            // The base constructor has already run with scene by this point; a null scene still
            // throws here, so no node is returned.
            _scene = scene ?? throw new ArgumentNullException(nameof(scene));
            TrackSourceChildren = true;
        }

        public override ISpatialObject DataOrigin => _scene;

        /// <summary>
        /// Render this object.
        /// </summary>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            return inheritedStates;
        }
    }
}
