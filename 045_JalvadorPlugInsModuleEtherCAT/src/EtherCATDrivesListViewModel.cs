using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Lists the axes of the EtherCAT drives of a module, and follows the module when it replaces its
    /// axes.
    /// </summary>
    internal class EtherCATDrivesListViewModel : IntelligentDevicesListViewModel<EtherCATDrivesListView, EtherCATAxis>
    {
        private EtherCATModuleControl _moduleControl;

        public EtherCATDrivesListViewModel(EtherCATModuleControl moduleControl)
            : base(moduleControl)
        {
            Title = SharedLibrary.Properties.Localizable.StrDrives;
            _moduleControl = moduleControl;
            // Removing before adding keeps a single subscription.
            moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;
            moduleControl.PropertyChanged += OnModuleControl_PropertyChanged;
            Devices = moduleControl.Axes;
        }

        private void OnModuleControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var moduleControl = sender as EtherCATModuleControl;
            if (moduleControl != null && e.PropertyName == nameof(EtherCATModuleControl.Axes))
                Devices = moduleControl.Axes;
        }

        protected override void DisposeCore()
        {
            var moduleControl = _moduleControl;
            if (moduleControl != null)
                moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;
            _moduleControl = null;
            base.DisposeCore();
        }
    }
}
