/*
 * Renders an Axis data object as a scene node. Each frame it refreshes the axis from the camera
 * and resets device states not claimed by parents or an override. It then applies any per-node
 * override and fills in lit, solid, smooth-shaded defaults before the base node renders children.
 */
using SharpDX;
using Jalvador.Lib3D.Model;

namespace Jalvador.Lib3D.Render
{
    public class RenderAxis : RenderNode
    {
        private Axis _dataSource;

        public RenderAxis(Axis axis, I3DEngine engine)
            : base(axis, engine)
        {
            _dataSource = axis;
        }

        public override ISpatialObject DataOrigin => _dataSource;

        /// <summary>
        /// RestoreStatesExcept keeps inherited states, the three axis states and override states
        /// from being reset, and merged_states then picks which defaults are still unset. E.g. an
        /// override with Validity = LightingEnable keeps its lighting value, and only fill and
        /// shading get the axis defaults.
        /// </summary>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            _dataSource.UpdateData(fp.CameraParameters);

            // local device
            var d = fp.Device;

            // states to be overridden
            var mask = inheritedStates | DeviceState.LightingEnable | DeviceState.FillMode | DeviceState.SmoothShading;

            // applied parameters
            var ov = fp.ParamOverride?.Invoke(this);
            if (ov != null)
                mask |= ov.Validity;

            // restore default
            d.RestoreStatesExcept(mask);

            var merged_states = inheritedStates;

            // apply overrides
            if (ov != null)
            {
                merged_states |= ov.Validity;
                ov.Apply(d, null);
            }

            // axis defaults
            if ((merged_states & DeviceState.LightingEnable) == 0) d.LightingEnable = true;
            if ((merged_states & DeviceState.FillMode) == 0) d.Fill = RenderDevice.FillMode.Solid;
            if ((merged_states & DeviceState.SmoothShading) == 0) d.SmoothShading = true;

            // Children get the inherited, override and axis states; fill, shading and lighting are then reported
            // as already set.
            return base.Render(fp, ref matLocalToWorld, mask) 
                    | DeviceState.FillMode | DeviceState.SmoothShading | DeviceState.LightingEnable;
        }

        public override long CustomState { get => _dataSource.CustomState; set => _dataSource.CustomState = value; }
    }
}
