/*
 * Holds per-curve vertical scale settings for a plot and turns them into coordinate-transform
 * extents. PlotScaleSettings matches each PlotScaleSetting by Id to curves of the current curve
 * source. Each setting keeps an automatic or manual min/max range with derived amplitude and
 * offset, validates the manual range and stores it as three XML attributes. UpdateAutoRanges
 * computes data bounds with rounded Y limits, and ApplyToTransform feeds them, or the manual Y
 * range, into a CoordTransform, optionally shifting it to line up with an anchor transform's grid
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views
{
    public class PlotScaleSetting : NotifyPropertyChangedBase
    {
        private uint _id;
        private string _displayName;
        /// <summary>
        /// The defaults form an inverted range (min 1, max -1), so switching to manual before any
        /// range is set recomputes the bounds from the curves.
        /// </summary>
        private bool _auto = true;
        private double _min = 1;
        private double _max = -1;
        private string _keyAuto = string.Empty;
        private string _keyMin = string.Empty;
        private string _keyMax = string.Empty;
        private List<ICurve> _profiles = new List<ICurve>();
        private string _validationResult = string.Empty;

        public IList<ICurve> Profiles { get { return _profiles; } }
        public PlotScaleSetting(string displayName, uint id, string keyAuto, string keyMin, string keyMax)
        { _displayName = displayName; _id = id; _keyAuto = keyAuto; _keyMin = keyMin; _keyMax = keyMax; }
        public uint Id { get { return _id; } }
        public string DisplayName { get { return _displayName; } set { if (_displayName != value) { _displayName = value; NotifyPropertyChanged("DisplayName"); } } }
        /// <summary>
        /// Switching to manual with min above max replaces both bounds with the automatic range of
        /// Profiles; validation runs on every set, whether the value changed or not.
        /// </summary>
        public bool IsAuto { get { return _auto; } set { if (_auto != value) { _auto = value; NotifyPropertyChanged("IsAuto"); } if (!value && MinValue > MaxValue) { CalculateAuto(); } Validate(); } }
        /// <summary>
        /// Amplitude and Offset derive from both bounds, so each bound change notifies them and
        /// revalidates.
        /// </summary>
        public double MinValue { get { return _min; } set { if (_min != value) { _min = value; NotifyPropertyChanged("MinValue"); NotifyPropertyChanged("Amplitude"); NotifyPropertyChanged("Offset"); Validate(); } } }
        public double MaxValue { get { return _max; } set { if (_max != value) { _max = value; NotifyPropertyChanged("MaxValue"); NotifyPropertyChanged("Amplitude"); NotifyPropertyChanged("Offset"); Validate(); } } }
        public double Amplitude
        {
            get { return MaxValue - MinValue; }
            set
            {
                // Keeps the centre fixed: min 0, max 10 and amplitude 4 give centre 5, max 7 and
                // min 3; both bounds change inside the DisableNotifications scope, then one
                // Amplitude notification is raised.
                if (value != this.Amplitude)
                {
                    double offset = (MaxValue + MinValue) * 0.5;
                    using (this.DisableNotifications())
                    { MaxValue = offset + value * 0.5; MinValue = offset - value * 0.5; }
                    NotifyPropertyChanged("Amplitude");
                }
            }
        }
        public double Offset
        {
            get { return (MaxValue + MinValue) * 0.5; }
            set
            {
                if (value != this.Offset)
                {
                    // Shifts both bounds by the same delta: min 0 and max 10 moved to offset 8
                    // give delta 3, min 3 and max 13.
                    double delta = value - this.Offset;
                    using (this.DisableNotifications())
                    { MinValue += delta; MaxValue += delta; }
                    NotifyPropertyChanged("Offset");
                }
            }
        }
        public void Validate()
        {
            ValidationResult = string.Empty;
            // Only a manual range can fail, and only when max is below min; equal bounds pass.
            if (!_auto && _max < _min)
            {
                ValidationResult = Properties.Localizable.StrMaxPositionValueShouldNotBeLessThanCurrentMinPositionValue;
            }
        }
        public bool HasError { get { return !string.IsNullOrEmpty(ValidationResult); } }
        public string ValidationResult
        {
            get { return _validationResult; }
            private set
            {
                if (_validationResult != value)
                {
                    _validationResult = value;
                    NotifyPropertyChanged("ValidationResult");
                    NotifyPropertyChanged("HasError");
                }
            }
        }
        /// <summary>
        /// Returns X and Y bounds over every point of all curves; with no points, or a null set, it
        /// returns 0..1 on both axes and skips the Y rounding.
        /// </summary>
        public static void UpdateAutoRanges(IEnumerable<ICurve> dataSet, out double minX, out double maxX, out double minY, out double maxY)
        {
            double _minX = double.MaxValue;
            double _minY = double.MaxValue;
            double _maxX = double.MinValue;
            double _maxY = double.MinValue;

            bool has_data = true;
            bool anyDataPoint = false;
            if (dataSet != null)
            {
                foreach (var p in dataSet)
                {
                    p.EnumPoints((x, y, isControl) =>
                    {
                        if (_minX > x)
                            _minX = x;
                        if (_maxX < x)
                            _maxX = x;

                        if (_minY > y)
                            _minY = y;
                        if (_maxY < y)
                            _maxY = y;

                        anyDataPoint = true;
                        return true;
                    }, true);
                }
            }
            if (!anyDataPoint)
            {
                has_data = false;
                _minY = _minX = 0;
                _maxY = _maxX = 1;
            }
            // A collapsed range, such as a single point, is widened by half a unit on each side: x
            // = 3 gives 2.5..3.5.
            if (Math.Abs(_maxX - _minX) < 1e-323)
            {
                _maxX = _minX + 0.5;
                _minX -= 0.5;
            }
            if (Math.Abs(_maxY - _minY) < 1e-323)
            {
                _maxY = _minY + 0.5;
                _minY -= 0.5;
            }

            if (has_data)
            {
                double min = _minY;
                double max = _maxY;
                int amp = 0;
                double d = 1;
                // Counts the tenfold steps needed to bring the Y span to at least 10, stopping
                // after four steps, so amp is at most 4.
                for (d = Math.Abs(max - min); d < 10 && amp <= 3; amp++, d *= 10) { }
                double divisor = Math.Pow(10, amp);
                // Rounds min down and max up to 10^-amp: 0.123..0.456 has span 0.333, so amp is 2
                // and the range becomes 0.12..0.46, while a span of 25 keeps amp 0 and rounds to
                // whole numbers.
                min *= divisor; min = Math.Floor(min); min /= divisor;
                max *= divisor; max = Math.Ceiling(max); max /= divisor;
                _minY = min;
                _maxY = max;
            }
            minX = _minX;
            minY = _minY;
            maxX = _maxX;
            maxY = _maxY;
        }
        public void CalculateAuto()
        {
            double minX = 0, maxX = 0;
            // Writes straight into the backing fields, bypassing the setters and validation, so
            // the four notifications are raised by hand; the X range is discarded.
            UpdateAutoRanges(Profiles, out minX, out maxX, out _min, out _max);
            NotifyPropertyChanged("MinValue");
            NotifyPropertyChanged("MaxValue");
            NotifyPropertyChanged("Amplitude");
            NotifyPropertyChanged("Offset");
        }

        public void ApplyToTransform(IEnumerable<ICurve> dataSet, CoordTransform transform, ICoordTransform anchorTransform, ref double anchorStep, double minYSet, double maxYSet, bool autoY, bool horizontalOnly)
        {
            double minX = 0, minY = 0, maxX = 0, maxY = 0;
            UpdateAutoRanges(dataSet, out minX, out maxX, out minY, out maxY);
            if (!autoY)
            {
                minY = minYSet;
                maxY = maxYSet;
            }
            if (!horizontalOnly)
            {
                double step = 1;
                // minY, maxY and step go by reference, and the step left after the call becomes
                // anchorStep when this plot sets the anchor.
                CanvasObjectPlot.CalculateRangeAndStep(ref minY, ref maxY, ref step);
                ApplyToTransform(transform, minX, maxX, minY, maxY, false);
                // For a plot against a separate anchor, this transform's logical zero is mapped
                // into the anchor's coordinates to test whether it falls on an anchor grid line.
                if (anchorTransform != transform && anchorStep != 0)
                {
                    double plotCenterX = 0, plotCenterY = 0;
                    transform.Convert(ref plotCenterX, ref plotCenterY);
                    anchorTransform.ConvertBack(ref plotCenterX, ref plotCenterY);
                    if (plotCenterY != 0)
                    {
                        double unit = anchorStep / 1000;
                        // Snaps to a thousandth of the anchor step so rounding noise does not
                        // count as off-grid.
                        plotCenterY = plotCenterY.NearestWholeValue(unit);

                        double n = plotCenterY / anchorStep;
                        if (!n.IsWholeValue(unit))
                        {
                            // An off-grid zero is moved to the grid line below it: step 2 and
                            // position 3 give n = 1.5, so the line at 2, converted back into this
                            // transform, sets the vertical window shift.
                            plotCenterY = Math.Floor(n) * anchorStep;
                            anchorTransform.Convert(ref plotCenterX, ref plotCenterY);
                            transform.ConvertBack(ref plotCenterX, ref plotCenterY);
                            transform.MoveLogicalWindow(0, -plotCenterY);
                        }
                    }
                }
                else
                {
                    // When this transform is the anchor, or no step is set yet, this plot's step
                    // becomes the anchor step for later plots.
                    anchorStep = step;
                }
            }
            else
                ApplyToTransform(transform, minX, maxX, minY, maxY, true);
        }
        void ApplyToTransform(CoordTransform transform, double minX, double maxX, double minY, double maxY, bool horizontalOnly)
        {
            // An invalid manual range leaves the transform untouched.
            if (!HasError)
            {
                if (!horizontalOnly)
                    transform.UpdateLogicalExtents(minX, minY, maxX, maxY);
                else
                    transform.UpdateHorizontalLogicalExtents(minX, maxX);
            }
        }
        public void FromXml(XElement element)
        {
            // Missing attributes fall back to the field defaults; the fields are set directly, so
            // no notifications or validation follow.
            _min = element.GetAttributeValueOrDefault<double>(_keyMin, 1);
            _max = element.GetAttributeValueOrDefault<double>(_keyMax, -1);
            _auto = element.GetAttributeValueOrDefault<bool>(_keyAuto, true);
        }
        public XElement ToXml(XElement element, string elementName)
        {
            if (element == null)
                element = new XElement(elementName);
            // XElement.Add throws when an attribute of the same name already exists, so settings
            // that share an element need distinct keys.
            element.Add(new XAttribute(_keyAuto, IsAuto));
            element.Add(new XAttribute(_keyMin, MinValue));
            element.Add(new XAttribute(_keyMax, MaxValue));
            return element;
        }
        public PlotScaleSetting Clone()
        {
            var clone = new PlotScaleSetting(_displayName, _id, _keyAuto, _keyMin, _keyMax) { _auto = _auto, _min = _min, _max = _max };
            clone._profiles.AddRange(_profiles);
            return clone;
        }
    }
    public class PlotScaleSettings
    {
        private ICurveSource _profile = null;
        public ICurveSource Profile
        {
            get { return _profile; }
            set
            {
                // Curves are linked through FirstOrDefault by Id, so only the first curve with a
                // given Id per source is swapped; other entries in each setting's Profiles stay.
                var previous = _profile;
                _profile = value;
                // The curve of the previous profile is removed before the curve of the new one is
                // added.
                foreach (var s in _scales)
                {
                    var old = previous != null ? previous.Curves.FirstOrDefault(c => c.Id == s.Id) : null;
                    if (old != null)
                        s.Profiles.Remove(old);
                    var curve = value != null ? value.Curves.FirstOrDefault(c => c.Id == s.Id) : null;
                    if (curve != null)
                        s.Profiles.Add(curve);
                }
            }
        }
        public bool HasError { get { return _scales.FirstOrDefault(s => s.HasError) != null; } }

        List<PlotScaleSetting> _scales = new List<PlotScaleSetting>();
        public PlotScaleSettings()
        { }
        public void Add(PlotScaleSetting setting)
        {
            // A setting added after Profile is assigned is linked to its matching curve at once
            // and then follows later Profile changes.
            if (Profile != null)
            {
                var curve = Profile.Curves.FirstOrDefault(c => c.Id == setting.Id);
                if (curve != null)
                    setting.Profiles.Add(curve);
            }
            _scales.Add(setting);
        }
        public void FromXml(XElement element)
        {
            // All settings read from and write to the same element, told apart only by their
            // attribute keys.
            foreach (var setting in _scales)
                setting.FromXml(element);
        }
        public XElement ToXml(XElement element, string elementName)
        {
            if (element == null)
                element = new XElement(elementName);
            foreach (var setting in _scales)
                setting.ToXml(element, elementName);
            return element;
        }
        public IEnumerable<PlotScaleSetting> Settings { get { return _scales; } }
    }
}
