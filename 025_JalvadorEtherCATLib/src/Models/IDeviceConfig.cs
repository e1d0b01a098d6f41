using System.Collections.Generic;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// A device configuration made of modules.
    /// </summary>
    public interface IDeviceConfig
    {
        IEnumerable<IDeviceModuleConfig> Modules { get; }
    }
}
