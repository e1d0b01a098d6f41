/*
 * Reads config parameters and returns them as a sequence.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigReader
    {
        IEnumerable<IMCConfigParameter> ReadParameters();
    }
}
