using System;
using System.Linq;
using Jalvador.DrivesLib.Models.Known;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Models.Tuning
{
    /// <summary>
    /// Tuning-less mode: the drive tunes itself; the user may set its advanced parameters (servo rigidity and the
    /// moment of inertia ratio) and the online vibration suppression.
    /// </summary>
    public class TuningLess : TuningCore
    {
        private Component_Parameters _parameterEditor;

        public TuningLess(Module module)
            : base(module)
        {
        }

        /// <summary>
        /// The advanced parameters the drive has; null before the settings are read or when it has none.
        /// </summary>
        public Component_Parameters ParameterEditor
        {
            get { return _parameterEditor; }
            private set
            {
                if (!ReferenceEquals(_parameterEditor, value))
                {
                    _parameterEditor = value;
                    NotifyPropertyChanged("ParameterEditor");
                }
            }
        }

        public override void ReadTuningSettings()
        {
            base.ReadTuningSettings();
            if (ParameterEditor == null)
            {
                var parameters = Module.GetComponent<Component_Parameters>();
                var editor = parameters?.CreateSubSetEditor(new[] { (ushort)Known.Parameters.Instance.Servo_Rigidity, (ushort)Known.Parameters.Instance.Moment_of_Inertia_Ratio });
                if (editor != null && editor.Parameters.Any())
                {
                    editor.IsReadOnly = ReadOnly;
                    ParameterEditor = editor;
                }
                else
                {
                    editor?.Dispose();
                }
            }
            ParameterEditor?.ReadParametersAsync();
        }

        protected override void OnReadOnlyChanged()
        {
            base.OnReadOnlyChanged();
            if (ParameterEditor != null)
            {
                ParameterEditor.IsReadOnly = ReadOnly;
            }
        }

        /// <summary>
        /// Writes the advanced parameters; refused while any of them holds an invalid value.
        /// </summary>
        public void ApplyAdvancedParameters()
        {
            if (ParameterEditor == null)
                throw new ApplicationException(Localizable.StrTuningLessNoParameters);
            if (ParameterEditor.HasNotValidParametersValue())
                throw new ApplicationException(Localizable.StrSetupTuningLessWrongParametersValues);

            ParameterEditor.WriteParameters(ParameterEditor.Parameters);
        }

        /// <summary>
        /// Writes the online vibration suppression the user chose, where the drive has it.
        /// </summary>
        public void ApplyOnlineVibrationSuppresion()
        {
            if (OnlineVibrationSuppression.HasValue && Module.GetComponent<Component_Tuning>().IsOnlineVibrationSuppressionSupported)
            {
                SaveFunctionValue(RalvaToFunctionConstants.TUNE_AUTONOTCH_EN_ADDR, OnlineVibrationSuppression.Value ? "1" : "0");
            }
        }

        public override void Dispose()
        {
            var editor = ParameterEditor;
            ParameterEditor = null;
            editor?.Dispose();
            base.Dispose();
        }
    }
}
