/*
 * Shows a single Models.Curve in a curve view. Update swaps in a new curve, rebuilds the curve
 * source through CreateCurvesSource, cancels the navigator's current mode, zooms to fit and
 * redraws. While a curve is held, the view listens to its Interpolator and redraws when Points
 * changes. Dispose detaches that listener, and the nested settings class forwards to the shared
 * Properties.ViewSettings.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    public class MotionProfileView : CurveViewBase<MotionProfileView>
    {
        protected Models.Curve _profile;
        protected ICurveSource _curveSource;

        public MotionProfileView() : this(new MotionViewSettings())
        {
        }

        public MotionProfileView(IViewSettings viewSettings) : base(viewSettings)
        {
            Navigator = new ProfileViewNavigator(this);
        }

        public void Update(Models.Curve profile)
        {
            // Unhooks the previous curve first so a replaced curve no longer triggers redraws of
            // this view.
            if (_profile != null)
                _profile.Interpolator.PropertyChanged -= OnProfilePointsChanged;

            // The assignment inside the array sets _profile before the source is built, and
            // passing the old source lets an existing ProfilePointsCurveSource be reused through
            // its Update.
            _curveSource = CreateCurvesSource(_curveSource, new[] { _profile = profile }, 0);

            if (Navigator != null)
                Navigator.CancelCurrentMode();
            if (_profile != null)
                _profile.Interpolator.PropertyChanged += OnProfilePointsChanged;

            // Update passes false to UpdateAndRedraw, while point edits pass the
            // AutomaticRescaling setting.
            Root.Viewport.ZoomAll();
            UpdateAndRedraw(false);
        }

        /// <summary>
        /// Returns null for a null sequence; otherwise only the first curve is used, and a null
        /// first curve is passed on as well. An existing source of any other type is not reused: a
        /// new ProfilePointsCurveSource is created with idOffset.
        /// </summary>
        public override ICurveSource CreateCurvesSource(ICurveSource existing, IEnumerable<Models.Curve> profile, uint idOffset)
        {
            if (profile == null)
                return null;
            
            var source = existing as ProfilePointsCurveSource;

            if (source == null)
                return profile != null ? new ProfilePointsCurveSource(profile.FirstOrDefault(), idOffset, ViewSettings) : null;
            else
                return source.Update(profile?.FirstOrDefault());
        }

        public Models.Curve Profile => _profile;

        public override string HorizontalDimension
        {
            get
            {
                // A non-empty override wins; otherwise the text comes from the curve's Move
                // through a HorizontalDimensionTextConverter, or is the localized point label when
                // no curve is loaded.
                if (!string.IsNullOrEmpty(HorizontalDimensionOverride))
                    return HorizontalDimensionOverride;
                else
                    return _profile != null ? _profile.Move.ApplyOperator<string>(new HorizontalDimensionTextConverter(_profile, false)) : Localizable.StrTablePoint;
            }
        }

        public string HorizontalDimensionOverride { get; set; }

        public override ICurveSource CurvesSource => _curveSource;

        private void OnProfilePointsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to Points triggers a redraw; other interpolator properties are
            // ignored.
            if (e.PropertyName == "Points")
            {
                UpdateAndRedraw(Properties.ViewSettings.Default.AutomaticRescaling);
            }
        }

        public override void Dispose()
        {
            // Detaching before clearing _profile stops the curve's event from holding on to and
            // redrawing a disposed view.
            if (_profile != null)
            {
                _profile.Interpolator.PropertyChanged -= OnProfilePointsChanged;
                _profile = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Used by the parameterless constructor; it holds no state and delegates every lookup and
        /// event subscription to Properties.ViewSettings, so all such views share one settings
        /// store.
        /// </summary>
        private class MotionViewSettings : IViewSettings, System.ComponentModel.INotifyPropertyChanged
        {
            public System.Drawing.Color GetColor(string colorName)
            {
                return Properties.ViewSettings.GetColor(colorName);
            }

            public bool GetVisibility(string propertyName)
            {
                return Properties.ViewSettings.GetVisibility(propertyName);
            }

            public event System.Configuration.SettingsLoadedEventHandler SettingsLoaded
            {
                add { Properties.ViewSettings.Default.SettingsLoaded += value; }
                remove { Properties.ViewSettings.Default.SettingsLoaded -= value; }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
            {
                add { Properties.ViewSettings.Default.PropertyChanged += value; }
                remove { Properties.ViewSettings.Default.PropertyChanged -= value; }
            }
        }
    }
}
