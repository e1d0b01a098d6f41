/*
 * Generic handler given the registry and the factory that changed in it.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void FactoryRegistryChangeHandler<T>(IFactoryRegistry<T> factoryRegistry, T factory);
}
