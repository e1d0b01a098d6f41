/*
 * Produces an array of descriptors for an array of instances.
 */
namespace Jalvador.SharedLibrary
{
  public delegate IPropertyItemDescriptor[] PropertyItemDescriptorsProviderDelegate(object[] instances);
}
