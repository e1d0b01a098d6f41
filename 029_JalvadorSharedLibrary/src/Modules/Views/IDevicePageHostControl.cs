/*
 * A control that refreshes device configuration pages, activates each as a UI element, enumerates
 * them, and exposes the main window.
 */
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary.Modules.Views
{
  public interface IDevicePageHostControl
  {
    void UpdatePages();
    UIElement ActivatePage(IBaseDeviceConfigPage page);
    IEnumerator<IBaseDeviceConfigPage> PageEnumerator { get; }
    IMainWindow MainWindow { get; }
  }
}
