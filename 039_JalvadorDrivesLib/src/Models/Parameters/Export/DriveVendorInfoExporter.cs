/*
 * For drive export models, adds the drive's name, series, vendor id and product id to the export.
 * Other items add nothing, and GetExportedData is not supported.
 */
using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    class DriveVendorInfoExporter : IItemExporter
    {
        public void Export(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
        {
            DriveExportModel driveData = data as DriveExportModel;

            if (driveData!=null)
            {
                export.AddValue("Name", driveData.Module.Drive.DriveData.Name);
                export.AddValue("Series", driveData.Module.Drive.DriveData.series);
                // The "d" format writes the ids as decimal numbers.
                export.AddValue("VendorId", driveData.Module.Drive.DriveData.vendorID.ToString("d"));
                export.AddValue("ProductId", driveData.Module.Drive.DriveData.productID.ToString("d"));
            }
        }
     
        public string GetExportedData()
        {
            throw new NotSupportedException();
        }
    }
}
