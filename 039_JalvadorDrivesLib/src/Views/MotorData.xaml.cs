/*
 * User control that shows motor data from a Component_MotorInfo through a nested view model. The
 * view model forwards only the model's MotorImage, PartNumber and MotorType change notifications,
 * and shows a default image when the model has none. Each time the control loads, it asks the
 * model to read its data once and shows a warning if that throws. Dispose releases the view model
 * and clears the DataContext.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ComponentModels = Jalvador.DrivesLib.Models;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for MotorData.xaml
    /// </summary>
    public partial class MotorData : System.Windows.Controls.UserControl, IDisposable
    {
        public MotorData(ComponentModels.Component_MotorInfo model) {
            this.DataContext = new MotorDataViewModel(model);
            Loaded += OnMotorPageLoaded;
            InitializeComponent();
        }

        #region MotorData
        public class MotorDataViewModel : BaseLib.NotifyPropertyChangedBase, IDisposable
        {
            private ComponentModels.Component_MotorInfo _model;

            public MotorDataViewModel(ComponentModels.Component_MotorInfo model) {
                _model = model;
                _model.PropertyChanged += OnModelPropertyChanged;
            }

            private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
                // MotorProperties changes are not forwarded, so bindings to it refresh only when
                // the property is read again.
                if(e.PropertyName == nameof(Models.Component_MotorInfo.MotorImage)
                    || e.PropertyName == nameof(Models.Component_MotorInfo.PartNumber)
                    || e.PropertyName == nameof(Models.Component_MotorInfo.MotorType))
                    NotifyPropertyChanged(e.PropertyName);
            }

            public void UpdateOnce() {
                _model.UpdateOnce();
            }

            public void Dispose() {
                if(_model != null) {
                    _model.PropertyChanged -= OnModelPropertyChanged;
                    // After this, any property getter dereferences a null model, so the view model
                    // must not be read after Dispose.
                    _model = null;
                }
            }
            public IEnumerable<string> MotorProperties => _model.MotorProperties;
            public Uri MotorImage => _model.MotorImage ?? Models.Motor.MotorInfo.DefaultImageUri;
            public string PartNumber => _model.PartNumber;
            public string MotorType => _model.MotorType;
        }
        #endregion MotorData

        private void OnMotorPageLoaded(object sender, RoutedEventArgs e) {
            var vm = this.DataContext as MotorDataViewModel;

            // WPF can raise Loaded more than once, and each time the model's UpdateOnce runs
            // again.
            if(vm != null)
                try {
                    vm.UpdateOnce();
                } catch(Exception ex) {
                    SharedLibrary.MPErrorReport.DisplayWarning(this, Properties.Localizable.StrCanNotReadMotorData, ex);
                }
        }

        public void Dispose() {
            var disposable = this.DataContext as IDisposable;
            if(disposable != null) {
                disposable.Dispose();
            }
            // Clearing the DataContext detaches the bindings from the view model that was just
            // released.
            this.DataContext = null;
        }
    }
}
