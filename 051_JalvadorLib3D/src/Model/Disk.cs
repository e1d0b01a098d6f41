using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
	/// <summary>
	/// Диск
	/// </summary>
	public class Disk : SpatialObject
	{
        /// <summary>
        /// The segment count is set only by the constructor.
        /// </summary>
        int _segments;
        int _writeID;
        Vector3 _center;
        Vector3 _orientation;
        /// <summary>
        /// Starts at 1, so a new disk has a non-zero size before Diameter is assigned.
        /// </summary>
        float _diameter = 1;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="segments">Кол-во сегментов по которым нарисовать дискретное представление</param>
        public Disk(int segments)
        {
            _segments = segments;
        }

        /// <summary>
        /// Кол-во сегментов по которым нарисовать дискретное представление
        /// </summary>
        public int Segments
        {
            get
            {
                return _segments;
            }
        }

        /// <summary>
        /// Инкремент записи (для кэша)
        /// </summary>
        public int WriteID
        {
            get
            {
                return _writeID;
            }
        }

        /// <summary>
        /// Диаметр диска
        /// </summary>
        public float Diameter
        {
            get
            {
                return _diameter;
            }
            set
            {
                // Setters bump _writeID unconditionally, even when the value is unchanged, so
                // WriteID readers see a change.
                _diameter = value;
                _writeID++;
            }
        }

        /// <summary>
        /// Центр диска
        /// </summary>
        public Vector3 Center
        {
            get
            {
                return _center;
            }
            set
            {
                _center = value;
                _writeID++;
            }
        }

        /// <summary>
        /// Ориентация диска
        /// </summary>
        public Vector3 Orientation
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

        public override Render.IRenderTarget CreateRendererTarget(Render.RenderDevice device)
        {
            return new RenderDisk(this, device);
        }
	}
}
