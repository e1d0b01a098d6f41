using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// Writes a module: its properties, then its parameters (groups flattened) under "Parameters",
    /// then its child modules under "Modules"; each part only when it has something selected.
    /// </summary>
    internal abstract class ModuleExporterBase : ItemsExporter
    {
        protected ModuleExporterBase(IDataExport export) : base(export)
        {
        }

        public override void Export(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
        {
            export = export ?? _export;

            ExportProperties(data, export, oc);

            var children = SelectedChildren(data).ToList();
            var parameters = children.Where(child => !(child is ModuleExportModel)).ToList();
            var modules = children.OfType<ModuleExportModel>().ToList();

            if (parameters.Any())
            {
                using (var parametersExport = export.CreateExporter(ModuleExportKeys.ParametersKey))
                {
                    foreach (var child in parameters)
                    {
                        FindExporter(child)?.Export(child, parametersExport, oc);
                    }
                }
            }

            if (modules.Any())
            {
                using (var modulesExport = export.CreateExporter(ModuleExportKeys.ModulesKey))
                {
                    foreach (var child in modules)
                    {
                        FindExporter(child)?.Export(child, modulesExport, oc);
                    }
                }
            }
        }
    }
}
