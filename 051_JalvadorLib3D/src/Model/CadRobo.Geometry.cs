/*
 * Keeps the robot's geometry sources and an optional minimum volume: HasGeometry is true once any
 * source has been added, ContainsGeometryFile asks whether any source loaded the given file, and
 * setting MinVolume also ORs a flag bit into CustomState.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SharpDX;

namespace Jalvador.Lib3D.Model
{
    partial class CadRobo
    {
        private List<GeometrySource> _geometrySources = new List<GeometrySource>(4);

        private Extents3D _minVolume = new Extents3D();

        public bool HasGeometry { get { return _geometrySources.Count>0; } }

        public bool ContainsGeometryFile(string file)
        {
            return _geometrySources.Any(gs => gs.ContainsFile(file));
        }

        #region resizing
        public Extents3D MinVolume
        {
            get { return _minVolume; }
            set { _minVolume = value; CustomState |= 64L; }
        }
        #endregion
    }
}
