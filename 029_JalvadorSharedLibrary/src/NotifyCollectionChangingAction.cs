/*
 * Only two actions, with Add as zero; there is no replace, move or reset.
 */
namespace Jalvador.SharedLibrary
{
  public enum NotifyCollectionChangingAction
  {
    Add,
    Remove
  }
}
