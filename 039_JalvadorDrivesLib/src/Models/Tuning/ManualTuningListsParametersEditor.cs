/*
 * Shows one of three parameter subsets of a tuning block, chosen by the ManualTuning gain switch
 * mode. The constructor builds subset editors for the first and second lists and keeps the base
 * editor for the full list. It then subscribes to ManualTuning, so mode changes swap
 * ParameterEditor and read-only changes reach all three editors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.DrivesLib.Models.Known;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public class ManualTuningListsParametersEditor : ListParametersEditorBase
    {
        private readonly Component_Parameters _firstParameterEditor;
        private readonly Component_Parameters _secondParameterEditor;
        private readonly Component_Parameters _allParameterEditor;
        private ManualTuning _manualTuning;

        public ManualTuningListsParametersEditor(string key, string name, ManualTuning manualTuning, IEnumerable<ushort> fParameters, IEnumerable<ushort> sParameters, IEnumerable<ushort> allParameters)
            : base(key, name, manualTuning.Module, allParameters)
        {
            _manualTuning = manualTuning;
            var parameters = _manualTuning.Module.GetComponent<Component_Parameters>();
            _firstParameterEditor = parameters.CreateSubSetEditor(fParameters);
            _secondParameterEditor = parameters.CreateSubSetEditor(sParameters);
            // Captured before SetActiveEditor replaces ParameterEditor, so the full-list editor
            // can be restored later.
            _allParameterEditor = ParameterEditor;
            _manualTuning.PropertyChanged += ManualTuning_PropertyChanged;
            SetActiveEditor();
        }
        
        void ManualTuning_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GainSwitchMode")
            {
                SetActiveEditor();
            }
            else if (e.PropertyName == "ReadOnly")
            {
                // All three editors are updated, not only the active one, so a subset swapped in
                // later already has the right read-only state.
                _firstParameterEditor.IsReadOnly = _manualTuning.ReadOnly;
                _secondParameterEditor.IsReadOnly = _manualTuning.ReadOnly;
                _allParameterEditor.IsReadOnly = _manualTuning.ReadOnly;
            }
        }

        /// <summary>
        /// Mode "0" shows the first list, "9" the second, and any other value the full list. For
        /// Position Control, "0" shows only Position_Loop_Gain, "9" only Second_Position_Loop_Gain,
        /// and any other mode both.
        /// </summary>
        private void SetActiveEditor()
        {
            if (_manualTuning.GainSwitchMode == "0")
                ParameterEditor = _firstParameterEditor;
            else if (_manualTuning.GainSwitchMode == "9")
                ParameterEditor = _secondParameterEditor;
            else
                ParameterEditor = _allParameterEditor;
        }

        public override void Dispose()
        {
            // ParameterEditor is detached before the three editors are disposed. The ManualTuning
            // handler is removed last, through a local copy taken after the field is cleared.
            ParameterEditor = null;
            _firstParameterEditor.Dispose();
            _secondParameterEditor.Dispose();
            _allParameterEditor.Dispose();
            base.Dispose();
            var manualTuning = _manualTuning;
            _manualTuning = null;
            if (manualTuning != null)
                manualTuning.PropertyChanged -= ManualTuning_PropertyChanged;
        }
    }
}
