/*
 * Builds the exporter tree for the BASIC code export. The returned drive exporter is the only one
 * that gets the BasicCodeExport. Groups, parameters and modules are passed by model type to child
 * exporters, and those child instances are shared between the drive and module levels.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Export.Basic;

using Jalvador.DrivesLib.Models.Parameters.Export;

internal static class BasicExportBuilder
{
    internal static IItemExporter BuildExporter(string description, ushort lineMaxLen, string labelsPrefix)
    {
        var codeExport = new BasicCodeExport(lineMaxLen, labelsPrefix);
        var parameterExporter = new ParameterExporter(ParameterExporter.ExportAddresValue);

        var groupExporter = new ItemsExporter(null);
        groupExporter.RegisterExporter(typeof(ParameterExportModel), parameterExporter);

        var moduleAddressPropExporter = new ModuleAddressExporter();
        var moduleExporter = new ModuleExporter(null);
        moduleExporter.RegisterPropertyExporter(typeof(ModuleExportModel), moduleAddressPropExporter);
        // Registering moduleExporter for its own model type means a module found inside a module
        // goes back to this same instance.
        moduleExporter.RegisterExporter(typeof(ModuleExportModel), moduleExporter);
        moduleExporter.RegisterExporter(typeof(ParameterGroupModel), groupExporter);
        moduleExporter.RegisterExporter(typeof(ParameterExportModel), parameterExporter);

        var vendorInfoExporter = new DriveVendorInfoExporter();

        var driveExporter = new DriveExporter(codeExport);
        // The drive level and the module level use one ModuleAddressExporter instance as their
        // property exporter. They also share the group and parameter exporters.
        driveExporter.RegisterPropertyExporter(typeof(ModuleExportModel), moduleAddressPropExporter);
        driveExporter.RegisterExporter(typeof(ParameterGroupModel), groupExporter);
        driveExporter.RegisterExporter(typeof(ParameterExportModel), parameterExporter);
        driveExporter.RegisterExporter(typeof(ModuleExportModel), moduleExporter);

        return driveExporter;
    }
}
