/*
 * A single settable flag for whether the object is shown.
 */
namespace Jalvador.SharedLibrary
{
  public interface IVisible
  {
    bool IsVisible { get; set; }
  }
}
