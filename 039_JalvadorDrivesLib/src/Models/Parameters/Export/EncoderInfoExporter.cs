/*
 * Exports a module's encoder readings. It asks the module's encoder component to fill its encoder
 * information through the communications context. It then writes one "Encoder" child per entry,
 * with index, name, raw value and units, inside a single "Encoders" child. Nothing is written when
 * the item is not a module model, the module has no encoder component, filling reports failure, or
 * the list is null or empty.
 */
using System;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    class EncoderInfoExporter : IItemExporter
    {
        public void Export(ItemExportModelBase  data, IDataExport export, ICommunicationsContext oc)
        {
            var moduleExport = data as ModuleExportModel;

            if (moduleExport!=null)
            {
                var componentEncoder = moduleExport.Module.GetComponent<Component_Encoder>();

                if (componentEncoder != null)
                {
                    // The checks short-circuit, so GetEncoderInfos is consulted only after
                    // FillEncoderInformation returns true.
                    if (componentEncoder.FillEncoderInformation(oc, 2) && 
                        componentEncoder.GetEncoderInfos() != null &&
                        componentEncoder.GetEncoderInfos().Any())
                    {
                        // The "Encoders" child is created only after the checks pass, so an empty
                        // encoder list leaves no empty container behind.
                        using (var encoderExports = export.CreateExporter("Encoders"))
                        {
                            foreach (var encoder in componentEncoder.GetEncoderInfos())
                            {
                                using (var encoderExport = encoderExports.CreateExporter("Encoder"))
                                {
                                    encoderExport.AddValue("Index", encoder.Index.ToString());
                                    encoderExport.AddValue("Name", encoder.Name);
                                    encoderExport.AddValue("Value", encoder.Value.RawValue);
                                    encoderExport.AddValue("Units", encoder.Value.Units);
                                }
                            }
                        }
                    }

                }                
            }
        }

        public string GetExportedData()
        {
            throw new NotSupportedException();
        }
    }
}
