/*
 * Event signature taking the sender and the collection-changing arguments.
 */
namespace Jalvador.SharedLibrary
{
  public delegate void NotifyCollectionChangingEventHandler(object sender, NotifyCollectionChangingEventArgs args);
}
