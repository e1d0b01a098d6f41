/*
 * Hosts a device's configuration pages: sets the selected item by index, refreshes the pages given
 * the collapsed page indices, initialises the device, and raises property changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.SharedLibrary.Modules.Views
{
  public interface IDeviceControlHost : INotifyPropertyChanged
  {
    void SetSelectedItem(ConfigPageItem newSelectedItem, int index);
    void UpdatePages(IEnumerable<int> collapsedPagesIndeces);
    void InitializeDevice(bool remote, bool force);
    IBaseDevice BaseDevice { get; }
    IDevicePageHostControl Host { get; }
  }
}
