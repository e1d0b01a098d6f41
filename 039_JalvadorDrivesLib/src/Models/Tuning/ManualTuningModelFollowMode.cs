/*
 * Tuning group for model following control mode. Its block list uses the Follow variants of speed
 * and torque feed-forward and adds Model Tracking Control. The base keeps only the blocks that are
 * also supported, in this order.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public class ManualTuningModelFollowMode : ManualTuningGroupParameterEditorBase
    {
        private static string[] _modelFollowModeEditors = new string[]
                {
                    "Speed Feed Forward Follow",
                    "Position Control",
                    "Torque feed forward Follow",
                    "Speed control",
                    "Anti-resonance filter",
                    "Speed filter",
                    "Notch filter",
                    "Torque filter",
                    "Torque limit",
                    "Model Tracking Control"
                };
        
        public ManualTuningModelFollowMode(string key, string name, ManualTuningParametersEditorsBuilder builder, IEnumerable<String> supportedTuningBlocks) :
            base(key, name, builder, supportedTuningBlocks, _modelFollowModeEditors)
        {
        }
    }
}
