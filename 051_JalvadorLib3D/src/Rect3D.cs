using System;
using SharpDX;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Represents a D2 Rectangle in 2D spatial terms (e.g. screen space) based on Single floating point
	/// </summary>
	public class Extents2D
	{
		/// <summary>
		/// Upper bound for rectangle
		/// </summary>
		public Vector2 Max;
		/// <summary>
		/// Lower bound for rectangle
		/// </summary>
		public Vector2 Min;

		/// <summary>
		/// Gets whether the Rect2D value is valid (i.e. the Max-Min coordinates form a rectangle cube
		/// </summary>
		public bool IsValid
		{
			get { return this.Max.X >= this.Min.X && this.Max.Y >= this.Min.Y; }
		}

		/// <summary>
		/// Construct an uninitialized 2D rect where Min == Float.MaxValue and Max == Float.MinValue
		/// </summary>
		public Extents2D()
		{
			Reset();
		}

		/// <summary>
		/// Reset the Rect2D so that it is initialized to Min == Float.MaxValue and Max == Float.MinValue
		/// </summary>
		public void Reset()
		{
			// Single.MinValue is the most negative float, not the smallest positive one, so any
			// point widens the rect.
			this.Max = new Vector2(Single.MinValue);
			this.Min = new Vector2(Single.MaxValue);
		}

		/// <summary>
		/// Update the Rect2D depending on the values of x,y of v
		/// </summary>
		public void Update(Vector3 v)
		{
			this.Update(v.X, v.Y);
		}

		/// <summary>
		/// Update the Rect2D depending on the values of x,y of v
		/// </summary>
		public void Update(Vector2 v)
		{
			this.Update(v.X, v.Y);
		}

		/// <summary>
		/// Update the Rect2D depending on the values of v (union-operation)
		/// </summary>
		public void Update(Extents2D v)
		{
			// Skipping an invalid source keeps the sentinel values out of this rect.
			if (v.IsValid)
			{
				this.Update(v.Max);
				this.Update(v.Min);
			}
		}

		/// <summary>
		/// Update the Rect2D depending on the values of x,y (union-operation)
		/// </summary>
		public void Update(float x, float y)
		{
			if (x > this.Max.X)
			{
				this.Max.X = x;
			}
			if (y > this.Max.Y)
			{
				this.Max.Y = y;
			}
			if (x < this.Min.X)
			{
				this.Min.X = x;
			}
			if (y < this.Min.Y)
			{
				this.Min.Y = y;
			}
		}

		#region Helper getters

		/// <summary>
		/// Get vector representing the dimensions of the Rect2D
		/// </summary>
		public Vector2 Volume
		{
			get { return this.Max - this.Min; }
		}

		/// <summary>
		/// Get vector representing the center of the Rect2D
		/// </summary>
		public Vector2 Center
		{
			// On a reset rect the center and size are meaningless, since they come from sentinel
			// values.
			get { return (this.Max + this.Min) / 2; }
		}
		#endregion

		/// <summary>
		/// Scales the Extents around its center point
		/// </summary>
		/// <param name="factor">A scaling factor such as 1.1 or 2.0 that will resize the Extents by that much (preserving the center point)</param>
		public void Scale(float factor)
		{
			Vector2 center = (this.Max + this.Min) / 2;
			// A negative factor gives Min above Max and IsValid then turns false.
			Vector2 extent = this.Volume * factor;
			this.Min.X = center.X - extent.X / 2;
			this.Max.X = this.Min.X + extent.X;
			this.Min.Y = center.Y - extent.Y / 2;
			this.Max.Y = this.Min.Y + extent.Y;
		}

		/// <summary>
		/// Determines whether the Rect contains specified point
		/// </summary>
		/// <param name="x">x coordinate</param>
		/// <param name="y">y coordinate</param>
		/// <returns></returns>
		public bool IsHit(float x, float y)
		{
			// Bounds are inclusive; a reset rect never reports a hit.
			return x <= this.Max.X && x >= this.Min.X && y <= this.Max.Y && y >= this.Min.Y;
		}
	}
}

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Represents a rect in 3D space
	/// </summary>
	public class Extents3D
	{
		/// <summary>
		/// Upper bound for rectangle
		/// </summary>
		public Vector3 Max;
		/// <summary>
		/// Lower bound for rectangle
		/// </summary>
		public Vector3 Min;

		/// <summary>
		/// Gets whether the Rect3D value is valid (i.e. the Max-Min coordinates form a rectangle cube
		/// </summary>
		public bool IsValid
		{
			get { return this.Max.X >= this.Min.X && this.Max.Y >= this.Min.Y && this.Max.Z >= this.Min.Z; }
		}

		/// <summary>
		/// Construct an uninitialized 3D rect where Min == Float.MaxValue and Max == Float.MinValue
		/// </summary>
		public Extents3D()
		{
			Reset();
		}

		/// <summary> Copy constructor </summary>
		public Extents3D(Extents3D src)
		{
			// Vector3 is a struct, so the copy does not share state with src.
			this.Max = src.Max;
			this.Min = src.Min;
		}

		/// <summary>
		/// Reset the Rect3D so that it is initialized to Min == Float.MaxValue and Max == Float.MinValue
		/// </summary>
		public void Reset()
		{
			this.Max = new Vector3(Single.MinValue);
			this.Min = new Vector3(Single.MaxValue);
		}

		/// <summary>
		/// Update the Rect3D depending on the values of v
		/// </summary>
		public void Update(Vector3 v)
		{
			this.Update(v.X, v.Y, v.Z);
		}
		/// <summary>
		/// Update the Rect3D depending on the values of v
		/// </summary>
		public void Update(ref Vector3 v)
		{
			this.Update(v.X, v.Y, v.Z);
		}
		/// <summary>
		/// Update the Rect3D depending on the values of v
		/// </summary>
		public void Update(Extents3D v)
		{
			Update(ref v);
		}
		/// <summary>
		/// Update the Rect3D depending on the values of v
		/// </summary>
		public void Update(ref Extents3D v)
		{
			// The ref form only avoids copying the reference; v's fields are read and left
			// unchanged.
			if (v.IsValid)
			{
				this.Update(ref v.Max);
				this.Update(ref v.Min);
			}
		}

		/// <summary>
		/// Update the Rect3D depending on the values of x,y,z
		/// </summary>
		public void Update(float x, float y, float z)
		{
			if (x > this.Max.X)
			{
				this.Max.X = x;
			}
			if (y > this.Max.Y)
			{
				this.Max.Y = y;
			}
			if (z > this.Max.Z)
			{
				this.Max.Z = z;
			}
			if (x < this.Min.X)
			{
				this.Min.X = x;
			}
			if (y < this.Min.Y)
			{
				this.Min.Y = y;
			}
			if (z < this.Min.Z)
			{
				this.Min.Z = z;
			}
		}

		#region Helper getters

		/// <summary>
		/// Get vector representing the dimensions of the Rect3D
		/// </summary>
		public Vector3 Volume
		{
			get { return this.Max - this.Min; }
		}

		/// <summary>
		/// Get vector representing the center of the Rect3D
		/// </summary>
		public Vector3 Center
		{
			// Center and size are only meaningful once IsValid holds.
			get { return (this.Max + this.Min) / 2; }
		}
		#endregion

		/// <summary>
		/// Scales the Extents around its center point
		/// </summary>
		/// <param name="factor">A scaling factor such as 1.1 or 2.0 that will resize the Extents by that much (preserving the center point)</param>
		public void Scale(float factor)
		{
			Vector3 center = (this.Max + this.Min) / 2;
			// For example Min 0 and Max 2 with factor 2 gives size 4 around center 1, so -1..3.
			Vector3 extent = this.Volume * factor;
			this.Min.X = center.X - extent.X / 2;
			this.Max.X = this.Min.X + extent.X;
			this.Min.Y = center.Y - extent.Y / 2;
			this.Max.Y = this.Min.Y + extent.Y;
			this.Min.Z = center.Z - extent.Z / 2;
			this.Max.Z = this.Min.Z + extent.Z;
		}

		/// <summary>
		/// Test whether the given x,y,z coordinate is inside this extent
		/// </summary>
		/// <param name="x">the x coordinate in space</param>
		/// <param name="y">the y coordinate in space</param>
		/// <param name="z">the z coordinate in space</param>
		/// <returns></returns>
		public bool IsHit(float x, float y, float z)
		{
			// Inclusive on every face, so points on the boundary count as hits.
			return x <= Max.X && x >= Min.X
				&& y <= Max.Y && y >= Min.Y
				&& z <= Max.Z && z >= Min.Z;
		}
	}
}
