/*
 * Models a rotary or linear joint as a node whose scalar movement, clamped to a minimum and
 * maximum and shifted by a zero offset, becomes its MatMovement: a rotation about local Z in
 * degrees or a translation along local Z. Changing limits, offset, type or frozen state re-applies
 * the current movement through MoveTo, which raises MovementChanged. Static helpers build the
 * joint's frame from a base point and Z and X axes, and walk a hierarchy to collect joints.
 */
using SharpDX;

using System;

using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.Lib3D;

namespace Jalvador.Lib3D.Model {
  public class Joint : Node, IEditableSpatialObject {

    /// <summary>
    /// Prismatic, Revolute and R are aliases, so they compare equal to Linear or Rotary.
    /// </summary>
    public enum JointType { Rotary, Linear, Prismatic = Linear, Revolute = Rotary, R = Rotary }

    float _movement;
    public delegate void MovementChangedHandler(Joint sender, float movement);
    public event MovementChangedHandler MovementChanged;
    /// <summary>
    /// Raised on every assignment, including MoveTo calls that leave the value unchanged.
    /// </summary>
    public float Movement { get => _movement; protected set { _movement = value; if (MovementChanged != null) { MovementChanged(this, _movement); } } }

    public new string Name {
      get => base.Name;
      set {
        if (value != base.Name) {
          base.Name = value;
          if (NameChanged != null) { NameChanged(this, EventArgs.Empty); }
        }
      }
    }
    public event EventHandler NameChanged;

    float _maxMovement;
    /// <summary>
    /// Changing either limit re-clamps the current movement. A changed offset or type instead
    /// forces the matrix to be rebuilt.
    /// </summary>
    public float MaxMovement { get => _maxMovement; set { if (_maxMovement != value) { _maxMovement = value; MoveTo(Movement, false); } } }
    float _minMovement;
    public float MinMovement { get => _minMovement; set { if (_minMovement != value) { _minMovement = value; MoveTo(Movement, false); } } }

    float _zeroMovement;
    public float ZeroMovement { get => _zeroMovement; set { if (_zeroMovement != value) { _zeroMovement = value; MoveTo(Movement, true); } } }

    JointType _type;
    public JointType Type { get => _type; set { if (_type != value) { _type = value; MoveTo(Movement, true); } } }

    /// <summary>
    /// Stored as a bit in CustomState rather than in a field.
    /// </summary>
    public bool SlaveJoint {
      get => EntityFlags.IsOn(CustomState, EntityFlags.Reserved.SlaveJoint);
      set {
        if (value) { CustomState |= (long)EntityFlags.Reserved.SlaveJoint; }
        else { CustomState &= ~(long)EntityFlags.Reserved.SlaveJoint; }
      }
    }

    float Limit(float value) {
      if (value < _minMovement) { return _minMovement; }
      if (value > _maxMovement) { return _maxMovement; }
      return value;
    }

    Vector3 _basePoint;
    public Vector3 BasePoint { get => _basePoint; set { _basePoint = value; } }
    Vector3 _vecAxis;
    public Vector3 Axis { get => _vecAxis; set { _vecAxis = value; } }
    Vector3 _vecAxisX;
    public Vector3 AxisX { get => _vecAxisX; set { _vecAxisX = value; } }

    public Joint(JointType type, float maxMovement, float minMovement, float zeroMovement = 0f) {
      _type = type;
      _maxMovement = maxMovement;
      _minMovement = minMovement;
      _zeroMovement = zeroMovement;
    }

    public void RelativeMove(float value) => MoveTo(_movement + value);
    public void MoveTo(float value) => MoveTo(value, false);
    /// <summary>
    /// While frozen, the matrix stays as it is but Movement still takes the clamped value, and
    /// unfreezing forces a rebuild. Example: a rotary joint with limits -90..90 and zero offset 10;
    /// MoveTo(120) clamps to 90 and sets a Z rotation of 100 degrees.
    /// </summary>
    public void MoveTo(float value, bool force) {
      var ln = Limit(value);
      if (!IsFrozen) {
        if (force || _movement != ln) {
          if (_type == JointType.Rotary) { MatMovement = Matrix.RotationZ(MathUtil.DegreesToRadians(ln + _zeroMovement)); }
          else {
            if (force) { MatMovement = Matrix.Translation(0, 0, ln + _zeroMovement); }
            else { SetMovementZ(ln + _zeroMovement); }
          }
        }
      }
      Movement = ln;
    }

    bool _isFrozen;
    public bool IsFrozen { get => _isFrozen; set { if (_isFrozen != value) { _isFrozen = value; if (!_isFrozen) { MoveTo(Movement, true); } } } }

