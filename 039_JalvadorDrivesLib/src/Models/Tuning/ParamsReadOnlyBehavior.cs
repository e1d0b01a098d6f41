/*
 * Makes a fixed set of parameters read-only in a parameter editor whenever the manual tuning's
 * OnlineVibrationSuppression changes, following that flag's value. RegisterParameterEditor must be
 * called before such a change, because the handler goes through the registered editor.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.DrivesLib.Models.Tuning
{

    public class ParamsReadOnlyBehavior : EditorBehavior
    {
        IEnumerable<ushort> _readonlyParameters;
        Component_Parameters _parameterEditor;

        public ParamsReadOnlyBehavior(TuningBase tuning, IEnumerable<ushort> readonlyParameters)
            : base(tuning)
        {
            _readonlyParameters = readonlyParameters;
            // The subscription is removed in Dispose, so this behavior stops reacting once
            // disposed.
            ManualTuning.PropertyChanged += ManualTuning_PropertyChanged;
        }

        void ManualTuning_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OnlineVibrationSuppression")
            {
                SetReadOnly(ManualTuning.OnlineVibrationSuppression.Value);
            }
        }

        private void SetReadOnly(bool isReadOnly)
        {
            // The join keeps only editor parameters whose number is in the list. Listed numbers
            // with no matching parameter are skipped.
            _parameterEditor.Parameters
                .Join(_readonlyParameters, parameter => parameter.Info.number, infoId => infoId, (parameter, infoId) => parameter)
                .ToList().ForEach(item => item.IsReadOnly = isReadOnly);
        }

        public void RegisterParameterEditor(Component_Parameters parameterEditor)
        {
            _parameterEditor = parameterEditor;
        }

        public override void Dispose()
        {
            _parameterEditor = null;
            _readonlyParameters = null;

            // Unsubscribes only when ManualTuning is present, then lets the base class finish
            // disposal.
            if (this.ManualTuning != null)
            {
                this.ManualTuning.PropertyChanged -= ManualTuning_PropertyChanged;
            }
            base.Dispose();
        }
    }
}
