/*
 * Adapts the base BASIC startup-program export to P37X modules. It supplies the section titles,
 * the slot end-label format with the "p37x" prefix, the template resource name and the declared
 * variables. The reset hook is empty, so these sections contain no reset block.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Export.Basic;

using System.Collections.Generic;
using System.Text;

public class BasicProgramExportP37X : BasicProgramExport
{
    private const string _sectionName = "Jalvador P37X Section - Slot {0} Address {1}";
    private const string _sectionCoWrite = "Jalvador P37X Write Parameters Section";
    private const string _lableEndSlotSettings = "p37x_slot_{0}_addr_{1}_end";

    /// <summary>
    /// These are the drive exporter's names without reset_drive. No reset logic here refers to it.
    /// </summary>
    private static Dictionary<string, HashSet<string>> _variables = new()
    {
        {"INTEGER", new () {  "naxis", "nslot", "naddress", "coe_index", "coe_sub_index", "coe_type", "vr_var", "err_chan", "vr_ethercat_state", "nretry", "nmaxretry" } },
        {"BOOLEAN", new () {  "wr_err", "need_reset", "ethercat_result" } },
        {"FLOAT", new () {  "coe_value" } }
    };

    public BasicProgramExportP37X() : base(_sectionName, _sectionCoWrite, _lableEndSlotSettings, "p37x") { }

    protected override string TemplatePathName => "Jalvador.DrivesLib.Models.Parameters.Export.Basic.P37X_STARTUPProgramTemplate.txt";

    /// <summary>
    /// Left empty, so nothing is appended for P37X modules.
    /// </summary>
    protected override void WriteResetLogic(ModuleExportModel module, StringBuilder sectionContent)
    {
    }
    protected override void WriteInitResetLogic(StringBuilder sectionContent, ushort errorChannel)
    {
        // Writes one line. For error channel 3 it reads: vr_var = 0:err_chan = 3:need_reset=FALSE.
        sectionContent.Append("vr_var = 0:err_chan = ").Append(errorChannel)
            .AppendLine(":need_reset=FALSE");
    }

    protected override Dictionary<string, HashSet<string>> Variables => _variables;
}
