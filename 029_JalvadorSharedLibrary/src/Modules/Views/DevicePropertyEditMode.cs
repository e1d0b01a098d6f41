/*
 * Three edit modes; None is zero and is therefore the default.
 */
namespace Jalvador.SharedLibrary.Modules.Views
{
  public enum DevicePropertyEditMode
  {
    None,
    InPlace,
    Action
  }
}
