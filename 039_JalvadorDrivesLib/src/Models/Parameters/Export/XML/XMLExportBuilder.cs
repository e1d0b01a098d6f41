namespace Jalvador.DrivesLib.Models.Parameters.Export.XML
{
    /// <summary>
    /// Wires up the exporter tree that writes a drive and its modules as a drive parameters file
    /// (.mpdp), the XML that the import reads back.
    /// </summary>
    internal static class XMLExportBuilder
    {
        internal static IItemExporter BuildExporter(string description)
        {
            var dataExport = new XMLDataExport(ModuleExportKeys.DriveParametersKey);
            dataExport.AddValue(ModuleExportKeys.DescriptionKey, description);

            var parameterExporter = new ParameterExporter(ParameterExporter.ExportValue);

            var groupExporter = new ItemsExporter(null);
            groupExporter.RegisterExporter(typeof(ParameterExportModel), parameterExporter);

            var deviceInfoExporter = new DeviceInfoExporter();
            var encoderInfoExporter = new EncoderInfoExporter();

            var moduleExporter = new ModuleExporter(null);
            moduleExporter.RegisterPropertyExporter(typeof(ModuleExportModel), deviceInfoExporter);
            moduleExporter.RegisterPropertyExporter(typeof(ModuleExportModel), encoderInfoExporter);
            moduleExporter.RegisterExporter(typeof(ModuleExportModel), moduleExporter);
            moduleExporter.RegisterExporter(typeof(ParameterGroupModel), groupExporter);
            moduleExporter.RegisterExporter(typeof(ParameterExportModel), parameterExporter);

            // The drive writes its vendor data first, then what every module writes.
            var driveExporter = new DriveExporter(dataExport);
            driveExporter.RegisterPropertyExporter(typeof(DriveExportModel), new DriveVendorInfoExporter());
            driveExporter.RegisterPropertyExporter(typeof(ModuleExportModel), deviceInfoExporter);
            driveExporter.RegisterPropertyExporter(typeof(ModuleExportModel), encoderInfoExporter);
            driveExporter.RegisterExporter(typeof(ModuleExportModel), moduleExporter);
            driveExporter.RegisterExporter(typeof(ParameterGroupModel), groupExporter);
            driveExporter.RegisterExporter(typeof(ParameterExportModel), parameterExporter);

            return driveExporter;
        }
    }
}
