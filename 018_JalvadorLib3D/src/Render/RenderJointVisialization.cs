/*
 * Shows a joint axis as a node whose single child is a render target created from that axis.
 * Construction gives the node, the axis and the child the same custom state value. Render only
 * prepares device state for the child and turns lighting on unless it is inherited.
 */
using Jalvador.Lib3D.Model;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    class RenderJointVisialization : RenderTarget
    {
        RenderJoint.JointAxis _axis;
        IRenderTarget _visualAxis;

        public RenderJointVisialization(RenderJoint.JointAxis axis, I3DEngine engine) : base(engine)
        {
            this._axis = axis;
            _visualAxis = _axis.CreateRenderTarget(engine);
            CustomState = _axis.CustomState = _visualAxis.CustomState = 48L;
            AddChild(_visualAxis);
        }

        public override ISpatialObject DataOrigin => _axis.Joint;

        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            // local device
            var d = fp.Device;

            // states to be overridden
            var mask = inheritedStates | DeviceState.Material | DeviceState.LightingEnable
                   | (d.Fill == RenderDevice.FillMode.Point ? 0 : DeviceState.FillMode);

            // applied parameters
            var ov = fp.ParamOverride?.Invoke(this);
            if (ov != null)
                mask |= ov.Validity;

            // restore default
            d.RestoreStatesExcept(mask);

            // apply overrides
            if (ov != null)
            {
                ov.Apply(d, null);
                // Unlike RenderAxis, only the override's InheritByChildren states are added to
                // what children inherit, not its whole Validity.
                inheritedStates |= ov.InheritByChildren;
            }

            // assert defaults
            if ((inheritedStates & DeviceState.LightingEnable) == 0) d.LightingEnable = true;

            // Lighting is reported as set, whether it was inherited or set just above.
            return inheritedStates | DeviceState.LightingEnable;
        }

        public override void Dispose()
        {
            if (_visualAxis != null)
            {
                _visualAxis.Dispose();
                _visualAxis = null;
            }
            base.Dispose();
        }

    }
}
