/*
 * Registers the IECProgramEncryptor from ServiceManager as an "App.ProjectItemProtection"
 * component, passing it as both object arguments of the base constructor.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class IECProgramEncryptorComponent : AppComponentFactory
    {
        public IECProgramEncryptorComponent()
            : base("App.ProjectItemProtection", ServiceManager.GetService<IECProgramEncryptor>(), ServiceManager.GetService<IECProgramEncryptor>())
        {
        }
    }
}
