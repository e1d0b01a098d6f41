/*
 * Returns event item descriptors for the given array of object instances.
 */
namespace Jalvador.SharedLibrary
{
    public delegate IEventItemDescriptor[] EventItemDescriptorsProviderDelegate(object[] instances);
}
