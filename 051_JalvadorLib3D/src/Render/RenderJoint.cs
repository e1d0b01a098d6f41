/*
 * Renders a joint as a scene node that records where the joint's base point lands in world space
 * and draws an XYZ axis triad for the joint. The triad is a nested model object flagged NoWrite
 * and NoSelect, and it sizes its arrows from the camera and the scene volume. JointAxis and
 * RenderJointAxis pair a joint with an axis renderer that picks one of two materials by joint
 * type. That renderer uses a caller-supplied override instead when the frame provides one for it.
 */
using System;
using System.ComponentModel;
using Jalvador.Lib3D.IOLib;
using Jalvador.Lib3D.Model;
using SharpDX;
using Data = Jalvador.Lib3D.Model.Joint;
using RenderObject = Jalvador.Lib3D.Render.RenderJoint;
using RenderResourceParams = Jalvador.Lib3D.Render.ResourceOp<Jalvador.Lib3D.Render.RenderDevice>;

namespace Jalvador.Lib3D.Render
{
    public class RenderJoint : RenderNode
    {
        /// <summary>
        /// Triad model for this joint. Its render target is added as a child in the constructor,
        /// and UpdateArrowSize re-derives its arrows from the joint's current transform.
        /// </summary>
        private JointXYZ             _xyz;
        private Data                 _joint;

        public Vector3 LastRenderPos;

        /// <summary>
        /// Create render node containing an op to draw an axis for the given joint
        /// </summary>
        /// <param name="j">joint data object</param>
        /// <param name="device">device for which resources will be built and rendered</param>
        public RenderJoint(Data j, RenderDevice device)
            : base( j, device )
        {
            _joint = j;

            _xyz   = new JointXYZ(j);

            AddChild( 1, _xyz.CreateRendererTarget(device) );

            UpdateArrowSize();
        }

        /// <summary>
        /// notify our inner xyz renderer obj that the size of arrows in the xyz has changed,
        /// so to rebuild them
        /// </summary>
        public void UpdateArrowSize()
        {
            _xyz.UpdateArrows();
        }

        /// <summary>
        /// Stores the joint's base point, transformed by matLocalToWorld, in LastRenderPos before
        /// the base render. The world position from the latest frame can then be read after
        /// rendering.
        /// </summary>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            var length = _joint.BasePoint;
            Vector3.Transform( ref length, ref matLocalToWorld, out LastRenderPos ); 
            return base.Render(fp, ref matLocalToWorld, inheritedStates);
        }

        #region subclasses

        internal class JointAxis : Axis
        {
            private Model.Joint _joint;

            public Model.Joint Joint { get { return _joint; } }


            public JointAxis( Model.Joint joint )
            {
                if (joint == null)
                {
                    throw new ArgumentNullException(null, Properties.Localizable.StrJointCannotBeNull);
                }

                _joint = joint;
            }

            public override IRenderTarget CreateRendererTarget(RenderDevice device)
            {
                return new RenderJointAxis( this, device );
            }
        }

        internal class RenderJointAxis : RenderAxis
        {
            private JointAxis      _jointAxis;
            private RenderMaterial _materialRenderRotary;
            private RenderMaterial _materialRenderLinear;

            #region material constants
            private ObjectMaterial _materialRotary = 
                new ObjectMaterial(string.Empty) 
                { Name = "Rotary joint axis Material", Material = Colors3D.RotaryJointMaterial };

            private ObjectMaterial _materialLinear =
                new ObjectMaterial( string.Empty )
                { Name = "Linear joint axis Material", Material = Colors3D.LinearJointMaterial};

            #endregion
            public RenderJointAxis(JointAxis axis, RenderDevice device)
                : base( axis, device )
            {
                _jointAxis           = axis;
                _materialRenderRotary = new RenderMaterial( device );
                _materialRenderLinear = new RenderMaterial( device );
            }

