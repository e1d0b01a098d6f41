/*
 * Registers one menu item creator under the "MainWindow.Menu.RemoteDevices" location with the key
 * "InstallDriversMenu".
 */
using Jalvador.DrivesLib;
using Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views
{
  /// <summary>
  /// This UI Factory registers an object.
  /// </summary>
  internal class DriverInstallerMenuFactory : UIFactory
  {
    public DriverInstallerMenuFactory()
    {
      // The lambda defers the lookup, so the item is fetched from the shared resource dictionary
      // only when the creator runs.
      AddUICreator("MainWindow.Menu.RemoteDevices", "InstallDriversMenu", () => InstallDriversResourceDictionary.Instance["miInstallDrivers"]);
    }

    protected override void OnRegister()
    {
      base.OnRegister();
    }
  }
}