    /// <summary>
    /// Comparisons are inclusive, so sitting exactly on a limit already reports -1 or 1.
    /// </summary>
    public int CheckLimit() {
      if (_movement <= _minMovement) { return -1; }
      if (_movement >= _maxMovement) { return 1; }
      return 0;
    }

    public delegate void RegisterJointDelegate(Joint j);
    /// <summary>
    /// Walks depth-first, reporting each joint before its children.
    /// </summary>
    public static void TraceJoints(ISpatialObject n, RegisterJointDelegate onFound) {
      var j = n as Joint;
      if (j != null) { onFound(j); }
      if (n.HasChildren) {
        foreach (var child in n.Children) { TraceJoints(child, onFound); }
      }
    }

    /// <summary>
    /// A zero or parallel X hint is replaced by a unit axis: UnitX, switched to UnitY when |Z.Y|
    /// &lt; |Z.X|, then to UnitZ when |Z.Z| &lt; |Z.Y|. The rows hold the cross-derived axes, with
    /// the offset as translation. For Z (0,0,1) and X (1,0,0) they come out as the identity
    /// rotation.
    /// </summary>
    public static Matrix CalcLocalToWorld(Vector3 localOffset, Vector3 localZ, Vector3 localX) {
      if (localZ == Vector3.Zero) { localZ = Vector3.UnitZ; }
      if (localX == Vector3.Zero || Vector3.Cross(localZ, localX) == Vector3.Zero) {
        localX = Vector3.UnitX;
        if (Math.Abs(localZ.Y) < Math.Abs(localZ.X)) { localX = Vector3.UnitY; }
        if (Math.Abs(localZ.Z) < Math.Abs(localZ.Y)) { localX = Vector3.UnitZ; }
      }
      Vector3 xAxis = Vector3.Cross(localZ, localX);
      xAxis.Normalize();
      Vector3 yAxis = Vector3.Cross(xAxis, localZ);
      yAxis.Normalize();
      Vector3 zAxis = Vector3.Cross(yAxis, xAxis);
      zAxis.Normalize();
      var matrix = Matrix.Identity;
      matrix.Row1 = new Vector4(yAxis, 0f);
      matrix.Row2 = new Vector4(xAxis, 0f);
      matrix.Row3 = new Vector4(zAxis, 0f);
      matrix.Row4 = new Vector4(localOffset, 1f);
      return matrix;
    }

    public static Matrix CalcWorldToLocal(Vector3 basePoint, Vector3 axisOrientation, Vector3 axisX) {
      var m = CalcLocalToWorld(basePoint, axisOrientation, axisX);
      m.Invert();
      return m;
    }
    /// <summary>
    /// Passing a zero X axis lets CalcLocalToWorld choose one.
    /// </summary>
    public void SetWorldToLocal(Vector3 basePoint, Vector3 vecAxisZ) {
      SetWorldToLocal(basePoint, vecAxisZ, Vector3.Zero);
    }

    /// <summary>
    /// The inputs are stored as given, unnormalized, alongside the inverted frame.
    /// </summary>
    public void SetWorldToLocal(Vector3 basePoint, Vector3 vecAxisZ, Vector3 vecAxisX) {
      MatWorldToLocal = CalcWorldToLocal(basePoint, vecAxisZ, vecAxisX);
      BasePoint = basePoint;
      Axis = vecAxisZ;
      AxisX = vecAxisX;
    }

    public override IRenderTarget CreateRenderTarget(I3DEngine engine) => new RenderJoint(this, engine);

    public override void AddExtents(ref Extents3D ext) {
      base.AddExtents(ref ext);
      ext.Update(BasePoint);
    }
    /// <summary>
    /// The base point moves as a point. Axis is mapped relative to the mapped origin and
    /// normalized; AxisX is left as it is.
    /// </summary>
    public void TransformGeometry(DMatrix transform) {
      DVector4 pa = new DVector4();
      DVector4 pb = default;
      DVector3 zero = DVector3.Zero;
      DVector3.Transform(ref zero, ref transform, ref pb);
      DVector3 basePoint = BasePoint.AsDVector3();
      DVector3.Transform(ref basePoint, ref transform, ref pa);
      BasePoint = new Vector3((float)pa.X, (float)pa.Y, (float)pa.Z);
      DVector3 axis = Axis.AsDVector3();
      DVector3.Transform(ref axis, ref transform, ref pa);
      Vector3 v = new Vector3((float)(pa.X - pb.X), (float)(pa.Y - pb.Y), (float)(pa.Z - pb.Z));
      v.Normalize();
      Axis = v;
    }


  }

}
