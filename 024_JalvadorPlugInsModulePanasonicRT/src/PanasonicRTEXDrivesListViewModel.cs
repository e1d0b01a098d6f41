/*
 * Lists the module's axes as devices and keeps the list in step with the module control. When the
 * control raises PropertyChanged for "Axes", Devices is replaced. DisposeCore detaches the handler
 * and drops the reference to the control.
 */
using System.ComponentModel;

using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    class PanasonicRTEXDrivesListViewModel : IntelligentDevicesListViewModel<PanasonicRTEXDrivesListView, PanasonicRTEXAxis>
    {
        PanasonicRTEXModuleControl _moduleControl;


        public PanasonicRTEXDrivesListViewModel(PanasonicRTEXModuleControl moduleControl)
            : base(moduleControl)
        {
            Title = Jalvador.SharedLibrary.Properties.Localizable.StrDrives;

            _moduleControl = moduleControl;

            // Removing the handler before adding it keeps one subscription, even if this
            // constructor runs twice against the same control.
            moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;
            moduleControl.PropertyChanged += OnModuleControl_PropertyChanged;

            base.Devices = moduleControl.Axes;
        }

        void OnModuleControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PanasonicRTEXModuleControl moduleControl = sender as PanasonicRTEXModuleControl;
            if (moduleControl == null)
                return;

            // Other property names are ignored. The whole Axes collection is reassigned rather
            // than merged.
            if (e.PropertyName == "Axes")
            {
                Devices = moduleControl.Axes;
            }
        }

        protected override void DisposeCore()
        {
            PanasonicRTEXModuleControl moduleControl = _moduleControl;
            if (moduleControl != null)
            {
                moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;
            }
            _moduleControl = null;

            base.DisposeCore();
        }
    }
}
