using System.Collections.Generic;
using Jalvador.EtherCATLib.Models;

namespace Jalvador.EtherCATLib.Interfaces
{
    /// <summary>
    /// One registered slave information (ESI) file and the devices it describes.
    /// </summary>
    public interface IEtherCATSlaveInformation
    {
        string FileName { get; }

        bool IsReadOnly { get; }

        IEnumerable<Device> Devices { get; }
    }
}
