/*
 * Keeps a 3D axis-aligned bounding box in double precision that can absorb DVector3 points,
 * SharpDX float points and other boxes of either precision. The constructor puts Max at
 * double.MinValue and Min at double.MaxValue, so IsValid stays false until a point is added. Each
 * Update widens Min and Max per axis. Volume, Center and Scale derive from those corners, as in
 * the float version.
 */
using Jalvador.MathLib;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Represents extentes within 3D space
    /// </summary>
    public class Extents3DD
    {
        /// <summary>
        /// There is no Reset method, so a new instance is the only way to get back to the empty,
        /// invalid state.
        /// </summary>
        public Extents3DD() {
          Max = new DVector3(double.MinValue, double.MinValue, double.MinValue);
          Min = new DVector3(double.MaxValue, double.MaxValue, double.MaxValue);
        }

        #region [Public Properties]
        public bool IsValid
        {
            get
            {
                return Max.X >= Min.X && Max.Y >= Min.Y && Max.Z >= Min.Z;
            }
        }
        public DVector3 Max;
        public DVector3 Min;
        #endregion

        #region [Public Methods]
        public void Update(DVector3 v)
        {
            Update(ref v);
        }
        public void Update(ref DVector3 v)
        {
            if (v.X > Max.X)
            {
                Max.X = v.X;
            }
            if (v.Y > Max.Y)
            {
                Max.Y = v.Y;
            }
            if (v.Z > Max.Z)
            {
                Max.Z = v.Z;
            }
            if (v.X < Min.X)
            {
                Min.X = v.X;
            }
            if (v.Y < Min.Y)
            {
                Min.Y = v.Y;
            }
            if (v.Z < Min.Z)
            {
                Min.Z = v.Z;
            }
        }
        public void Update(SharpDX.Vector3 v)
        {
            Update(ref v);
        }
        /// <summary>
        /// Float coordinates are widened to double before they are compared and stored, so a float
        /// box merged in here keeps its exact values.
        /// </summary>
        public void Update(ref SharpDX.Vector3 v)
        {
            if (v.X > Max.X)
            {
                Max.X = v.X;
            }
            if (v.Y > Max.Y)
            {
                Max.Y = v.Y;
            }
            if (v.Z > Max.Z)
            {
                Max.Z = v.Z;
            }
            if (v.X < Min.X)
            {
                Min.X = v.X;
            }
            if (v.Y < Min.Y)
            {
                Min.Y = v.Y;
            }
            if (v.Z < Min.Z)
            {
                Min.Z = v.Z;
            }
        }
        public void Update(Extents3DD ext)
        {
            // The validity check keeps an empty box's double.MinValue and double.MaxValue
            // sentinels out of this box.
            if (ext.IsValid)
            {
                Update(ext.Max);
                Update(ext.Min);
            }
        }
        public void Update(Extents3D ext)
        {
            // Here ext.Max and ext.Min are SharpDX vectors and go through the float overload,
            // which widens them to double.
            if (ext.IsValid)
            {
                Update(ext.Max);
                Update(ext.Min);
            }
        }
        public DVector3 Volume
        {
            get
            {
                return Max - Min;
            }
        }
        public DVector3 Center
        {
            get
            {
                return (Max + Min) * 0.5;
            }
        }

        /// <summary>
        /// Scales about the center; for example Min.X=-1, Max.X=1 and factor 3 give center 0, size
        /// 6, then Min.X=-3 and Max.X=3.
        /// </summary>
        public void Scale(double factor)
        {
            DVector3 c = (Max + Min) * 0.5;
            DVector3 v = Volume * factor;
            Min.X = c.X - v.X / 2;
            Max.X = Min.X + v.X;
            Min.Y = c.Y - v.Y / 2;
            Max.Y = Min.Y + v.Y;
            Min.Z = c.Z - v.Z / 2;
            Max.Z = Min.Z + v.Z;
        }
        #endregion

    }
}
