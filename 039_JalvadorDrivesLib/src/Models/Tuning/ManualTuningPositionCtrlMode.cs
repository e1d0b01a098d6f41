/*
 * Tuning group for position control mode, with nine blocks from speed feed-forward to torque limit
 * that use the plain feed-forward editors. The base builds editors only for blocks that are also
 * in the supported list, keeping this order.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public class ManualTuningPositionCtrlMode : ManualTuningGroupParameterEditorBase
    {

        private static string[] _positionCtrlModeEditors = new string[]
                {
                    "Speed Feed Forward",
                    "Position Control",
                    "Torque feed forward",
                    "Speed control",
                    "Anti-resonance filter",
                    "Speed filter",
                    "Notch filter",
                    "Torque filter",
                    "Torque limit"
                };
        
        public ManualTuningPositionCtrlMode(string key, string name, ManualTuningParametersEditorsBuilder builder, IEnumerable<String> supportedTuningBlocks) :
            base(key, name, builder, supportedTuningBlocks, _positionCtrlModeEditors)
        {
        }

    }
    
}
