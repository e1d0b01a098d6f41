/*
 * Exposes a single servo rigidity setting for one-parameter auto tuning and tracks it from a drive
 * parameter. The constructor loads colour-coded rigidity ranges from the current theme and, when
 * asked, switches the drive into the default tuning mode. ReadTuningSettings finds the rigidity
 * parameter once, subscribes to its changes and reads it from the drive. It then copies the
 * parameter's limits and lets the tuning context restore its saved state. Every change to
 * ServoRigidity re-picks the matching warning range. ServoRigidityRanges and ServoRigidityRange
 * are the XML shapes that the theme's scheme deserializes into.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.Known;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models.Tuning
{
    using Parameters = Jalvador.DrivesLib.Models.Known.Parameters;

    public class OneParameterAutoTuning : TuningCore
    {
        /// <summary>
        /// Passed as-is to SwitchTuningMode when the constructor is asked to apply a mode.
        /// </summary>
        private const string DefaultOneParametetAutoTuningMode = "3";
        /// <summary>
        /// Bit flags, so several settings can be saved at once: for example ServoRigidity |
        /// ResponseType is 0x4 | 0x8 = 0xC. All sets every bit, so it includes every defined flag.
        /// </summary>
        public enum AutoTuneSetting
        {
            None = 0x0,
            TuneMode = 0x1,
            OnlineVibrationSuppression = 0x2,
            ServoRigidity = 0x4,
            ResponseType = 0x8,
            /// <summary>
            /// The gain switching settings, which the DX3/DX4 tuning saves with the response type (this build's own value).
            /// </summary>
            GainSwitchAll = 0x10,
            All = 0xFF
        }

        public bool IsOnlineVibrationSuppressionSupported
        {
            get { return Module.GetComponent<Component_Tuning>().IsOnlineVibrationSuppressionSupported; }
        }

        public bool IsOneParameterAutoTuningResponseTypeSupported
        {
            get { return Module.GetComponent<Component_Tuning>().IsOneParameterAutoTuningResponseTypeSupported; }
        }

        public IEnumerable<TuningDataItem> ResponseTypes
        {
            get { return _tuningContext.ResponseTypes; }
        }

        private string _responseType = string.Empty;
        public string ResponseType
        {
            get { return _responseType; }
            set
            {
                if (_responseType != value)
                {
                    _responseType = value;
                    NotifyPropertyChanged("ResponseType");
                }
            }
        }

        /// <summary>
        /// Starts at int.MinValue, so the first value parsed from the drive always differs and
        /// raises a change notification. It also lies below any ushort range bound, so it matches
        /// no warning range.
        /// </summary>
        private int _servoRigidity = int.MinValue;
        public int ServoRigidity
        {
            get { return _servoRigidity; }
            set
            {
                if (_servoRigidity != value)
                {
                    _servoRigidity = value;
                    NotifyPropertyChanged("ServoRigidity");
                    // Must follow the field update, because the range lookup reads the new
                    // ServoRigidity.
                    SetServoRigidityValueWarning();
                }
            }
        }

        private uint _servoRigidityMin;
        public uint ServoRigidityMin
        {
            get { return _servoRigidityMin; }
            set
            {
                if (_servoRigidityMin != value)
                {
                    _servoRigidityMin = value;
                    NotifyPropertyChanged("ServoRigidityMin");
                }
            }
        }

        private uint _servoRigidityMax;
        public uint ServoRigidityMax
        {
            get { return _servoRigidityMax; }
            set
            {
                if (_servoRigidityMax != value)
                {
                    _servoRigidityMax = value;
                    NotifyPropertyChanged("ServoRigidityMax");
                }
            }
        }

        private const string ServoRigidityRangesSettingsKey = "ServoRigidityRanges";
        /// <summary>
        /// Set once by ReadTuningSettings and cleared by Dispose, which also removes the change
        /// handler attached to its value.
        /// </summary>
        internal Parameter _servoRigidityParameter;
        private ITuningContext _tuningContext;

        public OneParameterAutoTuning(Module module, ITuningContext tuningContext, bool applyMode) : base(module)
        {
            _tuningContext = tuningContext;
            // Ranges are loaded before any mode switch or read, so the first rigidity value can
            // already find its warning range.
            LoadServoRigidityRanges();

            if (applyMode)
            {
                SwitchTuningMode(DefaultOneParametetAutoTuningMode);
            }
        }

        private ServoRigidityRange _servoRigidityValueWarning;
        public ServoRigidityRange ServoRigidityValueWarning
        {
            get { return _servoRigidityValueWarning; }
            private set
            {
                if (!ReferenceEquals(_servoRigidityValueWarning, value))
                {
                    _servoRigidityValueWarning = value;
                    NotifyPropertyChanged("ServoRigidityValueWarning");
                }
            }
        }

        public override void ReadTuningSettings()
        {
            base.ReadTuningSettings();
            var parameters = Module.GetComponent<Component_Parameters>();
            // Finds the parameter only on the first call, so repeated reads do not attach the
            // handler twice.
            if (parameters != null && _servoRigidityParameter == null)
            {
                _servoRigidityParameter = parameters.Parameters.FirstOrDefault(item => item.Info.number == (byte)Parameters.Instance.Servo_Rigidity);

                if (_servoRigidityParameter != null)
                    _servoRigidityParameter.Value.PropertyChanged += Value_PropertyChanged;
            }

            if (_servoRigidityParameter != null)
            {
                // Reads only this one parameter, in a cancelable worker with a 500 timeout
                // argument. UpdateServoRigidity then parses the refreshed DisplayValue.
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                    oc => parameters.ReadParameters(new[] { _servoRigidityParameter }, false, true, oc),
                    new SimpleCommunicationsContext(), 500);

                UpdateServoRigidity();
                // Limits are copied only when the parameter's info is integer value info and the
                // bound strings parse as unsigned. Otherwise the previous Min/Max stay.
                var vi = _servoRigidityParameter.Info.Item as valueInfo_i;
                if (vi != null)
                {
                    uint min;
                    if (uint.TryParse(vi.minAsString, out min)) ServoRigidityMin = min;
                    uint max;
                    if (uint.TryParse(vi.maxAsString, out max)) ServoRigidityMax = max;
                }
            }

            // Runs last, so the state restored by the context is applied on top of the values just
            // read from the drive.
            _tuningContext.LoadOneParameterTuningState(this);
        }

        /// <summary>
        /// Keeps ServoRigidity in step when the drive parameter's shown value changes elsewhere.
        /// Other property changes are ignored.
        /// </summary>
        void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayValue")
                UpdateServoRigidity();
        }

        private void UpdateServoRigidity()
        {
            int rigidity;
            // If the display text is not an integer, ServoRigidity keeps its last value.
            if (int.TryParse(_servoRigidityParameter.Value.DisplayValue, out rigidity))
                ServoRigidity = rigidity;
        }

        /// <summary>
        /// The flags go straight to the context. With the default All, every setting is saved.
        /// </summary>
        internal void SaveSettings(AutoTuneSetting setting = AutoTuneSetting.All)
        {
            _tuningContext.SaveOneParameterTuningState(setting);
        }

        public IEnumerable<ServoRigidityRange> ServoRigidityRanges { get; private set; }

        /// <summary>
        /// An empty or whitespace scheme leaves ServoRigidityRanges null, which turns off warning
        /// lookup entirely.
        /// </summary>
        void LoadServoRigidityRanges()
        {
            // Get ServoRigidityColorScheme from current Theme
            string strXml = TuningColorScheme.ServoRigidityColorScheme;
            if (!string.IsNullOrWhiteSpace(strXml))
            {
                XmlSerializer ser = new XmlSerializer(typeof(ServoRigidityRanges));
                using (StringReader reader = new StringReader(strXml))
                {
                    ServoRigidityRanges ranges = ser.Deserialize(reader) as ServoRigidityRanges;
                    if (ranges != null)
                        ServoRigidityRanges = ranges.Ranges;
                }
            }
        }

        private void SetServoRigidityValueWarning()
        {
            // Picks the first range whose inclusive From..To holds the value. With ranges 1–10 and
            // 11–20, a value of 12 selects the second, and a value of 25 matches none and sets the
            // warning to null. When no ranges are loaded, the previous warning is kept.
            if (ServoRigidityRanges != null)
                ServoRigidityValueWarning = ServoRigidityRanges.FirstOrDefault(item => item.From <= ServoRigidity && ServoRigidity <= item.To);
        }

        public override void Dispose()
        {
            if (null != _servoRigidityParameter)
            {
                // Detaching stops the parameter from calling back into a disposed object. Nulling
                // the field makes a second Dispose skip this block.
                _servoRigidityParameter.Value.PropertyChanged -= Value_PropertyChanged;
                _servoRigidityParameter = null;
            }
            base.Dispose();
        }

    }

    [Serializable]
    public class ServoRigidityRanges
    {
        public List<ServoRigidityRange> Ranges { get; set; }
    }

    [Serializable]
    public class ServoRigidityRange 
    {
        private string _key;
        [XmlAttribute("key")]
        public string Key
        {
            get { return _key; }
            set
            {
                // XmlSerializer assigns through this setter, so Text is derived while the scheme
                // is being deserialized.
                if (_key != value)
                {
                    _key = value;
                    SetText();
                }
            }
        }

        [XmlAttribute("from")]
        public ushort From { get; set; }
        [XmlAttribute("to")]
        public ushort To { get; set; }

        private string _color;
        [XmlAttribute("color")]
        public string Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    SetColor();
                }
            }
        }

        [XmlIgnore]
        public string Text { get; private set; }

        private void SetText()
        {
            if (string.IsNullOrWhiteSpace(Key))
            {
                Text = string.Empty;
                return;
            }

            // Looks up a localized string from the upper-cased key: a key of "high" reads
            // SERVO_RIGIDITY_WARNING_HIGH. A missing resource yields empty text; a found one is
            // wrapped in parentheses.
            string key = "SERVO_RIGIDITY_WARNING_" + Key.ToUpper();
            string value = Localizable.ResourceManager.GetString(key);
            Text = value == null
                ? string.Empty
                : ("(" + value + ")");
        }

        [XmlIgnore]
        public System.Windows.Media.Color RangeColor { get; set; }

        private void SetColor()
        {
            // Expects four comma-separated byte values in alpha, red, green, blue order:
            // "255,0,128,0" gives A=255, R=0, G=128, B=0. Fewer parts or a non-byte part throws
            // while the scheme is deserialized.
            string[] argbs = Color.Split(',');
            RangeColor = System.Windows.Media.Color.FromArgb(byte.Parse(argbs[0]), byte.Parse(argbs[1]), byte.Parse(argbs[2]), byte.Parse(argbs[3]));
        }
    }
}
