using System;
using SharpDX;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Represents a rect in 3D space
	/// </summary>
	public class Extents3DD
	{
		/// <summary>
		/// Upper bound for rectangle
		/// </summary>
		public Jalvador.MathLib.DVector3 Max;
		/// <summary>
		/// Lower bound for rectangle
		/// </summary>
		public Jalvador.MathLib.DVector3 Min;

		/// <summary>
		/// Gets whether the Rect3D value is valid (i.e. the Max-Min coordinates form a rectangle cube
		/// </summary>
		public bool IsValid
		{
			get { return this.Max.X >= this.Min.X && this.Max.Y >= this.Min.Y && this.Max.Z >= this.Min.Z; }
		}

		/// <summary>
		/// Construct an uninitialized 3D rect where Min == Double.MaxValue and Max == Double.MinValue
		/// </summary>
		public Extents3DD()
		{
			// Starting crossed makes IsValid false until the first Update.
			this.Max = new Jalvador.MathLib.DVector3(Double.MinValue, Double.MinValue, Double.MinValue);
			this.Min = new Jalvador.MathLib.DVector3(Double.MaxValue, Double.MaxValue, Double.MaxValue);
		}

		/// <summary>
		/// Update the RectD depending on the values of v
		/// </summary>
		public void Update(Jalvador.MathLib.DVector3 v)
		{
			this.Update(ref v);
		}

		/// <summary>
		/// Update the RectD depending on the values of v
		/// </summary>
		public void Update(ref Jalvador.MathLib.DVector3 v)
		{
			if (v.X > this.Max.X) this.Max.X = v.X;
			if (v.Y > this.Max.Y) this.Max.Y = v.Y;
			if (v.Z > this.Max.Z) this.Max.Z = v.Z;
			if (v.X < this.Min.X) this.Min.X = v.X;
			if (v.Y < this.Min.Y) this.Min.Y = v.Y;
			if (v.Z < this.Min.Z) this.Min.Z = v.Z;
		}

		/// <summary>
		/// Update the RectD depending on the values of v
		/// </summary>
		public void Update(Vector3 v)
		{
			this.Update(ref v);
		}

		/// <summary>
		/// Update the RectD depending on the values of v
		/// </summary>
		public void Update(ref Vector3 v)
		{
			if (v.X > this.Max.X) this.Max.X = v.X;
			if (v.Y > this.Max.Y) this.Max.Y = v.Y;
			if (v.Z > this.Max.Z) this.Max.Z = v.Z;
			if (v.X < this.Min.X) this.Min.X = v.X;
			if (v.Y < this.Min.Y) this.Min.Y = v.Y;
			if (v.Z < this.Min.Z) this.Min.Z = v.Z;
		}

		/// <summary>
		/// Update the RectD depending on the values of ext, that is performs a Union of this RectD and ext
		/// </summary>
		public void Update(Extents3DD ext)
		{

			// Empty input extents are skipped, so they do not spread the sentinel values.
			if (ext.IsValid)
			{
				this.Update(ext.Max);
				this.Update(ext.Min);
			}
		}

		/// <summary>
		/// Update the RectD depending on the values of ext, that is performs a Union of this RectD and ext.
		/// Used to union a Rect3D(float-values) with this Rect3D(double-values) without conversion.
		/// </summary>
		public void Update(Extents3D ext)
		{
			if (ext.IsValid)
			{
				this.Update(ext.Max);
				this.Update(ext.Min);
			}
		}

		#region Helper getters

		/// <summary>
		/// Get vector representing the dimensions of the Rect3D
		/// </summary>
		public Jalvador.MathLib.DVector3 Volume
		{
			get { return this.Max - this.Min; }
		}

		/// <summary>
		/// Get vector representing the center of the Rect3D
		/// </summary>
		public Jalvador.MathLib.DVector3 Center
		{
			get { return (this.Max + this.Min) / 2.0; }
		}

		#endregion

		/// <summary>
		/// Scales the Extents around its center point
		/// </summary>
		/// <param name="factor">A scaling factor such as 1.1 or 2.0 that will resize the Extents by that much (preserving the center point)</param>
		public void Scale(double factor)
		{
			Jalvador.MathLib.DVector3 center = (this.Max + this.Min) / 2.0;
			// For example Min 0 and Max 4 scaled by 1.5 gives center 2 and size 6, so -1..5.
			Jalvador.MathLib.DVector3 extent = this.Volume * factor;
			this.Min.X = center.X - extent.X / 2.0;
			// Computed from the new Min so the size is exact even if center rounding drifts.
			this.Max.X = this.Min.X + extent.X;
			this.Min.Y = center.Y - extent.Y / 2.0;
			this.Max.Y = this.Min.Y + extent.Y;
			this.Min.Z = center.Z - extent.Z / 2.0;
			this.Max.Z = this.Min.Z + extent.Z;
		}

	}
}
