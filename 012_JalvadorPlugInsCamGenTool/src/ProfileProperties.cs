using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// The properties panel of the CamGen editor: it shows the property page of the edited
    /// profile's curve type, with the curve as that page's DataContext, below it the panel of the
    /// curve's movement type (with the movement as DataContext) and, for a FlexLink output, the
    /// FlexLink panel. The pages are swapped only when the curve, its movement or its FlexLink
    /// output change, so an edit made in a page does not rebuild it.
    /// </summary>
    public class ProfileProperties : UserControl, IDisposable
    {
        private ProfileItem _profile;
        private object _shown;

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
            UpdatePage();
        }

        private void UpdatePage()
        {
            Curve curve = _profile?.Profile;
            object shown = Tuple.Create(curve, curve?.Move, curve?.OutputType == OutputType.FlexLink);
            if (Equals(shown, _shown))
                return;
            _shown = shown;
            DisposePages();
            if (curve == null)
            {
                Content = null;
                return;
            }
            UserControl page = curve.ApplyOperator(new PageSelector());
            page.DataContext = curve;
            var pages = new StackPanel();
            pages.Children.Add(page);
            UserControl movePanel = curve.Move?.ApplyOperator(new MovePanelSelector());
            if (movePanel != null)
            {
                movePanel.DataContext = curve.Move;
                pages.Children.Add(movePanel);
            }
            if (curve.OutputType == OutputType.FlexLink)
                pages.Children.Add(new FlexLinkProperties { DataContext = curve });
            Content = pages;
        }

        private void DisposePages()
        {
            if (Content is Panel pages)
                foreach (IDisposable page in pages.Children.OfType<IDisposable>())
                    page.Dispose();
        }

        public void Dispose()
        {
            DataContextChanged -= OnDataContextChanged;
            if (_profile != null)
                _profile.PropertyChanged -= OnProfilePropertyChanged;
            _profile = null;
            DisposePages();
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

        /// <summary>
        /// One panel per movement type that has settings of its own; none for the others.
        /// </summary>
        private class MovePanelSelector : IMovementOperator<UserControl>
        {
            public UserControl ApplyOn(Movement_None move) => null;
            public UserControl ApplyOn(Movement_CAM move) => null;
            public UserControl ApplyOn(Movement_CAMBOX move) => null;
            public UserControl ApplyOn(Movement_AccelerationProfile move) => new PanelAccelerationProfile();
            public UserControl ApplyOn(Movement_VelocityProfile move) => new PanelVelocityProfile();
            public UserControl ApplyOn(Movement_PositionProfile move) => new PanelPositionProfile();
        }
    }
}
