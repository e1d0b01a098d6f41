/*
 * Models a three-legged parallel robot as a tree of joints. Base carries three active joints. Each
 * active joint carries a passive joint, which carries a left and a right rod joint, and each left
 * rod carries an effector-end joint; Effector hangs off Effector1. SetJoints takes world-space
 * points and directions, builds every joint frame from them, then derives the effector triangle
 * radius, the rod length and the per-leg zero angles through CalcDeltaParams and
 * CalcSlaveAxisAngles. After that, a movement change on an active joint calls UpdateConstruct. The
 * UpdateConstructCore override solves a three-sphere intersection for the effector centre, turns
 * it into passive and rod angles offset by the stored zero angles, and shifts the registered
 * cardan shafts by the effector's displacement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Jalvador.Lib3D.Model.KinematicGroup;
using Jalvador.Lib3D.Properties;
using Jalvador.MathLib;
using Jalvador.SharedLibrary;
using Vector3 = SharpDX.Vector3;
using Matrix = SharpDX.Matrix;
using MathUtil = SharpDX.MathUtil;

namespace Jalvador.Lib3D.Model
{
  // ReSharper disable once InconsistentNaming
  public class Delta3AxisRobot : KinematicGroupBase
  {
    /// <summary>
    /// The kinematic tree of this group starts at Base, which both constructors create or require
    /// and parent the three active joints to.
    /// </summary>
    public override Joint Root
    {
      get
      {
        return Base;
      }
    }

    public Joint Base { get; private set; }
    /// <summary>
    /// Driven joints; only Active1..3 subscribe to MovementChanged, so only their movement triggers
    /// a recomputation of the other joints.
    /// </summary>
    public Joint Active1 { get; private set; }
    public Joint Active2 { get; private set; }
    public Joint Active3 { get; private set; }
    /// <summary>
    /// Child of the matching active joint; its movement is solved from the effector position rather
    /// than set by the user.
    /// </summary>
    public Joint Passive1 { get; private set; }
    public Joint Passive2 { get; private set; }
    public Joint Passive3 { get; private set; }
    /// <summary>
    /// Left rod joint of leg 1, parented to Passive1; its angle is the second-level solution and
    /// Passive1R receives the same value.
    /// </summary>
    public Joint Passive1L { get; private set; }
    public Joint Passive2L { get; private set; }
    public Joint Passive3L { get; private set; }
    public Joint Passive1R { get; private set; }
    public Joint Passive2R { get; private set; }
    public Joint Passive3R { get; private set; }
    /// <summary>
    /// End joint of leg 1, parented to Passive1L and driven to the negative of the left rod angle.
    /// </summary>
    public Joint Effector1 { get; private set; }
    public Joint Effector2 { get; private set; }
    public Joint Effector3 { get; private set; }
    /// <summary>
    /// Parented to Effector1; its movement cancels the leg 1 passive and active rotations.
    /// </summary>
    public Joint Effector { get; private set; }

    /// <summary>
    /// Radius of the circle inscribed in the effector triangle, set by CalcDeltaParams and used to
    /// offset each passive point in CalcSlaveAxisAngles.
    /// </summary>
    private float _effectorRadius;
    /// <summary>
    /// Distance from Passive1L to Effector1 at setup time; used as the sphere radius for all three
    /// legs.
    /// </summary>
    private float _linkLength;
    /// <summary>
    /// World-space triangle centre captured by CalcDeltaParams; UpdateCentralAxes measures the
    /// effector displacement from it.
    /// </summary>
    private Vector3 _effectorCenter;

    /// <summary>
    /// Cardan shafts whose targets follow the effector; AddCentralAxis and ClearCentralAxes
    /// maintain it.
    /// </summary>
    public IEnumerable<CardanShaft> CentralAxes
    {
      get
      {
        return _centralAxes;
      }
    }

    /// <summary>
    /// Per-leg first-level angles in degrees (X, Y, Z for legs 1, 2, 3) from CalcSlaveAxisAngles at
    /// the setup pose; subtracted from each solved angle so the setup pose maps to the zero
    /// movements.
    /// </summary>
    private Vector3 _zeroAngles1stLevel;
    /// <summary>
    /// Same as above for the rod tilt angles; both vectors are zero when the setup solution fails.
    /// </summary>
    private Vector3 _zeroAngles2ndLevel;

    private readonly List<CardanShaft> _centralAxes = new List<CardanShaft>();


    /// <summary>
    /// Adopts an existing set of joints: each argument is null-checked, parented in the same tree
    /// as the other constructor, and then the geometry parameters and zero angles are derived from
    /// the joints' current frames.
    /// </summary>
    public Delta3AxisRobot(string name,
                           Joint @base,
                           Joint active1,
                           Joint active2,
                           Joint active3,
                           Joint passive1,
                           Joint passive2,
                           Joint passive3,
                           Joint passive1L,
                           Joint passive2L,
                           Joint passive3L,
                           Joint passive1R,
                           Joint passive2R,
                           Joint passive3R,
                           Joint effector1,
                           Joint effector2,
                           Joint effector3,
                           Joint effector)
    {
      Name = name;

      // The group is registered on Base only; InitJoint receives the parent for every other joint.
      Base = @base ?? throw new ArgumentNullException("base");
      Base.KinematicGroup = this;

      Active1 = active1 ?? throw new ArgumentNullException("active1");
      // Subscribe before InitJoint so that movements applied during initialisation already reach
      // the handler.
      Active1.MovementChanged += Active_MovementChanged;
      InitJoint(Active1, Base, false);

      Active2 = active2 ?? throw new ArgumentNullException("active2");
      Active2.MovementChanged += Active_MovementChanged;
      InitJoint(Active2, Base, false);

      Active3 = active3 ?? throw new ArgumentNullException("active3");
      Active3.MovementChanged += Active_MovementChanged;
      InitJoint(Active3, Base, false);

      Passive1 = passive1 ?? throw new ArgumentNullException("passive1");
      InitJoint(Passive1, Active1, true);

      Passive2 = passive2 ?? throw new ArgumentNullException("passive2");
      InitJoint(Passive2, Active2, true);

      Passive3 = passive3 ?? throw new ArgumentNullException("passive3");
      InitJoint(Passive3, Active3, true);

      Passive1L = passive1L ?? throw new ArgumentNullException("passive1L");
      InitJoint(Passive1L, Passive1, true);

      Passive2L = passive2L ?? throw new ArgumentNullException("passive2L");
      InitJoint(Passive2L, Passive2, true);

      Passive3L = passive3L ?? throw new ArgumentNullException("passive3L");
      InitJoint(Passive3L, Passive3, true);

      Passive1R = passive1R ?? throw new ArgumentNullException("passive1R");
      InitJoint(Passive1R, Passive1, true);

      Passive2R = passive2R ?? throw new ArgumentNullException("passive2R");
      InitJoint(Passive2R, Passive2, true);

      Passive3R = passive3R ?? throw new ArgumentNullException("passive3R");
      InitJoint(Passive3R, Passive3, true);

      Effector1 = effector1 ?? throw new ArgumentNullException("effector1");
      InitJoint(Effector1, Passive1L, true);

      Effector2 = effector2 ?? throw new ArgumentNullException("effector2");
      InitJoint(Effector2, Passive2L, true);

      Effector3 = effector3 ?? throw new ArgumentNullException("effector3");
      InitJoint(Effector3, Passive3L, true);

      Effector = effector ?? throw new ArgumentNullException("effector");
      InitJoint(Effector, Effector1, true);

      // Forced, because the joints already carry geometry and the stored radius and length must
      // match it.
      CalcDeltaParams(true);

      Vector3 effectorCenter;
      // The solved effector centre is not needed here; if the solve fails, both zero-angle vectors
      // become Vector3.Zero.
      CalcSlaveAxisAngles(out _zeroAngles1stLevel, out _zeroAngles2ndLevel, out effectorCenter);
    }

    /// <summary>
    /// Copies name, derived parameters, zero angles and every joint's state into another robot of
    /// the same shape; the central axis list is not copied.
    /// </summary>
    public void CopyTo(Delta3AxisRobot target)
    {
      // The helper is created for the target and disposed when the block ends, so all seventeen
      // joint copies happen inside one scope.
      using (new LockPassiveJointUpdateHelper(target))
      {
        target.Name = Name;
        // The fields are written before the joints so the target's geometry parameters and zero
        // angles match the copied frames.
        target._effectorRadius = _effectorRadius;
        target._effectorCenter = _effectorCenter;
        target._linkLength = _linkLength;
        target._zeroAngles1stLevel = _zeroAngles1stLevel;
        target._zeroAngles2ndLevel = _zeroAngles2ndLevel;
        CopyTo(Base, target.Base);
        CopyTo(Active1, target.Active1);
        CopyTo(Active2, target.Active2);
        CopyTo(Active3, target.Active3);
        CopyTo(Passive1, target.Passive1);
        CopyTo(Passive2, target.Passive2);
        CopyTo(Passive3, target.Passive3);
        CopyTo(Passive1L, target.Passive1L);
        CopyTo(Passive2L, target.Passive2L);
        CopyTo(Passive3L, target.Passive3L);
        CopyTo(Passive1R, target.Passive1R);
        CopyTo(Passive2R, target.Passive2R);
        CopyTo(Passive3R, target.Passive3R);
        CopyTo(Effector1, target.Effector1);
        CopyTo(Effector2, target.Effector2);
        CopyTo(Effector3, target.Effector3);
        CopyTo(Effector, target.Effector);
      }
    }

    /// <summary>
    /// Renames the group and, by default, every joint with a fixed suffix; for example "R1" gives
    /// "R1_Base", "R1_Active1" and "R1_Passive3L".
    /// </summary>
    public void SetName(string name, bool updateAxisNames = true)
    {
      Name = name;
      // With false only the group name changes and the joint names stay as they are.
      if (updateAxisNames)
      {
        Base.Name = name + "_Base";
        Active1.Name = name + "_Active1";
        Active2.Name = name + "_Active2";
        Active3.Name = name + "_Active3";
        Passive1.Name = name + "_Passive1";
        Passive2.Name = name + "_Passive2";
        Passive3.Name = name + "_Passive3";
        Passive1L.Name = name + "_Passive1L";
        Passive2L.Name = name + "_Passive2L";
        Passive3L.Name = name + "_Passive3L";
        Passive1R.Name = name + "_Passive1R";
        Passive2R.Name = name + "_Passive2R";
        Passive3R.Name = name + "_Passive3R";
        Effector1.Name = name + "_Effector1";
        Effector2.Name = name + "_Effector2";
        Effector3.Name = name + "_Effector3";
        Effector.Name = name + "_Effector";
      }
    }

    /// <summary>
    /// Builds a default joint tree with the given active joint type and no geometry;
    /// _effectorRadius, _linkLength and the zero angles stay zero until SetJoints or CopyTo fills
    /// them.
    /// </summary>
    public Delta3AxisRobot(string name, Joint.JointType activeJointType)
    {
      Name = name;

      // The constructor arguments differ by role: Base passes 360, 0, 0, the active joints 90,
      // -90, 0, and all passive joints 360, -360, 0.
      Base = new Joint(Joint.JointType.Rotary, 360.0f, 0.0f, 0.0f) { Name = name + "_Base" };
      Base.KinematicGroup = this;

      Active1 = new Joint(activeJointType, 90.0f, -90.0f, 0.0f) { Name = name + "_Active1" };
      Active1.MovementChanged += Active_MovementChanged;
      InitJoint(Active1, Base, false);

      Active2 = new Joint(activeJointType, 90.0f, -90.0f, 0.0f) { Name = name + "_Active2" };
      Active2.MovementChanged += Active_MovementChanged;
      InitJoint(Active2, Base, false);

      Active3 = new Joint(activeJointType, 90.0f, -90.0f, 0.0f) { Name = name + "_Active3" };
      Active3.MovementChanged += Active_MovementChanged;
      InitJoint(Active3, Base, false);

      // The passive joints here are always rotary, whatever type the active joints have.
      Passive1 = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive1" };
      InitJoint(Passive1, Active1, true);

      Passive2 = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive2" };
      InitJoint(Passive2, Active2, true);

      Passive3 = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive3" };
      InitJoint(Passive3, Active3, true);

      Passive1L = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive1L" };
      InitJoint(Passive1L, Passive1, true);

      Passive1R = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive1R" };
      InitJoint(Passive1R, Passive1, true);

      Passive2L = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive2L" };
      InitJoint(Passive2L, Passive2, true);

      Passive2R = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive2R" };
      InitJoint(Passive2R, Passive2, true);

      Passive3L = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive3L" };
      InitJoint(Passive3L, Passive3, true);

      Passive3R = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Passive3R" };
      InitJoint(Passive3R, Passive3, true);

      Effector1 = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Effector1" };
      InitJoint(Effector1, Passive1L, true);

      Effector2 = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Effector2" };
      InitJoint(Effector2, Passive2L, true);

      Effector3 = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Effector3" };
      InitJoint(Effector3, Passive3L, true);

      Effector = new Joint(Joint.JointType.Rotary, 360.0f, -360.0f, 0.0f) { Name = name + "_Effector" };
      // Effector hangs off Effector1 only; legs 2 and 3 reach the effector through their own
      // chains, which are not parented to it.
      InitJoint(Effector, Effector1, true);
    }

    /// <summary>
    /// Builds the whole robot from world-space data: three active axes (origin and direction), and
    /// for each leg the left and right rod origins and the effector-end origin. Invalid directions
    /// throw ArgumentException, passive lines that do not meet the base axis throw
    /// ApplicationException, and an unsupported active type throws before any joint is touched.
    /// With normalizeModel the active zero movements are chosen so the model's zero pose is
    /// symmetric.
    /// </summary>
    public void SetJoints(Joint.JointType activeAxisType,
                          Vector3 active1Org,
                          Vector3 active1Dir,
                          Vector3 active2Org,
                          Vector3 active2Dir,
                          Vector3 active3Org,
                          Vector3 active3Dir,
                          Vector3 passive1LOrg,
                          Vector3 passive1ROrg,
                          Vector3 passive1EOrg,
                          Vector3 passive2LOrg,
                          Vector3 passive2ROrg,
                          Vector3 passive2EOrg,
                          Vector3 passive3LOrg,
                          Vector3 passive3ROrg,
                          Vector3 passive3EOrg,
                          bool normalizeModel)
    {
      Vector3 zero = Vector3.Zero;

      // Checked only in Debug builds.
      System.Diagnostics.Debug.Assert(_cos120 < 0);

      // Directions are normalised, so a near-zero vector (each component within 0.0001) has no
      // direction and is rejected.
      if (Vector3Extensions.WithinEpsilon(ref active1Dir, ref zero, 0.0001f))
      {
        throw new ArgumentException("Zero vector provided for active axis 1 orientation of Delta robot", "active1Dir");
      }
      active1Dir.Normalize();

      if (Vector3Extensions.WithinEpsilon(ref active2Dir, ref zero, 0.0001f))
      {
        throw new ArgumentException("Zero vector provided for active axis 2 orientation of Delta robot", "active2Dir");
      }
      active2Dir.Normalize();

      if (Vector3Extensions.WithinEpsilon(ref active3Dir, ref zero, 0.0001f))
      {
        throw new ArgumentException("Zero vector provided for active axis 3 orientation of Delta robot", "active3Dir");
      }
      active3Dir.Normalize();

      // The passive axis of a leg is the line through its left and right rod origins, anchored at
      // their midpoint; identical origins give no axis and are rejected.
      Vector3 passive1Dir = passive1LOrg - passive1ROrg;
      Vector3 passive1Pnt = (passive1LOrg + passive1ROrg) / 2.0f;
      if (Vector3Extensions.WithinEpsilon(ref passive1Dir, ref zero, 0.0001f))
      {
        throw new ArgumentException("Zero distance between passive 1 left and right origins", "passive1ROrg");
      }
      passive1Dir.Normalize();

      Vector3 passive2Dir = passive2LOrg - passive2ROrg;
      Vector3 passive2Pnt = (passive2LOrg + passive2ROrg) / 2.0f;
      if (Vector3Extensions.WithinEpsilon(ref passive2Dir, ref zero, 0.0001f))
      {
        throw new ArgumentException("Zero distance between passive 2 left and right origins", "passive2ROrg");
      }
      passive2Dir.Normalize();

      Vector3 passive3Dir = passive3LOrg - passive3ROrg;
      Vector3 passive3Pnt = (passive3LOrg + passive3ROrg) / 2.0f;
      if (Vector3Extensions.WithinEpsilon(ref passive3Dir, ref zero, 0.0001f))
      {
        throw new ArgumentException("Zero distance between passive 3 left and right origins", "passive3ROrg");
      }
      passive3Dir.Normalize();

      Vector3 axisBase;
      Vector3 axisOrg;
      bool parallelDir;

      // Two things depend on the actuator type: the base point and direction of the central robot
      // axis, and, later, how the active frames and zero movements are built.
      if (activeAxisType == Joint.JointType.Rotary)
      {
        parallelDir = false;

        // Find points with minimum distance between each active axis
        Vector3 orgA12A;
        // For each pair of active axes, IntersectTwoVectors returns a point on each of the two
        // lines.
        Vector3 orgA12B;
        Vector3Extensions.IntersectTwoVectors(ref active1Org, ref active1Dir, ref active2Org, ref active2Dir, out orgA12A, out orgA12B);

        Vector3 orgA13A;
        Vector3 orgA13B;
        Vector3Extensions.IntersectTwoVectors(ref active1Org, ref active1Dir, ref active3Org, ref active3Dir, out orgA13A, out orgA13B);

        Vector3 orgA23A;
        Vector3 orgA23B;
        Vector3Extensions.IntersectTwoVectors(ref active2Org, ref active2Dir, ref active3Org, ref active3Dir, out orgA23A, out orgA23B);

        // Default origin is at gravicenter of these points
        axisBase = (orgA12A + orgA12B + orgA23A + orgA23B + orgA13B + orgA13A) / 6.0f;

        // The central axis is normal to the plane spanned by the first two active directions; its
        // sign is fixed below.
        axisOrg = Vector3.Cross(active2Dir, active1Dir);
      }
      else if (activeAxisType == Joint.JointType.Linear)
      {
        // True only when all three directions match within 0.0001; opposite directions count as
        // not parallel.
        parallelDir = Vector3Extensions.WithinEpsilon(ref active1Dir, ref active2Dir, 0.0001f) &&
                      Vector3Extensions.WithinEpsilon(ref active2Dir, ref active3Dir, 0.0001f) &&
                      Vector3Extensions.WithinEpsilon(ref active1Dir, ref active3Dir, 0.0001f);

        // Default origin will be at average passive point spinal cut
        axisBase = (passive1Pnt + passive2Pnt + passive3Pnt) / 3.0f;

        // The sum of the three actuator directions; for parallel directions this is three times
        // the common direction.
        axisOrg = active1Dir + active2Dir + active3Dir;
      }
      else
      {
        throw new ArgumentException(string.Format(Localizable.StrUnsupportedActiveAxisType_0_ForDeltaRobot, activeAxisType), "activeAxisType");
      }

      // Sum of the vectors from each effector-end point to its left rod origin; used only for its
      // direction.
      Vector3 sum = (passive1LOrg - passive1EOrg) + (passive2LOrg - passive2EOrg) + (passive3LOrg - passive3EOrg);

      float dotProduct;
      Vector3.Dot(ref axisOrg, ref sum, out dotProduct);
      // Flips the central axis so it points the same way as that sum, giving both actuator types
      // the same axis orientation.
      if (dotProduct < 0.0f)
      {
        axisOrg = -axisOrg;
      }
      axisOrg.Normalize();

      /////////////////////////////////////////

      Vector3 passive1TwinCutUp;
      Vector3 passive1PivotPoint0;
      // Each passive line must meet the central axis. The second out point is the leg's pivot on
      // the passive line, later used for the linear actuator frames.
      bool intersected = Vector3Extensions.IntersectTwoVectors(ref axisBase,
                                                               ref axisOrg,
                                                               ref passive1Pnt,
                                                               ref passive1Dir,
                                                               out passive1TwinCutUp,
                                                               out passive1PivotPoint0);
      if (!intersected)
      {
        throw new ApplicationException("Passive joint 1 not oriented properly against robot base axis");
      }

      Vector3 passive2TwinCutUp;
      Vector3 passive2PivotPoint0;
      intersected = Vector3Extensions.IntersectTwoVectors(ref axisBase,
                                                          ref axisOrg,
                                                          ref passive2Pnt,
                                                          ref passive2Dir,
                                                          out passive2TwinCutUp,
                                                          out passive2PivotPoint0);
      if (!intersected)
      {
        throw new ApplicationException("Passive joint 2 not oriented properly against robot base axis");
      }

      Vector3 passive3TwinCutUp;
      Vector3 passive3PivotPoint0;
      intersected = Vector3Extensions.IntersectTwoVectors(ref axisBase,
                                                          ref axisOrg,
                                                          ref passive3Pnt,
                                                          ref passive3Dir,
                                                          out passive3TwinCutUp,
                                                          out passive3PivotPoint0);
      if (!intersected)
      {
        throw new ApplicationException("Passive joint 3 not oriented properly against robot base axis");
      }

      // The cosine between each active and passive direction, in [-1, 1] because both are unit
      // vectors. It scales the active rotation before it is added to the passive angle, so a
      // reversed passive axis (cosine -1) flips the sign.
      float signCos1;
      Vector3.Dot(ref active1Dir, ref passive1Dir, out signCos1);
      float signCos2;
      Vector3.Dot(ref active2Dir, ref passive2Dir, out signCos2);
      float signCos3;
      Vector3.Dot(ref active3Dir, ref passive3Dir, out signCos3);

      // Correct axis shifts
      using (new LockPassiveJointUpdateHelper(this))
      {
        Active1.Type = activeAxisType;
        Active2.Type = activeAxisType;
        Active3.Type = activeAxisType;

        if (activeAxisType == Joint.JointType.Rotary)
        {
          // A new definition where both active1 axes comes from singular point of manipulator pose
          Vector3 rotationCenter0;
          Vector3 active1Origin;
          // The second out point is taken as the active joint origin on its own axis, and the
          // first as the matching point on the central axis.
          intersected = Vector3Extensions.IntersectTwoVectors(ref axisBase,
                                                              ref axisOrg,
                                                              ref active1Org,
                                                              ref active1Dir,
                                                              out rotationCenter0,
                                                              out active1Origin);
          if (!intersected)
          {
            throw new ArgumentException("Failed to construct origin point for active 1 axis of Delta robot", "active1Dir");
          }

          Vector3 rotationCenter1;
          Vector3 active2Origin;
          intersected = Vector3Extensions.IntersectTwoVectors(ref axisBase,
                                                              ref axisOrg,
                                                              ref active2Org,
                                                              ref active2Dir,
                                                              out rotationCenter1,
                                                              out active2Origin);
          if (!intersected)
          {
            throw new ArgumentException("Failed to construct origin point for active 2 axis of Delta robot", "active2Dir");
          }

          Vector3 rotationCenter2;
          Vector3 active3Origin;
          intersected = Vector3Extensions.IntersectTwoVectors(ref axisBase,
                                                              ref axisOrg,
                                                              ref active3Org,
                                                              ref active3Dir,
                                                              out rotationCenter2,
                                                              out active3Origin);
          if (!intersected)
          {
            throw new ArgumentException("Failed to construct origin point for active 3 axis of Delta robot", "active3Dir");
          }

          // The base frame sits on the central axis, with the direction from the central axis to
          // the active 1 origin as its third argument.
          Base.SetWorldToLocal(axisBase, axisOrg, active1Origin - rotationCenter0);

          Active1.SetWorldToLocal(active1Origin, active1Dir, axisOrg);
          Active2.SetWorldToLocal(active2Origin, active2Dir, axisOrg);
          Active3.SetWorldToLocal(active3Origin, active3Dir, axisOrg);
          // The zero movement puts each rod hinge at 90 degrees to the central axis. For example,
          // a hinge direction 60 degrees from the axis with signCos 1 gives 60 - 90 = -30; a hinge
          // already perpendicular gives 0.
          if (normalizeModel)
          {
            // BasePoint is read after SetWorldToLocal so the hinge direction runs from the rebuilt
            // active origin to the passive midpoint.
            Vector3 hinge1Dir = passive1Pnt - Active1.BasePoint;
            hinge1Dir.Normalize();
            float hinge1AxisCos;
            Vector3.Dot(ref axisOrg, ref hinge1Dir, out hinge1AxisCos);
            // The clamp keeps rounding from pushing the cosine past 1 or -1, which would make
            // Math.Acos return NaN.
            hinge1AxisCos = BasicFunctions.Clamp(hinge1AxisCos, -1.0f, 1.0f);
            Active1.ZeroMovement = signCos1 * (MathUtil.RadiansToDegrees((float)Math.Acos(hinge1AxisCos)) - 90.0f);
            Active1.MoveTo(0.0f, true);

            Vector3 hinge2Dir = passive2Pnt - Active2.BasePoint;
            hinge2Dir.Normalize();
            float hinge2AxisCos;
            Vector3.Dot(ref axisOrg, ref hinge2Dir, out hinge2AxisCos);
            hinge2AxisCos = BasicFunctions.Clamp(hinge2AxisCos, -1.0f, 1.0f);
            Active2.ZeroMovement = signCos2 * (MathUtil.RadiansToDegrees((float)Math.Acos(hinge2AxisCos)) - 90.0f);
            Active2.MoveTo(0.0f, true);

            Vector3 hinge3Dir = passive3Pnt - Active3.BasePoint;
            hinge3Dir.Normalize();
            float hinge3AxisCos;
            Vector3.Dot(ref axisOrg, ref hinge3Dir, out hinge3AxisCos);
            hinge3AxisCos = BasicFunctions.Clamp(hinge3AxisCos, -1.0f, 1.0f);
            Active3.ZeroMovement = signCos3 * (MathUtil.RadiansToDegrees((float)Math.Acos(hinge3AxisCos)) - 90.0f);
            Active3.MoveTo(0.0f, true);
          }
          else
          {
            // Without normalisation, the input pose itself becomes the zero pose.
            Active1.ZeroMovement = 0.0f;
            Active1.MoveTo(0.0f, true);

            Active2.ZeroMovement = 0.0f;
            Active2.MoveTo(0.0f, true);

            Active3.ZeroMovement = 0.0f;
            Active3.MoveTo(0.0f, true);
          }
        }
        else if (activeAxisType == Joint.JointType.Linear)
        {
          // For linear actuators, each active frame sits at that leg's passive pivot on the
          // central axis construction, and its third vector is tangent to the circle around the
          // central axis.
          Base.SetWorldToLocal(axisBase, axisOrg, passive1PivotPoint0 - axisBase);

          Active1.SetWorldToLocal(passive1PivotPoint0, active1Dir, Vector3.Cross(axisOrg, passive1PivotPoint0 - axisBase));
          Active2.SetWorldToLocal(passive2PivotPoint0, active2Dir, Vector3.Cross(axisOrg, passive2PivotPoint0 - axisBase));
          Active3.SetWorldToLocal(passive3PivotPoint0, active3Dir, Vector3.Cross(axisOrg, passive3PivotPoint0 - axisBase));

          float zeroMovement1 = 0.0f;
          float zeroMovement2 = 0.0f;
          float zeroMovement3 = 0.0f;
          if (normalizeModel)
          {
            // Only when all actuators slide the same way can they be leveled by their offsets
            // along that direction. For example, projections 100, 120 and 110 give zero movements
            // 20, 0 and 10, so every leg lines up with the farthest one.
            if (parallelDir)
            {
              float proj1 = Vector3.Dot(active1Dir, passive1PivotPoint0 - axisBase);
              float proj2 = Vector3.Dot(active2Dir, passive2PivotPoint0 - axisBase);
              float proj3 = Vector3.Dot(active3Dir, passive3PivotPoint0 - axisBase);

              float maxProj = Math.Max(proj1, Math.Max(proj2, proj3));
              zeroMovement1 = maxProj - proj1;
              zeroMovement2 = maxProj - proj2;
              zeroMovement3 = maxProj - proj3;
            }
            else
            {
              // Non-parallel linear actuators keep their input positions as zero.
              zeroMovement1 = zeroMovement2 = zeroMovement3 = 0.0f;
            }
          }

          // The zero movement is stored first, then MoveTo(0, true) reapplies it so the frame
          // reflects the new zero before the passive joints are placed.
          Active1.ZeroMovement = zeroMovement1;
          Active1.MoveTo(0.0f, true);

          Active2.ZeroMovement = zeroMovement2;
          Active2.MoveTo(0.0f, true);

          Active3.ZeroMovement = zeroMovement3;
          Active3.MoveTo(0.0f, true);
        }
      }

      // The passive joints are set up after the active moves and outside the using block, each on
      // its leg's midpoint and rod-pair axis.
      Passive1.SetWorldToLocal(passive1Pnt, passive1Dir, axisOrg);
      Passive2.SetWorldToLocal(passive2Pnt, passive2Dir, axisOrg);
      Passive3.SetWorldToLocal(passive3Pnt, passive3Dir, axisOrg);

      // The rod direction runs from the left origin to the effector-end origin; crossing it with
      // the passive axis gives a vector normal to the rod plane, shared by both rods and the end
      // joint of that leg.
      Vector3 hingeOrientation1 = passive1EOrg - passive1LOrg;
      hingeOrientation1.Normalize();

      Vector3 cutUp1;
      Vector3.Cross(ref hingeOrientation1, ref passive1Dir, out cutUp1);

      // Left and right rods get the same orientation and differ only in origin, which keeps each
      // pair parallel.
      Passive1L.SetWorldToLocal(passive1LOrg, cutUp1, passive1Dir);
      Passive1R.SetWorldToLocal(passive1ROrg, cutUp1, passive1Dir);

      Vector3 hingeOrientation2 = passive2EOrg - passive2LOrg;
      hingeOrientation2.Normalize();

      Vector3 cutUp2;
      Vector3.Cross(ref hingeOrientation2, ref passive2Dir, out cutUp2);

      Passive2L.SetWorldToLocal(passive2LOrg, cutUp2, passive2Dir);
      Passive2R.SetWorldToLocal(passive2ROrg, cutUp2, passive2Dir);

      Vector3 hingeOrientation3 = passive3EOrg - passive3LOrg;
      hingeOrientation3.Normalize();

      Vector3 cutUp3;
      Vector3.Cross(ref hingeOrientation3, ref passive3Dir, out cutUp3);

      Passive3L.SetWorldToLocal(passive3LOrg, cutUp3, passive3Dir);
      Passive3R.SetWorldToLocal(passive3ROrg, cutUp3, passive3Dir);

      Effector1.SetWorldToLocal(passive1EOrg, cutUp1, passive1Dir);
      Effector2.SetWorldToLocal(passive2EOrg, cutUp2, passive2Dir);
      Effector3.SetWorldToLocal(passive3EOrg, cutUp3, passive3Dir);

      // The common effector sits at E1 shifted by half of leg 1's left-to-right offset, oriented
      // on the leg 1 passive axis and the central axis.
      Effector.SetWorldToLocal(passive1EOrg + (passive1ROrg - passive1LOrg) / 2.0f, passive1Dir, axisOrg);

      // Parameters are recomputed from the rebuilt frames, then the zero angles are taken at this
      // pose.
      CalcDeltaParams(true);

      Vector3 effectorCenter;
      // Passive zero movements are written only when the pose solves; otherwise the zero-angle
      // fields are zero and the passive joints keep their previous zero movements.
      if (CalcSlaveAxisAngles(out _zeroAngles1stLevel, out _zeroAngles2ndLevel, out effectorCenter))
      {
        // E1 in the Passive1 local frame; its angle in the local XY plane is what the joint shows
        // at movement 0.
        Vector3 org1 = Vector3.TransformCoordinate(passive1EOrg, Passive1.MatWorldToLocal);
        // The zero movement is the solved angle minus the local angle, minus the active rotation
        // scaled by signCos. UpdateConstructCore subtracts the same terms at run time, so at the
        // setup pose the passive movement is 0.
        Passive1.ZeroMovement = _zeroAngles1stLevel.X -
                                MathUtil.RadiansToDegrees((float)Math.Atan2(org1.Y, org1.X)) -
                                (Active1.Type == Joint.JointType.Rotary ? signCos1 * Active1.ZeroMovement : 0.0f);
        Passive1.MoveTo(0.0f, true);

        Vector3 org2 = Vector3.TransformCoordinate(passive2EOrg, Passive2.MatWorldToLocal);
        Passive2.ZeroMovement = _zeroAngles1stLevel.Y -
                                MathUtil.RadiansToDegrees((float)Math.Atan2(org2.Y, org2.X)) -
                                (Active2.Type == Joint.JointType.Rotary ? signCos2 * Active2.ZeroMovement : 0.0f);
        Passive2.MoveTo(0.0f, true);

        Vector3 org3 = Vector3.TransformCoordinate(passive3EOrg, Passive3.MatWorldToLocal);
        Passive3.ZeroMovement = _zeroAngles1stLevel.Z -
                                MathUtil.RadiansToDegrees((float)Math.Atan2(org3.Y, org3.X)) -
                                (Active3.Type == Joint.JointType.Rotary ? signCos3 * Active3.ZeroMovement : 0.0f);
        Passive3.MoveTo(0.0f, true);

        // The angle between the rod direction and the passive axis, reduced by 90 degrees and
        // added to the second-level zero angle. A rod perpendicular to the axis therefore
        // contributes nothing.
        float cutUpCos1;
        Vector3.Dot(ref hingeOrientation1, ref passive1Dir, out cutUpCos1);
        cutUpCos1 = BasicFunctions.Clamp(cutUpCos1, -1.0f, 1.0f);

        Passive1L.ZeroMovement = _zeroAngles2ndLevel.X + MathUtil.RadiansToDegrees((float)Math.Acos(cutUpCos1)) - 90.0f;
        Passive1L.MoveTo(0.0f, true);
        // The right rod copies the left rod's zero movement, matching UpdateConstructCore, which
        // moves both to the same angle.
        Passive1R.ZeroMovement = Passive1L.ZeroMovement;
        Passive1R.MoveTo(0.0f, true);

        float cutUpCos2;
        Vector3.Dot(ref hingeOrientation2, ref passive2Dir, out cutUpCos2);
        cutUpCos2 = BasicFunctions.Clamp(cutUpCos2, -1.0f, 1.0f);

        Passive2L.ZeroMovement = _zeroAngles2ndLevel.Y + MathUtil.RadiansToDegrees((float)Math.Acos(cutUpCos2)) - 90.0f;
        Passive2L.MoveTo(0.0f, true);
        Passive2R.ZeroMovement = Passive2L.ZeroMovement;
        Passive2R.MoveTo(0.0f, true);

        float cutUpCos3;
        Vector3.Dot(ref hingeOrientation3, ref passive3Dir, out cutUpCos3);
        cutUpCos3 = BasicFunctions.Clamp(cutUpCos3, -1.0f, 1.0f);

        Passive3L.ZeroMovement = _zeroAngles2ndLevel.Z + MathUtil.RadiansToDegrees((float)Math.Acos(cutUpCos3)) - 90.0f;
        Passive3L.MoveTo(0.0f, true);
        Passive3R.ZeroMovement = Passive3L.ZeroMovement;
        Passive3R.MoveTo(0.0f, true);

        // Each end joint cancels its left rod's rotation, keeping the effector plate's orientation
        // independent of rod tilt.
        Effector1.ZeroMovement = -Passive1L.ZeroMovement;
        Effector1.MoveTo(0.0f, true);

        Effector2.ZeroMovement = -Passive2L.ZeroMovement;
        Effector2.MoveTo(0.0f, true);

        Effector3.ZeroMovement = -Passive3L.ZeroMovement;
        Effector3.MoveTo(0.0f, true);

        // Cancels both the passive and the active rotation of leg 1, the chain the effector hangs
        // from.
        Effector.ZeroMovement = -Passive1.ZeroMovement - (Active1.Type == Joint.JointType.Rotary ? signCos1 * Active1.ZeroMovement : 0.0f);
        Effector.MoveTo(0.0f, true);
      }
    }

    /// <summary>
    /// Brings an angle into [-360, 360] by whole turns; for example -450 becomes -90, and 720
    /// becomes 360 because the loop stops once the value is not above 360.
    /// </summary>
    private static float Limit360(float angle)
    {
      for (; angle < -360.0f; angle += 360.0f)
      {
      }
      for (; angle > 360.0f; angle -= 360.0f)
      {
      }
      return angle;
    }

    /// <summary>
    /// Recomputes every passive joint from the current active movements. The effector centre comes
    /// from CalcSlaveAxisAngles, and each joint moves to its solved angle minus the stored zero
    /// angle, so the setup pose reproduces the zero movements.
    /// </summary>
    protected override void UpdateConstructCore()
    {
      Vector3 slaveAngles1;
      Vector3 slaveAngles2;
      Vector3 effectorCenter;
      // When the three spheres do not meet, or the leg points are degenerate, the method returns
      // and no passive joint or cardan shaft moves.
      if (!CalcSlaveAxisAngles(out slaveAngles1, out slaveAngles2, out effectorCenter))
      {
        return;
      }

      // Correcting rotation: depending on sign of passive axis relative to active axis, different angle signs occurred.
      // A new definition where both active1 axes comes from singular point of manipulator pose
      float signCos1 = Vector3.Dot(Active1.Axis, Passive1.Axis);
      float signCos2 = Vector3.Dot(Active2.Axis, Passive2.Axis);
      float signCos3 = Vector3.Dot(Active3.Axis, Passive3.Axis);

      // The cosines are taken from the current joint axes. A rotary actuator's movement is removed
      // because the passive joint is a child of the active one and already turns with it; linear
      // actuators add no rotation.
      Passive1.MoveTo(Limit360(slaveAngles1.X - _zeroAngles1stLevel.X - (Active1.Type == Joint.JointType.Rotary ? signCos1 * Active1.Movement : 0.0f)));
      Passive2.MoveTo(Limit360(slaveAngles1.Y - _zeroAngles1stLevel.Y - (Active2.Type == Joint.JointType.Rotary ? signCos2 * Active2.Movement : 0.0f)));
      Passive3.MoveTo(Limit360(slaveAngles1.Z - _zeroAngles1stLevel.Z - (Active3.Type == Joint.JointType.Rotary ? signCos3 * Active3.Movement : 0.0f)));

      // Both rods of a leg move to the same tilt, keeping the pair parallel.
      Passive1L.MoveTo(Limit360(slaveAngles2.X - _zeroAngles2ndLevel.X));
      Passive2L.MoveTo(Limit360(slaveAngles2.Y - _zeroAngles2ndLevel.Y));
      Passive3L.MoveTo(Limit360(slaveAngles2.Z - _zeroAngles2ndLevel.Z));
      Passive1R.MoveTo(Limit360(slaveAngles2.X - _zeroAngles2ndLevel.X));
      Passive2R.MoveTo(Limit360(slaveAngles2.Y - _zeroAngles2ndLevel.Y));
      Passive3R.MoveTo(Limit360(slaveAngles2.Z - _zeroAngles2ndLevel.Z));

      // The end joints are set after the rods because they read the rods' new Movement values.
      Effector1.MoveTo(Limit360(-Passive1L.Movement));
      Effector2.MoveTo(Limit360(-Passive2L.Movement));
      Effector3.MoveTo(Limit360(-Passive3L.Movement));

      // Uses Passive1.Movement as just moved, so this must stay after the passive moves.
      Effector.MoveTo(Limit360(-Passive1.Movement - (Active1.Type == Joint.JointType.Rotary ? signCos1 * Active1.Movement : 0.0f)));

      // The solved centre is still in the base frame here; UpdateCentralAxes converts it.
      UpdateCentralAxes(ref effectorCenter);
    }

    /// <summary>
    /// Fires for any of the three active joints; the robot is recomputed as a whole, so the sender
    /// and movement are not needed.
    /// </summary>
    private void Active_MovementChanged(Joint sender, float movement)
    {
      UpdateConstruct();
    }

    /// <summary>
    /// Derives the effector radius and centre from the three end joints and the rod length from leg
    /// 1. Without force, it runs only while either value is zero.
    /// </summary>
    private void CalcDeltaParams(bool force)
    {
      if (force || _effectorRadius == 0.0f || _linkLength == 0.0f)
      {
        var e1Org = Effector1.BasePoint;
        var e2Org = Effector2.BasePoint;
        var e3Org = Effector3.BasePoint;

        // Each end point is paired with its leg's passive axis direction, and the lines are
        // intersected pairwise.
        var p1Dir = Passive1.Axis;
        var p2Dir = Passive2.Axis;
        var p3Dir = Passive3.Axis;

        Vector3 r12EminMin;
        Vector3 r12EminMax;
        bool intersect12 = Vector3Extensions.IntersectTwoVectors(ref e1Org, ref p1Dir, ref e2Org, ref p2Dir, out r12EminMin, out r12EminMax);
        Vector3 r13EminMin;
        Vector3 r13EminMax;
        bool intersect13 = Vector3Extensions.IntersectTwoVectors(ref e1Org, ref p1Dir, ref e3Org, ref p3Dir, out r13EminMin, out r13EminMax);
        Vector3 r23EminMin;
        Vector3 r23EminMax;
        bool intersect23 = Vector3Extensions.IntersectTwoVectors(ref e2Org, ref p2Dir, ref e3Org, ref p3Dir, out r23EminMin, out r23EminMax);

        // The corners are the midpoints of the closest-point pairs, which equal the exact
        // intersections when the lines meet.
        if (intersect12 && intersect13 && intersect23)
        {
          var rc12 = (r12EminMin + r12EminMax) / 2.0f;
          var rc23 = (r23EminMax + r23EminMin) / 2.0f;
          var rc13 = (r13EminMin + r13EminMax) / 2.0f;

          var distance0 = (rc12 - rc13).Length() + 
                          (rc12 - rc23).Length() + 
                          (rc13 - rc23).Length();

          // For an equilateral triangle, the perimeter divided by 6*sqrt(3) is the inscribed
          // circle radius; for example, sides of 10*sqrt(3) give a perimeter of 30*sqrt(3) and a
          // radius of 5.
          _effectorRadius = (float)(distance0 / (6.0 * Math.Sqrt(3)));

          _effectorCenter = (rc12 + rc23 + rc13) / 3.0f;
        }
        else
        {
          // If any pair fails, the raw end points serve as the triangle, and a warning is logged
          // saying the values are approximated.
          Logger.LogMessage(LogMessageType.Warning, 
                            Localizable.StrDeltaRobotEnd_effectorTriangleCenterAndRadiusAreApproximated_,
                            LogMessageSystemInfo.None);

          var distance0 = (e1Org - e2Org).Length() + 
                          (e1Org - e3Org).Length() + 
                          (e2Org - e3Org).Length();

          _effectorRadius = (float)(distance0 / (6.0 * Math.Sqrt(3)));

          _effectorCenter = (e1Org + e2Org + e3Org) / 3.0f;
        }

        // Only leg 1's rod is measured, and all three spheres in CalcSlaveAxisAngles use this
        // length.
        _linkLength = (Passive1L.BasePoint - Effector1.BasePoint).Length();
      }
    }


    /// <summary>
    /// Solves the effector position in the base frame as the intersection of three spheres of
    /// radius _linkLength. Each sphere is centred at the leg's passive point, carried through its
    /// active joint and offset inward by _effectorRadius. Returns per-leg passive angles, rod tilt
    /// angles and the centre, or false with all outputs zero when there is no solution.
    /// </summary>
    private bool CalcSlaveAxisAngles(out Vector3 first, out Vector3 second, out Vector3 effectorCenter)
    {
      // Despite the local's name, this is the base world-to-local matrix, so every point and
      // direction below ends up in base coordinates.
      var matRobotToWorld = Base.MatWorldToLocal;

      Matrix activ1, activ2, activ3;
      Active1.GetTransformation(out activ1);
      Active2.GetTransformation(out activ2);
      Active3.GetTransformation(out activ3);

      Vector3 p10;
      Vector3 p20;
      Vector3 p30;

      // The Up row of each passive joint's local-to-world matrix is a direction, so
      // TransformNormal is used and no translation is applied.
      p10 = Passive1.MatLocalToWorld.Up;
      Vector3.TransformNormal(ref p10, ref matRobotToWorld, out p10);
      p20 = Passive2.MatLocalToWorld.Up;
      Vector3.TransformNormal(ref p20, ref matRobotToWorld, out p20);
      p30 = Passive3.MatLocalToWorld.Up;
      Vector3.TransformNormal(ref p30, ref matRobotToWorld, out p30);
      
      Vector3 p1;
      p1 = Passive1.BasePoint;
      // The passive point is taken through the matrix GetTransformation returns for its active
      // joint, so the current actuator movement enters the solve.
      Vector3.TransformCoordinate(ref p1, ref activ1, out p1);
      Vector3.TransformCoordinate(ref p1, ref matRobotToWorld, out p1);

      Vector3 p2;
      p2 = Passive2.BasePoint;
      Vector3.TransformCoordinate(ref p2, ref activ2, out p2);
      Vector3.TransformCoordinate(ref p2, ref matRobotToWorld, out p2);

      Vector3 p3;
      p3 = Passive3.BasePoint;
      Vector3.TransformCoordinate(ref p3, ref activ3, out p3);
      Vector3.TransformCoordinate(ref p3, ref matRobotToWorld, out p3);

      // Moving each sphere centre by the effector radius lets one point stand in for the whole
      // effector plate.
      p1 += p10 * _effectorRadius;
      p2 += p20 * _effectorRadius;
      p3 += p30 * _effectorRadius;

      // Subtracting sphere 2 and sphere 3 from sphere 1 cancels the squared unknowns, leaving two
      // linear equations in x, y and z.
      double p1Sq = p1.LengthSquared();
      double p2Sq = p2.LengthSquared();
      double p3Sq = p3.LengthSquared();
      double lnk = _linkLength;

      double a1 = p1Sq - p2Sq;
      double a2 = p1Sq - p3Sq;

      double a = p1.X;
      double b = p2.X;
      double c = p3.X;

      double a12 = a - b;
      double a13 = a - c;

      double b1 = p1.Y;
      double b2 = p2.Y;
      double b3 = p3.Y;

      double b12 = b1 - b2;
      double b13 = b1 - b3;

      double z1 = p1.Z;
      double z2 = p2.Z;
      double z3 = p3.Z;

      double z12 = z1 - z2;
      double z13 = z1 - z3;

      // This is the 2D cross product of p1-p2 and p1-p3 in XY. It is zero when the three centres
      // project onto one line, and then x and y cannot be expressed in z.
      double y12 = (b12 * a13) - (b13 * a12);

      if (Math.Abs(y12) < 0.00000001)
      {
        effectorCenter = first = second = Vector3.Zero;
        return false;
      }

      // Solving the two linear equations gives x = gamma0*z + gamma1 and y = gamma2*z + gamma3.
      double gamma0 = ((z12 * b13) - (z13 * b12)) / y12;
      double gamma1 = ((a2 * b12) - (a1 * b13)) / (2 * y12);
      double gamma2 = ((z13 * a12) - (z12 * a13)) / y12;
      double gamma3 = ((a1 * a13) - (a2 * a12)) / (2 * y12);

      // Shifting by sphere 1's centre turns these into offsets from p1, ready to substitute into
      // sphere 1's equation.
      gamma1 = gamma1 - a;
      gamma3 = gamma3 - b1;

      // Substituting gives A*z^2 + 2*E*z + F = 0, with the coefficients defined here and below.
      double A = (gamma0 * gamma0) + (gamma2 * gamma2) + 1;
      if (Math.Abs(A) < 0.00000001)
      {
        effectorCenter = first = second = Vector3.Zero;
        return false;
      }

      double B = lnk;
      double E = (gamma0 * gamma1) + (gamma2 * gamma3) - z1;
      double F = (gamma1 * gamma1) + (gamma3 * gamma3) + (z1 * z1) - (B * B);

      // A negative discriminant means the spheres do not meet, so the arms cannot reach, and no
      // pose is produced.
      double discriminant = (E * E) - (A * F);
      if (discriminant < 0.0f)
      {
        effectorCenter = first = second = Vector3.Zero;
        return false;
      }

      // Of the two roots, the code takes -(E + root)/A, the smaller z, in the base frame.
      double root = Math.Sqrt(discriminant);

      // Final Z point
      double z0 = -(E + root) / A;
      // Final X point
      double x0 = (gamma0 * z0 + gamma1) + a;
      // Final Y point
      double y0 = (gamma2 * z0 + gamma3) + b1;

      // Leg 1's angle in its XZ plane from the sphere centre to the effector point, in degrees.
      float angle1 = MathUtil.RadiansToDegrees((float)Math.Atan2(a - x0, z0 - z1));
      // Legs 2 and 3 are handled by rotating both the effector point and the leg centre about base
      // Z by the fixed angle, forwards for leg 2 and backwards for leg 3, so leg 1's formula
      // applies unchanged.
      double x2 = _cos120 * x0 - _sin120 * y0;
      float angle2 = MathUtil.RadiansToDegrees((float)Math.Atan2(_cos120 * b - _sin120 * b2 - x2, z0 - z2));
      double x3 = _cos120 * x0 + _sin120 * y0;
      float angle3 = MathUtil.RadiansToDegrees((float)Math.Atan2(_cos120 * c + _sin120 * b3 - x3, z0 - z3));

      // X, Y and Z hold legs 1, 2 and 3, matching the layout of _zeroAngles1stLevel.
      first = new Vector3(angle1, angle2, angle3);

      // The rod tilt out of that plane is the asin of the sideways offset over the rod length. The
      // clamp keeps rounding from producing NaN when the offset equals the length.
      float cutupX1 = MathUtil.RadiansToDegrees((float)Math.Asin(BasicFunctions.Clamp((b1 - y0) / B, -1.0, 1.0)));
      // Leg 2's sideways offset uses the effector point's y after the same rotation used for its
      // angle.
      double z2cos = _sin120 * x0 + _cos120 * y0;
      float cutupX2 = MathUtil.RadiansToDegrees((float)Math.Asin(BasicFunctions.Clamp((_sin120 * b + _cos120 * b2 - z2cos) / B, -1.0, 1.0)));
      double z3cos = -_sin120 * x0 + _cos120 * y0;
      float cutupX3 = MathUtil.RadiansToDegrees((float)Math.Asin(BasicFunctions.Clamp((-_sin120 * c + _cos120 * b3 - z3cos) / B, -1.0, 1.0)));

      // These use the same X, Y, Z leg layout as _zeroAngles2ndLevel.
      second = new Vector3(cutupX1, cutupX2, cutupX3);
      effectorCenter = new Vector3((float)x0, (float)y0, (float)z0);

      return true;
    }

    /// <summary>
    /// Moves every registered cardan shaft target by the effector's displacement from the centre
    /// stored at setup. Because the argument is passed by ref, the caller's effector centre is also
    /// turned into world coordinates, but only when the list is not empty.
    /// </summary>
    private void UpdateCentralAxes(ref Vector3 effectorCenter)
    {
      if (_centralAxes.Count > 0)
      {
        effectorCenter = Vector3.TransformCoordinate(effectorCenter, Base.MatLocalToWorld);
        // Offset from the world centre captured by CalcDeltaParams; it is zero at the setup pose.
        var offset = effectorCenter - _effectorCenter;

        foreach (var cardan in _centralAxes)
        {
          // Each target starts from the shaft's own Hinge4 position and X axis; only the position
          // is shifted, and the direction is kept.
          var pos = cardan.Hinge4.BasePoint;
          var axis = cardan.Hinge4.AxisX;

          pos += offset;

          // Both target values are set inside one using block created for that shaft.
          using (new LockPassiveJointUpdateHelper(cardan))
          {
            cardan.TargetPos = pos;
            cardan.TargetDir = axis;
          }
        }
      }
    }

    /// <summary>
    /// Detaches every shaft by clearing its Reference before emptying the list.
    /// </summary>
    public void ClearCentralAxes()
    {
      if (_centralAxes.Count > 0)
      {
        foreach (var cardan in _centralAxes)
        {
          cardan.Reference = null;
        }
        // After this, UpdateCentralAxes has nothing to move and leaves the effector centre in base
        // coordinates.
        _centralAxes.Clear();
      }
    }

    /// <summary>
    /// Registers a shaft to follow the effector. A shaft already in the list (by Contains) is
    /// ignored, so its Reference is not reassigned.
    /// </summary>
    public void AddCentralAxis(CardanShaft kgCardan)
    {
      if (!_centralAxes.Contains(kgCardan))
      {
        // Reference is set to Base, the same joint ClearCentralAxes later replaces with null.
        _centralAxes.Add(kgCardan);

        // Cardan has to be controlled by the robot
        kgCardan.Reference = Base;
      }
    }

    /// <summary>
    /// Cosine and sine of 2.0943951023931953 radians, the rotation that maps leg 1's formulas onto
    /// legs 2 and 3 in CalcSlaveAxisAngles; SetJoints asserts the cosine is negative.
    /// </summary>
    private static double _cos120 = Math.Cos(2.0943951023931953);
    private static double _sin120 = Math.Sin(2.0943951023931953);
  }
}
