/*
 * Exposes an unsigned Order value used to rank objects.
 */
namespace Jalvador.SharedLibrary
{
    public interface IOrdered
    {
        uint Order { get; }
    }
}
