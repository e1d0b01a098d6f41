/*
 * A virtual variable group for a task. It counts as supported only when its container is not a
 * library.
 */
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class IECObjectGroupTask : IECObjectGroupVirtual
    {
        public IECObjectGroupTask(IECContainer project, uint groupID) : base(project, groupID)
        {
        }

        public override bool IsSupported { get { return !Container.IsLibrary ; } }
    }
}
