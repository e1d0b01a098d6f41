using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Views;
using Jalvador.ProfilesLib.Views.MotionProfile;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// The graphical view of the CamGen editor: a motion profile plot of the edited profile's
    /// curve, redrawn when the profile's curve is replaced. A right-clicked control point opens its
    /// properties popup. Its plot scale settings are kept in the editor's document settings
    /// (FromXml / ToXml).
    /// </summary>
    public class ProfileView2D : UserControl, IDisposable
    {
        private readonly MotionProfileView _view = new MotionProfileView();
        private readonly PlotScaleSettings _plotSettings = new PlotScaleSettings();
        private ProfileItem _profile;

        public ProfileView2D()
        {
            Content = _view;
            DataContextChanged += OnDataContextChanged;
            _view.ObjectPicked += OnObjectPicked;
        }

        private void OnObjectPicked(object sender, Profile2DViewEventArgs e)
        {
            if (e.DataContext is ProfileControlPoint point)
                new ControlPointPropertiesPopup { PlacementTarget = _view, Placement = PlacementMode.MousePoint }.Show(point, _view.Profile);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_profile != null)
                _profile.PropertyChanged -= OnProfilePropertyChanged;
            _profile = e.NewValue as ProfileItem;
            if (_profile != null)
                _profile.PropertyChanged += OnProfilePropertyChanged;
            UpdateView();
        }

        private void OnProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(ProfileItem.Profile))
                UpdateView();
        }

        private void UpdateView()
        {
            _view.Update(_profile?.Profile);
            _plotSettings.Profile = _view.CurvesSource;
        }

        public void FromXml(XElement element)
        {
            _plotSettings.FromXml(element);
        }

        public XElement ToXml(string elementName)
        {
            return _plotSettings.ToXml(null, elementName);
        }

        public void Dispose()
        {
            DataContextChanged -= OnDataContextChanged;
            _view.ObjectPicked -= OnObjectPicked;
            if (_profile != null)
                _profile.PropertyChanged -= OnProfilePropertyChanged;
            _profile = null;
            _view.Dispose();
        }
    }
}
