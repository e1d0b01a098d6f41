/*
 * Three code-output classes write a speed, position or acceleration curve's control points into an
 * XML element. Each passes the curve's interpolator control points, its TableStart and a fixed 80
 * to the matching SectorWriter table method.
 */
namespace Jalvador.ProfilesLib.Logic {
    using System.Xml.Linq;

    using Jalvador.ProfilesLib.Models;

    class SpeedPointsCodeOutput : PointsCodeOutput {
        /// <summary>
        /// The second base argument is null for each of these point writers.
        /// </summary>
        public SpeedPointsCodeOutput(SpeedCurve sector) : base(sector, null) {
        }

        public override void WriteTo(XElement sw) {
            // TableStart and the control points are read when WriteTo runs, not when the writer is
            // built, so later edits to the curve are included.
            SectorWriter.WriteTableValuesSpdTime(
                _sector.Interpolator.ControlPoints, 
                _sector.TableStart, 
                80,
                sw);
        }
    }

    class PositionPointsCodeOutput : PointsCodeOutput {
        public PositionPointsCodeOutput(PositionCurve sector) : base(sector, null) {
        }

        public override void WriteTo(XElement sw) {
            SectorWriter.WriteTableValuesPosTime(
                _sector.Interpolator.ControlPoints, 
                _sector.TableStart, 
                80,
                sw);
        }
    }

    class AccelerationPointsCodeOutput : PointsCodeOutput {
        public AccelerationPointsCodeOutput(AccelerationCurve sector) : base(sector, null) {
        }

        public override void WriteTo(XElement sw) {
            SectorWriter.WriteTableValuesAccTime(
                _sector.Interpolator.ControlPoints,
                _sector.TableStart,
                80,
                sw);
        }
    }
}
