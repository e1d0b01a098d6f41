/*
 * A SharpDX vertex position with three extra floats: U, V and W.
 */
using SharpDX;

namespace Jalvador.PlugIns.OscilloscopeTool {
    internal struct PointXYZUVW {
        public Vector3 XYZ;
        public float U, V, W;
    }
}
