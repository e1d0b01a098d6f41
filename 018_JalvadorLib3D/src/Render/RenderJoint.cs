/*
 * Draws a structure joint as a node with an attached XYZ axis gizmo, and records where the joint's
 * base point lands in world space on every frame. RenderJoint builds on RenderNode, so render
 * targets for the joint's renderable children are created by the base constructor before the
 * gizmo's target is added. JointAxis ties an Axis to its joint and produces a RenderJointAxis.
 * That target applies a rotary or linear material according to the joint type before the base axis
 * draws, and passes Material on as an inherited state. Its two RenderMaterials are built in
 * BuildRenderObjects before Render sets them, and disposed in DestroyRenderObjects.
 */
using System;
using System.Linq;
using SharpDX;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// 3D renderer for Joint, a child of Structure.
    /// </summary>
    public class RenderJoint : RenderNode
    {
        /// <summary>
        /// Axis gizmo whose arrow length is computed from the camera and scene size rather than
        /// from the joint's bounds.
        /// </summary>
        private JointXYZ _xyz;
        /// <summary>
        /// World-space position of the joint's base point from the most recent Render call; it
        /// stays the zero vector until the first frame.
        /// </summary>
        public Vector3 LastRenderPos;
        private Model.Joint _joint;

        public RenderJoint(Model.Joint j, I3DEngine engine)
            : base(j, engine)
        {
            _joint = j;
            _xyz = new JointXYZ(j);
            // Added after the base constructor has already created targets for the joint's
            // renderable children.
            AddChild(1, _xyz.CreateRenderTarget(engine));

            UpdateArrowSize();
        }

        /// <summary>
        /// Recalculate the size (length) of arrows of axis
        /// </summary>
        public void UpdateArrowSize() 
        {
            // Delegates to JointXYZ, which passes the joint's MatLocalToWorld as it is at this
            // moment to the base XYZ, so the arrows follow the joint's transform only when this is
            // called.
            _xyz.UpdateArrows();
        }

        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            // The base point is in local coordinates; transforming it by the accumulated matrix
            // gives LastRenderPos, e.g. base point (1,0,0) under a pure translation by (0,5,0)
            // yields (1,5,0).
            Vector3 v = _joint.BasePoint;
            Vector3.Transform(ref v, ref matLocalToWorld, out LastRenderPos);
            // RenderNode draws nothing itself and hands the inherited states back unchanged.
            return base.Render(fp, ref matLocalToWorld, inheritedStates);
        }

        internal class JointAxis : Axis
        {
            private Model.Joint _joint;
            public Model.Joint Joint { get { return _joint; } }

            public JointAxis(Model.Joint joint)
            {
                if (joint == null) throw new ArgumentNullException(null, Localizable.StrJointCannotBeNull);
                _joint = joint;
            }

            public override IRenderTarget CreateRenderTarget(I3DEngine engine)
            {
                return new RenderJointAxis(this, engine);
            }
        }

        internal class RenderJointAxis : RenderAxis
        {
            /// <summary>
            /// Material definitions for the two joint kinds; they reach the device only through the
            /// RenderMaterial objects built from them in BuildRenderObjects.
            /// </summary>
            ObjectMaterial _materialRotary =
                new ObjectMaterial(string.Empty)
                {
                    Name = "Rotary joint axis Material",
                    Material = new BoxedMaterial(Colors3D.RotaryJointMaterial)
                };

            ObjectMaterial _materialLinear =
                new ObjectMaterial(string.Empty)
                {
                    Name = "Linear joint axis Material",
                    Material = new BoxedMaterial(Colors3D.LinearJointMaterial)
                };

            private RenderJoint.JointAxis _jointAxis;
            private RenderMaterial _materialRenderRotary;
            private RenderMaterial _materialRenderLinear;

            public RenderJointAxis(JointAxis axis, I3DEngine engine)
                : base(axis, engine)
            {
                _jointAxis = axis;
                _materialRenderRotary = new RenderMaterial(engine.Device);
                _materialRenderLinear = new RenderMaterial(engine.Device);
            }

            public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
            {
                RenderDevice device = fp.Device;
                DeviceState inheritedStates2 = inheritedStates;
                // An optional per-target override takes the place of the plain joint material, and
                // its Validity states are kept out of the restore below.
                RenderParamsOverride po = fp.ParamOverride != null ? fp.ParamOverride(this) : null;
                if (po != null) inheritedStates2 |= po.Validity;
                // Restores every device state that neither the parent chain nor the override owns,
                // so settings left by earlier targets don't carry over.
                device.RestoreStatesExcept(inheritedStates2);

                // Constrain states for children rendering
                DeviceState inheritedStates3 = inheritedStates;
                if (po != null)
                {
                    inheritedStates3 |= po.Validity;
                    // The override still receives the material matching the joint type, and its
                    // InheritByChildren decides which of its states the axis children keep.
                    po.Apply(device, _jointAxis.Joint.Type == Model.Joint.JointType.Rotary ? _materialRenderRotary : _materialRenderLinear);
                    inheritedStates |= po.InheritByChildren;
                }
                else
                {
                    if (_jointAxis.Joint.Type == Model.Joint.JointType.Rotary)
                        _materialRenderRotary.Set();
                    else
                        _materialRenderLinear.Set();

                    // With Material marked as inherited, the base axis rendering and its children
                    // don't restore it, so the joint colour stays applied.
                    inheritedStates |= DeviceState.Material;
                }

                return base.Render(fp, ref matLocalToWorld, inheritedStates);
            }

            public override void BuildRenderObjects()
            {
                // Both materials are built whatever the current joint type is, so Render can
                // switch between them without a rebuild.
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

        /// <summary>
        /// Derived XYZ type with custom arrow size calculation
        /// </summary>
        private class JointXYZ : XYZ
        {
            private Model.Joint _joint;

            public JointXYZ(Model.Joint j)
            {
                // The same Lighting and Material flags are set on the data object here and on its
                // render target in CreateRenderTarget.
                this.CustomState = (long)DeviceState.Lighting | (long)DeviceState.Material;
                _joint = j;
                UpdateArrows();
            }

            /// <summary>
            /// Create derived instance of render-target that takes custom size calc
            /// </summary>
            public override IRenderTarget CreateRenderTarget(I3DEngine engine)
            {
                IRenderTarget rt = base.CreateRenderTarget(engine);
                rt.CustomState = (long)DeviceState.Lighting | (long)DeviceState.Material;
                return rt;
            }

            public void UpdateArrows()
            {
                Matrix mat = _joint.MatLocalToWorld;
                base.UpdateArrows(ref mat);
            }

            /// <summary>
            /// Calculated size of axis that will be independent on bounding volume.
            /// </summary>
            protected override float CalcArrowSize(IFrameParameters fp)
            {
                ICameraParameters cp = fp.CameraParameters;
                // The largest scene dimension is converted to pixels and capped by the smaller
                // view side, then divided by 16 with a floor of 30 pixels, and converted back to
                // world units. E.g. scene volume (200,50,10), scale 0.5, view 800x600:
                // 200/0.5=400, min(400,600)=400, 400/16=25, raised to 30, times 0.5 gives 15.
                return (float)Math.Max(Math.Min(
                    Math.Max(Math.Max(cp.SceneVolume.X, cp.SceneVolume.Y), cp.SceneVolume.Z) / cp.PixelToWorldScale,
                    Math.Min(cp.ViewSize.Width, cp.ViewSize.Height))/16, 
                    30f) * cp.PixelToWorldScale;
            }
        }
    }
}
