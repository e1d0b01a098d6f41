/*
 * Keeps a 2D axis-aligned bounding rectangle that grows as points or other rectangles are fed to
 * Update. Reset leaves Max at float.MinValue and Min at float.MaxValue, so the box is invalid
 * (inverted) until its first point arrives. From then on Min and Max hold the per-axis extremes.
 * Volume, Center, Scale and IsHit read or reshape those two corners.
 */
using SharpDX;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Represents extents for 2d
    /// </summary>
    public class Extents2D
    {
        #region Constructors
        public Extents2D() { Reset(); }
        #endregion

        #region [Public Properties]
        public bool IsValid
        {
            get
            {
                return Max.X >= Min.X && Max.Y >= Min.Y;
            }
        }
        public SharpDX.Vector2 Max;
        public SharpDX.Vector2 Min;
        #endregion

        #region [Public Methods]
        /// <summary>
        /// After Reset the first Update always replaces both corners, because every coordinate is
        /// above float.MinValue and below float.MaxValue.
        /// </summary>
        public void Reset()
        {
            Max = new Vector2(float.MinValue);
            Min = new Vector2(float.MaxValue);
        }
        public void Update(Vector3 v)
        {
            // Z is ignored, so a 3D point is projected onto the XY plane.
            Update(v.X, v.Y);
        }
        public void Update(Vector2 v)
        {
            Update(v.X, v.Y);
        }
        public void Update(Extents2D ext)
        {
            // Invalid rectangles are skipped so their inverted sentinel corners are never merged
            // in.
            if (ext.IsValid)
            {
                Update(ext.Max);
                Update(ext.Min);
            }
        }
        public void Update(float x, float y)
        {
            if (x > Max.X)
            {
                Max.X = x;
            }
            if (y > Max.Y)
            {
                Max.Y = y;
            }
            if (x < Min.X)
            {
                Min.X = x;
            }
            if (y < Min.Y)
            {
                Min.Y = y;
            }
        }
        /// <summary>
        /// The result is the width and height per axis, not an area.
        /// </summary>
        public Vector2 Volume
        {
            get
            {
                return Max - Min;
            }
        }
        public Vector2 Center
        {
            get
            {
                return (Max + Min) * 0.5f;
            }
        }
        /// <summary>
        /// Scales extents
        /// </summary>
        /// <param name="factor"></param>
        public void Scale(float factor)
        {
            var c = (Max + Min) * 0.5f;
            var v = Volume * factor;
            Min.X = c.X - v.X * 0.5f;
            Max.X = Min.X + v.X;
            Min.Y = c.Y - v.Y * 0.5f;
            Max.Y = Min.Y + v.Y;
        }

        /// <summary>
        /// Bounds are inclusive, so points lying exactly on an edge count as hits.
        /// </summary>
        public bool IsHit(float x, float y) {
          return x <= Max.X && x >= Min.X && y <= Max.Y && y >= Min.Y;
        }
        #endregion
    }
}
