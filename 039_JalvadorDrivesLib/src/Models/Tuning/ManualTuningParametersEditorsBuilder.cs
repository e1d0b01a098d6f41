/*
 * Creates and caches the editors for each named manual tuning block. BuildEditor returns the
 * cached editor for a key if there is one. Otherwise it picks parameter lists by key and builds a
 * single-list editor, a three-list editor that follows the gain switch mode, or one of the
 * dedicated gain switching editors, then caches the result. Mode group editors call BuildEditor
 * for their blocks, so a block shared by several modes is a single editor instance. The builder
 * owns every cached editor and disposes them in Dispose.
 */
using System;
using System.Collections.Generic;
using Jalvador.DrivesLib.Models.Known;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Models.Tuning
{
    using Parameters = Jalvador.DrivesLib.Models.Known.Parameters;

    public class ManualTuningParametersEditorsBuilder : IDisposable
    {
        /// <summary>
        /// Supplies the module for every editor and is passed to the gain mode and read-only
        /// helpers.
        /// </summary>
        private readonly ManualTuning _manualTuning;
        /// <summary>
        /// Three notch filters, each listed as frequency, depth and width.
        /// </summary>
        private readonly ushort[] _notchFilterParameters = new ushort[]
        {
           (ushort)Parameters.Instance.Notch_Filter_Frequency_1,
           (ushort)Parameters.Instance.Notch_Filter_Depth_1,
           (ushort)Parameters.Instance.Notch_Filter_Width_1,
           (ushort)Parameters.Instance.Notch_Filter_Frequency_2,
           (ushort)Parameters.Instance.Notch_Filter_Depth_2,
           (ushort)Parameters.Instance.Notch_Filter_Width_2,
           (ushort)Parameters.Instance.Notch_Filter_Frequency_3,
           (ushort)Parameters.Instance.Notch_Filter_Depth_3,
           (ushort)Parameters.Instance.Notch_Filter_Width_3
        };

        /// <summary>
        /// The second notch filter's parameters, handed to a ParamsReadOnlyBehavior for the Notch
        /// filter block; that behavior decides when they become read-only.
        /// </summary>
        private readonly ushort[] _notchFilterReadOnlyOnVibrationSuppression = new ushort[]
        {
           (ushort)Parameters.Instance.Notch_Filter_Frequency_2,
           (ushort)Parameters.Instance.Notch_Filter_Depth_2,
           (ushort)Parameters.Instance.Notch_Filter_Width_2
        };

        private readonly ushort[] _antiResonanceFilterParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Vibration_Suppression_Frequency,
            (ushort)Parameters.Instance.Vibration_Suppression_Damping,
        };

        /// <summary>
        /// Holds the same two parameters as the full anti-resonance list, so the read-only behavior
        /// covers the whole block.
        /// </summary>
        private readonly ushort[] _antiResonanceFilterReadOnlyOnVibrationSuppression = new ushort[]
        {
            (ushort)Parameters.Instance.Vibration_Suppression_Frequency,
            (ushort)Parameters.Instance.Vibration_Suppression_Damping,
        };

        /// <summary>
        /// The first, second and all lists are passed together to
        /// ManualTuningListsParametersEditor, which shows one of them depending on the gain switch
        /// mode.
        /// </summary>
        private readonly ushort[] _positionControlFirstSet = new ushort[]
        {
            (ushort)Parameters.Instance.Position_Loop_Gain
        };

        private readonly ushort[] _positionControlSecondSet = new ushort[]
        {
            (ushort)Parameters.Instance.Second_Position_Loop_Gain
        };

        private readonly ushort[] _positionControlAll = new ushort[]
        {
            (ushort)Parameters.Instance.Position_Loop_Gain,
            (ushort)Parameters.Instance.Second_Position_Loop_Gain
        };

        private readonly ushort[] _speedFeedForwardParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Speed_Feed_Forward,
            (ushort)Parameters.Instance.Speed_Feed_Forward_Filter_Time_Constant
        };

        /// <summary>
        /// The single model following coefficient that the Follow variant edits in place of the
        /// plain feed-forward pair.
        /// </summary>
        private readonly ushort[] _speedFeedForwardFollowParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Model_Following_Control_Speed_Feedforward_Coefficient
        };

        private readonly ushort[] _speedControlFirstSetParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Speed_Loop_Gain,
            (ushort)Parameters.Instance.Speed_Loop_Integral_Time,
            (ushort)Parameters.Instance.Moment_of_Inertia_Ratio
        };

        /// <summary>
        /// Moment_of_Inertia_Ratio is in both the first and second sets, so it is visible in every
        /// gain switch mode. For example, mode "9" shows it with the second speed loop gain and the
        /// second integral time.
        /// </summary>
        private readonly ushort[] _speedControlSecondSetParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Moment_of_Inertia_Ratio,
            (ushort)Parameters.Instance.Second_Speed_Loop_Gain,
            (ushort)Parameters.Instance.Second_Speed_Loop_Integral_Time
        };

        /// <summary>
        /// Union of the two sets, with the shared inertia ratio listed once. Shown when the mode is
        /// neither "0" nor "9".
        /// </summary>
        private readonly ushort[] _speedControlAllParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Speed_Loop_Gain,
            (ushort)Parameters.Instance.Speed_Loop_Integral_Time,
            (ushort)Parameters.Instance.Moment_of_Inertia_Ratio,
            (ushort)Parameters.Instance.Second_Speed_Loop_Gain,
            (ushort)Parameters.Instance.Second_Speed_Loop_Integral_Time
        };

        private readonly ushort[] _torqueFilterFirstSetParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Torque_Reference_Filter_Time_Constant
        };

        private readonly ushort[] _torqueFilterSecondSetParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Second_Torque_Reference_Filter_Time_Constant
        };

        private readonly ushort[] _torqueFilterAllParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Torque_Reference_Filter_Time_Constant,
            (ushort)Parameters.Instance.Second_Torque_Reference_Filter_Time_Constant
        };

        private readonly ushort[] _torgueLimitParameters = new ushort[]
        {
           (ushort)Parameters.Instance.Forward_Internal_Torque_Limit,
           (ushort)Parameters.Instance.Reverse_Internal_Torque_Limit,
        };

        private readonly ushort[] _speedFilterParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Speed_Feedback_Filter_Time
        };

        private readonly ushort[] _torqueFeedForwardParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Torque_Feed_Forward,
            (ushort)Parameters.Instance.Torque_Feed_Forward_Filter_Time_Constant
        };

        private readonly ushort[] _torqueFeedForwardFollowParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Model_Following_Control_Torque_Feedforward_Coefficient
        };

        private readonly ushort[] _mixedDeviationCalculationAndAlarmParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Position_Deviation_Overflow_Warning_Level,
            (ushort)Parameters.Instance.Position_Deviation_Reset_Level_at_Fully_Closed_loop_Control,
        };


        private readonly ushort[] _modelTrackingControlParameters = new ushort[]
        {
            (ushort)Parameters.Instance.Model_Following_Control_Gain,
            (ushort)Parameters.Instance.Anti_Resonance_Frequency_For_Jitter_Suppression,
        };
        
        /// <summary>
        /// Cache of built editors by block key. BuildEditor fills it and Dispose empties it.
        /// </summary>
        private IDictionary<string, ParametersEditorBase> _builderEditors = new Dictionary<string, ParametersEditorBase>
        {
        };

        public ManualTuningParametersEditorsBuilder(ManualTuning manualTuning)
        {
            _manualTuning = manualTuning;
        }

        /// <summary>
        /// A cached key returns the same instance without rebuilding. An unrecognised key leaves
        /// editor null, and that null is cached and returned, so later calls with that key also
        /// return null. Add cannot meet an existing key here, because a cached key has already
        /// returned early.
        /// </summary>
        public ParametersEditorBase BuildEditor(string key)
        {
            ParametersEditorBase editor = null;
            if (_builderEditors.TryGetValue(key, out editor))
                return editor;
            switch (key)
            {
                // Blocks with a second gain set use the three-list editor; the others get one
                // fixed list.
                case "Position Control":
                    editor = BuildListsEditor(key, Localizable.StrPositionControl, _positionControlFirstSet, _positionControlSecondSet, _positionControlAll);
                    break;

                case "Speed Feed Forward":
                    editor = BuildListEditor(key, Localizable.StrSpeedFeedforward, _speedFeedForwardParameters);
                    break;
                // The Follow variants share the caption of their plain feed-forward blocks but
                // edit the model following coefficient instead.
                case "Speed Feed Forward Follow":
                    editor = BuildListEditor(key, Localizable.StrSpeedFeedforward, _speedFeedForwardFollowParameters);
                    break;
                case "Model Tracking Control":
                    editor = BuildListEditor(key, Localizable.StrModelTrackingControl, _modelTrackingControlParameters);
                    break;

                case "Speed control":
                    editor = BuildListsEditor(key, Localizable.StrSpeedControl, _speedControlFirstSetParameters, _speedControlSecondSetParameters, _speedControlAllParameters);
                    break;

                case "Torque feed forward":
                    editor = BuildListEditor(key, Localizable.StrTorqueFeedforward, _torqueFeedForwardParameters);
                    break;
                case "Torque feed forward Follow":
                    editor = BuildListEditor(key, Localizable.StrTorqueFeedforward, _torqueFeedForwardFollowParameters);
                    break;
                case "Torque filter":
                    editor = BuildListsEditor(key, Localizable.StrTorqueFilter, _torqueFilterFirstSetParameters, _torqueFilterSecondSetParameters, _torqueFilterAllParameters);
                    break;

                case "Torque limit":
                    editor = BuildListEditor(key, Localizable.StrTorqueLimit, _torgueLimitParameters);
                    break;

                case "Speed filter":
                    editor = BuildListEditor(key, Localizable.StrSpeedFilter, _speedFilterParameters);
                    break;

                // The notch and anti-resonance blocks add a read-only behavior covering part or
                // all of their parameters.
                case "Notch filter":
                    editor = BuildListEditor(key, Localizable.StrNotchFilterCaption, _notchFilterParameters,
                        new ParamsReadOnlyBehavior(_manualTuning, _notchFilterReadOnlyOnVibrationSuppression));
                    break;
                case "Anti-resonance filter":
                    editor = BuildListEditor(key, Localizable.StrAntiResonanceFilter, _antiResonanceFilterParameters,
                        new ParamsReadOnlyBehavior(_manualTuning, _antiResonanceFilterReadOnlyOnVibrationSuppression));
                    break;

                // The gain switching blocks get dedicated editors, which read their own parameters
                // from the module when LoadParameters runs.
                case "Gain Switching Times":
                    editor = new ManualTuningGainSwitchingTimes(key, Localizable.StrGainSwitchingTimes, _manualTuning.Module);
                    break;
                case "Gain Switching Level & Hysteresis":
                    editor = new ManualTuningGainSwitchingLevelAndHysteresis(key, Localizable.StrGainSwitchingLevelAndHysteresis, _manualTuning.Module);
                    break;
                case "Gain Switching Actual Speed Threshold":
                    editor = new ManualTuningGainSwitchingThreshold(key, Localizable.StrGainSwitchingActualSpeedThreshold, _manualTuning.Module);
                    break;
                case "Mixed Deviation Calculation & Alarm":
                    editor = BuildListEditor(key, Localizable.StrMixedDeviationCalculationAndAlarm, _mixedDeviationCalculationAndAlarmParameters);
                    break;
            }
            _builderEditors.Add(key, editor);
            return editor;
        }

        /// <summary>
        /// Passes the ManualTuning instance so the editor can follow GainSwitchMode and ReadOnly
        /// changes.
        /// </summary>
        private ManualTuningListsParametersEditor BuildListsEditor(string key, string name, ushort[] fParameters, ushort[] sParameters, ushort[] allParameters)
        {
            return new ManualTuningListsParametersEditor(key, name, _manualTuning, fParameters, sParameters, allParameters);
        }

        /// <summary>
        /// readOnlyBehavior defaults to null for blocks without special read-only handling.
        /// </summary>
        private ListParametersEditor BuildListEditor(string key, string name, ushort[] parameters, ParamsReadOnlyBehavior readOnlyBehavior = null)
        {
            return new ListParametersEditor(key, name, _manualTuning.Module, parameters, readOnlyBehavior);
        }

        /// <summary>
        /// Disposes each cached editor once, even if several groups hold it, then empties the
        /// cache. The groups themselves only clear their lists.
        /// </summary>
        public void Dispose()
        {
            foreach (var editorsValue in _builderEditors.Values)
            {
                editorsValue.Dispose();
            }
            _builderEditors.Clear();
        }
    }
}
