/*
 * Declares an empty internal class with no members or behavior.
 */
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    class Slot
    {
    }
}
