/*
 * A render target for a joint axis, which adds the axis's own render target as its child, and
 * RenderParamsOverride, which holds optional overrides for depth writing, material, blending and
 * lighting. In Render the device restores every state except the ones this target, its ancestors
 * or the override handle. The override is then applied, and lighting is switched on unless it was
 * already inherited. The flags Render returns mark the states that are already set for what
 * follows.
 */
using SMatrix = SharpDX.Matrix;
using SVector3 = SharpDX.Vector3;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Implements the visualization of a <see cref="RenderJoint.JointAxis"/>.
	/// </summary>
	internal class RenderJointVisialization : RenderTarget
	{
		RenderJoint.JointAxis _axis;
		IRenderTarget _visualAxis;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenderJointVisialization"/> class.
		/// </summary>
		/// <param name="axis">The axis.</param>
		public RenderJointVisialization( RenderJoint.JointAxis axis, RenderDevice device )
			: base( device )
		{
			_axis = axis;
			_visualAxis = _axis.CreateRendererTarget( device );
			// The same custom state value is stored on this target, on the axis and on the axis
			// visual.
			CustomState = _axis.CustomState = _visualAxis.CustomState = 48L;
			// The axis visual is drawn as a child of this target.
			AddChild( _visualAxis );
		}

		/// <summary>
		/// Overridden to return the original axis object.
		/// </summary>
		public override ISpatialObject DataOrigin
		{
			// Points to the joint that owns the axis, not to the axis itself.
			get { return _axis.Joint; }
		}

		/// <summary>
		/// Overridden to be able to render the axis.
		/// </summary>
		public override DeviceState Render( IFrameParameters fp, ref SMatrix matLocalToWorld, DeviceState inheritedStates )
		{
			var d = fp.Device;
            // Material and depth-stencil are always kept out of the restore, and normals direction
            // also unless the fill mode is Point, e.g. Solid fill keeps all three.
            DeviceState handledStates = inheritedStates | DeviceState.Material | DeviceState.DepthStencilState | (d.Fill == RenderDevice.FillMode.Point ? 0 : DeviceState.NormalsDirection);

            // ParamOverride is an optional callback, and it may also return null for this target.
            var paramOverride = fp.ParamOverride != null ? fp.ParamOverride( this ) : null;
            // States the override will set are also kept out of the restore, so the restore leaves
            // them to Apply.
            if( paramOverride!= null ) handledStates |= paramOverride.Validity;

            d.RestoreStatesExcept( handledStates );
			if( paramOverride != null )
			{
				paramOverride.Apply( d, null );
                // Only the override states marked for inheritance are passed on.
                inheritedStates |= paramOverride.InheritByChildren;
			}

			// Lighting is set only if no ancestor has set it, and the flag is returned in both
			// cases.
			if( (inheritedStates & DeviceState.LightingEnable) == 0 ) d.LightingEnable = true;
			return inheritedStates | DeviceState.LightingEnable;
		}

		public override void Dispose()
		{
			if( _visualAxis != null )
			{
				_visualAxis.Dispose();
				_visualAxis = null;
			}
			base.Dispose();
		}
	}

    public class RenderParamsOverride
    {
        /// <summary>
        /// Empty has no validity, so Apply only sets the default material, if one is given.
        /// </summary>
        static public readonly RenderParamsOverride Empty = new RenderParamsOverride( DeviceState.None, false, false, false, default(Material), Material.Component.None, DeviceState.None );

        /// <summary>
        /// Selects which of the states below Apply sets; the other fields are ignored for states
        /// not in it.
        /// </summary>
        public readonly DeviceState Validity;
        public readonly bool ZWriteEnable;
        public readonly bool LightingEnable;
        public readonly bool BlendEnable;
        /// <summary>
        /// Not readonly, so Apply can pass it by ref to SetMerged.
        /// </summary>
        public Material Material;
        public Material.Component MaterialComponents;
        public readonly DeviceState InheritByChildren;

        public RenderParamsOverride( DeviceState validity, bool zWriteEnable, bool lighting, bool blendState, Material material, Material.Component materialComponents, DeviceState inheritByChildren )
        {
            Validity = validity;
            ZWriteEnable = zWriteEnable;
            Material = material;
            MaterialComponents = materialComponents;
            LightingEnable = lighting;
            BlendEnable = blendState;
            // Only valid states can be inherited, e.g. validity Material with inheritByChildren
            // Material|BlendState keeps Material only.
            InheritByChildren = validity & inheritByChildren; 
        }

        public void Apply( RenderDevice d, RenderMaterial defaultMaterial )
        {
            if( Validity != DeviceState.None )
            {
                // Picks the stock depth state with writing enabled or disabled.
                if( (Validity & DeviceState.DepthStencilState) != 0 ) d.DepthStencilState = ZWriteEnable ? d.StockDepthAndWriteEnable : d.StockDepthAndWriteDisable;
                if( (Validity & DeviceState.Material) != 0 )
                {
                    // With a default material, only the components named by MaterialComponents are
                    // merged; without one, the whole Material goes to the device.
                    if( defaultMaterial != null ) defaultMaterial.SetMerged( ref Material, MaterialComponents );
                    else d.Material = Material;
                }
                if( (Validity & DeviceState.BlendState) != 0 ) d.BlendState = BlendEnable ? d.StockBlendEnable : d.StockBlendDisable;
                if( (Validity & DeviceState.LightingEnable) != 0 ) d.LightingEnable = LightingEnable;
            }
            else
            {
                // With no validity, the default material is applied unchanged.
                if( defaultMaterial != null ) defaultMaterial.Set();
            }
        }

    }
}
