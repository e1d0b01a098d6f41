/*
 * Contract for building a sector from a class name string, optionally generating its points, and
 * for listing the accepted names.
 */
using System.Collections.Generic;

namespace Jalvador.ProfilesLib
{
    public interface ISectorFactory
    {
        #region [methods]

        Sector CreateSector(string sectorClass, bool generatePoints);

        #endregion

        #region [properties]

        IEnumerable<string> SupportedProfilesTypes { get; }

        #endregion
    }
}
