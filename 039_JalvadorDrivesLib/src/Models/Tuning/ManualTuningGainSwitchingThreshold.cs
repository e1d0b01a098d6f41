/*
 * Edits the single actual speed threshold parameter used for gain switching. LoadParameters reads
 * it into a Component_Parameters editor, publishes its first parameter as Threshold and refreshes
 * the title. GetEditorByParameter and Dispose work on that one editor.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Jalvador.DrivesLib.Models.Known;

namespace Jalvador.DrivesLib.Models.Tuning
{
    using Parameters = Jalvador.DrivesLib.Models.Known.Parameters;

    public class ManualTuningGainSwitchingThreshold : ManualTuningGainSwitchingEditor
    {
        private Component_Parameters _thresholdParameterEditor;
        private Parameter _threshold;
        /// <summary>
        /// WPF validation rule exposed for binding. Nothing in this class assigns it, so it stays
        /// null unless a caller sets it.
        /// </summary>
        private ValidationRule _thresholdValidationRule;

        private readonly byte Pn124_Actual_Speed_Threshold = (byte)Parameters.Instance.Actual_Speed_Threshold;

        public ManualTuningGainSwitchingThreshold(string key, string name, Module module) : base(key, name, module)
        {
        }

        public Parameter Threshold
        {
            get { return _threshold; }
            set
            {
                if (_threshold != value)
                {
                    _threshold = value;
                    NotifyPropertyChanged("Threshold");
                }
            }
        }

        public ValidationRule ThresholdValidationRule
        {
            get { return _thresholdValidationRule; }
            set
            {
                if (_thresholdValidationRule != value)
                {
                    _thresholdValidationRule = value;
                    NotifyPropertyChanged("ThresholdValidationRule");
                }
            }
        }
        public string ThresholdPnTitle
        {
            // Before LoadParameters it shows only "Pn" and the threshold parameter number.
            get { return (_threshold != null) ? string.Format("Pn{0} {1}", Threshold.Index, _threshold.DisplayName) : string.Format("Pn{0}", Pn124_Actual_Speed_Threshold); }
        }

        public override void LoadParameters()
        {
            _thresholdParameterEditor = ReadParameter(Pn124_Actual_Speed_Threshold);
            Threshold = _thresholdParameterEditor.Parameters.First();
            // Raised by name because the Threshold setter notifies only Threshold.
            NotifyPropertyChanged("ThresholdPnTitle");
        }

        /// <summary>
        /// Valid only after LoadParameters. Returns null for any parameter outside the threshold
        /// editor.
        /// </summary>
        internal override Component_Parameters GetEditorByParameter(Parameter parameter)
        {
            if (_thresholdParameterEditor.Parameters.Contains(parameter))
                return _thresholdParameterEditor;
            return null;
        }

        public override void Dispose()
        {
            // Cleared through the field rather than the property, so no Threshold notification is
            // raised here.
            _threshold = null;

            if (_thresholdParameterEditor != null)
            {
                _thresholdParameterEditor.Dispose();
                _thresholdParameterEditor = null;
            }
            base.Dispose();
        }
    }
}
