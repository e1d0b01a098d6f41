/*
 * Exposes a CollectionChanging event for collections that announce pending changes.
 */
namespace Jalvador.SharedLibrary
{
    public interface INotifyCollectionChanging
    {
        event NotifyCollectionChangingEventHandler CollectionChanging;
    }
}
