/*
 * Full-closed manual tuning editor that hands its fixed list of block names, together with the
 * context's supported blocks, to the group editor base.
 */
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public class ManualTuningFullClosedMode : ManualTuningGroupParameterEditorBase
    {
        /// <summary>
        /// Static, so one list is shared by every instance. The base receives the names in this
        /// order.
        /// </summary>
        private static readonly string[] _fullClosedModeEditors = {
            "Speed Feed Forward",
            "Position Control",
            "Torque feed forward",
            "Speed control",
            "Anti-resonance filter",
            "Speed filter",
            "Notch filter",
            "Torque filter",
            "Torque limit",
            "Mixed Deviation Calculation & Alarm"
        };

        public ManualTuningFullClosedMode(string key, string name, ManualTuningParametersEditorsBuilder builder, IEnumerable<string> supportedTuningBlocks) : base(key, name, builder, supportedTuningBlocks, _fullClosedModeEditors)
        {
        } 
    }
}
