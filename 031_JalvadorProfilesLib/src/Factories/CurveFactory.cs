/*
 * Builds curve objects from a type name and reports which type names are offered to callers.
 * CreateSector maps a parsed CurveType to the matching concrete curve bound to the given
 * container. SupportedProfilesTypes lists the CurveType names except the three plain sine
 * variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Factories
{
    public class CurveFactory
    {
        public static Curve CreateSector(string sectorClass, ICurveContainer container)
        {
            CurveType curveType;
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so a number that
            // is not a defined member still parses but matches no case and falls through to null.
            if (Enum.TryParse(sectorClass, out curveType))
            {
                switch (curveType)
                {
                    case CurveType.SinCurve:
                        return new SinCurve(container);
                    case CurveType.SinSpeedCurve:
                        return new SinSpeedCurve(container);
                    case CurveType.SinConstCurve:
                        return new SinConstCurve(container);
                    case CurveType.OffsetSinCurve:
                        return new OffsetSinCurve(container);
                    case CurveType.OffsetSinSpeedCurve:
                        return new OffsetSinSpeedCurve(container);
                    case CurveType.OffsetSinSpeedConstCurve:
                        return new OffsetSinSpeedConstCurve(container);
                    case CurveType.PiecewiseCurve:
                        return new PiecewiseCurve(container);
                    case CurveType.AccelerationCurve:
                        return new AccelerationCurve(container);
                    case CurveType.SpeedCurve:
                        return new SpeedCurve(container);
                    case CurveType.PositionCurve:
                        return new PositionCurve(container);
                }
            }
            // Null, unknown or unmatched names all end here, so callers must check for null.
            return null;
        }

        public static IEnumerable<string> SupportedProfilesTypes
        {
            get
            {
                // This is evaluated lazily on each enumeration, and CreateSector still accepts the
                // excluded names.
                return Enum.GetNames(typeof(CurveType)).Except(
                        new List<string>() 
                        {
                            CurveType.SinCurve.ToString(),
                            CurveType.SinSpeedCurve.ToString(),
                            CurveType.SinConstCurve.ToString()
                        }
                    );
            }
        }
    }
}
