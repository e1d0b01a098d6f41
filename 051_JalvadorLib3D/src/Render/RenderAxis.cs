using SharpDX;
using Jalvador.Lib3D.Model;

namespace Jalvador.Lib3D.Render
{
    public class RenderAxis : RenderNode
    {
        private Axis _dataSource;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="device"></param>
        public RenderAxis(Axis axis, RenderDevice device)
            : base(axis, device)
        {
            _dataSource = axis;
        }

        /// <summary>
        /// Provides the connection to the data object. In this case the axis object.
        /// </summary>
        public override ISpatialObject DataOrigin
        {
            get { return _dataSource; }
        }
        /// <summary>
        /// Renders the axis object.
        /// </summary>
        /// <param name="fp"></param>
        /// <param name="matTransform"></param>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matTransform, DeviceState inheritedStates)
        {
            // The axis data is updated from the camera before drawing, so every frame sees the
            // current view.
            _dataSource.UpdateData(fp.CameraParameters);

            RenderDevice d = fp.Device;

            // pushes all settings in order to make all rendering objects compatible to this one
            var savedStates = inheritedStates | DeviceState.LightingEnable |
                              DeviceState.FillMode | DeviceState.SmoothShading;

            var paramOverride = fp.ParamOverride == null ? null : fp.ParamOverride(this);
            if (paramOverride != null)
            {
                savedStates |= paramOverride.Validity;
            }
            // States that the inherited set, the override, or the three forced settings control
            // are kept, and all others are restored.
            d.RestoreStatesExcept(savedStates);

            DeviceState currentState = inheritedStates;
            if (paramOverride != null)
            {
                currentState |= paramOverride.Validity;
                paramOverride.Apply(d, null);
            }

            // The defaults below apply only where neither the parents nor the override have
            // already fixed the state.
            if ((currentState & DeviceState.LightingEnable) == 0) d.LightingEnable = true;
            if ((currentState & DeviceState.FillMode) == 0) d.Fill = RenderDevice.FillMode.Solid;
            if ((currentState & DeviceState.SmoothShading) == 0) d.SmoothShading = true;

            // The three forced states are reported as set, so children inherit these settings
            // instead of resetting them; override validity is not passed on.
            return inheritedStates | DeviceState.FillMode | DeviceState.SmoothShading | DeviceState.LightingEnable;
        }
        /// <summary>
        /// Returns <see cref="Jalvador.Lib3D.Model.Axis.CustomState"/> from the object passed to the constructor.
        /// </summary>
        public override long CustomState
        {
            // CustomState reads and writes the axis object directly, so unlike the base class it
            // keeps no local bits; setting Hidden here changes the model.
            get { return _dataSource.CustomState; }
            set { _dataSource.CustomState = value; }
        }
        /// <summary>
        /// Disposes the object.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
