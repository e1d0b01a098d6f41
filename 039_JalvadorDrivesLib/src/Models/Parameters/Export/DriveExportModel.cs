/*
 * Export model for a drive module. It uses the servo drive icon, takes the drive name as its
 * title, and appends the name, vendor, series and product id to the description after the base
 * text.
 */
using System;
using System.Text;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    class DriveExportModel : ModuleExportModel
    {
        Drive _drive;
        
        public DriveExportModel(Drive drive,Predicate<object> selectionFilter,CommunicationsLibrary.ICommunicationsContext oc) : base(drive, selectionFilter, oc)
	    {
            _drive = drive;
            IconKey = ServoDrive16;
            // Turns on the base-class flag _updateReadParametersdProgress for drive exports.
            _updateReadParametersdProgress = true;
	    }

        protected override void OnUpdatePresentationTexts(StringBuilder description)
        {
            // The base text goes first so the drive lines follow it.
            base.OnUpdatePresentationTexts(description);

            Title = Module.Drive.DriveData.Name;
            description.AppendLine(Module.Drive.DriveData.Name);
            description.AppendLine(String.Format(Properties.Localizable.StrVendor_, Module.Drive.DriveData.manufacturer));
            description.AppendLine(String.Format(Properties.Localizable.StrSeries_, Module.Drive.DriveData.series));
            description.AppendLine(String.Format(Properties.Localizable.StrProductId_, Module.Drive.DriveData.productID));     
        }

        public override void Dispose()
        {
            _drive = null;
            
            base.Dispose();
        }
    }
}
