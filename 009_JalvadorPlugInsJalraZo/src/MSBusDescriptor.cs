/*
 * Maps controller module id 56 to an MS-Bus module control. CreateModule returns a new
 * MSBusModuleControl only for a non-null module with that id and null otherwise, and no startup
 * program editor is offered.
 */
namespace Jalvador.PlugIns.JalraZo
{
    using SharedLibrary;

    class MSBusDescriptor : IModuleDescriptor
    {
        public bool IsDescriptorOf(int id)
        {
            return id == 56;
        }

        public SharedLibrary.IControllerModuleControl CreateModule(ControllerModule module)
        {
            if (module == null || !IsDescriptorOf(module.Id))
                return null;
            return new MSBusModuleControl(module);
        }

        public IStartupProgramEditor CreateStartupProgramEditor(WizardDialog dialog, IProgramSectionEditHelper startupProgramEditHelper)
        {
            return null;
        }
    }
}
