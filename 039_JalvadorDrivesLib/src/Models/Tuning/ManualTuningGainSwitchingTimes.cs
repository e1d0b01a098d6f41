/*
 * Edits the two gain switching timing parameters: the waiting time and the position gain switching
 * time. LoadParameters reads each one through ReadParameter, keeps the returned
 * Component_Parameters editor, publishes its first parameter and raises the matching title.
 * GetEditorByParameter resolves a parameter to one of the two editors. Dispose clears both
 * parameters and disposes both editors.
 */
using System;
using System.Linq;
using Jalvador.DrivesLib.Models.Known;

namespace Jalvador.DrivesLib.Models.Tuning
{
    using Parameters = Jalvador.DrivesLib.Models.Known.Parameters;

    public class ManualTuningGainSwitchingTimes : ManualTuningGainSwitchingEditor
    {
        private Component_Parameters _switchingWaitingTimeParametereditor;
        private Component_Parameters _switchingTimeParameterEditor;
        private Parameter _switchingWaitingTime;
        private Parameter _switchingTime;

        /// <summary>
        /// Byte parameter numbers passed to ReadParameter and shown in the titles before loading.
        /// </summary>
        private readonly byte Pn122_Gain_Switching_Waiting_Time = (byte)Parameters.Instance.Gain_Switching_Waiting_Time;
        private readonly byte Pn125_Position_Gain_Switching_Time = (byte)Parameters.Instance.Position_Gain_Switching_Time;

        public ManualTuningGainSwitchingTimes(string key, string name, Module module) : base(key, name, module)
        {
        }

        public Parameter SwitchingWaitingTime
        {
            get { return _switchingWaitingTime; }
            set
            {
                if (_switchingWaitingTime != value)
                {
                    _switchingWaitingTime = value;
                    NotifyPropertyChanged("SwitchingWaitingTime");
                }
            }
        }
        /// <summary>
        /// Derived from SwitchingWaitingTime. It falls back to "Pn" plus the number until a
        /// parameter is loaded.
        /// </summary>
        public string SwitchingWaitingTimePnTitle
        {
            get { return (SwitchingWaitingTime != null) ? string.Format("Pn{0} {1}", SwitchingWaitingTime.Index, _switchingWaitingTime.DisplayName) : string.Format("Pn{0}", Pn122_Gain_Switching_Waiting_Time); }
        }

        public Parameter SwitchingTime
        {
            get { return _switchingTime; }
            set
            {
                if (_switchingTime != value)
                {
                    _switchingTime = value;
                    NotifyPropertyChanged("SwitchingTime");
                }
            }
        }
        public string SwitchingTimePnTitle
        {
            get { return (SwitchingTime != null) ? string.Format("Pn{0} {1}", SwitchingTime.Index, _switchingTime.DisplayName) : string.Format("Pn{0}", Pn125_Position_Gain_Switching_Time); }
        }

        public override void LoadParameters()
        {
            // In each pair the parameter must be set before its title is raised, because the title
            // reads that parameter.
            _switchingWaitingTimeParametereditor = ReadParameter(Pn122_Gain_Switching_Waiting_Time);
            // First throws if the editor returned no parameter.
            SwitchingWaitingTime = _switchingWaitingTimeParametereditor.Parameters.First();
            NotifyPropertyChanged("SwitchingWaitingTimePnTitle");

            _switchingTimeParameterEditor = ReadParameter(Pn125_Position_Gain_Switching_Time);
            SwitchingTime = _switchingTimeParameterEditor.Parameters.First();
            NotifyPropertyChanged("SwitchingTimePnTitle");
        }

        /// <summary>
        /// Needs both editors from LoadParameters. The waiting time editor is checked first, and an
        /// unknown parameter yields null.
        /// </summary>
        internal override Component_Parameters GetEditorByParameter(Parameter parameter)
        {
            if (_switchingWaitingTimeParametereditor.Parameters.Contains(parameter))
                return _switchingWaitingTimeParametereditor;
            if (_switchingTimeParameterEditor.Parameters.Contains(parameter))
                return _switchingTimeParameterEditor;
            return null;
        }

        public override void Dispose()
        {
            // Setting the properties to null raises change notifications, so bound views drop the
            // parameters before the editors are disposed.
            SwitchingWaitingTime = null;
            SwitchingTime = null;
            if (_switchingWaitingTimeParametereditor != null)
            {
                // The field is cleared before Dispose runs, so anything reached during disposal
                // already sees no editor.
                var waitingTimeEditor = _switchingWaitingTimeParametereditor;
                _switchingWaitingTimeParametereditor = null;
                waitingTimeEditor.Dispose();
            }
            if (_switchingTimeParameterEditor != null)
            {
                var switchingTimeEditor = _switchingTimeParameterEditor;
                _switchingTimeParameterEditor = null;
                switchingTimeEditor.Dispose();
            }

            base.Dispose();
        }
    }
}
