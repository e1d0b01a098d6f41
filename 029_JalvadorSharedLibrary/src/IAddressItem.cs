/*
 * An item pairing a display name with an unsigned address.
 */
namespace Jalvador.SharedLibrary
{
    public interface IAddressItem
    {
        string DisplayName { get; }
        uint Address { get; }
    }
}
