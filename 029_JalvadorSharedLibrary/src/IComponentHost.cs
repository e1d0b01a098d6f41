/*
 * Stores components under a destination path and a key; install, uninstall and find all identify a
 * component by that pair.
 */
namespace Jalvador.SharedLibrary
{
    public interface IComponentHost
    {
        void InstallComponent(string destinationPath, object key, object component);
        void UninstallComponent(string destinationPath, object key);
        object FindInstalledComponent(string destination, object key);
    }
}
