using System.Windows;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Sort order for device lists. The values are explicit so they can be stored.
  /// </summary>
  public enum SortEsiDevicesBy
  {
    Vendor = 0,
    Location = 1,
    Category = 2,
    // Other names callers use: the file location, the device group.
    FileName = Location,
    Group = Category
  }
}
