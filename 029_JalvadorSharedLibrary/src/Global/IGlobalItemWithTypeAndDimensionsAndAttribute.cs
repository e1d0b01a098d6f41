/*
 * Extends the typed global item with a settable read-only attribute.
 */
namespace Jalvador.SharedLibrary.Global
{
  public interface IGlobalItemWithTypeAndDimensionsAndAttribute : IGlobalItemWithTypeAndDimensions
  {
    bool IsReadOnly { get; set; }
  }
}
