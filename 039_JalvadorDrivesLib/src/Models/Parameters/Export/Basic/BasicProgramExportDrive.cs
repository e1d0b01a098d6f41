/*
 * Adapts the shared BASIC startup-program export to drive modules. It gives the base class section
 * titles, an end-of-slot label format, the name of an embedded template and the declared
 * variables. Unlike the P37X, RTD and thermocouple exporters, it overrides the reset hook. The
 * block it emits writes a fixed value to the object behind function descriptor 34 and then calls
 * the restart subroutines.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Export.Basic;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XSD;

public class BasicProgramExportDrive : BasicProgramExport
{
    private const string _sectionName = "Jalvador Drives Section - Slot {0} Address {1}";
    private const string _sectionCoWrite = "Jalvador Drives Write Parameters Section";
    private const string _lableEndSlotSettings = "td_slot_{0}_addr_{1}_end";

    /// <summary>
    /// Variables used by the emitted section, grouped by BASIC type. The BOOLEAN list adds
    /// reset_drive, which the reset block tests.
    /// </summary>
    private static Dictionary<string, HashSet<string>> _variables = new()
    {
        {"INTEGER", new () {  "naxis", "nslot", "naddress", "coe_index", "coe_sub_index", "coe_type", "vr_var", "err_chan", "vr_ethercat_state", "nretry", "nmaxretry" } },
        {"BOOLEAN", new () {  "wr_err", "need_reset", "reset_drive", "ethercat_result" } },
        {"FLOAT", new () {  "coe_value" } }
    };

    /// <summary>
    /// The section and label formats take the slot in {0} and the address in {1}. "td" is the
    /// prefix passed to the base.
    /// </summary>
    public BasicProgramExportDrive() : base(_sectionName, _sectionCoWrite, _lableEndSlotSettings, "td") { }

    protected override string TemplatePathName => "Jalvador.DrivesLib.Models.Parameters.Export.Basic.JalvadorDrives_STARTUPProgramTemplate.txt";

    protected override void WriteResetLogic(ModuleExportModel module, StringBuilder sectionContent)
    {
        // FirstOrDefault gives null when the module has no descriptor numbered 34. In that case no
        // reset block is written.
        deviceParameter_t functionDescriptor = module.Module.ModuleData.FunctionDescriptors.FirstOrDefault(f => f.number == 34u);
        if (functionDescriptor is not null)
        {
            DriveValue value = new(functionDescriptor, new ParameterValue_Direct(functionDescriptor, null), null);
            // The returned info must hold the keys index, sub_index and type. Indexing a missing
            // key throws.
            IDictionary<string, string> addrValue = module.Module.Drive.DataLink.GetObjectAddressInfo(value);
            string coeIndex = ParameterExporter.IndexFormater(addrValue["index"]);
            string coeSubIndex = ParameterExporter.SubIndexFormater(addrValue["sub_index"]);
            string coeType = addrValue["type"];
            // The value written on reset is this hex-formatted constant, not the parameter's
            // current value.
            string coeValue = Singleton<ParameterValueFormatter_ToHex>.Instance.ParseValue("5354");

            sectionContent.AppendLine();
            // In the emitted BASIC, when reset_drive is true, one colon-separated line loads the
            // coe_* variables. The restart and add-slot subroutines are called after it.
            sectionContent.AppendLine("IF reset_drive THEN");
            sectionContent.AppendLine($"coe_index={coeIndex}:coe_sub_index={coeSubIndex}:coe_type={coeType}:coe_value={coeValue}");
            sectionContent.AppendLine("GOSUB td_restart_drive");
            sectionContent.AppendLine("GOSUB td_add_slot_for_restart");
            sectionContent.AppendLine("ENDIF");
        }
    }
    protected override void WriteInitResetLogic(StringBuilder sectionContent, ushort errorChannel)
    {
        // This line also clears reset_drive, so the reset block above only runs if later code sets
        // it.
        sectionContent.AppendLine($"vr_var = 0:err_chan = {errorChannel}:need_reset=FALSE:reset_drive=FALSE");
    }

    protected override Dictionary<string, HashSet<string>> Variables => _variables;
}
