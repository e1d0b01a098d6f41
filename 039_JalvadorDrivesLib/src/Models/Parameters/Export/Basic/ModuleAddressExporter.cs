namespace Jalvador.DrivesLib.Models.Parameters.Export.Basic;

using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.Parameters.Export;

/// <summary>
/// Writes the slot and node address of a module, so the parameters after it go to that device.
/// </summary>
internal class ModuleAddressExporter : IItemExporter
{
    public void Export(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
    {
        var moduleData = data as ModuleExportModel;
        if (moduleData != null)
        {
            var address = moduleData.Module.DataLink.GetObjectAddressInfo();
            export.AddValue(ModuleExportKeys.COE.Slot, address["slot"]);
            export.AddValue(ModuleExportKeys.COE.Address, address["node_addres"]);
        }
    }

    public string GetExportedData()
    {
        throw new NotSupportedException();
    }
}
