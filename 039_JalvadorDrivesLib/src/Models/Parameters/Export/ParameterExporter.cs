using System;
using System.Globalization;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// Writes one selected parameter as a "Parameter" entry; what the entry holds is decided by the
    /// writer given (its value for a file, its CoE address and value for a program).
    /// </summary>
    internal class ParameterExporter : IItemExporter
    {
        private readonly Action<ParameterExportModel, IDataExport> _writeParameter;

        internal ParameterExporter(Action<ParameterExportModel, IDataExport> writeParameter)
        {
            _writeParameter = writeParameter;
        }

        public void Export(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
        {
            var parameterData = data as ParameterExportModel;
            if (parameterData != null && parameterData.IsSelected == true)
            {
                using (var parameterExport = export.CreateExporter(ModuleExportKeys.ParameterExportKey))
                {
                    _writeParameter(parameterData, parameterExport);
                }
            }
        }

        public string GetExportedData()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The parameter's number and raw value, as the import reads them back.
        /// </summary>
        internal static void ExportValue(ParameterExportModel data, IDataExport export)
        {
            var parameter = data.Parameter;
            export.AddValue(ModuleExportKeys.IdKey, parameter.DisplayNO);
            export.AddValue(ModuleExportKeys.ValueKey, parameter.Value.RawValue);
        }

        /// <summary>
        /// The parameter's CoE object (index, sub-index, type) and raw value, and whether writing it
        /// needs a drive reset.
        /// </summary>
        internal static void ExportAddresValue(ParameterExportModel data, IDataExport export)
        {
            var parameter = data.Parameter;
            var address = data.Module.Drive.DataLink.GetObjectAddressInfo(parameter);
            export.AddValue(ModuleExportKeys.COE.Index, IndexFormater(address["index"]));
            export.AddValue(ModuleExportKeys.COE.SubIndex, SubIndexFormater(address["sub_index"]));
            export.AddValue(ModuleExportKeys.COE.Type, address["type"]);
            export.AddValue(ModuleExportKeys.COE.Value, parameter.Value.RawValue);
            if (parameter.RequiresReset)
            {
                export.AddValue(ModuleExportKeys.COE.NeedReset, "TRUE");
            }
        }

        /// <summary>
        /// A CoE index as a BASIC hex literal: "24640" gives "$6040".
        /// </summary>
        internal static string IndexFormater(string index)
        {
            return "$" + UInt32.Parse(index, CultureInfo.InvariantCulture).ToString("X4", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A CoE sub-index as a BASIC hex literal: "1" gives "$01".
        /// </summary>
        internal static string SubIndexFormater(string subIndex)
        {
            return "$" + UInt32.Parse(subIndex, CultureInfo.InvariantCulture).ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}
