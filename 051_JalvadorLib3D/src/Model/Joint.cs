/*
 * Models a rotary or linear joint as a scene node. A requested movement is clamped to
 * [MinMovement, MaxMovement], shifted by ZeroMovement, and turned into the node's movement matrix:
 * a rotation about local Z in degrees, or a translation along local Z. Freezing stops the matrix
 * from updating but still records the movement, and unfreezing applies it again. Static helpers
 * walk a node tree to find joints and build the local frame matrices that SetWorldToLocal stores.
 */
using System;
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
	/// <summary>
	/// Соединение, линейное или вращательное
	/// </summary>
	public class Joint : Node
	{
        public delegate void MovementChangedHandler(Joint sender, float movement);

        public enum JointType
        {
		    Rotary,
		    Linear,
	    }

	    float _movement;

        public float Movement
        {
            get
            {
                return _movement;
            }
            // Only MoveTo sets this, and it always passes a clamped value. MovementChanged fires
            // on every set, even when the value is unchanged.
            protected set
            {
                _movement = value;

                if (MovementChanged != null)
                    MovementChanged(this, _movement);
            }
        }

        public event MovementChangedHandler MovementChanged;
        public event EventHandler NameChanged;

        /// <summary>
        /// Hides the base Name rather than overriding it. NameChanged fires only when the name is
        /// set through a Joint reference to a different value, and a set through a Node reference
        /// raises nothing.
        /// </summary>
        public new string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                if (value != base.Name)
                {
                    base.Name = value;

                    if (NameChanged != null)
                        NameChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Максимально допустимое значение перемещения
        /// </summary>
        public float MaxMovement { get; set; }

        /// <summary>
        /// Минимально допустимое значение перемещения
        /// </summary>
        public float MinMovement { get; set; }

        /// <summary>
        /// Нулевое значение перемещения
        /// </summary>
        public float ZeroMovement { get; set; }

        /// <summary>
        /// Тип перемещения
        /// </summary>
        public JointType Type { get; set; }

	    /// <summary>
		/// Базовая точка оси
		/// </summary>
		public Vector3 BasePoint { get; set; }

        /// <summary>
        /// Ось перемещения. Длина - единица измерения перемещения (введённого движения).
        /// </summary>
        public Vector3 Axis { get; set; }

        private float Limit(float value)
        {
            // Checks the minimum first and then the maximum. Example: with the range -90 to 90, an
            // input of 120 gives 90 and -100 gives -90.
            if (value < MinMovement)
                return MinMovement;

            if (value > MaxMovement)
                return MaxMovement;

            return value;
        }

        public Joint(JointType type, float maxMovement, float minMovement, float zeroMovement)
		{
			Type = type;
		    MaxMovement = maxMovement;
		    MinMovement = minMovement;
		    ZeroMovement = zeroMovement;
		}

        /// <summary>
		/// Сдвиг относительно текущего положения
		/// </summary>
		/// <param name="value">Сдвиг</param>
		public void RelativeMove(float value)
		{
			// The offset is added to the stored, already-clamped movement, so repeated relative
			// moves past a limit stay at that limit.
			this.MoveTo(Movement + value);
		}

        /// <summary>
        /// В абсолютную точку
        /// </summary>
        public void MoveTo(float value)
        {
            float newMovement = this.Limit(value);

            if (!IsFrozen)
            {
                // Example: Zero 10 and clamped movement 90 give a rotation of 100 degrees about
                // local Z. For a linear joint the same numbers set the Z translation (M43) to 100
                // and leave the rest of the matrix as it was.
                if (Type == JointType.Rotary)
                {
                    this.MatMovement = Matrix.RotationZ((float)MathUtil.DegreesToRadians(newMovement + ZeroMovement));
                }
                else
                {
                    this.MatMovement.M43 = newMovement + ZeroMovement;
                }
            }

            // Updated even while frozen, so the stored movement keeps moving ahead of the matrix
            // until the joint is unfrozen.
            Movement = newMovement;
        }

        bool _isFrozen;

        /// <summary>
        /// Заморожен?
        /// </summary>
        public bool IsFrozen
        {
            get
            {
                return _isFrozen;
            }
            set
            {
                if (_isFrozen != value)
                {
                    _isFrozen = value;

                    // Unfreezing replays the stored movement so the matrix catches up with any
                    // moves made while frozen.
                    if (!_isFrozen)
                        MoveTo(Movement);
                }
            }
        }

        /// <summary>
        /// Упёрлись в границе?
        /// Если -1, то в нижней, 1 - в верхней, 0 - не упёрлись.
        /// </summary>
        /// <returns>-1, 1, 0</returns>
        public int CheckLimit()
        {
            // Inclusive comparisons count a joint resting exactly on a bound as being at that
            // limit.
            if (_movement <= MinMovement)
                return -1;

            if (_movement >= MaxMovement)
                return 1;

            return 0;
        }

        /// <summary>
		/// Проход по всем соединениям дерева n.
		/// По нахлождению каждого - вызывается метод onFound
		/// </summary>
		public static void TraceJoints(ISpatialObject n, RegisterJointDelegate onFound)
        {
            // Visits the node before its children (depth first), calling onFound for each Joint in
            // the tree, including n itself.
            var j = n as Joint;
            if (j != null)
                onFound(j);

            if (n.HasChildren)
                foreach (ISpatialObject sp in n.Children)
				    TraceJoints(sp, onFound);
		}

		/// <summary>
        /// Делегат метода регистрации соединения
        /// </summary>
		public delegate void RegisterJointDelegate(Joint j);

        /// <summary>
        /// Вычисляет преобразование из локальной системы координат в глобальную
        /// </summary>
        public static Matrix CalcLocalToWorld(Vector3 localOffset, Vector3 localZ, Vector3 localX)
        {
            // Cross products rebuild an orthonormal frame: y is perpendicular to Z and the hint X,
            // and then x and z are re-derived. Only localZ's direction matters and localX need not
            // be perpendicular to it. The rows hold the axes and the offset, matching SharpDX's
            // row-vector convention.
            var y = Vector3.Cross(localZ, localX);
            y.Normalize();
            var x = Vector3.Cross(y, localZ);
            x.Normalize();
            var z = Vector3.Cross(x, y);
            z.Normalize();

            var matResult = Matrix.Identity;

            matResult.Row1 = new Vector4(x, 0);
            matResult.Row2 = new Vector4(y, 0);
            matResult.Row3 = new Vector4(z, 0);
            matResult.Row4 = new Vector4(localOffset, 1);

            return matResult;
        }

        /// <summary>
        /// Вычисляет преобразование из глобальной системы координат в локальную
        /// </summary>
        /// <param name="basePoint">В какой точке</param>
        /// <param name="axisOrientation">Ось Z локального преобразования</param>
        /// <param name="axisX">Ось X локального преобразования</param>
        public static Matrix CalcWorldToLocal(Vector3 basePoint, Vector3 axisOrientation, Vector3 axisX)
        {
            // An axis of near-zero length returns identity.
            if (axisOrientation.Length() < float.Epsilon)
                return Matrix.Identity;

            // With no X hint, a unit axis is picked as the helper. Example: Z axis (0,0,1) gets
            // UnitX, (1,0,0) gets UnitY and (0,1,0) gets UnitZ.
            if (axisX == Vector3.Zero)
            {
                axisX = Vector3.UnitX;

                if (Math.Abs(axisOrientation.Y) < Math.Abs(axisOrientation.X))
                    axisX = Vector3.UnitY;

                if (Math.Abs(axisOrientation.Z) < Math.Abs(axisOrientation.Y))
                    axisX = Vector3.UnitZ;
            }

            var m = CalcLocalToWorld(basePoint, axisOrientation, axisX);
            m.Invert();
            return m;
        }

        public void SetWorldToLocal(Vector3 basePoint, Vector3 vecAxisZ)
        {
            this.SetWorldToLocal(basePoint, vecAxisZ, Vector3.Zero);
        }

        public void SetWorldToLocal(Vector3 basePoint, Vector3 vecAxisZ, Vector3 vecAxisX)
        {
            // Stores the inverse frame matrix and also records the base point and axis, which
            // AddExtents and readers of Axis use.
            MatWorldToLocal = Joint.CalcWorldToLocal(basePoint, vecAxisZ, vecAxisX);
            this.BasePoint = basePoint;
            this.Axis = vecAxisZ;
        }

        public override IRenderTarget CreateRendererTarget(RenderDevice device)
        {
            return new RenderJoint(this, device);
        }

        public override void AddExtents(ref Extents3D ext)
        {
            base.AddExtents(ref ext);
            // Adds the axis base point after the base class extents.
            ext.Update(BasePoint);
        }
	}
}
