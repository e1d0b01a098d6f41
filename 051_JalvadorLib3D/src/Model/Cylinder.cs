/*
 * Describes a cylinder as a base point, an orientation vector and a diameter, and builds a
 * RenderCylinder to draw it. The geometry setters each bump a write counter that callers can
 * compare to spot changes. The bounding extents cover only the two end points of the axis.
 */
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
	/// <summary>
	/// Цилиндр
	/// </summary>
	public class Cylinder : SpatialObject
	{
        Vector3 _basePoint;
        Vector3 _orientation;
        float _diameter;
        int _hasCap;
        /// <summary>
        /// Fixed by the constructor, since Segments has no setter.
        /// </summary>
        int _segments;
        /// <summary>
        /// Raised by the BasePoint, Orientation and Diameter setters and exposed through WriteID,
        /// so a change to any of them changes the value a reader sees.
        /// </summary>
        int _writeID;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="segments">Кол-во сегментов образующих круг</param>
        public Cylinder(int segments)
        {
            _segments = segments;
        }

		/// <summary>
		/// Начальная точка
		/// </summary>
		public Vector3 BasePoint
		{
            get
            {
                return _basePoint;
            }
            set
            {
                _basePoint = value;
                _writeID++;
            }
		}

		/// <summary>
		/// Ориентация (длина цилиндра, направление, локально для BasePoint)
		/// </summary>
		public SharpDX.Vector3 Orientation
		{
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
                _writeID++;
            }
		}

		/// <summary>
		/// Диаметр цилиндра (по окружности)
		/// </summary>
		public float Diameter
		{
            get
            {
                return _diameter;
            }
            set
            {
                _diameter = value;
                _writeID++;
            }
		}

        /// <summary>
        /// Верхняя точка
        /// </summary>
        public SharpDX.Vector3 TopPoint
        {
            get
            {
                // Derived on each read, e.g. base (1,0,0) with orientation (0,0,5) gives (1,0,5).
                return BasePoint + Orientation;
            }
        }

        /// <summary>
        /// Кол-во сегментов по которым строится
        /// </summary>
        public int Segments
        {
            get
            {
                return _segments;
            }
        }

        /// <summary>
        /// Инкремент записи
        /// </summary>
        public int WriteID
        {
            get
            {
                return _writeID;
            }
        }

        /// <summary>
        /// Заполнять торцы
        /// </summary>
        public int HasCap
        {
            get
            {
                return _hasCap;
            }
            set
            {
                _hasCap = value;
            }
        }

        public override void AddExtents(ref Extents3D ext)
        {
            // Adds both axis end points (bottom and top) to the extents before the base class adds
            // its own.
            ext.Update(BasePoint);
            ext.Update(BasePoint + Orientation);

            base.AddExtents(ref ext);
        }

        public override bool HasContent
        {
            get
            {
                // Reports no content of its own to the base class, regardless of the geometry.
                return false;
            }
        }

        public override Render.IRenderTarget CreateRendererTarget(Render.RenderDevice device)
        {
            return new RenderCylinder(this, device);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
	}
}
