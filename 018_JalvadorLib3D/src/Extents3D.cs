/*
 * Keeps a 3D axis-aligned bounding box in single precision that grows as points or other boxes are
 * passed to Update. Reset or the default constructor sets Max to float.MinValue and Min to
 * float.MaxValue, so IsValid is false until the first point arrives. Every point overload funnels
 * into Update(float, float, float), which widens each axis independently. Volume, Center, Scale
 * and IsHit are computed from the Min and Max corners only.
 */
using SharpDX;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Represents extentes within 3D space
    /// </summary>
    public class Extents3D
    {
        #region Constructors
        public Extents3D() {
            Reset();
        }
        /// <summary>
        /// Vector3 is a struct, so the copy gets its own corners, and later updates to either box
        /// do not affect the other.
        /// </summary>
        public Extents3D(Extents3D src) {
            Max = src.Max;
            Min = src.Min;
        }
        #endregion

        #region [Public Properties]
        public bool IsValid
        {
            get
            {
                return Max.X >= Min.X && Max.Y >= Min.Y && Max.Z >= Min.Z;
            }
        }
        public Vector3 Max;
        public Vector3 Min;
        #endregion

        #region [Public Methods]
        public void Reset()
        {
            Max = new SharpDX.Vector3(float.MinValue);
            Min = new SharpDX.Vector3(float.MaxValue);
        }

        public void Update(SharpDX.Vector3 v)
        {
            Update(v.X, v.Y, v.Z);
        }
        public void Update(ref SharpDX.Vector3 v)
        {
            Update(v.X, v.Y, v.Z);
        }

        public void Update(Extents3D ext)
        {
            // Forwards to the ref overload; passing ext by ref only avoids a copy of the reference
            // and does not reassign it.
            Update(ref ext);
        }
        public void Update(ref Extents3D ext)
        {
            // An invalid source box still holds its sentinel corners, and merging them would push
            // this box to the float limits, so such a box is ignored.
            if (ext.IsValid)
            {
                Update(ref ext.Max);
                Update(ref ext.Min);
            }
        }

        /// <summary>
        /// Max and Min are checked separately rather than with else, so a single first point after
        /// Reset sets both corners.
        /// </summary>
        public void Update(float x, float y, float z)
        {
            if (x > Max.X)
            {
                Max.X = x;
            }
            if (y > Max.Y)
            {
                Max.Y = y;
            }
            if (z > Max.Z)
            {
                Max.Z = z;
            }
            if (x < Min.X)
            {
                Min.X = x;
            }
            if (y < Min.Y)
            {
                Min.Y = y;
            }
            if (z < Min.Z)
            {
                Min.Z = z;
            }
        }
        /// <summary>
        /// The result is the box size along X, Y and Z, not a cubic volume.
        /// </summary>
        public Vector3 Volume
        {
            get
            {
                return Max - Min;
            }
        }
        public Vector3 Center
        {
            get
            {
                return (Max + Min) * 0.5f;
            }
        }

        /// <summary>
        /// Scales about the current center; for example Min.Z=1, Max.Z=3 and factor 0.5 give center
        /// 2, size 1, then Min.Z=1.5 and Max.Z=2.5.
        /// </summary>
        public void Scale(float factor)
        {
            SharpDX.Vector3 c = (Max + Min) * 0.5f;
            SharpDX.Vector3 v = Volume * factor;
            Min.X = c.X - v.X * 0.5f;
            Max.X = Min.X + v.X;
            Min.Y = c.Y - v.Y * 0.5f;
            Max.Y = Min.Y + v.Y;
            Min.Z = c.Z - v.Z * 0.5f;
            Max.Z = Min.Z + v.Z;
        }

        /// <summary>
        /// Every bound is inclusive on both ends, so points on a face, edge or corner are hits.
        /// </summary>
        public bool IsHit(float x, float y, float z) {
          return x <= Max.X && x >= Min.X
              && y <= Max.Y && y >= Min.Y
              && z <= Max.Z && z >= Min.Z;
        }
        #endregion
    }
}
