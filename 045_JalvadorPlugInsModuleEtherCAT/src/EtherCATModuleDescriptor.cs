/*
 * Connects the EtherCAT plug-in to the module registry. It claims controller modules whose ID
 * equals EtherCATPlugIn.ID and creates their module control and startup-program editor.
 */
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModuleEtherCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    class EtherCATModuleDescriptor : IModuleDescriptor
    {
        #region IModuleDescriptor Members

        public bool IsDescriptorOf(int id)
        {
            return id == EtherCATPlugIn.ID;
        }

        /// <summary>
        /// Returns null for a missing module or one with another ID, so a control is created only
        /// for EtherCAT modules.
        /// </summary>
        public IControllerModuleControl CreateModule(ControllerModule module)
        {
            if (module == null || IsDescriptorOf(module.Id) == false)
                return null;

            return new EtherCATModuleControl(module);
        }

        public IStartupProgramEditor CreateStartupProgramEditor(WizardDialog dialog, IProgramSectionEditHelper startupProgramEditHelper)
        {
            return new EtherCAT_STARTUPProgramEditor(dialog, startupProgramEditHelper);
        }

        #endregion
    }
}
