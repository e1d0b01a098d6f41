/*
 * Tuning group for speed control mode. Its seven blocks leave out position control and speed
 * feed-forward and start with torque feed-forward. The base keeps only the supported blocks, in
 * this order.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public class ManualTuningSpeedCtrlMode : ManualTuningGroupParameterEditorBase
    {
        private static string[] _speedCtrlModeEditors = new string[]
                {
                    "Torque feed forward",
                    "Speed control",
                    "Anti-resonance filter",
                    "Speed filter",
                    "Notch filter",
                    "Torque filter",
                    "Torque limit"
                };

        public ManualTuningSpeedCtrlMode(string key, string name, ManualTuningParametersEditorsBuilder builder, IEnumerable<String> supportedTuningBlocks) :
            base(key, name, builder, supportedTuningBlocks, _speedCtrlModeEditors)
        {
        }
    }
}
