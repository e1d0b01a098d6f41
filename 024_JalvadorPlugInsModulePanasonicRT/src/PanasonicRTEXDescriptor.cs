/*
 * Maps the Panasonic RTEX module ID to its module control and its startup program editor. The host
 * can call IsDescriptorOf before creating either one.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    class PanasonicRTEXDescriptor : IModuleDescriptor
    {
        #region IModuleDescriptor Members

        public bool IsDescriptorOf(int id)
        {
            return id == (int)KnownModuleIDs.ePanasonicRTEXComms;
        }

        public IControllerModuleControl CreateModule(ControllerModule module)
        {
            // Returns null for a missing module or for a module whose Id belongs to another
            // descriptor.
            if (null == module || !IsDescriptorOf(module.Id))
                return null;

            return new PanasonicRTEXModuleControl(module);
        }

        public IStartupProgramEditor CreateStartupProgramEditor(WizardDialog dialog, IProgramSectionEditHelper startupProgramEditHelper)
        {
            return new STARTUPProgramEditor(dialog, startupProgramEditHelper);
        }
        #endregion
    }
}
