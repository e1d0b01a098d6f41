/*
 * Creates an IAddressItem for the given unsigned address.
 */
namespace Jalvador.SharedLibrary
{
    public interface IAddressItemFactory
    {
        IAddressItem CreateItem(uint address);
    }
}
