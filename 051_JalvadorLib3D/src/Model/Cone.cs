/*
 * Describes a cone by its tip point, an orientation vector running from the tip to the base, a
 * diameter, a cap flag and a segment count fixed at construction. Setting the tip, orientation or
 * diameter bumps a write counter; setting the cap flag does not. The base point is derived from
 * the tip and orientation, and both points feed the extents. Drawing is handed to a RenderCone
 * created per render device.
 */
using SharpDX;

namespace Jalvador.Lib3D.Model {
    public class Cone : SpatialObject {

        private Vector3 _tipPoint;
        private Vector3 _orientation;
        private float _diameter;
        private bool _hasCap;
        private int _segments;
        /// <summary>
        /// Incremented by the TipPoint, Orientation and Diameter setters, so a changed value shows
        /// that one of those three was written.
        /// </summary>
        private int _writeID;

        public Cone(int segments) { _segments = segments; }
        public Vector3 TipPoint {
            get { return _tipPoint; }
            set {
                _tipPoint = value;
                _writeID++;
            }
        }
        public Vector3 Orientation {
            get { return _orientation; }
            set {
                _orientation = value;
                _writeID++;
            }
        }
        public float Diameter {
            get { return _diameter; }
            set {
                _diameter = value;
                _writeID++;
            }
        }
        public bool HasCap {
            get { return _hasCap; }
            // This setter leaves _writeID unchanged.
            set { _hasCap = value; }
        }
        public Vector3 BasePoint {
            // The orientation's length is the distance from tip to base; for example, tip (1,0,0)
            // and orientation (0,0,2) give base (1,0,2).
            get { return TipPoint + Orientation; }
        }
        public int Segments {
            get { return _segments; }
        }
        public int WriteID {
            get { return _writeID; }
        }
        public override void AddExtents(ref Extents3D ext) {
            ext.Update(BasePoint);
            ext.Update(TipPoint);
            base.AddExtents(ref ext);
        }
        public override bool HasContent {
            get {
                return false;
            }
        }
        public override Jalvador.Lib3D.Render.IRenderTarget CreateRendererTarget(Jalvador.Lib3D.Render.RenderDevice device) {
            return new Jalvador.Lib3D.Render.RenderCone(this, device);
        }
        public override void Dispose() {
            base.Dispose();
        }
    }
}
