/*
 * Writes device identification values from a module's info component into the export: firmware,
 * FPGA, servo model and motor model, each looked up on its own and skipped when the field is
 * absent. It then adds the module id when the item is exactly a ModuleExportModel. Items that are
 * not module models add nothing. GetExportedData is not supported; results go into the IDataExport
 * passed in.
 */
using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    class DeviceInfoExporter : IItemExporter
    {
        public void Export(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
        {
            var absModuleData=data as ModuleExportModel;

            if (absModuleData!=null)
            {
                var componentInfo = absModuleData.Module.GetComponent<Component_Info>();

                if (componentInfo!=null)
                {
                    IInfoField field = componentInfo.GetField(RalvaToInfoConstants.DSP_VER, true);

                    if (field != null)
                        export.AddValue("Firmware", field.Value);

                    field = componentInfo.GetField(RalvaToInfoConstants.CPLD_VER, true);

                    if (field != null)
                        export.AddValue("FPGA", field.Value);

                    field = componentInfo.GetField(RalvaToInfoConstants.DRIVE_MODEL_FIRST_CHAR, true);

                    if (field != null)
                        export.AddValue("ServoModel", field.Value);

                    field = componentInfo.GetField(RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR, true);

                    if (field != null)
                        export.AddValue("MotorModel", field.Value);
                }

                // This is an exact type check, not "is". Subclasses such as DriveExportModel pass
                // the cast above but get no ModuleId entry here.
                if (data.GetType() == typeof(ModuleExportModel))
                {
                    export.AddValue("ModuleId", absModuleData.Module.ModuleID);
                }
            }
        }

        public string GetExportedData()
        {
            throw new NotSupportedException();
        }
    }
}
