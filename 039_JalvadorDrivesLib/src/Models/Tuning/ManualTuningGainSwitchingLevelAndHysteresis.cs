/*
 * Edits the gain switching level and hysteresis parameters and keeps the chart axis captions in
 * step with the gain switch mode. LoadParameters must run first. It reads both parameters through
 * ReadParameter, keeps the returned Component_Parameters editors, publishes their first parameter,
 * fetches the mode parameter and subscribes to changes on its value. After that, each DisplayValue
 * change reruns UpdateAxesLabels, which sets the three caption properties. GetEditorByParameter
 * maps a parameter back to the editor that holds it, and Dispose releases the editors and the
 * subscription.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Jalvador.DrivesLib.Models.Known;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Models.Tuning
{
    using Parameters = Jalvador.DrivesLib.Models.Known.Parameters;

    public class ManualTuningGainSwitchingLevelAndHysteresis : ManualTuningGainSwitchingEditor
    {
        /// <summary>
        /// Editors returned by ReadParameter. They are set only in LoadParameters, searched by
        /// GetEditorByParameter, and disposed and cleared in Dispose.
        /// </summary>
        private Component_Parameters _levelParameterEditor;
        private Component_Parameters _hysteresisParameterEditor;
        private Parameter _level;
        private Parameter _hysteresis;
        /// <summary>
        /// Mode parameter whose value drives the axis captions. It is kept so Dispose can detach
        /// the handler added in LoadParameters.
        /// </summary>
        private Parameter _gainSwithMode;
        /// <summary>
        /// Parameter numbers are narrowed to byte for ReadParameter and used as the title fallback
        /// before loading. The mode number stays ushort for GetParameter.
        /// </summary>
        private readonly byte Pn123_Gain_Switching_Level = (byte)Parameters.Instance.Gain_Switching_Level;
        private readonly byte Pn126_Gain_Switching_Hysteresis = (byte)Parameters.Instance.Gain_Switching_Hysteresis;
        private readonly ushort Pn121_Gain_Switch_Mode = (ushort)Parameters.Instance.Gain_Switch_Mode;
        private string _axisYLabelTop = string.Empty;
        private string _axisYLabelBottom = string.Empty;
        private string _axisXLabel = string.Empty;

        public ManualTuningGainSwitchingLevelAndHysteresis(string key, string name, Module module) : base(key, name, module)
        {
        }

        public Parameter Level
        {
            get { return _level; }
            set
            {
                if (_level != value)
                {
                    _level = value;
                    NotifyPropertyChanged(nameof(Level));
                }
            }
        }
        /// <summary>
        /// Derived from Level, so the Level setter does not raise it and LoadParameters raises it
        /// by name. Before loading it shows only "Pn" and the level number.
        /// </summary>
        public string LevelPnTitle
        {
            get { return (Level != null) ? string.Format("Pn{0} {1}", Level.Index, Level.DisplayName) : string.Format("Pn{0}", Pn123_Gain_Switching_Level); }
        }


        public Parameter Hysteresis
        {
            get { return _hysteresis; }
            set
            {
                if (_hysteresis != value)
                {
                    _hysteresis = value;
                    NotifyPropertyChanged(nameof(Hysteresis));
                }
            }
        }
        public string HysteresisPnTitle
        {
            get { return (Hysteresis != null) ? string.Format("Pn{0} {1}", Hysteresis.Index, Hysteresis.DisplayName) : string.Format("Pn{0}", Pn126_Gain_Switching_Hysteresis); }
        }

        public string AxisYLabelTop
        {
            get { return _axisYLabelTop; }
            set
            {
                if (_axisYLabelTop != value)
                {
                    _axisYLabelTop = value;
                    NotifyPropertyChanged(nameof(AxisYLabelTop));
                }
            }
        }
        public string AxisYLabelBottom
        {
            get { return _axisYLabelBottom; }
            set
            {
                if (_axisYLabelBottom != value)
                {
                    _axisYLabelBottom = value;
                    NotifyPropertyChanged(nameof(AxisYLabelBottom));
                }
            }
        }
        public string AxisXLabel
        {
            get { return _axisXLabel; }
            set
            {
                if (_axisXLabel != value)
                {
                    _axisXLabel = value;
                    NotifyPropertyChanged(nameof(AxisXLabel));
                }
            }
        }

        /// <summary>
        /// Needs _gainSwithMode, so it can run only after LoadParameters. The defaults are an empty
        /// X caption, gain on top and second gain below, and mode values outside "2" to "8" keep
        /// them. For example, "3" gives the position deviation caption with the default Y order.
        /// "8" uses the position reference caption, which "6" also uses, and swaps the two Y
        /// captions.
        /// </summary>
        private void UpdateAxesLabels()
        {
            var xAxis = string.Empty;
            var yLabelTop = Localizable.StrGain;
            var yLabelBottom = Localizable.StrSecondGain;
            switch (_gainSwithMode.Value.DisplayValue)
            {
                // Torque reference
                case "2":
                    xAxis = Localizable.StrAxisTorqueReference;
                    break;

                case "3":
                    xAxis = Localizable.StrAxisPositionDeviation;
                    break;

                case "4":
                    xAxis = Localizable.StrAxisAcceleration;
                    break;

                case "5":
                    xAxis = Localizable.StrAxisSpeedReference;
                    break;

                case "6":
                    xAxis = Localizable.StrAxisPositionReference;
                    break;

                case "7":
                    xAxis = Localizable.StrAxisActualSpeed;
                    break;

                case "8":
                    xAxis = Localizable.StrAxisPositionReference;
                    // Mode "8" is the only case that changes the Y captions, putting the second
                    // gain on top.
                    yLabelTop = Localizable.StrSecondGain;
                    yLabelBottom = Localizable.StrGain;
                    break;

            }
            // Each setter raises PropertyChanged only when its caption actually changes.
            AxisYLabelTop = yLabelTop;
            AxisYLabelBottom = yLabelBottom;
            AxisXLabel = xAxis;

        }

        /// <summary>
        /// Each title is raised after its parameter is set, because the title reads that property.
        /// The handler is attached before the first UpdateAxesLabels call, so the captions match
        /// both the current mode and every later one.
        /// </summary>
        public override void LoadParameters()
        {
            _levelParameterEditor = ReadParameter(Pn123_Gain_Switching_Level);
            // First takes the parameter the editor was read for and throws if the editor holds
            // none.
            Level = _levelParameterEditor.Parameters.First();
            NotifyPropertyChanged("LevelPnTitle");

            _hysteresisParameterEditor = ReadParameter(Pn126_Gain_Switching_Hysteresis);
            Hysteresis = _hysteresisParameterEditor.Parameters.First();
            NotifyPropertyChanged("HysteresisPnTitle");
            _gainSwithMode = GetParameter(Pn121_Gain_Switch_Mode);
            _gainSwithMode.Value.PropertyChanged += GainSwitchMode_Value_PropertyChanged;

            UpdateAxesLabels();
        }

        /// <summary>
        /// Other property names are ignored, so only a new display value recomputes the captions.
        /// </summary>
        private void GainSwitchMode_Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayValue")
            {
                UpdateAxesLabels();
            }
        }

        /// <summary>
        /// Valid only after LoadParameters. The level editor is checked first, and a parameter
        /// found in neither editor gives null.
        /// </summary>
        internal override Component_Parameters GetEditorByParameter(Parameter parameter)
        {
            if (_levelParameterEditor.Parameters.Contains(parameter))
                return _levelParameterEditor;
            if (_hysteresisParameterEditor.Parameters.Contains(parameter))
                return _hysteresisParameterEditor;
            return null;
        }

        /// <summary>
        /// Clearing Level and Hysteresis notifies bindings before the editors behind them are
        /// disposed. Unsubscribing from the mode value stops later changes from reaching this
        /// instance.
        /// </summary>
        public override void Dispose()
        {
            Level = null;
            Hysteresis = null;
            if (_levelParameterEditor != null)
            {
                _levelParameterEditor.Dispose();
                _levelParameterEditor = null;
            }

            if (_hysteresisParameterEditor != null)
            {
                _hysteresisParameterEditor.Dispose();
                _hysteresisParameterEditor = null;
            }
            if (_gainSwithMode != null)
            {
                _gainSwithMode.Value.PropertyChanged -= GainSwitchMode_Value_PropertyChanged;
                _gainSwithMode = null;
            }
            base.Dispose();
        }
    }
}
