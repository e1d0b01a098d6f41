/*
 * View model for the list of non-drive EtherCAT devices, taking its devices from the module
 * control's Children. It listens to the module control's PropertyChanged to re-read Children when
 * that property changes, and detaches in DisposeCore.
 */
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal class EtherCATOtherDevicesListViewModel : IntelligentDevicesListViewModel<EtherCATOtherDevicesListView, EtherCATDevice>
    {
        #region Member Variables
        private EtherCATModuleControl _moduleControl;
        #endregion

        #region Properties
        public override bool IsVisible
        {
            get
            {
                // False when Devices is null or every device is a drive; e.g. two drives plus one
                // other child gives true.
                return this.Devices != null && this.Devices.Any(d => !d.IsDrive);
            }
        }
        #endregion

        #region Constructors
        public EtherCATOtherDevicesListViewModel(EtherCATModuleControl moduleControl)
            : base(moduleControl)
        {
            this.Title = SharedLibrary.Properties.Localizable.StrOtherDevices;
            _moduleControl = moduleControl;
            _moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;
            _moduleControl.PropertyChanged += OnModuleControl_PropertyChanged;
            this.Devices = _moduleControl.Children;
        }
        #endregion

        #region Event Handlers
        private void OnModuleControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var ecatModule = sender as EtherCATModuleControl;

            if (ecatModule == null) return;

            // Only a change of Children matters; the new collection is read from the sender.
            if (e.PropertyName == nameof(EtherCATModuleControl.Children))
            {
                this.Devices = ecatModule.Children;
            }
        }
        #endregion

        #region Member Functions
        protected override void DisposeCore()
        {
            // The field is cleared afterwards so the disposed view model no longer references the
            // module control.
            var moduleControl = _moduleControl;
            if (moduleControl != null) moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;

            _moduleControl = null;

            base.DisposeCore();
        }
        #endregion
    }
}
