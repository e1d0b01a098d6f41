/*
 * Implements a controller module with no device-specific initialization: InitializeCore reports
 * success at once, so Initialize marks it initialized and moves on to its children. Its view model
 * has no diagram, module lists or buttons bar, STARTUP cannot be modified, and the restart texts
 * come from localized resources.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    class UnknownModuleControl : ControllerModuleControlBase<IIntelligentDevice, IIntelligentAxis>
    {
        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            return true;
        }

        public override IntelligentDeviceModuleViewModel CreateViewModel()
        {
            // With no module lists, the view shows only lists from child devices' extensions.
            return new IntelligentDeviceModuleViewModel(this, null, null, null);
        }

        public override bool CanModifySTARTUP
        {
            get
            {
                return false;
            }
        }

        public override string RestartActionDisplayName
        {
            get
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrReInitializeDevices;
            }
        }

        public override string RestartInActionText
        {
            get
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrInitializingDevices___;
            }
        }

        public UnknownModuleControl(ControllerModule module)
            : base(module)
        {
        }
    }
}
