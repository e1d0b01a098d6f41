/*
 * A read-only name and description pair.
 */
namespace Jalvador.SharedLibrary.Interfaces
{
  public interface INameAndDescription
  {
    string Name { get; }
    string Description { get; }
  }
}
