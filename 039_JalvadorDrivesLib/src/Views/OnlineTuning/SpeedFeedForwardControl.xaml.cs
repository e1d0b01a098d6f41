/*
 * Edits a drive's speed feedforward parameter (number 112) through a nested view model built from
 * the module of a TuningCore DataContext. The view model reads the parameter once on a deferred
 * dispatcher call, then follows its DisplayValue changes. It takes its bounds from the parameter's
 * min and max info. It maps the current value to a warning range and an interpolated color taken
 * from an XML color scheme. The routed command's signed step and direct edits of the bound value
 * both go through WriteSetting. WriteSetting merges rapid changes into one idle-priority
 * dispatcher callback that writes the current value to the drive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Themes;
using Jalvador.SharedLibrary;
using MessageBox = System.Windows.MessageBox;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for SpeedFeedForwardControl.xaml
    /// </summary>
    public partial class SpeedFeedforwardControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The command parameter is parsed as an integer step; its sign selects which bound
        /// CanExecute checks.
        /// </summary>
        public static readonly RoutedCommand Cmd_ChangeSpeedFeedforward = new RoutedCommand(nameof(Cmd_ChangeSpeedFeedforward), typeof(OnlineTuningView));

        private SpeedFeedforwardViewModel _viewModel;
        /// <summary>
        /// True while a write is queued on the dispatcher, so further changes do not queue more
        /// writes.
        /// </summary>
        private bool _delayedSettingWrite = false;

        public SpeedFeedforwardControl()
        {
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }

        public SpeedFeedforwardViewModel ViewModel
        {
            get => _viewModel;
            private set
            {
                if (_viewModel != value)
                {
                    _viewModel?.Dispose();
                    _viewModel = value;
                    NotifyPropertyChanged(nameof(ViewModel));
                }
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateViewModel();
        }

        private void UpdateViewModel()
        {
            SpeedFeedforwardViewModel tmp = null;
            // Only a TuningCore DataContext yields a view model; anything else sets ViewModel to
            // null and disposes the previous one.
            if (DataContext is TuningCore tuningModeContext)
            {
                tmp = new SpeedFeedforwardViewModel(tuningModeContext.Module);
            }
            ViewModel = tmp;
        }

        /// <summary>
        /// Part of INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners of a property change
        /// </summary>
        /// <param name="propertyName">Name of property</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            DataContext = null; // This will call Dispose on ViewModel
        }

        private void Cmd_ChangeSpeedFeedforward_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter == null)
            {
                e.CanExecute = false;
                return;
            }
            // A positive step needs a loaded value (not the int.MinValue placeholder) below the
            // maximum: value 100 with max 100 disables it. Zero or negative steps take the else
            // branch.
            if (int.Parse(e.Parameter.ToString()) > 0)
            {
                e.CanExecute = (ViewModel != null) && ViewModel.SpeedFeedforward != int.MinValue && ViewModel.SpeedFeedforward < ViewModel.SpeedFeedforwardMax;
            }
            else
            {
                // Comparing an int with a uint widens both to long, so the int.MinValue
                // placeholder is never above the minimum and a decrease stays disabled until the
                // value is read.
                e.CanExecute = (ViewModel != null) && (ViewModel.SpeedFeedforward > ViewModel.SpeedFeedforwardMin);

            }
        }

        private void Cmd_ChangeSpeedFeedforward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int step = int.Parse(e.Parameter.ToString());
            ViewModel.SpeedFeedforward += step;
            WriteSetting();
        }

        private void OnSpeedFeedforwardChanged(object sender, DataTransferEventArgs e)
        {
            // Marks the binding's transfer event handled so it stops here, then queues the write.
            e.Handled = true;
            WriteSetting();
        }

        private void DelayedWriteSetting()
        {
            try
            {
                ViewModel?.SaveSpeedFeedforward();
                // The flag is cleared on success and on failure so the next change can queue a new
                // write.
                _delayedSettingWrite = false;
            }
            catch (Exception ex)
            {
                _delayedSettingWrite = false;
                // Write failures are reported through MPErrorReport with a localized message.
                MPErrorReport.ReportError(this, Properties.Localizable.StrSetupOneParameterAutoTuningFailed, ex);
            }
        }
        private void WriteSetting()
        {
            // For example, three quick steps queue only one callback. That callback saves whatever
            // SpeedFeedforward holds when it runs, which is the value after all three steps.
            if (!_delayedSettingWrite)
            {
                _delayedSettingWrite = true;
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(DelayedWriteSetting));
            }
        }

        [Serializable]
        public class SpeedFeedforwardRanges_t
        {
            public List<SpeedFeedforwardRange_t> Ranges { get; set; }
        }
        [Serializable]
        public class SpeedFeedforwardRange_t
        {
            private string _key;
            private string _color;

            [XmlAttribute("key")]
            public string Key
            {
                get { return _key; }
                set
                {
                    if (_key != value)
                    {
                        _key = value;
                        // Text is derived from Key when the key is set during deserialization.
                        SetText();
                    }
                }
            }
            [XmlAttribute("from")]
            public ushort From { get; set; }
            [XmlAttribute("to")]
            public ushort To { get; set; }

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
                }
                else
                {
                    // Example: key "low" looks up SPEED_FEEDFORWARD_WARNING_LOW; a found text
                    // becomes "(text)", and a missing resource gives an empty string.
                    string resourceKey = $"SPEED_FEEDFORWARD_WARNING_{Key.ToUpper()}";
                    string tmp = Properties.Localizable.ResourceManager.GetString(resourceKey);
                    Text = tmp == null ? string.Empty : $"({tmp})";
                }
            }

            [XmlIgnore]
            public System.Windows.Media.Color RangeColor { get; set; }
            private void SetColor()
            {
                // The color string must hold four comma-separated bytes, which FromArgb reads in
                // A,R,G,B order: "255,0,128,0" is opaque with green 128. Fewer parts or
                // out-of-range numbers throw while deserializing.
                string[] colorInfo = Color.Split(',');
                RangeColor = System.Windows.Media.Color.FromArgb(byte.Parse(colorInfo[0]), byte.Parse(colorInfo[1]), byte.Parse(colorInfo[2]), byte.Parse(colorInfo[3]));
            }
        }

        /// <summary>
        /// View model for the speed feedforward parameter of a drive.
        /// </summary>
        public class SpeedFeedforwardViewModel : NotifyPropertyChangedBase, IDisposable
        {
            private Parameter _speedFeedForwardParameter;
            /// <summary>
            /// Matched against each parameter's Info.number to find the speed feedforward
            /// parameter.
            /// </summary>
            private const int Pn112_Speed_Feedforward = 112;
            private Module _module;
            private ColorInterpolator _speedFeedforwardWarninigColors;
            /// <summary>
            /// int.MinValue marks "not read yet"; CanExecute and the warning lookup both depend on
            /// it.
            /// </summary>
            private int _speedFeedforward = int.MinValue;
            private uint _speedFeedforwardMin;
            private uint _speedFeedforwardMax;
            private SpeedFeedforwardRange_t _speedFeedforwardValueWarning;

            public SpeedFeedforwardViewModel(Module module)
            {
                _module = module;

                // Ranges must load before the colors are prepared, because
                // PrepareSpeedFeedforwardWarninigColors reads SpeedFeedforwardRanges.
                LoadSpeedFeedforwardRanges();
                PrepareSpeedFeedforwardWarninigColors();

                var parameters = _module.GetComponent<Component_Parameters>();
                if (parameters != null)
                {
                    // If the module has no parameter numbered 112, the view model keeps the
                    // placeholder value and has no bounds.
                    _speedFeedForwardParameter = parameters.Parameters.FirstOrDefault(item => item.Info.number == Pn112_Speed_Feedforward);
                    if (_speedFeedForwardParameter != null)
                    {
                        _speedFeedForwardParameter.Value.PropertyChanged += Value_PropertyChanged;
                    }
                }

                if (_speedFeedForwardParameter != null)
                {
                    // The read is posted to the current dispatcher and runs through
                    // CancelableOperation; UpdateSpeedFeedforward then copies the value it read.
                    // Errors are only logged.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {

                        try
                        {
                            CancelableOperation.ExecuteInThread(
                                oc => parameters.ReadParameters(new[] { _speedFeedForwardParameter },
                                                                false, true, oc), new SimpleCommunicationsContext(), 500);
                            UpdateSpeedFeedforward();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }));

                    if (_speedFeedForwardParameter.Info.Item is Jalvador.SharedLibrary.XSD.valueInfo_i minMax)
                    {
                        // Bounds that do not parse as uint leave the minimum or maximum at 0.
                        if (uint.TryParse(minMax.minAsString, out uint min)) SpeedFeedforwardMin = min;
                        if (uint.TryParse(minMax.maxAsString, out uint max)) SpeedFeedforwardMax = max;
                    }
                }
            }

            public void Dispose()
            {
                if (_speedFeedForwardParameter != null)
                {
                    _speedFeedForwardParameter.Value.PropertyChanged -= Value_PropertyChanged;
                    _speedFeedForwardParameter = null;
                }
            }

            public void SaveSpeedFeedforward()
            {
                // The value is formatted as a plain decimal integer, for example -5 becomes "-5",
                // and then written to the drive through the module's data link.
                _speedFeedForwardParameter.Value.DisplayValue = SpeedFeedforward.ToString("D");
                CancelableOperation.ExecuteInThread(
                    oc => _module.DataLink.WriteObjectValue(_speedFeedForwardParameter, oc), new SimpleCommunicationsContext(), 500);
            }

            private void PrepareSpeedFeedforwardWarninigColors()
            {
                // Without a color scheme there is no interpolator, so SpeedFeedforwardColor and
                // SliderBackground stay null.
                if (SpeedFeedforwardRanges == null)
                {
                    return;
                }
                // Each range contributes its From as a stop, and the last range also adds its To.
                // Ranges 0-50 and 51-100 give stops 0, 51 and 100, with the last range's color at
                // 100. Duplicate From values make Dictionary.Add throw, and an empty list makes
                // Last throw.
                var warningSteps = new Dictionary<double, Color>();
                foreach (var range in SpeedFeedforwardRanges)
                {
                    warningSteps.Add(range.From, range.RangeColor);
                }

                var lastRange = SpeedFeedforwardRanges.Last();
                warningSteps.Add(lastRange.To, lastRange.RangeColor);

                _speedFeedforwardWarninigColors = new ColorInterpolator(warningSteps);
                SliderBackground = _speedFeedforwardWarninigColors.CreateBrush();
            }

            public Brush SpeedFeedforwardColor
            {
                // A new brush is built on each read from the color interpolated at the current
                // value.
                get { return _speedFeedforwardWarninigColors == null ? null : new SolidColorBrush(_speedFeedforwardWarninigColors.GetColor(SpeedFeedforward)); }
            }

            public Brush SliderBackground { get; private set; }

            private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IValue.DisplayValue))
                {
                    UpdateSpeedFeedforward();
                }
            }

            private void UpdateSpeedFeedforward()
            {
                if (int.TryParse(_speedFeedForwardParameter.Value.DisplayValue, out int sf))
                {
                    SpeedFeedforward = sf;
                }
            }

            public int SpeedFeedforward
            {
                get => _speedFeedforward;
                set
                {
                    // The order matters: the value notifies first, then the warning range is
                    // recomputed, then the color is re-notified so bindings read the new value.
                    if (_speedFeedforward != value)
                    {
                        _speedFeedforward = value;
                        NotifyPropertyChanged(nameof(SpeedFeedforward));
                        SetSpeedFeedforwardValueWarning();
                        NotifyPropertyChanged(nameof(SpeedFeedforwardColor));
                    }
                }
            }
            public uint SpeedFeedforwardMin
            {
                get => _speedFeedforwardMin;
                set
                {
                    if (_speedFeedforwardMin != value)
                    {
                        _speedFeedforwardMin = value;
                        NotifyPropertyChanged(nameof(SpeedFeedforwardMin));
                    }
                }
            }
            public uint SpeedFeedforwardMax
            {
                get => _speedFeedforwardMax;
                set
                {
                    if (_speedFeedforwardMax != value)
                    {
                        _speedFeedforwardMax = value;
                        NotifyPropertyChanged(nameof(SpeedFeedforwardMax));
                    }
                }
            }
            public SpeedFeedforwardRange_t SpeedFeedforwardValueWarning
            {
                get => _speedFeedforwardValueWarning;
                private set
                {
                    if (_speedFeedforwardValueWarning != value)
                    {
                        _speedFeedforwardValueWarning = value;
                        NotifyPropertyChanged(nameof(SpeedFeedforwardValueWarning));
                    }
                }
            }

            public IEnumerable<SpeedFeedforwardRange_t> SpeedFeedforwardRanges { get; private set; }
            private void LoadSpeedFeedforwardRanges()
            {
                string colorScheme = TuningColorScheme.SpeedFeedforwardColorScheme;
                // An empty scheme leaves SpeedFeedforwardRanges null, which disables both the
                // warning lookup and the colors.
                if (!string.IsNullOrWhiteSpace(colorScheme))
                {
                    var ser = new XmlSerializer(typeof(SpeedFeedforwardRanges_t));
                    using (var rd = new StringReader(colorScheme))
                    {
                        if (ser.Deserialize(rd) is SpeedFeedforwardRanges_t colors)
                        {
                            SpeedFeedforwardRanges = colors.Ranges;
                        }
                    }
                }
            }

            private void SetSpeedFeedforwardValueWarning()
            {
                if (SpeedFeedforwardRanges != null)
                {
                    // Picks the first range containing the value, with both ends inclusive. The
                    // placeholder int.MinValue lies below every ushort From, so it matches none
                    // and gives null.
                    SpeedFeedforwardValueWarning = SpeedFeedforwardRanges.FirstOrDefault(item => item.From <= SpeedFeedforward && SpeedFeedforward <= item.To);
                }
            }
        }

    }
}
