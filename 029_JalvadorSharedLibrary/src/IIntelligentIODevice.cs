/*
 * Given a set of IO lines, returns those this device owns.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IIntelligentIODevice
    {
        IEnumerable<IIOLine> OwnedIOLines(IEnumerable<IIOLine> lines);
    }
}
