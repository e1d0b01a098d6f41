/*
 * Lists the MS-Bus devices attached to a controller module and guards opening a device's tool
 * window. The view model copies the module control's Children when it is constructed and again
 * whenever the control raises PropertyChanged for Children, and it must be disposed to detach that
 * handler.
 */
namespace Jalvador.PlugIns.JalraZo
{
    using System.Windows;
    using System.Windows.Controls;
    using Jalvador.SharedLibrary;

    public partial class MSBusDevicesListView : IntelligentDevicesListViewBase
    {
        public MSBusDevicesListView()
        {
            InitializeComponent();
        }

        public override bool BeforeOpenDeviceToolWindow(IIntelligentDevice device, FrameworkElement frameworkElement)
        {
            bool result = base.BeforeOpenDeviceToolWindow(device, frameworkElement);
            if (result)
            {
                // Even when the base check passes, opening is refused if the device control
                // factory reports no rights, and the user sees a tooltip on the clicked element
                // instead of a window.
                result = MSBusDeviceControl.Factory.CanOpen;
                if (!result)
                {
                    ShowTooltipMessage(frameworkElement, SharedLibrary.Properties.Localizable.ErrCannotOpenNoRights);
                }
            }
            return result;
        }
    }

    internal class MSBusDevicesOnControllerListViewModel : IntelligentDevicesListViewModel<MSBusDevicesListView, MSBusDeviceBase>
    {
        MSBusModuleControl _moduleControl;

        public MSBusDevicesOnControllerListViewModel(MSBusModuleControl moduleControl)
            : base(moduleControl, null)
        {
            Title = SharedLibrary.Properties.Localizable.StrOtherDevices;

            _moduleControl = moduleControl;
            // Removing before adding keeps exactly one subscription even if this handler is
            // already attached.
            moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;
            moduleControl.PropertyChanged += OnModuleControl_PropertyChanged;

            // Also show devices already connected to the controller
            Devices = moduleControl.Children;
        }

        void OnModuleControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MSBusModuleControl control = sender as MSBusModuleControl;
            if (control == null)
                return;

            if (e.PropertyName == nameof(control.Children))
            {
                Devices = control.Children;
            }
        }

        protected override void DisposeCore()
        {
            MSBusModuleControl ctl = _moduleControl;
            if(ctl != null)
                ctl.PropertyChanged -= OnModuleControl_PropertyChanged;
            _moduleControl = null;
            base.DisposeCore();
        }
    }
}
