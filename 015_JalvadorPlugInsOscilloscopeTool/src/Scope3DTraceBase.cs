/*
 * Holds the state that every 3D scope trace shares. This is its view, the lead 2D trace index, a
 * position offset and scale with change notification, and extents. It also holds the NeedUpdate
 * flag and WriteID that renderers check before rebuilding.
 */
using System;
using SharpDX;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    internal abstract class Scope3DTraceBase : Jalvador.Lib3D.SpatialObject
    {
        public int LeadTraceIndex { get; private set; }
        protected Scope3DView _view;
        public Scope3DView View { get { return _view; } }

        public Jalvador.Lib3D.Extents3D Extents { get { return _extents; } }

        private Vector3 _scale;
        public Vector3 Scale
        {
            get { return _scale; }
            protected set
            {
                // Assigning an equal vector does nothing; only a real change marks the object
                // modified and raises ScaleOrOffsetChanged, and the same holds for Offset.
                if(!_scale.Equals(ref value))
                {
                    _scale = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }
        private Vector3 _offset;
        public Vector3 Offset
        {
            get { return _offset; }
            protected set
            {
                if(!_offset.Equals(ref value))
                {
                    _offset = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }

        public event EventHandler ScaleOrOffsetChanged;
        protected void RaiseScaleOrOffsetChanged()
        {
            ScaleOrOffsetChanged?.Invoke(this, EventArgs.Empty);
        }

        protected Jalvador.Lib3D.Extents3D _extents = new Jalvador.Lib3D.Extents3D();

        /// <summary>
        /// Starts true, so the first render pass builds the data.
        /// </summary>
        protected bool _needUpdate = true;
        public bool NeedUpdate { get { return _needUpdate; } }

        protected int _writeID;
        public int WriteID { get { return _writeID; } }

        public Scope3DTraceBase(Scope3DView view, int leadTraceIndex)
        {
            _view = view ?? throw new ArgumentNullException("view");
            // The lead index must name an existing 2D trace; otherwise the constructor throws.
            if (leadTraceIndex < 0 || leadTraceIndex >= _view.View2D.NumTraces)
                throw new ArgumentOutOfRangeException("leadTraceIndex");

            LeadTraceIndex = leadTraceIndex;
        }
    }
}
