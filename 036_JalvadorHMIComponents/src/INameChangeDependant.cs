namespace Jalvador.HMIComponents
{
  /// <summary>
  /// Lets an object update stored control names when a control is renamed. It is TGDLib's
  /// interface, so 001's name-change walker reaches the event actions and bindings that take it.
  /// </summary>
  public interface INameChangeDependant : TGDLib.INameChangeDependant
  {
  }
}
