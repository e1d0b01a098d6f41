/*
 * Wraps the base module export in a child exporter named "Drive", so all module data is written
 * under that child.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.Parameters.Export.XML;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    class DriveExporter : ModuleExporterBase
    {
        internal DriveExporter(IDataExport export):base(export)
        {
        }

        public override void Export(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
        {
            // A null export argument falls back to the export given at construction.
            export = export ?? _export;

            using (var driveExport = export.CreateExporter("Drive"))
            {
                base.Export(data, driveExport, oc);
            }
        }
    }
}
