/*
 * Writes a sector as a list of table values. It passes the interpolated points, the position
 * transform and the sector's table start and length to SectorWriter; the header stays empty.
 */
using System.Xml.Linq;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class PointsCodeOutput : ICodeWriter
    {
        protected Curve _sector;
        private ICoordTransform _posTransform;
        public PointsCodeOutput(Curve sector, ICoordTransform posTransform)
        {
            _sector = sector;
            _posTransform = posTransform;
        }

        public void WriteHeaderTo(XElement stream)
        {
        }

        public virtual void WriteTo(XElement sw)
        {
            // The 80U argument is passed through unchanged, as with the comments the other writers
            // produce.
            SectorWriter.WriteTableValues(_sector.Interpolator.Points, _posTransform, _sector.TableStart, _sector.TableLength, 80U, sw);			
        }

    }
}