            /// <summary>
            /// If fp.ParamOverride returns parameters for this axis, their Validity states stay out
            /// of the restore. The override is applied with the material for the joint type, and
            /// its InheritByChildren states are passed down. Without an override, the rotary or
            /// linear material is set directly, and Material is passed to base.Render as an
            /// inherited state.
            /// </summary>
            public override DeviceState Render(IFrameParameters fp, ref Matrix matTransform, DeviceState inheritedStates)
            {
                var device         = fp.Device;
                var newStates      = inheritedStates;
                var paramOverride  = fp.ParamOverride == null ? null : fp.ParamOverride(this);

                if (paramOverride != null )
                {
                    newStates |= paramOverride.Validity;
                }

                device.RestoreStatesExcept(newStates);

                var newInherited = inheritedStates;

                if (paramOverride != null)
                {
                    newInherited |= paramOverride.Validity;
                    paramOverride.Apply( device, 
                        _jointAxis.Joint.Type == Model.Joint.JointType.Rotary ? _materialRenderRotary : 
                                                                                _materialRenderLinear);
                    inheritedStates |= paramOverride.InheritByChildren;
                }
                else
                {
                    if (_jointAxis.Joint.Type == Model.Joint.JointType.Rotary)
                        _materialRenderRotary.Set();
                    else
                        _materialRenderLinear.Set();
                    inheritedStates |= DeviceState.Material;
                }

                return base.Render(fp, ref matTransform, inheritedStates);
            }

            /// <summary>
            /// Both materials are built before the base class builds its own objects.
            /// DestroyRenderObjects disposes them before the base teardown.
            /// </summary>
            public override void BuildRenderObjects()
            {
                _materialRenderRotary.Build(_materialRotary);
                _materialRenderLinear.Build(_materialLinear);
                
                base.BuildRenderObjects();    
            }

            public override void DestroyRenderObjects()
            {
                _materialRenderRotary.Dispose();
                _materialRenderLinear.Dispose();
                
                base.DestroyRenderObjects();    
            }
        }

        private class JointXYZ : Jalvador.Lib3D.Model.XYZ
        {
            Data _joint;

            public JointXYZ(Data j)
            {
                // NoWrite and NoSelect are set on this model object here, and in
                // CreateRendererTarget on every render target it creates.
                CustomState = (int)IRenderTarget.CoreStates.NoWrite | (int)IRenderTarget.CoreStates.NoSelect;

                _joint = j;
                UpdateArrows();
            }

            public override IRenderTarget CreateRendererTarget(RenderDevice device)
            {
                var ret = base.CreateRendererTarget(device);
                ret.CustomState = (int)IRenderTarget.CoreStates.NoWrite | (int)IRenderTarget.CoreStates.NoSelect;
                return ret;
            }

            /// <summary>
            /// Reads the joint's MatWorldToLocal at the time of the call, so the arrows follow a
            /// moved joint only after another call, such as through UpdateArrowSize.
            /// </summary>
            public void UpdateArrows()
            {
                var mat = _joint.MatWorldToLocal;
                mat.Invert();   //to remove world -> local transform on mat, and retain only transform within node space
                UpdateArrows(ref mat);
            }

            /// <summary>
            /// camOverSceneVolRadius is the largest scene-volume dimension in pixels. The arrow
            /// size in pixels is the smaller of that and the shorter view side, divided by 16, with
            /// a minimum of 30, and is then converted back to world units. Example: a scene maximum
            /// of 10, PixelToWorldScale 0.01 and an 800×600 view give 1000 px, then min(1000,
            /// 600)/16 = 37.5 px, which is 0.375 world units. A 320-pixel shorter side would give
            /// 20 px, raised to 30 px, which is 0.3.
            /// </summary>
            protected override float CalcArrowSize(IFrameParameters fp)
            {
                var cameraParams = fp.CameraParameters;
                var sceneVol     = cameraParams.SceneVolume;
                float camOverSceneVolRadius = Math.Max( Math.Max(sceneVol.X, sceneVol.Y), sceneVol.Z) / 
                    cameraParams.PixelToWorldScale;

                //arrow size will be relative to scene volume and which ever is smallest, width, height or depth
                return Math.Max(Math.Min(camOverSceneVolRadius,
                    (float)Math.Min(cameraParams.ViewSize.Width, cameraParams.ViewSize.Height))
                    / 16, 30) * cameraParams.PixelToWorldScale;
            }
        }
        #endregion
    }
}
