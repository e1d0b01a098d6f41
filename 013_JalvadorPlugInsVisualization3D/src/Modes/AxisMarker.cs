/*
 * Shows an axis-shaped marker in the 3D view that a mode can place, hang under a parent render
 * target and switch on or off. SetBase and SetTip set the two ends, and Activate creates the
 * render target through CreateRenderTarget on first use. Activate then adds or removes that target
 * as a child of the current parent, with _visualAdded tracking that membership and setting Hidden.
 * The VisualParent setter carries an attached visual over to a new parent, and Dispose detaches
 * the visual before disposing it. The nested renderer draws with a fixed marker material and
 * lighting switched off.
 */
using System.Windows;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D;
using Jalvador.SharedLibrary;
using SharpDX;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    class AxisMarker : Axis
    {        
        /// <summary>
        /// The marker owns _visualizer, which Activate creates on demand. _visualAdded records
        /// whether that visual is currently among _parent's children.
        /// </summary>
        IRenderTarget _visualizer;
        IRenderTarget _parent;
        bool _visualAdded;

        public AxisMarker()
        {
            TipLengthInPixels = 15;
            TipWidthInPixels = 10;            
            WidthInPixels = 5;
        }

        public override IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new RenderAxisMarker(this, engine);
        }

        public override void Dispose()
        {
            // Detaching comes before disposal so the parent does not keep a disposed child.
            // Removal is tried only when Activate actually added the visual.
            if (_parent != null)
            {
                if (_visualizer != null)
                {
                    if (_visualAdded)
                        _parent.RemoveChild(_visualizer);
                    _visualAdded = false;
                }
                _parent = null;
            }

            if (_visualizer != null)
            {
                _visualizer.Dispose();
                _visualizer = null;
            }

            base.Dispose();
        }

        public void SetBase(Vector3 point, IRenderTarget parent)
        {
            StartPoint = point;
            // Going through VisualParent rather than the field moves an already shown visual to
            // the new parent.
            VisualParent = parent;
        }

        public void SetTip(Vector3 point)
        {
            EndPoint = point;   
        }

        public IRenderTarget VisualParent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    bool reAttach = false;
                    // Only a visual the old parent really holds is moved. An unattached visual
                    // stays unattached under the new parent until Activate adds it.
                    if (_parent != null && _parent.HasChild(_visualizer))
                    {
                        reAttach = true;
                        _parent.RemoveChild(_visualizer);
                    }

                    _parent = value;
                    if (_parent != null && reAttach)
                    {
                        _parent.AddChild(_visualizer);
                    }
                }
            }
        }

        public bool IsActive { get { return _visualAdded; } }

        public void Activate(bool activate, I3DEngine engine)
        {
            // The target is built only when activating, so a marker that is never activated never
            // creates one.
            if (_visualizer == null && activate)
            {
                _visualizer = CreateRenderTarget(engine);
            }

            // With no parent nothing is added, so calling Activate(true) before SetBase leaves
            // _visualAdded false.
            if (_parent != null && _visualizer != null)
            {
                if (activate)
                {
                    if (!_visualAdded)
                    {
                        _parent.AddChild(_visualizer);
                        _visualAdded = true;
                    }
                }
                else
                {
                    if (_visualAdded)
                    {
                       _parent.RemoveChild(_visualizer);
                        _visualAdded = false;
                    }
                }
            }

            // Hidden follows actual attachment rather than the requested state. For example,
            // Activate(true) with no parent gives Hidden = true.
            Hidden = !_visualAdded;

            // Forcing mark owner modified, for the hidden flag change to persist on saving.
            // Sample flow: mark around selected + no create modifications from real body or mesh => app exit and restart (no saving request) 
            // => no marker shown. Expected - marker visible.
            _parent?.DataOrigin?.Root.SetModified();
        }

        class RenderAxisMarker : RenderAxis
        {            
            public RenderAxisMarker(AxisMarker marker, I3DEngine engine)
                : base(marker, engine)
            {            
            }

            public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
            {
                // If either this target or the marker it draws is hidden, drawing is skipped and
                // the incoming states pass through unchanged.
                if (Hidden || DataOrigin.Hidden)
                    return inheritedStates;

                fp.Device.Material = Colors3D.PointMarkerMaterial;
                // The lighting-disable flag goes into the states passed to the base draw and also
                // into the states returned to the caller.
                inheritedStates |= DeviceState.LightingDisable;
                base.Render(fp, ref matLocalToWorld, inheritedStates);
                return inheritedStates;
            }
        }
    }
}
