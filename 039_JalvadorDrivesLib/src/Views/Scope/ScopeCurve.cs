/*
 * Presents one channel of an interleaved multi-channel scope capture as a plottable curve, either
 * in the time domain or as an FFT magnitude spectrum. The constructor subscribes to the channel's
 * property changes, registers the curve with its scale setting and calls Update. Update stores the
 * capture, refreshes the name and starts a background FFT. EnumPoints and FindRanges read the same
 * interleaved buffer and compute x the same way, so plotted points and reported ranges agree, and
 * the flag set by DisplayInTimeDomain picks which series both of them walk. Cursor and label
 * properties pass straight through to the channel, channel changes are re-raised as this curve's
 * own notifications, and Dispose undoes the subscription and the registration.
 */
using System;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.DrivesLib.Models.Component_Scope;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Scope
{
    internal class ScopeCurve : NotifyPropertyChangedBase, ICurve, IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Position of this curve's channel in config.Channels, used both to look the channel up
        /// and as the offset of its samples within each interleaved frame of the capture buffer.
        /// </summary>
        private uint _channelIndex;
        /// <summary>
        /// Channel count taken at construction; the point calculations below recount
        /// config.Channels instead of reading this field.
        /// </summary>
        private uint _numChannels;
        /// <summary>
        /// Interleaved capture buffer for all channels: sample i of channel c sits at index i *
        /// channelCount + c.
        /// </summary>
        private double[] _data;
        /// <summary>
        /// Sample spacing copied from the config on each Update; divided by 1000 it gives the x
        /// step in milliseconds.
        /// </summary>
        private uint _resolutionMicroSeconds;
        private uint _numSamples;
        private PlotScaleSetting _scaleSetting;
        private ScopeConfig _config;
        private CoordTransform _coordTransform;
        private ICurveSource _owner;
        #endregion

        #region Constructors
        /// <summary>
        /// The channel subscription comes first so channel changes are re-raised from the start.
        /// Update runs last because it needs _config, _channelIndex and _scaleSetting already set.
        /// Adding this curve to _scaleSetting.Profiles is undone by Dispose.
        /// </summary>
        public ScopeCurve(uint id, uint channelIndex, ScopeConfig config, CoordTransform coordTransform, double[] lastCaptureData, PlotScaleSetting plotSettings, ICurveSource owner)
        {
            _owner = owner;
            config.Channels.ElementAt((int)channelIndex).PropertyChanged += OnChannelPropertyChanged;
            _config = config;
            Id = id;

            _channelIndex = channelIndex;
            _numChannels = (uint)config.Channels.Count();

            _coordTransform = coordTransform;

            _scaleSetting = plotSettings;
            _scaleSetting.Profiles.Add(this);

            Update(lastCaptureData);
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            // Guarded by _config so a second Dispose does nothing; afterwards IsValid and
            // IsVisible report false and Update is ignored.
            if (_config != null)
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel != null)
                    channel.PropertyChanged -= OnChannelPropertyChanged;

                _config = null;
                _data = null;
                _resolutionMicroSeconds = 0;
                _numSamples = 0;
                _channelIndex = 0;
                _numChannels = 0;
                _coordTransform = null;

                // Removes the registration made by the constructor so the scale setting no longer
                // includes this curve.
                _scaleSetting.Profiles.Remove(this);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Takes a new capture buffer, refreshes the cached capture settings and the name, then
        /// starts the FFT. The target's display name wins when it is set and non-empty; otherwise
        /// the channel's own name is used.
        /// </summary>
        public void Update(double[] data)
        {
            if (_config != null)
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);

                DisplayName =
                    channel != null && channel.ScopeTarget != null && !String.IsNullOrEmpty(channel.ScopeTarget.DisplayName) ?
                    channel.ScopeTarget.DisplayName :
                    channel.DisplayName;

                _data = data;
                _resolutionMicroSeconds = _config.ResolutionMicroSeconds;
                _numSamples = _config.NumSamples;
                // Keeps the scale setting's label in step with the curve name chosen above.
                _scaleSetting.DisplayName = this.DisplayName;

                // Runs in the background, so _fft keeps its previous value until that work assigns
                // the new result; EnumPoints and FindRanges use the time-domain samples while _fft
                // is null.
                CalculateFft();

                NotifyPropertyChanged("IsValid");

                // Auto scaling is recomputed after the new data is stored, so the limits follow
                // the latest capture.
                if (channel.ScalingMode == ScalingMode.Auto)
                    channel.PlotSettings.CalculateAuto();
            }
        }

        /// <summary>
        /// Re-raises channel changes under this curve's property names so views bound to the curve
        /// refresh. A new ScopeTarget can change units, configuration state and therefore
        /// visibility, so all three are raised. The listed cursor and label names match forwarding
        /// properties on this class one to one and are passed on unchanged.
        /// </summary>
        private void OnChannelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Fire specific view port properties to update visibility, trigger change, colour etc.
            //
            if (e.PropertyName == "ScopeTarget")
            {
                NotifyPropertyChanged("Units");
                NotifyPropertyChanged("IsValid");
                NotifyPropertyChanged("IsVisible");
            }

            // Fire specific view port properties to update visibility, trigger change, colour etc.
            //
            if (e.PropertyName == "EnableCursor" ||
                e.PropertyName == "CursorMode" ||
                e.PropertyName == "Cursor1" ||
                e.PropertyName == "Cursor2" ||
                e.PropertyName == "IsVisible" ||
                e.PropertyName == "AutoLabelPosition" ||
                e.PropertyName == "LabelPosX" ||
                e.PropertyName == "LabelPosY")
            {
                NotifyPropertyChanged(e.PropertyName);
            }
        }
        #endregion

        #region Curve Properties
        public uint Id
        {
            get;
            private set;
        }

        public ICoordTransform CoordTransform
        {
            get { return _coordTransform; }
        }

        /// <summary>
        /// True only while the curve is not disposed and its channel reports IsConfigured.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (_config != null)
                {
                    ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);

                    // Is the source configured?
                    //
                    if (channel != null && channel.IsConfigured)
                        return true;
                }

                return false;
            }
        }

        public bool IsControlValid
        {
            get { return false; }
        }

        /// <summary>
        /// Checks IsValid first, so an unconfigured channel stays hidden even when its own
        /// IsVisible is set.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (!IsValid)
                    return false;

                if (_config != null)
                {
                    ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                    return (channel != null && channel.IsVisible);
                }

                return false;
            }
        }

        public string DisplayName
        {
            get;
            private set;
        }

        /// <summary>
        /// In FFT mode the y axis holds magnitudes, so the fixed "Amplitude" label replaces the
        /// target's units. In time mode it is the target's units, or empty when no target is set.
        /// </summary>
        public string Units
        {
            get
            {
                if (!_enumFftPoints)
                {
                    if (_config != null)
                    {
                        ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                        if (channel == null || channel.ScopeTarget == null)
                            return String.Empty;

                        return channel.ScopeTarget.Units;
                    }

                    return String.Empty;
                }
                else
                    return "Amplitude";
            }
        }
        
        /// <summary>
        /// Colour key built from the channel index, e.g. index 2 gives CH_2_Color;
        /// ScopeCurveCanvasObject looks it up through ViewSettings.GetColor.
        /// </summary>
        public string DisplayColorName
        {
            get { return String.Format("CH_{0}_Color", _channelIndex); }
        }

        public PlotScaleSetting ScaleSetting
        {
            get { return _scaleSetting; }
        }

        /// <summary>
        /// This and the following cursor and label properties hold no state of their own. They read
        /// and write the channel, and the channel's PropertyChanged comes back through
        /// OnChannelPropertyChanged. Getters return a fixed default when the channel element is
        /// null.
        /// </summary>
        public bool EnableCursor
        {
            get
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel == null)
                    return false;

                return channel.EnableCursor;
            }
            set 
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel != null)
                {
                    channel.EnableCursor = value;
                }
            }
        }

        public CursorMode CursorMode
        {
            get
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel == null)
                    return CursorMode.Horizontal;

                return channel.CursorMode;
            }
            set
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel != null)
                {
                    channel.CursorMode = value;
                }
            }
        }

        public double Cursor1
        {
            get
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel == null)
                    return 0;

                return channel.Cursor1;
            }
            set
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel != null)
                {
                    channel.Cursor1 = value;
                }
            }
        }

        public double Cursor2
        {
            get
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel == null)
                    return 0;

                return channel.Cursor2;
            }
            set
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel != null)
                {
                    channel.Cursor2 = value;
                }
            }
        }

        public bool AutoLabelPosition
        {
            get
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel == null)
                    return true;

                return channel.AutoLabelPosition;
            }
            set
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel != null)
                {
                    channel.AutoLabelPosition = value;
                }
            }
        }

        public double LabelPosX
        {
            get
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel == null)
                    return 0;

                return channel.LabelPosX;
            }
            set
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel != null)
                {
                    channel.LabelPosX = value;
                }
            }
        }

        public double LabelPosY
        {
            get
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel == null)
                    return 0;

                return channel.LabelPosY;
            }
            set
            {
                ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
                if (channel != null)
                {
                    channel.LabelPosY = value;
                }
            }
        }

        /// <summary>
        /// Applies the channel's scaling mode to this curve's transform. Auto and Manual both use
        /// this curve's own scale setting and differ only in the auto flag passed on. Group finds
        /// the channel whose DisplayName equals ScalingGroup, then that channel's curve in the
        /// owner by Id, and applies the reference's settings and data to this curve's transform, so
        /// grouped curves share the reference's limits. A missing group, a missing reference curve
        /// or an unknown mode throws ApplicationException, and anchorStep is passed through by
        /// reference.
        /// </summary>
        public void ApplyScalingSettings(ICoordTransform anchorTransform, ref double anchorStep, bool horizontalOnly)
        {
            ScopeChannel channel = _config.Channels.ElementAt((int)_channelIndex);
            if (channel != null)
            {
                switch (channel.ScalingMode)
                {
                    case ScalingMode.Auto:
                        _scaleSetting.ApplyToTransform(new ICurve[] { this }, _coordTransform, anchorTransform, ref anchorStep,
                            _scaleSetting.MinValue,
                            _scaleSetting.MaxValue,
                            true, horizontalOnly);
                        break;
                    case ScalingMode.Manual:
                        _scaleSetting.ApplyToTransform(new ICurve[] { this }, _coordTransform, anchorTransform, ref anchorStep,
                            _scaleSetting.MinValue,
                            _scaleSetting.MaxValue,
                            false, horizontalOnly);
                        break;
                    case ScalingMode.Group:
                        ScopeChannel reference = _config.Channels.FirstOrDefault(ch => ch.DisplayName == channel.ScalingGroup);
                        if (reference == null)
                            throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidScalingGroupSpecified);

                        ICurve refCurve = _owner.Curves.FirstOrDefault(c => c.Id == reference.ID);
                        if (refCurve == null)
                            throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrCanNotFindReferenceCurve);

                        reference.PlotSettings.ApplyToTransform(new ICurve[] { refCurve }, _coordTransform, anchorTransform, ref anchorStep,
                            reference.PlotSettings.MinValue,
                            reference.PlotSettings.MaxValue,
                            reference.PlotSettings.IsAuto, horizontalOnly);
                        break;
                    default:
                        throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidScalingModeSpecified);
                }
            }
        }

        /// <summary>
        /// Reuses an existing ScopeCurveCanvasObject by rebinding it to this curve, so its cursor
        /// and label children persist. Any other object, or null, leads to a new canvas object.
        /// Visibility is refreshed on every call.
        /// </summary>
        public ICanvasObject BuildPolyline(ICanvasObject existingObject, ICurvesView view, IViewSettings viewSettings, System.Drawing.Graphics g)
        {
            // Set line data
            //
            ScopeCurveCanvasObject curveCanvasObject = existingObject as ScopeCurveCanvasObject;
            if (curveCanvasObject == null)
                curveCanvasObject = new ScopeCurveCanvasObject(this, viewSettings, view.Root, view.Root.Viewport);
            else
                curveCanvasObject.Curve = this;

            curveCanvasObject.IsVisible = this.IsVisible;
            return curveCanvasObject;
        }
        #endregion

        #region Internal Methods
        public uint ChannelIndex
        {
            get { return _channelIndex; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Extracts this channel's samples from the interleaved buffer and stores their FFT
        /// magnitude in _fft. A null buffer clears _fft and an unconfigured channel gets a single
        /// zero bin. The lambda reads the fields when it runs, so it uses whatever _data holds at
        /// that moment.
        /// </summary>
        private void CalculateFft()
        {
            // Push this into a background operation as we may need to calculat a 512K fft
            //
            CancelableOperation.ExecuteInThread((oc) =>
                {
                    if (_data != null)
                    {
                        if (IsValid)
                        {
                            CancelableOperation.Progress.LogMessage(String.Format(Properties.Localizable.StrCalculatingFFTOn_0_, _config.Channels.ElementAt((int)_channelIndex).DisplayName));

                            uint numChannels = (uint)_config.Channels.Count();
                            // Frame count is the buffer length divided by the channel count,
                            // truncated, and capped at NumSamples times the channel count.
                            // Example: 3 channels and a 3001-element buffer give 1000 points, read
                            // from indices c, c+3, and so on up to 2997 + c.
                            uint numPoints = Math.Min(_numSamples * numChannels, (uint)(_data.Length / (float)numChannels));
                            double[] signal = new double[numPoints];

                            for (uint i = 0; i < numPoints; i++)
                            {
                                signal[i] = _data[i * numChannels + _channelIndex];
                            }

                            _fft = FFT.FFT_Magnitude(signal, true, true);
                        }
                        else
                            _fft = new double[1];
                    }
                    else
                        _fft = null;
                }, new SimpleCommunicationsContext(), 500);
        }
        #endregion

        #region ICurve implementation
        /// <summary>
        /// Walks either the time samples or the FFT bins and hands each (x, y) to the enumerator
        /// with controlPoint false. The enumerator's return value is not checked, so every point is
        /// visited.
        /// </summary>
        public void EnumPoints(Func<double, double, bool, bool> enumerator, bool includeControlPoints)
        {
            if ((enumerator != null) && (_data != null))
            {
                if ((!_enumFftPoints) || (_fft == null))
                {
                    uint numChannels = (uint)_config.Channels.Count();
                    uint numPoints = Math.Min(_numSamples * numChannels, (uint)(_data.Length / (float)numChannels));

                    for (uint index = 0; index < numPoints; index++)
                    {
                        // x in milliseconds: with 50 µs resolution, sample 20 lands at 20 * 50 /
                        // 1000 = 1.0.
                        double x = index * _resolutionMicroSeconds / 1000.0;
                        double y = _data[index * numChannels + _channelIndex];

                        enumerator(x, y, false);
                    }
                }
                else
                {
                    // Bins are spread from 0 up to half the sample rate. Example: 50 µs gives uS =
                    // 0.05 ms and hz = 20000 samples per second; with 1024 bins dx = 0.5 * 20000 /
                    // 1024 ≈ 9.77, so the last bin sits just under 10000.
                    double uS = _resolutionMicroSeconds / 1000.0;
                    double hz = 1000.0 / uS;
                    double dx = 0.5 * (hz / _fft.Length);

                    for (int index = 0; index < _fft.Length; index++)
                    {
                        double x = index * dx;
                        double y = _fft[index];

                        enumerator(x, y, false);
                    }

                }
            }
        }

        /// <summary>
        /// True selects the FFT spectrum for EnumPoints, FindRanges and Units; set through
        /// DisplayInTimeDomain.
        /// </summary>
        private bool _enumFftPoints;
        /// <summary>
        /// FFT magnitudes written by the background task in CalculateFft; null means no result, and
        /// the time-domain points are used instead.
        /// </summary>
        private double[] _fft;
        /// <summary>
        /// Only flips the flag: no notification or recomputation happens here, so the new mode
        /// shows on the next enumeration or range query.
        /// </summary>
        public void DisplayInTimeDomain(bool timeDomain)
        {
            _enumFftPoints = !timeDomain;
        }

        /// <summary>
        /// Returns the y extent of the points whose x lies in [left, right], using the same x
        /// mapping as EnumPoints. Bounds given in either order are swapped into order first. When
        /// no point falls in range, or there is no data, Ymin stays double.MaxValue and Ymax stays
        /// double.MinValue, so Ymin &gt; Ymax marks an empty result.
        /// </summary>
        public void FindRanges(double left, double right, out double Ymin, out double Ymax)
        {
            if (left > right)
            {
                double t = left;
                left = right;
                right = t;
            }

            Ymin = double.MaxValue;
            Ymax = double.MinValue;

            if (_data != null)
            {
                if ((!_enumFftPoints) || (_fft == null))
                {
                    uint numChannels = (uint)_config.Channels.Count();
                    uint numPoints = Math.Min(_numSamples * numChannels, (uint)(_data.Length / (float)numChannels));

                    for (uint index = 0; index < numPoints; index++)
                    {
                        double x = index * _resolutionMicroSeconds / 1000.0;
                        double y = _data[index * numChannels + _channelIndex];

                        if ((x >= left) && (x <= right))
                        {
                            if (Ymin > y) Ymin = y;
                            if (Ymax < y) Ymax = y;
                        }
                    }
                }
                else
                {
                    double uS = _resolutionMicroSeconds / 1000.0;
                    double hz = 1000.0 / uS;
                    double dx = 0.5 * (hz / _fft.Length);

                    for (int index = 0; index < _fft.Length; index++)
                    {
                        double x = index * dx;
                        double y = _fft[index];

                        if ((x >= left) && (x <= right))
                        {
                            if (Ymin > y) Ymin = y;
                            if (Ymax < y) Ymax = y;
                        }
                    }

                }
            }
        }
        #endregion
    }
}
