/*
 * An unsigned order id and a group name, both settable.
 */
namespace Jalvador.SharedLibrary
{
  public interface IVisualOrder
  {
    uint OrderId { get; set; }
    string VisualGroup { get; set; }
  }
}
