/*
 * Reports whether it handles a module ID, creates the module control for a controller module, and
 * builds the module's startup program editor.
 */
namespace Jalvador.SharedLibrary
{
    public interface IModuleDescriptor
    {
        bool IsDescriptorOf(int id);
        IControllerModuleControl CreateModule(ControllerModule module);
        IStartupProgramEditor CreateStartupProgramEditor(WizardDialog dialog, IProgramSectionEditHelper startupProgramEditHelper);
    }
}
