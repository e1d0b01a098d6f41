using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// The properties panel of the CamGen editor: it shows the property page of the edited
    /// profile's curve type, with the curve as that page's DataContext, and swaps the page when
    /// the profile's curve is replaced (for instance when the profile type changes).
    /// </summary>
    public class ProfileProperties : UserControl, IDisposable
    {
        private ProfileItem _profile;

        public ProfileProperties()
        {
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_profile != null)
                _profile.PropertyChanged -= OnProfilePropertyChanged;
            _profile = e.NewValue as ProfileItem;
            if (_profile != null)
                _profile.PropertyChanged += OnProfilePropertyChanged;
            UpdatePage();
        }

        private void OnProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(ProfileItem.Profile))
                UpdatePage();
        }

        private void UpdatePage()
        {
            (Content as IDisposable)?.Dispose();
            Curve curve = _profile?.Profile;
            if (curve == null)
            {
                Content = null;
                return;
            }
            UserControl page = curve.ApplyOperator(new PageSelector());
            page.DataContext = curve;
            Content = page;
        }

        public void Dispose()
        {
            DataContextChanged -= OnDataContextChanged;
            if (_profile != null)
                _profile.PropertyChanged -= OnProfilePropertyChanged;
            _profile = null;
            (Content as IDisposable)?.Dispose();
            Content = null;
        }

        /// <summary>
        /// One property page per curve type.
        /// </summary>
        private class PageSelector : ICurveOperator<UserControl>
        {
            public UserControl ApplyOn(SinCurve sector) => new Properties_SinCurve();
            public UserControl ApplyOn(SinSpeedCurve sector) => new Properties_SinSpeedCurve();
            public UserControl ApplyOn(SinConstCurve sector) => new Properties_SinConstCurve();
            public UserControl ApplyOn(OffsetSinCurve sector) => new Properties_OffsetSinCurve();
            public UserControl ApplyOn(OffsetSinSpeedCurve sector) => new Properties_OffsetSinSpeedCurve();
            public UserControl ApplyOn(PiecewiseCurve sector) => new Properties_PiecewiseCurve();
            public UserControl ApplyOn(OffsetSinSpeedConstCurve sector) => new Properties_OffsetSinSpeedConstCurve();
            public UserControl ApplyOn(AccelerationCurve sector) => new Properties_TimeLockedIntervalPiecewiseCurve();
            public UserControl ApplyOn(SpeedCurve sector) => new Properties_TimeLockedIntervalPiecewiseCurve();
            public UserControl ApplyOn(PositionCurve sector) => new Properties_TimeLockedIntervalPiecewiseCurve();
        }
    }
}
