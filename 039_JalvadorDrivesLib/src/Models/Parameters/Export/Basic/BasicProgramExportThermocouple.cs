/*
 * Adapts the base BASIC startup-program export to thermocouple modules. The section titles, the
 * "tc" end-of-slot label and prefix, and the template resource name all come from this class. It
 * also declares the variables used. Because the reset hook is empty, no drive-style reset block is
 * written.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Export.Basic;

using System.Collections.Generic;
using System.Text;

public class BasicProgramExportThermocouple : BasicProgramExport
{
    private const string _sectionName = "Jalvador Thermocouple Section - Slot {0} Address {1}";
    private const string _sectionCoWrite = "Jalvador Thermocouple Write Parameters Section";
    private const string _lableEndSlotSettings = "tc_slot_{0}_addr_{1}_end";

    /// <summary>
    /// The same variables as the RTD and P37X exporters. There is no reset_drive, which only the
    /// drive exporter uses.
    /// </summary>
    private static Dictionary<string, HashSet<string>> _variables = new()
    {
        {"INTEGER", new () {  "naxis", "nslot", "naddress", "coe_index", "coe_sub_index", "coe_type", "vr_var", "err_chan", "vr_ethercat_state", "nretry", "nmaxretry" } },
        {"BOOLEAN", new () {  "wr_err", "need_reset", "ethercat_result" } },
        {"FLOAT", new () {  "coe_value" } }
    };

    /// <summary>
    /// The label format fills {0} with the slot and {1} with the address. Slot 2, address 5 gives
    /// tc_slot_2_addr_5_end.
    /// </summary>
    public BasicProgramExportThermocouple() : base(_sectionName, _sectionCoWrite, _lableEndSlotSettings, "tc") { }

    protected override string TemplatePathName => "Jalvador.DrivesLib.Models.Parameters.Export.Basic.Thermocouple_STARTUPProgramTemplate.txt";

    /// <summary>
    /// Nothing is written here, so thermocouple sections have no reset block.
    /// </summary>
    protected override void WriteResetLogic(ModuleExportModel module, StringBuilder sectionContent)
    {
    }
    protected override void WriteInitResetLogic(StringBuilder sectionContent, ushort errorChannel)
    {
        // Emits the init line. Error channel 0 gives: vr_var = 0:err_chan = 0:need_reset=FALSE.
        sectionContent.Append("vr_var = 0:err_chan = ").Append(errorChannel)
            .AppendLine(":need_reset=FALSE");
    }

    protected override Dictionary<string, HashSet<string>> Variables => _variables;
}
