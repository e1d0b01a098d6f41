/*
 * Shows several motion profiles in one canvas view. Update swaps in a new container and records
 * its display info. It then builds or refreshes the curve source through CreateCurvesSource and
 * moves the Points-change subscriptions from the old curves' interpolators to the new ones.
 * Finally it cancels any active navigator mode and zooms to fit. The display info supplies each
 * curve's names, color keys and visibility keys, so it must be set before a new source is built.
 * Later point changes in any subscribed interpolator trigger a redraw, with rescaling controlled
 * by the AutomaticRescaling setting.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.ProfilesLib.Views.MotionProfile;

namespace Jalvador.ProfilesLib.Views.MotionProfile;

public class MotionMultiProfileView : CurveViewBase<MotionMultiProfileView>
{
    /// <summary>
    /// This is the default IViewSettings. It forwards every lookup and both events to the static
    /// ViewSettings. Handlers added through these events are held by the shared Default instance
    /// until they are removed.
    /// </summary>
    private class MotionViewSettings : IViewSettings, INotifyPropertyChanged
    {
        public Color GetColor(string colorName)
        {
            return Jalvador.ProfilesLib.Properties.ViewSettings.GetColor(colorName);
        }

        public bool GetVisibility(string propertyName)
        {
            return Jalvador.ProfilesLib.Properties.ViewSettings.GetVisibility(propertyName);
        }

        public event SettingsLoadedEventHandler SettingsLoaded
        {
            add
            {
                Jalvador.ProfilesLib.Properties.ViewSettings.Default.SettingsLoaded += value;
            }
            remove
            {
                Jalvador.ProfilesLib.Properties.ViewSettings.Default.SettingsLoaded -= value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                Jalvador.ProfilesLib.Properties.ViewSettings.Default.PropertyChanged += value;
            }
            remove
            {
                Jalvador.ProfilesLib.Properties.ViewSettings.Default.PropertyChanged -= value;
            }
        }
    }

    private ICurveContainer _profiles;

    private ICurveDisplayInfo _displayInfo;

    private ICurveSource _curveSource;

    /// <summary>
    /// A non-empty override wins. Null or "" falls back to the localized point label.
    /// </summary>
    public override string HorizontalDimension
    {
        get
        {
            if (!string.IsNullOrEmpty(HorizontalDimensionOverride))
            {
                return HorizontalDimensionOverride;
            }

            return Localizable.StrTablePoint;
        }
    }

    public string HorizontalDimensionOverride { get; set; }

    public override ICurveSource CurvesSource => _curveSource;

    public MotionMultiProfileView()
        : this(new MotionViewSettings())
    {
    }

    public MotionMultiProfileView(IViewSettings viewSettings)
        : base(viewSettings)
    {
        // The navigator takes over mouse handling for this view from construction on.
        base.Navigator = new MultiProfileViewNavigator(this);
    }

    public void Update(ICurveContainer container, ICurveDisplayInfo displayInfo)
    {
        // The handlers must come off the old interpolators before _profiles is replaced. Otherwise
        // changes to curves that are no longer shown would keep triggering redraws.
        if (_profiles != null)
        {
            foreach (Curve curve in _profiles.Curves)
            {
                curve.Interpolator.PropertyChanged -= OnProfilePointsChanged;
            }
        }

        // _displayInfo is assigned before CreateCurvesSource because building a new source reads
        // the names from it.
        _displayInfo = displayInfo;
        _profiles = container;
        // Once a MultiProfilePointsCurveSource exists, it is updated in place rather than rebuilt.
        // A null container with no existing source yields a null source.
        _curveSource = CreateCurvesSource(_curveSource, _profiles?.Curves);
        if (base.Navigator != null)
        {
            // Any mode in progress, such as a point drag, is cancelled because the curves it was
            // working on may have been replaced.
            base.Navigator.CancelCurrentMode();
        }

        if (_profiles != null)
        {
            foreach (Curve curve2 in _profiles.Curves)
            {
                curve2.Interpolator.PropertyChanged += OnProfilePointsChanged;
            }
        }

        // The viewport is zoomed to all data first, so the redraw does not need automatic
        // rescaling.
        base.Root.Viewport.ZoomAll();
        UpdateAndRedraw(automaticRescaling: false);
    }

    /// <summary>
    /// An existing multi-profile source is refreshed through its Update, which ignores idOffset and
    /// does not read new names. Otherwise, for each curve, three calls to the display info fill
    /// four out-values each, in the order position, speed, acceleration and jerk. These values are
    /// grouped into per-component name sets and handed to a new source. A null profile list with no
    /// reusable source returns null.
    /// </summary>
    public override ICurveSource CreateCurvesSource(ICurveSource existing, IEnumerable<Curve> profile, uint idOffset = 0u)
    {
        if (existing is MultiProfilePointsCurveSource multiProfilePointsCurveSource)
        {
            return multiProfilePointsCurveSource.Update(profile);
        }

        if (profile != null)
        {
            Dictionary<Curve, MultiProfilePointsCurveSource.CurveViewPropertyNames> dictionary = new Dictionary<Curve, MultiProfilePointsCurveSource.CurveViewPropertyNames>();
            foreach (Curve item in profile)
            {
                MultiProfilePointsCurveSource.CurveViewPropertyNames curveViewPropertyNames = new MultiProfilePointsCurveSource.CurveViewPropertyNames();
                curveViewPropertyNames.PositionNames = new MultiProfilePointsCurveSource.CurveComponentViewPropertyNames();
                curveViewPropertyNames.SpeedNames = new MultiProfilePointsCurveSource.CurveComponentViewPropertyNames();
                curveViewPropertyNames.AccelerationNames = new MultiProfilePointsCurveSource.CurveComponentViewPropertyNames();
                curveViewPropertyNames.JerkNames = new MultiProfilePointsCurveSource.CurveComponentViewPropertyNames();
                string displayName = string.Empty;
                string displayName2 = string.Empty;
                string displayName3 = string.Empty;
                string displayName4 = string.Empty;
                // The display info has to be set before this call.
                _displayInfo.GetDisplayNames(item, out displayName, out displayName2, out displayName3, out displayName4);
                string curveVisibilityName = string.Empty;
                string curveVisibilityName2 = string.Empty;
                string curveVisibilityName3 = string.Empty;
                string curveVisibilityName4 = string.Empty;
                _displayInfo.GetVisibilityPropertyNames(item, out curveVisibilityName, out curveVisibilityName2, out curveVisibilityName3, out curveVisibilityName4);
                string curveColorName = string.Empty;
                string curveColorName2 = string.Empty;
                string curveColorName3 = string.Empty;
                string curveColorName4 = string.Empty;
                _displayInfo.GetColorPropertyNames(item, out curveColorName, out curveColorName2, out curveColorName3, out curveColorName4);
                curveViewPropertyNames.PositionNames.DisplayName = displayName;
                curveViewPropertyNames.PositionNames.CurveColorName = curveColorName;
                curveViewPropertyNames.PositionNames.CurveVisibilityName = curveVisibilityName;
                curveViewPropertyNames.SpeedNames.DisplayName = displayName2;
                curveViewPropertyNames.SpeedNames.CurveColorName = curveColorName2;
                curveViewPropertyNames.SpeedNames.CurveVisibilityName = curveVisibilityName2;
                curveViewPropertyNames.AccelerationNames.DisplayName = displayName3;
                curveViewPropertyNames.AccelerationNames.CurveColorName = curveColorName3;
                curveViewPropertyNames.AccelerationNames.CurveVisibilityName = curveVisibilityName3;
                curveViewPropertyNames.JerkNames.DisplayName = displayName4;
                curveViewPropertyNames.JerkNames.CurveColorName = curveColorName4;
                curveViewPropertyNames.JerkNames.CurveVisibilityName = curveVisibilityName4;
                // The indexer assignment means a curve listed twice replaces its earlier entry
                // instead of throwing.
                dictionary[item] = curveViewPropertyNames;
            }

            return new MultiProfilePointsCurveSource(dictionary, idOffset, base.ViewSettings);
        }

        return null;
    }

    /// <summary>
    /// Only a change to "Points" redraws. Whether the axes rescale follows the shared
    /// AutomaticRescaling setting at that moment.
    /// </summary>
    private void OnProfilePointsChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Points")
        {
            UpdateAndRedraw(Jalvador.ProfilesLib.Properties.ViewSettings.Default.AutomaticRescaling);
        }
    }

    /// <summary>
    /// Unsubscribing before releasing the container keeps the interpolators from holding references
    /// back to this view.
    /// </summary>
    public override void Dispose()
    {
        if (_profiles != null)
        {
            foreach (Curve curve in _profiles.Curves)
            {
                curve.Interpolator.PropertyChanged -= OnProfilePointsChanged;
            }

            _profiles = null;
        }

        _displayInfo = null;
        base.Dispose();
    }
}
