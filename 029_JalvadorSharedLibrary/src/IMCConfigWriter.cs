/*
 * Writes a sequence of config parameters out.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigWriter
    {
        void WriteParameters(IEnumerable<IMCConfigParameter> parameters);
    }
}
