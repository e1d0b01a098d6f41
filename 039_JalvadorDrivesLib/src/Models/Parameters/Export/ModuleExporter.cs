using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// Writes a child module as a "Module" entry.
    /// </summary>
    internal class ModuleExporter : ModuleExporterBase
    {
        internal ModuleExporter(IDataExport export) : base(export)
        {
        }

        public override void Export(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
        {
            export = export ?? _export;

            using (var moduleExport = export.CreateExporter(ModuleExportKeys.ModuleKey))
            {
                base.Export(data, moduleExport, oc);
            }
        }
    }
}
