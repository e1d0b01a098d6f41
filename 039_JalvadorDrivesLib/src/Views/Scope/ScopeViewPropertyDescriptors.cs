/*
 * Property-grid descriptors for the scope view: one boolean display option read from a settings
 * object, plus per-channel entries for visibility, cursor, scaling and colour. Each wraps a
 * settings object or a ScopeChannel and exposes Value, a Type and an editor DataTemplate looked up
 * by key in a ResourceDictionary. Each subscribes to PropertyChanged on its source in the
 * constructor and re-raises "Value" or "Category" (the channel display name); several also ask the
 * curve view to redraw. Those subscriptions are removed only in Dispose, so every descriptor must
 * be disposed to let go of its source. None supports reset. The cursor descriptor also computes
 * default cursor positions, either from the visible viewport or, when the channel has no drawn
 * curve, from the raw capture samples.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Views;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Properties;
using System.Linq;
using static Jalvador.DrivesLib.Models.Component_Scope;
using System.ComponentModel;

namespace Jalvador.DrivesLib.Views.Scope
{
    /// <summary>
    /// Boolean display option whose value is stored in the settings object under _memberName and is
    /// always listed in the Display category.
    /// </summary>
    class ScopeViewBooleanOptionPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor
    {
        private string _memberName;
        private Properties.ElbeNor_ScopeSettings _scopeSettings;
        private ResourceDictionary _dictionary;

        public ScopeViewBooleanOptionPropertyDescriptor(Properties.ElbeNor_ScopeSettings settings,
                                                           string memberName, string displayName, ResourceDictionary resourceDictionary)
        {
            _scopeSettings = settings;
            // Subscribed here and removed only in Dispose.
            _scopeSettings.PropertyChanged += OnScopeSettingPropertyChanged;
            _memberName = memberName;
            DisplayName = displayName;
            _dictionary = resourceDictionary;
        }

        private void OnScopeSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to this descriptor's own setting name are re-raised as a Value change.
            if (e.PropertyName == _memberName)
                NotifyPropertyChanged("Value");
        }
        #region IPropertyItemDescriptor Members

        public bool IsReadOnly
        {
            get { return false; }
        }

        public object Value
        {
            // The stored setting must be a boxed bool; any other type fails the cast.
            get { return (bool)_scopeSettings[_memberName]; }
            set { _scopeSettings[_memberName] = value; }
        }

        public bool CanResetValue
        {
            get { return false; }
        }

        #endregion

        #region IMemberItemDescriptor Members

        public string DisplayName
        {
            get;
        }

        public DataTemplate DisplayNameTemplate
        {
            get { return null; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public string Category
        {
            get
            {
                return Localizable.StrDisplay;
            }
        }

        #endregion // IMemberItemDescriptor Members

        #region ITypeDescriptor Members

        public Type Type
        {
            get
            {
                return typeof(bool);
            }
        }

        public DataTemplate EditorTemplate
        {
            get
            {
                return (_dictionary["dtBoolean"]) as DataTemplate;
            }
        }

        #endregion // ITypeDescriptor Members

        public void Dispose()
        {
            if (_scopeSettings != null)
            {
                _scopeSettings.PropertyChanged -= OnScopeSettingPropertyChanged;
                _scopeSettings = null;
            }

            _dictionary = null;
            // After Dispose, _scopeSettings is null, so Value can no longer be read or written.
            _memberName = null;
        }
        public void ResetValue()
        {
        }
    }

    /// <summary>
    /// Shows and edits a single channel's IsVisible flag under a category named after the channel.
    /// </summary>
    class ScopeChannelVisibilityPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor
    {
        private ScopeChannel _channel;
        private ResourceDictionary _resourceDictionary;

        public ScopeChannelVisibilityPropertyDescriptor(ScopeChannel channel,
                                                          ResourceDictionary resourceDictionary, ICurvesView view)
        {
            _channel = channel;
            _channel.PropertyChanged += OnChannelPropertyChanged;
            _resourceDictionary = resourceDictionary;
            _view = view;
        }

        #region IPropertyItemDescriptor Members

        public bool IsReadOnly
        {
            get { return false; }
        }

        public object Value
        {
            get { return _channel.IsVisible ? BoxedBool.True : BoxedBool.False; }
            // Only a boxed true shows the channel; false, null or any non-bool value hides it.
            set { if (value as bool? == true) _channel.IsVisible = true; else _channel.IsVisible = false; }
        }

        public bool CanResetValue
        {
            get { return false; }
        }

        #endregion

        #region IMemberItemDescriptor Members

        public string DisplayName
        {
            get { return Localizable.StrVisible; }
        }

        public DataTemplate DisplayNameTemplate
        {
            get { return null; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public string Category
        {
            get { return _channel.DisplayName; }
        }

        #endregion // IMemberItemDescriptor Members

        #region ITypeDescriptor Members

        public Type Type
        {
            get
            {
                return typeof(bool);
            }
        }

        public DataTemplate EditorTemplate
        {
            get
            {
                return (_resourceDictionary["dtBoolean"]) as DataTemplate;
            }
        }

        #endregion // ITypeDescriptor Members

        private ICurvesView _view;

        public void Dispose()
        {
            if (_channel != null)
            {
                _channel.PropertyChanged -= OnChannelPropertyChanged;
                _channel = null;
            }
            _view = null;
        }

        private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A visibility change updates the editor and schedules a redraw of the curve view, if
            // one was given.
            if (e.PropertyName == "IsVisible")
            {
                NotifyPropertyChanged("Value");
                if (_view != null)
                {
                    _view.DeferredInvalidate(true);
                }
            }
            else if (e.PropertyName == "DisplayName")
            {
                // Category is the channel's display name, so renaming the channel moves this entry
                // to a new group.
                NotifyPropertyChanged("Category");
            }
        }

        public void ResetValue(){}
    }


    /// <summary>
    /// Per-channel cursor entry: Value is a read-only display string, while EnableCursor, Channel,
    /// Data and ChannelIndex are exposed for the editor template to change the cursor state.
    /// </summary>
    class ScopeChannelCursorModePropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor
    {
        private ScopeChannel _channel;
        private int _channelIndex;
        private ResourceDictionary _resourceDictionary;
        private string _templateName;
        private Models.Component_Scope _data;

        public ScopeChannelCursorModePropertyDescriptor(ScopeChannel channel, int channelIndex, Models.Component_Scope data,
                                                          ResourceDictionary resourceDictionary, ICurvesView view)
        {
            _channel = channel;
            _channelIndex = channelIndex;
            _channel.PropertyChanged += OnChannelPropertyChanged;
            _resourceDictionary = resourceDictionary;
            // The template key is fixed for every cursor descriptor.
            _templateName = "dtCursorMode";
            _view = view;
            _data = data;
        }

        public ScopeChannel Channel { get { return _channel; } }
        public Models.Component_Scope Data { get { return _data; } }
        public int ChannelIndex { get { return _channelIndex; } }

        #region IPropertyItemDescriptor Members

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool EnableCursor
        {
            get { return _channel.EnableCursor; }
            set
            {
                if (value != EnableCursor)
                {
                    _channel.EnableCursor = value;
                    // auto set cursor values only when changing from disabled to enabled
                    if (value && Math.Abs(_channel.Cursor1 - _channel.Cursor2) <= double.Epsilon)
                    {
                        // Cursors that are equal within double.Epsilon count as unplaced: for
                        // example, 0.0 and 0.0 receive defaults, while an existing pair such as
                        // 1.2 and 3.4 is kept.
                        double t1, t2;
                        // With no capture yet this returns false and the cursors stay where they
                        // are.
                        if (SetDefaultCursorValues(_channel.CursorMode, _data, _channel, _channelIndex, _view, out t1, out t2))
                        {
                            _channel.Cursor1 = t1;
                            _channel.Cursor2 = t2;
                        }
                    }
                    // Raised here as well as from OnChannelPropertyChanged, which runs only if the
                    // channel reports its own EnableCursor change.
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public object Value
        {
            // Shows the localized disabled text or the mode name; the setter ignores writes, so
            // the mode is changed through Channel instead.
            get { return !EnableCursor ? Localizable.StrDisabled : _channel.CursorMode.ToString(); }
            set {}
        }

        /// <summary>
        /// Horizontal cursors get value limits and vertical cursors get time limits. Any other
        /// mode, or a null LastCapture, returns false with both outputs left at 0.0.
        /// </summary>
        public static bool SetDefaultCursorValues(CursorMode cursorMode, Models.Component_Scope data, ScopeChannel channel, int channelIndex, ICurvesView view, out double t1, out double t2)
        {
            t1 = t2 = 0.0;
            if (cursorMode == CursorMode.Horizontal)
            {
                if (data.LastCapture != null)
                {
                    double min, max;
                    FindRanges(data, channel, view, true, channelIndex, out min, out max);

                    t1 = min;
                    t2 = max;
                    return true;
                }
            }
            else if (cursorMode == CursorMode.Vertical)
            {
                if (data.LastCapture != null)
                {
                    double min, max;
                    FindRanges(data, channel, view, false, channelIndex, out min, out max);

                    t1 = min;
                    t2 = max;
                    return true;
                }
            }
            return false;
        }

        private static void FindRanges(Models.Component_Scope data, ScopeChannel channel, ICurvesView view, bool horizontal, int channelIndex, out double v1, out double v2)
        {
            // Sentinels: if the loop below visits no sample, v1 stays at MaxValue and v2 at
            // MinValue.
            v1 = Double.MaxValue; v2 = Double.MinValue; // Default

            // Try to find bounds to view extents
            var line = view.Root.FindChild(channel.ID);
            // If the channel's curve is drawn in the view, the bounds come from the visible
            // viewport; otherwise they come from the capture data.
            if (line != null)
            {
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
                view.Root.Viewport.GetVisibleExtents(null, out x1, out y1, out x2, out y2);

                double width = Math.Abs(x2 - x1);
                double height = Math.Abs(y2 - y1);

                if (horizontal)
                {
                    // Insets 1/20 of the visible extent on each side: a visible Y range of 0 to 10
                    // gives 0.5 and 9.5, which are then converted back into the channel's data
                    // units.
                    v1 = Math.Min(y1, y2) +  height / 20;
                    v2 = Math.Max(y1, y2) - height/20;

                    var unused = 0.0;
                    // ConvertBack takes x and y by reference; a horizontal cursor needs only y, so
                    // x is thrown away.
                    line.Transform.ConvertBack(ref unused, ref v1);
                    line.Transform.ConvertBack(ref unused, ref v2);
                }
                else
                {
                    v1 = Math.Min(x1, x2) + width / 20;
                    v2 = Math.Max(x1, x2) - width / 20;

                    var unused = 0.0;
                    line.Transform.ConvertBack(ref v1, ref unused);
                    line.Transform.ConvertBack(ref v2, ref unused);
                }
            }
            else
            {
                // Get bounds from data
                var channelsCount = (uint)data.LastCapture.Config.Channels.Count();
                // With NumSamples 1000, 4 channels and 4000 values, count is min(4000, 4000 / 4) =
                // 1000, so reads stay within Data.
                var count = Math.Min(data.LastCapture.Config.NumSamples * channelsCount, (uint)(data.LastCapture.Data.Length / (float)channelsCount));
                for (uint i = 0; i < count; ++i)
                {
                    // Sample index times resolution in microseconds, converted to milliseconds: i
                    // = 250 at 4 µs gives 1.0 ms.
                    var t = i * data.LastCapture.Config.ResolutionMicroSeconds / 1000.0;
                    var value = data.LastCapture.Data[i * channelsCount + channelIndex];

                    if (horizontal)
                    {
                        if (v1 > value)
                            v1 = value;
                        if (v2 < value)
                            v2 = value;
                    }
                    else
                    {
                        // The time bounds always come out as 0 and the time of the last sample
                        // read.
                        if (v1 > t)
                            v1 = t;
                        if (v2 < t)
                            v2 = t;
                    }
                }
            }
        }

        public bool CanResetValue
        {
            get { return false; }
        }

        #endregion

        #region IMemberItemDescriptor Members

        public string DisplayName
        {
            get { return Localizable.StrCursor; }
        }

        public DataTemplate DisplayNameTemplate
        {
            get { return null; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public string Category
        {
            get { return _channel.DisplayName; }
        }

        #endregion // IMemberItemDescriptor Members

        #region ITypeDescriptor Members

        public Type Type
        {
            get
            {
                return typeof(string);
            }
        }

        public DataTemplate EditorTemplate
        {
            get
            {
                if (_resourceDictionary == null)
                    return null;
                return (_resourceDictionary[_templateName]) as DataTemplate;
            }
        }

        #endregion // ITypeDescriptor Members

        private ICurvesView _view;
        public void Dispose()
        {
            if (_channel != null)
            {
                _channel.PropertyChanged -= OnChannelPropertyChanged;
                _channel = null;
            }
            _view = null;
        }

        private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both checks are separate ifs, but the names differ, so at most one branch runs for a
            // given event.
            if (e.PropertyName == "EnableCursor")
            {
                if (_view != null)
                {
                    _view.DeferredInvalidate(true);
                }
                NotifyPropertyChanged("EnableCursor");
                NotifyPropertyChanged("Value");
            }
            if (e.PropertyName == "CursorMode")
            {
                NotifyPropertyChanged("Value");
                if (_view != null)
                {
                    _view.DeferredInvalidate(true);
                }
            }
            else if (e.PropertyName == "DisplayName")
            {
                // Renaming the channel regroups this entry because Category is the channel's
                // display name.
                NotifyPropertyChanged("Category");
            }
        }

        public void ResetValue()
        {}
    }

    /// <summary>
    /// Per-channel scaling entry whose Value is a summary string for the selected scaling mode;
    /// Channel and Config are exposed for the editor template.
    /// </summary>
    class ScopeChanneScalingPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor
    {
        private ScopeConfig _config;
        private ScopeChannel _channel;
        private ResourceDictionary _resourceDictionary;

        public ScopeChanneScalingPropertyDescriptor(ScopeChannel channel, ScopeConfig config,
                                                          ResourceDictionary resourceDictionary, ICurvesView view)
        {
            _channel = channel;
            _config = config;
            _channel.PropertyChanged += OnChannelPropertyChanged;
            ((NotifyPropertyChangedBase)_channel.PlotSettings).PropertyChanged += OnChannelPropertyChanged;
            _resourceDictionary = resourceDictionary;
            _view = view;
        }

        public ScopeChannel Channel { get { return _channel; } }
        public ScopeConfig Config { get { return _config; } }

        private string GetChannelScalingDisplayValue()
        {
            string val = string.Empty;

            if (_channel.ScalingMode == ScalingMode.Auto)
            {
                val = Localizable.StrAuto;
            }
            else if (_channel.ScalingMode == ScalingMode.Group)
            {
                if (HasInvalidGroup)
                {
                    val = Localizable.StrInvalid;
                }
                else
                {
                    val = string.Format(Localizable.StrSameAs_0_, _channel.ScalingGroup);
                }
            }
            else if (_channel.ScalingMode == ScalingMode.Manual)
            {
                // Manual mode shows both plot parameters to four decimals, for example offset 1.5
                // and amplitude 2 give "O=1.5000,A=2.0000" in a culture that uses '.' as the
                // decimal separator.
                val = string.Format("O={0:0.0000},A={1:0.0000}", _channel.PlotSettings.Offset, _channel.PlotSettings.Amplitude);
            }
            else
            {
                val = Localizable.StrUnknown;
            }
            return val;
        }

        #region IPropertyItemDescriptor Members

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool HasInvalidGroup
        {
            get 
            {
                // Invalid only in group mode, when the group name is blank or no channel in the
                // config has that ScalingGroup.
                return _channel.ScalingMode == ScalingMode.Group &&
                    (string.IsNullOrWhiteSpace(_channel.ScalingGroup) ||
                         _config.Channels.FirstOrDefault(ch => ch.ScalingGroup == _channel.ScalingGroup) == null);
            }
        }

        public object Value
        {
            get { return GetChannelScalingDisplayValue(); }
            set { }
        }

        public bool CanResetValue
        {
            get { return false; }
        }

        #endregion

        #region IMemberItemDescriptor Members

        public string DisplayName
        {
            get { return Localizable.StrScaling; }
        }

        public DataTemplate DisplayNameTemplate
        {
            get { return null; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public string Category
        {
            get { return _channel.DisplayName; }
        }

        #endregion // IMemberItemDescriptor Members

        #region ITypeDescriptor Members

        public Type Type
        {
            get
            {
                // Reports the enum type of ScalingMode rather than string, even though Value
                // returns text.
                return _channel.ScalingMode.GetType();
            }
        }

        public DataTemplate EditorTemplate
        {
            get
            {
                if (_resourceDictionary == null)
                    return null;
                return (_resourceDictionary["dtScaling"]) as DataTemplate;
            }
        }

        #endregion // ITypeDescriptor Members

        private ICurvesView _view;
        public void Dispose()
        {
            if (_channel != null)
            {
                _channel.PropertyChanged -= OnChannelPropertyChanged;
                ((NotifyPropertyChangedBase)_channel.PlotSettings).PropertyChanged -= OnChannelPropertyChanged;
                _channel = null;
            }
            _view = null;
        }

        private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayName")
            {
                NotifyPropertyChanged("Category");
            }
            else if (e.PropertyName == "ScalingMode" || e.PropertyName == "ScalingGroup" ||
                     e.PropertyName == "Offset" || e.PropertyName == "Amplitude")
            {
                // Value and HasInvalidGroup both depend on these four properties, so both are
                // re-raised together.
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("HasInvalidGroup");
            }
        }
        public void ResetValue(){}
    }

    /// <summary>
    /// Per-channel colour entry; the colour itself is stored in the shared settings under
    /// _colorDisplayName, not on the channel.
    /// </summary>
    class ScopeChannelColorPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor
    {
        private string _colorDisplayName;
        private ScopeChannel _channel;
        private ResourceDictionary _resourceDictionary;

        public ScopeChannelColorPropertyDescriptor(ScopeChannel channel, string colorDisplayName, ICurvesView view, ResourceDictionary resourceDictionary)
        {
            _colorDisplayName = colorDisplayName;
            _channel = channel;
            _channel.PropertyChanged += OnChannelPropertyChanged;
            // Attaches to the application-wide settings object; until Dispose runs, that object
            // keeps this descriptor alive.
            ElbeNor_ScopeSettings.Default.PropertyChanged += OnSettingsPropertyChanged;
            _resourceDictionary = resourceDictionary;
            _view = view;
        }

        private ICurvesView _view;

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the setting that matches this entry's colour name triggers a redraw and a Value
            // change.
            if (e.PropertyName == _colorDisplayName)
            {
                if (_view != null)
                {
                    _view.DeferredInvalidate(false);
                }
                NotifyPropertyChanged("Value");
            }
        }

        #region IPropertyItemDescriptor Members

        public bool IsReadOnly
        {
            get { return false; }
        }

        public object Value
        {
            get
            {
                System.Drawing.Color color = Properties.ElbeNor_ScopeSettings.GetColor(_colorDisplayName);
                // Converts the System.Drawing colour to a WPF media Color channel by channel, so
                // alpha is preserved.
                return new Color()
                {
                    A = color.A,
                    R = color.R,
                    G = color.G,
                    B = color.B,
                };
            }
            set 
            {
                // Null or non-Color values are ignored and leave the stored colour unchanged.
                var nullableColor = value as Color?;
                if (nullableColor != null)
                {
                    Properties.ElbeNor_ScopeSettings.SetColor(_colorDisplayName, System.Drawing.Color.FromArgb(
                                                                                   nullableColor.Value.A,
                                                                                   nullableColor.Value.R,
                                                                                   nullableColor.Value.G,
                                                                                   nullableColor.Value.B));
                }
            }
        }

        public bool CanResetValue
        {
            get { return false; }
        }

        #endregion

        #region IMemberItemDescriptor Members

        public string DisplayName
        {
            get { return Localizable.StrColor; }
        }

        public DataTemplate DisplayNameTemplate
        {
            get { return null; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public string Category
        {
            get
            {
                return _channel.DisplayName;
            }
        }

        #endregion // IMemberItemDescriptor Members

        #region ITypeDescriptor Members

        public Type Type
        {
            get
            {
                return typeof(Color);
            }
        }

        public DataTemplate EditorTemplate
        {
            get
            {
                return (_resourceDictionary["dtColor"]) as DataTemplate;
            }
        }

        #endregion // ITypeDescriptor Members

        public void Dispose()
        {
            if (_channel != null)
            {
                _channel.PropertyChanged -= OnChannelPropertyChanged;
                _channel = null;
            }

            // Removed even when _channel is already null, so calling Dispose twice still leaves no
            // settings subscription.
            ElbeNor_ScopeSettings.Default.PropertyChanged -= OnSettingsPropertyChanged;
        }

        private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayName")
            {
                NotifyPropertyChanged("Category");
            }
        }
        public void ResetValue(){}
    }
}
